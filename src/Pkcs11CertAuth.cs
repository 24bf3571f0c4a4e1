/*
 * Concrete PKCS#11 handler that accepts any token but only the certificates labelled "CACERT" or
 * "USERCERT".
 */
using System;
using System.Security.Cryptography.X509Certificates;
using static zentaLio.JPKI.JPKIMacNativeInteropAuth;

namespace zentaLio
{
    /// <summary>
    /// PKCS#11デバイスの証明書を扱うクラス(macOS)
    /// </summary>
    public class Pkcs11CertAuth : Pkcs11MacAuth
    {
        #region 継承要求の実装
        /// <summary>
        /// トークンを判別する文字列を返す抽象メソッド
        /// </summary>
        /// <param name="label">トークンから取得できるラベル</param>
        /// <returns>自身がトークンのハンドラ(処理を行える)ならtrue、それ以外はfalse</returns>
        protected override bool CheckTokenLabel(string label)
        {
            // The label is only written to the console; returning true means OpenSession never
            // rejects a token here.
            Console.WriteLine(label);
            return true;
        }

        /// <summary>
        /// 証明書を判別する文字列を返す抽象メソッド
        /// </summary>
        /// <param name="label">トークンから取得できるラベル</param>
        /// <returns>自身が証明書のハンドラ(処理を行える)ならtrue、それ以外はfalse</returns>
        protected override bool CheckCertLabel(string label)
        {
            // Any other label makes GetCertList skip the certificate, so GetCert can find only
            // these two.
            if (label != "CACERT" && label != "USERCERT")
                return false;

            return true;
        }
        #endregion


    }
}
