// Stand-in for Apple's Foundation system services (NSUserDefaults, NSFileManager, NSItemProvider), for
// building and running the Mac Catalyst code on Linux. The user defaults are kept in a JSON file under the
// user's configuration folder; the Downloads folder is ~/Downloads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;

namespace Foundation
{
    public class NSUserDefaults : NSObject
    {
        readonly string file;
        Dictionary<string, string> values;

        NSUserDefaults(string file) { this.file = file; }

        /// <summary>
        /// The program's defaults: ~/.config/NSUserDefaults/&lt;entry assembly name&gt;.json (or under
        /// $XDG_CONFIG_HOME), kept across runs as the Mac keeps them.
        /// </summary>
        public static NSUserDefaults StandardUserDefaults { get; } = new NSUserDefaults(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify),
            "NSUserDefaults", (Assembly.GetEntryAssembly()?.GetName().Name ?? "app") + ".json"));

        public void SetString(string value, string defaultName)
        {
            lock (this)
            {
                Load();
                if (value == null) values.Remove(defaultName); else values[defaultName] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, JsonSerializer.Serialize(values));
            }
        }

        public string StringForKey(string defaultName)
        {
            lock (this)
            {
                Load();
                return values.TryGetValue(defaultName, out var v) ? v : null;
            }
        }

        void Load()
        {
            if (values != null) return;
            values = File.Exists(file)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) ?? new()
                : new();
        }
    }

    public enum NSSearchPathDirectory : ulong
    {
        ApplicationSupportDirectory = 14,
        DownloadsDirectory = 15,
    }

    [Flags]
    public enum NSSearchPathDomain : ulong
    {
        None = 0,
        User = 1,
        All = 0x0ffff,
    }

    public class NSFileManager : NSObject
    {
        NSFileManager() { }

        public static NSFileManager DefaultManager { get; } = new NSFileManager();

        /// <summary>The user's folder of that kind (it exists on every Mac, so it is made when missing).</summary>
        public NSUrl[] GetUrls(NSSearchPathDirectory directory, NSSearchPathDomain domains)
        {
            if ((domains & NSSearchPathDomain.User) == 0) return Array.Empty<NSUrl>();
            string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile, Environment.SpecialFolderOption.DoNotVerify);
            string path = directory switch
            {
                NSSearchPathDirectory.DownloadsDirectory => Path.Combine(home, "Downloads"),
                // this machine's place for per-user application data (~/.local/share)
                NSSearchPathDirectory.ApplicationSupportDirectory => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify),
                _ => null,
            };
            if (path == null) return Array.Empty<NSUrl>();
            Directory.CreateDirectory(path);
            return new[] { NSUrl.FromPath(path, true) };
        }
    }

    /// <summary>An item being dragged or shared; here one file or folder of this machine.</summary>
    public class NSItemProvider : NSObject
    {
        readonly NSUrl fileUrl;

        public NSItemProvider(NSUrl fileUrl)
        {
            this.fileUrl = fileUrl;
        }

        bool IsDirectory => Directory.Exists(fileUrl.Path);

        /// <summary>A file conforms to public.item and public.data; a folder to public.item, public.directory and public.folder.</summary>
        public bool HasItemConformingTo(string typeIdentifier) => typeIdentifier switch
        {
            "public.item" => true,
            "public.directory" or "public.folder" => IsDirectory,
            "public.data" => !IsDirectory,
            _ => false,
        };

        /// <summary>Hands the item's file URL (or an error) to the handler, later and on another thread.</summary>
        public void LoadItem(string typeIdentifier, NSDictionary options, Action<NSObject, NSError> completionHandler)
        {
            bool ok = HasItemConformingTo(typeIdentifier);
            Task.Run(() =>
            {
                if (ok) completionHandler?.Invoke(fileUrl, null);
                else completionHandler?.Invoke(null, NSError.Create("NSItemProviderErrorDomain", -1000,
                    $"Cannot load representation of type {typeIdentifier}"));
            });
        }
    }
}
