// Stand-in for the CommunityToolkit.Maui package: Page.ShowPopupAsync (MauiCompat.ShowPopupResultAsync calls it).
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;

namespace CommunityToolkit.Maui.Extensions;

/// <summary>Showing a popup over a page.</summary>
public static class PopupExtensions
{
    /// <summary>
    /// Shows <paramref name="view"/> as a popup over <paramref name="page"/> (a view that is not a Popup
    /// is shown inside one) and completes when it closes. <paramref name="options"/> null means the
    /// defaults set through UseMauiCommunityToolkit.
    /// </summary>
    public static async Task<IPopupResult> ShowPopupAsync(this Page page, View view, IPopupOptions? options = null)
    {
        await Show(page, view, options).ConfigureAwait(false);
        return new PopupResult(false); // no tap outside is played here
    }

    /// <summary>
    /// Shows <paramref name="view"/> as a popup over <paramref name="page"/> and completes when it closes;
    /// the answer's Result is the value the popup passed to CloseAsync (default when it passed none, or
    /// one that is not a <typeparamref name="T"/>).
    /// </summary>
    public static async Task<IPopupResult<T>> ShowPopupAsync<T>(this Page page, View view, IPopupOptions? options = null)
    {
        var result = await Show(page, view, options).ConfigureAwait(false);
        return new PopupResult<T>(result is T t ? t : default, false);
    }

    static Task<object?> Show(Page page, View view, IPopupOptions? options)
    {
        ArgumentNullException.ThrowIfNull(page);
        ArgumentNullException.ThrowIfNull(view);
        var popup = view as Popup ?? new Popup { Content = view };
        return popup.Show(page, options ?? ToolkitDefaults.OptionsFor(popup));
    }
}
