/*
 * Asks the user where to save a file through the platform file saver and returns the chosen path,
 * or an empty string when the saver reports failure; the call blocks until the dialog closes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using CommunityToolkit.Maui;
using CommunityToolkit.Maui.Storage;
using zentaLio.PlatformAbstractionLayer;


namespace zentaLio
{
    internal static class StorageFileChooser
    {
        public static string showDialog(string fileName)
        {
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            CancellationToken cancellationToken = cancellationTokenSource.Token;

            string lastFolderName = fileName;
            // The suggested name is capped at 30 characters, so a 45-character name is offered as
            // its first 30 characters and a shorter one as it is.
            if (fileName.Length > 30)
            {
                lastFolderName = fileName.Substring(0, 30);
            }
            // The stream stays empty, so the saver writes a zero-byte file at the chosen place and
            // only its path is kept.
            using (MemoryStream stream = new())
            {
                IFileSaver fileSaver = FileSaver.Default;
                var task = Task.Run(async () =>
                {
                    // The lambda writes the captured fileName, and that value is read only after
                    // the task has been waited on below.
                    FileSaverResult result = await fileSaver.SaveAsync(lastFolderName, stream, cancellationToken);
                    if (result.IsSuccessful)
                    {
                        fileName = result.FilePath;
                    }
                    else
                    {
                        fileName = String.Empty;
                    }
                });
                // On the UI thread its run loop is pumped until the dialog closes, so the dialog can
                // show. Wait rethrows any picker exception wrapped in AggregateException.
                if (MainThread.IsMainThread)
                {
                    WebViewHelper.WaitForAsyncResult(task.GetAwaiter());
                }
                task.Wait();
                cancellationTokenSource.Dispose();

                return fileName;
            }
        }
    }
}
