// Stand-in for Apple's WebKit configuration classes (WKWebViewConfiguration, WKPreferences, WKProcessPool,
// WKWebsiteDataStore, WKHttpCookieStore, WKUserContentController, WKUserScript, WKScriptMessage), for
// building and running the Mac Catalyst code on Linux. A data store's cookies are kept in memory and sent
// with the web view's requests; the content controller keeps the message handlers registered on it and
// delivers the messages a page posts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Foundation;
using ObjCRuntime;

namespace WebKit
{
    [Flags]
    public enum WKAudiovisualMediaTypes : ulong
    {
        None = 0,
        All = ulong.MaxValue,
    }

    public class WKPreferences : NSObject
    {
        public bool JavaScriptEnabled { get; set; } = true;
        public bool JavaScriptCanOpenWindowsAutomatically { get; set; }
    }

    public class WKProcessPool : NSObject
    {
    }

    public class WKWebViewConfiguration : NSObject
    {
        public WKPreferences Preferences { get; set; } = new WKPreferences();
        public WKProcessPool ProcessPool { get; set; } = new WKProcessPool();
        public bool AllowsAirPlayForMediaPlayback { get; set; } = true;
        public WKAudiovisualMediaTypes MediaTypesRequiringUserActionForPlayback { get; set; } = WKAudiovisualMediaTypes.All;
        public WKWebsiteDataStore WebsiteDataStore { get; set; } = WKWebsiteDataStore.DefaultDataStore;
        public WKUserContentController UserContentController { get; set; } = new WKUserContentController();
    }

    public static class WKWebsiteDataType
    {
        public static NSString DiskCache { get; } = new NSString("WKWebsiteDataTypeDiskCache");
        public static NSString FetchCache { get; } = new NSString("WKWebsiteDataTypeFetchCache");
        public static NSString MemoryCache { get; } = new NSString("WKWebsiteDataTypeMemoryCache");
        public static NSString LocalStorage { get; } = new NSString("WKWebsiteDataTypeLocalStorage");
        public static NSString SessionStorage { get; } = new NSString("WKWebsiteDataTypeSessionStorage");
        public static NSString OfflineWebApplicationCache { get; } = new NSString("WKWebsiteDataTypeOfflineWebApplicationCache");
        public static NSString IndexedDBDatabases { get; } = new NSString("WKWebsiteDataTypeIndexedDBDatabases");
        public static NSString WebSQLDatabases { get; } = new NSString("WKWebsiteDataTypeWebSQLDatabases");
    }

    /// <summary>Where web views keep cookies; requests of the web views using a store go through its HTTP client.</summary>
    public class WKWebsiteDataStore : NSObject
    {
        HttpClient client;

        WKWebsiteDataStore(bool persistent)
        {
            IsPersistent = persistent;
        }

        /// <summary>The one shared store (kept in memory here, for the life of the process).</summary>
        public static WKWebsiteDataStore DefaultDataStore { get; } = new WKWebsiteDataStore(true);

        /// <summary>A new private store each time: nothing in it outlives it.</summary>
        public static WKWebsiteDataStore NonPersistentDataStore => new WKWebsiteDataStore(false);

        public bool IsPersistent { get; }
        public WKHttpCookieStore HttpCookieStore { get; } = new WKHttpCookieStore();

        /// <summary>
        /// Removes the given kinds of data changed since the date. This stand-in keeps no caches, local storage
        /// or databases, so there is nothing of those kinds to remove; the handler is called on the main thread.
        /// </summary>
        public void RemoveDataOfTypes(NSSet<NSString> dataTypes, NSDate modifiedSince, Action completionHandler)
        {
            MainLoop.Dispatch(() => completionHandler?.Invoke());
        }

        /// <summary>The HTTP client the web views of this store load with: this store's cookies, no automatic redirects.</summary>
        internal HttpClient Client
        {
            get
            {
                lock (this)
                    return client ??= new HttpClient(new HttpClientHandler
                    {
                        CookieContainer = HttpCookieStore.Container,
                        UseCookies = true,
                        AllowAutoRedirect = false,
                        AutomaticDecompression = DecompressionMethods.All,
                    })
                    { Timeout = TimeSpan.FromSeconds(60) };
            }
        }
    }

    public class WKHttpCookieStore : NSObject
    {
        internal CookieContainer Container { get; } = new CookieContainer();

        NSHttpCookie[] Snapshot() => Container.GetAllCookies().Where(c => !c.Expired).Select(c => new NSHttpCookie(c)).ToArray();

        /// <summary>Hands all cookies to the handler, on the main thread.</summary>
        public void GetAllCookies(Action<NSHttpCookie[]> completionHandler)
        {
            var cookies = Snapshot();
            MainLoop.Dispatch(() => completionHandler(cookies));
        }

        public Task<NSHttpCookie[]> GetAllCookiesAsync() => Task.FromResult(Snapshot());

        public Task SetCookieAsync(NSHttpCookie cookie)
        {
            Container.Add(cookie.ToCookie());
            return Task.CompletedTask;
        }
    }

    public enum WKUserScriptInjectionTime : long
    {
        AtDocumentStart = 0,
        AtDocumentEnd = 1,
    }

    public class WKUserScript : NSObject
    {
        public WKUserScript(NSString source, WKUserScriptInjectionTime injectionTime, bool isForMainFrameOnly)
        {
            Source = source;
            InjectionTime = injectionTime;
        }

        public NSString Source { get; }
        public WKUserScriptInjectionTime InjectionTime { get; }
    }

    /// <summary>A message a page posted with window.webkit.messageHandlers.&lt;name&gt;.postMessage(body).</summary>
    public class WKScriptMessage : NSObject
    {
        internal WKScriptMessage(string name, NSObject body)
        {
            Name = name;
            Body = body;
        }

        public string Name { get; }

        /// <summary>The posted value: NSString, NSNumber, NSArray, NSDictionary or NSNull.</summary>
        public NSObject Body { get; }
    }

    public interface IWKScriptMessageHandler : INativeObject, IDisposable
    {
        [Export("userContentController:didReceiveScriptMessage:")]
        void DidReceiveScriptMessage(WKUserContentController userContentController, WKScriptMessage message);
    }

    public class WKUserContentController : NSObject
    {
        readonly Dictionary<string, IWKScriptMessageHandler> handlers = new();

        /// <summary>No JavaScript runs here, so the script is not kept: the page's calls are played through PostMessage.</summary>
        public void AddUserScript(WKUserScript userScript)
        {
        }

        public void AddScriptMessageHandler(IWKScriptMessageHandler scriptMessageHandler, string name)
        {
            lock (handlers)
            {
                if (handlers.ContainsKey(name))
                    throw new ArgumentException($"Attempt to add script message handler with name '{name}' when one already exists.");
                handlers[name] = scriptMessageHandler;
            }
        }

        public void RemoveScriptMessageHandler(string name)
        {
            lock (handlers) handlers.Remove(name);
        }

        /// <summary>
        /// Plays a page posting <paramref name="body"/> to the handler registered as <paramref name="name"/>:
        /// the body is turned into what WebKit hands over (string → NSString, number/bool → NSNumber, list →
        /// NSArray, dictionary → NSDictionary, null → NSNull) and the handler's DidReceiveScriptMessage runs on
        /// the main thread. The task ends when it has run (false: no handler has that name, the page's
        /// postMessage call would fail).
        /// </summary>
        public Task<bool> PostMessage(string name, object body)
        {
            IWKScriptMessageHandler handler;
            lock (handlers) handlers.TryGetValue(name, out handler);
            if (handler == null) return Task.FromResult(false);
            var message = new WKScriptMessage(name, NSObject.FromObject(body));
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            MainLoop.Dispatch(() =>
            {
                try
                {
                    handler.DidReceiveScriptMessage(this, message);
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                    if (MainLoop.Current != null) throw;  // an exception in a handler ends the application
                }
            });
            return done.Task;
        }
    }
}
