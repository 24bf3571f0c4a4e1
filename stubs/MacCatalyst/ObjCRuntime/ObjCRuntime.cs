// Stand-in for Apple's Objective-C runtime bindings (ObjCRuntime: NativeHandle, INativeObject, Selector,
// Dlfcn), for building and running the Mac Catalyst code on Linux. Handles are numbers this stand-in
// hands out; Dlfcn calls the real dlopen/dlsym of this machine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace ObjCRuntime
{
    /// <summary>The handle of a native object.</summary>
    public readonly struct NativeHandle : IEquatable<NativeHandle>
    {
        readonly IntPtr handle;
        public NativeHandle(IntPtr handle) { this.handle = handle; }
        public static NativeHandle Zero => default;
        public static implicit operator IntPtr(NativeHandle h) => h.handle;
        public static implicit operator NativeHandle(IntPtr h) => new NativeHandle(h);
        public static bool operator ==(NativeHandle a, NativeHandle b) => a.handle == b.handle;
        public static bool operator !=(NativeHandle a, NativeHandle b) => a.handle != b.handle;
        public bool Equals(NativeHandle other) => handle == other.handle;
        public override bool Equals(object obj) => obj is NativeHandle h && Equals(h);
        public override int GetHashCode() => handle.GetHashCode();
        public override string ToString() => "0x" + handle.ToString("x");
    }

    public interface INativeObject
    {
        NativeHandle Handle { get; }
    }

    /// <summary>Hands out handles and finds the live object behind one.</summary>
    internal static class HandleTable
    {
        static long next = 0x1000;
        static readonly Dictionary<IntPtr, WeakReference<INativeObject>> objects = new();

        public static NativeHandle Register(INativeObject o)
        {
            lock (objects)
            {
                next += 0x10;
                if ((next & 0x3fff0) == 0) // now and then, forget objects that are gone
                    foreach (var dead in objects.Where(e => !e.Value.TryGetTarget(out _)).Select(e => e.Key).ToList())
                        objects.Remove(dead);
                var h = new IntPtr(next);
                objects[h] = new WeakReference<INativeObject>(o);
                return h;
            }
        }

        public static INativeObject Lookup(NativeHandle h)
        {
            lock (objects)
                return objects.TryGetValue(h, out var w) && w.TryGetTarget(out var o) ? o : null;
        }
    }

    /// <summary>An Objective-C selector: a method name such as "webView:didFinishNavigation:".</summary>
    public class Selector : INativeObject
    {
        static readonly Dictionary<string, NativeHandle> registered = new();

        public Selector(string name)
        {
            Name = name;
            lock (registered)
            {
                if (!registered.TryGetValue(name, out var h))
                    registered[name] = h = HandleTable.Register(this);
                Handle = h;
            }
        }

        public string Name { get; }
        public NativeHandle Handle { get; }
    }

    /// <summary>dlopen/dlsym, answered by this machine's dynamic loader (libdl).</summary>
    public static class Dlfcn
    {
        const string LibDl = "libdl.so.2";

        [DllImport(LibDl, EntryPoint = "dlopen")]
        static extern IntPtr native_dlopen(string path, int mode);

        [DllImport(LibDl, EntryPoint = "dlsym")]
        static extern IntPtr native_dlsym(IntPtr handle, string symbol);

        /// <summary>
        /// Loads a library. The mode uses the Mac's flag values (RTLD_LAZY 1, RTLD_NOW 2, RTLD_LOCAL 4,
        /// RTLD_GLOBAL 8); they are turned into this machine's. A mode with neither LAZY nor NOW, which the
        /// Mac accepts, loads lazily.
        /// </summary>
        public static IntPtr dlopen(string path, int mode)
        {
            if (path == string.Empty) return IntPtr.Zero; // the Mac finds no image there (libdl here gives the program)
            int linuxMode = mode & 3;
            if (linuxMode == 0) linuxMode = 1;          // RTLD_LAZY
            if ((mode & 8) != 0) linuxMode |= 0x100;    // RTLD_GLOBAL
            return native_dlopen(path, linuxMode);
        }

        public static IntPtr dlsym(IntPtr handle, string symbol) => native_dlsym(handle, symbol);
    }
}
