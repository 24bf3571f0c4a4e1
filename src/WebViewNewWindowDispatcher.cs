/*
 * Carries a WebKit request to open a new window, together with the caller's decision on how to
 * handle it.
 */
using System;
using Foundation;
using WebKit;

namespace zentaLio
{
    /// <summary>
    /// 新しいウィンドウで開くリンク（target="_blank"、window.open()）の通知クラス
    /// </summary>
    public class WebViewNewWindowDispatcher : NSObject
    {
        /// <summary>
        /// 新しいウィンドウのイベント引数
        /// </summary>
        public class NewWindowEventArgs : EventArgs
        {
            /// <summary>
            /// 続行方法
            /// </summary>
            public enum ContinueOptions { Reject, ExternalApp }

            public WKNavigationAction Action { get; }

            /// <summary>
            /// Reject is the enum's first member, so it is the value until a handler changes it.
            /// </summary>
            public ContinueOptions Continue { get; set; }

            /// <summary>
            /// A callback the handler can set for opening the request outside the web view.
            /// </summary>
            public Action<NewWindowEventArgs> OpenExternal { get; set; }

            public NewWindowEventArgs(WKNavigationAction action)
            {
                Action = action;
            }
        }
    }
}
