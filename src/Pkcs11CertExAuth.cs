/*
 * Default concrete Pkcs11WinExAuth: it accepts any token label after printing it to the console,
 * and GetCertList keeps only certificates labelled exactly "CACERT" or "USERCERT", compared
 * case-sensitively.
 */
namespace zentaLio
{

    /// <summary>
    /// Pkcs11WinExAuthのうち、デフォルトの挙動を実行するクラスです。
    /// 認証用証明書に関して独自の実装が必要な場合は、このクラスを継承して独自クラスを用意してください
    /// </summary>
    public class Pkcs11CertExAuth : Pkcs11WinExAuth
    {
        /// <summary>
        /// PKCS#11認証デバイスのトークン名が、引数の文字列と合致しているか確認します。
        /// </summary>
        /// <param name="label">認証デバイストークンに表示させたい認証デバイス名</param>
        protected override bool CheckTokenLabel(string label)
        {
            System.Console.WriteLine(label);
            return true;
        }

        /// <summary>
        /// PKCS#11認証デバイスで取得できた証明書のうち、目的の証明書が合致しているか確認します。
        /// CA証明書、利用者証明書を取得して処理を行います
        /// </summary>
        /// <param name="label">目的の証明書のラベル名</param>
        protected override bool CheckCertLabel(string label)
        {
            if (label == "CACERT" || label == "USERCERT")
            {
                return true;
            }
            return false;
        }
    }
}
