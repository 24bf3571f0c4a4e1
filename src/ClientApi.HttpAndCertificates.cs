/*
 * Sends form-encoded POST requests through a request object built by ProxyUtil from the browser
 * control, and writes the response to disk. The response is saved either as a timestamped zip or,
 * through unzip, as extracted files that isPathUnderFolder keeps inside the save folder. Helpers
 * delete attached files whose status flag is false and strip empty attachment-attribute elements
 * from the configuration XML. Certificate selection uses the store-access classes on most
 * platforms and a shim picker on macOS (and, for signing, Android), and turns signature errors and
 * cancels into status 1. The public F3egcl entry points write start and end logs around
 * ActionAppli, which runs the private work.
 */
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Diagnostics;
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Xml.Linq;
using System.Security.Cryptography.X509Certificates;
using zentaLio.Properties;
using zentaLio.application.common;
using zentaLio.application.windsys;
using System.Globalization;
using zentaLio.application.windsys.common;
using log4net;
using System.Security.Cryptography.Xml;
using System.Web;
using zentaLio.bean;
using zentaLio.shim;
using System.Text.Json;
using System.IO.Compression;
using System.Linq;
using System.Collections;

namespace zentaLio
{
    public partial class ClientApi
    {
        /// <summary>
        /// Posts the three ids as a form body and saves the raw response bytes, without extracting
        /// them, as &lt;ministryMessageId&gt;_&lt;yyyyMMddHHmmss&gt;.zip under savePath. Returns
        /// procStatus 0 on success, ERROR with code 4001 when the path is too long, or ERROR when
        /// no request could be built.
        /// </summary>
        private ReturnValues PostSendHttpRequestAll(string url, string ministryMessageId, string postGroupId, string ministryId, string savePath)
        {
            // Values are placed into the body exactly as passed; no encoding step is applied here.
            var postData = $"ministryMessageId={ministryMessageId}&postGroupId={postGroupId}&ministryId={ministryId}";

            Uri uri = new Uri(url);
            DirectoryInfo folder = new DirectoryInfo(savePath);
            string method = Constant.STRING_POST;
            string contentType = "application/x-www-form-urlencoded";
            byte[] postDataBytes = System.Text.Encoding.UTF8.GetBytes(postData);
            ProxyUtil proxyUtil = new ProxyUtil(webBrowser);
            // ProxyUtil builds the request from the browser control; a null result is reported
            // below as an authentication cancelled by the user.
            HttpWebRequest req = proxyUtil.getHttpWebRequest(uri, method, contentType);
            if (req == null)
            {
                return new ReturnValues(Constant.ERROR, Constant.NUMBER_ZERO, "FATAL", "auth cancel by user", null, null);
            }
            // The body must be fully written and the request stream closed before the response is
            // requested below.
            using (Stream postStream = req.GetRequestStream())
            {
                postStream.Write(postDataBytes, Constant.NUMBER_ZERO, postDataBytes.Length);
            }

            //サーバーからのレスポンスを受信する。
            Stream resStream = AppliCommonUtility.GetResponseWithLog(req, "PostSendHttpRequestAll").GetResponseStream();
            FileStream? fs = null;

            //ファイルへ保存するストリームを作成する
            DateTime dt = DateTime.Now;
            // Names follow <id>_yyyyMMddHHmmss using the current local time, and invariant culture
            // keeps the digits independent of the user's locale. Two calls for the same id within
            // one second produce the same name.
            var fileName = $"{ministryMessageId}_{dt.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture)}";
            try
            {

                string filePath = Path.Combine(folder.FullName, $"{fileName}.zip");
                // The limit comes from a resource string parsed on every call, and the check runs
                // before any file is created, so an over-long path leaves nothing on disk.
                if (filePath.Length > int.Parse(zentaLioCommonResources.FilePathMaxLength))
                {
                    return new ReturnValues(Constant.ERROR, 4001, "FATAL", "SendHttpRequestAll:overMax" + filePath, null, null);
                }

                // FileMode.Create truncates an existing file of the same name, so a later download
                // with the same id and second replaces the earlier one.
                fs = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite);

                // Copies the response in 1 KB chunks until Read returns 0, which marks end of
                // stream; only the bytes actually read in each pass are written.
                byte[] buf = new byte[1024];
                while (true)
                {
                    int size = resStream.Read(buf, Constant.NUMBER_ZERO, buf.Length);
                    if (size == Constant.NUMBER_ZERO)
                    {
                        break;
                    }
                    fs.Write(buf, Constant.NUMBER_ZERO, size);
                }
            }
            finally
            {
                // Closing in finally releases the file even if a read fails midway; in that case
                // the partially written zip stays in place.
                if (fs != null)
                {
                    fs.Close();
                }
            }
            return new ReturnValues(Constant.NUMBER_ZERO, Constant.NUMBER_ZERO, string.Empty, string.Empty, null, null);
        }

        //アクションリクエスト送信
        private ReturnValues SendHttpRequestAll(string url, string arriveId, string savePath)
        {
            // Same flow as PostSendHttpRequestAll, except that the body carries only arriveId and
            // the saved zip is named <arriveId>_<yyyyMMddHHmmss>.zip.
            var postData = $"arriveId={arriveId}";

            Uri uri = new Uri(url);
            DirectoryInfo folder = new DirectoryInfo(savePath);
            string method = Constant.STRING_POST;
            string contentType = "application/x-www-form-urlencoded";
            byte[] postDataBytes = System.Text.Encoding.UTF8.GetBytes(postData);
            ProxyUtil proxyUtil = new ProxyUtil(webBrowser);
            HttpWebRequest req = proxyUtil.getHttpWebRequest(uri, method, contentType);
            if (req == null)
            {
                return new ReturnValues(Constant.ERROR, Constant.NUMBER_ZERO, "FATAL", "auth cancel by user", null, null);
            }

            using (Stream postStream = req.GetRequestStream())
            {
                postStream.Write(postDataBytes, Constant.NUMBER_ZERO, postDataBytes.Length);
            }

            //サーバーからのレスポンスを受信する。
            Stream resStream = AppliCommonUtility.GetResponseWithLog(req, "SendHttpRequestAll").GetResponseStream();
            FileStream? fs = null;

            //ファイルへ保存するストリームを作成する
            DateTime dt = DateTime.Now;
            var fileName = $"{arriveId}_{dt.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture)}";
            try
            {

                string filePath = Path.Combine(folder.FullName, $"{fileName}.zip");
                // Uses the same resource-based limit; exceeding it returns ERROR with 4001 before
                // any file is opened.
                if (filePath.Length > int.Parse(zentaLioCommonResources.FilePathMaxLength))
                {
                    return new ReturnValues(Constant.ERROR, 4001, "FATAL", "SendHttpRequestAll:overMax" + filePath, null, null);
                }

                fs = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite);

                byte[] buf = new byte[1024];
                while (true)
                {
                    int size = resStream.Read(buf, Constant.NUMBER_ZERO, buf.Length);
                    if (size == Constant.NUMBER_ZERO)
                    {
                        break;
                    }
                    fs.Write(buf, Constant.NUMBER_ZERO, size);
                }
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }
            return new ReturnValues(Constant.NUMBER_ZERO, Constant.NUMBER_ZERO, string.Empty, string.Empty, null, null);
        }
        /// <summary>
        /// Posts a form body built by the caller and hands the response stream to unzip, so the
        /// result is the extracted entries under savePath rather than a zip file. The null-request
        /// case returns before anything is sent.
        /// </summary>
        private ReturnValues SendHttpRequest(string url, string postData, string savePath)
        {
            Uri uri = new Uri(url);
            DirectoryInfo folder = new DirectoryInfo(savePath);
            string method = Constant.STRING_POST;
            string contentType = "application/x-www-form-urlencoded";
            byte[] postDataBytes = System.Text.Encoding.UTF8.GetBytes(postData);
            ProxyUtil proxyUtil = new ProxyUtil(webBrowser);
            HttpWebRequest req = proxyUtil.getHttpWebRequest(uri, method, contentType);
            if (req == null)
            {
                return new ReturnValues(Constant.ERROR, Constant.NUMBER_ZERO, "FATAL", "auth cancel by user", null, null);
            }

            using (Stream postStream = req.GetRequestStream())
            {
                postStream.Write(postDataBytes, Constant.NUMBER_ZERO, postDataBytes.Length);
            }

            //サーバーからのレスポンスを受信する。
            Stream resStream = AppliCommonUtility.GetResponseWithLog(req, "SendHttpRequest").GetResponseStream();

            // unzip takes over the response stream and disposes it in its finally block, so the
            // stream must not be used after this call.
            return unzip(resStream, folder);//解凍とファイルを保存
        }
        /// <summary>
        /// Spools the stream to tmp.zip in dest, opens it as an archive and extracts each entry.
        /// Directory entries become new timestamped subfolders, and file entries are placed under
        /// the most recent one. The finally block deletes tmp.zip on every exit, including early
        /// ERROR returns and thrown exceptions.
        /// </summary>
        private ReturnValues unzip(Stream @in, DirectoryInfo dest)
        {
            ZipArchive? zipArchive = null;
            FileStream? fs = null;
            try
            {
                // The temp name is fixed, so overlapping calls must not share the same dest.
                var filePath = Path.Combine(dest.FullName, "tmp.zip");
                if (filePath.Length > int.Parse(zentaLioCommonResources.FilePathMaxLength))
                {
                    return new ReturnValues(Constant.ERROR, 4001, "FATAL", "unzip:overMax" + filePath, null, null);
                }
                // ReadWrite is needed because ZipArchive later reads back from this same stream,
                // seeking to the central directory at the end of the file.
                fs = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite);

                byte[] buf = new byte[1024];
                while (true)
                {
                    int size = @in.Read(buf, Constant.NUMBER_ZERO, buf.Length);
                    if (size == Constant.NUMBER_ZERO)
                    {
                        break;
                    }
                    fs.Write(buf, Constant.NUMBER_ZERO, size);
                }

                //読み取りモードでアーカイブを開く
                zipArchive = new ZipArchive(fs, ZipArchiveMode.Read);

                //ファイル用と結果通知用のファイル名
                string? targetFileName = null;
                // folderPath holds the last directory entry seen, with its timestamp, and is
                // prefixed to the file entries that follow. It stays null until a directory entry
                // appears, so files listed first land directly in dest.
                string? folderPath = null;
                DateTime dt = DateTime.Now;
                foreach (var entry in zipArchive.Entries)
                {
                    // Entries whose full name ends in '/' are treated as directories. For example,
                    // 'P001/' becomes folder P001_yyyyMMddHHmmss/, using the time captured once
                    // before the loop, so every folder in one archive gets the same suffix.
                    if (entry.FullName.EndsWith("/"))
                    {
                        folderPath = $"{entry.FullName.Trim('/')}_{dt.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture)}/";
                        var procIdFolder = new DirectoryInfo(Path.Combine(dest.FullName, folderPath));
                        // Rejects names that resolve outside dest, such as '../x/', before
                        // anything is created.
                        if (!isPathUnderFolder(dest.FullName, procIdFolder.FullName))
                        {
                            return new ReturnValues(Constant.ERROR, 4001, "FATAL", "unzip:outOfFolder" + entry.FullName, null, null);
                        }
                        StringBuilder strBui = new StringBuilder();

                        // An existing folder is an error and is not reused; a second directory
                        // entry with the same name in one archive hits this, because both get the
                        // same suffix.
                        if (procIdFolder.Exists)
                        {
                            var parameters = strBui.Append("folderPath:").Append(procIdFolder.FullName).ToString();
                            var infoMessageId = ErrInfoConst.ERR_INFO_004;
                            throw new FormApplicationException(9999, parameters, ClientApi.CLASS_NO, infoMessageId, ErrInfoConst.METHOD_NO_6156, "unzip");
                        }

                        System.IO.Directory.CreateDirectory(procIdFolder.FullName);

                        // Checks existence again after CreateDirectory and reports a failure as
                        // error 2011 with the folder path.
                        if (!System.IO.Directory.Exists(procIdFolder.FullName))
                        {
                            var parameters = new string[2] { strBui.Append("folderPath:").Append(procIdFolder.FullName).ToString(), "message:フォルダの作成に失敗しました。" };
                            var infoMessageId = ErrInfoConst.ERR_INFO_027;
                            throw new FormApplicationException(2011, parameters, ClientApi.CLASS_NO, infoMessageId, ErrInfoConst.METHOD_NO_6165, "unzip");
                        }
                    }
                    else
                    {
                        // Only entry.Name, the last path segment, is used, so the directory part
                        // of a file entry's own name is replaced by folderPath. For example,
                        // 'P001/a.xml' after directory 'P001/' becomes P001_<timestamp>/a.xml.
                        targetFileName = folderPath + entry.Name;
                        var unzipFilePath = Path.Combine(dest.FullName, targetFileName);
                        // Length and containment are checked for each file before extraction;
                        // either failure stops the loop and returns ERROR 4001, and files already
                        // extracted stay in place.
                        if (unzipFilePath.Length > int.Parse(zentaLioCommonResources.FilePathMaxLength))
                        {
                            return new ReturnValues(Constant.ERROR, 4001, "FATAL", "unzip:overMax" + filePath, null, null);
                        }
                        if (!isPathUnderFolder(dest.FullName, unzipFilePath))
                        {
                            return new ReturnValues(Constant.ERROR, 4001, "FATAL", "unzip:outOfFolder" + entry.FullName, null, null);
                        }
                        // ExtractToFile without the overwrite flag throws if the target file
                        // already exists.
                        entry.ExtractToFile(unzipFilePath);
                    }
                }
            }
            finally
            {
                // Disposes the archive first, then the source stream, then the file stream, and
                // only then deletes, because tmp.zip cannot be removed while a handle is still
                // open on it.
                if (zipArchive != null)
                {
                    zipArchive.Dispose();
                }
                if (@in != null)
                {
                    // "@in" インスタンスを解放
                    @in.Dispose();
                }
                if (fs != null)
                {
                    //write stream インスタンス を解放
                    fs.Close();
                }

                // File.Delete does not throw for an absent file in an existing folder, so this
                // also runs after the early path-length return, where tmp.zip was never created.
                File.Delete(Path.Combine(dest.FullName, "tmp.zip"));
            }
            return new ReturnValues(Constant.NUMBER_ZERO, Constant.NUMBER_ZERO, string.Empty, string.Empty, null, null);
        }
        /// <summary>
        /// Resolves both paths to absolute form, which collapses '..' segments, then compares
        /// prefixes with a trailing separator. For example, with base 'out', the target 'out2/x' is
        /// refused even though its text begins with 'out'.
        /// </summary>
        private static bool isPathUnderFolder(string baseFolder, string targetPath)
        {
            var basePath = Path.GetFullPath(baseFolder);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            // Ordinal comparison is case-sensitive, so a path that differs only in letter case
            // from the base is rejected.
            return Path.GetFullPath(targetPath).StartsWith(basePath, StringComparison.Ordinal);
        }
        /// <summary>
        /// Splits with the given separators and options and copies the pieces into a new List
        /// through a collection-expression spread.
        /// </summary>
        private List<string> splitStringToList(string target, string[] separator, StringSplitOptions option)
        {
            return [.. target.Split(separator, option)];
        }
        /// <summary>
        /// Walks dicAttachedDocFileNameStatus (attached-doc type, then file name, then flag) and
        /// deletes each file whose flag is false. It returns the first non-zero deleteFile result
        /// at once, leaving later files untouched; otherwise it returns success.
        /// </summary>
        private ReturnValues savedAttachedFileDeleteFiles(string folderPath)
        {
            // The subfolder list is read once, before any deletion, and is used only in the
            // singlePartSignFlag case; GetDirectories throws if folderPath does not exist.
            string[] procIdPaths = Directory.GetDirectories(folderPath);

            foreach (var kvp in dicAttachedDocFileNameStatus)
            {
                string attachedDocType = kvp.Key;
                Dictionary<string, bool> fileNameDict = kvp.Value;

                foreach (string fileName in fileNameDict.Keys)
                {
                    if (!fileNameDict[fileName])
                    {
                        // When singlePartSignFlag is set, a file name is looked for in every
                        // subfolder of folderPath; otherwise it is looked for only in the
                        // subfolder named after its attached-doc type.
                        if (singlePartSignFlag)
                        {
                            //手続番号ごとに削除処理
                            foreach (var prodIdPath in procIdPaths)
                            {
                                //手続番号ごとのフォルダ配下に対象となるファイルがある場合に削除する
                                ReturnValues deleteFileStatus =  deleteFile(prodIdPath, fileName);

                                if (deleteFileStatus.procStatus != Constant.NUMBER_ZERO)
                                {
                                    return deleteFileStatus;
                                }
                            }
                        }
                        else
                        {
                            // Example: type T1 with file a.pdf deletes folderPath/T1/a.pdf if that
                            // file exists.
                            var procIdPath = Path.Combine(folderPath, attachedDocType);
                            ReturnValues deleteFileStatus =  deleteFile(procIdPath, fileName);

                            if (deleteFileStatus.procStatus != Constant.NUMBER_ZERO)
                            {
                                return deleteFileStatus;
                            }
                        }

                    }

                }
            }

            return new ReturnValues(Constant.NUMBER_ZERO, Constant.NUMBER_ZERO, string.Empty, string.Empty, null, null);
        }

        /// <summary>
        /// A missing file counts as success, so deleting a file that was never saved does not fail.
        /// Only existing files go to DeleteFileClass, and its result is returned unchanged.
        /// </summary>
        private ReturnValues deleteFile(string procIdPath, string targetFileName)
        {
            DeleteFileClass deleteFileClass = new DeleteFileClass();

            if (File.Exists(Path.Combine(procIdPath, targetFileName)))
            {
                return deleteFileClass.deleteFile(procIdPath, targetFileName);
            }
            return new ReturnValues(Constant.NUMBER_ZERO, Constant.NUMBER_ZERO, string.Empty, string.Empty, null, null);
        }
        /// <summary>
        /// Loads the first file in the proc folder that matches FileNameKousei and removes each
        /// attached-document attribute element whose type, name and file name all equal
        /// Constant.STRING_EMPTY. It then saves the document back to the same path. At least one
        /// match is required, since element [0] is read.
        /// </summary>
        private ReturnValues attachedDocAttributeDelete(string identifier, string baseProcId)
        {
            var procFolderPath = AppliCommonUtility.getProcFolderPath(identifier, baseProcId);
            string[] KouseiFilePaths = Directory.GetFiles(procFolderPath,AppliCommonUtility.FileNameKousei);

            // オブジェクトのリストを作成
            var doc = XDocument.Load(KouseiFilePaths[0]);

            var kouseiInfo = doc.Element(TagConstants.TagNameDataRoot)!.Element(TagConstants.TagNameKouseiInfo);
            // ToList takes a snapshot of the elements, so calling Remove inside the loop does not
            // disturb the enumeration.
            foreach (var attachInfoElm in kouseiInfo!.Elements(TagConstants.TagNameAttachedDocAttrInfo).ToList())
            {
                // All three child elements must be present; a missing one makes Element return
                // null and reading Value then throws.
                if (attachInfoElm.Element("添付種別")!.Value.Equals(Constant.STRING_EMPTY) &&
                attachInfoElm.Element(TagConstants.TagNameAttachedDocName)!.Value.Equals(Constant.STRING_EMPTY) &&
                attachInfoElm.Element(TagConstants.TagNameAttachedDocFileName)!.Value.Equals(Constant.STRING_EMPTY))
                {
                    attachInfoElm.Remove();
                }
            }

            AppliCommonUtility.SaveXml(doc, KouseiFilePaths[0]);
            return new ReturnValues(Constant.NUMBER_ZERO, Constant.NUMBER_ZERO, string.Empty, string.Empty, null, null);
        }
        /// <summary>
        /// On success, returns the chosen certificate in listValues as (certificate, second tuple
        /// item); returns status 1 on cancel, signature error or issuer mismatch. signInfo supplies
        /// the CA name and the accepted issuers.
        /// </summary>
        private ReturnValues selectCertificateUI(SignCertificateInfoBean? signInfo = null)
        {
            var returnValues = new ReturnValues();
            // macOS・Android 以外なら通常の証明書選択UI
            if (!ShimMethods.IsMacOS()  && !ShimMethods.IsAndroid())
            {
                var certificateStoreAccessClass = new CertificateStoreAccessClass();
                // Null signInfo fields are passed to the store-access class as empty strings.
                returnValues = certificateStoreAccessClass.certificateStoreAccess(signInfo?.CaName ?? "", signInfo?.Issuer ?? "", signInfo?.IssuerOfTest ?? "");
                // Only a SignatureException cause is shown to the user and turned into status 1;
                // other errors are returned unchanged with procStatus ERROR.
                if (returnValues.procStatus == Constant.ERROR && returnValues.cause!.GetType() == typeof(SignatureException))
                {
                    webBrowser.InvokeScript("showNotificationDialog", returnValues.errorInfo);
                    FormeGovLogger.writeExceptionMessage("ClientApi", "selectCertificateUI", returnValues.cause);
                    returnValues.procStatus = 1;
                }
            }
            else
            {
                var certInfo = ShimMethods.CertSelectUI();
                if (certInfo.Item1 != null)
                {
                    // The issuer match is a substring test. For example, Issuer 'Test CA' accepts
                    // a certificate whose Issuer is 'CN=Test CA, O=Org'. Matching either the
                    // production issuer or the test issuer is enough.
                    bool isSuccessCert = string.IsNullOrEmpty(signInfo?.Issuer) == false && certInfo.Item1.Issuer.Contains(signInfo.Issuer);
                    bool isSuccessCertOfTest = string.IsNullOrEmpty(signInfo?.IssuerOfTest) == false && certInfo.Item1.Issuer.Contains(signInfo.IssuerOfTest);

                    // Both flags are false when signInfo is null, so the signInfo null test is
                    // what lets a selection with no issuer constraint through.
                    if (signInfo != null && !isSuccessCert && !isSuccessCertOfTest)
                    {
                        webBrowser.InvokeScript("showNotificationDialog", "設定された認証局以外の証明書が選択されました。");
                        return new ReturnValues(1, Constant.NUMBER_ZERO, "ISSUER_MISMATCH", "Issuer不一致", null, null);
                    }
                    var listValues = new ArrayList { certInfo.Item1, certInfo.Item2 };
                    returnValues = new ReturnValues(Constant.NUMBER_ZERO, Constant.NUMBER_ZERO, string.Empty, string.Empty, null, listValues);
                }
                else
                {
                    // A null certificate from the picker is treated as a cancel by the user, with
                    // status 1 and no list values.
                    returnValues = new ReturnValues(1, Constant.NUMBER_ZERO, string.Empty, string.Empty, null, null);
                }
            }
            return returnValues;
        }
        /// <summary>
        /// Level3-egcl-UserVerificationSelectCertificateUI（Level3-egcl-証明書選択処理）<br/>
        /// 証明書選択処理 。
        /// </summary>
        /// <param name="isAuth"></param>
        /// <returns></returns>
        private ReturnValues userVerificationSelectCertificateUI(bool isAuth)
        {
            // Only macOS takes the shim picker here; Android goes through the ID store-access
            // class, unlike in selectCertificateUI.
            var returnValues = new ReturnValues();
            // macOS 以外なら通常の証明書選択UI
            if (!ShimMethods.IsMacOS())
            {
                var certificateStoreAccessClass = new IDCertificateStoreAccessClass();
                // isAuth is passed through unchanged to whichever selector runs.
                returnValues = certificateStoreAccessClass.idCertificateStoreAccess(isAuth);
                // Same handling as selectCertificateUI: a SignatureException is shown, logged
                // under the name selectCertificateUI and turned into status 1.
                if (returnValues.procStatus == Constant.ERROR && returnValues.cause!.GetType() == typeof(SignatureException))
                {
                    webBrowser.InvokeScript("showNotificationDialog", returnValues.errorInfo);
                    FormeGovLogger.writeExceptionMessage("ClientApi", "selectCertificateUI", returnValues.cause);
                    returnValues.procStatus = 1;
                }

                return returnValues;
            }

            var certInfo = ShimMethods.CertSelectUIAuth(isAuth);
            if (certInfo.Item1 != null)
            {
                var listValues = new ArrayList { certInfo.Item1, certInfo.Item2 };
                returnValues = new ReturnValues(Constant.NUMBER_ZERO, Constant.NUMBER_ZERO, string.Empty, string.Empty, null, listValues);
            }
            else
            {
                // No certificate chosen gives a non-success status with no list values.
                returnValues = new ReturnValues(Constant.NUMBER_ZERO + 1, Constant.NUMBER_ZERO, string.Empty, string.Empty, null, null);
            }
            return returnValues;
        }
        /// <summary>
        /// Level3-egcl-XMLDataAppli（Level3-egcl-XMLデータ取扱い処理）<br/>
        /// 利用者識別情報と利用者電子署名を取得API
        /// <param name="lastName"></param>
        /// <param name="firstName"></param>
        /// <param name="birthdate"></param>
        /// <param name="yearNo"></param>
        /// <param name="uniqueKey"></param>
        /// <param name="individualAuthenticatedFlag"></param>
        /// <param name="keycloakId"></param>
        /// <returns></returns>
        /// </summary>
        public int F3egclXMLDataAppli_userVerificationSignAndSave(string lastName, string firstName, string birthdate, string yearNo, string uniqueKey, string individualAuthenticatedFlag, string keycloakId)
        {
            // Each public F3egcl entry point has the same shape. It writes a start log, hands the
            // work to ActionAppli as a delegate and returns its int, and writes the end log in
            // finally so the end log appears even when ActionAppli throws.
            FormeGovLogger.writeStartInfo(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod()!.Name);

            try
            {
                return ActionAppli(() =>
                {
                    Debug.WriteLine("ClientApi#F3egclXMLDataAppli_userVerificationSignAndSave called.");
                    // yearNo is passed third and birthdate fourth, the reverse of this method's
                    // own parameter order.
                    return userVerificationSignAndSave(lastName, firstName, yearNo, birthdate);
                });
            }
            finally
            {
                FormeGovLogger.writeEndInfo(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod()!.Name);

            }
        }

        /// <summary>
        /// マイナポータル用　証明書選択処理
        /// </summary>
        /// <returns></returns>
        public int F3egclXMLDataAppli_SelectCertificateUI()
        {

            FormeGovLogger.writeStartInfo(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod()!.Name);

            try
            {
                // Passes the existing selectCertificateUIAction delegate instead of a lambda.
                return ActionAppli(selectCertificateUIAction);
            }
            finally
            {
                FormeGovLogger.writeEndInfo(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod()!.Name);

            }
        }
        /// <summary>
        /// Level3-egcl-SignatureAppli
        ///（Level3-egcl-署名処理API）<br/>
        ///　URL存在チェックAPI
        /// <param name="Url"></param>
        /// </summary>
        public int F3egclSignatureAppli_UrlExistsCheck(string Url)
        {
            FormeGovLogger.writeStartInfo(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod()!.Name);

            try
            {
                return ActionAppli(() =>
                {
                    Debug.WriteLine("ClientApi#F3egclSignatureAppli_UrlExistsCheck called.");
                    return UrlExistsCheck(Url);
                });
            }
            finally
            {
                FormeGovLogger.writeEndInfo(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod()!.Name);

            }
        }
        /// <summary>
        /// ///F3egclFileManageAppli
        ///（Level3-egcl-ファイル取扱い）<br/>
        ///　添付リストの初期化<br/>
        ///変数宣言<br/>
        ///処理フロー開始<br/>
        ///イベントハンドラにて、添付文書ファイル名(及び頭文字)確定リストのオブジェクト生成<br/>
        ///戻り値= 1<br/>
        ///以上<br/>
        ///処理フロー終了<br/>
        /// </summary>
        /// <returns></returns>
        public int F3egclFileManageAppli_initAttachList()
        {
            FormeGovLogger.writeStartInfo(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod()!.Name);

            try
            {

                    // 添付文聞ファイル名（及び頭文字）確定リスト、の初期化

                    attachDoneFileNameList = [];

                    return 1;
            }
            finally
            {
                FormeGovLogger.writeEndInfo(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod()!.Name);

            }
        }

        /// <summary>
        ///Level3-egcl-InitAppli
        ///（Level3-egcl-画面・処理初期化処理）<br/>
        ///　初期化処理（作成中工程で使用）<br/>
        ///変数宣言<br/>
        ///処理フロー開始<br/>
        ///パラメータ情報を設定<br/>
        ///識別子生成処理<br/>
        ///フォーム定義情報取得処理<br/>
        ///画面（応答状態取得）<br/>
        ///状態＝「申請中」の場合<br/>
        ///作成中工程での状態を状態＝「未申請」に設定する<br/>
        ///添付文書編集リストの初期化<br/>
        ///（初期化開始）エラー情報を初期化<br/>
        ///作成中工程処理実施しないため、何もしない<br/>
        ///（初期化終了）エラー情報を初期化<br/>
        ///以上<br/>
        ///この手続き申請の応答状態の初期化<br/>
        ///正常終了<br/>
        ///戻り値= 0<br/>
        ///以上<br/>
        ///処理フロー終了<br/>
        ///
        /// </summary>
        /// <param name="controlType"></param>
        /// <param name="procType"></param>
        /// <param name="identifier"></param>
        /// <param name="procId"></param>
        /// <param name="procFabFormFileName"></param>
        /// <param name="applyFormProcId"></param>
        /// <param name="applyFormFileName"></param>
        /// <param name="applyFormFileNameListStr"></param>
        /// <param name="tagMappingFileName"></param>
        /// <param name="appliListStr"></param>
        /// <param name="addSignFlag"></param>
        /// <param name="addFormProcIdListStr"></param>
        /// <param name="deleteFormProcIdListStr"></param>
        /// <returns></returns>
        ///
        public int F3egclInitAppli_initAppliPartSignGroup(string controlType, string procType, string identifier, string procId, string procFabFormFileName, string applyFormProcId, string applyFormFileName, string applyFormFileNameListStr, string tagMappingFileName, string appliListStr, string addSignFlag, string addFormProcIdListStr, string deleteFormProcIdListStr)
        {

            FormeGovLogger.writeStartInfo(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod()!.Name);

            // Logs each parameter value with its name in brackets before the work runs.
            FormeGovLogger.writeInfoMessage($"Call F3egclInitAppli_initAppliPartSignGroup [controlType]{controlType} [procType]{procType} [identifier]{identifier} " +
            $"[procId]{procId} [procFabFormFileName]{procFabFormFileName} [applyFormProcId]{applyFormProcId} [applyFormFileName]{applyFormFileName} " +
            $"[applyFormFileNameListStr]{applyFormFileNameListStr} [tagMappingFileName]{tagMappingFileName} [appliListStr]{appliListStr} " +
            $"[addSignFlag]{addSignFlag} [addFormProcIdListStr]{addFormProcIdListStr} [deleteFormProcIdListStr]{deleteFormProcIdListStr}"
            );
            try
            {
                // initAppliPartSignGroup takes its arguments in a different order from this
                // method, beginning with addSignFlag and appliListStr. Keep the two lists aligned
                // when editing either one.
                return ActionAppli(() => initAppliPartSignGroup(addSignFlag, appliListStr, procType, controlType, identifier, procId, procFabFormFileName, applyFormFileNameListStr, applyFormProcId, applyFormFileName, addFormProcIdListStr, deleteFormProcIdListStr));
            }
            finally
            {
                FormeGovLogger.writeEndInfo(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod()!.Name);

            }
        }

        /// <summary>
        ///Level3-egcl-InitAppli
        ///（Level3-egcl-画面・処理初期化処理）<br/>
        ///　活動量計ログイン再試行画面初期化API<br/>
        ///変数宣言<br/>
        ///処理フロー開始<br/>
        ///処理開始<br/>
        ///以上<br/>
        ///書き込みバッファを初期化する<br/>
        ///利用者の識別情報ファイルのデータ取得に通信不可エラーが発生した場合<br/>
        ///SampleAPIClassのウィンドウを閉じる<br/>
        ///正常終了<br/>
        ///戻り値＝0<br/>
        ///以上<br/>
        ///処理フロー終了<br />
        /// </summary>
        /// <param name="url">url</param>
        /// <returns></returns>
        public int F3egclInitAppli_restartLogin(string url)
        {
            FormeGovLogger.writeStartInfo(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod()!.Name);

            try
            {
                return ActionAppli(() =>
                {
                    Debug.WriteLine("ClientApi#F3egclInitAppli_restartLogin called.");
                    return restartLogin(url);
                });
            }
            finally
            {
                FormeGovLogger.writeEndInfo(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod()!.Name);
            }
        }

        /// <summary>
        /// Level3-egcl-FileManageAppli
        ///（Level3-egcl-ファイル取扱い）<br/>
        ///　添付書類属性部分署名グループ添付属性情報出力API<br/>
        ///変数宣言<br/>
        ///処理フロー開始<br/>
        ///イベントハンドラにて、パラメータ手続き申請と状態情報の取得。<br/>
        ///（バリエーション）工程１（自身の構成）<br/>
        ///（バリエーション）工程２（構成情報ファイルへ添付属性）<br/>
        ///３）状態情報_構成情報を「申請済み」とする<br/>
        ///４）状態情報_レジューム、_フォーム作成開始、_構成情報作成終了<br/>
        ///XMLデータ保存API<br/>
        ///（バリエーション）工程３（デバック起動中はstatesXmlを更新する）<br/>
        ///以上<br/>
        ///正常終了<br/>
        ///戻り値＝ 1<br/>
        ///以上<br/>
        ///処理フロー終了<br />
        /// </summary>
        /// <param name="identifier">識別子</param>
        /// <param name="fabFormProcId">作成するフォーム手続き識別名称</param>
        /// <param name="fabFormFileName">作成するフォーム手続き識別名称の記入例ファイル名称（拡張子あり）</param>
        public int F3egclFileManageAppli_AppendAttachedAttributePartSignGroup(string identifier, string fabFormProcId, string fabFormFileName, string attachedLastIndex)
        {
            FormeGovLogger.writeStartInfo(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod()!.Name);

            try
            {
                return ActionAppli(() =>
                {
                    Debug.WriteLine("ClientApi#F3egclFileManageAppli_AppendAttachedAttributePartSignGroup called.");
                    // Arguments pass through to appendAttachedAttributePartSignGroup in the same
                    // order as received.
                    return appendAttachedAttributePartSignGroup(identifier, fabFormProcId, fabFormFileName, attachedLastIndex);
                });
            }
            finally
            {
                FormeGovLogger.writeEndInfo(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod()!.Name);

            }
        }

        /// <summary>
        /// F3egclFileManageAppli_AppendAttachedAttributePartSignForGroupApply
        ///　添付書類属性部分署名グループ申請添付属性情報出力API
        /// </summary>
        ///変数宣言<br/>
        ///処理フロー開始<br/>
        ///イベントハンドラにて、パラメータ手続き申請と状態情報の取得。<br/>
        ///（バリエーション）工程１（自身の構成）<br/>
        ///（バリエーション）工程２（構成情報ファイルへ添付属性）<br/>
        ///３）状態情報_構成情報を「申請済み」とする<br/>
        ///識別子を設定して手続申請画面.xmlデータを取得<br/>
        ///識別子を設定して手続一時保存.xmlデータを取得<br/>
        ///４）状態情報_レジューム、_フォーム作成開始、_構成情報作成終了<br/>
        ///XMLデータ保存API<br/>
        ///（バリエーション）工程３（デバック起動中はstatesXmlを更新する）<br/>
        ///以上<br/>
        ///正常終了<br/>
        ///戻り値= 1<br/>
        ///以上<br/>
        ///処理フロー終了<br/>
        /// <param name="identifier">識別子</param>
        /// <param name="procId">この申請手続きの識別名称</param>
        public int F3egclFileManageAppli_AppendAttachedAttributePartSignForGroupApply(string identifier, string procId, string attachedLastIndex)
        {

            FormeGovLogger.writeStartInfo(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod()!.Name);

            try
            {
                return ActionAppli(() =>
                {
                    Debug.WriteLine("ClientApi#F3egclFileManageAppli_AppendAttachedAttributePartSignForGroupApply called.");
                    // attachedLastIndex is passed before procId, the reverse of this method's
                    // parameter order.
                    return appendAttachedAttributePartSignForGroupApply(identifier, attachedLastIndex, procId);
                });
            }
            finally
            {
                FormeGovLogger.writeEndInfo(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod()!.Name);

            }
        }
    }
}
