// Stand-in for Apple's WebKit web view (WKWebView), for building and running the Mac Catalyst code on Linux.
// LoadRequest really fetches the URL (HttpClient, with the data store's cookies), follows redirects, asks
// the navigation delegate for credentials and policies, and reports the load through the delegate's
// [Export("webView:...")] callbacks, as WebKit does; it sets Url, Title (from the page's <title>) and
// IsLoading. There is no JavaScript engine: EvaluateJavaScriptAsync hands the script to ScriptHandler (whoever
// plays the page); with none, it answers as a page that defines no functions of its own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CoreGraphics;
using Foundation;
using UIKit;

namespace WebKit
{
    public class WKWebView : UIView
    {
        /// <summary>The user agent of a web view without a CustomUserAgent.</summary>
        public const string DefaultUserAgent = "Mozilla/5.0 (Macintosh; Intel Mac OS X 10_15_7) AppleWebKit/605.1.15 (KHTML, like Gecko)";

        const int MaxRedirects = 20;
        const int MaxAuthenticationAttempts = 5;

        NSUrl url;
        string title;
        bool isLoading;
        double estimatedProgress;
        int generation;

        static WKWebView()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        public WKWebView(CGRect frame, WKWebViewConfiguration configuration) : base(frame)
        {
            Configuration = configuration ?? new WKWebViewConfiguration();
            AddInteraction(new UIDropInteraction(new PageDrop()));
        }

        /// <summary>
        /// WebKit's own drop handling: it offers a drop to the page's script (drag events), and the page decides.
        /// There is no JavaScript engine here, so no page takes a drop: the delegate proposes nothing.
        /// </summary>
        sealed class PageDrop : NSObject, IUIDropInteractionDelegate
        {
        }

        public WKWebViewConfiguration Configuration { get; }
        public string CustomUserAgent { get; set; }
        public bool AllowsBackForwardNavigationGestures { get; set; }
        public bool AllowsLinkPreview { get; set; } = true;

        /// <summary>The navigation delegate; its callbacks are found by their Export selectors.</summary>
        public NSObject WeakNavigationDelegate { get; set; }

        public NSUrl Url { get => url; private set { url = value; NotifyObservers("URL", value); } }
        public string Title { get => title; private set { title = value; NotifyObservers("title", value == null ? null : new NSString(value)); } }
        public bool IsLoading { get => isLoading; private set { isLoading = value; NotifyObservers("loading", new NSNumber(value)); } }
        public double EstimatedProgress { get => estimatedProgress; private set { estimatedProgress = value; NotifyObservers("estimatedProgress", new NSNumber(value)); } }

        /// <summary>The latest load (test hook): ends when its last delegate callback has returned.</summary>
        public Task NavigationTask { get; private set; } = Task.CompletedTask;

        // ---- scripts ----------------------------------------------------------------------------------

        /// <summary>
        /// Whoever plays the page (test hook): gets each script the program evaluates and answers for the page.
        /// The answer is turned into what WebKit returns: a string → NSString, a number or bool → NSNumber, a
        /// list → NSArray, a dictionary → NSDictionary, an NSObject as it is (NSNull.Null for JavaScript null),
        /// and null → undefined (which WebKit reports as an error of unsupported result type); a Task&lt;object&gt;
        /// is awaited first. A thrown NSErrorException is passed on; any other exception is a JavaScript
        /// exception in the page. To answer as a page without functions of its own, call
        /// <see cref="DefaultScriptResult"/>. When null, every script gets that default answer.
        /// </summary>
        public static Func<WKWebView, string, object> ScriptHandler { get; set; }

        public async Task<NSObject> EvaluateJavaScriptAsync(string javascript)
        {
            object result;
            try
            {
                result = ScriptHandler != null ? ScriptHandler(this, javascript) : DefaultScriptResult(this, javascript);
                if (result is Task<object> pending) result = await pending;
            }
            catch (NSErrorException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw ScriptError(WKErrorCode.JavaScriptExceptionOccurred, "A JavaScript exception occurred", e.Message);
            }
            if (result == null)
                throw ScriptError(WKErrorCode.JavaScriptResultTypeIsUnsupported, "JavaScript execution returned a result of an unsupported type", null);
            return NSObject.FromObject(result);
        }

        /// <summary>
        /// What a page that defines no functions of its own answers: navigator.userAgent, document.title and
        /// the page's address have their values; anything else names something the page lacks and ends in a
        /// JavaScript exception (NSErrorException, WKErrorDomain, JavaScriptExceptionOccurred).
        /// </summary>
        public static object DefaultScriptResult(WKWebView webView, string javascript)
        {
            var s = (javascript ?? string.Empty).Trim().TrimEnd(';').Trim();
            switch (s)
            {
                case "navigator.userAgent": return webView.CustomUserAgent ?? DefaultUserAgent;
                case "document.title": return webView.Title ?? string.Empty;
                case "document.URL":
                case "location.href":
                case "window.location.href":
                case "document.location.href": return webView.Url?.AbsoluteString ?? "about:blank";
            }
            var name = Regex.Match(s, @"^[A-Za-z_$][\w$]*").Value;
            string message = name is "window" or "document" or "navigator" or "location" or "this" or "JSON" or "Math"
                ? $"TypeError: undefined is not an object (evaluating '{Regex.Match(s, @"^[\w$.]+").Value}')"
                : $"ReferenceError: Can't find variable: {(name.Length > 0 ? name : s)}";
            throw ScriptError(WKErrorCode.JavaScriptExceptionOccurred, "A JavaScript exception occurred", message);
        }

        static NSErrorException ScriptError(WKErrorCode code, string description, string exceptionMessage)
        {
            var error = NSError.Create("WKErrorDomain", (nint)(long)code, description);
            if (exceptionMessage != null)
                error.UserInfo.Set(new NSString("WKJavaScriptExceptionMessage"), new NSString(exceptionMessage));
            return new NSErrorException(error);
        }

        /// <summary>
        /// Plays the page posting a message (test hook): window.webkit.messageHandlers[handlerName].postMessage(body).
        /// See <see cref="WKUserContentController.PostMessage"/>.
        /// </summary>
        public Task<bool> PostMessage(string handlerName, object body) =>
            Configuration.UserContentController.PostMessage(handlerName, body);

        // ---- loading ----------------------------------------------------------------------------------

        public WKNavigation LoadRequest(NSUrlRequest request)
        {
            var main = new WKFrameInfo();
            return Navigate(new WKNavigationAction(request, WKNavigationType.Other, main, main));
        }

        /// <summary>
        /// Plays the user clicking a link in the page (test hook); with <paramref name="targetsNewWindow"/> the
        /// link asks for a new window (target="_blank"), which opens nothing unless the delegate handles it.
        /// </summary>
        public WKNavigation ActivateLink(NSUrl linkUrl, bool targetsNewWindow = false)
        {
            var request = new NSUrlRequest(linkUrl);
            return Navigate(new WKNavigationAction(request, WKNavigationType.LinkActivated, new WKFrameInfo(),
                targetsNewWindow ? null : new WKFrameInfo()));
        }

        WKNavigation Navigate(WKNavigationAction action)
        {
            var navigation = new WKNavigation();
            int gen = ++generation;
            // WebKit starts the load after LoadRequest has returned, on the main thread, where all of it runs.
            var run = new TaskCompletionSource<Task>();
            MainLoop.Dispatch(() => run.SetResult(RunNavigation(navigation, action, gen)));
            NavigationTask = run.Task.Unwrap();
            return navigation;
        }

        /// <summary>Why a provisional load stopped: the error for didFailProvisionalNavigation.</summary>
        sealed class LoadStopped : Exception
        {
            public LoadStopped(NSError error) { Error = error; }
            public NSError Error { get; }
        }

        sealed class Fetched
        {
            public NSUrl Url;
            public NSUrlResponse Response;
            public byte[] Body;
            public string Charset;
        }

        async Task RunNavigation(WKNavigation navigation, WKNavigationAction action, int gen)
        {
            try
            {
                if (!await DecideAction(action, gen)) return;
                if (action.TargetFrame == null) return; // a new window: no UI delegate here creates one

                var previousUrl = Url;
                bool started = false;
                Fetched page;
                try
                {
                    IsLoading = true;
                    EstimatedProgress = 0.1;
                    Url = action.Request.Url;
                    started = true;
                    CallDelegate("webView:didStartProvisionalNavigation:", navigation);
                    page = await Fetch(navigation, action.Request, gen);

                    var policy = await DecideResponse(page.Response, gen);
                    if (policy == WKNavigationResponsePolicy.BecomeDownload)
                    {
                        var download = new WKDownload();
                        var navResponse = new WKNavigationResponse(page.Response, true);
                        CallDelegate("webView:navigationResponse:didBecomeDownload:", navResponse, download);
                        FailProvisional(navigation, previousUrl, FrameLoadInterrupted(), gen);
                        await SaveDownload(download, page);
                        return;
                    }
                    if (policy != WKNavigationResponsePolicy.Allow)
                        throw new LoadStopped(FrameLoadInterrupted());
                }
                catch (LoadStopped stop)
                {
                    if (started) FailProvisional(navigation, previousUrl, stop.Error, gen);
                    return;
                }

                // committed: the page is shown
                Url = page.Url;
                EstimatedProgress = 0.5;
                CallDelegate("webView:didCommitNavigation:", navigation);
                Title = IsHtml(page.Response.MimeType) ? TitleOf(page.Body, page.Charset) : string.Empty;
                EstimatedProgress = 1.0;
                IsLoading = false;
                CallDelegate("webView:didFinishNavigation:", navigation);
            }
            catch (Exception e)
            {
                // An exception thrown by a delegate callback ends the application, as on the Mac.
                var edi = ExceptionDispatchInfo.Capture(e);
                MainLoop.Current?.Post(() => edi.Throw());
                throw;
            }
        }

        void FailProvisional(WKNavigation navigation, NSUrl previousUrl, NSError error, int gen)
        {
            if (gen == generation) // a load replaced by a newer one leaves the view to that one
            {
                Url = previousUrl;
                EstimatedProgress = 1.0;
                IsLoading = false;
            }
            CallDelegate("webView:didFailProvisionalNavigation:withError:", navigation, error);
        }

        static NSError FrameLoadInterrupted() => NSError.Create("WebKitErrorDomain", 102, "Frame load interrupted");
        static NSError UrlError(NSUrlError code, string description) => NSError.Create("NSURLErrorDomain", (nint)(long)code, description);

        void CheckCurrent(int gen)
        {
            if (gen != generation) throw new LoadStopped(UrlError(NSUrlError.Cancelled, "cancelled"));
        }

        async Task<bool> DecideAction(WKNavigationAction action, int gen)
        {
            var prefs = new WKWebpagePreferences();
            var chosen = new TaskCompletionSource<WKNavigationActionPolicy>(TaskCreationOptions.RunContinuationsAsynchronously);
            if (FindCallback("webView:decidePolicyForNavigationAction:preferences:decisionHandler:") != null)
                CallDelegate("webView:decidePolicyForNavigationAction:preferences:decisionHandler:", action, prefs,
                    new Action<WKNavigationActionPolicy, WKWebpagePreferences>((p, _) => chosen.TrySetResult(p)));
            else if (FindCallback("webView:decidePolicyForNavigationAction:decisionHandler:") != null)
                CallDelegate("webView:decidePolicyForNavigationAction:decisionHandler:", action,
                    new Action<WKNavigationActionPolicy>(p => chosen.TrySetResult(p)));
            else
                chosen.TrySetResult(WKNavigationActionPolicy.Allow);
            var policy = await chosen.Task;
            // Download from an action is not offered by this stand-in; it stops the load like Cancel.
            return policy == WKNavigationActionPolicy.Allow && gen == generation;
        }

        async Task<WKNavigationResponsePolicy> DecideResponse(NSUrlResponse response, int gen)
        {
            bool canShow = CanShow(response.MimeType);
            var chosen = new TaskCompletionSource<WKNavigationResponsePolicy>(TaskCreationOptions.RunContinuationsAsynchronously);
            if (FindCallback("webView:decidePolicyForNavigationResponse:decisionHandler:") != null)
                CallDelegate("webView:decidePolicyForNavigationResponse:decisionHandler:",
                    new WKNavigationResponse(response, true), new Action<WKNavigationResponsePolicy>(p => chosen.TrySetResult(p)));
            else
                chosen.TrySetResult(canShow ? WKNavigationResponsePolicy.Allow : WKNavigationResponsePolicy.Cancel);
            var policy = await chosen.Task;
            CheckCurrent(gen);
            return policy;
        }

        /// <summary>Gets the response the request ends in: redirects followed, credentials asked for.</summary>
        async Task<Fetched> Fetch(WKNavigation navigation, NSUrlRequest request, int gen)
        {
            var target = request.Url;
            var uri = target.Uri;
            if (uri == null) throw new LoadStopped(UrlError(NSUrlError.BadURL, "bad URL"));

            if (uri.Scheme == "about")
                return new Fetched { Url = target, Response = new NSUrlResponse(target, "text/html", 0, null), Body = Array.Empty<byte>() };
            if (uri.IsFile)
            {
                if (!File.Exists(target.Path))
                    throw new LoadStopped(UrlError(NSUrlError.FileDoesNotExist, "The requested URL was not found on this server."));
                var bytes = await File.ReadAllBytesAsync(target.Path);
                CheckCurrent(gen);
                return new Fetched { Url = target, Response = new NSUrlResponse(target, MimeOfFile(target.Path), bytes.Length, null), Body = bytes };
            }
            if (uri.Scheme != "http" && uri.Scheme != "https")
                throw new LoadStopped(UrlError(NSUrlError.UnsupportedURL, "unsupported URL"));

            var method = HttpMethod.Get;
            int redirects = 0;
            var sent = new Dictionary<NSUrlProtectionSpace, NSUrlCredential>();  // credentials in use, per space
            var failures = new Dictionary<NSUrlProtectionSpace, int>();
            while (true)
            {
                var message = new HttpRequestMessage(method, uri);
                message.Headers.TryAddWithoutValidation("User-Agent", CustomUserAgent ?? DefaultUserAgent);
                message.Headers.TryAddWithoutValidation("Accept", "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8");
                foreach (var (space, cred) in sent)
                {
                    var value = new AuthenticationHeaderValue("Basic",
                        Convert.ToBase64String(Encoding.UTF8.GetBytes($"{cred.User}:{cred.Password}")));
                    if (space.IsProxy) message.Headers.ProxyAuthorization = value;
                    else if (space.Host == uri.Host && space.Port == uri.Port) message.Headers.Authorization = value;
                }

                HttpResponseMessage response;
                byte[] body;
                try
                {
                    response = await Configuration.WebsiteDataStore.Client.SendAsync(message);
                    body = await response.Content.ReadAsByteArrayAsync();
                }
                catch (TaskCanceledException)
                {
                    throw new LoadStopped(UrlError(NSUrlError.TimedOut, "The request timed out."));
                }
                catch (HttpRequestException e)
                {
                    var socket = e.InnerException as SocketException ?? e.InnerException?.InnerException as SocketException;
                    throw new LoadStopped(socket?.SocketErrorCode switch
                    {
                        SocketError.HostNotFound or SocketError.TryAgain or SocketError.NoData =>
                            UrlError(NSUrlError.CannotFindHost, "A server with the specified hostname could not be found."),
                        SocketError.TimedOut => UrlError(NSUrlError.TimedOut, "The request timed out."),
                        _ => UrlError(NSUrlError.CannotConnectToHost, "Could not connect to the server."),
                    });
                }
                CheckCurrent(gen);

                int status = (int)response.StatusCode;
                var httpResponse = new NSHttpUrlResponse(new NSUrl(uri.AbsoluteUri), status,
                    response.Content.Headers.ContentType?.MediaType ?? (body.Length == 0 ? "text/html" : "application/octet-stream"),
                    response.Content.Headers.ContentLength ?? body.Length,
                    response.Content.Headers.ContentDisposition?.ToString());

                // redirect
                if (status is 301 or 302 or 303 or 307 or 308 && response.Headers.Location != null)
                {
                    if (++redirects > MaxRedirects)
                        throw new LoadStopped(UrlError((NSUrlError)(-1007), "too many HTTP redirects"));
                    uri = new Uri(uri, response.Headers.Location);
                    if (status == 303 || (status is 301 or 302 && method == HttpMethod.Post)) method = HttpMethod.Get;
                    var redirected = new NSUrlRequest(new NSUrl(uri.AbsoluteUri));
                    var main = new WKFrameInfo();
                    if (!await DecideAction(new WKNavigationAction(redirected, WKNavigationType.Other, main, main), gen))
                        throw new LoadStopped(FrameLoadInterrupted());
                    Url = redirected.Url;
                    CallDelegate("webView:didReceiveServerRedirectForProvisionalNavigation:", navigation);
                    continue;
                }

                // authentication
                if (status is 401 or 407)
                {
                    var space = ProtectionSpaceOf(response, uri, status == 407);
                    if (space != null)
                    {
                        int failed = failures.TryGetValue(space, out var f) ? f : 0;
                        if (sent.ContainsKey(space)) failures[space] = ++failed;  // the credential sent did not do
                        if (failed < MaxAuthenticationAttempts)
                        {
                            var proposed = NSUrlCredentialStorage.SharedCredentialStorage.GetCredentials(space).Values
                                .OfType<NSUrlCredential>().FirstOrDefault();
                            var challenge = new NSUrlAuthenticationChallenge(space, proposed, failed, httpResponse);
                            var (disposition, credential) = await AskForCredential(challenge);
                            CheckCurrent(gen);
                            if (disposition == NSUrlSessionAuthChallengeDisposition.CancelAuthenticationChallenge)
                                throw new LoadStopped(UrlError(NSUrlError.Cancelled, "cancelled"));
                            if (disposition == NSUrlSessionAuthChallengeDisposition.PerformDefaultHandling && failed == 0)
                                credential = proposed;
                            else if (disposition != NSUrlSessionAuthChallengeDisposition.UseCredential)
                                credential = null;
                            if (credential != null && space.AuthenticationMethod == NSUrlProtectionSpace.AuthenticationMethodHTTPBasic)
                            {
                                NSUrlCredentialStorage.SharedCredentialStorage.SetCredential(credential, space);
                                sent[space] = credential;
                                continue;
                            }
                        }
                    }
                }

                var charset = response.Content.Headers.ContentType?.CharSet;
                return new Fetched { Url = new NSUrl(uri.AbsoluteUri), Response = httpResponse, Body = body, Charset = charset };
            }
        }

        /// <summary>The protection space a 401 (server) or 407 (proxy) response asks credentials for.</summary>
        static NSUrlProtectionSpace ProtectionSpaceOf(HttpResponseMessage response, Uri uri, bool proxy)
        {
            var challenges = proxy ? response.Headers.ProxyAuthenticate : response.Headers.WwwAuthenticate;
            var first = challenges.FirstOrDefault(c => c.Scheme.Equals("Basic", StringComparison.OrdinalIgnoreCase))
                        ?? challenges.FirstOrDefault();
            if (first == null) return null;
            // the program tells Basic from the other schemes only: those keep the name the server gives them
            string method = first.Scheme.Equals("Basic", StringComparison.OrdinalIgnoreCase)
                ? NSUrlProtectionSpace.AuthenticationMethodHTTPBasic : first.Scheme;
            var realm = Regex.Match(first.Parameter ?? string.Empty, "realm=\"([^\"]*)\"", RegexOptions.IgnoreCase);
            var host = uri;
            if (proxy) host = HttpClient.DefaultProxy.GetProxy(uri) ?? uri;
            return new NSUrlProtectionSpace(host.Host, host.Port, host.Scheme, realm.Success ? realm.Groups[1].Value : null, method, proxy);
        }

        async Task<(NSUrlSessionAuthChallengeDisposition, NSUrlCredential)> AskForCredential(NSUrlAuthenticationChallenge challenge)
        {
            const string selector = "webView:didReceiveAuthenticationChallenge:completionHandler:";
            if (FindCallback(selector) == null)
                return (NSUrlSessionAuthChallengeDisposition.PerformDefaultHandling, null);
            var answered = new TaskCompletionSource<(NSUrlSessionAuthChallengeDisposition, NSUrlCredential)>(TaskCreationOptions.RunContinuationsAsynchronously);
            CallDelegate(selector, challenge,
                new Action<NSUrlSessionAuthChallengeDisposition, NSUrlCredential>((d, c) => answered.TrySetResult((d, c))));
            return await answered.Task;
        }

        /// <summary>Saves a response that became a download where the download's delegate says.</summary>
        async Task SaveDownload(WKDownload download, Fetched page)
        {
            var del = download.Delegate;
            if (del == null) return; // nobody to ask where: WebKit drops the download
            var chosen = new TaskCompletionSource<NSUrl>(TaskCreationOptions.RunContinuationsAsynchronously);
            del.DecideDestination(download, page.Response, page.Response.SuggestedFilename, u => chosen.TrySetResult(u));
            var destination = await chosen.Task;
            if (destination == null)
            {
                del.DidFail(download, UrlError(NSUrlError.Cancelled, "cancelled"), null);
                return;
            }
            try
            {
                using (var file = new FileStream(destination.Path, FileMode.CreateNew, FileAccess.Write))
                    await file.WriteAsync(page.Body);
            }
            catch (IOException e) when (File.Exists(destination.Path))
            {
                del.DidFail(download, NSError.Create("NSCocoaErrorDomain", 516, e.Message), null); // file exists
                return;
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
                del.DidFail(download, NSError.Create("NSCocoaErrorDomain", 513, e.Message), null); // no permission to write
                return;
            }
            del.DidFinish(download);
        }

        // ---- delegate callbacks -----------------------------------------------------------------------

        MethodInfo FindCallback(string selector) => NSObject.FindExport(WeakNavigationDelegate, selector, true);

        /// <summary>Calls the delegate's method exported as <paramref name="selector"/> (first argument: this web view), if it has one.</summary>
        void CallDelegate(string selector, params object[] args) =>
            NSObject.SendExport(WeakNavigationDelegate, selector, true, new object[] { this }.Concat(args).ToArray());

        // ---- content ----------------------------------------------------------------------------------

        static bool IsHtml(string mimeType) => mimeType is "text/html" or "application/xhtml+xml";

        static bool CanShow(string mimeType) =>
            mimeType != null && (mimeType.StartsWith("text/") || mimeType.StartsWith("image/")
                                 || mimeType is "application/xhtml+xml" or "application/xml" or "application/json"
                                     or "application/javascript" or "application/pdf");

        static string MimeOfFile(string path) => Path.GetExtension(path).ToLowerInvariant() switch
        {
            ".html" or ".htm" => "text/html",
            ".txt" => "text/plain",
            ".xml" => "text/xml",
            ".json" => "application/json",
            ".pdf" => "application/pdf",
            ".png" => "image/png",
            ".jpg" or ".jpeg" => "image/jpeg",
            _ => "application/octet-stream",
        };

        /// <summary>The text of the page's &lt;title&gt;, decoded with the charset of the header or of the page's meta tag.</summary>
        static string TitleOf(byte[] body, string charset)
        {
            if (body.Length == 0) return string.Empty;
            if (charset == null)
            {
                var head = Encoding.ASCII.GetString(body, 0, Math.Min(body.Length, 2048));
                var meta = Regex.Match(head, @"<meta[^>]+charset\s*=\s*[""']?([\w-]+)", RegexOptions.IgnoreCase);
                if (meta.Success) charset = meta.Groups[1].Value;
            }
            Encoding encoding;
            try { encoding = charset != null ? Encoding.GetEncoding(charset.Trim('"')) : Encoding.UTF8; }
            catch (ArgumentException) { encoding = Encoding.UTF8; }
            var html = encoding.GetString(body);
            var m = Regex.Match(html, @"<title[^>]*>([\s\S]*?)</title>", RegexOptions.IgnoreCase);
            return m.Success ? Regex.Replace(WebUtility.HtmlDecode(m.Groups[1].Value), @"\s+", " ").Trim() : string.Empty;
        }
    }
}
