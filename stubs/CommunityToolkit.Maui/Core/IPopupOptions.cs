// Stand-in for the CommunityToolkit.Maui package: the options a popup is shown with.
namespace CommunityToolkit.Maui.Core;

/// <summary>The options ShowPopupAsync takes (the program passes a PopupOptions).</summary>
public interface IPopupOptions
{
    /// <summary>Whether a tap outside the popup closes it.</summary>
    bool CanBeDismissedByTappingOutsideOfPopup { get; }

    /// <summary>The outline drawn around the popup; null for none.</summary>
    IShape? Shape { get; }

    /// <summary>The shadow under the popup; null for none.</summary>
    Shadow? Shadow { get; }
}
