using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;

using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Handlers;

#if __MACCATALYST__
using WebKit;
using UIKit;
using Foundation;
using ObjCRuntime;
using zentaLio.application.windsys;
using zentaLio.shim;
using System.Text.Json;
using System.Net.Http.Headers;
using System.Net.Http;

namespace zentaLio.Platforms.MacCatalyst;

public class WebBrowserExHandler : WebViewHandler
{
    private WKWebView _webView;
    private WebBrowserEx _webBrowser;
    private JSWebAPI _jsWebAPI;
    private WebViewPageLoadNotify _pageLoadNotify;
    private WebViewNotifyDispatcher _notifyDispatcher;
    private WebViewNewWindowDispatcher _newWindowDispatcher;
    private WebViewScriptMessageDispatcher _scriptMessageDispatcher;
    private WebViewScriptMessageDispatcher _statusBarLinkDispatcher;
    private string _sessionId = string.Empty;
    private string _loadURL;
    private string _jsReturnValueCallback;
    private string _jsReturnErrorCallback;
    private string _appendUserAgent;

    private UITextField _statusText;
    private UIButton _errorReload;
    private bool _showErrMessage;
    private JSCalleeRecorder _jsInteropCalleeRecorder;
    private JSCallRestrictChecker _jsInteropRestrictChecker;

    private const string kUserAgent = "zentaLioMac";
    private const string kAuthCookie = "dalraRenTerminal";
    private const string kConnentText = "接続中...";
    private const string kLoadingText = "読込中...";
    private const string kErrorText = "エラーが発生しました。";
    private const string kCompletedText = "完了";
    private const string kErrorMessage1 = "エラーが発生したので、もう一度試しますか？";
    private const string kErrorMessage2 = "インターネットが遮断されている可能性があります。";
    private const string kErrorReload = "再試行";
    private const string kErrorCancel = "キャンセル";

    private const int kResultIfErrCond1 = -1;
    private const object kResultIfErrCond2 = null;
    private const int kJSReturnNull = -9999;

    private WebBrowserExHandler.CaptureBlankLinkMode _captureWindowMode;

    private bool _proxyConfigApplied;
    private string _appliedProxyAuthority;
    private NetworkCredential _appliedProxyCredential;

    [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
    static extern void void_objc_msgSend_IntPtr(IntPtr receiver, IntPtr selector, IntPtr arg);

    public enum CaptureBlankLinkMode
    {
        System = 0,
        NewWindow = 1,
        CurrentWindow = 2,
    }

    public struct NewBrowserSettings
    {
        public string Url;
        public string JavaScriptReturnValueCallback;
        public string JavaScriptReturnErrorCallback;
        public CaptureBlankLinkMode CaptureBlankLinkMode;
        public string AppendUserAgent;
        public bool ClearCacheData;
        public bool ErrorDialog;
    }

    protected override WKWebView CreatePlatformView()
    {
        _webView = WebViewHelper.CreateWebView(new CoreGraphics.CGRect(0, 0, 1024, 786), true);
        ViewDidLoad();
        InitResources();
        return _webView;
    }

    public static object SettingsToWindowParams(NewBrowserSettings settings)
    {
        return new Tuple<string, string, string, CaptureBlankLinkMode, string, bool, bool>(
            settings.Url, settings.JavaScriptReturnValueCallback, settings.JavaScriptReturnErrorCallback,
            settings.CaptureBlankLinkMode, settings.AppendUserAgent, settings.ClearCacheData, settings.ErrorDialog);
    }

    public static NewBrowserSettings WindowParamsToSettings(object tuple)
    {
        var t = tuple as Tuple<string, string, string, CaptureBlankLinkMode, string, bool, bool>;
        return new NewBrowserSettings
        {
            Url = t.Item1, JavaScriptReturnValueCallback = t.Item2, JavaScriptReturnErrorCallback = t.Item3,
            CaptureBlankLinkMode = t.Item4, AppendUserAgent = t.Item5, ClearCacheData = t.Item6, ErrorDialog = t.Item7
        };
    }

    public static void NewBrowserDialog(NewBrowserSettings settings)
    {
    }

    public static void NewBrowserDialog(string url, CaptureBlankLinkMode captureWindowMode = CaptureBlankLinkMode.System)
    {
        NewBrowserDialog(new NewBrowserSettings
        {
            Url = url, JavaScriptReturnValueCallback = string.Empty, JavaScriptReturnErrorCallback = string.Empty,
            CaptureBlankLinkMode = captureWindowMode, AppendUserAgent = string.Empty, ClearCacheData = false, ErrorDialog = true
        });
    }

    public static void NewBrowserDialog(string url, string appendUserAgent, string jsReturnValueCallback = null)
    {
        NewBrowserDialog(new NewBrowserSettings
        {
            Url = url, JavaScriptReturnValueCallback = jsReturnValueCallback, JavaScriptReturnErrorCallback = string.Empty,
            AppendUserAgent = appendUserAgent, CaptureBlankLinkMode = CaptureBlankLinkMode.System, ClearCacheData = false, ErrorDialog = true
        });
    }

    public static void NewBrowserDialog(string url, string appendUserAgent, string jsReturnValueCallback = null, string jsReturnErrorCallback = null)
    {
        NewBrowserDialog(new NewBrowserSettings
        {
            Url = url, JavaScriptReturnValueCallback = jsReturnValueCallback, JavaScriptReturnErrorCallback = jsReturnErrorCallback,
            AppendUserAgent = appendUserAgent, CaptureBlankLinkMode = CaptureBlankLinkMode.System, ClearCacheData = false, ErrorDialog = true
        });
    }

    public void ViewDidLoad()
    {
        (_webView as dalraRenWebView).AccessDroppedFileEvent += OnAccessDroppedFileEvent;

        _webBrowser = (WebBrowserEx)VirtualView;
        _pageLoadNotify = WebViewPageLoadNotify.Create(_webView);
        
        _pageLoadNotify.PageAuthenticationNotify += OnPageAuthenticationNotify_PrivateMode;
        _pageLoadNotify.PageLoadNotify += OnPageLoadNotify;
        _pageLoadNotify.DownloadFinished += OnDownloadFinished;
    }

    private void InitResources()
    {
        // ViewDidLoadのあとで動く
        _jsInteropCalleeRecorder = JSCalleeRecorder.Create();
        _jsInteropRestrictChecker = JSCallRestrictChecker.Create();
        var settings = new NewBrowserSettings()
        {
            JavaScriptReturnValueCallback = "macJSReturnValueCallback",
            JavaScriptReturnErrorCallback = "macJSReturnErrorCallback",
            CaptureBlankLinkMode = CaptureBlankLinkMode.System
        };
        SetJSCallback(settings.JavaScriptReturnValueCallback, settings.JavaScriptReturnErrorCallback);
        _captureWindowMode = settings.CaptureBlankLinkMode;
        _appendUserAgent = settings.AppendUserAgent;
        // JavaScript関数を登録する
        InitScriptMethodsFromWindows();
        // ブラウザのオプションを初期化
        InitStatusBarLinkHover();
        InitBrowserSettings(settings.ClearCacheData, delegate
        {
            if (!string.IsNullOrEmpty(_appendUserAgent))
            {
                if (!WebViewHelper.WaitForAsyncResult(WebViewHelper.AddUserAgent(_webView, _appendUserAgent).GetAwaiter()))
                {
                    throw new Exception("エラーが発生：WebViewにカスタムのユーザエージェント文字列を追加失敗。");
                }
            }
            _showErrMessage = settings.ErrorDialog;
        });
    }

    private void FreeResources()
    {
    }

    private string dalraRenTerminal_FormatTypeName(string type)
    {
        return String.Format("dalraRen_{0}_{1}", kAuthCookie, type);
    }

    private void dalraRenTerminal_Save()
    {
        // ログイン成功の場合
        if (_webView.Url.LastPathComponent == "startup")
        {
            _webView.Configuration.WebsiteDataStore.HttpCookieStore.GetAllCookies(delegate (NSHttpCookie[] cookies)
            {
                foreach (var c in cookies)
                {
                    if (c.Name == kAuthCookie)
                    {
                        var d = NSUserDefaults.StandardUserDefaults;
                        d.SetString(c.Value, dalraRenTerminal_FormatTypeName("Value"));
                        d.SetString(c.Path, dalraRenTerminal_FormatTypeName("Path"));
                        d.SetString(c.Domain, dalraRenTerminal_FormatTypeName("Domain"));
                        DbgLog.Log(true, "dalraRenTerminal Saved: {0}, {1}", c.Path, c.Domain);
                        break;
                    }
                }
            });
        }
    }

    private void dalraRenTerminal_Restore()
    {
        var d = NSUserDefaults.StandardUserDefaults;
        var var = d.StringForKey(dalraRenTerminal_FormatTypeName("Value"));
        var path = d.StringForKey(dalraRenTerminal_FormatTypeName("Path"));
        var domain = d.StringForKey(dalraRenTerminal_FormatTypeName("Domain"));
        if (!string.IsNullOrEmpty(var) && !string.IsNullOrEmpty(path) && !string.IsNullOrEmpty(domain))
        {
            try
            {
                var newCookie = new System.Net.Cookie(kAuthCookie, var, path, domain);
                WebViewHelper.WaitForAsyncResult(WebViewHelper.SetCookie(_webView, newCookie).GetAwaiter());
                DbgLog.Log(true, "dalraRenTerminal Restored: {0}, {1}", path, domain);
            }
            catch (Exception e1)
            {
            }
        }
    }

    public void LoadURL(Uri url)
    {
        _loadURL = url.OriginalString;
        SetCodeBase(url);
        dalraRenTerminal_Restore();
        ApplyProxyConfiguration(url);  // Set proxy before LoadRequest
        _webView.LoadRequest(new NSUrlRequest(url));
    }

    // Applies the proxy configuration to this WKWebView's data store via
    // "setProxyConfigurations:" (Mac Catalyst 17+).
    private void ApplyProxyConfiguration(Uri url)
    {
        if (!OperatingSystem.IsMacCatalystVersionAtLeast(17)) return;
        try
        {
            var dataStore = _webView.Configuration.WebsiteDataStore;
            var selector = new ObjCRuntime.Selector("setProxyConfigurations:");
            if (!dataStore.RespondsToSelector(selector)) return;

            var systemProxy = WebRequest.DefaultWebProxy?.GetProxy(url);
            string proxyAuthority = (systemProxy == null || systemProxy == url) ? null : systemProxy.Authority;
            var currentCredential = _webBrowser?.proxyCredentials;

            if (_proxyConfigApplied && proxyAuthority == _appliedProxyAuthority && currentCredential == _appliedProxyCredential)
                return;

            if (proxyAuthority == null)
            {
                // DIRECT: clear the proxy configuration, only when one was applied before.
                if (!_proxyConfigApplied) return;
                using (var emptyArray = new NSArray())
                {
                    void_objc_msgSend_IntPtr(dataStore.Handle, selector.Handle, emptyArray.Handle);
                }
            }
            else
            {
                var config = Network.NWProxyConfig.CreateHttpConnect(
                    Network.NWEndpoint.Create(systemProxy.Host, systemProxy.Port.ToString()), null);
                
                if (currentCredential != null)
                    config.SetUsernameAndPassword(AuthUtil.GetQualifiedUserName(currentCredential), currentCredential.Password);
                
                foreach (var exception in GetSystemProxyExceptions())
                    config.AddExcludedDomain(exception);

                var configArray = NSArray.FromIntPtrs(new ObjCRuntime.NativeHandle[] { config.Handle });
                try
                {
                    void_objc_msgSend_IntPtr(dataStore.Handle, selector.Handle, configArray.Handle);
                }
                finally
                {
                    configArray?.Dispose();  // Dispose immediately after message is sent
                }
            }

            _proxyConfigApplied = true;
            _appliedProxyAuthority = proxyAuthority;
            _appliedProxyCredential = currentCredential;
            FormeGovLogger.writeInfoMessage($"WKWebView proxy: {proxyAuthority ?? "DIRECT"}{(currentCredential != null ? " (with credentials)" : "")}");
        }
        catch (Exception e)
        {
            FormeGovLogger.writeExceptionMessage("WebBrowserExHandler", "ApplyProxyConfiguration", e);
        }
    }

    // システムのプロキシ除外リストから、先頭のワイルドカードを取り除いたドメインを返す
    // ("*.example.com" → "example.com")。"/" を含むエントリは対象外。
    private static IEnumerable<string> GetSystemProxyExceptions()
    {
        var exceptions = CoreFoundation.CFNetwork.GetSystemProxySettings()?.Dictionary?["ExceptionsList"] as NSArray;
        if (exceptions == null)
            yield break;
        for (nuint i = 0; i < exceptions.Count; ++i)
        {
            var entry = exceptions.GetItem<NSString>(i)?.ToString()?.Trim();
            if (string.IsNullOrEmpty(entry) || entry.Contains('/'))
                continue;
            entry = entry.TrimStart('*').TrimStart('.');
            if (entry.Length > 0)
                yield return entry;
        }
    }

    public void SetCodeBase(Uri uri)
    {
        // Uriからドメインのみ取り出す
        var url = uri.GetLeftPart(UriPartial.Authority);
        _webBrowser?.clientApi.SetCodeBase(url);
    }

    public void SetJSCallback(string normal, string error)
    {
        if (!string.IsNullOrEmpty(normal))
        {
            _jsReturnValueCallback = normal;
        }
        if (!string.IsNullOrEmpty(error))
        {
            _jsReturnErrorCallback = error;
        }
    }

    public bool IsDefaultBrowser()
    {
        return true;
    }

    public WebBrowserEx GetWebBrowserEx()
    {
        return _webBrowser;
    }

    public WKWebView GetWebView()
    {
        return _webView;
    }

    private void InitScriptMethods()
    {
        _scriptMessageDispatcher = WebViewHelper.CreateScriptMessageDispatcherAndSetObject(_webView, _webBrowser.clientApi);
        _scriptMessageDispatcher.ScriptMessage += OnScriptMessage;

        _jsWebAPI = new JSWebAPI((WebBrowserEx)VirtualView);
        WebViewHelper.RegisterExternalScripts(_webView, _jsWebAPI, _scriptMessageDispatcher);

        _jsInteropRestrictChecker.NewRule("F3egclFileManageAppli_AppendAttachedAttribute", false, 1000);
        _jsInteropRestrictChecker.NewRule("F3egclFileManageAppli_AppendAttachedAttributePartSign", false, 1000);
        _jsInteropRestrictChecker.NewRule("F3egclFileManageAppli_importAppliData", false, 1000);
        _jsInteropRestrictChecker.NewRule("F3egclXMLDataAppli_saveAppliData", false, 1000);
        _jsInteropRestrictChecker.NewRule("F3egclXMLDataAppli_changeProc", false, 1000);
        _jsInteropRestrictChecker.NewRule("F3egclXMLDataAppli_changeForm", false, 1000);
        _jsInteropRestrictChecker.NewRule("F3egclXMLDataAppli_previewForm", false, 1000);
        _jsInteropRestrictChecker.NewRule("F3egclXMLDataAppli_previewFormConfirm", false, 1000);
        _jsInteropRestrictChecker.NewRule("F3egclFileManageAppli_AppendAttachedAttributePartSignGroup", false, 1000);
        _jsInteropRestrictChecker.NewRule("F3egclFileManageAppli_AppendAttachedAttributePartSignForGroupApply", false, 1000);
        _jsInteropRestrictChecker.NewRule("F3egclFileManageAppli_importAppliDataPartSignGroup", false, 1000);
    }

    private void InitScriptMethodsFromWindows()
    {
        _scriptMessageDispatcher = WebViewHelper.CreateScriptMessageDispatcherAndSetObject(_webView, _webBrowser.clientApi);
        _scriptMessageDispatcher.ScriptMessage += OnScriptMessageFromWindows;
        
        WebViewHelper.RegisterExternalScripts(_webView, new string[] { "F3egclPostMessage" }, _scriptMessageDispatcher);
    }
    
    private void OnScriptMessageFromWindows(object sender, WebViewScriptMessageDispatcher.ScriptMessageEventArgs e)
    {
        (VirtualView as WebBrowserEx)?.OnJavaScriptMessageReceived(sender, e.Message.Body.ToString());
    }

    private void InitStatusBarLinkHover()
    {
        _statusBarLinkDispatcher = WebViewScriptMessageDispatcher.Create();
        _statusBarLinkDispatcher.ScriptMessage += OnHoverLinkMessage;
        WebViewHelper.RegisterExternalScripts(_webView, new string[] { "dalraRenHoverLink" }, _statusBarLinkDispatcher);

        const string script = @"(function(){
            var lastUrl = null;
            function post(url){
                var v = url || '';
                if (v === lastUrl) return;
                lastUrl = v;
                try { window.webkit.messageHandlers.dalraRenHoverLink.postMessage(v); } catch(e){}
            }
            function findAnchor(node){
                while (node && node.nodeType === 1) {
                if (node.tagName === 'A' && node.href) return node;
                node = node.parentNode;
                }
                return null;
            }
            document.addEventListener('mouseover', function(e){
                var a = findAnchor(e.target);
                if (a) post(a.href);
            }, true);
            document.addEventListener('mouseout', function(e){
                var a = findAnchor(e.target);
                if (a && !findAnchor(e.relatedTarget)) post('');
            }, true);
            })();";

        var userScript = new WKUserScript(
            (NSString)script,
            WKUserScriptInjectionTime.AtDocumentEnd,
            true);
        _webView.Configuration.UserContentController.AddUserScript(userScript);
    }

    private void OnHoverLinkMessage(object sender, WebViewScriptMessageDispatcher.ScriptMessageEventArgs e)
    {
        string s = e.Message?.Body?.ToString() ?? string.Empty;
        SetStatusText(s);
    }

    private void InitBrowserSettings(bool deleteCache, Action initOk)
    {
        var userAgent = kUserAgent;
        WebViewHelper.WaitForAsyncResult(WebViewHelper.AddUserAgent(_webView, userAgent).GetAwaiter());

        if (!deleteCache)
        {
            initOk();
            return;
        }

        // キャッシュを削除する場合
        var caches = new NSString[]
        {
        WKWebsiteDataType.DiskCache,
        WKWebsiteDataType.FetchCache,
        WKWebsiteDataType.MemoryCache,
        WKWebsiteDataType.LocalStorage,
        WKWebsiteDataType.SessionStorage,
        WKWebsiteDataType.OfflineWebApplicationCache,
        WKWebsiteDataType.IndexedDBDatabases,
        WKWebsiteDataType.WebSQLDatabases
        };
        var cacheTypes = new NSSet<NSString>(caches);
        WKWebsiteDataStore.DefaultDataStore.RemoveDataOfTypes(
            cacheTypes, NSDate.FromTimeIntervalSince1970(0),
            initOk);
    }

    private void UpdateCookieCollection()
    {
        var cookies = WebViewHelper.WaitForAsyncResult(WebViewHelper.GetCookies(_webView, _webView.Url).GetAwaiter());
        if (cookies.Count > 0)
        {
            var oldSessionId = string.Empty;
            foreach (Cookie cookie in cookies)
            {
                if (cookie.Name == "JSESSIONID")
                {
                    oldSessionId = cookie.Value;
                    break;
                }
            }

            if (!string.IsNullOrEmpty(oldSessionId))
            {
                var needRecreateHandle = false;
                if (string.IsNullOrEmpty(_sessionId))
                {
                    _sessionId = oldSessionId;
                }
                else if (oldSessionId != _sessionId)
                {
                    needRecreateHandle = true;
                    _sessionId = oldSessionId;
                }

                _webBrowser?.ExternalSetCookieCollection(cookies, needRecreateHandle);
            }
        }
    }

    private bool IsJSESSIONIDExists()
    {
        var exists = false;
        var cookies = WebViewHelper.WaitForAsyncResult(WebViewHelper.GetCookies(_webView, null).GetAwaiter());
        if (cookies.Count > 0)
        {
            foreach (var cookie in cookies)
            {
                if ((cookie as Cookie).Name == "JSESSIONID")
                {
                    exists = true;
                    break;
                }
            }
        }
        return exists;
    }

    private void OnSystemCloseButtonClicked(object sender, EventArgs e)
    {
        FreeResources();
    }

    void OnAccessDroppedFileEvent(object sender, dalraRenWebView.AccessDroppedFileEventArgs e)
    {
        if (e.Path.Scheme == "file")
        {
            e.Cancel = true;
            _webBrowser.clientApi.AddAttachedFile_Dorp(e.Path.LocalPath);
        }
    }

    private bool IsClientApiResultError(object result)
    {
        if (result != null)
        {
            try
            {
                if (Convert.ToInt32(result.ToString()) <= kResultIfErrCond1)
                {
                    return true;
                }
            }
            catch
            {
                if (!(result is string))
                {
                    return true;
                }
            }
        }
        else
        {
            return true;
        }
        return false;
    }

    private int GetScriptInvokeId(WebViewScriptMessageDispatcher.ScriptMessageEventArgs e)
    {
        var result = JSCallHelper.QueryNSObjectType(e.Message.Body);
        if (result != JSCallHelper.NSObjectType.Array)
        {
            return -1;
        }

        int invokeId = -1;
        try
        {
            var invokeIdParam = (e.Message.Body as NSArray).GetItem<NSObject>(0);
            result = JSCallHelper.QueryNSObjectType(invokeIdParam);
            if (result == JSCallHelper.NSObjectType.Value || result == JSCallHelper.NSObjectType.String)
            {
                invokeId = Convert.ToInt32(invokeIdParam.ToString());
            }
        }
        catch
        {
            invokeId = -1;
        }
        return invokeId;
    }

    private bool CallObjectMethod(object o, string method, WebViewScriptMessageDispatcher.ScriptMessageEventArgs e, out object result, out int invokeId)
    {
        invokeId = GetScriptInvokeId(e);
        var target = e.Message.Body;
        if (invokeId >= 0)
        {
            var targetArray = target as NSArray;
            if (targetArray.Count > 1)
            {
                target = targetArray.GetItem<NSObject>(1);
            }
        }

        if (Program.IsTestMode())
        {
            var t = JSCallHelper.QueryNSObjectType(target);
            int c = 1;
            if (t == JSCallHelper.NSObjectType.Array)
            {
                c = Convert.ToInt32((target as NSArray).Count);
            }
            else if (t == JSCallHelper.NSObjectType.Null)
            {
                c = 0;
            }
            else if (t == JSCallHelper.NSObjectType.Undefined)
            {
                c = -1;
            }
            DbgLog.Log(true, "InvokeId: {0}, Method: {1} Enter. (ParamType: {2}, ParamCount: {3})", invokeId, method, t.ToString(), c.ToString());
        }
        var invokeResult = JSCallHelper.CallObjectMethod(o, method, target, out result);
        if (Program.IsTestMode())
        {
            var failed = IsClientApiResultError(result);
            var value = result != null ? result.ToString() : "Null";
            DbgLog.Log(true, "InvokeId: {0}, Method: {1} Leave. (Result: {2}, {3})", invokeId, method, failed ? "Failed" : "Successed", value);
        }
        return invokeResult;
    }

    public void ProcessScriptMessage(WebViewScriptMessageDispatcher.ScriptMessageEventArgs e, object o)
    {
        // 必要情報を記録しておく
        var method = e.Message.Name;
        if (o?.GetType().GetMethod(method) == null)
        {
            DbgLog.Log(true, "存在してないメソッドが呼び出される：{0}", method);
            return;
        }
        var diffMs = _jsInteropCalleeRecorder.GetCalleeDiffMs(method);
        if (!_jsInteropRestrictChecker.Check(method, _webView.IsLoading, diffMs))
        {
            DbgLog.Log(true, "メソッドの呼び出し請求が拒否された：{0}", method);
            return;
        }
        // C#側の処理
        var invokeResult = CallObjectMethod(o, method, e, out object result, out int invokeId);
        if (invokeResult)
        {
            _jsInteropCalleeRecorder.Record(method);
            // JSのコールバック返しエラーが発生したか？
            if (IsClientApiResultError(result))
            {
                // エラーのコールバック返しＪＳがある場合
                if (!string.IsNullOrEmpty(_jsReturnErrorCallback))
                {
                    {
                        var resultStr = kJSReturnNull.ToString();
                        if (result != null)
                        {
                            resultStr = result.ToString();
                        }
                        WebViewHelper.WaitForAsyncResult(WebViewHelper.InvokeScript(_webView, _jsReturnErrorCallback, invokeId.ToString(), resultStr).GetAwaiter());
                    }
                }
            }
            // C#側の処理に成功
            else
            {
                // 正常のコールバック返しＪＳがある場合
                if (!string.IsNullOrEmpty(_jsReturnValueCallback))
                {
                    {
                        WebViewHelper.WaitForAsyncResult(WebViewHelper.InvokeScriptWrapper(_webView, _jsReturnValueCallback, invokeId.ToString(), method, result.ToString()).GetAwaiter());
                    }
                }
            }
        }
    }

    private void OnScriptMessage(object sender, WebViewScriptMessageDispatcher.ScriptMessageEventArgs e)
    {
        // 毎回最新のクッキー情報を保存しておく
        UpdateCookieCollection();
        // JSWebAPIに登録されたメソッドを処理
        if (_jsWebAPI?.GetType().GetMethod(e.Message.Name) != null)
        {
            JSCallHelper.CallObjectMethod(_jsWebAPI, e.Message.Name, e.Message.Body);
        }
        // システムにあるメソッドを処理
        else
        {
            ProcessScriptMessage(e, _webBrowser?.clientApi);
        }
    }

    private void OnNewWindowOpenExternal(WebViewNewWindowDispatcher.NewWindowEventArgs e)
    {
    }

    private void OnNewWindow(object sender, WebViewNewWindowDispatcher.NewWindowEventArgs e)
    {
        // target="_blank"またはwindow.open()としたリンクが起動された時に動く
        if (e.Action.NavigationType != WKNavigationType.BackForward && e.Action.Request.HttpMethod == "GET")
        {
            switch (_captureWindowMode)
            {
                case CaptureBlankLinkMode.NewWindow:
                case CaptureBlankLinkMode.CurrentWindow:
                    break;
                case CaptureBlankLinkMode.System:
                {
                    e.Continue = WebViewNewWindowDispatcher.NewWindowEventArgs.ContinueOptions.ExternalApp;
                    e.OpenExternal = OnNewWindowOpenExternal;
                }
                    break;
                default:
                    e.Continue = WebViewNewWindowDispatcher.NewWindowEventArgs.ContinueOptions.Reject;
                    break;
            }
        }
    }

    private void OnWebViewNotify(object sender, WebViewNotifyDispatcher.NotifyEventArgs e)
    {
    }

    private static string GetLoadingText(string url)
    {
        if (!string.IsNullOrEmpty(url))
        {
            return String.Format("{0} {1}", kLoadingText, url);
        }
        return kLoadingText;
    }

    private void Process401Error(NSHttpUrlResponse response)
    {
        // NTLMで401エラー発生した場合、資格情報を破棄しておく
        var credentials = NSUrlCredentialStorage.SharedCredentialStorage.AllCredentials;
        foreach (var item in credentials)
        {
            var protectionSpace = item.Key as NSUrlProtectionSpace;
            var dict = item.Value as NSDictionary;
            if (protectionSpace != null && dict != null)
            {
                if (protectionSpace.Host == response.Url.Host)
                {
                    foreach (var cred in dict.Values)
                    {
                        NSUrlCredentialStorage.SharedCredentialStorage.RemoveCredential(cred as NSUrlCredential, protectionSpace);
                        // 画面をリフレッシュする
                        System.Threading.Thread.Sleep(100);
                        ErrorReloadClicked(null);
                    }
                }
            }
        }
    }

    private void OnPageAccessNotify(object sender, WebViewPageLoadNotify.PageAccessEventArgs e)
    {
        if (e.Mode == WebViewPageLoadNotify.PageAccessEventArgs.AccessMode.RecvResponse)
        {
            var httpRes = (e.InternalObject as WKNavigationResponse)?.Response as NSHttpUrlResponse;
            if (httpRes != null)
            {
                if (httpRes.StatusCode == 401)
                {
                    Process401Error(httpRes);
                }
            }
        }
    }

    private void OnPageLoadNotify(object sender, WebViewPageLoadNotify.PageLoadEventArgs e)
    {
        var loadState = e.State;
        DbgLog.Log(loadState.ToString());
        if(e.State == WebViewPageLoadNotify.PageLoadEventArgs.LoadState.Failed)
        {
            // about:blank の読込失敗ではエラー表示をしない
            if (e.WebView?.Url?.AbsoluteString == "about:blank")
            {
                return;
            }
        }
        UpdateCookieCollection();
        switch (loadState)
        {
            case WebViewPageLoadNotify.PageLoadEventArgs.LoadState.Connecting:
                OnProgressChanged(kConnentText, 0);
                break;
            case WebViewPageLoadNotify.PageLoadEventArgs.LoadState.Reading:
                OnProgressChanged(GetLoadingText(e.WebView?.Url?.AbsoluteString));
                break;
            case WebViewPageLoadNotify.PageLoadEventArgs.LoadState.Finished:
                // HTTPエラー(4xx, 5xx)の場合は、実行失敗と見なす
                if (e.HttpStatusCode >= 400)
                {
                    // リロードボタンを隠す
                    _errorReload?.Hidden = true;
                    SetStatusText(kErrorText, true);
                }
                else
                {
                    OnProgressChanged(kCompletedText, 100);
                    OnCompletedProcess();
                }
                break;
            case WebViewPageLoadNotify.PageLoadEventArgs.LoadState.Failed:
                if (IsUserDeniedAccess(e.Error))
                {
                    _errorReload?.Hidden = true;
                    SetStatusText(kCompletedText);
                }
                else if (IsNavigationConvertedToDownload(e.Error))
                {
                    _errorReload?.Hidden = true;
                }
                else
                {
                    OnProgressChanged(kErrorText, 100);
                    OnFailedProcess();
                }
                break;
        }
    }

    private void OnDownloadFinished(object sender, NSError error)
    {
        if (error == null || IsUserCancelledOrDeniedAccess(error))
        {
            SetStatusText(kCompletedText);
        }
        else
        {
            SetStatusText(kErrorText, true);
        }
    }

    private static bool IsUserCancelledOrDeniedAccess(NSError error)
    {
        if (error == null) return false;
        if (error.Domain == "NSURLErrorDomain" && error.Code == (long)NSUrlError.Cancelled)
            return true;
        return IsUserDeniedAccess(error);
    }

    private static bool IsUserDeniedAccess(NSError error)
    {
        if (error == null) return false;
        if (error.Domain == "NSURLErrorDomain" && error.Code == (long)NSUrlError.NoPermissionsToReadFile)
            return true;
        if (error.Domain == "NSCocoaErrorDomain")
        {
            if (error.Code == (nint)257 // NSFileReadNoPermissionError
                || error.Code == (nint)513 // NSFileWriteNoPermissionError
                || error.Code == (nint)3072) // NSUserCancelledError
            {
                return true;
            }
        }
        if (error.Domain == "NSPOSIXErrorDomain")
        {
            if (error.Code == 1 // EPERM
                || error.Code == 13) // EACCES
            {
                return true;
            }
        }
        return false;
    }

    private static bool IsNavigationConvertedToDownload(NSError error)
    {
        // A navigation that was turned into a download fails with
        // WebKitErrorDomain 102 or NSURLErrorCancelled. The download outcome is
        // reported separately through OnDownloadFinished.
        if (error == null) return false;
        if (error.Domain == "WebKitErrorDomain" && error.Code == 102)
            return true;
        if (error.Domain == "NSURLErrorDomain" && error.Code == (long)NSUrlError.Cancelled)
            return true;
        return false;
    }

    private void OnPageAuthenticationNotify(object sender, WebViewPageLoadNotify.PageAuthenticationNotifyArgs e)
    {
        DbgLog.Log("PreviousFailureCount: {0}", e.Challenge.PreviousFailureCount);
        if (e.Challenge.PreviousFailureCount > 0)
        {
            var credentials = NSUrlCredentialStorage.SharedCredentialStorage.GetCredentials(e.Challenge.ProtectionSpace);
            if (credentials.Count > 0)
            {
                foreach (var cred in credentials.Values)
                {
                    NSUrlCredentialStorage.SharedCredentialStorage.RemoveCredential(cred as NSUrlCredential, e.Challenge.ProtectionSpace);
                }
            }
        }
    }

    private static NSUrlCredential CreateProxyNSCredential(NetworkCredential cred)
    {
        return new NSUrlCredential(AuthUtil.GetQualifiedUserName(cred), cred.Password,
            NSUrlCredentialPersistence.ForSession);
    }

    private void OnPageAuthenticationNotify_PrivateMode(object sender, WebViewPageLoadNotify.PageAuthenticationNotifyArgs e)
    {
        DbgLog.Log("PreviousFailureCount (PrivateMode): {0}", e.Challenge.PreviousFailureCount);
        if (e.Challenge.ProtectionSpace.IsProxy)
        {
            var proxyCredential = ((WebBrowserEx)VirtualView).proxyCredentials;
            if (proxyCredential != null && e.Challenge.PreviousFailureCount == 0)
            {
                // 設定済みのプロキシ資格情報をそのまま渡す
                e.Authentication = wk => CreateProxyNSCredential(proxyCredential);
            }
            else
            {
                // 資格情報がない、または認証に失敗した場合は入力を求める
                bool previousFailed = e.Challenge.PreviousFailureCount > 0;
                e.AuthenticationAsync = async wk =>
                {
                    var main = Main.Instance;
                    var cred = main == null ? null : await main.RequestProxyCredentialsAsync(previousFailed);
                    return cred == null ? null : CreateProxyNSCredential(cred);
                };
            }
            return;
        }
        var response = e.Challenge.FailureResponse as NSHttpUrlResponse;
        if (response?.StatusCode != 401)
        {
            return;
        }

        var saveId = string.Format("dalraRenPrivateMode401_{0}", response.Url.Host);
        var saveInfo = false;
        var username = string.Empty;
        var password = string.Empty;
        NSUrlCredential credential = null;
        if (ProxyPasswordStore.QueryPassword(saveId, out username, out password))
        {
            credential = new NSUrlCredential(username, password, NSUrlCredentialPersistence.Permanent);
        }
        // 保存された認証情報を使用しても認証に失敗した
        if (e.Challenge.PreviousFailureCount > 0)
        {
            ProxyPasswordStore.RemovePassword(saveId);
            credential = null;
        }
        e.Authentication = wk =>
        {
            if (credential != null)
            {
                return credential;
            }

            // 使用者が入力した情報
            var bAuthInfo = ((WebBrowserEx)VirtualView).basicCredentials;
            if (bAuthInfo == null)
            {
                return new NSUrlCredential("wronguser", "wrontpassword", NSUrlCredentialPersistence.Permanent);
            }
            username = bAuthInfo.UserName;
            password = bAuthInfo.Password;
            // 保存したい場合、認証情報とドメインを登録しておく
            if(saveInfo)
            {
                ProxyPasswordStore.SavePassword(saveId, string.Format("dalraRen: {0}", response.Url.Host), username, password);
            }
            return new NSUrlCredential(username, password, NSUrlCredentialPersistence.Permanent);
        };
    }

    private HttpWebRequest CreateDownloadRequest(Uri url, string method, string contentType)
    {
        var request = (HttpWebRequest) WebRequest.CreateHttp(url);
        // user-agent情報は必須で
        request.UserAgent = _webView.CustomUserAgent;
        request.AllowAutoRedirect = true;
        request.CookieContainer = new CookieContainer();
        request.CookieContainer.Add(_webBrowser.sessionCookie);
        request.Method = method;
        request.ContentType = contentType;
        return request;
    }

    private void CopyRequestHeaders(HttpWebRequest copyTo, NSUrlRequest copyFrom)
    {
        if (copyFrom.Headers != null)
        {
            foreach (var item in copyFrom.Headers)
            {
                try
                {
                    copyTo.Headers.Set(item.Key.ToString(), item.Value.ToString());
                }
                // Headers.Setで設定できないヘッダは、対応するプロパティに設定する
                catch (Exception e)
                {
                    var key = item.Key.ToString();
                    var val = item.Value.ToString();
                    if (key == "Accept") copyTo.Accept = val;
                    else if (key == "Content-Type") copyTo.ContentType = val;
                    else if (key == "Transfer-Encoding") copyTo.TransferEncoding = val;
                    else if (key == "Referer") copyTo.Referer = val;
                    // それ以外のヘッダはコピーしない
                }
            }
        }
    }

    private FileStream UserSaveFile(string fileType, string fileName)
    {
        var path = string.Empty;
        var sysDlg = ShimMethods.GetSystemDialogs() as SystemDialogs;
        sysDlg.SaveFile(_webView.Title, fileType, out path);
        if (string.IsNullOrEmpty(path)) return null;
        File.Delete(path);
        return new FileStream(path, FileMode.CreateNew, FileAccess.Write);
    }

    private string GetContentDispositionFileName(string contentDisposition)
    {
        var cd = new System.Net.Mime.ContentDisposition(contentDisposition);
        var fileName = string.IsNullOrEmpty(cd.FileName) ? null : cd.FileName;
        if (string.IsNullOrEmpty(fileName) && contentDisposition.ToUpper().Contains("=UTF-8''"))
        {
            // UTF-8'' 形式のファイル名を正常なファイル名に直す
            contentDisposition = contentDisposition.Replace("*=UTF-8''", "=");
            contentDisposition = contentDisposition.Replace("=UTF-8''", "=");
            cd = new System.Net.Mime.ContentDisposition(contentDisposition);
            if (!string.IsNullOrEmpty(cd.FileName))
            {
                fileName = System.Net.WebUtility.UrlDecode(cd.FileName);
            }
        }
        return fileName;
    }

    // 与えられたURLを処理してファイルをダウンロードする
    public bool DownloadFile(Uri url, string postdata, string defaultFileType, string defaultFileName, bool fileNameUseResponse = false)
    {
        FileStream fs = null;
        if (!fileNameUseResponse)
        {
            // 保存フォルダを確認取る
            fs = UserSaveFile(defaultFileType, defaultFileName);
            if (fs == null)
            {
                return false;
            }
        }

        var proxyUtil = new ProxyUtil(_webBrowser);
        var method = string.IsNullOrEmpty(postdata) ? "GET" : "POST";
        var contentType = string.IsNullOrEmpty(postdata) ? "application/octet-stream" : "application/x-www-form-urlencoded";
        var request = proxyUtil.getHttpWebRequest(url, method, contentType);
        if (request == null)
        {
            return false;
        }

        if (string.IsNullOrEmpty(request.UserAgent))
        {
            request.UserAgent = _webView.CustomUserAgent;
        }
        if (string.IsNullOrEmpty(request.Referer))
        {
            request.Referer = _webView.Url.AbsoluteString;
        }

        var downDlg = new FileDownloadDialog();
        downDlg.SetPostdata(postdata);
        downDlg.SetFileStreamCallback(delegate (System.Net.WebResponse response)
        {
            var saveFileName = string.Empty;
            var actualFileType = defaultFileType;

            var headerConDisp = response.Headers.Get("Content-Disposition");
            if (!string.IsNullOrEmpty(headerConDisp))
            {
                saveFileName = GetContentDispositionFileName(headerConDisp);
            }

            // 保存用ファイルタイプをドキュメントの拡張子に合わせる
            if (!string.IsNullOrEmpty(saveFileName))
            {
                actualFileType = Path.GetExtension(saveFileName);
            }
            if (string.IsNullOrEmpty(actualFileType))
            {
                actualFileType = defaultFileType;
            }

            fs = UserSaveFile(actualFileType, saveFileName);
            return fs;
        });

        return true;
    }

    private void OnProgressChanged(string text, int progress100 = -1)
    {
        _errorReload?.Hidden = true;
        SetStatusText(text);
    }

    private void SetStatusText(string text, bool isError = false)
    {
        var view = VirtualView as WebBrowserEx;
        if (view == null) return;
        MainThread.BeginInvokeOnMainThread(() =>
        {
            view.StatusText = text ?? string.Empty;
            view.StatusIsError = isError;
        });
    }

    private void OnCompletedProcess()
    {
        UpdateCookieCollection();
        try
        {
            dalraRenTerminal_Save();
        }
        catch (Exception e1)
        {
        }
    }

    private void OnFailedProcess()
    {
        // リロードボタンを表示する
        _errorReload?.Hidden = false;
        SetStatusText(kErrorText, true);
        if (_showErrMessage)
        {
            var alert = new UIAlertView();
            alert.Show();
        }
    }

    [Foundation.Action("ErrorReloadClicked:")]
    private void ErrorReloadClicked(NSObject sender)
    {
        if (Uri.TryCreate(_loadURL, UriKind.Absolute, out var navigateUri))
            ApplyProxyConfiguration(navigateUri);  // Ensure proxy is current before reload
        _webView.LoadRequest(new NSUrlRequest(new NSUrl(_loadURL)));
    }
}
#endif
