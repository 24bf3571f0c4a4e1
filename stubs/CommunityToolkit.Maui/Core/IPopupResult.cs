// Stand-in for the CommunityToolkit.Maui package: what ShowPopupAsync answers.
namespace CommunityToolkit.Maui.Core;

/// <summary>How a shown popup ended.</summary>
public interface IPopupResult
{
    /// <summary>True when a tap outside closed the popup (then there is no result).</summary>
    bool WasDismissedByTappingOutsideOfPopup { get; }
}

/// <summary>How a shown popup ended, with the result its CloseAsync passed.</summary>
public interface IPopupResult<out T> : IPopupResult
{
    /// <summary>The value passed to CloseAsync; default when the popup closed without one.</summary>
    T? Result { get; }
}

/// <summary>The result of ShowPopupAsync.</summary>
internal sealed record PopupResult(bool WasDismissedByTappingOutsideOfPopup) : IPopupResult;

/// <summary>The result of ShowPopupAsync&lt;T&gt;.</summary>
internal sealed record PopupResult<T>(T? Result, bool WasDismissedByTappingOutsideOfPopup) : IPopupResult<T>;
