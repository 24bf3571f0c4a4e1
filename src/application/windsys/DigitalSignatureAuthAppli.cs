/*
 * Signs an application XML file with an XML digital signature whose private-key step happens
 * outside this process. The code builds a Signature with SHA-256 references to the 構成情報 element
 * and to each listed document file, canonicalizes its SignedInfo, and posts those bytes to the
 * server's start-sign endpoint. That endpoint answers with an authorization URL, which is opened,
 * and a transaction ID. SignWithDigitalAuthentication then returns at once with status 3, leaving
 * the document, the SignedXml and the open file streams in instance fields for a one-shot
 * System.Timers.Timer that polls the server. When a signature value and certificate arrive,
 * CompleteAsyncSignature writes them into 署名情報 and saves the file; every outcome ends in
 * CleanupPoll, an action hook and an onDigitalAuthComplete script call. Init must run before
 * signing, since the requests use the webBrowser and code base it sets.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Text.Json;
using System.Xml;

using zentaLio.application.common;

namespace zentaLio.application.windsys {
    /// <summary>
    /// 電子署名認証アプリケーションクラス
    /// </summary>
    [Serializable]
    public sealed class DigitalSignatureAuthAppli : AbstractAppli {
        /// <summary> クラスナンバー </summary>
        private const string CLASS_NO = "0";

        /// <summary> 申請書ファイル名称 </summary>
        private const string APPLICATION_DOC_FILE_NAME = "申請書ファイル名称";

        /// <summary> 添付書類ファイル名称 </summary>
        private const string ATTSACHED_DOC_FILE_NAME = "添付書類ファイル名称";

        /// <summary> 添付種別 </summary>
        private const string ATTACHED_TYPE = "添付種別";

        /// <summary> 提出情報 </summary>
        private const string SUBMISSION_INFO = "提出情報";

        /// <summary> 1 </summary>
        private const string STR_ONE = "1";

        /// <summary> 添付 </summary>
        private const string ATTSACHED = "添付";

        /// <summary> ＵＲＬ </summary>
        private const string FULL_URL = "ＵＲＬ";

        /// <summary> URL </summary>
        private const string HALF_URL = "URL";

        /// <summary> 別送 </summary>
        private const string SEPARATE_DELIVERY = "別送";

        /// <summary> 署名情報 </summary>
        private const string SIGNATURE_INFO = "署名情報";

        /// <summary> マイナアプリ署名失敗ステータス </summary>
        private const string SIGNATURE_FAILED_STATUS = "-2";

        /// <summary> マイナアプリ署名失敗メッセージ </summary>
        private const string SIGNATURE_FAILED_MESSAGE = "マイナアプリを利用した署名に失敗しました。";

        /// <summary> クライアント部品名称 </summary>
        private string clientPartsName;

        // ---- 非同期ポーリング用の状態 ----

        /// <summary>非同期ポーリング用タイマー</summary>
        private System.Timers.Timer _pollTimer;

        /// <summary>現在のポーリング試行回数</summary>
        private int _pollAttempt;

        /// <summary>最大リトライ回数</summary>
        private int _pollTotalRetries;

        /// <summary>ポーリング先URL</summary>
        private Uri _pollServletUrl;

        /// <summary>JSONデシリアライズオプション</summary>
        private JsonSerializerOptions _pollJsonOptions;

        /// <summary>キャッシュ済みCSRFトークン</summary>
        private string _cachedCsrfToken;

        /// <summary>キャッシュ済みセッションCookie</summary>
        private CookieCollection _cachedSessionCookie;

        /// <summary>キャッシュ済みBasic認証情報</summary>
        private NetworkCredential _cachedBasicCredentials;

        /// <summary>キャッシュ済みUserAgent</summary>
        private string _cachedUserAgent;

        /// <summary>署名対象のXmlDocument</summary>
        private XmlDocument _asyncDocument;

        /// <summary>署名に使用するMySignedXml</summary>
        private MySignedXml _asyncSignedXml;

        /// <summary>XMLファイルパス（上書き保存用）</summary>
        private string _asyncXmlPath;

        /// <summary>共有ファイルストリーム（cleanup時にDispose）</summary>
        private List<FileStream> _asyncFileStreams;

        /// <summary>startマイナアプリ認証中のエラーが表示済みか</summary>
        private bool _startDigitalAuthErrorDisplayed;

        /// <summary>マイナアプリ認証start画面検索からの署名処理完了時アクション</summary>
        public Func<bool> PostSignCompleteAction { get; set; }

        /// <summary>マイナアプリ認証start画面検索から署名処理に遷移するとき、キャンセルまたはエラー発生時アクション</summary>
        public Action PostCancelAction { get; set; }

        /// <summary>
        /// 初期化処理
        /// </summary>
        /// <param name="webBrowser">ブラウザクラスのオブジェクト</param>
        public void Init(IWebBrowserEx webBrowser) {
            // Setup is wrapped in start and end log entries; the finally block writes the end
            // entry even when setCodeBase or the OS lookup throws, and the exception still reaches
            // the caller.
            FormeGovLogger.writeStartMessage(this.GetType().Name,
                System.Reflection.MethodBase.GetCurrentMethod().Name);

            try {
                // The browser object stored here is used later for the proxy-aware start request,
                // for the CSRF token, cookie, credentials and user agent captured for polling, and
                // for every InvokeScript call back to the page.
                this.webBrowser = webBrowser;
                setCodeBase(ClientApi.codeBase);

                // OSバージョンを取得
                int osClassificationNo = getOSClassification(System.Environment.OSVersion.ToString());
                // The classification number derived from Environment.OSVersion selects the client
                // parts name kept in clientPartsName.
                clientPartsName = getClientPartsName(osClassificationNo);
            }
            finally {
                FormeGovLogger.writeEndMessage(this.GetType().Name,
                    System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// [主処理] マイナアプリ認証署名処理（非同期ポーリング方式）
        /// 署名に必要な情報をサーバに送信し、マイナアプリを起動する。
        /// ポーリング予約のみ行い、即座にPENDINGを返却する。
        /// 結果はTimerによるバックグラウンドポーリングで取得する。
        /// </summary>
        public ReturnValues SignWithDigitalAuthentication(string confFolderPath, string confFileName,
                bool addSignFlag, string targetProcId, string dispProcName) {

            FormeGovLogger.writeStartMessage(this.GetType().Name,
                System.Reflection.MethodBase.GetCurrentMethod().Name);

            // Streams opened for file references collect in this list; the finally block disposes
            // whatever it still holds, so early returns and exceptions release the files, while on
            // success the list is swapped out before that happens.
            List<FileStream> fileStreams = new List<FileStream>();

            try {
                // ▼▼▼ XML読み込み先ディレクトリ取得 ▼▼▼
                if (string.IsNullOrEmpty(confFolderPath)) {
                    // Each argument check returns a FATAL result with status -1 and a
                    // FormApplicationException carrying its own reason text and a reason number
                    // formatted with ToString("000"), so 1 becomes "001".
                    string reason = "confFolderPath:null";
                    int reasonNo = 1;
                    return new ReturnValues(
                        -1,
                        0,
                        "FATAL",
                        string.Empty,
                        new FormApplicationException(4001, reason, CLASS_NO, reasonNo.ToString("000"), 175,
                            "SignWithDigitalAuthentication"),
                        null
                    );
                }

                if (string.IsNullOrEmpty(confFileName)) {
                    string reason = "confFileName:null";
                    int reasonNo = 2;
                    return new ReturnValues(
                        -1,
                        0,
                        "FATAL",
                        string.Empty,
                        new FormApplicationException(4001, reason, CLASS_NO, reasonNo.ToString("000"), 183,
                            "SignWithDigitalAuthentication"),
                        null
                    );
                }

                // Existence is checked on the combined path; Directory.GetFiles below then treats
                // confFileName as a search pattern, and only its first match, checkXml[0], is used
                // from here on.
                if (!File.Exists(Path.Combine(confFolderPath, confFileName))) {
                    string reason = "confFolderPath:notExists";
                    int reasonNo = 3;
                    return new ReturnValues(
                        -1,
                        0,
                        "FATAL",
                        string.Empty,
                        new FormApplicationException(4001, reason, CLASS_NO, reasonNo.ToString("000"), 191,
                            "SignWithDigitalAuthentication"),
                        null
                    );
                }

                string[] checkXml =
                    Directory.GetFiles(confFolderPath, confFileName);

                // ▼▼▼ エンコード変更処理（addSignFlag=falseの場合のみ実行） ▼▼▼
                XmlDocument document = new XmlDocument();
                // When addSignFlag is false the XML is first loaded and written back through
                // AppliCommonUtility.SaveXml, so the load below reads the rewritten file.
                if (!addSignFlag) {
                    document.Load(checkXml[0]);
                    AppliCommonUtility.SaveXml(document, checkXml[0]);
                }

                // A fresh document is loaded with PreserveWhitespace set before Load, so
                // whitespace-only text stays in the tree; the digest of 構成情報 and the file saved
                // after signing keep the layout found on disk.
                document = new XmlDocument();
                document.PreserveWhitespace = true;
                document.Load(checkXml[0]);
                XmlElement eRoot = document.DocumentElement;

                // ▼▼▼ 申請書類XMLタグを含むファイル存在チェック ▼▼▼
                XmlNodeList applicationXmlList = eRoot.GetElementsByTagName(APPLICATION_DOC_FILE_NAME);
                // Only the first 申請書ファイル名称 entry is checked here, used as a search pattern in
                // confFolderPath; no match returns FATAL with 9999 in the second slot and the
                // match count in the message. Every entry is opened later, and a missing one there
                // throws into the outer catch.
                if (applicationXmlList.Count != 0) {
                    string[] checkFiles = Directory.GetFiles(confFolderPath, applicationXmlList.Item(0).InnerText);

                    if (checkFiles.Length == 0) {
                        return new ReturnValues(
                            -1,
                            9999,
                            "FATAL",
                            "checkXml.Length：" + checkFiles.Length,
                            null,
                            null
                        );
                    }
                }

                // ▼▼▼ 添付書類XMLタグを含むファイル存在チェック ▼▼▼
                XmlNodeList attachedXmlList = eRoot.GetElementsByTagName(ATTSACHED_DOC_FILE_NAME);
                // attachedList gathers only the file-name nodes whose attachment is sent as a
                // file, for the reference loop further down.
                List<XmlNode> attachedList = new List<XmlNode>();
                if (attachedXmlList.Count != 0) {
                    XmlNodeList attachedTypeElementsList = eRoot.GetElementsByTagName(ATTACHED_TYPE);
                    XmlNodeList submissionInfoElementsList = eRoot.GetElementsByTagName(SUBMISSION_INFO);
                    // The three tag lists are matched by position: entry i of 添付種別 and of 提出情報
                    // describes the i-th 添付書類ファイル名称. If either list is shorter, Item(i) returns
                    // null and reading InnerText throws, which the outer catch turns into an ERROR
                    // result.
                    for (int i = 0; i < attachedXmlList.Count; ++i) {
                        string attachedType = attachedTypeElementsList.Item(i).InnerText;
                        string submissionUmu = submissionInfoElementsList.Item(i).InnerText;
                        // With 提出情報 equal to "1", type 添付 requires the file to exist and queues it
                        // for signing; URL, ＵＲＬ and 別送 are accepted without a file; any other type
                        // returns FATAL naming the type. Entries whose 提出情報 is not "1" are never
                        // added to attachedList.
                        if (submissionUmu == STR_ONE && attachedType == ATTSACHED) {
                            string[] checkFiles = Directory.GetFiles(confFolderPath, attachedXmlList.Item(i).InnerText);

                            if (checkFiles.Length == 0) {
                                return new ReturnValues(
                                    -1,
                                    9999,
                                    "FATAL",
                                    "checkXml.Length：" + checkFiles.Length,
                                    null,
                                    null
                                );
                            }

                            attachedList.Add(attachedXmlList.Item(i));
                        } else if (submissionUmu == STR_ONE &&
                                   (attachedType != HALF_URL && attachedType != FULL_URL
                                                             && attachedType != SEPARATE_DELIVERY)) {

                            return new ReturnValues(
                                -1,
                                9999,
                                "FATAL",
                                "checkAttache is invalid：" + attachedType,
                                null,
                                null
                            );
                        }

                        if (submissionUmu != STR_ONE &&
                            attachedTypeElementsList.Count != attachedXmlList.Count &&
                            submissionInfoElementsList.Count != attachedXmlList.Count) {

                            return new ReturnValues(
                                -1,
                                9999,
                                "FATAL",
                                "checkSubmit is invalid：" + submissionUmu,
                                null,
                                null
                            );
                        }
                    }
                }

                // ▼▼▼ 署名情報タグ作成 ▼▼▼
                if (document.GetElementsByTagName(SIGNATURE_INFO).Count == 0) {
                    XmlElement signInfoElement = document.CreateElement(SIGNATURE_INFO);
                    XmlNode signInfoTextNode = document.CreateTextNode(Environment.NewLine + "  ");
                    // The element is inserted after the first 構成情報, then the newline text is
                    // inserted after that same node, so the final order is 構成情報, newline plus two
                    // spaces, 署名情報.
                    eRoot.InsertAfter(signInfoElement, eRoot.GetElementsByTagName("構成情報")[0]);
                    eRoot.InsertAfter(signInfoTextNode, eRoot.GetElementsByTagName("構成情報")[0]);
                    signInfoTextNode = document.CreateTextNode(Environment.NewLine + "  ");
                    // A newline plus two spaces goes inside the new element;
                    // CompleteAsyncSignature later appends the Signature after it.
                    document.GetElementsByTagName(SIGNATURE_INFO)[0].AppendChild(signInfoTextNode);
                }

                // ▼▼▼ 署名要素ID用の時刻作成 ▼▼▼
                DateTime d = DateTime.Now;
                // Each date part comes from a Gregorian calendar over local time, and values under
                // 10 get a leading zero, so the id is the year followed by two digits each for
                // month, day, hour, minute and second; month 3 and minute 7 become "03" and "07".
                // It is used as the Signature element's Id.
                var year = new GregorianCalendar().GetYear(d);
                var month = new GregorianCalendar().GetMonth(d);
                var day = new GregorianCalendar().GetDayOfMonth(d);
                var hour = new GregorianCalendar().GetHour(d);
                var minute = new GregorianCalendar().GetMinute(d);
                var second = new GregorianCalendar().GetSecond(d);

                string monthStr = month < 10 ? "0" + month : string.Empty + month;
                string dayStr = day < 10 ? "0" + day : string.Empty + day;
                string hourStr = hour < 10 ? "0" + hour : string.Empty + hour;
                string minuteStr = minute < 10 ? "0" + minute : string.Empty + minute;
                string secondStr = second < 10 ? "0" + second : string.Empty + second;

                string time = year + monthStr + dayStr + hourStr + minuteStr + secondStr;

                // ▼▼▼ 署名に必要な処理 ▼▼▼
                RSA rsa = new RSACryptoServiceProvider(2048);

                // MySignedXml resolves "#" references through the ID attribute, which the first
                // reference below relies on.
                MySignedXml signedXml = new MySignedXml(document);
                // A throwaway 2048-bit RSA key is set only so ComputeSignature can run and fill in
                // the reference digests; its signature value is overwritten in
                // CompleteAsyncSignature with the one returned by the server, and the key is not
                // sent anywhere.
                signedXml.SigningKey = rsa;
                signedXml.Signature.Id = time;

                Reference reference = new Reference();
                // The URI is the URL-encoded tag name; GetIdElement decodes it back and selects
                // the element whose ID attribute is 構成情報, whose content is then digested after
                // inclusive C14N.
                reference.Uri = "#" + WebUtility.UrlEncode("構成情報");
                reference.DigestMethod = "http://www.w3.org/2001/04/xmlenc#sha256";
                reference.AddTransform(new XmlDsigC14NTransform());
                signedXml.AddReference(reference);

                // The method URIs set here are part of the SignedInfo bytes canonicalized below,
                // so the server signs over exactly these choices.
                signedXml.SignedInfo.SignatureMethod = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";
                signedXml.SignedInfo.CanonicalizationMethod = "http://www.w3.org/TR/2001/REC-xml-c14n-20010315";

                // ▼▼▼ 申請書類XMLを参照データとして追加 ▼▼▼
                if (applicationXmlList.Count != 0) {
                    // Every 申請書ファイル名称 entry becomes a detached reference; its digest comes from
                    // the opened stream, while the Uri records the raw file name.
                    for (int i = 0; i < applicationXmlList.Count; ++i) {
                        string refFileName = applicationXmlList.Item(i).InnerText;
                        // Streams are opened read-only and kept in fileStreams because the
                        // references read them when ComputeSignature runs, not when they are
                        // added.
                        var fileStream = new FileStream(Path.Combine(confFolderPath, refFileName), FileMode.Open,
                            FileAccess.Read);
                        fileStreams.Add(fileStream);
                        Reference reference2 = new Reference(fileStream);
                        reference2.Uri = refFileName;
                        reference2.DigestMethod = "http://www.w3.org/2001/04/xmlenc#sha256";

                        signedXml.AddReference(reference2);
                    }
                }

                // ▼▼▼ 添付文書を参照データとして追加 ▼▼▼
                if (attachedList.Count != 0) {
                    for (int i = 0; i < attachedList.Count; ++i) {
                        string refFileName = attachedList[i].InnerText;
                        try {
                            // Before any stream is opened, a name containing a backslash, %, <, >,
                            // braces, brackets, an ASCII or ideographic space, #, ^ or ? returns
                            // FATAL with reason number "005" and the file name in the reason.
                            char[] c = new char[] { '\\', '%', '<', '>', '{', '}', '[', ']', ' ', '　', '#', '^', '?' };
                            if (refFileName.IndexOfAny(c) >= 0) {
                                string reason9 = new StringBuilder().Append("対象添付ファイル:")
                                    .Append(refFileName).ToString();
                                int reasonNo9 = 5;
                                return new ReturnValues(
                                    -1,
                                    0,
                                    "FATAL",
                                    string.Empty,
                                    new FormApplicationException(3021, reason9, CLASS_NO,
                                        reasonNo9.ToString("000"), 397, "SignWithDigitalAuthentication"),
                                    null
                                );
                            }

                            // A missing file throws FileNotFoundException, which is not an
                            // ArgumentException, so it reaches the outer catch as an ERROR result
                            // rather than the reason-6 FATAL below.
                            var fileStream = new FileStream(Path.Combine(confFolderPath, refFileName),
                                FileMode.Open, FileAccess.Read);
                            fileStreams.Add(fileStream);
                            Reference reference3 = new Reference(fileStream);
                            // Attachment references store the URL-encoded name, unlike the
                            // application-document references above; a name with Japanese
                            // characters, for example, is written into the Uri as percent-escaped
                            // UTF-8.
                            reference3.Uri = WebUtility.UrlEncode(refFileName);
                            reference3.DigestMethod = "http://www.w3.org/2001/04/xmlenc#sha256";

                            if (!string.IsNullOrEmpty(refFileName)) {
                                signedXml.AddReference(reference3);
                            }
                        }
                        catch (ArgumentException) {
                            // An ArgumentException from Path.Combine or FileStream rejecting the
                            // path returns FATAL with reason number "006" and the offending name.
                            string reason9 = new StringBuilder().Append("対象添付ファイル:").Append(refFileName)
                                .ToString();
                            int reasonNo9 = 6;
                            return new ReturnValues(
                                -1,
                                0,
                                "FATAL",
                                string.Empty,
                                new FormApplicationException(3021, reason9, CLASS_NO,
                                    reasonNo9.ToString("000"), 421, "SignWithDigitalAuthentication"),
                                null
                            );
                        }
                    }
                }

                // ComputeSignature hashes 構成情報 and every file stream into the references and signs
                // with the local key; only the resulting SignedInfo is used from here on.
                signedXml.ComputeSignature();
                SignedInfo signedInfo = signedXml.SignedInfo;

                // SignedInfo is copied into a standalone document so the C14N transform below
                // emits the canonical bytes of that element alone, the bytes over which an
                // RSA-SHA256 XML signature value is computed.
                XmlElement signXmlElement = signedXml.SignedInfo.GetXml();
                XmlDocument canonXmlElement = new XmlDocument();
                canonXmlElement.PreserveWhitespace = true;
                XmlElement importedSignXmlElement = (XmlElement)canonXmlElement.ImportNode(signXmlElement, true);
                canonXmlElement.AppendChild(importedSignXmlElement);

                XmlDsigC14NTransform c14n = new XmlDsigC14NTransform();
                c14n.LoadInput(canonXmlElement);
                byte[] encoded;
                // GetOutput(typeof(Stream)) yields the canonical octets, copied into a byte array
                // and then Base64-encoded for the form post.
                using (Stream result = (Stream)c14n.GetOutput(typeof(Stream))) {
                    using (MemoryStream ms = new MemoryStream()) {
                        result.CopyTo(ms);
                        encoded = ms.ToArray();
                    }
                }

                string base64CanonicalData = Convert.ToBase64String(encoded);

                // ▼▼▼ Javaにマイナアプリ認証用の認証URL取得を依頼する ▼▼▼
                AuthorizationResponse authResponse = StartDigitalAuth(base64CanonicalData, targetProcId, dispProcName);
                // A null response means the start request failed; the first status is 1 when an
                // error dialog was already shown in the browser and -1 otherwise, which lets the
                // caller tell whether the user has seen a message.
                if (authResponse == null) {
                    return new ReturnValues(
                        _startDigitalAuthErrorDisplayed ? 1 : -1,
                        0,
                        "FATAL",
                        string.Empty,
                        null,
                        null
                    );
                }

                // ▼▼▼ 非同期ポーリング予約 ▼▼▼
                string pollEndpointPath = "/digital-auth/poll?signTransactionId="
                    + Uri.EscapeDataString(authResponse.sign_transaction_id);
                // The poll URL joins the code base, the virtual path and the escaped transaction
                // ID, so an ID containing & or = stays a single query value.
                Uri servletUrl = new Uri(getCodeBase(), getVirtualPath(false) + pollEndpointPath);

                // StartAsyncPoll takes over the document, the SignedXml, the XML path and the open
                // streams; replacing the list right after keeps the finally block from disposing
                // streams that CleanupPoll now owns.
                StartAsyncPoll(servletUrl, document, signedXml, checkXml[0], fileStreams);

                // ファイルストリームはポーリング完了まで保持（cleanup時にDispose）
                fileStreams = new List<FileStream>();

                // 即座にPENDINGを返却
                return new ReturnValues(
                    3,
                    0,
                    "DIGITAL_AUTH_POLLING",
                    string.Empty,
                    null,
                    null
                );
            }
            catch (Exception ex) {
                // Any unexpected exception, such as an XML load error or a missing referenced
                // file, returns status -1 with ERROR, the exception message and the exception
                // itself.
                return new ReturnValues(
                    -1,
                    0,
                    "ERROR",
                    ex.Message,
                    ex,
                    null
                );
            }
            finally {
                fileStreams.ForEach(fs => fs.Dispose());
                fileStreams.Clear();

                FormeGovLogger.writeEndMessage(this.GetType().Name,
                    System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Javaにマイナアプリ認証用の情報取得を依頼する処理（署名待機はしない）
        /// 認証URL・トランザクションIDを取得し、認証URLを開く
        /// </summary>
        private AuthorizationResponse StartDigitalAuth(string base64CanonicalData,
            string targetProcId, string dispProcName) {
            try {
                // The flag is reset on every call and set only by SafeInvokeShowNotificationDialog
                // after the page accepted the dialog call, so it reflects this request alone.
                _startDigitalAuthErrorDisplayed = false;

                string endpointPath = "/digital-auth/start-sign";
                Uri servletUrl = new Uri(getCodeBase(), getVirtualPath(false) + endpointPath);

                string method = "POST";
                string contentType = "application/x-www-form-urlencoded";
                // All three form values pass through Uri.EscapeDataString; a null targetProcId or
                // dispProcName makes it throw ArgumentNullException, which the final catch turns
                // into a null result.
                string postData = $"data={Uri.EscapeDataString(base64CanonicalData)}"
                                  + $"&targetProcId={Uri.EscapeDataString(targetProcId)}"
                                  + $"&dispProcName={Uri.EscapeDataString(dispProcName)}"
                                  ;

                FormeGovLogger.writeDebugMessage(
                    new[] { "StartDigitalAuth servletPath: " + servletUrl });

                // The request is built by ProxyUtil from the browser object; if no request comes
                // back, the call logs it and returns null.
                ProxyUtil proxyUtil = new ProxyUtil(webBrowser);
                HttpWebRequest httpWebRequest = proxyUtil.getHttpWebRequest(servletUrl, method, contentType);

                if (httpWebRequest == null) {
                    FormeGovLogger.writeDebugMessage(new[] { "HTTPリクエスト作成に失敗しました。" });
                    return null;
                }

                // ContentLength is set from the UTF-8 byte count, not the string length, before
                // the body is written.
                byte[] postBytes = Encoding.UTF8.GetBytes(postData);
                httpWebRequest.ContentLength = postBytes.Length;

                using (Stream stream = httpWebRequest.GetRequestStream()) {
                    stream.Write(postBytes, 0, postBytes.Length);
                }

                using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse()) {
                    using (StreamReader responseReader =
                           new StreamReader(httpWebResponse.GetResponseStream())) {

                        string responseText = responseReader.ReadToEnd();

                        // HttpWebRequest raises WebException for 4xx and 5xx statuses, so this
                        // check only handles other non-200 responses that still arrive normally.
                        if (httpWebResponse.StatusCode != HttpStatusCode.OK) {
                            FormeGovLogger.writeDebugMessage(
                                new[] { $"HTTPステータスがOKではありません: {httpWebResponse.StatusCode}" });
                            return null;
                        }

                        // Names are matched case-insensitively against the snake_case properties
                        // of AuthorizationResponse.
                        JsonSerializerOptions options = new JsonSerializerOptions {
                            PropertyNameCaseInsensitive = true
                        };

                        AuthorizationResponse authResponse =
                            JsonSerializer.Deserialize<AuthorizationResponse>(responseText, options);

                        // A missing or empty authorization_url, or one that is not an absolute
                        // http or https URI, ends with null and nothing is opened.
                        if (authResponse == null || string.IsNullOrEmpty(authResponse.authorization_url)) {
                            FormeGovLogger.writeDebugMessage(new[] { "認証URLの取得に失敗しました。" });
                            return null;
                        }

                        if (!Uri.TryCreate(authResponse.authorization_url, UriKind.Absolute, out Uri authorizationUri)
                            || (authorizationUri.Scheme != Uri.UriSchemeHttps
                                && authorizationUri.Scheme != Uri.UriSchemeHttp)) {
                            FormeGovLogger.writeDebugMessage(new[] { "認証URLの形式が不正です。" });
                            return null;
                        }

                        // 応答から待機時間・リトライ回数・ポーリング間隔を取得し設定
                        if (string.IsNullOrEmpty(authResponse.wait_time_ms)
                            || string.IsNullOrEmpty(authResponse.max_retries)
                            || string.IsNullOrEmpty(authResponse.poll_interval_ms)) {

                            // When any of the three timing values is empty, the instance keeps its
                            // current settings, the defaults unless an earlier call stored server
                            // values, and only logs what arrived.
                            FormeGovLogger.writeInfoMessage(
                                new[] { "サーバ設定値の取得に失敗しました。待機時間:"
                                    + authResponse.wait_time_ms
                                    + ", 最大リトライ回数:" + authResponse.max_retries
                                    + ", リトライ間隔:" + authResponse.poll_interval_ms
                                    + "。デフォルト値を使用します。" });
                        }
                        else {
                            // Each value is parsed with int.Parse; a non-numeric one throws
                            // FormatException, the final catch returns null, and any value parsed
                            // before it stays stored.
                            _digitalAuthWaitTimeMs = int.Parse(authResponse.wait_time_ms);
                            _digitalAuthMaxRetries = int.Parse(authResponse.max_retries);
                            _digitalAuthPollIntervalMs = int.Parse(authResponse.poll_interval_ms);
                        }

                        FormeGovLogger.writeDebugMessage(
                            new[] { "取得した認証URLをブラウザで開きます: " + authResponse.authorization_url });

                        // 取得した認証画面URLを基に選択アプリのアプリ連携起動
                        zentaLio.shim.ShimMethods.OSX_OpenBrowser(authorizationUri);

                        // The response is returned only after the browser launch call, giving the
                        // caller the transaction ID; the timing values stored above are what
                        // StartAsyncPoll reads next.
                        return authResponse;
                    }
                }
            } catch (WebException webException) when (webException.Response is HttpWebResponse errorResponse) {
                // For an error status the body is read, the text from GetErrorDescription is
                // logged with the numeric status and shown through showNotificationDialog, and
                // null is returned.
                using (errorResponse) {
                    using (StreamReader errorReader = new StreamReader(errorResponse.GetResponseStream())) {
                        string errorResponseText = errorReader.ReadToEnd();
                        string errorDescription = GetErrorDescription(errorResponseText, SIGNATURE_FAILED_MESSAGE);
                        FormeGovLogger.writeDebugMessage(
                            new[] { $"HTTP {(int)errorResponse.StatusCode}: {errorDescription}" });
                        SafeInvokeShowNotificationDialog(errorDescription);
                    }
                }

                return null;
            } catch (Exception e) {
                // Any other failure, such as a connection error with no response, is only logged
                // and yields null, leaving _startDigitalAuthErrorDisplayed false.
                FormeGovLogger.writeDebugMessage(
                    new[] { "StartDigitalAuthで例外発生: " + e.Message });
                return null;
            }
        }

        /// <summary>JavaのエラーレスポンスJSONからerror値を取得し、解析できない場合は既定メッセージを返す</summary>
        private string GetErrorDescription(string responseText, string fallbackMessage) {
            try {
                using JsonDocument document = JsonDocument.Parse(responseText);
                // Only a top-level error property is read; for a body like {"error":"msg"} the
                // result is msg, while a JSON null value, a missing property or text that is not
                // JSON gives fallbackMessage.
                if (document.RootElement.TryGetProperty("error", out JsonElement errorElement)) {
                    return errorElement.GetString() ?? fallbackMessage;
                }
            } catch (JsonException e) {
                FormeGovLogger.writeDebugMessage(
                    new[] { "エラーレスポンスのJSON解析に失敗しました: " + e.Message });
            }

            return fallbackMessage;
        }

        /// <summary>
        /// [非同期ポーリング開始]
        /// マイナアプリの署名完了を待つポーリングをThreadPool上のTimerで開始し、
        /// 完了後にブラウザへ onDigitalAuthComplete コールバックを通知する。
        /// </summary>
        private void StartAsyncPoll(Uri servletUrl, XmlDocument document, MySignedXml signedXml,
            string xmlPath, List<FileStream> fileStreams) {
            // Everything a later poll needs is copied into fields, including the browser's CSRF
            // token, session cookie, Basic credentials and user agent, so the pool-thread requests
            // do not read webBrowser. _pollTotalRetries is taken after StartDigitalAuth may have
            // replaced _digitalAuthMaxRetries with the server's value.
            _pollServletUrl = servletUrl;
            _asyncDocument = document;
            _asyncSignedXml = signedXml;
            _asyncXmlPath = xmlPath;
            _asyncFileStreams = fileStreams;
            _pollAttempt = 0;
            _pollTotalRetries = _digitalAuthMaxRetries;
            _pollJsonOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            _cachedCsrfToken = webBrowser.csrfToken;
            _cachedSessionCookie = webBrowser.sessionCookie;
            _cachedBasicCredentials = webBrowser.basicCredentials;
            _cachedUserAgent = webBrowser.GetCurrentUserAgent();

            // The timer is one-shot (AutoReset false): the first Elapsed comes after the wait
            // time, and the handler restarts it whenever another poll is wanted, so polls of one
            // run do not overlap. With the defaults, attempts run at about 60 s, 63 s and so on up
            // to the 80th at 297 s, and the 81st expiry at 300 s reports TIMEOUT, plus the time
            // each request takes.
            _pollTimer = new System.Timers.Timer();
            _pollTimer.Interval = _digitalAuthWaitTimeMs;
            _pollTimer.AutoReset = false;
            _pollTimer.Elapsed += PollTimer_Elapsed;
            _pollTimer.Start();
        }

        /// <summary>ポーリングタイマーのElapsed ハンドラ（ThreadPool上で実行される）</summary>
        private void PollTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e) {
            // The first expiry switches the interval to the poll interval, so only the first delay
            // uses _digitalAuthWaitTimeMs.
            if (_pollAttempt == 0) {
                _pollTimer.Interval = _digitalAuthPollIntervalMs;
            }

            _pollAttempt++;

            // Once the retry count is used up, the poll is cleaned up first so the timer cannot
            // fire again, then the cancel action runs and the page gets status -1 with TIMEOUT.
            if (_pollAttempt > _pollTotalRetries) {
                CleanupPoll();
                InvokePostCancelAction();
                SafeInvokeDigitalAuthCallback("-1", "TIMEOUT");
                return;
            }

            try {
                HttpWebRequest request = CreatePollRequest();
                // A request that could not be built still counts as an attempt; the timer is
                // restarted and the next expiry tries again.
                if (request == null) {
                    _pollTimer.Start();
                    return;
                }

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) {
                    using (StreamReader reader = new StreamReader(response.GetResponseStream())) {
                        // A 200 response decides the outcome only when IsError is set or Signature
                        // is non-empty; any other body, including one that deserializes to null,
                        // falls through and schedules another poll.
                        if (response.StatusCode == HttpStatusCode.OK) {
                            string responseText = reader.ReadToEnd();
                            SignatureResult result =
                                JsonSerializer.Deserialize<SignatureResult>(responseText, _pollJsonOptions);

                            if (result != null && result.IsError) {
                                CleanupPoll();
                                InvokePostCancelAction();
                                // The server-reported error path sends status -2 and passes
                                // result.Certificate as the message argument of the callback.
                                SafeInvokeDigitalAuthCallback(SIGNATURE_FAILED_STATUS, result.Certificate);
                                return;
                            }

                            if (result != null && !string.IsNullOrEmpty(result.Signature)) {
                                CompleteAsyncSignature(result);
                                return;
                            }
                        }
                    }
                }
            } catch (WebException) {
                // 未完了として再度ポーリング
            } catch (Exception ex) {
                // WebException, from a timeout, a connection failure or an error status, counts as
                // not finished and falls through to the restart; any other exception, such as
                // malformed JSON, ends the poll with status -1 and the exception message.
                CleanupPoll();
                InvokePostCancelAction();
                SafeInvokeDigitalAuthCallback("-1", ex.Message);
                return;
            }

            // Reached when there is no result yet; restarting the one-shot timer schedules the
            // next attempt one poll interval later.
            _pollTimer.Start();
        }

        /// <summary>非同期ポーリング成功時：署名XMLを完成させブラウザに通知する</summary>
        private void CompleteAsyncSignature(SignatureResult result) {
            // キャッシュ済みのDocument/SignedXmlを使用
            try {
                // The timer is stopped first so no further Elapsed fires while the document is
                // being completed.
                _pollTimer.Stop();

                // The server's Base64 signature replaces the value made with the throwaway key;
                // SignedInfo is unchanged since it was canonicalized and sent, so the returned
                // value belongs to it. Invalid Base64 or certificate bytes throw into the catch
                // below.
                _asyncSignedXml.Signature.SignatureValue = Convert.FromBase64String(result.Signature);
                X509Certificate2 x509Certificate = new X509Certificate2(
                    Convert.FromBase64String(result.Certificate));

                // KeyInfo carries the returned certificate as X509Data, and GetXml then builds the
                // complete Signature element from SignedInfo, SignatureValue and KeyInfo.
                KeyInfo keyInfo = new KeyInfo();
                keyInfo.AddClause(new KeyInfoX509Data(x509Certificate));
                _asyncSignedXml.KeyInfo = keyInfo;

                XmlElement sigElem = _asyncSignedXml.GetXml();

                // ▼▼▼ 署名情報タグ追記、改行タグ追加 ▼▼▼
                XmlNode signInfoTextNode = _asyncDocument.CreateTextNode("  ");
                // Two spaces before and a newline plus two spaces after the Signature keep the
                // indentation inside the first 署名情報 element, which the signing method ensured
                // exists.
                XmlNode newLineNode = _asyncDocument.CreateTextNode(Environment.NewLine + "  ");
                XmlNode signInfoNode = _asyncDocument.DocumentElement
                    .GetElementsByTagName(SIGNATURE_INFO)[0];
                signInfoNode.AppendChild(signInfoTextNode);
                signInfoNode.AppendChild(sigElem);
                signInfoNode.AppendChild(newLineNode);

                // The signed document is written over the XML file that was read at the start.
                AppliCommonUtility.SaveXml(_asyncDocument, _asyncXmlPath);

                // Cleanup runs before PostSignCompleteAction, so the streams are closed and the
                // cached state is cleared whatever the action does.
                CleanupPoll();
                bool areCompleted = true;
                if (PostSignCompleteAction != null) {
                    areCompleted = PostSignCompleteAction.Invoke();
                }

                // When the action returns false the method stops here: no onDigitalAuthComplete
                // call is made and both actions stay assigned. Otherwise both are cleared and
                // status 0 with an empty message is sent.
                if (!areCompleted) {
                    return;
                }

                PostSignCompleteAction = null;
                PostCancelAction = null;
                SafeInvokeDigitalAuthCallback("0", "");
            } catch (Exception e) {
                // Failures while completing, including one thrown by PostSignCompleteAction, end
                // in cleanup, the cancel action and status -1 with the exception message.
                CleanupPoll();
                InvokePostCancelAction();
                SafeInvokeDigitalAuthCallback("-1", e.Message);
            }
        }

        /// <summary>ポーリング完了コールバックをブラウザへ安全に通知する</summary>
        private void SafeInvokeDigitalAuthCallback(string status, string errorMessage) {
            // Status strings sent with onDigitalAuthComplete are "0" for success, "-1" for
            // failure, timeout or cancellation, and "-2" for a signature error reported by the
            // server; script errors are swallowed.
            try {
                webBrowser.InvokeScript("onDigitalAuthComplete", new object[] { status, errorMessage });
            } catch (Exception) {
                // ブラウザ未準備/クローズ時は無視
            }
        }

        /// <summary>
        /// 共通messageタグの内容を取得してダイヤログへ表示させる
        /// </summary>
        private void SafeInvokeShowNotificationDialog(string errorMessage) {
            try {
                // The flag is set only after InvokeScript returns, so a failed dialog call leaves
                // SignWithDigitalAuthentication returning -1 rather than 1.
                webBrowser.InvokeScript("showNotificationDialog", new object[] { errorMessage });
                _startDigitalAuthErrorDisplayed = true;
            } catch (Exception) {
                // ブラウザ未準備/クローズ時は無視
            }
        }

        /// <summary>マイナアプリ認証キャンセル時にポーリングを停止しブラウザへコールバック（未認証に戻す）</summary>
        public void CancelDigitalAuth() {
            // Cancelling stops and disposes the timer and releases the streams before it runs the
            // cancel action and sends status -1 with an empty message.
            CleanupPoll();
            InvokePostCancelAction();

            try {
                webBrowser.InvokeScript("onDigitalAuthComplete", new object[] { "-1", "" });
            } catch (Exception) {
                // ブラウザ未準備/クローズ時は無視
            }
        }

        /// <summary>ポーリングタイマーとキャッシュをクリアする</summary>
        private void CleanupPoll() {
            // Each field is null-checked or simply reset, so a repeated call after a run has ended
            // only reassigns nulls; _pollAttempt and the timing settings are left as they are.
            if (_pollTimer != null) {
                _pollTimer.Stop();
                _pollTimer.Dispose();
                _pollTimer = null;
            }

            if (_asyncFileStreams != null) {
                _asyncFileStreams.ForEach(fs => fs.Dispose());
                _asyncFileStreams.Clear();
                _asyncFileStreams = null;
            }

            _asyncDocument = null;
            _asyncSignedXml = null;
            _asyncXmlPath = null;
            _cachedCsrfToken = null;
            _cachedSessionCookie = null;
            _cachedBasicCredentials = null;
            _cachedUserAgent = null;
        }

        /// <summary>マイナアプリ認証に遷移するとき、キャンセルまたはエラーアクションを実行</summary>
        private void InvokePostCancelAction() {
            // Both actions are read and cleared before the cancel action runs, so it runs at most
            // once per assignment and a later completion finds PostSignCompleteAction null;
            // exceptions it throws are swallowed.
            Action postCencelAction = PostCancelAction;
            PostCancelAction = null;
            PostSignCompleteAction = null;

            if (postCencelAction != null) {
                try {
                    postCencelAction.Invoke();
                } catch (Exception) {
                    // ブラウザ未準備/クローズ時は無視
                }
            }
        }

        /// <summary>ポーリング用HTTPリクエスト作成（CSRF+Cookie+Basic認証付き）</summary>
        private HttpWebRequest CreatePollRequest() {
            try {
                // Setting SecurityProtocol to TLS 1.2 changes the process-wide ServicePointManager
                // setting for later connections, not just this request.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(_pollServletUrl);
                httpWebRequest.Method = "GET";
                // Each poll waits at most 15000 ms; a timeout raises WebException, which the timer
                // handler treats as not finished.
                httpWebRequest.Timeout = 15000;
                httpWebRequest.Headers.Add("X-CSRF-Token", _cachedCsrfToken ?? string.Empty);
                httpWebRequest.Headers.Add("X-Requested-With", "XMLHttpRequest");
                httpWebRequest.PreAuthenticate = true;
                httpWebRequest.UserAgent = _cachedUserAgent ?? string.Empty;
                httpWebRequest.AllowAutoRedirect = true;

                // A new CookieContainer holding only the cached session cookie is built for every
                // request, so cookies set by earlier poll responses are not carried forward.
                CookieContainer cookieContainer = new CookieContainer();
                if (_cachedSessionCookie != null) {
                    cookieContainer.Add(_cachedSessionCookie);
                }

                httpWebRequest.CookieContainer = cookieContainer;

                if (_cachedBasicCredentials != null) {
                    httpWebRequest.Credentials = _cachedBasicCredentials;
                }

                return httpWebRequest;
            } catch (Exception) {
                return null;
            }
        }

        // ---- マイナアプリ署名用 ----

        /// <summary>デジタル署名認証用の待機時間</summary>
        private int _digitalAuthWaitTimeMs = 60000;

        /// <summary>デジタル署名認証用の最大リトライ回数</summary>
        private int _digitalAuthMaxRetries = 80;

        /// <summary>デジタル署名認証用のポーリング間隔</summary>
        private int _digitalAuthPollIntervalMs = 3000;

        /// <summary>SignatureResultのJSONマッピング用クラス</summary>
        public class SignatureResult {
            /// <summary>
            /// Filled from the poll response with case-insensitive names; Signature and Certificate
            /// are decoded as Base64, and IsError stays false when the JSON has no such property.
            /// </summary>
            public string Signature { get; set; }
            public string Certificate { get; set; }
            public bool IsError { get; set; }
        }

        /// <summary>AuthorizationResponseのJSONマッピング用クラス</summary>
        public class AuthorizationResponse {
            /// <summary>選択したアプリ用認証画面/署名画面URL</summary>
            public string authorization_url { get; set; }

            /// <summary>認証トランザクションID</summary>
            public string sign_transaction_id { get; set; }

            /// <summary>非同期ポーリング待機時間（ミリ秒）</summary>
            public string wait_time_ms { get; set; }
            /// <summary>最大リトライ回数</summary>
            public string max_retries { get; set; }

            /// <summary>ポーリング間隔（ミリ秒）</summary>
            public string poll_interval_ms { get; set; }
        }

        /// <summary>
        /// SignedXmlオーバーライド
        /// </summary>
        public class MySignedXml : SignedXml {
            public MySignedXml(XmlDocument document) : base(document) {
            }

            public override XmlElement GetIdElement(XmlDocument document, string idValue) {
                return (XmlElement)document.SelectSingleNode("//*[@ID='" + WebUtility.UrlDecode(idValue) + "']");
            }
        }
    }
}
