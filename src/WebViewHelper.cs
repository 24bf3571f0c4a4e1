/*
 * Wraps WKWebView for the app: it reads and extends the user agent, keeping the last value it set
 * in a lock-guarded static, copies cookies between WebKit's cookie store and System.Net types, and
 * builds and runs JavaScript calls. CreateWebView injects two scripts at document start: an
 * executeEvalCode helper, and the window.external and window.chrome.webview bridge functions that
 * post to the F3egclPostMessage handler. The RegisterExternalScripts and dispatcher methods
 * connect message names to a WebViewScriptMessageDispatcher. Synchronous callers can block on a
 * task with WaitForAsyncResult, which keeps the current run loop turning while it waits.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using CoreGraphics;
using Foundation;
using WebKit;

namespace zentaLio
{
    /// <summary>
    /// WebView用補助クラス
    /// </summary>
    public static class WebViewHelper
    {
        /// <summary>
        /// グローバルのUserAgent値だけの取得
        /// </summary>
        /// <returns>グローバルに記録されたUserAgent</returns>
        public static string GetUserAgentGlobal()
        { 
            // Goes through GetGlobalUserAgent, which first runs InitOnce, so the first call can
            // block until a default user agent has been read from a fresh web view.
            return GlobalUserAgent.GetGlobalUserAgent();
        }

        /// <summary>
        /// JavaScriptにてデフォルトのUserAgentを取得する
        /// </summary>
        /// <returns>UserAgent</returns>
        public static async Task<string> GetUserAgentDefault()
        {
            // A throwaway configuration with JavaScript on, so a new zero-sized view reports
            // WebKit's stock user agent rather than a custom one set on an existing view.
            var config = new WKWebViewConfiguration();
            config.Preferences = new WKPreferences()
            {
                JavaScriptEnabled = true,
                JavaScriptCanOpenWindowsAutomatically = false
            };
            return await GetUserAgent(new WKWebView(new CGRect(0.0f, 0.0f, 0.0f, 0.0f), config));
        }

        /// <summary>
        /// JavaScriptにてUserAgentを取得する
        /// </summary>
        /// <param name="wv">WKWebView</param>
        /// <returns>UserAgent</returns>
        public static async Task<string> GetUserAgent(WKWebView wv)
        {
            // Asks the page for navigator.userAgent; the result comes back as an NSObject and is
            // cast to NSString, which then converts implicitly to string.
            return await wv.EvaluateJavaScriptAsync("navigator.userAgent") as NSString;
        }

        /// <summary>
        /// 設定されているuaを取得し、追加したuaをUserAgentに設定する。
        /// </summary>
        /// <param name="wv">WKWebView</param>
        /// <param name="ua">ユーザーエージェント</param>
        /// <returns>成功した時はtrue。そうでない時はfalse。</returns>
        public static async Task<bool> AddUserAgent(WKWebView wv, string ua)
        {
            // Must run before SetGlobalUserAgent below, because that method locks
            // kGlobalLastUserAgentLocker, which only InitOnce creates.
            GlobalUserAgent.InitOnce();

            string str = await GetUserAgent(wv);
            // An empty agent from the given view falls back to a new default view's agent; the
            // method returns false only when that one is empty too.
            if (str.Length == 0)
            {
                str = await GetUserAgentDefault();
                if (str.Length == 0)
                {
                    return false;
                }
            }

            // A substring match, so calling again with the same ua leaves the agent unchanged and
            // still reports success.
            if (str.Contains(ua))
                return true;

            // Example: "Mozilla/5.0 ... Safari/605.1.15" plus "dalraRenApp" becomes "Mozilla/5.0 ...
            // Safari/605.1.15 dalraRenApp".
            string strNew = $"{str} {ua}";
            // CustomUserAgent applies to this view only; the same string is also stored globally
            // so GetUserAgentGlobal returns it afterwards.
            wv.CustomUserAgent = strNew;
            GlobalUserAgent.SetGlobalUserAgent(strNew);
            return true;
        }

        #region スレッドセーフなユーザーエージェントの取得、保存

        /// <summary>
        /// グローバルのUserAgent値リードライトクラス
        /// WebViewHelperからのみ使用する
        /// </summary>
        private static class GlobalUserAgent
        {
            // ユーザーエージェント値保持
            private static string kGlobalLastUserAgent;

            // ロック用
            private static NSRecursiveLock kGlobalLastUserAgentLocker;

            // 一度だけ呼び出される関数。
            public static void InitOnce()
            {
                // A null lock marks the uninitialised state; once created it is never reset, so
                // later calls skip this block.
                if (kGlobalLastUserAgentLocker == null)
                {
                    NSRecursiveLock locker = null;
                    // Blocks the calling thread by pumping its run loop until the default agent
                    // has been read, with no timeout.
                    var t = WebViewHelper.WaitForAsyncResult<string>(WebViewHelper.GetUserAgentDefault().GetAwaiter());

                    locker = new NSRecursiveLock();
                    // The lock is published before it is taken, and the agent is then stored under
                    // it.
                    System.Threading.Interlocked.Exchange(ref kGlobalLastUserAgentLocker, locker);
                    kGlobalLastUserAgentLocker.Lock();

                    kGlobalLastUserAgent = t;

                    kGlobalLastUserAgentLocker.Unlock();
                }
            }

            /// <summary>
            /// Precondition: InitOnce has already run, otherwise the lock is still null.
            /// </summary>
            public static void SetGlobalUserAgent(string ua)
            {
                // ロックしてくれる
                kGlobalLastUserAgentLocker.Lock();

                kGlobalLastUserAgent = ua;

                kGlobalLastUserAgentLocker.Unlock();
            }

            public static string GetGlobalUserAgent()
            {
                // Initialises lazily, so a read before any AddUserAgent still returns the default
                // agent rather than null.
                InitOnce();

                // ロックしてくれる
                kGlobalLastUserAgentLocker.Lock();

                var ret = kGlobalLastUserAgent;

                kGlobalLastUserAgentLocker.Unlock();
                return ret;
            }
        }
        #endregion


        /// <summary>
        /// WKWebViewからクッキー情報のスレッドセーフの取得
        /// </summary>
        /// <param name="wv">WKWebView</param>
        /// <param name="url">取得するURL(nullを指定する場合は、wvのURLが使用される）</param>
        /// <returns>クッキー情報</returns>
        public static async Task<CookieCollection> GetCookies(WKWebView wv, NSUrl url = null)
        {
            // Reads every cookie in the view's data store, not only those for the current page;
            // filtering happens below.
            var cookies = await wv.Configuration.WebsiteDataStore.HttpCookieStore.GetAllCookiesAsync();

            if (cookies.Length == 0)
                return new CookieCollection();

            var result = new CookieCollection();

            foreach (var ck in cookies)
            {
                // With no url, or a url without a host, every cookie is kept.
                if (url != null && url.Host != null && !CookieDomainMatches(url.Host, ck.Domain))
                {
                    continue;
                }

                // Only name, value, path and domain are copied; expiry, secure and HttpOnly flags
                // are not carried over.
                var newCk = new Cookie(ck.Name, ck.Value, ck.Path, ck.Domain);
                result.Add(newCk);
            }

            return result;
        }

        private static bool CookieDomainMatches(string host, string domain)
        {
            if (string.IsNullOrEmpty(domain))
                return false;
            if (domain.StartsWith(".", StringComparison.Ordinal))
                return host.EndsWith(domain, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(host, domain.Substring(1), StringComparison.OrdinalIgnoreCase);
            return string.Equals(host, domain, StringComparison.OrdinalIgnoreCase);
        }

        // A JSON string is also a JavaScript string literal; the relaxed encoder leaves Japanese
        // text as it is.
        private static readonly JsonSerializerOptions ScriptStringOptions = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        /// <summary>
        /// WKWebViewへクッキー情報のスレッドセーフな設定
        /// </summary>
        /// <param name="wv">WKWebView</param>
        /// <param name="ck">クッキー情報</param>
        public static async Task SetCookie(WKWebView wv, Cookie ck)
        {
            // The NSHttpCookie is built from the System.Net cookie and written to whichever store
            // the view uses, which is the non-persistent one in private mode.
            var newCk = new NSHttpCookie(ck);
            await wv.Configuration.WebsiteDataStore.HttpCookieStore.SetCookieAsync(newCk);
        }

        /// <summary>
        /// 渡されたスクリプトをJavaScriptCoreへ渡し、戻り値を取得する関数
        /// </summary>
        /// <param name="wv">WKWebView</param>
        /// <param name="code">スクリプト名</param>
        /// <returns>戻り値</returns>
        public static async Task<NSObject> ExecuteJavaScriptCode(WKWebView wv, string code)
        {
            NSObject result = null;

            try
            {
                result = await wv.EvaluateJavaScriptAsync(code);
            }
            catch (NSErrorException ex)
            {
                // A script whose result WebKit cannot convert to a native value yields null
                // instead of an exception; every other NSError is rethrown.
                if (ex.Domain == "WKErrorDomain" && ex.Code == (int)WKErrorCode.JavaScriptResultTypeIsUnsupported)
                    return null;
                else
                    throw ex;
            }

            return result;
        }

        #region InvokeScript

        /// <summary>
        /// WKWebViewから渡されたスクリプトを実行し、戻り値を取得する関数
        /// </summary>
        /// <param name="wv">WKWebView</param>
        /// <param name="scriptName">スクリプト名</param>
        /// <returns>戻り値</returns>
        public static async Task<NSObject> InvokeScript(WKWebView wv, string scriptName)
        {
            string script = scriptName;
            // Example: "init" becomes "init()", while "init()" or "a.b()" runs as given; a name
            // containing "()" anywhere is left unchanged.
            if (!script.Contains("()"))
                script += "()";

            return await ExecuteJavaScriptCode(wv, script);
        }

        /// <summary>
        /// WKWebViewから渡されたスクリプトを実行し、戻り値を取得する関数
        /// </summary>
        /// <param name="wv">WKWebView</param>
        /// <param name="scriptName">スクリプト名</param>
        /// <param name="args">引数</param>
        /// <returns>戻り値</returns>
        public static async Task<NSObject> InvokeScript(WKWebView wv, string scriptName, object[] args)
        {
            // With no arguments this falls back to the bare-call form, so "f" becomes "f()" with
            // no trailing semicolon.
            if (args.Length == 0)
            {
                return await InvokeScript(wv, scriptName);
            }

            // Every argument is escaped and wrapped in double quotes, so numbers arrive as
            // strings; example: args 1 and "a" give f("1", "a");.
            string argsStr = string.Join(", ", args
                .Select(s => JsonSerializer.Serialize(s?.ToString() ?? string.Empty, ScriptStringOptions))
                .ToArray());
            // A null argument becomes an empty string literal, so "f" with args 1 and null gives
            // f("1", "");.
            string script = $"{scriptName}({argsStr});";

            return await ExecuteJavaScriptCode(wv, script);
        }

        /// <summary>
        /// WKWebViewから渡されたスクリプトを実行し、戻り値を取得する関数
        /// </summary>
        /// <param name="wv">WKWebView</param>
        /// <param name="scriptName">スクリプト名</param>
        /// <param name="args">引数</param>
        /// <returns>戻り値</returns>
        public static async Task<NSObject> InvokeScript(WKWebView wv, string scriptName, params string[] args)
        {
            // Copies the strings into an object array so that the object[] overload builds the
            // call.
            return await InvokeScript(wv, scriptName, args.ToArray<object>());
        }

        /// <summary>
        /// 引数にJavaScriptの「'」を直接使ってはならない。
        /// 「"」に文字変換して、escapeStringにて「'」から「"」文字列をJavaScriptの「\\\"」に変換する。
        /// </summary>
        /// <param name="scriptName">JavaScript関数名称</param>
        /// <param name="args">引数の配列</param>
        public static string EncodeJavaScriptCode(string scriptName, object[] args)
        {
            // Each argument is turned into text by ToString, so a null element throws a
            // NullReferenceException.
            var argsList = new string[args.Length];
            for (var i = 0; i < args.Length; ++i)
            {
                var arg = args[i].ToString();
                // Single quotes become double quotes because each argument is later wrapped in
                // single quotes; for example, it's becomes it"s before escaping.
                arg = arg.Contains(@"'") ? arg.Replace(@"'", @""""): arg;
                arg = JSCallHelper.EscapeString(arg);
                argsList[i] = arg;
            }
            var argsStr = string.Join(", ", argsList
                .Select(s => "'"+s+"'")
                .ToArray());
            // The inner call is wrapped in executeEvalCode, the helper CreateWebView injects,
            // which URI-decodes the text before eval. Example: "f" with args a and b, where
            // EscapeString leaves them unchanged, gives executeEvalCode("f('a', 'b')").
            return $"executeEvalCode(\"{scriptName}({argsStr})\")";
        }

        /// <summary>
        /// WKWebViewから渡されたスクリプトを実行し、戻り値を取得する関数
        /// dalraRenWebViewのフラグを見て処理を追加する。
        /// </summary>
        /// <param name="wv">WKWebView</param>
        /// <param name="scriptName">スクリプト名</param>
        /// <param name="args">引数</param>
        /// <returns>戻り値</returns>
        public static async Task<NSObject> InvokeScriptWrapper(WKWebView wv, string scriptName, object[] args)
        {
            // Only a dalraRenWebView is accepted; CreateWebView creates that type and injects
            // executeEvalCode into it.
            if (!(wv is dalraRenWebView))
                throw new Exception("WKWebView instance is not supported.");

            // With no arguments the call skips executeEvalCode and runs scriptName() directly
            // through InvokeScript.
            if (args.Length == 0)
            {
                return await InvokeScript(wv, scriptName);
            }

            var script = EncodeJavaScriptCode(scriptName, args);
            return await ExecuteJavaScriptCode(wv, script);
        }

        /// <summary>
        /// WKWebViewから渡されたスクリプトを実行し、戻り値を取得する関数
        /// </summary>
        /// <param name="wv">WKWebView</param>
        /// <param name="scriptName">スクリプト名</param>
        /// <param name="args">引数</param>
        /// <returns>戻り値</returns>
        public static async Task<NSObject> InvokeScriptWrapper(WKWebView wv, string scriptName, params string[] args)
        {
            return await InvokeScriptWrapper(wv, scriptName, args.ToArray<object>());
        }
        #endregion

        #region InvokeScript wait for

        public static void DoLoopAndIf(int timeoutMs, Func<bool> other = null)
        {
            // t1 以降にwait処理\
            var t1 = System.Environment.TickCount;
            // Elapsed time is measured in Environment.TickCount milliseconds; with the default
            // int.MaxValue timeout the difference can never exceed it, so only the predicate ends
            // the loop.
            var act = new Func<bool>(() =>
            {
                return System.Environment.TickCount - t1 > timeoutMs;
            });
            if (other != null)
            {
                // The predicate is checked before the timeout, so a result that arrives just as
                // time runs out still counts.
                act = new Func<bool>(() =>
                {
                    return other() || System.Environment.TickCount - t1 > timeoutMs;
                });
            }

            // The thread's current run loop is pumped instead of sleeping, so callbacks delivered
            // through it, such as a JavaScript evaluation finishing, can run while the caller
            // waits.
            var defaultLoop = NSRunLoop.Current;

            //
            // Wait処理１．ループ
            //
            // 1) 引数で渡された関数がtrueの時は終了する
            // 2) 設定されたタイムアウトを越える時は、抜ける
            //
            while (true)
            {
                if (act() == true) // 1)-2)
                {
                    break;
                }
                // Runs the loop for up to 50 ms per pass, so the predicate is rechecked at least
                // about 20 times a second.
                defaultLoop.RunUntil(NSRunLoopMode.Default, NSDate.FromTimeIntervalSinceNow(0.05));
            }
        }

        /// <param name="tryTimeoutMs">0はここで処理が遅延する為、Int.MaxValueが望ましい</param>
        public static T WaitForAsyncResult<T>(System.Runtime.CompilerServices.TaskAwaiter<T> awaiter, int tryTimeoutMs = int.MaxValue)
        {
            // Stays default(T) if the timeout passes first, so a timed-out wait looks the same as
            // a task that returned the default.
            T result = default(T);
            DoLoopAndIf(tryTimeoutMs, () =>
            {
                if (awaiter.IsCompleted)
                {
                    // GetResult rethrows any exception the task ended with, on the waiting thread.
                    result = awaiter.GetResult();
                    return true;
                }
                return false;
            });
            return result;
        }

        /// <param name="tryTimeoutMs">0はここで処理が遅延する為、Int.MaxValueが望ましい</param>
        public static void WaitForAsyncResult(System.Runtime.CompilerServices.TaskAwaiter awaiter, int tryTimeoutMs = int.MaxValue)
        {
            // Ends when the task completes or faults; unlike the generic form, it never observes
            // the task's exception.
            DoLoopAndIf(tryTimeoutMs, () =>
            {
                return awaiter.IsCompleted;
            });
        }
        #endregion

        /// <summary>
        /// WKWebViewの初期化
        /// </summary>
        /// <param name="frame">フレーム</param>
        /// <param name="privateMode">プライベートモードを使用するか / Cookieの扱い</param>
        /// <returns>dalraRenWebViewオブジェクト</returns>
        /// <see cref="dalraRenWebView"/>
        public static WKWebView CreateWebView(CGRect frame, bool privateMode = true)
        {
            // Real newlines in the decoded code are turned into the two characters backslash and n
            // before eval, and an undefined result becomes true, so the native side always gets a
            // value back.
            string js = @"function executeEvalCode(code) { var r = eval(decodeURIComponent(code).split('\n').join('\\n')); return (typeof r == 'undefined' ? true : r); }";
            // Test mode also writes the decoded code to console.log before running it.
            if (Program.IsTestMode())
                js = @"function executeEvalCode(code) { var decode = decodeURIComponent(code).split('\n').join('\\n'); console.log(decode); var r = eval(decode); return (typeof r == 'undefined' ? true : r); }";

            var prefs = new WKPreferences()
            {
                JavaScriptEnabled = true,
                JavaScriptCanOpenWindowsAutomatically = true
            };
            // Each view gets its own process pool; AirPlay is off and every media type needs a
            // user action to play.
            var config = new WKWebViewConfiguration()
            {
                AllowsAirPlayForMediaPlayback = false,
                ProcessPool = new WKProcessPool(),
                MediaTypesRequiringUserActionForPlayback = WKAudiovisualMediaTypes.All,
                Preferences = prefs
            };
            // The non-persistent store keeps cookies and site data in memory only, and GetCookies
            // and SetCookie then work on that store.
            if (privateMode)
                config.WebsiteDataStore = WKWebsiteDataStore.NonPersistentDataStore;

            if (config.UserContentController == null)
                config.UserContentController = new WKUserContentController();

            // The last argument, false, injects the helper at document start into every frame, not
            // only the main frame.
            var scriptJSUserScript = new WKUserScript((NSString)js, WKUserScriptInjectionTime.AtDocumentStart, false);
            config.UserContentController.AddUserScript(scriptJSUserScript);

            // Injected after the helper, also into all frames, carrying the window.external bridge
            // functions.
            var userScript = new WKUserScript((NSString)GenerateUserScriptString(), WKUserScriptInjectionTime.AtDocumentStart, false);
            config.UserContentController.AddUserScript(userScript);

            // Back-forward gestures and link previews are off; in test mode developerExtrasEnabled
            // is then set through key-value coding so the view can be inspected.
            var dalraRenWV = new dalraRenWebView(frame, config)
            {
                AllowsBackForwardNavigationGestures = false,
                AllowsLinkPreview = false,
             };

            // Safari Inspectorの有効化
            if (Program.IsTestMode())
                dalraRenWV.Configuration.Preferences.SetValueForKey(NSObject.FromObject(true), new NSString("developerExtrasEnabled"));

            return dalraRenWV;
        }

        /// <summary>
        /// WKWebViewにスクリプトを登録させる関数。
        /// </summary>
        /// <param name="webView">WKWebView</param>
        /// <param name="scriptNames">スクリプト名</param>
        /// <param name="dispatcher">WebViewScriptMessageDispatcherオブジェクト</param>
        /// <see cref="WebViewScriptMessageDispatcher"/>
        public static void RegisterExternalScripts(WKWebView webView, string[] scriptNames, WebViewScriptMessageDispatcher dispatcher)
        {
            // WebKit rejects a second handler under a name already registered, so each name must
            // be new to this controller.
            foreach (var scriptName in scriptNames)
            {
                webView.Configuration.UserContentController
                    .AddScriptMessageHandler(dispatcher, scriptName);
            }
        }

        /// <summary>
        /// この関数を呼び出す前に、Configurationは新規作成されたものであること!!!
        /// </summary>
        /// <param name="o">クラス</param>
        /// <param name="dispatcher">WebViewScriptMessageDispatcherオブジェクト</param>
        /// <returns>エラーメッセージ</returns>
        /// <see cref="WebViewScriptMessageDispatcher"/>
        public static string RegisterExternalScripts(WKWebView webView, object o, WebViewScriptMessageDispatcher dispatcher)
        {
            string alertMsg = string.Empty;
            var messageNameList = new System.Collections.Generic.List<string>();
            var userContentController = webView.Configuration.UserContentController;
            // Only reference-type objects are inspected; GetMethods lists public methods,
            // including inherited ones.
            if (o.GetType().IsClass)
            {
               foreach (var m in o.GetType().GetMethods())
               {
                   if (JSCallHelper.CheckMethodProperties(o, m.Name))
                   {
                       if (userContentController != null)
                       {
                           // Removing first lets overloads that share a name, or a repeat call,
                           // register again without a duplicate-name error.
                           userContentController.RemoveScriptMessageHandler(m.Name);
                           userContentController.AddScriptMessageHandler(dispatcher, m.Name);
                           // Adds one typeof test per registered name, so the page-side check
                           // fires if any handler is missing.
                           messageNameList.Add($"typeof(window.webkit.messageHandlers.{m.Name}) == 'undefined'");

                           DbgLog.Log(
                               "Name: {0}, ReturnType: {1}, ParamCount: {2}",
                               m.Name, m.ReturnType.Name,
                               m.GetParameters().Count().ToString()
                           );
                       }
                   }
               }
            }

            if (messageNameList.Count > 0)
            {
                // Example: methods A and B give "if (typeof(window.webkit.messageHandlers.A) ==
                // 'undefined' || typeof(window.webkit.messageHandlers.B) == 'undefined')
                // alert(...)"; with no matching methods the string stays empty.
                alertMsg = "if (" + string.Join(" || ", messageNameList) + ") alert('C＃メソッドの登録にはエラーが発生していて、再検証してください。')";
                DbgLog.Log(alertMsg);
            }

            return alertMsg;
        }

        /// <summary>
        /// この関数を呼び出す前に、Configurationは新規作成されたものであること!!!
        /// </summary>
        /// <param name="webView">WKWebView</param>
        /// <param name="o">クラス</param>
        /// <returns>WebViewScriptMessageDispatcherオブジェクト</returns>
        /// <see cref="WebViewScriptMessageDispatcher"/>
        public static WebViewScriptMessageDispatcher CreateScriptMessageDispatcherAndSetObject(WKWebView webView, object o)
        {
            var dispatcher = WebViewScriptMessageDispatcher.Create();
            var errMessage = RegisterExternalScripts(webView, o, dispatcher);
            // The TickCount suffix gives a name such as checkMessageHandlers123456, which differs
            // per call unless two calls fall in the same tick.
            var functionName = "checkMessageHandlers" + System.Environment.TickCount.ToString();
            errMessage = @"function " + functionName + @"() { " + errMessage + @" }";
            // The script only defines the function, in the main frame at document start, and the
            // check runs only where the page calls it; an empty message defines an empty function.
            var checkScript = new WKUserScript((NSString)errMessage, WKUserScriptInjectionTime.AtDocumentStart, true);
            webView.Configuration.UserContentController.AddUserScript(checkScript);
            return dispatcher;
        }

        /// <summary>
        /// JavaScript app側で登録するスクリプト文字列作成関数。
        /// </summary>
        /// <returns>登録するスクリプト文</returns>
        private static string GenerateUserScriptString()
        {
            // Order matters: the async part begins with window.external = {}, so putting the plain
            // functions first would get them wiped.
            return GenerateExternalAsyncFunction(WebBrowserCommon.AsyncFunctionList) + GenerateExternalFunction(WebBrowserCommon.FunctionList);
        }

        /// <summary>
        /// JavaScriptで使用する関数文字列を作成する関数。
        /// </summary>
        /// <param name="functionNames">関数名称</param>
        /// <returns>登録するスクリプト文</returns>
        private static string GenerateExternalFunction(params string[] functionNames)
        {
            var sb = new StringBuilder();
            foreach (var name in functionNames)
            {
                // Example: name Foo gives window.external.Foo; calling Foo(1, "a") posts the JSON
                // text ["Foo",1,"a"] to F3egclPostMessage and returns nothing to the caller.
                sb.Append("window.external.");
                sb.Append(name);
                sb.Append(@"=function(...args){var s=JSON.stringify(['");
                sb.Append(name);
                sb.Append(@"',...args]);window.webkit.messageHandlers.F3egclPostMessage.postMessage(s);};");
            }
            return sb.ToString();
        }

        /// <summary>
        /// JavaScriptで使用する挙動の違う関数を作成する関数。
        /// </summary>
        /// <param name="functionNames">関数名称</param>
        /// <returns>登録するスクリプト文</returns>
        private static string GenerateExternalAsyncFunction(params string[] functionNames)
        {
            var sb = new StringBuilder();
            // These assignments replace any existing window.external and window.chrome objects;
            // addEventListener does nothing, and postMessage forwards its argument to the
            // F3egclPostMessage handler.
            sb.Append(@"window.external = {};");
            sb.Append(@"window.chrome = {};");
            sb.Append(@"window.chrome.webview = {};");
            sb.Append(@"window.chrome.webview.addEventListener = function(n, callback){};");
            sb.Append(@"window.chrome.webview.postMessage = function(s) {window.webkit.messageHandlers.F3egclPostMessage.postMessage(s)};");
            // Wraps a raw string in an object with a data field before handing it to the page's
            // own F3egclMessageEventListener, which must exist when this is called.
            sb.Append(@"F3egclMessageEventListenerMac = function(s){var event = {data: s}; F3egclMessageEventListener(event);};");
            foreach (var name in functionNames)
            {
                // Example: name Bar gives an async window.external.Bar whose promise resolves to
                // whatever F3egclCallClientV2('Bar', ...args) resolves to.
                sb.Append("window.external.");
                sb.Append(name);
                sb.Append(@"=async function(...args){return await F3egclCallClientV2('");
                sb.Append(name);
                sb.Append(@"',...args);};");
            }
            return sb.ToString();
        }
    }
}
