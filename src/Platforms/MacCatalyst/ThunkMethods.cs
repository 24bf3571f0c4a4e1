using Foundation;
using Security;
using UIKit;

namespace zentaLio
{
    /// <summary>
    /// Mac のプラットフォーム機能（ShimMethods がクラス名とメソッド名で呼び出す）
    /// </summary>
    public static class ThunkMethods
    {
        /// <summary>
        /// ユーザーのアプリケーションサポートフォルダ
        /// </summary>
        public static string GetApplicationSupportPath()
        {
            var urls = NSFileManager.DefaultManager.GetUrls(NSSearchPathDirectory.ApplicationSupportDirectory, NSSearchPathDomain.User);
            return urls.Length > 0 ? urls[0].Path : null;
        }

        /// <summary>
        /// Mac 固有のオブジェクトの変換（変換の必要なものはない）
        /// </summary>
        public static object ConvertSpecialObject(object o)
        {
            return o;
        }

        /// <summary>
        /// アプリケーションに同梱したログ設定（log4net.xml）。無い場合は null。
        /// </summary>
        public static Stream Log4NetReadXmlFile()
        {
            var path = Path.Combine(AppContext.BaseDirectory, "log4net.xml");
            return File.Exists(path) ? File.OpenRead(path) : null;
        }

        /// <summary>
        /// 認証情報をキーチェーンに保存する（既存のものは置き換える）。
        /// </summary>
        public static bool KeyStoreSaveAccount(string id, string username, string password)
        {
            KeyStoreDeleteAccount(id);
            return SecKeyChain.Add(new SecRecord(SecKind.GenericPassword) { Service = id, Account = username, ValueData = NSData.FromString(password) }) == SecStatusCode.Success;
        }

        /// <summary>
        /// キーチェーンの認証情報（ユーザー名、パスワード）。無い場合は空文字。
        /// </summary>
        public static Tuple<string, string> KeyStoreReadAccount(string id)
        {
            var record = SecKeyChain.QueryAsRecord(new SecRecord(SecKind.GenericPassword) { Service = id }, out var status);
            return status == SecStatusCode.Success
                ? Tuple.Create(record.Account ?? string.Empty, record.ValueData?.ToString() ?? string.Empty)
                : Tuple.Create(string.Empty, string.Empty);
        }

        public static void KeyStoreDeleteAccount(string id)
        {
            SecKeyChain.Remove(new SecRecord(SecKind.GenericPassword) { Service = id });
        }

        /// <summary>
        /// 既定のブラウザでURL（ファイルも可）を開く。
        /// </summary>
        public static void SafariOpenUrl(Uri uri)
        {
            UIApplication.SharedApplication?.OpenUrl(new NSUrl(uri.AbsoluteUri));
        }

        /// <summary>
        /// ページでスクリプトを実行する。
        /// </summary>
        public static object WebExecuteJavaScript(IWebBrowserEx webBrowser, string jscode)
        {
            return webBrowser.InvokeScriptEval(jscode);
        }
    }
}
