using System;
using CoreGraphics;
using WebKit;

namespace zentaLio
{
    /// <summary>
    /// 独自のWKWebView。D&D処理を追加する。
    /// </summary>
    /// <see cref="WKWebView"/>
    public class dalraRenWebView : WKWebView
    {
        public class AccessDroppedFileEventArgs : EventArgs
        {
            /// <summary>
            /// ファイルパス。
            /// </summary>
            public System.Uri? Path
            {
                get;
                private set;
            }

            /// <summary>
            /// 設定時に処理をキャンセルしたい場合は、trueを指定。
            /// </summary>
            public bool Cancel
            {
                get;
                set;
            }

            /// <summary>
            /// パスを引数で指定するコンストラクタ
            /// </summary>
            /// <param name="FilePath">ファイルパス</param>
            public AccessDroppedFileEventArgs(string FilePath)
            {
                // The path must be absolute or a full URI, otherwise the Uri constructor throws.
                this.Path = new System.Uri(FilePath);
                this.Cancel = false;
            }
        }

        public dalraRenWebView(CGRect frame, WKWebViewConfiguration configuration) : base(frame, configuration)
        {
        }

        public event EventHandler<AccessDroppedFileEventArgs>? AccessDroppedFileEvent;

        /// <summary>
        /// 最後にドロップされたパス。
        /// </summary>
        private string kDroppedFilePath = string.Empty;
    }
}
