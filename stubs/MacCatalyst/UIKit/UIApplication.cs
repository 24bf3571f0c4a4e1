// Stand-in for Apple's UIKit application object (UIApplication, UIApplicationDelegate, UIApplication.Main),
// for building and running the Mac Catalyst code on Linux. UIApplication.Main makes the calling thread the
// main thread and runs its loop until the application is asked to quit.
using System;
using System.Linq;
using Foundation;

namespace UIKit
{
    public class UIResponder : NSObject
    {
    }

    /// <summary>The application's delegate: told when launching finishes and when a URL is opened with the app.</summary>
    public class UIApplicationDelegate : UIResponder
    {
        [Export("application:didFinishLaunchingWithOptions:")]
        public virtual bool FinishedLaunching(UIApplication application, NSDictionary launchOptions) => true;

        [Export("application:openURL:options:")]
        public virtual bool OpenUrl(UIApplication app, NSUrl url, NSDictionary options) => false;
    }

    public class UIApplication : UIResponder
    {
        MainLoop loop;

        /// <summary>The running application; null before UIApplication.Main starts and after it returns.</summary>
        public static UIApplication SharedApplication { get; private set; }

        /// <summary>
        /// Raised on the main thread once the delegate's FinishedLaunching has returned (a test hook: the
        /// program is up, its window and page are built).
        /// </summary>
        public static event EventHandler Launched;

        /// <summary>Raised with a web or file URL that OpenUrl hands to another application (the browser).</summary>
        public static event EventHandler<string> ExternalUrlOpened;

        public UIApplicationDelegate Delegate { get; private set; }

        /// <summary>
        /// Runs the application: the calling thread becomes the main thread; the delegate (of class
        /// <paramref name="delegateClass"/>) is created and told that launching finished; then the main loop runs
        /// until the application quits (Application.Quit), and this returns. An exception thrown on the main
        /// thread and not caught ends the application and comes out of here.
        /// </summary>
        public static void Main(string[] args, Type principalClass, Type delegateClass)
        {
            if (SharedApplication != null)
                throw new InvalidOperationException("UIApplication.Main is already running.");
            if (delegateClass == null)
                throw new ArgumentNullException(nameof(delegateClass));
            var loop = MainLoop.Start();
            try
            {
                var app = principalClass == null ? new UIApplication() : (UIApplication)Activator.CreateInstance(principalClass);
                app.loop = loop;
                SharedApplication = app;
                app.Delegate = (UIApplicationDelegate)Activator.CreateInstance(delegateClass);
                loop.Post(() =>
                {
                    app.Delegate.FinishedLaunching(app, new NSDictionary());
                    Launched?.Invoke(app, EventArgs.Empty);
                });
                loop.Run(null);
            }
            finally
            {
                loop.End();
                SharedApplication = null;
            }
        }

        /// <summary>As <see cref="Main(string[], Type, Type)"/>, with the classes named (by Register name or type name).</summary>
        public static void Main(string[] args, string principalClassName, string delegateClassName) =>
            Main(args, FindClass(principalClassName), FindClass(delegateClassName));

        static Type FindClass(string name)
        {
            if (name == null) return null;
            return AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
                .FirstOrDefault(t => (t.GetCustomAttributes(typeof(RegisterAttribute), false).FirstOrDefault() as RegisterAttribute)?.Name == name
                                     || t.FullName == name || t.Name == name)
                ?? throw new ArgumentException($"No class named {name}.");
        }

        /// <summary>Ends the main loop once control returns to it (what Application.Quit does here).</summary>
        internal void Terminate() => loop?.RequestQuit();

        /// <summary>
        /// Opens a URL as macOS does: a link with a custom scheme (such as "myapp://...") goes to this
        /// application, whose delegate's OpenUrl gets it on the main thread; this waits for that. A web or file
        /// URL goes to another application (the browser): whoever plays it gets <see cref="ExternalUrlOpened"/>;
        /// with nobody listening, this machine's xdg-open is asked, else false.
        /// </summary>
        public bool OpenUrl(NSUrl url)
        {
            var scheme = url?.Scheme?.ToLowerInvariant();
            if (scheme is "http" or "https" or "file")
            {
                if (ExternalUrlOpened != null) { ExternalUrlOpened(this, url.AbsoluteString); return true; }
                try { System.Diagnostics.Process.Start("xdg-open", url.AbsoluteString)?.Dispose(); return true; }
                catch (System.ComponentModel.Win32Exception) { return false; }
            }
            if (scheme == null || scheme is "mailto" or "about") return false;
            var del = Delegate;
            if (del == null) return false;
            MainLoop.Invoke(() => del.OpenUrl(this, url, new NSDictionary()));
            return true;
        }
    }
}
