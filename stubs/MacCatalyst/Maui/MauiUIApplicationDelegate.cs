// Stand-in for MAUI's Mac Catalyst application delegate (Microsoft.Maui.MauiUIApplicationDelegate), for
// building and running the Mac Catalyst code on Linux. When launching finishes it does what MAUI's Mac layer
// does: main-thread dispatcher, CreateMauiApp, the Application and its window, the window's page, a platform
// view for each view whose handler the program registered, Loaded.
using System;
using System.Linq;
using System.Reflection;
using Foundation;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Platform;
using UIKit;

namespace Microsoft.Maui
{
    public abstract class MauiUIApplicationDelegate : UIApplicationDelegate
    {
        /// <summary>The delegate of the running application (null when none runs).</summary>
        public static MauiUIApplicationDelegate Current => UIApplication.SharedApplication?.Delegate as MauiUIApplicationDelegate;

        protected abstract MauiApp CreateMauiApp();

        public IServiceProvider Services { get; private set; }
        public IApplication Application { get; private set; }
        public UIWindow Window { get; private set; }

        /// <summary>The page shown in the window (for a Shell, the page of its first content).</summary>
        public Page MainPage { get; private set; }

        public override bool FinishedLaunching(UIApplication application, NSDictionary launchOptions)
        {
            DispatcherProvider.SetCurrent(new MainThreadDispatcherProvider());
            Storage.MacCatalystFilePicker.Install();
            ApplicationModel.MacCatalystBrowser.Install();

            var mauiApp = CreateMauiApp();
            Services = mauiApp.Services;
            var context = new MauiContext(Services);

            Application = Services.GetRequiredService<IApplication>();
            var handler = new MacApplicationHandler();
            handler.SetMauiContext(context);
            Application.Handler = handler;

            var window = Application.CreateWindow(new ActivationState(context));
            Window = new UIWindow();
            MainPage = ShowPage(window, context);
            window.Created();
            window.Activated();
            return true;
        }

        /// <summary>The window's page, built (a Shell builds its current content's page) and given platform views.</summary>
        static Page ShowPage(IWindow window, IMauiContext context)
        {
            var page = window.Content as Page;
            if (page is Shell shell)
            {
                var content = shell.CurrentItem?.CurrentItem?.CurrentItem
                              ?? shell.Items.FirstOrDefault()?.Items.FirstOrDefault()?.Items.FirstOrDefault();
                if (content == null) return shell;
                // As the Mac does, the page gets its platform views before it joins the window (which raises
                // Loaded). The content keeps the page it built in its (internal) ContentCache.
                var cache = typeof(ShellContent).GetProperty("ContentCache", BindingFlags.Instance | BindingFlags.NonPublic);
                if (content.Content is Page own)
                {
                    page = own;
                }
                else if (content.ContentTemplate != null && cache != null)
                {
                    page = (Page)content.ContentTemplate.CreateContent();
                    CreatePlatformViews(page, context);
                    cache.SetValue(content, page);
                }
                else
                {
                    page = ((IShellContentController)content).GetOrCreateContent();
                }
            }
            if (page == null) return null;
            CreatePlatformViews(page, context);
            if (!page.IsLoaded) // a page not (yet) in the window: raised as the Mac raises it once shown
                typeof(VisualElement).GetMethod("SendLoaded", BindingFlags.Instance | BindingFlags.NonPublic, Type.EmptyTypes)
                    ?.Invoke(page, null);
            return page;
        }

        /// <summary>
        /// Gives each view in the page whose handler the program registered (not one of MAUI's own, which have no
        /// platform here) its handler, which creates its platform view.
        /// </summary>
        static void CreatePlatformViews(Page page, IMauiContext context)
        {
            var elements = new[] { (IVisualTreeElement)page }.Concat(page.GetVisualTreeDescendants()).OfType<IElement>().ToList();
            foreach (var element in elements)
            {
                if (element.Handler != null) continue;
                var handlerType = context.Handlers.GetHandlerType(element.GetType());
                if (handlerType == null || handlerType.Assembly.GetName().Name.StartsWith("Microsoft.Maui")) continue;
                element.ToHandler(context);
            }
        }

        public override bool OpenUrl(UIApplication app, NSUrl url, NSDictionary options) => false;
    }
}
