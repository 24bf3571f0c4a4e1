// Stand-in for the CommunityToolkit.Maui package: PopupOptions (MauiCompat.ShowPopupResultAsync builds one).
using CommunityToolkit.Maui.Core;

namespace CommunityToolkit.Maui;

/// <summary>The options a popup is shown with.</summary>
public class PopupOptions : IPopupOptions
{
    /// <inheritdoc/>
    public bool CanBeDismissedByTappingOutsideOfPopup { get; set; } = true;

    /// <inheritdoc/>
    public IShape? Shape { get; set; }

    /// <inheritdoc/>
    public Shadow? Shadow { get; set; }
}
