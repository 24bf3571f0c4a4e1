/*
 * InitLifecycleEvents returns the MAUI builder unchanged, registering no lifecycle handlers, and
 * LogEvent returns true without logging anything.
 */
using System.Security.Cryptography;
using Foundation;
using Microsoft.Maui.Hosting;
using UIKit;
using WebKit;
using CoreGraphics;

namespace zentaLio.PlatformAbstractionLayer
{
    public class OAuth2NativeAppAdapter
    {
        public static MauiAppBuilder InitLifecycleEvents( MauiAppBuilder builder )
        {
            return builder;
        }

        static bool LogEvent(string eventName, string type = null)
        {
            return true;
        }
    }
}
