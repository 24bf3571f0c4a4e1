// Stand-in for the CommunityToolkit.Maui package: FileSaver (StorageFileChooser calls it).
//
// On a Mac the file saver is the platform's save dialog: the user picks where the file goes, and the
// stream is written there. Here the user is whoever sets FileSaver.Chooser: it is handed the file name
// the caller suggests and answers the path to save to (a file path, or an existing folder, in which the
// suggested name is used), or null to cancel. The stream is then really written to that path. With no
// chooser set, nobody is there to choose, and the result is unsuccessful as for a cancelled dialog.
namespace CommunityToolkit.Maui.Storage;

/// <summary>A file saver.</summary>
public interface IFileSaver
{
    /// <summary>
    /// Lets the user choose where to save a file named <paramref name="fileName"/> and writes
    /// <paramref name="stream"/> (from its start when it can seek) there.
    /// </summary>
    Task<FileSaverResult> SaveAsync(string fileName, Stream stream, CancellationToken cancellationToken = default);
}

/// <summary>The file saver of this machine.</summary>
public static class FileSaver
{
    /// <summary>The file saver.</summary>
    public static IFileSaver Default { get; } = new FileSaverImplementation();

    /// <summary>
    /// Plays the user at the save dialog: called with the suggested file name and the cancellation token;
    /// answers the path to save to (a file, or an existing folder to save the suggested name in), or null
    /// to cancel. Null (the start) means nobody chooses: every save is cancelled.
    /// </summary>
    public static Func<string, CancellationToken, Task<string?>>? Chooser { get; set; }
}

/// <summary>What the file saver answers.</summary>
public sealed record FileSaverResult(string? FilePath, Exception? Exception)
{
    /// <summary>True when the file was written.</summary>
    public bool IsSuccessful => Exception == null && !string.IsNullOrEmpty(FilePath);
}

sealed class FileSaverImplementation : IFileSaver
{
    public async Task<FileSaverResult> SaveAsync(string fileName, Stream stream, CancellationToken cancellationToken = default)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(fileName);
            ArgumentNullException.ThrowIfNull(stream);
            cancellationToken.ThrowIfCancellationRequested();
            var chooser = FileSaver.Chooser
                ?? throw new OperationCanceledException("No one is there to choose where to save (FileSaver.Chooser is not set).");
            var chosen = await chooser(fileName, cancellationToken).ConfigureAwait(false);
            cancellationToken.ThrowIfCancellationRequested();
            if (string.IsNullOrEmpty(chosen))
            {
                throw new OperationCanceledException("The save dialog was cancelled.");
            }
            var path = Path.GetFullPath(chosen);
            if (Directory.Exists(path))
            {
                path = Path.Combine(path, Path.GetFileName(fileName));
            }
            if (stream.CanSeek)
            {
                stream.Position = 0;
            }
            await using (var file = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                await stream.CopyToAsync(file, cancellationToken).ConfigureAwait(false);
            }
            return new FileSaverResult(path, null);
        }
        catch (Exception ex)
        {
            return new FileSaverResult(null, ex);
        }
    }
}
