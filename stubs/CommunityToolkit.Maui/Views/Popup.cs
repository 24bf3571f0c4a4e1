// Stand-in for the CommunityToolkit.Maui package: the popup view (Popup and Popup<T>).
//
// The program's popups are views (XAML roots `toolkit:Popup x:TypeArguments="shim:UIResult"`) that are
// shown with Page.ShowPopupAsync and close themselves with CloseAsync(result). There is no screen on this
// machine, so "showing" a popup means: it becomes the shown one (Popup.Current, the Shown event), its
// parent becomes the page it is shown on, and the ShowPopupAsync task waits until the popup's own code
// (or Main's reset) calls CloseAsync. Whoever plays the user (a test, for instance) reads Popup.Current,
// fills the popup's fields and clicks its buttons; a click handler calls CloseAsync, which completes the
// pending ShowPopupAsync with the result passed.
using CommunityToolkit.Maui.Core;

namespace CommunityToolkit.Maui.Views;

/// <summary>
/// A view shown over a page until it is closed. Only what the program calls, plus the hooks through
/// which a test plays the user (<see cref="Current"/>, <see cref="Shown"/>, <see cref="Closed"/>).
/// </summary>
public class Popup : ContentView
{
    /// <summary>Bindable property behind <see cref="CanBeDismissedByTappingOutsideOfPopup"/>.</summary>
    public static readonly BindableProperty CanBeDismissedByTappingOutsideOfPopupProperty =
        BindableProperty.Create(nameof(CanBeDismissedByTappingOutsideOfPopup), typeof(bool), typeof(Popup), true);

    /// <summary>
    /// Whether a tap outside the popup closes it. ShowPopupAsync uses the value of its options; with no
    /// options given it uses this one.
    /// </summary>
    public bool CanBeDismissedByTappingOutsideOfPopup
    {
        get => (bool)GetValue(CanBeDismissedByTappingOutsideOfPopupProperty);
        set => SetValue(CanBeDismissedByTappingOutsideOfPopupProperty, value);
    }

    // ---- the shown popups (test hooks) ----

    static readonly object Gate = new();
    static readonly List<Popup> ShownList = new();

    /// <summary>
    /// The popup shown last and not yet closed (the one on top), or null when none is shown.
    /// This is the popup the user would see and answer.
    /// </summary>
    public static Popup? Current
    {
        get { lock (Gate) return ShownList.Count > 0 ? ShownList[^1] : null; }
    }

    /// <summary>
    /// Raised, on the thread that calls ShowPopupAsync (normally the main thread), right after a popup
    /// has become the shown one. A handler must not block that thread.
    /// </summary>
    public static event EventHandler<PopupShownEventArgs>? Shown;

    /// <summary>Raised, on the thread that closes the popup, right after a shown popup has closed.</summary>
    public static event EventHandler<PopupClosedEventArgs>? Closed;

    /// <summary>True from ShowPopupAsync until the popup closes.</summary>
    public bool IsShown
    {
        get { lock (Gate) return ShownList.Contains(this); }
    }

    TaskCompletionSource<object?>? pending;
    /// <summary>The page Show made the popup's parent, while it is shown.</summary>
    Page? parentSetByShow;

    /// <summary>
    /// Closes the popup with no result. Closing a popup that is not shown does nothing.
    /// </summary>
    public Task CloseAsync(CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        Finish(null);
        return Task.CompletedTask;
    }

    /// <summary>Closes the popup with the given result (Popup&lt;T&gt;.CloseAsync).</summary>
    private protected Task CloseWithResultAsync(object? result, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        Finish(result);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Makes this popup the shown one on <paramref name="page"/> and returns a task that completes when
    /// it closes. The task's continuations never run inline on the closing thread.
    /// </summary>
    internal Task<object?> Show(Page page, IPopupOptions options)
    {
        var tcs = new TaskCompletionSource<object?>(TaskCreationOptions.RunContinuationsAsynchronously);
        lock (Gate)
        {
            if (pending != null)
            {
                throw new InvalidOperationException($"The popup {GetType().Name} is already shown.");
            }
            pending = tcs;
        }

        // Set up first, then make it the shown one, so whoever watches Current never sees it half shown.
        if (Parent == null)
        {
            // As on a device, the popup sits above the page: resources and the window are found through it.
            Parent = page;
            parentSetByShow = page;
        }
        ToolkitDefaults.ApplyPopupDefaults(this);

        lock (Gate)
        {
            if (!ReferenceEquals(pending, tcs))
            {
                // Closed (from another thread) while being set up: undo what the setup did.
                if (parentSetByShow != null && ReferenceEquals(Parent, page))
                {
                    Parent = null;
                }
                parentSetByShow = null;
                return tcs.Task;
            }
            ShownList.Add(this);
        }
        Shown?.Invoke(null, new PopupShownEventArgs(this, page, options));
        return tcs.Task;
    }

    void Finish(object? result)
    {
        TaskCompletionSource<object?>? tcs;
        lock (Gate)
        {
            tcs = pending;
            if (tcs == null)
            {
                return;
            }
            pending = null;
            ShownList.Remove(this);
        }

        if (parentSetByShow != null && ReferenceEquals(Parent, parentSetByShow))
        {
            Parent = null;
        }
        parentSetByShow = null;

        tcs.TrySetResult(result);
        Closed?.Invoke(null, new PopupClosedEventArgs(this, result));
    }
}

/// <summary>A popup whose CloseAsync hands a result of type <typeparamref name="T"/> to ShowPopupAsync.</summary>
public class Popup<T> : Popup
{
    /// <summary>
    /// Closes the popup; the pending ShowPopupAsync completes with <paramref name="result"/> as its
    /// Result. Closing a popup that is not shown does nothing.
    /// </summary>
    public Task CloseAsync(T result, CancellationToken token = default) => CloseWithResultAsync(result, token);
}

/// <summary>Arguments of <see cref="Popup.Shown"/>.</summary>
public sealed class PopupShownEventArgs(Popup popup, Page page, IPopupOptions options) : EventArgs
{
    /// <summary>The popup now shown.</summary>
    public Popup Popup { get; } = popup;

    /// <summary>The page it is shown on.</summary>
    public Page Page { get; } = page;

    /// <summary>The options it is shown with.</summary>
    public IPopupOptions Options { get; } = options;
}

/// <summary>Arguments of <see cref="Popup.Closed"/>.</summary>
public sealed class PopupClosedEventArgs(Popup popup, object? result) : EventArgs
{
    /// <summary>The popup that closed.</summary>
    public Popup Popup { get; } = popup;

    /// <summary>The result passed to CloseAsync (null for a close without result).</summary>
    public object? Result { get; } = result;
}
