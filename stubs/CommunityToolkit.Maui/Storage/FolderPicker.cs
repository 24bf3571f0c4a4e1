// Stand-in for the CommunityToolkit.Maui package: FolderPicker (SystemDialogs.FolderSelect and
// StorageAppliDataChooser call it).
//
// On a Mac the folder picker is the platform's dialog, where the user picks a folder. Here the user is
// whoever sets FolderPicker.Chooser: it is handed the folder the caller suggests (or null) and answers
// the folder path picked, or null to cancel. With no chooser set, nobody is there to pick, and the
// result is unsuccessful as for a cancelled picker. A picked path must be an existing folder.
namespace CommunityToolkit.Maui.Storage;

/// <summary>A folder picker.</summary>
public interface IFolderPicker
{
    /// <summary>Lets the user pick a folder.</summary>
    Task<FolderPickerResult> PickAsync(CancellationToken cancellationToken = default);

    /// <summary>Lets the user pick a folder, starting at <paramref name="initialPath"/>.</summary>
    Task<FolderPickerResult> PickAsync(string initialPath, CancellationToken cancellationToken = default);
}

/// <summary>The folder picker of this machine.</summary>
public static class FolderPicker
{
    /// <summary>The folder picker.</summary>
    public static IFolderPicker Default { get; } = new FolderPickerImplementation();

    /// <summary>
    /// Plays the user at the folder picker: called with the suggested start folder (null when the caller
    /// gives none) and the cancellation token; answers the picked folder's path, or null to cancel.
    /// Null (the start) means nobody picks: every pick is cancelled.
    /// </summary>
    public static Func<string?, CancellationToken, Task<string?>>? Chooser { get; set; }
}

/// <summary>The folder picked.</summary>
public sealed class Folder(string path, string name)
{
    /// <summary>Full path of the folder.</summary>
    public string Path { get; } = path;

    /// <summary>Name of the folder (the last part of its path).</summary>
    public string Name { get; } = name;
}

/// <summary>What the folder picker answers.</summary>
public sealed record FolderPickerResult(Folder? Folder, Exception? Exception)
{
    /// <summary>True when a folder was picked.</summary>
    public bool IsSuccessful => Exception == null && Folder != null;
}

sealed class FolderPickerImplementation : IFolderPicker
{
    public Task<FolderPickerResult> PickAsync(CancellationToken cancellationToken = default) =>
        Pick(null, cancellationToken);

    public Task<FolderPickerResult> PickAsync(string initialPath, CancellationToken cancellationToken = default) =>
        Pick(initialPath, cancellationToken);

    static async Task<FolderPickerResult> Pick(string? initialPath, CancellationToken cancellationToken)
    {
        try
        {
            cancellationToken.ThrowIfCancellationRequested();
            var chooser = FolderPicker.Chooser
                ?? throw new OperationCanceledException("No one is there to pick a folder (FolderPicker.Chooser is not set).");
            var picked = await chooser(initialPath, cancellationToken).ConfigureAwait(false);
            cancellationToken.ThrowIfCancellationRequested();
            if (string.IsNullOrEmpty(picked))
            {
                throw new OperationCanceledException("The folder picker was cancelled.");
            }
            var full = Path.GetFullPath(picked);
            if (!Directory.Exists(full))
            {
                throw new DirectoryNotFoundException($"The picked folder does not exist: {full}");
            }
            var trimmed = Path.TrimEndingDirectorySeparator(full);
            var name = Path.GetFileName(trimmed);
            return new FolderPickerResult(new Folder(trimmed, string.IsNullOrEmpty(name) ? trimmed : name), null);
        }
        catch (Exception ex)
        {
            return new FolderPickerResult(null, ex);
        }
    }
}
