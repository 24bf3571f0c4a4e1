/*
 * Turns WKWebView navigation callbacks into .NET events for page-load progress, per-response
 * access checks and HTTP authentication, plus an event for finished downloads. Navigation actions
 * are filtered first: a false result from WebBrowserEx.NavigatingHandler cancels them, new-window
 * links go to the system browser, and download actions are flagged. The response policy stores the
 * main frame's HTTP status in a shared field. didStartProvisionalNavigation resets that field to 0
 * and didFinishNavigation reports it, so these callbacks must run in that order for one
 * navigation. Each download gets its own delegate, which picks a file name in the Downloads folder
 * that does not clash with an existing file.
 */
using Foundation;
using System;
using System.Threading.Tasks;
using UIKit;
using WebKit;

namespace zentaLio
{
    /// <summary>
    /// WKNavigationDelegate にデリゲートして画面の変移を取得する
    /// </summary>
    public class WebViewPageLoadNotify : WKNavigationDelegate
    {
        /// <summary>
        /// Carried by PageLoadNotify; each navigation callback creates a fresh instance, so
        /// handlers only read it.
        /// </summary>
        public class PageLoadEventArgs : EventArgs
        {
            /// <summary>
            /// 読み込みの状態
            /// </summary>
            public enum LoadState
            {
                /// <summary>
                /// 接続します
                /// </summary>
                Connecting,
                /// <summary>
                /// リダイレクト中
                /// </summary>
                Redirect,
                /// <summary>
                /// 読み込み中
                /// </summary>
                Reading,
                /// <summary>
                /// 読み込み終了 (DOM構成終了ではない)
                /// </summary>
                Finished,
                /// <summary>
                /// 読み込み失敗
                /// </summary>
                Failed
            }

            /// <summary>
            /// 状態
            /// </summary>
            public LoadState State { get; private set; }

            /// <summary>
            /// 失敗の場合その理由
            /// </summary>
            public NSError Error { get; private set; }

            /// <summary>
            /// イベント発生の原因となった WKWebView
            /// </summary>
            public WKWebView WebView { get; private set; }

            /// <summary>
            /// 最終レスポンスの HTTP ステータスコード（Finished 時のみ有効）
            /// </summary>
            public int HttpStatusCode { get; private set; }

            /// <summary>
            /// コンストラクタ
            /// </summary>
            /// <param name="state">状態</param>
            /// <param name="err">失敗理由</param>
            /// <param name="wk">イベント発生元の WKWebView</param>
            public PageLoadEventArgs(LoadState state, NSError err, WKWebView wk)
                : this(state, err, wk, 0)
            {
            }

            /// <summary>
            /// コンストラクタ
            /// </summary>
            /// <param name="state">状態</param>
            /// <param name="err">失敗理由</param>
            /// <param name="wk">イベント発生元の WKWebView</param>
            /// <param name="httpStatusCode">最終レスポンスの HTTP ステータスコード</param>
            public PageLoadEventArgs(LoadState state, NSError err, WKWebView wk, int httpStatusCode)
            {
                State = state;
                Error = err;
                WebView = wk;
                // Stays 0 for every state except Finished, and also stays 0 at Finished when the
                // main frame's response was not HTTP.
                HttpStatusCode = httpStatusCode;
            }
        }

        /// <summary>
        /// Raised for PageAccessNotify; Cancel is the only writable value, and the response policy
        /// reads it back after all handlers return.
        /// </summary>
        public class PageAccessEventArgs : EventArgs
        {
            /// <summary>
            /// アクセス モード
            /// </summary>
            public enum AccessMode
            {
                /// <summary>
                /// navigationAction, DecidePolicyForNavigationAction 時
                /// </summary>
                StartNavigate,
                /// <summary>
                /// navigationResponse, DecidePolicyForNavigationResponse 時
                /// </summary>
                RecvResponse
            }
            /// <summary>
            /// アクセス モード
            /// </summary>
            public AccessMode Mode { get; private set; }

            /// <summary>
            /// 対象の URL
            /// </summary>
            public Uri Url { get; private set; }

            /// <summary>
            /// イベント引数もとになった オブジェクト
            /// NSUrlRequest (StartNavigate), NSHttpUrlResponse (RecvResponse)
            /// </summary>
            public NSObject InternalObject { get; private set; }

            /// <summary>
            /// イベント発生元の WKWebView
            /// </summary>
            public WKWebView WebView { get; private set; }

            /// <summary>
            /// アクセスをキャンセルする
            /// </summary>
            public bool Cancel { get; set; }

            /// <summary>
            /// コンストラクタ
            /// </summary>
            /// <param name="mode">アクセス モード</param>
            /// <param name="url">アドレス</param>
            /// <param name="obj">オブジェクト</param>
            /// <param name="wk">イベント発生元の WKWebView</param>
            public PageAccessEventArgs(AccessMode mode, NSUrl url, NSObject obj, WKWebView wk)
            {
                Mode = mode;
                // The NSUrl is converted to System.Uri through its absolute string, so Url holds
                // the full address including the scheme.
                Url = new Uri(url.AbsoluteString);
                InternalObject = obj;
                WebView = wk;
                // Defaults to allowing the response; a handler must set it to true to block it.
                Cancel = false;
            }
        }

        /// <summary>
        /// Raised for PageAuthenticationNotify; handlers answer by setting Cancel, Authentication
        /// or AuthenticationAsync, and WebViewDidReceiveAuthenticationChallenge inspects these once
        /// every handler has run.
        /// </summary>
        public class PageAuthenticationNotifyArgs : EventArgs
        {
            /// <summary>
            /// 要求された認証のタイプ
            /// </summary>
            public NSUrlAuthenticationChallenge Challenge { get; private set; }

            /// <summary>
            /// 認証情報を指定する、内容が null だった場合は処理を中断する
            /// </summary>
            public Func<WKWebView, NSUrlCredential> Authentication { get; set; }

            /// <summary>
            /// 非同期認証用のコールバック。
            /// 認証資格情報を解決できる場合に設定し、Authentication と同時に指定した場合は本メソッドを優先する。
            /// null または資格情報が与えられなかった場合は処理を中断する。
            /// </summary>
            public Func<WKWebView, Task<NSUrlCredential>> AuthenticationAsync { get; set; }

            /// <summary>
            /// 認証要求の理由
            /// </summary>
            public string Message { get; private set; }

            /// <summary>
            /// 処理を中断する
            /// </summary>
            public bool Cancel { get; set; }

            /// <summary>
            /// コンストラクタ
            /// </summary>
            /// <param name="challenge">認証要求の内容</param>
            /// <param name="msg">認証要求の理由</param>
            public PageAuthenticationNotifyArgs(
                    NSUrlAuthenticationChallenge challenge,
                    string msg)
            {
                Challenge = challenge;
                // AuthenticationAsync is also left null, so if no handler changes anything the
                // challenge is cancelled.
                Authentication = null;
                Message = msg;
                Cancel = false;
            }
        }

        /// <summary>
        /// One instance is created per WKDownload in NavigationResponseDidBecomeDownload; it
        /// chooses the save path and reports the end of the download through Finished.
        /// </summary>
        public class MacWebViewWkDownloadDelegate : WKDownloadDelegate
        {
            /// <summary>
            /// Raised with a null error on success and with WebKit's NSError on failure, so
            /// subscribers tell the outcome apart by the argument.
            /// </summary>
            public event EventHandler<NSError> Finished;
            /// <summary>
            /// Holds the file name chosen by the latest DecideDestination call, either the
            /// suggested name or a numbered variant of it.
            /// </summary>
            private string downloadFileName = string.Empty;
            public override void DecideDestination(WKDownload download, NSUrlResponse response, string suggestedFilename, Action<NSUrl> completionHandler)
            {
                var manager = NSFileManager.DefaultManager;
                // The first URL returned for the Downloads directory is used as the save folder.
                var downloadDirUrl = manager.GetUrls(NSSearchPathDirectory.DownloadsDirectory, NSSearchPathDomain.All)[0];
                var nameWithoutExt = System.IO.Path.GetFileNameWithoutExtension(suggestedFilename);
                var ext = System.IO.Path.GetExtension(suggestedFilename);
                var downloadFileUrl = downloadDirUrl.Append(suggestedFilename, false);
                int i = 0;
                downloadFileName = suggestedFilename;
                // Adds an increasing counter before the extension until the path is free; for
                // example, if report.pdf and report (1).pdf both exist, the loop tries report
                // (1).pdf and then settles on report (2).pdf.
                while (System.IO.File.Exists(downloadFileUrl.Path))
                {
                    i++;
                    downloadFileName = $"{nameWithoutExt} ({i}){ext}";
                    downloadFileUrl = downloadDirUrl.Append(downloadFileName, false);
                }
                // WebKit writes the download to the returned URL, which did not exist when the
                // loop ended.
                completionHandler(downloadFileUrl);
            }

            public override void DidFinish(WKDownload download)
            {
                Finished?.Invoke(this, null);
            }
    
            public override void DidFail(WKDownload download, NSError error, NSData resumeData)
            {
                Finished?.Invoke(this, error);
            }
        }

        /// <summary>
        /// NSHttpUrlResponse.StatusCode を PageLoadNotify に転送するためのフィールド。
        /// DecidePolicy で格納し、DidFinishNavigation 時に取り出す。
        /// スレッド安全性は保証しない。
        /// </summary>
        private int _lastMainFrameHttpStatusCode;

        /// <summary>
        /// 素の WebViewPageLoadNotify を生成する。
        /// NavigationDelegate は呼び出し側で WebView に設定する必要がある。
        /// </summary>
        public static WebViewPageLoadNotify Create()
        {
            return new WebViewPageLoadNotify();
        }

        /// <summary>
        /// WKWebView を指定して生成する（WeakNavigationDelegate への設定も行う）。
        /// </summary>
        /// <param name="wv">デリゲートに設定する WKWebView</param>
        /// <returns></returns>
        public static WebViewPageLoadNotify Create(WKWebView wv)
        {
            var notify = new WebViewPageLoadNotify();
            // WKWebView holds its navigation delegate as a weak reference, so the caller must keep
            // the returned object alive for callbacks to keep arriving.
            wv.WeakNavigationDelegate = notify;
            return notify;
        }

        /// <summary>
        /// ナビゲーションで変移が発生した際に発生する
        /// </summary>
        public event EventHandler<PageLoadEventArgs> PageLoadNotify;
        /// <summary>
        /// ナビゲーションのアクセスが発生した時に発生する
        /// </summary>
        public event EventHandler<PageAccessEventArgs> PageAccessNotify;

        /// <summary>
        /// 認証を要求された時に発生する
        /// </summary>
        public event EventHandler<PageAuthenticationNotifyArgs> PageAuthenticationNotify;

        /// <summary>
        /// Forwarded from the per-download delegate's Finished event with this object as the
        /// sender; the error argument is null when the download succeeded.
        /// </summary>
        public event EventHandler<NSError> DownloadFinished;

        /// <summary>
        /// WkDownload で取り出し UI がその処理をしないと映らない# MACOS のみ
        /// </summary>
        /// <param name="webView"></param>
        /// <param name="download"></param>
        [Export("webView:navigationResponse:didBecomeDownload:")]
        public override void NavigationResponseDidBecomeDownload(WKWebView webView, WKNavigationResponse navigationResponse, WKDownload download)
        {

            // A new delegate for each download keeps each download's chosen file name separate.
            var dlDelegate = new WebViewPageLoadNotify.MacWebViewWkDownloadDelegate();
            dlDelegate.Finished += (s, error) =>
            {
                DownloadFinished?.Invoke(this, error);
            };
            download.Delegate = dlDelegate;
        }

        /// <summary>
        /// 　リダイレクトされるかナビゲーションのアクションを決定する
        /// </summary>
        /// <param name="webView"></param>
        /// <param name="navigationAction"></param>
        /// <param name="preferences"></param>
        /// <param name="decisionHandler"></param>
        [Export("webView:decidePolicyForNavigationAction:preferences:decisionHandler:")]
        public override void DecidePolicy(WKWebView webView, WKNavigationAction navigationAction, WKWebpagePreferences preferences, Action<WKNavigationActionPolicy, WKWebpagePreferences> decisionHandler)
        {
            // ナビゲーションが許可されない場合はメインWebViewへのナビゲーションを抑止する
            var hostandle = webView == null || webView.Url == null ? string.Empty : webView.Url.AbsoluteString;
            // The check receives the web view's current page URL, not the target of the action; it
            // gets an empty string when either the view or its URL is null.
            if (!WebBrowserEx.NavigatingHandler(hostandle))
            {
                decisionHandler(WKNavigationActionPolicy.Cancel, preferences);
                return;
            }

            var linkUrlStr = navigationAction.Request.Url.AbsoluteString;
            // 新しいウィンドウを開くリンクは既定のブラウザで開く
            bool fromWeb = (navigationAction.SourceFrame != null) && (navigationAction.TargetFrame == null);
            bool canHandle = (linkUrlStr != null);
            if(fromWeb && canHandle)
            {
                // The in-view navigation is cancelled before the link is handed to the system
                // browser, so the web view stays on the current page.
                decisionHandler(WKNavigationActionPolicy.Cancel, preferences);
                    Microsoft.Maui.ApplicationModel.Browser.OpenAsync(linkUrlStr);
                return;
            }
            
            // Actions that WebKit marks as downloads get the Download policy, every other action
            // is allowed, and preferences are passed back unchanged.
            WKNavigationActionPolicy policy = navigationAction.ShouldPerformDownload ? WKNavigationActionPolicy.Download : WKNavigationActionPolicy.Allow;
            decisionHandler(policy, preferences);
        }

        /// <summary>
        /// ナビゲーションのアクションを決定する
        /// </summary>
        /// <param name="webView"></param>
        /// <param name="navigationResponse"></param>
        /// <param name="decisionHandler"></param>
        [Export("webView:decidePolicyForNavigationResponse:decisionHandler:")]
        public override void DecidePolicy(WKWebView webView, WKNavigationResponse navigationResponse, Action<WKNavigationResponsePolicy> decisionHandler)
        {
            // Only main-frame HTTP responses update the stored status, so subframe loads cannot
            // overwrite the page's code. A non-HTTP main-frame response leaves the earlier value
            // in place, normally the 0 set at provisional start.
            if (navigationResponse.IsForMainFrame)
            {
                var httpResponse = navigationResponse.Response as NSHttpUrlResponse;
                if (httpResponse is not null)
                {
                    _lastMainFrameHttpStatusCode = (int)httpResponse.StatusCode;
                }
            }

            // Access handlers run for every response, whether main frame or subframe; the
            // WKNavigationResponse itself is passed as InternalObject.
            var ag = new PageAccessEventArgs(PageAccessEventArgs.AccessMode.RecvResponse, navigationResponse.Response.Url, navigationResponse, webView);
            if (PageAccessNotify != null)
            {
                PageAccessNotify(this, ag);
            }

            var filename = navigationResponse.Response.SuggestedFilename;
            // A response that is not text/html and has a suggested file name containing a dot
            // becomes a download regardless of Cancel. For example, application/pdf named
            // report.pdf downloads, while a text/html response with any name follows the handlers'
            // Cancel.
            if (navigationResponse.Response.MimeType != "text/html"
                && !string.IsNullOrEmpty(filename) && filename.Contains('.') )
            {
                decisionHandler?.Invoke(WKNavigationResponsePolicy.BecomeDownload);
            }
            else
            {
                // Otherwise the handlers' Cancel value decides between the Cancel and Allow
                // policies.
                decisionHandler(ag.Cancel ? WKNavigationResponsePolicy.Cancel : WKNavigationResponsePolicy.Allow);
            }
        }

        /// <summary>
        /// ナビゲーションが開始された時
        /// </summary>
        /// <param name="webView"></param>
        /// <param name="navigation"></param>
        [Export("webView:didStartProvisionalNavigation:")]
        public void WebViewDidStartProvisionalNavigation(WKWebView webView, WKNavigation navigation)
        {
            // Reset at the start of each navigation so that a code from an earlier page cannot
            // appear in this page's Finished event.
            _lastMainFrameHttpStatusCode = 0;
            if (PageLoadNotify != null)
            {
                PageLoadNotify(this, new PageLoadEventArgs(PageLoadEventArgs.LoadState.Connecting, null, webView));
            }
        }

        /// <summary>
        /// リダイレクトされた時
        /// </summary>
        /// <param name="webView"></param>
        /// <param name="navigation"></param>
        [Export("webView:didReceiveServerRedirectForProvisionalNavigation:")]
        public void WebViewDidReceiveServerRedirectForProvisionalNavigation(WKWebView webView, WKNavigation navigation)
        {
            if (PageLoadNotify != null)
            {
                PageLoadNotify(this, new PageLoadEventArgs(PageLoadEventArgs.LoadState.Redirect, null, webView));
            }
        }

        /// <summary>
        /// 表示するコンテンツが接収された時
        /// </summary>
        /// <param name="webView"></param>
        /// <param name="navigation"></param>
        [Export("webView:didCommitNavigation:")]
        public void WebViewDidCommitNavigation(WKWebView webView, WKNavigation navigation)
        {
            if (PageLoadNotify != null)
            {
                // Reading means content has been committed; it is reported before Finished.
                PageLoadNotify(this, new PageLoadEventArgs(PageLoadEventArgs.LoadState.Reading, null, webView));
            }
        }

        /// <summary>
        /// 表示コンテンツのロードが完了した時?（多分実際は失敗する場合もある!) 呼び出しスレッドに注意
        /// </summary>
        /// <param name="webView"></param>
        /// <param name="navigation"></param>
        [Export("webView:didFinishNavigation:")]
        public async void WebViewDidFinishNavigation(WKWebView webView, WKNavigation navigation)
        {
            if (PageLoadNotify != null)
            {
                // This is the only state that passes on the status code recorded by the response
                // policy.
                PageLoadNotify(this, new PageLoadEventArgs(PageLoadEventArgs.LoadState.Finished, null, webView, _lastMainFrameHttpStatusCode));
            }
            // タイトルバーの文字指定
            var titleObj = await webView.EvaluateJavaScriptAsync("document.title");
            if (MauiCompat.MainPage != null) MauiCompat.MainPage.Title = titleObj.ToString();
        }

        [Export("webView:didFailProvisionalNavigation:withError:")]
        public void WebViewDidFailProvisionalNavigation(WKWebView webView, WKNavigation navigation, NSError error)
        {
            if (PageLoadNotify != null)
            {
                // A failure before content was committed, such as a connection error; Error
                // carries the reason and HttpStatusCode stays 0.
                PageLoadNotify(this, new PageLoadEventArgs(PageLoadEventArgs.LoadState.Failed, error, webView));
            }
        }

        [Export("webView:didFailNavigation:withError:")]
        public void WebViewDidFailNavigation(WKWebView webView, WKNavigation navigation, NSError error)
        {
            if (PageLoadNotify != null)
            {
                // A failure after commit is reported with the same Failed state as a provisional
                // failure, so handlers cannot tell the two apart from State alone.
                PageLoadNotify(this, new PageLoadEventArgs(PageLoadEventArgs.LoadState.Failed, error, webView));
            }
        }

        /// <summary>
        /// HTTP BASIC に対する認証要求が来た時、その都度返答を返して Auth Window をスルーする
        /// </summary>
        /// <param name="webView"></param>
        /// <param name="challenge"></param>
        /// <param name="completionHandler"></param>
        ///
        [Export("webView:didReceiveAuthenticationChallenge:completionHandler:")]
        #pragma warning disable CS0168 // 変数は宣言されていますが、使用されていません
        public void WebViewDidReceiveAuthenticationChallenge(
            WKWebView webView,
            NSUrlAuthenticationChallenge challenge,
            Action<NSUrlSessionAuthChallengeDisposition, NSUrlCredential> completionHandler)
        {
            // Proxy challenges of any method, and server challenges using HTTP Basic, continue.
            // Other server methods, such as server trust or client certificates, are rejected for
            // this protection space.
            if (!challenge.ProtectionSpace.IsProxy && challenge.ProtectionSpace.AuthenticationMethod != NSUrlProtectionSpace.AuthenticationMethodHTTPBasic)
            {
                completionHandler(
                    NSUrlSessionAuthChallengeDisposition.RejectProtectionSpace,
                    null);
                return;
            }
            // With no subscribers there is no way to supply a credential, so the challenge is
            // rejected immediately.
            if (PageAuthenticationNotify == null)
            {
                completionHandler(
                    NSUrlSessionAuthChallengeDisposition.RejectProtectionSpace,
                    null);
                return;
            }

            // The realm of the protection space is passed as the message.
            var ag = new PageAuthenticationNotifyArgs(
                    challenge,
                    challenge.ProtectionSpace?.Realm);

            PageAuthenticationNotify(this, ag);
            // An async callback takes priority over Authentication; completionHandler is then
            // called later by CompleteAuthenticationAsync instead of here.
            if (!ag.Cancel && ag.AuthenticationAsync != null)
            {
                CompleteAuthenticationAsync(webView, ag.AuthenticationAsync, completionHandler);
                return;
            }
            if (ag.Cancel || ag.Authentication == null)
            {
                completionHandler(
                    NSUrlSessionAuthChallengeDisposition.CancelAuthenticationChallenge,
                    null
                    );
                return;
            }
            var cert = ag.Authentication(webView);
            // The credential is used only when it reports a password; a null credential or one
            // without a password cancels the challenge. Every path through this method calls
            // completionHandler once.
            completionHandler(
                (cert?.HasPassword == true) ? NSUrlSessionAuthChallengeDisposition.UseCredential: NSUrlSessionAuthChallengeDisposition.CancelAuthenticationChallenge,
                cert
                );

        }

        /// <summary>
        /// Awaits the handler's credential and then calls completionHandler exactly once; being
        /// async void, it returns to its caller at the first await.
        /// </summary>
        private static async void CompleteAuthenticationAsync(
            WKWebView webView,
            Func<WKWebView, Task<NSUrlCredential>> authentication,
            Action<NSUrlSessionAuthChallengeDisposition, NSUrlCredential> completionHandler)
        {
            NSUrlCredential cert = null;
            try
            {
                cert = await authentication(webView);
            }
            catch (Exception ex)
            {
                // An exception from the callback is logged and treated like a missing credential,
                // so the challenge is cancelled rather than left unanswered.
                DbgLog.Log("AuthenticationAsync failed: {0}", ex.Message);
            }
            completionHandler(
                (cert?.HasPassword == true)
                    ? NSUrlSessionAuthChallengeDisposition.UseCredential
                    : NSUrlSessionAuthChallengeDisposition.CancelAuthenticationChallenge,
                cert
                );
        }

    }

}
