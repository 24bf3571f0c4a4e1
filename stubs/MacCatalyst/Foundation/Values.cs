// Stand-in for Apple's Foundation framework value classes (NSString, NSNumber, NSNull, NSData, NSArray,
// NSDictionary, NSSet), for building and running the Mac Catalyst code on Linux.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ObjCRuntime;

namespace Foundation
{
    public class NSString : NSObject
    {
        readonly string value;

        public NSString(string str)
        {
            value = str ?? throw new ArgumentNullException(nameof(str));
        }

        public nint Length => value.Length;

        public static implicit operator string(NSString str) => str?.value;
        public static explicit operator NSString(string str) => str == null ? null : new NSString(str);

        public override string ToString() => value;
        public override bool Equals(object obj) => obj is NSString s && s.value == value;
        public override int GetHashCode() => value.GetHashCode();
    }

    public class NSValue : NSObject
    {
    }

    /// <summary>A number or a boolean, as a JavaScript number or boolean arrives from a page.</summary>
    public class NSNumber : NSValue
    {
        readonly double number;
        readonly bool isBool, isInteger;

        public NSNumber(bool value) { number = value ? 1 : 0; isBool = true; }
        public NSNumber(int value) { number = value; isInteger = true; }
        public NSNumber(long value) { number = value; isInteger = true; }
        public NSNumber(double value) { number = value; isInteger = false; }

        /// <summary>The value's text: "1"/"0" for booleans, digits for whole numbers.</summary>
        public override string ToString() =>
            isBool || isInteger || (number == Math.Floor(number) && Math.Abs(number) < 1e15)
                ? ((long)number).ToString(CultureInfo.InvariantCulture)
                : number.ToString("R", CultureInfo.InvariantCulture);

        public override bool Equals(object obj) => obj is NSNumber n && n.number == number;
        public override int GetHashCode() => number.GetHashCode();
    }

    public class NSNull : NSObject
    {
        NSNull() { }
        public static NSNull Null { get; } = new NSNull();
        public override string ToString() => "<null>";
    }

    /// <summary>
    /// This stub holds text only, and a new NSData is empty. Apple's NSData holds raw bytes, so
    /// binary content cannot be carried by this stub.
    /// </summary>
    public class NSData : NSObject
    {
        readonly string text = string.Empty;

        public static NSData FromString(string s) => new NSData(s ?? string.Empty);

        public NSData() { }
        NSData(string s) { text = s; }

        public override string ToString() => text;
    }

    public class NSArray : NSObject, IEnumerable<NSObject>
    {
        readonly INativeObject[] items;

        public NSArray() : this(Array.Empty<INativeObject>()) { }
        internal NSArray(INativeObject[] items) { this.items = items; }

        public nuint Count => (nuint)items.Length;

        public T GetItem<T>(nuint index) where T : class, INativeObject => items[(int)index] as T;

        /// <summary>An array of the objects behind the given handles.</summary>
        public static NSArray FromIntPtrs(NativeHandle[] vals) =>
            new NSArray(vals.Select(HandleTable.Lookup).ToArray());

        public IEnumerator<NSObject> GetEnumerator() => items.OfType<NSObject>().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString() => "(" + string.Join(", ", items.Select(i => i?.ToString())) + ")";
    }

    public class NSDictionary : NSObject, IEnumerable<KeyValuePair<NSObject, NSObject>>
    {
        readonly Dictionary<NSObject, NSObject> entries = new();

        public NSDictionary() { }

        internal void Set(NSObject key, NSObject value) => entries[key] = value;

        public nuint Count => (nuint)entries.Count;
        public NSObject[] Keys => entries.Keys.ToArray();
        public NSObject[] Values => entries.Values.ToArray();

        public NSObject this[NSObject key] => Get(key);
        public NSObject this[string key] => Get(new NSString(key));

        NSObject Get(NSObject key) => key != null && entries.TryGetValue(key, out var v) ? v : null;

        public IEnumerator<KeyValuePair<NSObject, NSObject>> GetEnumerator() => entries.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString() => "{" + string.Join("; ", entries.Select(e => $"{e.Key} = {e.Value}")) + "}";
    }

    public class NSSet<TKey> : NSObject, IEnumerable<TKey> where TKey : class, INativeObject
    {
        readonly TKey[] items;

        public NSSet(params TKey[] objs) { items = objs.Distinct().ToArray(); }

        public IEnumerator<TKey> GetEnumerator() => ((IEnumerable<TKey>)items).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
