/*
 * Event data handing over a WKWebView that only same-assembly code can assign.
 */
using System;
using UIKit;
using WebKit;

namespace zentaLio.Models
{
    public class WebViewExInitializedEventArgs : EventArgs
    {
        public WKWebView WebView { get; internal set; }
    }
}
