/*
 * Supplies Mac Catalyst implementations of platform services by static method: folders, log
 * settings, keychain accounts, opening URLs, running page scripts and choosing a signing
 * certificate. Keychain entries are generic passwords keyed by id as the service name, with one
 * account per id. The two Show methods set the static flgSingAuth and then open the shared
 * selection window through the UI caller. Each returns the chosen certificate and PKCS#11 module,
 * or a pair of nulls.
 */
using System.Security.Cryptography.X509Certificates;
using Foundation;
using Security;
using UIKit;
using zentaLio.application.windsys.common;
using zentaLio.shim;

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
            // The first user-domain Application Support URL is used. If the system returns none,
            // the result is null.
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
            // The caller owns the returned stream and must dispose it.
            return File.Exists(path) ? File.OpenRead(path) : null;
        }

        /// <summary>
        /// 認証情報をキーチェーンに保存する（既存のものは置き換える）。
        /// </summary>
        public static bool KeyStoreSaveAccount(string id, string username, string password)
        {
            // The old entry is removed first, because adding a keychain item whose service already
            // exists fails with a duplicate-item status.
            KeyStoreDeleteAccount(id);
            return SecKeyChain.Add(new SecRecord(SecKind.GenericPassword) { Service = id, Account = username, ValueData = NSData.FromString(password) }) == SecStatusCode.Success;
        }

        /// <summary>
        /// キーチェーンの認証情報（ユーザー名、パスワード）。無い場合は空文字。
        /// </summary>
        public static Tuple<string, string> KeyStoreReadAccount(string id)
        {
            // The lookup is by service only, so whichever account is stored under this id is
            // returned.
            var record = SecKeyChain.QueryAsRecord(new SecRecord(SecKind.GenericPassword) { Service = id }, out var status);
            // Any non-success status, including an item not found, gives two empty strings.
            // ProxyPasswordStore treats that as no saved account.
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
            // Nothing happens when there is no shared application instance.
            UIApplication.SharedApplication?.OpenUrl(new NSUrl(uri.AbsoluteUri));
        }

        /// <summary>
        /// ページでスクリプトを実行する。
        /// </summary>
        public static object WebExecuteJavaScript(IWebBrowserEx webBrowser, string jscode)
        {
            return webBrowser.InvokeScriptEval(jscode);
        }

        /// <summary>
        /// 証明書選択画面の区分: 0 = 通常の署名(ICカードまたは証明書ファイル),
        /// 0以外 = 署名用・利用者証明用(ICカードのみ), 2 = 利用者証明用(4桁のPIN)
        /// </summary>
        public static int flgSingAuth = 0;

        /// <summary>
        /// 署名用電子証明書のPKCS#11インスタンスを作成する
        /// </summary>
        public static Pkcs11 CreatePkcs11Instance()
        {
            return new Pkcs11Cert();
        }

        /// <summary>
        /// 利用者証明用電子証明書のPKCS#11インスタンスを作成する
        /// </summary>
        public static Pkcs11 CreatePkcs11InstanceAuth()
        {
            return new Pkcs11CertAuth();
        }

        /// <summary>
        /// 署名に使う証明書を選択させる(ICカードまたは証明書ファイル)
        /// </summary>
        /// <returns>選択された証明書とICカードのPkcs11(ファイルの場合はnull)、キャンセル時は両方null</returns>
        public static Tuple<X509Certificate2, Pkcs11> ShowCertificateSelectUI()
        {
            flgSingAuth = 0;
            return ShowPersonalCertSelectWindow();
        }

        /// <summary>
        /// 本人確認に使う証明書をICカードから選択させる
        /// </summary>
        /// <param name="isAuth">true: 利用者証明用、false: 署名用</param>
        /// <returns>選択された証明書とICカードのPkcs11、キャンセル時は両方null</returns>
        public static Tuple<X509Certificate2, Pkcs11> ShowCertificateSelectUIAuth(bool isAuth)
        {
            // Identity confirmation uses the IC card only. A value of 2 selects the
            // user-authentication certificate, and 1 selects the signing certificate.
            flgSingAuth = isAuth ? 2 : 1;
            return ShowPersonalCertSelectWindow();
        }

        /// <summary>
        /// 証明書から基本情報(氏名、生年月日)を取得する
        /// </summary>
        public static string[] GetBasicDataMac(byte[] rowdata)
        {
            return CertInfoFromC.GetBasicDataMac(rowdata);
        }

        // 証明書選択画面を表示し、閉じるまで待つ(UIスレッド以外から呼ぶこと)
        private static Tuple<X509Certificate2, Pkcs11> ShowPersonalCertSelectWindow()
        {
            IUICaller uiCaller = ShimMethods.GetUICaller();
            // The pair of nulls is returned when there is no UI caller, when the window is not a
            // PersonalCertSelectWindow, or when the dialog ends with anything but OK.
            if (uiCaller?.PersonalCertSelectWindow() is PersonalCertSelectWindow window
                && uiCaller.ShowDialog(window) == UIResult.OK)
            {
                // pkcs11 is null when the certificate came from a file rather than a card.
                return new Tuple<X509Certificate2, Pkcs11>(window.cert, window.pkcs11);
            }
            return new Tuple<X509Certificate2, Pkcs11>(null, null);
        }
    }
}
