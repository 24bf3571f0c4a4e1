/*
 * Wraps a MAUI WebView whose native view, taken from the handler, is a WKWebView, and exposes a
 * ClientApi to the page. Navigation, user agent changes and cookie reads are forwarded to the
 * native view or handler on the main thread. Script calls all pass through RunScript, which blocks
 * until the result is converted. Page messages arrive as JSON arrays, are matched to a ClientApi
 * method by reflection, and run on a background thread; names listed in
 * WebBrowserCommon.AsyncFunctionList get their result sent back through a page script.
 */
using System.Net;
using System.Reflection;
using System.Text.Json;
using CommunityToolkit.Maui.Views;
using Foundation;
using WebKit;
using zentaLio.PlatformAbstractionLayer;
using zentaLio.Platforms.MacCatalyst;
using zentaLio.shim;

namespace zentaLio;

/// <summary>
/// ポータルの画面を表示するブラウザ。ページに ClientApi を公開する（表示は WebBrowserExHandler の WKWebView）。
/// </summary>
public class WebBrowserEx : WebView, IWebBrowserEx
{
    /// <summary>
    /// Backing store for StatusText, default empty; Navigate sets it when showing about:blank.
    /// </summary>
    public static readonly BindableProperty StatusTextProperty =
        BindableProperty.Create(nameof(StatusText), typeof(string), typeof(WebBrowserEx), string.Empty);

    /// <summary>
    /// Backing store for StatusIsError, default false.
    /// </summary>
    public static readonly BindableProperty StatusIsErrorProperty =
        BindableProperty.Create(nameof(StatusIsError), typeof(bool), typeof(WebBrowserEx), false);

    /// <summary>
    /// ステータスバーの文字列
    /// </summary>
    public string StatusText
    {
        get => (string)GetValue(StatusTextProperty);
        set => SetValue(StatusTextProperty, value);
    }

    /// <summary>
    /// ステータスバーの文字列がエラーか
    /// </summary>
    public bool StatusIsError
    {
        get => (bool)GetValue(StatusIsErrorProperty);
        set => SetValue(StatusIsErrorProperty, value);
    }

    public ClientApi clientApi { get; }
    public ProcessControlAdapter.InitializationContext context { get; set; }
    public NetworkCredential basicCredentials { get; set; }
    public string basicRealm { get; set; }
    public NetworkCredential proxyCredentials { get; set; }
    public string proxyCredName { get; set; }
    /// <summary>
    /// Starts as an empty collection and is replaced whole by ExternalSetCookieCollection.
    /// </summary>
    public CookieCollection sessionCookie { get; private set; } = new CookieCollection();
    /// <summary>
    /// Runs a page script on every read.
    /// </summary>
    public string csrfToken => getCsrfToken();
    public Popup CurrentPopup { get; set; }

    /// <summary>
    /// 起動時にポータルの接続確認を行うか
    /// </summary>
    public bool necesaryAPCheck { get; set; }

    /// <summary>
    /// 空白ページを使うか
    /// </summary>
    public bool useBlank { get; set; } = true;

    /// <summary>
    /// 起動処理中か
    /// </summary>
    public bool checkingStartup { get; set; } = true;

    /// <summary>
    /// 空白ページ（about:blank）を表示するときにステータスバーに出すメッセージ
    /// </summary>
    public string lastMessage { get; set; }

    public WebBrowserEx()
    {
        // Created before any handler exists, so ClientApi must not need the native view at
        // construction.
        clientApi = new ClientApi(this);
        // UserAgent changes reach the WKWebView only once it exists; a Source change is loaded
        // through the handler only when it is a UrlWebViewSource.
        PropertyChanged += (s, e) =>
        {
            // MAUI の WebView ハンドラーの代わりに、設定されたユーザーエージェントと表示先を WKWebView に渡す
            if (e.PropertyName == nameof(UserAgent) && PlatformWebView != null)
                PlatformWebView.CustomUserAgent = UserAgent;
            else if (e.PropertyName == nameof(Source) && Source is UrlWebViewSource source)
                (Handler as WebBrowserExHandler)?.LoadURL(new Uri(source.Url));
        };
    }

    /// <summary>
    /// Null while no handler is attached or its view is not a WKWebView, so callers must allow
    /// null.
    /// </summary>
    private WKWebView PlatformWebView => Handler?.PlatformView as WKWebView;

    protected override void OnHandlerChanged()
    {
        base.OnHandlerChanged();
        // Copies the native user agent into UserAgent; the PropertyChanged handler then writes the
        // same value back.
        if (PlatformWebView != null)
            UserAgent = PlatformWebView.CustomUserAgent;
    }

    /// <summary>
    /// 表示中のページのURLに対してナビゲーションを許可するか。
    /// </summary>
    public static bool NavigatingHandler(string currentUrl)
    {
        // Always allows navigation.
        return true;
    }

    /// <summary>
    /// 指定したURLを表示する。
    /// </summary>
    public Task Navigate(string url)
    {
        return MainThread.InvokeOnMainThreadAsync(() =>
        {
            // For about:blank with a saved lastMessage, that message is shown as an error status
            // before loading; a relative or malformed url makes the returned task fault.
            if (url == "about:blank" && !string.IsNullOrEmpty(lastMessage))
            {
                StatusText = lastMessage;
                StatusIsError = true;
            }
            (Handler as WebBrowserExHandler)?.LoadURL(new Uri(url));
        });
    }

    /// <summary>
    /// 指定したHTMLを表示する。
    /// </summary>
    public Task Navigate(HtmlWebViewSource html)
    {
        // Assigned on the main thread, as bindable properties on a view need.
        return MainThread.InvokeOnMainThreadAsync(() => Source = html);
    }

    /// <summary>
    /// 認証画面を既定のブラウザで開く。
    /// </summary>
    public Task OpenAuthenticateWindow(Uri uri)
    {
        // Returns at once without waiting for the external browser.
        ShimMethods.OSX_OpenBrowser(uri);
        return Task.CompletedTask;
    }

    public Task SetSessionCookie(Cookie cookie)
    {
        // Unlike GetCookieAsync, this is not marshalled to the main thread here.
        return WebViewHelper.SetCookie(PlatformWebView, cookie);
    }

    public Task<CookieCollection> GetCookieAsync(string url)
    {
        return MainThread.InvokeOnMainThreadAsync(() => WebViewHelper.GetCookies(PlatformWebView, new NSUrl(url)));
    }

    /// <summary>
    /// ページから受け取ったセッションCookieを保持する。
    /// </summary>
    public void ExternalSetCookieCollection(CookieCollection cookies, bool recreate)
    {
        sessionCookie = cookies;
    }

    /// <summary>
    /// ユーザーエージェントに追加するOSの情報
    /// </summary>
    public string GetUserAgent()
    {
        return System.Runtime.InteropServices.RuntimeInformation.OSDescription;
    }

    public string GetCurrentUserAgent()
    {
        // Falls back to the UserAgent property when no native view exists.
        return PlatformWebView?.CustomUserAgent ?? UserAgent;
    }

    /// <summary>
    /// ページの meta タグ（name="_csrf"）からCSRFトークンを取得する。無い場合は空文字。
    /// </summary>
    public string getCsrfToken()
    {
        // A non-string result, or null from a failed script, becomes an empty string.
        return InvokeScriptEval("document.querySelector('meta[name=\"_csrf\"]').content") as string ?? string.Empty;
    }

    public object InvokeScript(string scriptName) => RunScript(wv => WebViewHelper.InvokeScript(wv, scriptName));

    public object InvokeScript(string scriptName, params object[] args) => RunScript(wv => WebViewHelper.InvokeScript(wv, scriptName, args));

    public object InvokeScriptV2(string scriptName, object[] args) => RunScript(wv => WebViewHelper.InvokeScriptWrapper(wv, scriptName, args));

    public object InvokeScriptEval(string javaScriptCode) => RunScript(wv => WebViewHelper.ExecuteJavaScriptCode(wv, javaScriptCode));

    public ReturnValues InvokeScriptWithErrorHandling(string scriptName, params object[] args)
    {
        return WebBrowserCommon.InvokeScriptWithErrorHandling(this, scriptName, args);
    }

    /// <summary>
    /// スクリプトをメインスレッドで実行し、結果を文字列・数値・null に変換する。失敗した場合は null。
    /// </summary>
    private object RunScript(Func<WKWebView, Task<NSObject>> script)
    {
        try
        {
            var wv = PlatformWebView;
            // On the main thread the call waits through WebViewHelper.WaitForAsyncResult; any
            // other thread queues the script onto the main thread and blocks until it finishes.
            var result = MainThread.IsMainThread
                ? WebViewHelper.WaitForAsyncResult(script(wv).GetAwaiter())
                : MainThread.InvokeOnMainThreadAsync(() => script(wv)).GetAwaiter().GetResult();
            // A null native result stays null; anything else is converted to a string, number or
            // null.
            return result == null ? null : JSCallHelper.ScriptReturnObject2LocalObject(result);
        }
        catch (Exception e)
        {
            // Errors are only logged, so callers cannot tell a failed script from a null result.
            DbgLog.Log("InvokeScript failed: {0}", e.Message);
            return null;
        }
    }

    // Mac のサンドボックスがないここでは、ファイルへのアクセス権限を設けることも解除することもない
    public void GetAccessPermission(string filePath)
    {
    }

    public void ReleaseAccessPermission()
    {
    }

    public UIResult ShowDialog(object window)
    {
        return ShimMethods.GetUICaller().ShowDialog(window);
    }

    /// <summary>
    /// ページからのメッセージ（["関数名", 引数...] のJSON）を ClientApi の同名メソッドに渡す。
    /// 非同期関数（WebBrowserCommon.AsyncFunctionList）には F3egclMessageEventListenerMac で結果を返す。
    /// </summary>
    public void OnJavaScriptMessageReceived(object sender, string body)
    {
        JsonElement[] message;
        try
        {
            // Body must be a JSON array; a JSON object or bad text throws JsonException and is
            // logged.
            message = JsonSerializer.Deserialize<JsonElement[]>(body);
        }
        catch (JsonException)
        {
            DbgLog.Log(true, "ページからのメッセージが不正です：{0}", body);
            return;
        }
        // First element must be a string holding the method name.
        if (message == null || message.Length == 0 || message[0].ValueKind != JsonValueKind.String)
        {
            return;
        }
        var name = message[0].GetString();
        var args = message.Skip(1).ToArray();
        // First public instance method with that name whose extra parameters are all optional; for
        // (string a, bool b = false), ["Foo","x"] matches but ["Foo","x",true,1] does not.
        var method = typeof(ClientApi).GetMethods(BindingFlags.Public | BindingFlags.Instance)
            .FirstOrDefault(m => m.Name == name && m.GetParameters().Length >= args.Length
                && m.GetParameters().Skip(args.Length).All(p => p.IsOptional));
        if (method == null)
        {
            DbgLog.Log(true, "存在してないメソッドが呼び出される：{0}", name);
            return;
        }
        // ClientApi の処理はダイアログの完了を待つため、メインスレッド以外で実行する
        Task.Run(() =>
        {
            object result = null;
            try
            {
                var parameters = method.GetParameters();
                // Parameters beyond the supplied arguments take their declared default values.
                var values = parameters.Select((p, i) => i < args.Length ? ConvertArgument(args[i], p.ParameterType) : p.DefaultValue).ToArray();
                result = method.Invoke(clientApi, values);
            }
            catch (Exception e)
            {
                // Invoke wraps the method's exception, so the inner one is logged when present.
                application.windsys.FormeGovLogger.writeExceptionMessage(nameof(WebBrowserEx), name, e.InnerException ?? e);
            }
            // The reply is sent even after a failure, then carrying null.
            if (WebBrowserCommon.AsyncFunctionList.Contains(name))
            {
                // Reply JSON has the form [name, value].
                var reply = JsonSerializer.Serialize(new object[] { name, ReplyValue(result) });
                InvokeScript("F3egclMessageEventListenerMac", new object[] { reply });
            }
        });
    }

    private static object ConvertArgument(JsonElement arg, Type type)
    {
        // Null or undefined gives the type's default, such as 0 or false, or null for reference
        // types.
        if (arg.ValueKind == JsonValueKind.Null || arg.ValueKind == JsonValueKind.Undefined)
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        // A JSON string is passed as is; other kinds pass their raw JSON text, so the number 5
        // becomes "5".
        if (type == typeof(string) || type == typeof(object))
            return arg.ValueKind == JsonValueKind.String ? arg.GetString() : arg.GetRawText();
        // A string is parsed with bool.Parse, which throws unless it reads true or false;
        // otherwise GetBoolean needs a JSON true or false.
        if (type == typeof(bool))
            return arg.ValueKind == JsonValueKind.String ? bool.Parse(arg.GetString()) : arg.GetBoolean();
        // Other types convert from the text, e.g. 42 for an int parameter becomes "42" then 42; a
        // failed conversion throws and is logged by the caller.
        return Convert.ChangeType(arg.ValueKind == JsonValueKind.String ? arg.GetString() : arg.GetRawText(), type);
    }

    /// <summary>
    /// ページへ返す値：ReturnValues は procStatus、msgId、errorInfo、others を持つオブジェクトにする。
    /// </summary>
    private static object ReplyValue(object result)
    {
        // Only these four members are serialized for the page.
        if (result is ReturnValues rv)
            return new { rv.procStatus, rv.msgId, rv.errorInfo, rv.others };
        return result;
    }
}
