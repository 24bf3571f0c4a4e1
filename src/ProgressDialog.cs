/*
 * Models a progress sheet as plain state: its mode, whether cancel is offered, text and value, and
 * the window it is attached to. Callers create it through CreateProgressDialog, attach it with
 * RunSheet and detach it with ExitSheet. A cancel press reaches subscribers through
 * CancelClickedEvent.
 */
using System;
using Foundation;
using UIKit;

namespace zentaLio
{
    /// <summary>
    /// ダウンロード状態（FileDownloadDialog の状態文字列の並び順）
    /// </summary>
    public enum StateType { Connecting, Downloading, Finish, Stop, Error }

    /// <summary>
    /// 進捗ダイアログ（ウィンドウにシートとして表示する）
    /// </summary>
    public class ProgressDialog : NSObject
    {
        /// <summary>
        /// 表示モード
        /// </summary>
        public enum ProgressMode { Confirm }

        private UIWindow _window;

        public ProgressMode Mode { get; private set; }

        public bool ShowCancel { get; private set; }

        public string ProgressText { get; set; }

        public double ProgressValue { get; set; }

        /// <summary>
        /// キャンセルボタン押下時のイベント
        /// </summary>
        public event EventHandler CancelClickedEvent;

        public static ProgressDialog CreateProgressDialog(ProgressMode mode, bool showCancel)
        {
            // Mode and ShowCancel have private setters, so they can only be chosen here at
            // creation.
            return new ProgressDialog { Mode = mode, ShowCancel = showCancel };
        }

        public void RunSheet(UIWindow window)
        {
            // The window is only remembered. GetWindowObject returns null before RunSheet and
            // after ExitSheet.
            _window = window;
        }

        public UIWindow GetWindowObject()
        {
            return _window;
        }

        public void ExitSheet()
        {
            _window = null;
        }

        /// <summary>
        /// キャンセルボタン押下
        /// </summary>
        public void CancelClicked()
        {
            // Nothing happens when no handler is subscribed.
            CancelClickedEvent?.Invoke(this, EventArgs.Empty);
        }
    }
}
