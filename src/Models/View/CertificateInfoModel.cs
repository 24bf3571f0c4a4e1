/*
 * Converts an X509Certificate2 into strings for display. One call to AnalayzeCertificateInfo
 * parses the subject and issuer names with AnalyzeDN and copies the serial, version, algorithm
 * names, GMT validity dates and, for RSA keys, the key details. AnalayzeExtensions then builds one
 * ExtensionInfo per extension, and the two fingerprints are taken last. Byte arrays are shown as
 * uppercase hex pairs separated by spaces. Fields the certificate does not supply keep their
 * empty-string defaults, and nothing is reset between calls, so use a fresh instance per
 * certificate to keep values, or a true IsInvalid, from carrying over.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Numerics;
using zentaLio.application.windsys;

namespace zentaLio.Models.View
{
    public class CertificateInfoModel
    {
        /// <summary>
        /// Subject: 国
        /// </summary>
        public string SubjectCountry { get; set; } = string.Empty;

        /// <summary>
        /// Subject: 組織
        /// </summary>
        public string SubjectOrganization { get; set; } = string.Empty;

        /// <summary>
        /// Subject: 部署
        /// </summary>
        public string SubjectOrganizationalUnit { get; set; } = string.Empty;

        /// <summary>
        /// Subject: 一般名
        /// </summary>
        public string SubjectCommonName { get; set; } = string.Empty;

        /// <summary>
        /// Issuer: 国
        /// </summary>
        public string IssuerCountry { get; set; } = string.Empty;
        /// <summary>
        /// Issuer: 組織
        /// </summary>
        public string IssuerOrganization { get; set; } = string.Empty;

        /// <summary>
        /// Issuer: 部署
        /// </summary>
        public string IssuerOrganizationalUnit { get; set; } = string.Empty;

        /// <summary>
        /// 証明書シリアル番号
        /// </summary>
        public string SerialNumber { get; set; } = string.Empty;

        /// <summary>
        /// 証明書バージョン
        /// </summary>
        public string Version { get; set; } = string.Empty;

        /// <summary>
        /// 署名アルゴリズム
        /// </summary>
        public string SignatureAlgorithm { get; set; } = string.Empty;

        /// <summary>
        /// 有効期限 開始(GMT)
        /// </summary>
        public string NotBefore { get; set; } = string.Empty;

        /// <summary>
        /// 有効期限 終了(GMT)
        /// </summary>
        public string NotAfter { get; set; } = string.Empty;

        /// <summary>
        /// 公開鍵アルゴリズム
        /// </summary>
        public string PublicKeyAlgorithm { get; set; } = string.Empty;

        /// <summary>
        /// 公開鍵
        /// </summary>
        public string PublicKey { get; set; } = string.Empty;

        /// <summary>
        /// 公開鍵 指数
        /// </summary>
        public string PublicKeyExponent { get; set; } = string.Empty;

        /// <summary>
        /// 公開鍵 サイズ
        /// </summary>
        public string PublicKeySize { get; set; } = string.Empty;

        /// <summary>
        /// 証明書指紋(SHA1)
        /// </summary>
        public string FingerPrintSHA1 { get; set; } = string.Empty;

        /// <summary>
        /// 証明書指紋(SHA256)
        /// </summary>
        public string FingerPrintSHA256 { get; set; } = string.Empty;

        /// <summary>
        /// 無効フラグ
        /// </summary>
        public bool IsInvalid { get; set; }

        /// <summary>
        /// 拡張属性
        /// </summary>
        public List<ExtensionInfo>? Extensions { get; set; }

        /// <summary>
        /// 証明書情報から、表示用の証明書情報を作る
        /// </summary>
        /// <param name="x509Certificate2"></param>
        public void AnalayzeCertificateInfo(X509Certificate2 x509Certificate2)
        {
            // Subject値解析
            string Subject = x509Certificate2.Subject;
            // Only C, O, OU and CN are copied out of the parsed pairs; other attributes are
            // dropped, and when one repeats, AnalyzeDN keeps its first value.
            var subjectDictionary = AnalyzeDN(Subject);
            if (subjectDictionary.ContainsKey("C")) SubjectCountry = subjectDictionary["C"];
            if (subjectDictionary.ContainsKey("O")) SubjectOrganization = subjectDictionary["O"];
            if (subjectDictionary.ContainsKey("OU")) SubjectOrganizationalUnit = subjectDictionary["OU"];
            if (subjectDictionary.ContainsKey("CN")) SubjectCommonName = subjectDictionary["CN"];

            // Issuer値解析
            string Issuer = x509Certificate2.Issuer;
            // Same lookup as for the subject except CN, so the issuer's common name is not stored.
            var issuerDictionary = AnalyzeDN(Issuer);
            if (issuerDictionary.ContainsKey("C")) IssuerCountry = issuerDictionary["C"];
            if (issuerDictionary.ContainsKey("O")) IssuerOrganization = issuerDictionary["O"];
            if (issuerDictionary.ContainsKey("OU")) IssuerOrganizationalUnit = issuerDictionary["OU"];

            // The framework gives the serial as one hexadecimal string, without the spaces used
            // for the byte fields below.
            SerialNumber = x509Certificate2.SerialNumber;

            Version = x509Certificate2.Version.ToString();

            // Formats as the friendly name, a space and the dotted OID in parentheses; a null
            // friendly name concatenates as empty.
            SignatureAlgorithm = x509Certificate2.SignatureAlgorithm.FriendlyName + " (" + x509Certificate2.SignatureAlgorithm.Value + ")";

            // NotBefore and NotAfter come back in local time and are converted to UTC to match the
            // GMT labels: local 18:00 in a UTC+9 zone prints as 09:00. The '/' in the pattern is
            // the current culture's date separator, so the output can vary with culture.
            NotBefore = x509Certificate2.NotBefore.ToUniversalTime().ToString("yyyy/MM/dd HH:mm:ss");
            NotAfter = x509Certificate2.NotAfter.ToUniversalTime().ToString("yyyy/MM/dd HH:mm:ss");
            // Only expiry is tested, comparing local times; a not-yet-valid certificate is not
            // flagged, and the flag is never cleared.
            if (x509Certificate2.NotAfter < DateTime.Now) IsInvalid = true;

            // Uses the key's algorithm OID, in the same 'name (oid)' form as the signature
            // algorithm.
            PublicKeyAlgorithm = x509Certificate2.PublicKey.EncodedKeyValue.Oid.FriendlyName + " (" + x509Certificate2.PublicKey.EncodedKeyValue.Oid.Value + ")";

            // Only RSA keys are shown: for other key types GetRSAPublicKey returns null, and the
            // public key fields stay empty.
            var rsa = x509Certificate2.PublicKey.GetRSAPublicKey();
            if (rsa != null)
            {
                // false exports only the public parameters, so no private key is required.
                var rsaParameters = rsa.ExportParameters(false);
                byte[] result1 = rsaParameters.Modulus;
                // Each modulus byte becomes a hex pair: bytes 0xC3 0x1A read as 'C3 1A', and a
                // 2048-bit key gives 256 pairs.
                PublicKey = BitConverter.ToString(result1).Replace('-', ' ');

                byte[] result2 = rsaParameters.Exponent;
                // The exponent is printed in decimal; the usual bytes 01 00 01 give 65537.
                var biInt = new BigInteger(result2);
                PublicKeyExponent = biInt.ToString();

                PublicKeySize = rsa.KeySize.ToString();
            }

            AnalayzeExtensions(x509Certificate2.Extensions);

            // Both fingerprints hash the whole encoded certificate, not just the key: SHA-1 yields
            // 20 hex pairs and SHA-256 yields 32.
            var bytes1 = x509Certificate2.GetCertHash(HashAlgorithmName.SHA1);
            FingerPrintSHA1 = BitConverter.ToString(bytes1).Replace('-', ' ');

            var bytes2 = x509Certificate2.GetCertHash(HashAlgorithmName.SHA256);
            FingerPrintSHA256 = BitConverter.ToString(bytes2).Replace('-', ' ');
        }

        /// <summary>
        /// 証明書Subject解析
        /// </summary>
        /// <param name="dn">SubjectまたはIssuer</param>
        private Dictionary<string, string> AnalyzeDN(string dn)
        {
            // Splits on each comma and then on '=': 'CN=Example, O=Org, C=JP' gives CN to Example,
            // O to Org and C to JP after trimming each piece.
            Dictionary<string, string> analyze = new Dictionary<string, string>();
            try
            {
                foreach (string nameValue in dn.Split(","))
                {
                    string[] analyzeData = nameValue.Trim().Split("=");
                    // A piece is kept only when it splits into exactly two parts, so pieces with
                    // no '=' or a second '=' are dropped; spaces around '=' stay in the key or
                    // value.
                    if (analyzeData.Length == 2 && !analyze.ContainsKey(analyzeData[0]))
                    {
                        analyze.Add(analyzeData[0], analyzeData[1]);
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are only logged and the pairs gathered so far are returned; a null dn
                // fails at Split and yields an empty dictionary.
                FormeGovLogger.writeDebugMessage("DN文字列解析エラー");
                FormeGovLogger.writeExceptionMessage(nameof(CertificateInfoModel), nameof(AnalyzeDN), e);
            }
            return analyze;
        }

        /// <summary>
        /// 証明書拡張情報解析
        /// </summary>
        /// <param name="x509Extensions"></param>
        public void AnalayzeExtensions(X509ExtensionCollection x509Extensions)
        {
            // A new list on every call, so entries from an earlier call are discarded, not
            // appended to; an empty collection leaves an empty list.
            Extensions = new List<ExtensionInfo>();

            foreach (X509Extension x509Extension in x509Extensions)
            {
                var extensionInfo = new ExtensionInfo();
                extensionInfo.AnalayzeExtension(x509Extension);
                Extensions.Add(extensionInfo);
            }
        }
    }

    /// <summary>
    /// Display form of a single extension: a label with its OID, the critical flag as yes or no
    /// text, and the raw value as spaced hex.
    /// </summary>
    public class ExtensionInfo
    {
        /// <summary>
        /// 拡張属性: オブジェクトID
        /// </summary>
        public string Extension { get; set; } = string.Empty;

        /// <summary>
        /// 拡張属性: 重要
        /// </summary>
        public string Critical { get; set; } = string.Empty;

        /// <summary>
        /// 拡張属性: 生データ
        /// </summary>
        public string RawData { get; set; } = string.Empty;

        /// <summary>
        /// 拡張属性の解析情報
        /// x509Extensionから拡張属性Extension・Critical・RawDataを作る
        /// </summary>
        /// <param name="x509Extension"></param>
        public void AnalayzeExtension(X509Extension x509Extension)
        {
            // Known OIDs set a label that ends in a space; an unknown OID leaves Extension
            // unchanged, empty for a new instance, so only the parenthesised OID shows, e.g.
            // '(1.2.3)'.
            switch (x509Extension.Oid.Value)
            {
                case "1.3.6.1.5.5.7.1.1":
                    Extension = "認証局情報アクセス ";
                    break;
                case "2.5.29.35":
                    Extension = "証明書鍵識別子 ";
                    break;
                case "2.5.29.19":
                    Extension = "基本的な制約 ";
                    break;
                case "2.5.29.37":
                    Extension = "拡張鍵用途 ";
                    break;
                case "2.5.29.15":
                    Extension = "鍵用途 ";
                    break;
                case "2.5.29.17":
                    Extension = "サブジェクト代替名 ";
                    break;
                case "2.5.29.14":
                    Extension = "サブジェクト鍵識別子 ";
                    break;
                case "2.16.840.1.113730.1.1":
                    Extension = "Netscape証明書のタイプ ";
                    break;
                case "2.5.29.18":
                    Extension = "発行者の代替名 ";
                    break;
                case "2.5.29.32":
                    Extension = "証明書ポリシー ";
                    break;
                case "2.5.29.31":
                    Extension = "CRL配布ポイント ";
                    break;
                case "2.5.29.46":
                    Extension = "最新のCRL ";
                    break;
                case "2.5.29.30":
                    Extension = "名前制約 ";
                    break;
                case "2.5.29.36":
                    Extension = "ポリシー制約 ";
                    break;
                case "2.5.29.33":
                    Extension = "ポリシーマッピング ";
                    break;
                case "2.5.29.9":
                    Extension = "サブジェクトディレクトリ属性 ";
                    break;
                case "2.5.29.16":
                    Extension = "秘密鍵の使用期間 ";
                    break;
                case "1.2.840.113549.1.9.15":
                    Extension = "多目的インターネット メール ";
                    break;
            }
            // Appends rather than assigns, so analyse each instance once; a second call adds
            // another OID suffix.
            Extension += "(" + x509Extension.Oid.Value + ")";

            // Critical is display text, not a bool, so code reading it back must compare these
            // exact strings.
            if (x509Extension.Critical) Critical = "はい";
            else Critical = "いいえ";

            // With a null RawData array the field keeps its empty default.
            if (x509Extension.RawData != null) RawData = BitConverter.ToString(x509Extension.RawData).Replace('-', ' ');
        }
    }
}
