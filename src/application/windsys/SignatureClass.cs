/*
 * Adds an XML digital signature to an application XML file and saves the file in place. signature
 * checks its inputs and the files the XML names, and makes sure a 署名情報 element exists. It then
 * references the element whose ID is 構成情報 and each application and attachment file by SHA-256
 * digest, and signs with RSA-SHA256. The key comes either from a Pkcs11 token or from the
 * certificate, through a CNG provider, GetRSAPrivateKey or the RSABridge fallback. Failures come
 * back as ReturnValues, and digest streams stay open until signing ends.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using zentaLio.bean;
using zentaLio.PlatformAbstractionLayer;
using zentaLio.application.common;
using zentaLio.application.windsys.common;
using zentaLio.application.minezo;
using System.Net;
using zentaLio.shim;
using System.Runtime.InteropServices;
using System.Linq;
using Transform = System.Security.Cryptography.Xml.Transform;
using KeyInfoClause = System.Security.Cryptography.Xml.KeyInfoClause;

namespace zentaLio.application.windsys
{
    /// <summary>
    /// Holds only constants, so each signature call works only on its arguments and on the files in
    /// confFolderPath.
    /// </summary>
    public class SignatureClass
    {
        /// <summary>クラス番号</summary>
        private const string CLASS_NO = "0";

        /// <summary>申請書ファイル名称</summary>
        private const string APPLICATION_DOC_FILE_NAME = "申請書ファイル名称";

        /// <summary>添付書類ファイル名称</summary>
        private const string ATTSACHED_DOC_FILE_NAME = "添付書類ファイル名称";

        /// <summary>申請書類格納ディレクトリ ＝ ここでは入力データの存在するディレクトリパスとする</summary>
        private const string APPLICATION_FOLDER_PASS = "";

        /// <summary>添付種別</summary>
        private const string ATTACHED_TYPE = "添付種別";

        /// <summary>提出情報</summary>
        private const string SUBMISSION_INFO = "提出情報";

        /// <summary>数字1を表す文字列</summary>
        private const string STR_ONE = "1";

        /// <summary>添付</summary>
        private const string ATTSACHED = "添付";

        /// <summary>ＵＲＬ（全角）</summary>
        private const string FULL_URL = "ＵＲＬ";

        /// <summary>URL（半角）</summary>
        private const string HALF_URL = "URL";

        /// <summary>別送</summary>
        private const string SEPARATE_DELIVERY = "別送";

        /// <summary>署名情報</summary>
        private const string SIGNATURE_INFO = "署名情報";

        /// <summary>日税連サービスプロバイダ名</summary>
        private const string NICHIZEIREN_PROVIDER_NAME = "Nichizeiren Remote Signature Key Storage Provider";

        /// <summary>日税連鍵名</summary>
        private const string NICHIZEIREN_KEY_NAME = "Default";

        /// <summary>日税連発行者名</summary>
        private const string NICHIZEIREN_ISSUER_NAME = "e-Probatio PSA";

        /// <summary>シリアル番号プレフィックス</summary>
        private const string SERIAL_NUMBER_PREFIX = "SERIALNUMBER=";

        /// <summary>NZRプレフィックス</summary>
        private const string NZR_PREFIX = "NZR";

        /// <summary>第六世代コード</summary>
        private const char SIXTH_GENENERATION_CODE = '6';

        /// <summary>
        /// Signs confFileName inside confFolderPath. With pkcs11 null the key comes from certData;
        /// otherwise the token signs and its CACERT is added to KeyInfo. signatureId selects
        /// CA-specific messages for cryptographic errors, and signInfo is used only in logging. The
        /// first ReturnValues argument is 0 on success and -1 on each failure path.
        /// </summary>
        public ReturnValues signature(String confFolderPath, X509Certificate2 certData, String confFileName, Pkcs11 pkcs11, bool addSignFlag, string signatureId, SignCertificateInfoBean signInfo)
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            // The streams are collected here rather than disposed locally because a stream-based
            // Reference is read only when the signature is computed.
            List<FileStream> listStreams = new List<FileStream>();
            // Starts empty so the catch block can log provider details even when GetCertProvInfo
            // never ran, as with a token or on macOS and Android; a null ProvName then logs an
            // empty driver path.
            CertProvInfo info = new CertProvInfo();
            try
            {
                //パラメータチェック
                if (string.IsNullOrEmpty((confFolderPath)))
                {
                    // Each input check returns code 4000 + 1 before any file is touched, and the
                    // checks are told apart by the comment codes 001 to 004.
                    String[] strings = { "confFolderPath:null" };
                    string comment = "001";
                    return new ReturnValues(-1, 0, Constant.LOG_LEVEL_FATAL, string.Empty, new FormApplicationException(4000 + 1, string.Join(Constant.CSV_SEPARATE, strings), CLASS_NO, comment, AppliCommonUtility.GetCurrentLineNumber(), "signature"), null);
                }

                if (string.IsNullOrEmpty(confFileName))
                {
                    String[] strings = { "confFileName:null" };
                    string comment = "002";
                    return new ReturnValues(-1, 0, Constant.LOG_LEVEL_FATAL, string.Empty, new FormApplicationException(4000 + 1, string.Join(Constant.CSV_SEPARATE, strings), CLASS_NO, comment, AppliCommonUtility.GetCurrentLineNumber(), "signature"), null);
                }

                if (!File.Exists(Path.Combine(confFolderPath, confFileName)))
                {
                    String[] strings = { "confFolderPath:notExists" };
                    string comment = "003";
                    return new ReturnValues(-1, 0, Constant.LOG_LEVEL_FATAL, string.Empty, new FormApplicationException(4000 + 1, string.Join(Constant.CSV_SEPARATE, strings), CLASS_NO, comment, AppliCommonUtility.GetCurrentLineNumber(), "signature"), null);
                }

                if (certData == null)
                {
                    String[] strings = { "certData:null" };
                    string comment = "004";
                    return new ReturnValues(-1, 0, Constant.LOG_LEVEL_FATAL, string.Empty, new FormApplicationException(4000 + 1, string.Join(Constant.CSV_SEPARATE, strings), CLASS_NO, comment, AppliCommonUtility.GetCurrentLineNumber(), "signature"), null);
                }

                // confFileName is used as a search pattern; the existence check above makes
                // element 0 the file, and every later load and save uses that path.
                string[] confSourceXmlPath = Directory.GetFiles(confFolderPath, confFileName);

                var sourceXmlDocument = new XmlDocument();
                // When no signature is being added to an existing one, the file is first rewritten
                // through SaveXml, so signing starts from that saved form; with addSignFlag true
                // the file is signed as it stands.
                if (!addSignFlag)
                {
                    sourceXmlDocument.Load(confSourceXmlPath[0]);
                    AppliCommonUtility.SaveXml(sourceXmlDocument, confSourceXmlPath[0]);
                }

                XmlDocument xmlDoc = new XmlDocument();
                // Whitespace text nodes are kept, so the saved file keeps the layout that was
                // digested.
                xmlDoc.PreserveWhitespace = true;
                xmlDoc.Load(confSourceXmlPath[0]);

                XmlElement root = xmlDoc.DocumentElement;
                // １．Xmlファイルを分析
                // （１）申請書類
                XmlNodeList nodeListOfApplicationFileName = root.GetElementsByTagName(APPLICATION_DOC_FILE_NAME);
                // Only the first 申請書ファイル名称 entry is checked for a matching file here, while the
                // reference loop further down opens every entry; a missing file returns with 9999.
                if (nodeListOfApplicationFileName.Count != 0)
                {
                    //（ａ）　<申請書ファイル名称>項目があれば、同名ファイルの存在チェック。ファイルが存在しない場合は、そのファイル名を保持
                    string[] checkXml;
                    checkXml = Directory.GetFiles(confFolderPath, nodeListOfApplicationFileName.Item(0).InnerText);
                    if (checkXml.Length == 0)
                    {
                        return new ReturnValues(-1, 9999, Constant.LOG_LEVEL_FATAL, "checkXml.Length：" + checkXml.Length, null, null);
                    }
                }

                //（２）添付書類
                XmlNodeList nodeListOfAttachedFileName = root.GetElementsByTagName(ATTSACHED_DOC_FILE_NAME);
                //<添付書類ファイル名称>項目があれば
                List<XmlNode> attachedFiles = new List<XmlNode>();
                if (nodeListOfAttachedFileName.Count != 0)
                {
                    // The 添付種別 and 提出情報 lists are read with the same index as the file names, so
                    // entries pair by position; an index past the end of a shorter list gives a
                    // null item whose InnerText throws, which ends in the generic 9999 result.
                    XmlNodeList nodeListOfAttachedType = root.GetElementsByTagName(ATTACHED_TYPE);
                    XmlNodeList nodeListOfSubmitType = root.GetElementsByTagName(SUBMISSION_INFO);

                    for (int i = 0; i < nodeListOfAttachedFileName.Count; i++)
                    {
                        string attached = nodeListOfAttachedType.Item(i).InnerText;
                        // 提出情報 "1" with 添付種別 "添付" requires the file and queues it for signing. "1"
                        // with "URL", "ＵＲＬ" or "別送" is skipped, and "1" with any other type fails.
                        // Any other 提出情報 value skips the entry.
                        string sendFor = nodeListOfSubmitType.Item(i).InnerText;
                        //提出フラグが　1　かつ　添付種別　が文書の場合
                        if (sendFor == STR_ONE && attached == ATTSACHED)
                        {
                            // ファイル名一覧取得
                            //（ａ）同名ファイルの存在チェック。ファイルが存在しない場合は、そのファイル名を保持
                            string[] checkAttach;
                            checkAttach = Directory.GetFiles(confFolderPath, nodeListOfAttachedFileName.Item(i).InnerText);
                            if (checkAttach.Length == 0)
                            {
                                return new ReturnValues(-1, 9999, Constant.LOG_LEVEL_FATAL, "checkXml.Length：" + checkAttach.Length, null, null);
                            }
                            attachedFiles.Add(nodeListOfAttachedFileName.Item(i));
                        }
                        else if (sendFor == STR_ONE && attached != HALF_URL && attached != FULL_URL && attached != SEPARATE_DELIVERY)
                        {
                            return new ReturnValues(-1, 9999, Constant.LOG_LEVEL_FATAL, "checkAttache is invalid：" + attached, null, null);
                        }
                        // This check fails only when the entry is not submitted and both other
                        // lists differ in length from the file name list.
                        if (sendFor != STR_ONE && nodeListOfAttachedType.Count != nodeListOfAttachedFileName.Count && nodeListOfSubmitType.Count != nodeListOfAttachedFileName.Count)
                        {
                            return new ReturnValues(-1, 9999, Constant.LOG_LEVEL_FATAL, "checkSubmit is invalid：" + sendFor, null, null);
                        }
                    }
                }

                // When no 署名情報 exists, one is inserted right after 構成情報. Inserting the text node
                // after 構成情報 second puts the newline and indent between the two elements, and a
                // further newline and indent goes inside the new element.
                if (xmlDoc.GetElementsByTagName(SIGNATURE_INFO).Count == 0)
                {
                    XmlElement elementSignatureInfo = xmlDoc.CreateElement(SIGNATURE_INFO);

                    XmlNode newText = xmlDoc.CreateTextNode(System.Environment.NewLine + "  ");
                    root.InsertAfter(elementSignatureInfo, root.GetElementsByTagName("構成情報")[0]);
                    root.InsertAfter(newText, root.GetElementsByTagName("構成情報")[0]);
                    newText = xmlDoc.CreateTextNode(System.Environment.NewLine + "  ");
                    xmlDoc.GetElementsByTagName(SIGNATURE_INFO)[0].AppendChild(newText);
                }

                DateTime dt = DateTime.Now;
                GregorianCalendar gc = new GregorianCalendar();
                int year = gc.GetYear(dt);
                int month = gc.GetMonth(dt);
                int day = gc.GetDayOfMonth(dt);
                int hour = gc.GetHour(dt);
                int minute = gc.GetMinute(dt);
                int second = gc.GetSecond(dt);
                string strMonth = month < 10 ? "0" + month : string.Empty + month;
                string strDay = day < 10 ? "0" + day : string.Empty + day;
                string strHour = hour < 10 ? "0" + hour : string.Empty + hour;
                string strMinute = minute < 10 ? "0" + minute : string.Empty + minute;
                string strSecond = second < 10 ? "0" + second : string.Empty + second;
                // Local time as the year followed by a two-digit month, day, hour, minute and
                // second, with minute 5 becoming "05". With a four-digit year the id has 14 digits
                // and changes only once per second, and it becomes the Signature Id.
                string uniqueId = year + strMonth + strDay + strHour + strMinute + strSecond;
            
                // With a token, this key stays in SigningKey only for base.ComputeSignature;
                // MySignedXml then replaces the signature value with the token's result.
                RSA? privateKey = RSA.Create();

                if (pkcs11 == null)
                {
                    // Provider info is read through CryptoAPI only on other platforms, and it
                    // feeds only the error logging.
                    if (!ShimMethods.IsMacOS() && !ShimMethods.IsAndroid())
                    {
                        info = GetCertProvInfo(certData);
                    }

                    // Private key is extracted from the certificate.
                    if (IsNichizeirenRemoteSignatureCertificate(certData))
                    {
                        // 日税連の署名要求用サブジェクトの場合は、CNG から秘密鍵を取得
                        privateKey = GetRemoteSignatureRsaProvider(NICHIZEIREN_KEY_NAME, NICHIZEIREN_PROVIDER_NAME);
                    }
                    else
                    {
                        // A CryptographicException from the managed lookup switches to RSABridge,
                        // which signs through Adapter by certificate subject. A null result, as
                        // for a certificate without an RSA private key, throws SignatureException
                        // E0022, which is returned as an error below.
                        try
                        {
                            privateKey = RSACertificateExtensions.GetRSAPrivateKey(certData);
                            FormeGovLogger.writeDebugMessage("[64-bit]GetRSAPrivateKey OK.");
                        }
                        catch (CryptographicException ex)
                        {
                            FormeGovLogger.writeDebugMessage($"GetRSAPrivateKey failed ({ex.Message}). Fallback to 32-bit COM bridge.");
                            privateKey = GetRSABridge(certData);
                        }
                        if (privateKey == null)
                        {
                            //秘密鍵の取得失敗
                            throw new SignatureException(MessageCode.E0022);
                        }
                    }
                }
                // Only the token path adds a second certificate, the one the token stores as
                // CACERT, to the same X509Data clause as certData.
                X509Certificate2? cacert = null;
                if (pkcs11 != null)
                {
                    //署名局証明書を取得
                    cacert = pkcs11.GetCert("CACERT");
                }
                var signedXml = new MySignedXml(xmlDoc);

                signedXml.SigningKey = privateKey;

                // Key information is generated from the certificate.
                var keyInfo = new KeyInfo();
                // The X509Data clause carries certData itself, so the signer certificate travels
                // with the signature.
                var keyInfoData = new KeyInfoX509Data(certData);

                keyInfo.AddClause(keyInfoData);
                if (cacert != null)
                {
                    //署名局証明書を追加
                    keyInfoData.AddCertificate(cacert);
                }
                signedXml.KeyInfo = keyInfo;

                //署名タグのＩＤ指定
                signedXml.Signature.Id = uniqueId;

                // （１）「申請内容(/構成情報)」署名用の設定
                var reference = new Reference
                {
                    Uri = "#" + WebUtility.UrlEncode("構成情報"),
                    DigestMethod = "http://www.w3.org/2001/04/xmlenc#sha256"
                };

                // The reference URI is "#" plus the URL-encoded 構成情報. GetIdElement below decodes
                // it and finds the element carrying that ID attribute, which is canonicalized with
                // inclusive C14N before its SHA-256 digest is taken.
                reference.AddTransform(new XmlDsigC14NTransform());
                signedXml.AddReference(reference);

                // SignedInfo uses RSA-SHA256 and inclusive C14N 1.0 on both signing paths.
                signedXml.SignedInfo.SignatureMethod = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";
                signedXml.SignedInfo.CanonicalizationMethod = "http://www.w3.org/TR/2001/REC-xml-c14n-20010315";


                // （２）「申請書ファイル/添付ファイル」署名用の設定
                if (nodeListOfApplicationFileName.Count != 0)
                {
                    // Each application file is referenced with its bare name as the URI, while the
                    // digest comes from the opened stream's content; the stream is kept in
                    // listStreams because it is read only during ComputeSignature.
                    for (int i = 0; i < nodeListOfApplicationFileName.Count; i++)
                    {
                        var applicationFileName = nodeListOfApplicationFileName.Item(i).InnerText;

                        // ファイルの内容をダイジェストに追加
                        var bin_2 = new FileStream(Path.Combine(confFolderPath, applicationFileName), FileMode.Open, FileAccess.Read);
                        listStreams.Add(bin_2);

                        var reference_2 = new Reference(bin_2)
                        {
                            Uri = applicationFileName,
                            DigestMethod = "http://www.w3.org/2001/04/xmlenc#sha256"
                        };
                        signedXml.AddReference(reference_2);
                    }
                }

                if (attachedFiles.Count != 0)
                {
                    for (int i = 0; i < attachedFiles.Count; i++)
                    {
                        var attachedFileName = attachedFiles[i].InnerText;
                        try
                        {
                            //不正な文字の確認
                            char[] ngChars = { '\\', '%', '<', '>', '{', '}', '[', ']', ' ', '　', '#', '^', '?' };
                            // A name containing any listed character, such as a half- or
                            // full-width space, returns code 3000 + 21 with comment code 005
                            // before any stream is opened.
                            if (attachedFileName.IndexOfAny(ngChars) >= 0)
                            {
                                string comment = "対象添付ファイル:" + attachedFileName;
                                string comment2 = "005";
                                return new ReturnValues(-1, 0, Constant.LOG_LEVEL_FATAL, string.Empty, new FormApplicationException(3000 + 21, comment, CLASS_NO, comment2, AppliCommonUtility.GetCurrentLineNumber(), "signature"), null);
                            }
                            // ファイルの内容をダイジェストに追加
                            var bin_2 = new FileStream(Path.Combine(confFolderPath, attachedFileName), FileMode.Open, FileAccess.Read);
                            listStreams.Add(bin_2);

                            // The URI is the URL-encoded name, so non-ASCII names appear
                            // percent-encoded while the digest still comes from the file's bytes.
                            var reference_2 = new Reference(bin_2)
                            {
                                Uri = WebUtility.UrlEncode(attachedFileName),
                                DigestMethod = "http://www.w3.org/2001/04/xmlenc#sha256"
                            };
                            if (!string.IsNullOrEmpty(attachedFileName))
                            {
                                signedXml.AddReference(reference_2);
                            }
                        }
                        catch (ArgumentException)
                        {
                            // An ArgumentException while opening or referencing the file gives the
                            // same code 3000 + 21, marked 006.
                            string comment = "対象添付ファイル:" + attachedFileName;
                            string comment2 = "006";
                            return new ReturnValues(-1, 0, Constant.LOG_LEVEL_FATAL, string.Empty, new FormApplicationException(3000 + 21, comment, CLASS_NO, comment2, AppliCommonUtility.GetCurrentLineNumber(), "signature"), null);
                        }
                    }
                }

                // 署名処理
                if (pkcs11 != null)
                {
                    // The token path runs MySignedXml.ComputeSignature, and the other path runs
                    // the base method with SigningKey.
                    signedXml.ComputeSignature(pkcs11, certData);
                }
                else
                {
                    signedXml.ComputeSignature();
                }

                // Create an XmlElement object that contains the XML signature.

                var sig = signedXml.GetXml();

                // Add the border element as an empty node just under the root node.
                XmlNode newNode = xmlDoc.CreateTextNode("  ");
                // The signature goes inside the first 署名情報, after a two-space text node and before
                // a newline and indent, so a second signing appends after the earlier signature.
                XmlNode newNode2 = xmlDoc.CreateTextNode(System.Environment.NewLine + "  ");

                XmlNode beforeSign = xmlDoc.DocumentElement.GetElementsByTagName(SIGNATURE_INFO)[0];
                // Append the signature information to the border element.
                beforeSign.AppendChild(newNode);
                beforeSign.AppendChild(sig);
                beforeSign.AppendChild(newNode2);

                // 署名ファイル書き出し
                AppliCommonUtility.SaveXml(xmlDoc, confSourceXmlPath[0]);
                // Success returns 0 with no message, after the signed document has been saved over
                // the source file.
                return new ReturnValues(0, 0, string.Empty, string.Empty, null, null);
            }
            catch (System.Exception e)
            {
                // A SignatureException returns at error level with its own message.
                if (e is SignatureException)
                {
                    return new ReturnValues(-1, 0, Constant.LOG_LEVEL_ERROR, e.Message, e, null);
                }
                if (e is CryptographicException)
                {
                    // The HResult is shown as eight lowercase hex digits, so -1 becomes
                    // "0xffffffff".
                    string errorCode = $"0x{(uint)e.HResult:x8}";
                    string message = Messages.GetMessage(MessageCode.E0023, errorCode);
                    // Looks in Constant.CA_ERROR_INFO for the first entry with this signatureId
                    // and this error code. Failing that, it takes an entry with this signatureId,
                    // an empty ErrorCode and an ErrorMessage equal to the exception message. A
                    // match gives "<ErrorMessage> (<code>)"; otherwise the E0023 message stays.
                    List<CertificateErrorInfoBean> certErrors = JsonUtil.DeserializeList<CertificateErrorInfoBean>(Constant.CA_ERROR_INFO);
                    CertificateErrorInfoBean? matchingError = 
                        (from errInfo in certErrors where errInfo.SignatureId.Equals(signatureId) where errInfo.ErrorCode.Equals(errorCode) select errInfo).FirstOrDefault();
                    if (matchingError != null)
                    {
                        message = matchingError.ErrorMessage + " (" + errorCode + ")";
                    }
                    else
                    {
                        matchingError = 
                            (from errInfo in from errInfo in certErrors where errInfo.SignatureId.Equals(signatureId) where "".Equals(errInfo.ErrorCode) select errInfo 
                             where errInfo.ErrorMessage.Equals(e.Message) select errInfo).FirstOrDefault();
                        if (matchingError !=null)
                        {
                            message = matchingError.ErrorMessage + " (" + errorCode + ")";
                        }
                    }
                    // Logged at info level whether or not a CA-specific message was found.
                    FormeGovLogger.writeInfoMessage(new string[] { 
                        string.Format("CaId: {0}, CaName: {1}, DriverName: {2}, Message: {3}, ErrorCode: {4}", signatureId, signInfo?.CaName??"", GetProvImageFilePath(info.ProvName), e.Message, errorCode)});
                    return new ReturnValues(-1, 0, Constant.LOG_LEVEL_ERROR, message, e, null);
                }
                else if (!ShimMethods.IsMacOS() && !ShimMethods.IsAndroid() && e is CryptographicUnexpectedOperationException)
                {
                    //（１６）プライベートキーが不正な場合 logging debug info
                    string driverName = GetProvImageFilePath(info.ProvName);
                    bool driverExists = File.Exists(driverName);
                    FormeGovLogger.writeInfoMessage(new string[] { 
                        string.Format("ContainerName: {0}, ProviderName: {1}", info.ContainerName, info.ProvName)});
                    FormeGovLogger.writeInfoMessage(new string[] { 
                        string.Format("ProviderDLL: {0}, Exists: {1}", driverName, driverExists.ToString().ToUpper())});
                }
                // Any other exception returns at fatal level with code 9999 and its message.
                return new ReturnValues(-1, 9999, Constant.LOG_LEVEL_FATAL, e.Message, e, null);
            }
            finally
            {
                // Runs on every exit, early returns included, so each file opened for a digest is
                // closed.
                listStreams.ForEach(fs => fs.Dispose());
                listStreams.Clear();
                FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Reads the certificate's key provider property through CryptoAPI and copies the
        /// container, provider, type and key spec. When the property is absent or any step throws,
        /// the fields keep their defaults of null and 0.
        /// </summary>
        public static CertProvInfo GetCertProvInfo(X509Certificate2 cert)
        {
            CertProvInfo ret = new CertProvInfo();
            try
            {
                const uint CERT_KEY_PROV_INFO_PROP_ID = 2;
                IntPtr ptr = Crypt.GetCertificateContextProperty(cert.Handle, CERT_KEY_PROV_INFO_PROP_ID);
                if (ptr != IntPtr.Zero)
                {
                    Crypt.CRYPT_KEY_PROV_INFO info = (Crypt.CRYPT_KEY_PROV_INFO)Marshal.PtrToStructure(ptr, typeof(Crypt.CRYPT_KEY_PROV_INFO));
                    ret.ContainerName = info.pwszContainerName;
                    ret.ProvName = info.pwszProvName;
                    ret.ProvType = (int)info.dwProvType;
                    ret.KeySpec = (int)info.dwKeySpec;
                    // The native buffer is freed only after the structure, strings included, has
                    // been copied into managed memory.
                    Marshal.FreeHGlobal(ptr);
                }
            }
            catch (System.Exception){}
            return ret;
        }

        /// <summary>
        /// Reads "Image Path" for the provider under the CryptoAPI provider defaults key in the
        /// registry's default view, and expands environment variables such as %SystemRoot%. Returns
        /// empty for an empty name or on any exception, and null when the key does not exist.
        /// </summary>
        public static string GetProvImageFilePath(string provName)
        {
            if (string.IsNullOrEmpty(provName))
            {
                return string.Empty;
            }
            string imagePath = string.Empty;
            string regPath = $"HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Cryptography\\Defaults\\Provider\\{provName}";
            try
            {
                imagePath = (string)Microsoft.Win32.Registry.GetValue(regPath, "Image Path", string.Empty);
                if (!string.IsNullOrEmpty(imagePath))
                {
                    imagePath = System.Environment.ExpandEnvironmentVariables(imagePath);
                }
            }
            catch (System.Exception){}
            return imagePath;
        }

        /// <summary>
        /// Does the same lookup as GetProvImageFilePath but opens the 32-bit registry view
        /// explicitly; a missing key leaves the result empty, and a non-string value makes it null.
        /// </summary>
        public static string GetProvImageFilePath32(string provName)
        {
            if (string.IsNullOrEmpty(provName))
            {
                return string.Empty;
            }
            string imagePath = string.Empty;
            try
            {
                using (Microsoft.Win32.RegistryKey baseKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32))
                {
                    using (Microsoft.Win32.RegistryKey? regKey = baseKey.OpenSubKey($"SOFTWARE\\Microsoft\\Cryptography\\Defaults\\Provider\\{provName}"))
                    {
                        if (regKey != null)
                        {
                            imagePath = regKey.GetValue("Image Path", string.Empty) as string;
                            if (!string.IsNullOrEmpty(imagePath))
                            {
                                imagePath = System.Environment.ExpandEnvironmentVariables(imagePath);
                            }
                        }
                    }
                }
            }
            catch (System.Exception){}
            return imagePath;
        }

        /// <summary>
        /// 32bit用のブリッジを作る
        /// </summary>
        /// <param name="cert"></param>
        /// <returns></returns>
        private static RSA? GetRSABridge(X509Certificate2 cert)
        {
            // The bridge carries only the subject used to find the key, and only its SignHash can
            // be used.
            return new RSABridge{ Subject = cert.Subject};
        }

        /// <summary>
        /// 日税連用転送システム（証跡付）発行の電子証明書かどうかを判定
        /// </summary>
        /// <param name="certData">証明書</param>
        /// <returns>日税連用転送システム（証跡付）発行の電子証明書ならtrue</returns>
        private static bool IsNichizeirenRemoteSignatureCertificate(X509Certificate2 certData)
        {
            // 発行者のCN= e-Probatio PSA Individual CA G4以降を含むかチェック
            if (!certData.Issuer.Contains(NICHIZEIREN_ISSUER_NAME))
            {
                return false;
            }

            string? serialNumber = null;
            // The certificate serial is only a fallback; a SERIALNUMBER= part of the subject,
            // matched without regard to case, replaces it.
            serialNumber = certData.GetSerialNumberString();

            // サブジェクトからSerialNumberを取得
            var subjectParts = certData.Subject.Split(',');
            foreach (var part in subjectParts)
            {
                var trimmedPart = part.Trim();
                if (trimmedPart.StartsWith(SERIAL_NUMBER_PREFIX, StringComparison.OrdinalIgnoreCase))
                {
                    serialNumber = trimmedPart.Substring(SERIAL_NUMBER_PREFIX.Length);
                    break;
                }
            }

            if (string.IsNullOrEmpty(serialNumber))
            {
                return false;
            }

            // serialnumber項目の末尾から３文字目を取得
            char thirdChar = serialNumber.Length >= 3 ? serialNumber[serialNumber.Length - 3] : '\0';
            // "NZR12345601" starts with NZR, matched case-sensitively, and has '6' third from the
            // end, so the named CNG key is used. A value shorter than three characters compares
            // '\0' and fails.
            bool startsWithNzr = serialNumber.StartsWith(NZR_PREFIX);
            bool isSixthGeneration = thirdChar == SIXTH_GENENERATION_CODE;

            // TCC発行としなるのは「第六世代」かつ「NZRから開始」
            return startsWithNzr && isSixthGeneration;
        }

        /// <summary>
        /// 日税連用の署名要求のためのRSAプロバイダーを作成
        /// </summary>
        /// <param name="keyName">キー名</param>
        /// <param name="providerName">プロバイダー名</param>
        /// <returns>RSAプロバイダー</returns>
        private static RSA GetRemoteSignatureRsaProvider(string keyName, string providerName)
        {
            // CNGプロバイダーで鍵を取得
            var cngKey = CngKey.Open(keyName, new CngProvider(providerName));

            // RSACngインスタンスを作成
            var rsaProvider = new RSACng(cngKey);

            // The key is opened through CngKey.Open on the named provider; if the key or provider
            // cannot be opened, the exception reaches the catch in signature.
            return rsaProvider;
        }



        /// <summary>
        /// SignXmlメソッド、ComputeSignatureメソッドをオーバーライドしたSigendXmlクラス
        /// </summary>
        public class MySignedXml : SignedXml
        {
            /// <summary>
            /// コンストラクタ
            /// </summary>
            /// <param name="document">Xml文書</param>
            public MySignedXml(XmlDocument document) : base(document)
            {
            }
    
            /// <summary>
            /// ハッシュ値取得対象の文書から、idValueの要素を取得する
            /// </summary>
            /// <param name="document"></param>
            /// <param name="idValue"></param>
            /// <returns></returns>
            public override XmlElement? GetIdElement(XmlDocument document, string idValue)
            {
                // SignedXml passes the part of the URI after "#"; it is URL-decoded and matched
                // against an attribute named ID on any element, returning the first match or null.
                return (XmlElement?)document.SelectSingleNode("//*[@ID='" + WebUtility.UrlDecode(idValue) + "']");
            }

            /// <summary>
            /// 署名を作る。
            /// </summary>
            /// <param name="pkcs"></param>
            /// <param name="cert"></param>
            public void ComputeSignature(Pkcs11 pkcs, X509Certificate2 cert)
            {
                // The base call fills the reference digests and SignedInfo using SigningKey, and
                // only its signature value is replaced further down.
                base.ComputeSignature();

                //OuterXMLをUTF8形式でbyte配列化したものをデータとして渡す
                var xnl = base.SignedInfo.GetXml();
                // Every element of SignedInfo is written with an explicit end tag, the form
                // canonical XML uses for empty elements, and these UTF-8 bytes are what the token
                // signs.
                var i = xnl.GetElementsByTagName("*").GetEnumerator();
                while (i.MoveNext())
                {
                    ((XmlElement)i.Current).IsEmpty = false;
                }
                byte[] data = Encoding.UTF8.GetBytes(xnl.OuterXml);

                RSAParameters rsaParams = RSACertificateExtensions.GetRSAPublicKey(cert).ExportParameters(false);
                // Exponent bytes are read with BitConverter: the three bytes 01 00 01 are padded
                // to 01 00 01 00 and give 65537 on a little-endian machine, and exponents longer
                // than four bytes fall back to 65537.
                int exp = 0;
                // exponentParameter is usually good on the RS.
                if (rsaParams.Exponent.Length == 4)
                {
                    exp = BitConverter.ToInt32(rsaParams.Exponent, 0);
                }
                else if (rsaParams.Exponent.Length < 4)
                {
                    byte[] bits = new byte[4];
                    for (int j = 0; j < rsaParams.Exponent.Length; j++)
                    {
                        bits[j] = rsaParams.Exponent[j];
                    }
                    exp = BitConverter.ToInt32(bits, 0);
                }
                else
                {
                    exp = 0x010001; // 65537
                }
                MemoryStream? stream = null;
                // A plain Pkcs11 signs with the modulus and exponent passed in, while a Pkcs11Ex
                // is given them through InitPrivateKey before Sign2.
                if (pkcs is not Pkcs11Ex)
                {
                    pkcs.Sign(data, rsaParams.Modulus, exp, out stream);
                }
                else
                {
                    Pkcs11Ex extend = (Pkcs11Ex)pkcs;
                    extend.InitPrivateKey(rsaParams.Modulus, exp);
                    extend.Sign2(data, out stream);
                }
                byte[] bytes = new byte[stream.Length];
                stream.Read(bytes, 0, bytes.Length);
                // Base64変換済みのバイナリデータをここに入れる。
                base.Signature.SignatureValue = bytes;
            }
        }

        /// <summary>
        /// 32bitApp.マネージャー動作用のSign部分を担当して動作させるクラス。
        /// </summary>       
        public class RSABridge : RSA
        {
            /// <summary>
            /// Subject of the signing certificate, set by GetRSABridge; SignHash fails while it is
            /// null.
            /// </summary>
            public string? Subject { get; set; }

            /// <summary>
            /// Key parameters can neither leave nor enter the bridge, which exists only to sign.
            /// </summary>
            public override RSAParameters ExportParameters(bool includePrivateParameters)
            {
                throw new NotSupportedException();
            }

            public override void ImportParameters(RSAParameters parameters)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Throws a CryptographicException when there is no subject or the adapter reports
            /// failure, so no empty signature value can result.
            /// </summary>
            public override byte[] SignHash(byte[] hash, HashAlgorithmName hashAlgorithm, RSASignaturePadding padding)
            {
                // Success needs Adapter.SignHash to return 0 and a non-null result; the algorithm
                // and padding are passed by their ToString names, such as "SHA256".
                if (Subject is not null && Adapter.SignHash(Subject, hash, hashAlgorithm.ToString(), padding.ToString(), out byte[] signedHash) == 0 &&
                     signedHash is not null)
                {
                    return signedHash;
                }
                throw new CryptographicException();
            }
        }
        /// <summary>
        /// Holds the provider details from GetCertProvInfo; the default value holds nulls and
        /// zeros.
        /// </summary>
        public struct CertProvInfo
        {
            public string? ContainerName;
            public string? ProvName;
            public int ProvType;
            public int KeySpec;
        }

    }
}
