/*
 * Shows native file and folder pickers and hands their results back to synchronous callers as a
 * UIResult plus paths. The picker runs on the UI thread, either through MainPage's dispatcher or
 * MainThread.InvokeOnMainThreadAsync, while the calling thread blocks on the task until the user
 * finishes. OpenFiles bridges the dispatcher callback to that wait with a TaskCompletionSource.
 * FolderSelect waits on the task returned by InvokeOnMainThreadAsync. A picked item yields OK with
 * its path, and anything else leaves Canceled with empty output.
 */
using zentaLio.shim;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using CommunityToolkit.Maui.Storage;

namespace zentaLio;

public class SystemDialogs : ISystemDialogs
{
    public static ISystemDialogs CreateSystemDialogs() => new SystemDialogs();

    /// <summary>
    /// メッセージボックスの表示
    /// </summary>
    /// <param name="title">タイトル</param>
    /// <param name="message">メッセージ</param>
    /// <param name="button">ボタン種別</param>
    /// <param name="icon">アイコン種別</param>
    /// <returns><see cref="UIResult"/>で定義された値</returns>
    public UIResult MsgBox(
        string title, string message, MsgBoxButtonStyles button, MsgBoxIconStyles icon)
    {
        return UIResult.OK;
    }


    /// <summary>
    /// Both branches end with files filled from the local list, so the out array is never null.
    /// </summary>
    public UIResult OpenFiles(
        string title, bool multipleEnabled, string[] fileTypes, out string[] files)
    {
        UIResult result = UIResult.Canceled;
        var list = new List<string>();

        // The one fileTypes list is reused for all four platforms, so callers must pass entries
        // that every platform's picker accepts.
        var customFileTypes = new Dictionary<DevicePlatform, IEnumerable<string>>()
        {
            { DevicePlatform.iOS, fileTypes },
            { DevicePlatform.Android, fileTypes },
            { DevicePlatform.WinUI, fileTypes },
            { DevicePlatform.MacCatalyst, fileTypes }
        };
        var fft = new FilePickerFileType(customFileTypes);

        var options = new PickOptions
        {
            FileTypes = fft
        };

        if (multipleEnabled)
        {
            // Completes when the dispatched picker finishes, which lets this synchronous method
            // wait for an async UI call.
            var tcs = new TaskCompletionSource<IEnumerable<FileResult>?>();

            // If MainPage is null, the expression yields null, so "!= true" holds and the task is
            // set to null. The same happens when Dispatch returns false and the callback never
            // runs.
            if (MauiCompat.MainPage?.Dispatcher.Dispatch(
                async () =>
                {
                    try
                    {
                        var fm = await FilePicker.Default.PickMultipleAsync(options);
                        tcs.SetResult(fm);
                    }
                    catch (Exception ex)
                    {
                        // The exception is stored in the task, so reading tcs.Task.Result below
                        // rethrows it (wrapped in AggregateException) on the calling thread.
                        tcs.SetException(ex);
                    }
                }) != true)
            {
                tcs.TrySetResult(null);
            }

            // Blocks the calling thread until the callback or the fallback above completes the
            // task.
            IEnumerable<FileResult>? r = tcs.Task.Result;
            // Any non-null sequence counts as OK, even one with no entries, and then files ends up
            // as an empty array.
            if (r != null)
            {
                foreach (FileResult fr in r)
                {
                    list.Add(fr.FullPath);
                }
                result = UIResult.OK;
            }
        }
        else
        {
            var tcs = new TaskCompletionSource<FileResult?>();

            if (MauiCompat.MainPage?.Dispatcher.Dispatch(
                async () =>
                {
                    try
                    {
                        var fm = await FilePicker.Default.PickAsync(options);
                        tcs.SetResult(fm);
                    }
                    catch (Exception ex)
                    {
                        tcs.SetException(ex);
                    }
                }) != true)
            {
                tcs.TrySetResult(null);
            }

            // A null here, from the picker or from the fallback above, leaves result as Canceled.
            FileResult? r = tcs.Task.Result;
            if (r != null)
            {
                list.Add(r.FullPath);
                result = UIResult.OK;
            }
        }

        files = [.. list];
        return result;
    }

    public UIResult SaveFile(
        string title, string fileType, out string file)
    {
        file = string.Empty;

        return UIResult.OK;
    }

    public UIResult FolderSelect(
        string title, out string folder)
    {
        folder = string.Empty;
        UIResult result = UIResult.Canceled;

        // The picker has to be started on the main thread, and Wait() then blocks the caller until
        // it returns. Exceptions from the picker are not caught here, so they reach the caller
        // wrapped in AggregateException.
        var cts = Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(async () =>
        {
            var fm = await FolderPicker.Default.PickAsync();
            return fm;
        });
        cts.Wait();
        // When IsSuccessful is false, folder stays empty and Canceled is returned.
        if (cts.Result.IsSuccessful)
        {
            folder = cts.Result.Folder.Path;
            result = UIResult.OK;
        }

        return result;
    }
}
