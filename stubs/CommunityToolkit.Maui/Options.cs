// Stand-in for the CommunityToolkit.Maui package: UseMauiCommunityToolkit and the popup defaults it takes
// (MauiProgram.CreateMauiApp sets them).
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;

namespace CommunityToolkit.Maui;

/// <summary>Registration of the toolkit on the app builder.</summary>
public static class AppBuilderExtensions
{
    /// <summary>
    /// Turns the toolkit on for the app being built. <paramref name="options"/> may set the defaults that
    /// popups shown from then on get. Returns the builder.
    /// </summary>
    public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder, Action<Options>? options = null)
    {
        ArgumentNullException.ThrowIfNull(builder);
        var o = new Options();
        options?.Invoke(o);
        ToolkitDefaults.Set(o.PopupDefaults, o.PopupOptionsDefaults);
        return builder;
    }
}

/// <summary>What UseMauiCommunityToolkit's callback may set.</summary>
public class Options
{
    internal DefaultPopupSettings? PopupDefaults { get; private set; }
    internal DefaultPopupOptionsSettings? PopupOptionsDefaults { get; private set; }

    /// <summary>Sets the Margin, Padding and BackgroundColor a shown popup gets where it sets none itself.</summary>
    public void SetPopupDefaults(DefaultPopupSettings defaultPopupSettings)
    {
        ArgumentNullException.ThrowIfNull(defaultPopupSettings);
        PopupDefaults = defaultPopupSettings;
    }

    /// <summary>Sets the Shape and Shadow of the options a popup is shown with when the caller gives none.</summary>
    public void SetPopupOptionsDefaults(DefaultPopupOptionsSettings defaultPopupOptionsSettings)
    {
        ArgumentNullException.ThrowIfNull(defaultPopupOptionsSettings);
        PopupOptionsDefaults = defaultPopupOptionsSettings;
    }
}

/// <summary>Defaults for the popup view itself.</summary>
public record DefaultPopupSettings
{
    /// <summary>The popup's margin.</summary>
    public Thickness Margin { get; init; }

    /// <summary>The popup's padding.</summary>
    public Thickness Padding { get; init; }

    /// <summary>The popup's background colour; null leaves the popup's own.</summary>
    public Color? BackgroundColor { get; init; }
}

/// <summary>Defaults for the options a popup is shown with.</summary>
public record DefaultPopupOptionsSettings
{
    /// <summary>The outline drawn around the popup; null for none.</summary>
    public IShape? Shape { get; init; }

    /// <summary>The shadow under the popup; null for none.</summary>
    public Shadow? Shadow { get; init; }
}

/// <summary>The defaults UseMauiCommunityToolkit set, applied when a popup is shown.</summary>
internal static class ToolkitDefaults
{
    static readonly object Gate = new();
    static DefaultPopupSettings? popupDefaults;
    static DefaultPopupOptionsSettings? popupOptionsDefaults;

    internal static void Set(DefaultPopupSettings? popup, DefaultPopupOptionsSettings? popupOptions)
    {
        lock (Gate)
        {
            popupDefaults = popup;
            popupOptionsDefaults = popupOptions;
        }
    }

    /// <summary>The options for a popup shown without any: its own tap-outside setting, the default shape and shadow.</summary>
    internal static IPopupOptions OptionsFor(Popup popup)
    {
        DefaultPopupOptionsSettings? d;
        lock (Gate) d = popupOptionsDefaults;
        return new PopupOptions
        {
            CanBeDismissedByTappingOutsideOfPopup = popup.CanBeDismissedByTappingOutsideOfPopup,
            Shape = d?.Shape,
            Shadow = d?.Shadow,
        };
    }

    /// <summary>Gives the popup the default Margin, Padding and BackgroundColor where it has set none itself.</summary>
    internal static void ApplyPopupDefaults(Popup popup)
    {
        DefaultPopupSettings? d;
        lock (Gate) d = popupDefaults;
        if (d == null)
        {
            return;
        }
        if (!popup.IsSet(View.MarginProperty))
        {
            popup.Margin = d.Margin;
        }
        if (!popup.IsSet(ContentView.PaddingProperty))
        {
            popup.Padding = d.Padding;
        }
        if (d.BackgroundColor != null && !popup.IsSet(VisualElement.BackgroundColorProperty))
        {
            popup.BackgroundColor = d.BackgroundColor;
        }
    }
}
