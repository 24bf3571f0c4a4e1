// Stand-in for MAUI Essentials' Mac Catalyst browser (what Browser.Default is on a Mac: it opens the URL in the
// system browser), for running the Mac Catalyst code on Linux. Plain net10.0 Essentials has no browser of its
// own (it throws); MauiUIApplicationDelegate installs this one as Browser's default, as the Mac build of
// Essentials brings its own. The URL goes through UIApplication.OpenUrl, which hands it to the browser.
using System;
using System.Reflection;
using System.Threading.Tasks;
using Foundation;
using UIKit;

namespace Microsoft.Maui.ApplicationModel
{
    static class MacCatalystBrowser
    {
        /// <summary>Makes this browser Browser.Default (and so the one static Browser.OpenAsync uses).</summary>
        internal static void Install() =>
            typeof(Browser).GetMethod("SetDefault", BindingFlags.NonPublic | BindingFlags.Static)
                ?.Invoke(null, new object[] { new SystemBrowser() });

        sealed class SystemBrowser : IBrowser
        {
            public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options) =>
                Task.FromResult(UIApplication.SharedApplication?.OpenUrl(new NSUrl(uri.AbsoluteUri)) == true);
        }
    }
}
