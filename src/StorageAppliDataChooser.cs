/*
 * Shows the platform folder picker, opened at defaultFolderName when that is non-empty, and
 * returns the path of the picked folder; when the picker gives back no folder, the caller's
 * default comes back unchanged, null or empty included.
 */
using System.Threading.Tasks;
using CommunityToolkit.Maui.Storage;

namespace zentaLio
{
    internal static class StorageAppliDataChooser
    {
        public static async Task<string> showDialog(string defaultFolderName)
        {
            string resultDir = defaultFolderName;
            FolderPickerResult result;
            if (string.IsNullOrEmpty(defaultFolderName))
            {
                result = await FolderPicker.Default.PickAsync(default);
            }
            else
            {
                result = await FolderPicker.Default.PickAsync(defaultFolderName, default);
            }
            if (result.Folder != null)
            {
                resultDir = result.Folder.Path;
            }
            else
            {
                resultDir = defaultFolderName;
            }
            return resultDir;
        }
    }
}
