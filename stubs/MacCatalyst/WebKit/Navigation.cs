// Stand-in for Apple's WebKit navigation types (WKNavigationDelegate, WKNavigationAction,
// WKNavigationResponse, WKNavigation, WKDownload, WKDownloadDelegate and their enums), for building and
// running the Mac Catalyst code on Linux. As in WebKit, a delegate's callbacks are found by their
// [Export] selectors; the virtual methods here are the defaults of a delegate that implements none.
using System;
using Foundation;

namespace WebKit
{
    public enum WKNavigationType : long
    {
        LinkActivated = 0,
        BackForward = 2,
        Other = -1,
    }

    public enum WKNavigationActionPolicy : long
    {
        Cancel = 0,
        Allow = 1,
        Download = 2,
    }

    public enum WKNavigationResponsePolicy : long
    {
        Cancel = 0,
        Allow = 1,
        BecomeDownload = 2,
    }

    public enum WKErrorCode : long
    {
        JavaScriptExceptionOccurred = 4,
        JavaScriptResultTypeIsUnsupported = 5,
    }

    /// <summary>One load started by LoadRequest (or a link).</summary>
    public class WKNavigation : NSObject
    {
    }

    public class WKFrameInfo : NSObject
    {
        internal WKFrameInfo() { }
    }

    public class WKWebpagePreferences : NSObject
    {
    }

    public class WKNavigationAction : NSObject
    {
        internal WKNavigationAction(NSUrlRequest request, WKNavigationType type, WKFrameInfo source, WKFrameInfo target)
        {
            Request = request;
            NavigationType = type;
            SourceFrame = source;
            TargetFrame = target;
        }

        public NSUrlRequest Request { get; }
        public WKNavigationType NavigationType { get; }
        public WKFrameInfo SourceFrame { get; }

        /// <summary>null when the navigation asks for a new window (target="_blank", window.open).</summary>
        public WKFrameInfo TargetFrame { get; }

        public bool ShouldPerformDownload => false;
    }

    public class WKNavigationResponse : NSObject
    {
        internal WKNavigationResponse(NSUrlResponse response, bool isForMainFrame)
        {
            Response = response;
            IsForMainFrame = isForMainFrame;
        }

        public NSUrlResponse Response { get; }
        public bool IsForMainFrame { get; }
    }

    public class WKNavigationDelegate : NSObject
    {
        [Export("webView:decidePolicyForNavigationAction:preferences:decisionHandler:")]
        public virtual void DecidePolicy(WKWebView webView, WKNavigationAction navigationAction, WKWebpagePreferences preferences,
            Action<WKNavigationActionPolicy, WKWebpagePreferences> decisionHandler) =>
            decisionHandler(WKNavigationActionPolicy.Allow, preferences);

        [Export("webView:decidePolicyForNavigationResponse:decisionHandler:")]
        public virtual void DecidePolicy(WKWebView webView, WKNavigationResponse navigationResponse,
            Action<WKNavigationResponsePolicy> decisionHandler) =>
            decisionHandler(WKNavigationResponsePolicy.Allow);

        [Export("webView:navigationResponse:didBecomeDownload:")]
        public virtual void NavigationResponseDidBecomeDownload(WKWebView webView, WKNavigationResponse navigationResponse, WKDownload download)
        {
        }
    }

    /// <summary>A response being saved to a file instead of shown.</summary>
    public class WKDownload : NSObject
    {
        internal WKDownload() { }

        public WKDownloadDelegate Delegate { get; set; }
    }

    public class WKDownloadDelegate : NSObject
    {
        /// <summary>Says where to save: the handler gets the file URL (null cancels the download).</summary>
        [Export("download:decideDestinationUsingResponse:suggestedFilename:completionHandler:")]
        public virtual void DecideDestination(WKDownload download, NSUrlResponse response, string suggestedFilename, Action<NSUrl> completionHandler) =>
            completionHandler(null);

        [Export("downloadDidFinish:")]
        public virtual void DidFinish(WKDownload download)
        {
        }

        [Export("download:didFailWithError:resumeData:")]
        public virtual void DidFail(WKDownload download, NSError error, NSData resumeData)
        {
        }
    }
}
