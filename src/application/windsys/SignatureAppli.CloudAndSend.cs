/*
 * Packages application data and sends it to the server, and also handles the cloud save and delete
 * calls. For a cloud save, an existing archive is posted as one body, with its name as a Base64
 * encoded-word header and an optional password header, and it is deleted locally whatever the
 * outcome; the delete call names server temp data by identifier. Sending checks the arguments,
 * then calls initialize to set workFolderPath, which the tmp.zip path depends on. createSendfile
 * stores the per-ID file lists in the sendMap field, which SendHttpRequest reads to zip and post
 * the archive in chunks. Result strings become FormApplicationException codes, which sendAppliData
 * maps to ReturnValues statuses; the copy helpers rebuild a working folder from its config file.
 */
using System;
using System.Net;
using zentaLio.application.common;
using System.IO.Compression;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml;

namespace zentaLio.application.windsys
{
    /// [機 能] 添付書類の送信を行う。
    /// [解 説] 申請データを圧縮し送信する。
    ///
    /// [備 考] なし
    public sealed partial class SignatureAppli : AbstractAppli
    {
        /// <summary>
        ///  クラウドIDを削除する
        /// </summary>
        /// <param name="identifierName">クラウドID</param>
        public void deleteCloudTempData(string identifierName)
        {
            // The server receives the identifier with ".zip.enc" appended, the name saveTempData sent. For
            // example, "abc" is sent as "abc.zip.enc", then Base64-encoded into an encoded-word.
            string[] sendArgs = new string[2];
            sendArgs[0] = identifierName;
            sendArgs[1] = ".zip.enc";

            string pathReq = "/cloud-data/delete-tempdata";
            // setCodeBase must run before getCodeBase so that the URI base is ClientApi.codeBase;
            // the request path then goes under the virtual path returned by getVirtualPath(false).
            setCodeBase(ClientApi.codeBase);
            Uri sendUrl = new Uri(getCodeBase(), getVirtualPath(false) + pathReq);
            string method = "POST";
            string contentType = "application/x-www-form-urlencoded";
            // ProxyUtil is built from the class's webBrowser, not from a parameter, and it creates
            // the configured HttpWebRequest for this URL.
            ProxyUtil p = new ProxyUtil(webBrowser);
            HttpWebRequest sendconnection = p.getHttpWebRequest(sendUrl, method, contentType);

            Encoding utf8enc = System.Text.Encoding.UTF8;
            string encZipName = Convert.ToBase64String(utf8enc.GetBytes(
                string.Join(string.Empty, sendArgs)));

           // The MIME encoded-word form keeps the header value ASCII even when the identifier
           // holds non-ASCII characters; the server must decode the Base64 part to get the name
           // back.
           sendconnection.Headers.Add("zipName", "=?utf-8?B?" + encZipName + "?=");

            //レスポンスの取得
            HttpWebResponse wr = (HttpWebResponse)AppliCommonUtility.GetResponseWithLog(sendconnection, nameof(this.deleteCloudTempData));

        }

        /// <summary>保存処理(クラウド版用）
        /// </summary>
        /// <param name="targetFolderPath">生成元ファイルパス</param>
        /// <param name="saveFolderPath">保存先ファイルパス</param>
        /// <param name="saveFileName">保存ファイル名</param>
        /// <param name="password">保存ファイルパスワード</param>
        /// <param name="webBrowser">Web ブラウザインスタンス</param>
        /// <returns>ValueObject</returns>
        private async Task<ReturnValues> chkSaveCloudData(string targetFolderPath, string saveFolderPath, string saveFileName, string password, IWebBrowserEx webBrowser)
        {
            // Turns the outcome of saveCloudData into a ReturnValues instead of letting it throw:
            // success gives status 0 with empty texts, and any exception gives status -1, "FATAL"
            // and a message meant for the user.
            try
            {
                // The archive at saveFolderPath/saveFileName must already exist, because this
                // method does not create it; if it is missing, the read in saveCloudData throws
                // and the catch below reports the failure.
                await saveCloudData(targetFolderPath, saveFolderPath, saveFileName, password, webBrowser).ConfigureAwait(false);
                return new ReturnValues(0, 0, string.Empty, string.Empty, null);
            }
            catch (Exception ex)
            {
                // Every failure uses the same error code and log code, so the cause can only be
                // told apart through errorMessage and the wrapped exception.
                int errorCode = 9999;
                string logCode = "044";

                //ユーザー側のエラー表示内容を取得してreturn
                string errorMessage = getCloudSaveErrorMessage(ex);

                FormApplicationException fae = new FormApplicationException(errorCode, new string[] { "saveFileName:" + saveFileName, "message:" + errorMessage }, CLASS_NO, logCode, ex, nameof(this.chkSaveCloudData));

                return new ReturnValues(-1, 0, "FATAL", errorMessage, fae);
            }
            finally
            {
                // Runs after success and failure alike, so the local archive is removed once the
                // upload attempt ends, and a failed save must build the archive again before a
                // retry.
                string path = Path.Combine(saveFolderPath, saveFileName);
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
        }


        /// <summary>クラウド保存エラーメッセージ取得
        /// </summary>
        /// <param name="ex">Exceptionインスタンス</param>
        /// <returns>エラーメッセージ</returns>
        private string getCloudSaveErrorMessage(Exception ex)
        {
            // クラウド送信で例外ステータスは使われていないので、レスポンス内容にエラーを格納している
            // WebExceptionでなければ return ex.Message;
            if (ex is not WebException webEx) return ex.Message;

            // WebExceptionからHttpWebResponseを取得
            if (webEx.Response is not HttpWebResponse httpResponse) return ex.Message;

            // Reads the error body the server sent. Example: a WebException for an HTTP 500 with
            // the body "quota exceeded" returns "quota exceeded", while a timeout has no Response
            // and returns ex.Message from the check above.
            try
            {
                using (Stream stream = httpResponse.GetResponseStream())
                {
                    // With no response stream there is nothing to read, so the exception's own
                    // message is used.
                    if (stream == null) return ex.Message;

                    using (StreamReader streamReader = new StreamReader(stream))
                    {
                        string responseText = streamReader.ReadToEnd();
                        // An empty or whitespace-only body is not a useful message, so the code
                        // falls through to ex.Message.
                        if (!string.IsNullOrWhiteSpace(responseText))
                        {
                            return responseText;
                        }
                    }
                }
            }
            catch
            {
                // レスポンスの取得中にエラーが発生した場合は、元の例外メッセージを返す
            }

            // Reached when the body was blank or when reading it threw an error that the empty
            // catch swallowed.
            return ex.Message;
        }

        /// <summary>クラウド用一時ファイルをZIP圧縮して保存する
        /// </summary>
        /// <param name="targetFolderPath">生成元ファイルパス</param>
        /// <param name="saveFolderPath">保存先ファイルパス</param>
        /// <param name="saveFileName">保存ファイル名</param>
        /// <param name="password">保存ファイルパスワード</param>
        private void makeZipCloudData(string targetFolderPath, string saveFolderPath, string saveFileName, string password, IWebBrowserEx webBrowser)
        {
            // Removes an old archive of the same name first, so fileZip writes a new file instead
            // of meeting an existing one.
            if (File.Exists(Path.Combine(saveFolderPath, saveFileName)))
            {
                File.Delete(Path.Combine(saveFolderPath, saveFileName));
            }

            FileZipClass zipClass = new FileZipClass();
            ReturnValues o = zipClass.fileZip(targetFolderPath, saveFolderPath, saveFileName, string.Empty);
            // Any nonzero procStatus is turned into an IOException, so callers see a single
            // exception type for zip failures.
            if (o.procStatus != 0)
            {
                throw new IOException("ファイル圧縮に失敗しました。");
            }
        }

        /// <summary> クラウド用一時ファイルをZIP圧縮して保存する
        /// </summary>
        /// <param name="targetFolderPath">生成元ファイルパス</param>
        /// <param name="saveFolderPath">保存先ファイルパス</param>
        /// <param name="saveFileName">保存ファイル名</param>
        /// <param name="password">保存ファイルパスワード</param>
        private async Task saveCloudData(string targetFolderPath, string saveFolderPath, string saveFileName, string password, IWebBrowserEx webBrowser)
        {
            // This request goes under the fixed "/recept" prefix, not under getVirtualPath(false)
            // as in deleteCloudTempData.
            string pathReq = "/cloud-data/save-savedata";
            setCodeBase(ClientApi.codeBase);
            Uri sendUrl = new Uri(getCodeBase(), "/recept" + pathReq);
            string method = "POST";
            string contentType = "application/octet-stream";
            ProxyUtil p = new ProxyUtil(webBrowser);
            var httpReq = p.getHttpWebRequest(sendUrl, method, contentType);
            // The name is sent exactly as saveFileName, with no suffix added, encoded in the same
            // encoded-word form as in deleteCloudTempData.
            string encZipName = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(
                saveFileName));
            httpReq.Headers.Add("zipName", "=?utf-8?B?" + encZipName + "?=");
            // HttpWebRequest.Timeout is in milliseconds, so 300000 allows five minutes for a large
            // archive.
            httpReq.Timeout = 300000;
            // The zipPassword header is added only for a non-empty password; a null or "" password
            // sends no such header at all.
            if (!string.IsNullOrEmpty(password))
            {
                httpReq.Headers.Add("zipPassword", password);
            }
            // The whole archive is read into memory and written as one request body, unlike
            // sendAppliData, which splits its data into chunks.
            byte[] buffer = await File.ReadAllBytesAsync(Path.Combine(saveFolderPath, saveFileName)).ConfigureAwait(false);
            using (Stream stream = httpReq.GetRequestStream())
            {
                stream.Write(buffer, 0, buffer.Length);
            }
            // The response is not inspected here, so failure reaches chkSaveCloudData only as an
            // exception.
            HttpWebResponse response = (HttpWebResponse)AppliCommonUtility.GetResponseWithLog(httpReq, nameof(this.saveCloudData));

            return;
        }

        /// <summary>申請データをコピーする
        /// ※既に存在する一時領域内のファイルは削除しておく必要あり
        /// </summary>
        /// <param name="confInfoName">コンフィグファイル名</param>
        /// <param name="destFolderName">コピー先一時領域パス</param>
        /// <param name="srcFolderName">コピー元一時領域パス</param>
        private void copyAppliData(string srcFolderPath, string destFolderPath, string confInfoName)
        {
            // Precondition from the summary: files already in the destination must be deleted
            // beforehand. The config is parsed first because its form and attachment lists decide
            // which other files are copied.
            FormeGovLogger.writeStartMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            // Declared outside the try so the catch for a bad document can report the config path;
            // it stays null if the failure comes before the path is joined.
            string confFilePath = null;
            try
            {

                // コンフィグファイルの取得
                confFilePath = Path.Combine(srcFolderPath, confInfoName);
                // The parsed document is used twice, once to build ConfInfoFile and once to look
                // up the config's own stylesheet.
                XmlDocument idom = parseConfInfo(confFilePath);
                ConfInfoFile confInfoFile = new ConfInfoFile(idom);

                // 一時領域にディレクトリを生成
                createFolder(destFolderPath);

                // 一時領域のbaseProcNameフォルダにコンフィグファイルのコピー
                copyConfInfoFile(srcFolderPath, destFolderPath, confInfoName);

                // スタイルシートのコピー
                // 一時領域のbaseProcNameフォルダにスタイルシートファイルのコピー
                string styleSheetName = OperateDocument.getStyleSheet(idom);
                // A missing stylesheet makes copyStyleSheet throw code 2005 with the source path,
                // before any form or attachment is copied.
                copyStyleSheet(srcFolderPath, destFolderPath, styleSheetName);

                // 申請書ファイルのリストを取得
                ArrayList appliList = confInfoFile.getAppliFilenameList();
                // A null list means the config lists no forms, so the form copy is skipped.
                if (appliList != null)
                {
                    copyAppliFile(srcFolderPath, destFolderPath, appliList);
                }

                // 添付書類ファイルのリストを取得
                ArrayList attFiles = confInfoFile.getAttachedFilenameList();
                if (attFiles != null)
                {
                    // The type list is read only when names exist; copyAttachedFile pairs the two
                    // lists by index.
                    ArrayList attTypes = confInfoFile.getAttachedTypeList();
                    copyAttachedFile(srcFolderPath, destFolderPath, attFiles, attTypes);
                }
            }
            catch (UnauthorizedAccessException uae)
            {
                // Access-denied and I/O failures share ATTACHED_COPY_IO_ERROR and differ only by
                // log code, while a security failure below maps to 9999.
                string errorInfo1 = "message:" + uae.Message;
                string logCode = "206";
                throw new FormApplicationException(ATTACHED_COPY_IO_ERROR, errorInfo1, CLASS_NO, logCode, uae);
            }
            catch (System.Security.SecurityException se)
            {
                string errorInfo2 = "message:" + se.Message;
                string logCode = "207";
                throw new FormApplicationException(9999, errorInfo2, CLASS_NO, logCode, se);
            }
            catch (IOException ioe)
            {
                string errorInfo3 = "message:" + ioe.Message;
                string logCode = "208";
                throw new FormApplicationException(ATTACHED_COPY_IO_ERROR, errorInfo3, CLASS_NO, logCode, ioe);
            }
            catch (FormIllegalDocumentException fide)
            {
                // One StringBuilder fills both entries; Clear between them keeps the message from
                // carrying the file path prefix.
                StringBuilder errInfo = new StringBuilder();
                string[] errorInfo4 = new string[2];
                errorInfo4[0] = errInfo.Append("filePath:").Append(confFilePath).ToString();
                errInfo.Clear();
                errorInfo4[1] = errInfo.Append("message:").Append(fide.Message).ToString();
                string logCode = "038";
                throw new FormApplicationException(3001, errorInfo4, CLASS_NO, logCode, fide, nameof(this.copyAppliData));
            }
            catch (FormNotExpectedElementException fnee)
            {
                // 通常は有り得ないエラー
                StringBuilder errInfo = new StringBuilder();
                string[] errorInfo5 = new string[2];
                errorInfo5[0] = errInfo.Append("filePath:").Append(confFilePath).ToString();
                errInfo.Clear();
                errorInfo5[1] = errInfo.Append("message:").Append(fnee.Message).ToString();
                string logCode = "039";
                throw new FormApplicationException(3002, errorInfo5, CLASS_NO, logCode, fnee, nameof(this.copyAppliData));
            }
            finally
            {
                // The end log is written on both the success path and the throw path.
                FormeGovLogger.writeEndMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            }
        }


        /// <summary>コンフィグファイルのコピー
        /// </summary>
        /// <param name="srcFolderPath">コピー元一時領域パス</param>
        /// <param name="destFolderPath">コピー先一時領域パス</param>
        /// <param name="confInfoName">コンフィグファイル名</param>
        private void copyConfInfoFile(string srcFolderPath, string destFolderPath, string confInfoName)
        {
            string srcPath = Path.Combine(srcFolderPath, confInfoName);
            string destPath = Path.Combine(destFolderPath, confInfoName);
            copyFile(srcPath, destPath);
        }

        /// <summary>スタイルシートのコピー
        /// </summary>
        /// <param name="srcFolderPath">コピー元一時領域パス</param>
        /// <param name="destFolderPath">コピー先一時領域パス</param>
        /// <param name="styleSheetName">スタイルシート名</param>
        private void copyStyleSheet(string srcFolderPath, string destFolderPath, string styleSheetName)
        {
            string srcPath = Path.Combine(srcFolderPath, styleSheetName);
            // Existence is checked first so that a missing stylesheet is reported as code 2005
            // with its path, rather than as an error from the copy.
            if (!isExists(srcPath))
            {
                string errminfo = new StringBuilder().Append("filePath:").Append(srcPath).ToString();
                string logMsg = "040";
                throw new FormApplicationException(2005, errminfo, CLASS_NO, logMsg);
            }
            string destPath = Path.Combine(destFolderPath, styleSheetName);
            copyFile(srcPath, destPath);
        }

        /// <summary>申請書ファイルのコピー
        /// </summary>
        /// <param name="srcFolderPath">コピー元一時領域パス</param>
        /// <param name="destFolderPath">コピー先一時領域パス</param>
        /// <param name="appliFileNames">申請書ファイル名リスト</param>
        private void copyAppliFile(string srcFolderPath, string destFolderPath, ArrayList appliFilenames)
        {
            // Each form can name its own stylesheet, so a stylesheet shared by several forms is
            // copied once for each of them.
            for (int i = 0, n = appliFilenames.Count; i < n; i++)
            {
                string appliFilename = (string)appliFilenames[i];
                // Null entries in the list are skipped without any error.
                if (appliFilename != null)
                {
                    // Declared inside the loop so each catch reports the form that failed, not an
                    // earlier one.
                    string filePath = null;
                    try
                    {

                        // 申請書ファイルに影響しているスタイルシートの取得
                        filePath = Path.Combine(srcFolderPath, appliFilename);
                        XmlDocument appliDom = parseAppliFile(filePath);
                        string styleSheetName = OperateDocument.getStyleSheet(appliDom);

                        // 一時領域にスタイルシートファイルのコピー
                        copyStyleSheet(srcFolderPath, destFolderPath, styleSheetName);

                        // 一時領域に申請書ファイルのコピー
                        string destPath = Path.Combine(destFolderPath, appliFilename);
                        copyFile(filePath, destPath);

                    }
                    catch (FormIllegalDocumentException fide)
                    {
                        StringBuilder errInfo = new StringBuilder();
                        string[] errorInfo = new string[2];
                        errorInfo[0] = errInfo.Append("filePath:").Append(filePath).ToString();
                        errInfo.Clear();
                        errorInfo[1] = errInfo.Append("message:").Append(fide.Message).ToString();
                        string logCode = "041";
                        throw new FormApplicationException(3003, errorInfo, CLASS_NO, logCode, fide, nameof(this.copyAppliFile));
                    }
                    catch (FormNotExpectedElementException fnee)
                    {
                        // 通常は有り得ないエラー
                        StringBuilder errInfo = new StringBuilder();
                        string[] errorInfo = new string[2];
                        errorInfo[0] = errInfo.Append("filePath:").Append(filePath).ToString();
                        errInfo.Clear();
                        errorInfo[1] = errInfo.Append("message:").Append(fnee.Message).ToString();
                        string logCode = "042";
                        throw new FormApplicationException(3004, errorInfo, CLASS_NO, logCode, fnee, nameof(this.copyAppliFile));
                    }
                }
            }
        }

        /// <summary>添付書類ファイルのコピー
        /// </summary>
        /// <param name="srcFolderPath">コピー元一時領域パス</param>
        /// <param name="destFolderPath">コピー先一時領域パス</param>
        /// <param name="attachedFilenames">添付書類ファイル名リスト</param>
        /// <param name="attachedTypes">添付書類区分リスト</param>
        private void copyAttachedFile(string srcFolderPath, string destFolderPath, ArrayList attachedFiles, ArrayList attachedTypes)
        {
            // The loop runs over the count of attachedFiles and reads attachedTypes at the same
            // index, so the type list must have at least as many entries as the name list.
            for (int i = 0, n = attachedFiles.Count; i < n; i++)
            {
                string type = (string)attachedTypes[i];
                // 添付書類のみ送信する（要約書、参照書類は送信しない）
                const string TAG_ATTACHE_TYPE = "添付";
                // Only entries whose type equals this literal are copied; other types are skipped
                // without any existence check.
                if (TAG_ATTACHE_TYPE.Equals(type))
                {
                    string attFile = (string)attachedFiles[i];
                    if (attFile != null)
                    {
                        // 添付する添付書類の実在チェック
                        string srcPath = Path.Combine(srcFolderPath, attFile);	// コピー元
                        // A listed attachment that is missing stops the whole copy with code 2006,
                        // and files copied before it stay in the destination.
                        if (!isExists(srcPath))
                        {
                            string errminfo = new StringBuilder().Append("filePath:").Append(srcPath).ToString();
                            const string logMsg = "043";
                            throw new FormApplicationException(2006, errminfo, CLASS_NO, logMsg);
                        }
                        string destPath = Path.Combine(destFolderPath, attFile);	// コピー先
                        copyFile(srcPath, destPath);
                    }
                }
            }
        }

        /// <summary>申請データを送信する。
        /// </summary>
        /// <param name="identifier">送信領域を一意に特定する識別子</param>
        /// <param name="sendProcIdList">送信するプロパティセット数と申請書プロパティセットＩＤの配列</param>
        /// <param name="confInfoName">コンフィグファイル名</param>
        /// <param name="divSize">送信時の分割データサイズ（バイト）</param>
        /// <param name="preSendFlag">仮送信の時はtrue</param>
        /// <param name="saveFlag">電子署名データ保存時はtrue</param>
        /// <returns>ValueObject</returns>
        public ReturnValues sendAppliData(string identifier, List<string> sendProcIdList,
            string confInfoName, int divSize, bool preSendFlag, bool saveFlag)
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            StringBuilder sb = new StringBuilder();
            FormeGovLogger.writeDebugMessage(sb.Append(" sendProcNameList :").Append(sendProcIdList).ToString());
            sb.Clear();
            FormeGovLogger.writeDebugMessage(sb.Append(" confInfoName     :").Append(confInfoName).ToString());

            // The checks run in a fixed order: empty list, duplicate IDs, empty config name,
            // invalid file name, then empty identifier. The first check that fails returns status
            // -1 with the exception inside the ReturnValues instead of throwing it.
            try
            {
                // 引数チェック（空文字列、重複申請書プロパティセットＩＤが指定されると即終了）
                if (sendProcIdList == null || sendProcIdList.Count == 0)
                {
                    // 送信の申請書プロパティセットＩＤの配列が未設定の場合
                    string errminfo = "sendProcNameList:null";
                    string logMsg = "064";
                    return new ReturnValues(-1, 0, "FATAL", string.Empty,
                        new FormApplicationException(4001, errminfo, CLASS_NO, logMsg));
                }
                // A non-empty result means at least one ID appears more than once, and that result
                // is logged with code 4007.
                string duplicatedProcId = AppliCommon.getDuplications(sendProcIdList);
                if (!string.IsNullOrEmpty(duplicatedProcId))
                {
                    sb.Clear();
                    string errminfo = sb.Append("sendProcNameList:").Append(duplicatedProcId).ToString();
                    string logMsg = "065";
                    return new ReturnValues(-1, 0, "FATAL", string.Empty,
                        new FormApplicationException(4007, errminfo, CLASS_NO, logMsg));
                }
                if (string.IsNullOrEmpty(confInfoName))
                {
                    // コンフィグファイル名が未設定の場合
                    string errminfo = "confInfoName:null";
                    string logMsg = "048";
                    return new ReturnValues(-1, 0, "FATAL", string.Empty,
                        new FormApplicationException(4001, errminfo, CLASS_NO, logMsg));
                }
                // isFilename rejects names that cannot be used as file names, which keeps the
                // config name from being joined onto working folders as anything other than a
                // plain name.
                if (!AppliCommon.isFilename(confInfoName))
                {
                    // ファイル名として無効な文字が含まれているので以下問題
                    sb.Clear();
                    string errminfo = sb.Append("confInfoName:").Append(confInfoName).ToString();
                    string logMsg = "049";
                    return new ReturnValues(-1, 0, "FATAL", string.Empty,
                        new FormApplicationException(4006, errminfo, CLASS_NO, logMsg));
                }
                if (string.IsNullOrEmpty(identifier))
                {
                    // 送信領域を一意に特定する識別子が未設定の場合
                    string errminfo = "identifier:null";
                    string logMsg = "051";
                    return new ReturnValues(-1, 0, "FATAL", string.Empty,
                        new FormApplicationException(1007, errminfo, CLASS_NO, logMsg));
                }

                // 送信申請書リストを配列へ
                string[] argEndIDs = new string[sendProcIdList.Count];
                // initialize must run before sending because it sets workFolderPath, and the
                // tmp.zip path is built from it in both compressTransmittingData and the cleanup
                // in sendAppliDataFile.
                sendProcIdList.CopyTo(argEndIDs, 0);
                initialize(identifier, argEndIDs);
                // 申請データを送信
                sendAppliDataFile(identifier, argEndIDs, confInfoName, divSize, preSendFlag, saveFlag);
                return new ReturnValues(0, 0, string.Empty, string.Empty, null);

            }
            catch (FormApplicationException fae)
            {
                // Error codes map to statuses: 0 gives -1 with 9999; 4101 gives status 2 with null
                // texts; 5018, 6000 and 5019 give status 1 with a fixed message and no exception;
                // any other code gives -1 with that code.
                if (fae.getErrorCode() == 0)
                {
                    return new ReturnValues(-1, 9999, "FATAL", fae.Message, fae);
                }
                else if (fae.getErrorCode() == 4101)
                {
                    return new ReturnValues(2, fae.getErrorCode(), null, null, fae);
                }
                else if (fae.getErrorCode() == 5018)
                {

                    // sendAppliDataFile stores errorInfo[1] as "result:" plus the support ID.
                    // Example: "result:ABC123" becomes "ABC123", which is then placed at the end
                    // of the message.
                    string sendWarnMessage = fae.getErrorInfo()[1].Replace("result:", "");

                    // e-Govのエラーメッセージを編集
                    return new ReturnValues(1, fae.getErrorCode(), "FATAL", "申請データの送信に失敗しました。\ne-Gov利用者サポートデスクまで以下のメッセージをお知らせください。\n\nYour support ID is: " + sendWarnMessage, null);
                }
                else if (fae.getErrorCode() == 6000)
                {
                    // プロキシ認証ダイアログがキャンセルされた場合
                    return new ReturnValues(1, 0, "FATAL", "プロキシ認証がキャンセルされました。", null);
                }
                else if (fae.getErrorCode() == 5019)
                {
                    // サーバーからエラーが返ってきた場合
                    return new ReturnValues(1, fae.getErrorCode(), "FATAL", "申請データの確認中にエラーが発生しました。\nしばらく時間をおいてから再度お試しください。", null);
                }
                else
                {
                    return new ReturnValues(-1, fae.getErrorCode(), "FATAL", fae.Message, fae);
                }
            }
            catch (System.Security.SecurityException se)
            {
                // Here the ReturnValues error code is 0, while the wrapped exception carries 9999.
                string errminfo = "message:" + se.Message;
                string logMsg = "209";
                return new ReturnValues(-1, 0, "FATAL", string.Empty,
                    new FormApplicationException(9999, errminfo, CLASS_NO, logMsg));
            }
            catch (Exception e)
            {
                // Any other exception becomes status -1 with code 9999 and its own message.
                return new ReturnValues(-1, 9999, "FATAL", e.Message, e);
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>送信ファイルを作成後、接続して送信する
        /// </summary>
        /// <param name="identifier">送信領域を一意に特定する識別子</param>
        /// <param name="procIds">送信申請書プロパティセットＩＤ</param>
        /// <param name="confInfoName">コンフィグファイル名</param>
        /// <param name="divSize">送信時の分割データサイズ（バイト）</param>
        /// <param name="preSendFlag">仮送信の時はtrue</param>
        /// <param name="saveFlag">電子署名データ保存時はtrue</param>
        private void sendAppliDataFile(string identifier, string[] procIds,
            string confInfoName, int divSize, bool preSendFlag, bool saveFlag)
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            Uri procurl = null;
            try
            {
                // The map is stored in a field because SendHttpRequest reads this.sendMap instead
                // of taking it as a parameter, so it has to be set before that call.
                this.sendMap = createSendfile(identifier, procIds, confInfoName);
                // 申請ファイルの送信
                const string pathReq = "/application-form-entry/AppDataReceive";
                procurl = new Uri(this.getCodeBase(), getVirtualPath(false) + pathReq);

                // 申請ファイルの送信
                try
                {
                    // SEND_NORMAL matches none of the branches below, so a full send leaves the
                    // try without throwing.
                    string result = SendHttpRequest(identifier, procurl, divSize, preSendFlag, saveFlag);
                    if (SEND_HTTP_NG.Equals(result))
                    {
                        string[] errorInfo = new string[2];
                        errorInfo[0] = "servleturl:" + procurl.AbsoluteUri;
                        errorInfo[1] = "result:" + result;
                        const string logMsg = "054";
                        throw new FormApplicationException(5004, errorInfo, CLASS_NO, logMsg);
                    }
                    else if (result.StartsWith(SEND_WAF_NG))
                    {
                        string[] errorInfo = new string[2];
                        errorInfo[0] = "servleturl:" + procurl.AbsoluteUri;
                        errorInfo[1] = "result:" + result.Replace(SEND_WAF_NG + ":", "");
                        throw new FormApplicationException(5018, errorInfo, CLASS_NO, null);
                    }
                    else if (SEND_FORM_NG.Equals(result))
                    {

                        string[] errorInfo = new string[2];
                        errorInfo[0] = "servleturl:" + procurl.AbsoluteUri;
                        errorInfo[1] = "result:" + result;
                        throw new FormApplicationException(4101, errorInfo, CLASS_NO, null);
                    }
                    else if (SEND_EXCEPTION_NG.Equals(result))
                    {

                        string[] errorInfo = new string[2];
                        errorInfo[0] = "servleturl:" + procurl.AbsoluteUri;
                        errorInfo[1] = "result:" + result;
                        throw new FormApplicationException(4102, errorInfo, CLASS_NO, null);
                    }
                    else if (SEND_AUTH_CANCEL.Equals(result))
                    {
                        // プロキシ認証ダイアログがキャンセルされた場合
                        string[] errorInfo = new string[2];
                        errorInfo[0] = "servleturl:" + procurl.AbsoluteUri;
                        errorInfo[1] = "result:" + result;
                        throw new FormApplicationException(6000, errorInfo, CLASS_NO, null);
                    }
                    else if (SEND_RESPONSE_NG.Equals(result))
                    {
                        // サーバーからエラーが返ってきた場合
                        string[] errorInfo = new string[2];
                        errorInfo[0] = "servleturl:" + procurl.AbsoluteUri;
                        errorInfo[1] = "result:" + result;
                        throw new FormApplicationException(5019, errorInfo, CLASS_NO, null);
                    }
                }
                catch (WebException sex)
                {
                    string[] errorInfo = new string[2];
                    errorInfo[0] = "servleturl:" + procurl.AbsoluteUri;
                    errorInfo[1] = "message:" + sex.Message;
                    string logMsg = "191";
                    // Only a canceled request whose message equals CANCEL_MESSAGE is reported as
                    // 5016; every other WebException becomes 5004.
                    if (sex.Status == WebExceptionStatus.RequestCanceled && CANCEL_MESSAGE.Equals(sex.Message))
                    {
                        throw new FormApplicationException(5016, errorInfo, CLASS_NO, logMsg, sex, "sendAppliDataFile");
                    }

                    throw new FormApplicationException(5004, errorInfo, CLASS_NO, logMsg, sex, nameof(this.sendAppliDataFile));

                }
            }
            catch (IOException ioe)
            {
                string[] errorInfo = new string[2];
                // procurl is still null if the IOException came from building the file map, so an
                // empty string stands in for the URL.
                errorInfo[0] = "servleturl:" + (procurl == null ? "" : procurl.AbsoluteUri);
                errorInfo[1] = "message:" + ioe.Message;
                string logMsg = "055";
                throw new FormApplicationException(5003, errorInfo, CLASS_NO, logMsg, ioe, nameof(this.sendAppliDataFile));
            }
            finally
            {
                // This aborts the instance field; SendHttpRequest uses a local variable of the
                // same name and aborts its own requests.
                if (this.sendconnection != null)
                {
                    this.sendconnection.Abort();
                    this.sendconnection = null;
                }

                // 送信データ一時領域
                var tmpZipFileName = new StringBuilder().Append(AppliCommon.addFileSeparator(this.workFolderPath)).Append(AppliCommon.addFileSeparator(identifier)).Append("tmp.zip");
                // The temporary archive is deleted whether sending succeeded or not, using the
                // same path that compressTransmittingData built.
                if (File.Exists(tmpZipFileName.ToString()))
                {
                    File.Delete(tmpZipFileName.ToString());
                }

                FormeGovLogger.writeEndMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>Http通信の仕組みを作る
        /// </summary>
        /// <param name="identifier">送信領域を一意に特定する識別子</param>
        /// <param name="Url">送信先URL</param>
        /// <param name="divSize">送信時の分割データサイズ（バイト）</param>
        /// <param name="preSendFlag">仮送信の時はtrue</param>
        /// <param name="saveFlag">電子署名データ保存時はtrue</param>
        /// <returns></returns>
        private string SendHttpRequest(string identifier, Uri Url, int divSize, bool preSendFlag, bool saveFlag)
        {
            //指定ファイルの圧縮（一時ファイル）
            using var input = new FileStream(compressTransmittingData(identifier, this.sendMap), FileMode.Open);

            // The buffer holds the whole archive and pos serves as both the buffer offset and the
            // server-side position, so each chunk lands at its own offset.
            int length;
            int ctr = (int)input.Length;
            int ctrall = ctr;
            byte[] buffer = new byte[ctrall];
            int pos = 0;

            // divSize 0 means no split, so the whole archive goes in one request.
            if (divSize == 0)
            {
                divSize = ctrall;
            }
            ProxyUtil p = new ProxyUtil(webBrowser);
            //送信処理
            while (ctr > 0)
            {
                string method = "POST";
                const string contentType = "application/octet-stream";
                HttpWebRequest sendconnection = p.getHttpWebRequest(Url, method, contentType);
                // A null request is read as a cancelled proxy authentication prompt and is
                // reported as SEND_AUTH_CANCEL.
                if (sendconnection == null)
                {
                    return SEND_AUTH_CANCEL;
                }

                // リクエストヘッダへ送信分割情報を付加する
                sendconnection.Headers.Add("zipFullSize", ctrall.ToString());
                sendconnection.Headers.Add("zipPosition", pos.ToString());
                sendconnection.Headers.Add("preSendFlag", (preSendFlag ? "1" : "0"));
                sendconnection.Headers.Add("signAndSaveFlag", (saveFlag ? "1" : "0"));
                sendconnection.Timeout = 111111111;

                // The length actually read, which can be less than requested, sets both
                // ContentLength and how far the counters move.
                length = input.Read(buffer, pos, Math.Min(divSize, ctr));
                sendconnection.ContentLength = length;
                try
                {
                    using (Stream requestStream = sendconnection.GetRequestStream())
                    {
                        requestStream.Write(buffer, pos, length);
                    }

                    // The counters move forward once the body is written and before the response
                    // is checked; an early return below ends the loop anyway.
                    ctr -= length;
                    pos += length;

                    //レスポンスの取得
                    HttpWebResponse wr = (HttpWebResponse)AppliCommonUtility.GetResponseWithLog(sendconnection, nameof(this.SendHttpRequest));
                    if (wr.StatusCode != HttpStatusCode.OK)
                    {
                        return SEND_HTTP_NG;
                    }
                    // The ErrorInfo header decides the outcome first: absent or empty lets the
                    // loop continue, the exact server-error text gives SEND_EXCEPTION_NG, and any
                    // other value gives SEND_FORM_NG.
                    switch (wr.Headers.Get("ErrorInfo"))
                    {
                        case null:
                        case "":
                            break;
                        case "Unknown error.(server error)":
                            return SEND_EXCEPTION_NG;
                        default:
                            return SEND_FORM_NG;
                    }
                    // The body is read only to detect a rejection page, which can arrive with
                    // status OK and no ErrorInfo header.
                    String error = new StreamReader(wr.GetResponseStream()).ReadToEnd();
                    if (error.Contains("The requested URL was rejected. Please consult with your administrator."))
                    {
                        // The regex keeps only the text after "Your support ID is: " up to the
                        // next '<'. Example: "...Your support ID is: 12345<br>..." gives "12345".
                        return SEND_WAF_NG + ":" + System.Text.RegularExpressions.Regex.Replace(error, ".*Your support ID is: ([^<]+).*", "$1");
                    }
                    // Every chunk's response must carry a non-empty AppDataReceiveFlag header;
                    // without it the send stops with SEND_RESPONSE_NG.
                    if (string.IsNullOrEmpty(wr.GetResponseHeader("AppDataReceiveFlag")))
                    {
                        return SEND_RESPONSE_NG;
                    }
                }
                finally
                {
                    if (sendconnection != null)
                    {
                        // Aborting in finally releases each chunk's connection, including on an
                        // early return from inside the try.
                        sendconnection.Abort();
                    }
                }
            }
            // Reached only after all bytes have been sent and every response passed the checks.
            return SEND_NORMAL;
        }

        /// <summary>送信ファイル一覧（Hashtable型にして返却）
        /// </summary>
        /// <param name="identifier">送信領域を一意に特定する識別子</param>
        /// <param name="procIds">申請書プロパティセットＩＤ</param>
        /// <param name="confInfoName">コンフィグファイル名</param>
        /// <returns>接続先URLをキー、添付ファイルリスト（Stringの配列）を返却</returns>
        private Hashtable createSendfile(string identifier, string[] procIds, string confInfoName)
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            // Holds the current config path so the catches can report it; errors from a form or
            // attachment also report this config path.
            string file = null;
            try
            {
                // Keys are the procedure IDs and values are arrays of full file paths;
                // compressTransmittingData turns each key into a folder in the archive.
                Hashtable map = new Hashtable();

                // 申請データの送信は全申請情報を取る
                for (int i = 0, n = procIds.Length; i < n; i++)
                {
                    string[] sendFiles = null;
                    ArrayList sendList = new ArrayList();

                    // 送信申請書プロパティセットＩＤ毎の作業場ディレクトリ名、コンフィグファイルへのパスを取得
                    string folderName = getWorkFolderPath(identifier, procIds, i);
                    file = Path.Combine(folderName, confInfoName);

                    // コンフィグファイルをリストにセット
                    if (!sendList.Contains(file))
                    {
                        // The config is added before the forms and attachments, so it is always
                        // first in each ID's array.
                        sendList.Add(file);
                    }

                    // 申請書ファイルをリストにセット
                    this.setSendAppliFile(sendList, folderName, file);

                    // 添付書類ファイルをリストにセット
                    this.setAttachedFile(sendList, folderName, file);

                    // リストから配列に変換
                    if (sendList.Count != 0)
                    {
                        // The list always holds at least the config path, so each ID gets a
                        // non-null array.
                        sendFiles = new string[sendList.Count];
                        sendList.CopyTo(sendFiles, 0);
                    }

                    // 送信先凡地となる申請書プロパティセットＩＤを添付ファイル情報に格納する
                    map[procIds[i]] = sendFiles;
                }
                // マッピングを返却
                return map;
            }
            catch (FormIllegalDocumentException fide)
            {
                // コンフィグファイルの検査に失敗した場合
                StringBuilder errInfo = new StringBuilder();
                string[] errorInfo = new string[2];
                errorInfo[0] = errInfo.Append("filePath:").Append(file).ToString();
                errInfo.Clear();
                errorInfo[1] = errInfo.Append("message:").Append(fide.Message).ToString();
                string logCode = "056";
                throw new FormApplicationException(3001, errorInfo, CLASS_NO, logCode, fide, nameof(this.createSendfile));
            }
            catch (FormNotExpectedElementException fnee)
            {
                // コンフィグファイルの申請情報が取得できなかった場合（通常はあり得ないエラー）
                StringBuilder errInfo = new StringBuilder();
                string[] errorInfo = new string[2];
                errorInfo[0] = errInfo.Append("filePath:").Append(file).ToString();
                errInfo.Clear();
                errorInfo[1] = errInfo.Append("message:").Append(fnee.Message).ToString();
                string logCode = "057";
                throw new FormApplicationException(3002, errorInfo, CLASS_NO, logCode, fnee, nameof(this.createSendfile));
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>送信リスト（リストに申請書ファイルパスをセット。
        /// </summary>
        /// <param name="sendList">送信リスト</param>
        /// <param name="workfolderPath">作業場ディレクトリ名</param>
        /// <param name="confInfoFile">コンフィグファイルパス</param>
        private void setSendAppliFile(ArrayList sendList, string workfolderPath, string confInfoFile)
        {
            // The config is parsed here and again in setAttachedFile, once for each list.
            string file = null;
            var idom = this.parseConfInfo(confInfoFile);
            ConfInfoFile confInfoFile2 = new ConfInfoFile(idom);
            ArrayList appliList = confInfoFile2.getAppliFilenameList();

            if (appliList != null)
            {
                int alsize = appliList.Count;
                for (int i = 0; i < alsize; i++)
                {
                    string name = (string)appliList[i];
                    if (name != null)
                    {
                        file = Path.Combine(workfolderPath, name);
                        // A form named in the config but missing from the folder stops the build
                        // with code 2002, giving the config path and the form name.
                        if (!this.isExists(file))
                        {
                            StringBuilder errInfo = new StringBuilder();
                            string[] errorInfo = new string[2];
                            errorInfo[0] = errInfo.Append("confInfoPath:").Append(confInfoFile).ToString();
                            errInfo.Clear();
                            errorInfo[1] = errInfo.Append("appliFileName:").Append(name).ToString();
                            string logCode = "058";
                            throw new FormApplicationException(2002, errorInfo, CLASS_NO, logCode);
                        }
                        // The Contains check keeps a name listed twice in the config from being
                        // added to the archive twice.
                        if (!sendList.Contains(file))
                        {
                            sendList.Add(file);
                        }
                    }
                }
            }
        }

        /// <summary>送信リスト（リストに添付書類をセットアップ
        /// </summary>
        /// <param name="sendList">送信リスト</param>
        /// <param name="workfolderPath">作業場ディレクトリ名</param>
        /// <param name="confInfoFile">コンフィグファイルパス</param>
        private void setAttachedFile(ArrayList sendList, string workfolderPath, string confInfoFile)
        {
            var idom = this.parseConfInfo(confInfoFile);
            ConfInfoFile confInfoFile2 = new ConfInfoFile(idom);
            // Each entry is a Hashtable read through the TAG_ATTACHE_ATTRIBUTE_TYPE and
            // TAG_ATTACHE_ATTRIBUTE_FILENAME keys, so type and name come from the same record, not
            // from parallel lists.
            ArrayList atleList = confInfoFile2.getAttachedAttributeList();
            if (atleList != null)
            {
                int aasize = atleList.Count;
                for (int i = 0; i < aasize; i++)
                {
                    Hashtable atleMap = (Hashtable)atleList[i];
                    string type = (string)atleMap[TAG_ATTACHE_ATTRIBUTE_TYPE];
                    const string TAG_ATTACHE_TYPE = "添付";
                    // 添付書類のみ送信する（要約書、参照書類は送信しない）
                    if (TAG_ATTACHE_TYPE.Equals(type))
                    {
                        string name = (string)atleMap[TAG_ATTACHE_ATTRIBUTE_FILENAME];
                        if (name != null)
                        {
                            var file = Path.Combine(workfolderPath, name);
                            // A missing attachment stops the build with code 2006, giving the
                            // config path and the attachment name.
                            if (!this.isExists(file))
                            {
                                StringBuilder errInfo = new StringBuilder();
                                string[] errorInfo = new string[2];
                                errorInfo[0] = errInfo.Append("confInfoPath:").Append(confInfoFile).ToString();
                                errInfo.Clear();
                                errorInfo[1] = errInfo.Append("attachedFileName:").Append(name).ToString();
                                const string logCode = "059";
                                throw new FormApplicationException(2006, errorInfo, CLASS_NO, logCode);
                            }
                            if (!sendList.Contains(file))
                            {
                                sendList.Add(file);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>指定ファイルセットの圧縮
        /// </summary>
        /// <param name="identifier">一意ファイルID</param>
        /// <param name="targetFiles">指定ファイル</param>
        /// <returns>生成された圧縮ファイルのパス</returns>
        private string compressTransmittingData(string identifier, Hashtable targetFiles)
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            StringBuilder sb = new StringBuilder();
            // The path is workFolderPath and identifier, each passed through
            // AppliCommon.addFileSeparator, followed by "tmp.zip"; the cleanup in
            // sendAppliDataFile builds the same path.
            string zipFileName = sb.Append(AppliCommon.addFileSeparator(this.workFolderPath))
                .Append(AppliCommon.addFileSeparator(identifier)).Append("tmp.zip").ToString();

            FileStream stream = null;
            try
            {
                // File.Create overwrites any leftover tmp.zip from an earlier attempt.
                stream = File.Create(zipFileName);
                using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Create))
                {
                    // Hashtable enumeration does not follow insertion order, so the order of ID
                    // folders in the archive need not match the order of procIds.
                    foreach (DictionaryEntry entry in targetFiles)
                    {
                        string key = (string)entry.Key;	//送信申請書プロパティセットＩＤ
                        // アーカイブ登録時、文字コードは独自処理を行わない
                        // 送信申請書プロパティセットＩＤの領域を作成
                        sb.Clear();
                        // An explicit "ID/" directory entry is written, so each ID still gets a
                        // folder in the archive even when it has no files.
                        archive.CreateEntry(sb.Append(key).Append("/").ToString());

                        // 申請書プロパティセットＩＤ毎(キー値)に、添付する送信ファイル一覧を取得
                        var names = (string[])targetFiles[key];

                        // 送信データの圧縮
                        this.pressFile(archive, key, names);
                    }
                }

                // The returned path is opened by SendHttpRequest, and the file is deleted in the
                // finally block of sendAppliDataFile.
                return zipFileName;
            }
            catch (IOException ioe)
            {
                sb.Clear();
                string errorInfo = sb.Append("message:").Append(ioe.Message).ToString();
                string logCode = "061";
                // Zip write failures use the same ATTACHED_COPY_IO_ERROR code as the copy helpers,
                // with log code 061.
                throw new FormApplicationException(ATTACHED_COPY_IO_ERROR, errorInfo, CLASS_NO, logCode, ioe);
            }
            finally
            {
                // An error while closing the stream is only logged, so it cannot replace the
                // returned path or the exception already being thrown.
                try
                {
                    if (stream != null)
                    {
                        stream.Dispose();
                    }
                }
                catch (IOException ioe)
                {
                    FormeGovLogger.writeExceptionMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name, ioe);
                }
                FormeGovLogger.writeEndMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            }
        }

        // 作業フォルダとファイルの操作は FileManageAppli の同じ処理を文字列のパスで呼び出す
        private readonly FileManageAppli fileManageAppli = new FileManageAppli();

        /// <summary>
        /// The working root is always AppliCommonUtility.CLIENT_WORK_FOLDER; the identifier goes to
        /// fileManageAppli and is later joined under that root.
        /// </summary>
        private void initialize(string identifier, string[] procIds)
        {
            fileManageAppli.initialize(identifier, procIds);
            workFolderPath = AppliCommonUtility.CLIENT_WORK_FOLDER;
        }

        private string getWorkFolderPath(string identifier, string[] procIds, int index) => fileManageAppli.getWorkFolderPath(identifier, procIds, index);

        /// <summary>
        /// Each wrapper turns path strings into file-info objects through
        /// FileInfoUtill.GetFileInfoInstance before forwarding to FileManageAppli.
        /// </summary>
        private void copyFile(string srcPath, string destPath) => fileManageAppli.copyFile(FileInfoUtill.GetFileInfoInstance(srcPath), FileInfoUtill.GetFileInfoInstance(destPath));

        private bool isExists(string path) => FileManageAppli.isExists(FileInfoUtill.GetFileInfoInstance(path));

        private void createFolder(string folderPath) => FileManageAppli.createFolder(FileInfoUtill.GetFileInfoInstance(folderPath));

        private XmlDocument parseFile(string path) => FileManageAppli.parseFile(FileInfoUtill.GetFileInfoInstance(path));

        private XmlDocument parseConfInfo(string path) => FileManageAppli.parseConfInfo(FileInfoUtill.GetFileInfoInstance(path));

        private XmlDocument parseAppliFile(string path) => FileManageAppli.parseAppliFile(FileInfoUtill.GetFileInfoInstance(path));

        /// <summary>入力チェックファイルの読み込み（無い場合 2004、形式誤り 3006）</summary>
        private XmlDocument parseInputCheckFile(string path)
        {
            try
            {
                // Windows line endings are turned into "\n" before parsing; exceptions other than
                // the two caught below pass up unchanged.
                return OperateDocument.parse(File.ReadAllText(path, Encoding.UTF8).Replace("\r\n", "\n"));
            }
            catch (Exception e) when (e is FileNotFoundException || e is DirectoryNotFoundException)
            {
                throw new FormApplicationException(2004, new string[] { "checkFilePath:" + path, "message:" + e.Message }, CLASS_NO, "045", e, nameof(this.parseInputCheckFile));
            }
            catch (XmlException e)
            {
                throw new FormApplicationException(3006, new string[] { "checkFilePath:" + path, "message:" + e.Message }, CLASS_NO, "046", e, nameof(this.parseInputCheckFile));
            }
        }

        /// <summary>送信ファイルを「送信申請書プロパティセットＩＤ/ファイル名」で圧縮ファイルに追加する</summary>
        private void pressFile(ZipArchive archive, string key, string[] names)
        {
            // A null list is treated as empty, which leaves only the ID's directory entry in the
            // archive.
            foreach (string name in names ?? new string[0])
            {
                // Only the file name is kept under the ID folder. Example: key "P1" and
                // "C:\work\a\form.xml" give the entry "P1/form.xml".
                archive.CreateEntryFromFile(name, key + "/" + Path.GetFileName(name));
            }
        }
    }
}
