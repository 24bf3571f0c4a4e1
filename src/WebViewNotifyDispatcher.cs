/*
 * Observes four WKWebView properties through key-value observing (estimatedProgress, loading,
 * title and URL) and re-raises each change as a Notify event carrying the change type and the
 * observed view. Subscribe registers this object as observer of each key, with its own Handle as
 * context, and records the view; Unsubscribe removes the same four and clears it. Unsubscribe
 * needs a prior Subscribe, since it dereferences WebView, and an explicit Dispose unsubscribes
 * automatically. The event carries no new value, so handlers read the current state from WebView.
 */
using System;
using Foundation;
using ObjCRuntime;
using WebKit;

namespace zentaLio
{
    /// <summary>
    /// WKWebViewのFoundation.NSKeyValueObservingを使用して、オブザーバー用クラスを生成。
    /// </summary>
    public class WebViewNotifyDispatcher : NSObject
    {
        /// <summary>
        /// ファクトリーメソッド。
        /// </summary>
        /// <returns>WebViewNotifyDispatcherオブジェクト</returns>
        /// <see cref="WebViewNotifyDispatcher"/>
        public static WebViewNotifyDispatcher Create()
        {
            return new WebViewNotifyDispatcher();
        }

        /// <summary>
        /// ファクトリーメソッド。
        /// </summary>
        /// <param name="webView">WKWebView</param>
        /// <returns>WebViewNotifyDispatcherオブジェクト</returns>
        /// <see cref="WebViewNotifyDispatcher"/>
        /// <see cref="WKWebView"/>
        public static WebViewNotifyDispatcher Create(WKWebView webView)
        {
            // Subscribes immediately, so the returned object is already observing.
            return new WebViewNotifyDispatcher(webView);
        }

        /// <summary>
        /// Identifies which observed key changed and the view it belongs to; both are set only in
        /// the constructor.
        /// </summary>
        public class NotifyEventArgs : EventArgs
        {
            public enum NotifyTypes
            {
                EstimatedProgress, Loading, Title, URL
            };

            public NotifyTypes Type
            {
                get;
                private set;
            }
            public WKWebView WebView
            {
                get;
                private set;
            }

            public NotifyEventArgs(NotifyTypes t, WKWebView wk)
            {
                this.Type = t;
                this.WebView = wk;
            }
        };

        /// <summary>
        /// 変更通知
        /// </summary>
        public event EventHandler<NotifyEventArgs>? Notify;


        /// <summary>
        /// Webview
        /// </summary>
        public WKWebView? WebView
        {
            get;
            private set;
        }

        /// <summary>
        /// 監視中の時はtrue。UnSubscribeを呼んだ時はfalse。
        /// </summary>
        public bool IsSubscribed
        {
            get;
            private set;
        }


        public WebViewNotifyDispatcher() : base()
        {
            // No view is observed until Subscribe is called.
            this.WebView = null;
            this.IsSubscribed = false;
        }

        public WebViewNotifyDispatcher(WKWebView webView)
        {
            this.Subscribe(webView);
        }

        ~WebViewNotifyDispatcher()
        {
            // The finalizer passes false, so the override below skips Unsubscribe on this path.
            Dispose(false);
        }

        protected override void Dispose(bool disposing)
        {
            // On explicit dispose, observers are removed before the base dispose so the web view no
            // longer holds this object as an observer once its native handle is released.
            if (disposing && this.IsSubscribed)
            {
                this.Unsubscribe();
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// WKWebViewのKVO監視を開始する。
        /// </summary>
        /// <param name="webView">WKWebView</param>
        /// <see cref="WKWebView"/>
        public void Subscribe(WKWebView webView)
        {
            DbgLog.Log("WebViewNotifyDispatcher::Subscribe.");

            this.WebView = webView;

            // NSKeyValueObservingOptions.New is requested, but ObserveValue ignores the change
            // dictionary; the Handle passed as context must match the one later given to
            // RemoveObserver.
            this.WebView.AddObserver(this, "estimatedProgress", NSKeyValueObservingOptions.New, this.Handle);
            this.WebView.AddObserver(this, "loading", NSKeyValueObservingOptions.New, this.Handle);
            this.WebView.AddObserver(this, "title", NSKeyValueObservingOptions.New, this.Handle);
            this.WebView.AddObserver(this, "URL", NSKeyValueObservingOptions.New, this.Handle);

            this.IsSubscribed = true;
        }

        /// <summary>
        /// WKWebViewのKVO監視を終了する。
        /// </summary>
        /// <see cref="WKWebView"/>
        public void Unsubscribe()
        {
            DbgLog.Log("WebViewNotifyDispatcher::Unsubscribe.");

            // Keys and context mirror Subscribe exactly; calling this without an active
            // subscription throws because WebView is null.
            this.WebView.RemoveObserver(this, "estimatedProgress", this.Handle);
            this.WebView.RemoveObserver(this, "loading", this.Handle);
            this.WebView.RemoveObserver(this, "title", this.Handle);
            this.WebView.RemoveObserver(this, "URL", this.Handle);

            this.WebView = null;

            this.IsSubscribed = false;
        }


        /// <summary>
        /// WKWebViewで監視されたプロパティが更新された時に呼ばれるメソッド。
        /// Notifyイベントを発生する。
        /// </summary>
        /// <param name="keyPath">プロパティ名称</param>
        /// <param name="ofObject">対象オブジェクト</param>
        /// <param name="change">変更詳細</param>
        /// <param name="context">値</param>
        /// <see cref="NotifyEventArgs.NotifyTypes"/>
        public override void ObserveValue(NSString? keyPath, NSObject? ofObject, NSDictionary? change, nint context)
        {
            // With no handlers attached, changes are dropped.
            if (this.Notify is null)
                return;

            // Key paths are compared case-sensitively with the four names registered in Subscribe;
            // any other key is ignored.
            if ((string)keyPath == "estimatedProgress")
            {
                // Handlers run on whichever thread delivered the KVO change; nothing here switches
                // threads.
                this.Notify(this, new NotifyEventArgs(NotifyEventArgs.NotifyTypes.EstimatedProgress, this.WebView));
            }
            else if ((string)keyPath == "loading")
            {
                this.Notify(this, new NotifyEventArgs(NotifyEventArgs.NotifyTypes.Loading, this.WebView));
            }
            else if ((string)keyPath == "title")
            {
                this.Notify(this, new NotifyEventArgs(NotifyEventArgs.NotifyTypes.Title, this.WebView));
            }
            else if ((string)keyPath == "URL")
            {
                this.Notify(this, new NotifyEventArgs(NotifyEventArgs.NotifyTypes.URL, this.WebView));
            }
        }
    }
}
