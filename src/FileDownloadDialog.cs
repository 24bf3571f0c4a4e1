/*
 * Shows a progress sheet while a background thread streams an HTTP response into a file.
 * RunDownloader creates the dialog, starts Worker with the instance, the request and an optional
 * stream, then presents the sheet. Worker sends any POST body and, if no stream was given, gets
 * one on the main thread. It then copies the body in 2048-byte chunks and reports finish, error or
 * stop through main-thread calls. The cancel flag, _result and the dialog are shared between the
 * two threads, and the setters only take effect before RunDownloader.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Text;
using Foundation;
using UIKit;
using CoreGraphics;
using log4net;
using zentaLio.shim;
using AVFoundation;
using Microsoft.Maui.Controls;
using CommunityToolkit.Maui.Alerts;

namespace zentaLio
{
    /// <summary>
    /// ダウンロードダイアログクラス
    /// </summary>
    public class FileDownloadDialog
    {
        // 各状態のステータス文字列
        private readonly string[] kStatus = {
            "接続中...",
            "ダウンロード中...",
            "ダウンロードが完了した。",
            "ダウンロードはキャンセルされた。",
            "エラーが発生した。"
        };

        // プログレスダイアログ
        private ProgressDialog _dialog;

        // キャンセルフラグ
        private int _cancelFlag;

        // 送信データ
        private MemoryStream _postdata;

        // ダウンロード終了リザルト
        private Result _result;

        // 終了リザルトコールバック
        private Action<Result> _notifyResultCallback;

        // FileStream 作成用コールバック
        private Func<WebResponse, FileStream> _getFileStreamCallback = null;

        /// <summary>
        /// 実行する
        /// </summary>
        /// <param name="window">UIWindow.</param>
        /// <param name="request">HttpWebRequest</param>
        /// <param name="fs">FileStream.</param>
        /// <param name="action">Callback.</param>
        public void RunDownloader(UIWindow window, HttpWebRequest request, FileStream fs, Action<Result> action)
        {
            // Runs at most once per instance: once _dialog is set, later calls return without
            // starting another download, and the setters below stop accepting values.
            if (_dialog == null)
            {
                // 確認ダイアログ
                _dialog = ProgressDialog.CreateProgressDialog(ProgressDialog.ProgressMode.Confirm, true);
                _dialog.CancelClickedEvent += OnUserCancel;
                _dialog.ProgressText = kStatus[(int)StateType.Connecting];

                // The flag is an int so SetCancel can flip it with Interlocked; 0 means running, 1
                // means cancel requested.
                _cancelFlag = 0;
                _notifyResultCallback = action;

                // ダウンローダスレッドの付近
                Tuple<object, HttpWebRequest, FileStream> param = new Tuple<object, HttpWebRequest, FileStream>(this, request, fs);
                // Worker is static, so the instance travels inside the tuple along with the
                // request and the caller's stream, which may be null.
                Thread thread = new Thread(Worker);
                thread.Start(param);

                // ダイアログを表示する．
                _dialog.RunSheet(window);
            }
        }

        public void SetFileStreamCallback(Func<WebResponse, FileStream> callback)
        {
            // ダウンロード開始前にしか呼んでならない．
            if (_dialog == null)
            {
                // Stored only while no download has started; the worker calls it on the main
                // thread to get a target stream from the response when RunDownloader was given
                // none.
                _getFileStreamCallback = callback;
            }
        }

        public void SetPostdata(byte[] data)
        {
            // Kept only before the run starts and when there is at least one byte; the worker
            // sends it only for POST requests.
            if (_dialog == null && data.Length > 0)
            {
                _postdata = new MemoryStream(data);
            }
        }

        public void SetPostdata(string data)
        {
            // Null or empty text is ignored; other text is sent as UTF-8 bytes, so "a=1" becomes
            // three bytes.
            if (!String.IsNullOrEmpty(data))
            {
                SetPostdata(Encoding.UTF8.GetBytes(data));
            }
        }

        /// <summary>
        /// ダウンロード中止処理
        /// </summary>
        private void StopDownload()
        {
            // ダウンロード終了のリザルルトを「中止」にして，画面処理を停止．
            _result = Result.Canceled;
            // Called on the main thread from Worker once it sees the cancel flag; the bar is set
            // full so the sheet shows a completed bar with the stop message.
            _dialog.ProgressText = kStatus[(int)StateType.Stop];
            _dialog.ProgressValue = 1.0;
        }

        /// <summary>
        /// ダウンロード終了処理．
        /// </summary>
        /// <param name="e">E.</param>
        private void FinishDownload(Exception e)
        {
			UIWindow window = _dialog.GetWindowObject();
            try
            {
                foreach (UIView subview in window.Subviews)
                {
                }
            }
            catch (Exception)
            {

            }

            // A cancelled run keeps Result.Canceled and its stop text; otherwise the exception
            // decides between Error and Finished.
            if (!IsCanceled())
            {
                if (e != null)
                {
                    _result = Result.Error;
                    _dialog.ProgressText = kStatus[(int)StateType.Error];
                }
                else
                {
                    _result = Result.Finished;
                    _dialog.ProgressText = kStatus[(int)StateType.Finish];
                }
            }
        }

        /// <summary>
        /// ダイアログのキャンセルボタン押下時の処理
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event.</param>
        private void OnUserCancel(object sender, EventArgs e)
        {
            // _result starts as Canceled, the enum's zero value, and only FinishDownload changes
            // it. So this branch is taken when the button is pressed before the worker has
            // reported finish or error, and the worker then sees the flag and stops.
            if (_result == Result.Canceled)
            {
                // キャンセルフラグをONにする．
                // ダウンローダはloopWorkerの中で キャンセルを見て Resultを変更して終わる．
                SetCancel();
            }

            // ダイアログを閉じる
            _dialog.ExitSheet();

            if (_notifyResultCallback != null)
            {
                // The callback receives whatever _result holds at press time, so a press
                // mid-download reports Canceled.
                _notifyResultCallback(_result);
            }

            // 参照解除
            _getFileStreamCallback = null;
            // With the callback cleared, a later press skips the notification.
            _notifyResultCallback = null;
        }

        private void SetCancel()
        {
            Interlocked.Exchange(ref _cancelFlag, 1);
        }

        private bool IsCanceled()
        {
            return (_cancelFlag == 1);
        }

        /// <summary>
        /// ダウンロードワーカー
        /// </summary>
        /// <param name="param">Parameter.</param>
        private static void Worker(Object param)
        {

            Tuple<object, HttpWebRequest, System.IO.FileStream> pack
                = (Tuple<object, HttpWebRequest, System.IO.FileStream>)param;
            FileDownloadDialog self = pack.Item1 as FileDownloadDialog;
            HttpWebRequest request = pack.Item2;

            FileStream fs = null;
            if (pack.Item3 != null)
            {
                fs = pack.Item3;
            }

            try
            {
                // POST方式の場合，データを設定する
                // ダウンロード処理は，Worker(background) スレッドで行われるので，
                // 送信データの設定は Worker 内で行っている．
                if (request.Method == "POST" && self._postdata != null && self._postdata.Length > 0)
                {
                    using (Stream reqstream = request.GetRequestStream())
                    {
                        byte[] buffer = self._postdata.ToArray();
                        reqstream.Write(buffer, 0, buffer.Length);
                    }
                }

                WebResponse response = request.GetResponse();
                Stream stream = response.GetResponseStream();

                // FileStream が未設定の場合は，fsGetCallback で生成する．
                if (fs == null && !self.IsCanceled())
                {
                    // メインスレッドで実行する．
                    UIApplication.SharedApplication.InvokeOnMainThread(() =>
                    {
                        // InvokeOnMainThread waits for the delegate to finish, so fs is already
                        // assigned when the null check below runs.
                        fs = self._getFileStreamCallback?.Invoke(response);
                    });

                    // With no stream to write to, the run is cancelled, and the loop then breaks
                    // on its first pass before any Write.
                    if (fs == null)
                    {
                        // 起動元に書き込む情報がない
                        self.SetCancel();
                    }
                }
                byte[] buff = new byte[2048];
                double dwcount = 0;
                // ContentLength is -1 when the server sends no length, which also falls below the
                // buffer size and disables the percentage display.
                double length = response.ContentLength;

                self._dialog.ProgressText = self.kStatus[(int)StateType.Downloading];
                bool isParcentFixing = false;
                // Bodies shorter than one buffer, and unknown lengths, skip the percentage text;
                // progress only jumps to 1.0 at end of stream.
                if (length < buff.Length)
                {
                    //分割ダウンロードしない場合は％表記をやめる
                    isParcentFixing = true;
                    UIApplication.SharedApplication.InvokeOnMainThread(() =>
                    {
                    });
                }
                // The cancel flag is checked once per chunk, so a cancel takes effect between
                // reads.
                while (true)
                {
                    // キャンセルされたいない？
                    if (self.IsCanceled())
                    {
                        // 強制ダウンロード終了処理
                        UIApplication.SharedApplication.InvokeOnMainThread(() =>
                        {
                            self.StopDownload();
                        });

                        break;
                    }

                    // ダウンロードを一行読み込み
                    int read = stream.Read(buff, 0, buff.Length);
                    // Read returns 0 only at end of stream; shorter positive reads are normal and
                    // written as they are.
                    if (read == 0)
                    {
                        // EOF までいった．
                        self._dialog.ProgressValue = 1.0;
                        break;
                    }

                    // 書き込み
                    fs.Write(buff, 0, read);

                    // プログレスの値を更新する．
                    if (!isParcentFixing)
                    {
                        dwcount += (double)read;
                        // With length 10000, after the first full read dwcount is 2048, val is
                        // 0.2048, and the text ends in 20%.
                        double val = (dwcount / length);
                        self._dialog.ProgressValue = val;
                        self._dialog.ProgressText = $"{self.kStatus[(int)StateType.Downloading]} {(Convert.ToInt32((val * 100))).ToString()}%";
                    }

                }
                // The target stream is flushed but left open here; only the response stream is
                // closed.
                fs?.Flush();
                stream.Close();

                UIApplication.SharedApplication.InvokeOnMainThread(() =>
                {
                    // ダウンロード成功！
                    self.FinishDownload(null);
                });
            }
            catch (Exception e)
            {
                // Any exception from the request, read or write goes to FinishDownload on the main
                // thread, which records Error unless the run was cancelled.
                UIApplication.SharedApplication.InvokeOnMainThread(() =>
                {
                    // ダウンロードエラー．
                    self.FinishDownload(e);
                });
            }
        }

        // ダウンロードリザルト型
        public enum Result
        {
            /// <summary>
            /// Canceled is the zero value, which is why a fresh instance's _result already reads
            /// Canceled.
            /// </summary>
            Canceled = 0,
            Finished,
            Error,
        }
    }
}
