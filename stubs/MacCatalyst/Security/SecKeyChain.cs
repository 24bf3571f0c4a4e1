// Stand-in for Apple's Security framework keychain (generic passwords), for running the Mac Catalyst code on
// Linux: the items are kept in a file of this user's (~/.config/keychain/<entry assembly>.json).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using Foundation;

namespace Security
{
    public enum SecKind { GenericPassword }

    public enum SecStatusCode { Success = 0, DuplicateItem = -25299, ItemNotFound = -25300 }

    public class SecRecord
    {
        /// <summary>
        /// The kind is ignored in this stub, unlike Apple's SecRecord, which keeps it as the
        /// record's item class.
        /// </summary>
        public SecRecord(SecKind kind) { }

        public string Service { get; set; }
        public string Account { get; set; }
        public string Label { get; set; }
        public NSData ValueData { get; set; }
    }

    public static class SecKeyChain
    {
        static readonly object gate = new();

        static string StorePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify),
            "keychain", (Assembly.GetEntryAssembly()?.GetName().Name ?? "app") + ".json");

        // service -> [account, password]
        static Dictionary<string, string[]> Load() =>
            File.Exists(StorePath) ? JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(StorePath)) : new();

        static void Save(Dictionary<string, string[]> items)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(StorePath));
            File.WriteAllText(StorePath, JsonSerializer.Serialize(items));
        }

        public static SecStatusCode Add(SecRecord record)
        {
            lock (gate)
            {
                var items = Load();
                // Items are keyed by service alone here, so a second account under the same
                // service gets DuplicateItem; Apple's keychain keys a generic password by service
                // and account together.
                if (items.ContainsKey(record.Service)) return SecStatusCode.DuplicateItem;
                items[record.Service] = new[] { record.Account, record.ValueData?.ToString() };
                Save(items);
                return SecStatusCode.Success;
            }
        }

        public static SecRecord QueryAsRecord(SecRecord query, out SecStatusCode result)
        {
            lock (gate)
            {
                result = Load().TryGetValue(query.Service, out var item) ? SecStatusCode.Success : SecStatusCode.ItemNotFound;
                return result != SecStatusCode.Success ? null
                    : new SecRecord(SecKind.GenericPassword) { Service = query.Service, Account = item[0], ValueData = NSData.FromString(item[1]) };
            }
        }

        public static SecStatusCode Remove(SecRecord record)
        {
            lock (gate)
            {
                var items = Load();
                if (!items.Remove(record.Service)) return SecStatusCode.ItemNotFound;
                Save(items);
                return SecStatusCode.Success;
            }
        }
    }
}
