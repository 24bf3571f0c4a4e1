// Stand-in for MAUI Essentials' Mac Catalyst file picker (what FilePicker.Default is on a Mac: the platform's
// open panel, a UIDocumentPickerViewController), for running the Mac Catalyst code on Linux. Plain net10.0
// Essentials has no picker of its own (it throws); MauiUIApplicationDelegate installs this one as FilePicker's
// default, as the Mac build of Essentials brings its own. The user at the open panel is whoever sets Chooser:
// it names the files picked, which must exist; with no chooser set, nobody picks and the panel is cancelled.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Microsoft.Maui.Storage
{
    public static class MacCatalystFilePicker
    {
        /// <summary>
        /// Plays the user at the open panel: called with the caller's options and whether several files may be
        /// picked; answers the paths picked, or null (or none) to cancel.
        /// </summary>
        public static Func<PickOptions, bool, Task<string[]>> Chooser { get; set; }

        /// <summary>Makes this picker FilePicker.Default (and so the one static FilePicker.PickAsync uses).</summary>
        internal static void Install() =>
            typeof(FilePicker).GetMethod("SetDefault", BindingFlags.NonPublic | BindingFlags.Static)
                ?.Invoke(null, new object[] { new Picker() });

        sealed class Picker : IFilePicker
        {
            public async Task<FileResult> PickAsync(PickOptions options = null) =>
                (await Pick(options, false)).FirstOrDefault();

            public Task<IEnumerable<FileResult>> PickMultipleAsync(PickOptions options = null) => Pick(options, true);

            static async Task<IEnumerable<FileResult>> Pick(PickOptions options, bool multiple)
            {
                var chooser = Chooser;
                var paths = chooser == null ? null : await chooser(options ?? PickOptions.Default, multiple);
                var picked = (paths ?? Array.Empty<string>()).Select(Path.GetFullPath).ToList();
                var missing = picked.FirstOrDefault(p => !File.Exists(p));
                if (missing != null) throw new FileNotFoundException("The picked file does not exist.", missing);
                return picked.Take(multiple ? picked.Count : 1).Select(p => new FileResult(p)).ToList();
            }
        }
    }
}
