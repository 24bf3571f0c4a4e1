// Stand-in for Apple's Foundation framework (NSObject, key-value observing, the Export/Register/Action
// attributes), for building and running the Mac Catalyst code on Linux.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using ObjCRuntime;

namespace Foundation
{
    /// <summary>Names the Objective-C selector of a method; the stand-in finds delegate callbacks by it.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Constructor)]
    public class ExportAttribute : Attribute
    {
        public ExportAttribute(string selector) { Selector = selector; }
        public string Selector { get; }
    }

    /// <summary>Names the Objective-C class of a managed class.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    /// <summary>Marks a method as a target-action handler (e.g. of a button).</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ActionAttribute : ExportAttribute
    {
        public ActionAttribute(string selector) : base(selector) { }
    }

    [Flags]
    public enum NSKeyValueObservingOptions : ulong
    {
        New = 1,
    }

    public class NSObject : INativeObject, IDisposable
    {
        readonly object kvoGate = new object();
        List<(NSObject observer, string keyPath, NSKeyValueObservingOptions options, IntPtr context)> observers;
        Dictionary<string, NSObject> values;

        public NSObject()
        {
            Handle = HandleTable.Register(this);
        }

        public NativeHandle Handle { get; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public override string ToString() => $"<{GetType().Name}: {Handle}>";

        // ---- conversion -------------------------------------------------------------------------------

        /// <summary>Wraps a .NET value the way the bridge does: string, number, bool, list, dictionary.</summary>
        public static NSObject FromObject(object obj)
        {
            switch (obj)
            {
                case null: return NSNull.Null;
                case NSObject o: return o;
                case string s: return new NSString(s);
                case bool b: return new NSNumber(b);
                case Uri u: return new NSUrl(u.OriginalString);
                case IDictionary d:
                    var dict = new NSDictionary();
                    foreach (DictionaryEntry e in d) dict.Set(FromObject(e.Key), FromObject(e.Value));
                    return dict;
                case IEnumerable list:
                    return new NSArray(list.Cast<object>().Select(FromObject).ToArray());
                case sbyte or byte or short or ushort or int or uint or long or ulong:
                    return new NSNumber(Convert.ToInt64(obj, System.Globalization.CultureInfo.InvariantCulture));
                case float or double or decimal:
                    return new NSNumber(Convert.ToDouble(obj, System.Globalization.CultureInfo.InvariantCulture));
                default:
                    throw new ArgumentException($"Don't know how to convert a {obj.GetType()} to an NSObject.");
            }
        }

        // ---- key-value coding and observing -----------------------------------------------------------

        public void SetValueForKey(NSObject value, NSString key)
        {
            lock (kvoGate) (values ??= new())[key.ToString()] = value;
            NotifyObservers(key.ToString(), value);
        }

        public NSObject ValueForKey(NSString key)
        {
            lock (kvoGate) return values != null && values.TryGetValue(key.ToString(), out var v) ? v : null;
        }

        public void AddObserver(NSObject observer, string keyPath, NSKeyValueObservingOptions options, IntPtr context)
        {
            lock (kvoGate) (observers ??= new()).Add((observer, keyPath, options, context));
        }

        public void RemoveObserver(NSObject observer, string keyPath, IntPtr context)
        {
            lock (kvoGate)
            {
                int i = observers?.FindIndex(o => o.observer == observer && o.keyPath == keyPath && o.context == context) ?? -1;
                if (i < 0)
                    throw new InvalidOperationException(
                        $"Cannot remove an observer {observer} for the key path \"{keyPath}\" from {this} because it is not registered as an observer.");
                observers.RemoveAt(i);
            }
        }

        public virtual void ObserveValue(NSString keyPath, NSObject ofObject, NSDictionary change, IntPtr context)
        {
        }

        /// <summary>Tells the observers of <paramref name="key"/> that it now holds <paramref name="newValue"/>.</summary>
        internal void NotifyObservers(string key, NSObject newValue)
        {
            (NSObject observer, string keyPath, NSKeyValueObservingOptions options, IntPtr context)[] targets;
            lock (kvoGate)
            {
                if (observers == null) return;
                targets = observers.Where(o => o.keyPath == key).ToArray();
            }
            foreach (var t in targets)
            {
                var change = new NSDictionary();
                change.Set(new NSString("kind"), new NSNumber(1));
                if ((t.options & NSKeyValueObservingOptions.New) != 0)
                    change.Set(new NSString("new"), newValue ?? NSNull.Null);
                t.observer.ObserveValue(new NSString(key), this, change, t.context);
            }
        }

        // ---- selectors --------------------------------------------------------------------------------

        public virtual bool RespondsToSelector(Selector sel) => FindExport(this, sel?.Name, false) != null;

        /// <summary>
        /// Finds the method of <paramref name="target"/> exported under <paramref name="selector"/>, as the
        /// Objective-C runtime does. With <paramref name="implementedByApp"/>, methods that only this stand-in
        /// declares (a base class's default) do not count: the delegate does not implement that selector.
        /// </summary>
        internal static MethodInfo FindExport(object target, string selector, bool implementedByApp)
        {
            if (target == null || selector == null) return null;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                foreach (var m in type.GetMethods(flags | BindingFlags.DeclaredOnly))
                {
                    var export = m.GetCustomAttribute<ExportAttribute>(true);
                    if (export?.Selector != selector) continue;
                    if (implementedByApp && m.DeclaringType.Assembly == typeof(NSObject).Assembly) return null;
                    return m;
                }
            }
            return null;
        }

        /// <summary>Calls the method of <paramref name="target"/> exported as <paramref name="selector"/>, if it has one (null if not), with its own exceptions.</summary>
        internal static object SendExport(object target, string selector, bool implementedByApp, params object[] args)
        {
            var method = FindExport(target, selector, implementedByApp);
            if (method == null) return null;
            try
            {
                return method.Invoke(target, args);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        // ---- main thread ------------------------------------------------------------------------------

        /// <summary>Runs the action on the main thread and waits for it.</summary>
        public void InvokeOnMainThread(Action action) => MainLoop.Invoke(action);

        /// <summary>Queues the action on the main thread.</summary>
        public void BeginInvokeOnMainThread(Action action) => MainLoop.Dispatch(action);
    }
}
