/*
 * A WKWebView subclass that adds its own UIDropInteraction, with itself as delegate, to hear about
 * drops. Every proposed drop is accepted as a copy. When a drop is performed, the first item is
 * loaded; if it is a file URL, its path is recorded and AccessDroppedFileEvent lets a handler
 * cancel. Unless cancelled, the drop is passed on to the view's other drop interactions.
 */
using System;
using System.Linq;
using CoreGraphics;
using Foundation;
using UIKit;
using UniformTypeIdentifiers;
using WebKit;

namespace zentaLio
{
    /// <summary>
    /// 独自のWKWebView。D&D処理を追加する。
    /// </summary>
    /// <see cref="WKWebView"/>
    public class dalraRenWebView : WKWebView, IUIDropInteractionDelegate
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
                this.Path = new System.Uri(FilePath);
                this.Cancel = false;
            }
        }

        public dalraRenWebView(CGRect frame, WKWebViewConfiguration configuration) : base(frame, configuration)
        {
            AddInteraction(new UIDropInteraction(this));
        }

        public event EventHandler<AccessDroppedFileEventArgs>? AccessDroppedFileEvent;

        /// <summary>
        /// 最後にドロップされたパス。
        /// </summary>
        private string kDroppedFilePath = string.Empty;

        /// <summary>
        /// ドロップを受け付ける。
        /// </summary>
        [Export("dropInteraction:sessionDidUpdate:")]
        public UIDropProposal SessionDidUpdate(UIDropInteraction interaction, IUIDropSession session)
        {
            // Copy is proposed for every session, whatever it contains.
            return new UIDropProposal(UIDropOperation.Copy);
        }

        /// <summary>
        /// ドロップされたファイルのパスを通知する。キャンセルされなければ、WKWebView本来のドロップ処理に任せる。
        /// </summary>
        [Export("dropInteraction:performDrop:")]
        public void PerformDrop(UIDropInteraction interaction, IUIDropSession session)
        {
            // 最初の項目のみ扱う
            var item = session.Items.FirstOrDefault();
            if (item == null)
            {
                return;
            }
            // 読み込みは非同期。結果はメインスレッドで処理する
            item.ItemProvider.LoadItem(UTTypes.Item.Identifier, null, (data, error) => BeginInvokeOnMainThread(() =>
            {
                var url = data as NSUrl;
                if (url != null && url.IsFileUrl)
                {
                    // Stores the file-system form, such as /tmp/a.txt, while the event gets the
                    // URL form.
                    kDroppedFilePath = url.Path;
                    var args = new AccessDroppedFileEventArgs(url.AbsoluteString);
                    AccessDroppedFileEvent?.Invoke(this, args);
                    if (args.Cancel)
                    {
                        return;
                    }
                }
                // Excluding this interaction avoids a recursive PerformDrop; non-file items and
                // failed loads also reach here and are forwarded.
                foreach (var other in Interactions.OfType<UIDropInteraction>().Where(i => i != interaction))
                {
                    other.Delegate.PerformDrop(other, session);
                }
            }));
        }
    }
}
