/*
 * Turns messages that page script posts to WebKit into a .NET event. Once registered with a user
 * content controller, WebKit calls the exported selector, and the message is wrapped and raised to
 * subscribers.
 */
using System;
using Foundation;
using WebKit;

namespace zentaLio
{
    /// <summary>
    /// ページから送られたスクリプトメッセージを受け取り、イベントとして通知するクラス
    /// </summary>
    public class WebViewScriptMessageDispatcher : NSObject, IWKScriptMessageHandler
    {
        /// <summary>
        /// スクリプトメッセージのイベント引数
        /// </summary>
        public class ScriptMessageEventArgs : EventArgs
        {
            public WKScriptMessage Message { get; }

            public ScriptMessageEventArgs(WKScriptMessage message)
            {
                Message = message;
            }
        }

        /// <summary>
        /// スクリプトメッセージを受け取った時のイベント
        /// </summary>
        public event EventHandler<ScriptMessageEventArgs> ScriptMessage;

        public static WebViewScriptMessageDispatcher Create()
        {
            return new WebViewScriptMessageDispatcher();
        }

        /// <summary>
        /// The Export attribute binds this method to the Objective-C selector WebKit invokes for
        /// each posted message.
        /// </summary>
        [Export("userContentController:didReceiveScriptMessage:")]
        public void DidReceiveScriptMessage(WKUserContentController userContentController, WKScriptMessage message)
        {
            // Messages that arrive while no handler is subscribed are dropped.
            ScriptMessage?.Invoke(this, new ScriptMessageEventArgs(message));
        }
    }
}
