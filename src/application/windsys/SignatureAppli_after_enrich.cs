/*
 * Validates zipped attachments and attachment names, and sends form application data with a formal
 * signature to the server, turning each failure into an error object. sendAppliDataPartSignGroup
 * checks its arguments, calls initialize, then sendAppliDataFilePartSignGroup, which builds the
 * send map, posts it and throws a FormApplicationException for each failing status. The public
 * method catches those exceptions and maps their error codes to ReturnValues. CallSign computes an
 * XML signature, and CallNative runs an external tool that writes its result to a file, which run
 * reads back and checks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Web;

using System.Linq;
using System.Diagnostics;
using System.Text.RegularExpressions;
using zentaLio.application.common;

namespace zentaLio.application.windsys {
    public sealed partial class SignatureAppli : AbstractAppli {

        public readonly string MOVE = "1";

        /// <summary>添付ファイルの検証処理を行います。</summary>
        /// <param name="filePath">zipファイル名(フルパス)</param>
        /// <param name="afterAttachableExtensionList">添付ファイルの許可する拡張子一覧</param>
        /// <returns>"0":zipファイルにディレクトリがない。添付ファイルOK "1":ディレクトリがある　”2”:許可されない拡張子の　”3”:zipファイルがある</returns>
        private string zipCheck(string filePath, string[] afterAttachableExtensionList) {
            // zipファイルを解凍します。
            string tmpDir = Path.Combine(AppliCommonUtility.CLIENT_WORK_FOLDER, "tmp");
            // The archive is extracted under the shared client work folder in a fixed "tmp"
            // subfolder, so every later check in this method looks only at that folder.
            ZipArchiveUtil.ExtractAll(filePath, tmpDir, null);

            // zipファイルにディレクトリがあるかどうかを判定します。
            // windows，Linux両対応のため半角記号にこだわったコーディングになっています。
            string[] dirPath = Directory.GetDirectories(tmpDir, "*", SearchOption.AllDirectories);
            // Paths are trimmed by the work folder, not by tmpDir, so each remaining path still
            // starts with a separator followed by "tmp".
            string beforePath = AppliCommonUtility.CLIENT_WORK_FOLDER;

            foreach (string checkPath in dirPath) {
                // Counts separators in the trimmed path. With work folder C:\w and entry folder
                // C:\w\tmp\a, cPath is "\tmp\a", which has two separators, so any folder extracted
                // from the archive gives "1".
                string cPath = checkPath.Replace(beforePath, "");
                //ディレクトリの階層が２つ以上深いもの（サブディレクトリ以上の深度）は含まない。２つとなるのは階層の始めに書く区切り文字のため
                if (cPath.Length - cPath.Replace(Path.DirectorySeparatorChar.ToString(), "").Length >= 2) {
                    return "1";
                }
            }

            // zipファイルに添付ファイルとして許可されないファイルがあるかどうかを判定します。
            foreach (string checkPath in Directory.GetFiles(tmpDir, "*", SearchOption.AllDirectories)) {
                // Extensions are compared without the dot and ignoring case, so "x.PDF" matches
                // "pdf"; a file with no extension gives "", which passes only if the list holds an
                // empty string. The first file that fails decides the result.
                if (!afterAttachableExtensionList.Contains(Path.GetExtension(checkPath).Trim('.'), StringComparer.OrdinalIgnoreCase)) {
                    return "2";
                }
                else if (Path.GetExtension(checkPath).Trim('.').Equals("zip", StringComparison.OrdinalIgnoreCase)) {
                    return "3";
                }
            }

            // "0" means no folder was found and every file had an allowed extension, which is also
            // the result for an empty archive.
            return "0";
        }

        /// <summary>添付ファイルの名称検証処理を行います。</summary>
        /// <param name="attachedName">検証する添付ファイル名称</param>
        /// <returns>true:添付ファイル名称OK false:添付ファイル名称NG</returns>
        private bool invalidCheck(string attachedName) {

            // 無効とする記号列を設定
            char[] invalidChars = new char[] { '\\', '%', '<', '>', '{', '}', '[', ']', ' ', '　', '#', '^', '?' };

            // ファイル名に記号列が含まれているかチェック
            if (attachedName.IndexOfAny(invalidChars) >= 0) {
                // A single occurrence of any listed character fails the name, including the
                // half-width and full-width spaces. A null name throws instead of returning.
                return false;
            }

            // 無効な記号列がない場合
            return true;
        }

        /// <summary>
        /// 引数に与えられたフォーム申請データを、GPKI申請用データとして暗号化し、
        /// 指定されたURLにPOSTします。
        /// フォーム情報、添付ファイルがzip形式でWindowsサーバ上の指定されたフォルダにある場合は、そのフォルダをzipします。
        /// フォーム情報のファイルのみの場合は、その申請本体のファイルをzipしてサーバへ送ります。
        /// </summary>
        /// <param name="identifier">許可された番号</param>
        /// <param name="sendProcIdList">送信対象とする申請ID名リスト</param>
        /// <param name="confInfoName">申請本体設定情報ファイル名</param>
        /// <param name="divSize">データ分割サイズ(バイト)(-1:制限なし)</param>
        /// <param name="preSendFlag">事前送信フラグ(true:事前送信 false:申請)</param>
        /// <param name="saveFlag">　一時保存フラグ(true:一時保存 false:一時保存ではない)</param>
        public ReturnValues sendAppliDataPartSignGroup(string identifier, List<string> sendProcIdList, string confInfoName, int divSize, bool preSendFlag, bool saveFlag) {

            // The start log is paired with the end log in the finally block, so both are written
            // on every return and every caught exception.
            FormeGovLogger.writeStartMessage(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            StringBuilder sb = new StringBuilder();
            FormeGovLogger.writeDebugMessage(sb.Append(" sendProcNameList :").Append(sendProcIdList).ToString());
            sb.Clear();
            FormeGovLogger.writeDebugMessage(sb.Append(" confInfoName     :").Append(confInfoName).ToString());

            try {
                // sendProcNameListがnull、または要素数が0
                if (sendProcIdList == null || sendProcIdList.Count == 0) {
                    string moreInfo = "sendProcNameList:null";
                    string message = "064";
                    // Checks run in a fixed order: empty list, duplicates, empty config name,
                    // config name rules, identifier. The first failure returns with first value -1
                    // and nothing is sent.
                    return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4001, moreInfo, CLASS_NO, message, 7621));
                }

                //送信対象申請ID名配列要素の重複チェック
                string dplicaIndex = AppliCommon.getDuplications(sendProcIdList);
                // A non-empty result from getDuplications names the repeated IDs and is put into
                // the error detail.
                if (!string.IsNullOrEmpty(dplicaIndex)) {
                    sb.Clear();

                    string moreInfo = sb.Append("sendProcNameList:").Append(dplicaIndex).ToString();
                    string message = "065";
                    return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4007, moreInfo, CLASS_NO, message, 7630));
                }

                // confInfoNameが"
                if (string.IsNullOrEmpty(confInfoName)) {
                    string moreInfo = "confInfoName:null";
                    string message = "048";
                    return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4001, moreInfo, CLASS_NO, message, 7637));
                }

                // confInfoNameが"命名規約に違反
                if (!AppliCommon.isFilename(confInfoName)) {
                    sb.Clear();

                    string moreInfo = sb.Append("confInfoName:").Append(confInfoName).ToString();
                    string message = "049";
                    return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4006, moreInfo, CLASS_NO, message, 7646));
                }

                // identifierが""
                if (string.IsNullOrEmpty(identifier)) {
                    string moreInfo = "identifier:null";
                    string message = "051";
                    return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(1007, moreInfo, CLASS_NO, message, 7654));
                }

                // Listを配列に変換
                string[] procIds = new string[sendProcIdList.Count];
                // Copies the list to an array because initialize and the send method take string
                // arrays.
                sendProcIdList.CopyTo(procIds, 0);

                //初期化
                initialize(identifier, procIds);

                //申請データファイル送信(一部)
                sendAppliDataFilePartSignGroup(identifier, procIds, confInfoName, divSize, preSendFlag, saveFlag);

                // Success is all zeros with no exception. Every error returned from the send step
                // comes through the catch blocks below.
                return new ReturnValues(0, 0, string.Empty, string.Empty, null);
            }
            catch (FormApplicationException ex) {

                // Error code 0 is reported with code 9999. Codes 4101, 5018, 5019 and 6000 get
                // their own results, and any other code, such as 5003, 5004, 5016 or 4102, falls
                // through to the last branch.
                if (ex.getErrorCode() == 0) {
                    // 申請システム全体の不具合の場合
                    return new ReturnValues(-1, 9999, "FATAL", ex.Message, ex);

                }
                else if (ex.getErrorCode() == 4101) {
                    // 4101 is the form-status error from the send step and is the only case
                    // returning first value 2.
                    return new ReturnValues(2, ex.getErrorCode(), null, null, ex);

                }
                else if (ex.getErrorCode() == 5018) {
                    // データ送信でAA293(WAFのバリデートチェックエラー)が発生した場合。
                    string supportId = ex.getErrorInfo()[1].Replace("result:", "");
                    // The support ID comes from the second detail entry, which the send method
                    // sets to "result:" plus the status with its marker removed. Removing
                    // "result:" leaves only the ID for the user.
                    return new ReturnValues(1, ex.getErrorCode(), "FATAL", "申請データの送信に失敗しました。\ne-Gov利用者サポートデスクまで以下のメッセージをお知らせください。\n\nYour support ID is: " + supportId, null);

                }
                else if (ex.getErrorCode() == 5019) {
                    // データ送信に再接続してから取得できる結果のですが、WAFで弾かれて、結果取得時にエラー
                    return new ReturnValues(1, ex.getErrorCode(), "FATAL", "申請データの確認中にエラーが発生しました。\nしばらく時間をおいてから再度お試しください。", null);

                }
                else if (ex.getErrorCode() == 6000) {
                    // プロキシ認証のキャンセルの場合
                    return new ReturnValues(1, 0, "FATAL", "プロキシ認証がキャンセルされました。", null);

                }
                else {
                    // Other application errors keep their own code and message and return first
                    // value -1.
                    return new ReturnValues(-1, ex.getErrorCode(), "FATAL", ex.Message, ex);
                }
            }
            catch (System.Security.SecurityException e) {
                // 署名プロセスでセキュリティエラー
                string moreInfo = "message:" + e.Message;
                string message = "209";

                // Security errors during signing are wrapped as code 9999 with message "209",
                // inside a new exception object.
                return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(9999, moreInfo, CLASS_NO, message, 7699));

            }
            catch (Exception e) {
                // Any other exception becomes 9999 with its own message and is returned, not
                // rethrown.
                return new ReturnValues(-1, 9999, "FATAL", e.Message, e);
            }
            finally {
                FormeGovLogger.writeEndMessage(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 引数に与えられたフォーム申請データを、GPKI申請用データとして暗号化し、
        /// 指定されたURLにPOSTします。
        /// このメソッドは形式的な署名が必要な申請専用のメソッドであり、sendAppliDataPartを改変したメソッドです。
        /// </summary>
        /// <param name="identifier">許可された番号</param>
        /// <param name="procIds">申請ID</param>
        /// <param name="confInfoName">申請本体設定情報ファイル名</param>
        /// <param name="divSize">データ分割サイズ(バイト)(-1:制限なし)</param>
        /// <param name="preSendFlag">事前送信フラグ(true:事前送信 false:申請)</param>
        /// <param name="saveFlag">　一時保存フラグ(true:一時保存 false:一時保存ではない)</param>
        private void sendAppliDataFilePartSignGroup(string identifier, string[] procIds, string confInfoName, int divSize, bool preSendFlag, bool saveFlag) {

            FormeGovLogger.writeStartMessage(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            // Declared outside the try so the IOException handler can report the URL, and it stays
            // null if createSendfile fails first.
            Uri connectionStr = null;
            try 
            {
                // 送信Mapを作成
                sendMap = createSendfile(identifier, procIds, confInfoName);

                // ※データ送信URL：各申請書の入力情報は「/{連携システム内拡張パス}/AppDataReceive」に送信する。
                string appUrl = "/application-prtsign-group-form-entry/AppDataReceive";

                // サーバのURL
                connectionStr = new Uri(getCodeBase(), getVirtualPath(false) + appUrl);

                // 送信用httpコネクションを取得し送信する
                try 
                {
                    // データ送信
                    string sendStatus = SendHttpRequest(identifier, connectionStr, divSize, preSendFlag, saveFlag);

                    // GPKI情報送信ステータスチェック
                    if (SEND_HTTP_NG.Equals(sendStatus)) {
                        // Status checks run in order. The WAF check uses StartsWith, so it matches
                        // a status that only begins with the marker. A status matching none of the
                        // checks ends the method normally, which the caller treats as success.
                        string[] moreInfo = new string[] { "servleturl:" + connectionStr.AbsoluteUri, "result:" + sendStatus };
                        string message = "054";
                        throw new FormApplicationException(5004, moreInfo, CLASS_NO, message, 7753);

                        //WAFのバリデートチェックでNGであった場合
                    }
                    else if (sendStatus.StartsWith(SEND_WAF_NG)) {
                        // The removed text is the marker prefix, leaving the server result that
                        // the caller shows as the support ID.
                        string[] moreInfo = new string[] { "servleturl:" + connectionStr.AbsoluteUri, "result:" + sendStatus.Replace("\x00\x09" + "F3EWAFNG:", "") };
                        throw new FormApplicationException(5018, moreInfo, CLASS_NO, null, 7760);

                        // フォーム申請情報送信ステータスチェック
                    }
                    else if (SEND_FORM_NG.Equals(sendStatus)) {
                        string[] moreInfo = new string[] { "servleturl:" + connectionStr.AbsoluteUri, "result:" + sendStatus };
                        // Codes 4101, 4102, 6000 and 5019 are thrown without a class number or
                        // message key and are only mapped to a result by the caller.
                        throw new FormApplicationException(4101, moreInfo, null, null, 7767);

                        // 申請データ処理全体の例外ステータスチェック
                    }
                    else if (SEND_EXCEPTION_NG.Equals(sendStatus)) {
                        string[] moreInfo = new string[] { "servleturl:" + connectionStr.AbsoluteUri, "result:" + sendStatus };
                        throw new FormApplicationException(4102, moreInfo, null, null, 7774);

                        // GPKI系ユーザ認証(プロキシ認証)がキャンセルされた場合
                    }
                    else if (SEND_AUTH_CANCEL.Equals(sendStatus)) {
                        string[] moreInfo = new string[] { "servleturl:" + connectionStr.AbsoluteUri, "result:" + sendStatus };
                        throw new FormApplicationException(6000, moreInfo, null, null, 7781);

                        // それ以外の結果が取得できた場合
                    }
                    else if (SEND_RESPONSE_NG.Equals(sendStatus)) {
                        string[] moreInfo = new string[] { "servleturl:" + connectionStr.AbsoluteUri, "result:" + sendStatus };
                        throw new FormApplicationException(5019, moreInfo, null, null, 7788);
                    }
                } 
                catch (WebException e) 
                {
                    // Exceptions thrown by the status checks above are FormApplicationExceptions,
                    // not WebExceptions, so this handler does not catch them.
                    string[] moreInfo = new string[] { "servleturl:" + connectionStr.AbsoluteUri, "message:" + e.Message };
                    string message = "191";

                    //プロキシ認証キャンセルのエラーが取得できた場合
                    if ((e.Status == WebExceptionStatus.RequestCanceled) && CANCEL_MESSAGE.Equals(e.Message)) {
                        // A proxy authentication cancel is recognised only when the status is
                        // RequestCanceled and the message equals CANCEL_MESSAGE exactly; every
                        // other web error becomes 5004.
                        throw new FormApplicationException(5016, moreInfo, CLASS_NO, message, e, "sendAppliDataFilePartSignGroup", 7799);
                    } else {

                    //それ以外のエラーが取得できた場合
                        throw new FormApplicationException(5004, moreInfo, CLASS_NO, message, e, "sendAppliDataFilePartSignGroup", 7803);
                    }
                }

            } catch (IOException e) {
                // The URL part is empty when the failure happened before connectionStr was set.
                string[] moreInfo = new string[] { "servleturl:" + (connectionStr == null ? "" : connectionStr.AbsoluteUri), "message:" + e.Message };
                string message = "055";
                throw new FormApplicationException(5003, moreInfo, CLASS_NO, message, e, "sendAppliDataFilePartSignGroup", 7813);

            } finally {
                // ここには必ず通る
                //Webコネクションを閉じる
                if (sendconnection != null) {
                    // The shared connection field is aborted and cleared on every exit, so a later
                    // send starts with no leftover connection.
                    sendconnection.Abort();
                    sendconnection = null;
                }

                //一時保存のzipファイルを削除する
                string resultFilePath = new StringBuilder().Append(AppliCommon.addFileSeparator(workFolderPath)).Append(AppliCommon.addFileSeparator(identifier)).Append("tmp.zip").ToString();

                // The temporary zip path is the work folder, then the identifier folder, then
                // "tmp.zip". It is deleted whether the send succeeded or not.
                if (File.Exists(resultFilePath)) {
                    File.Delete(resultFilePath);
                }

                FormeGovLogger.writeEndMessage(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        #region native署名
        /// <summary>
        /// Runs ComputeSignature on a given SignedXml and turns a CryptographicException into
        /// application error 9999 with message "169".
        /// </summary>
        internal class CallSign {

            private readonly SignedXml tmpProcesser;

            private readonly SignatureAppli _enclosing;

            public CallSign(SignatureAppli _enclosing, SignedXml processer) {

                this._enclosing = _enclosing;
                tmpProcesser = processer;
            }

            public virtual void run() {
                FormeGovLogger.writeStartMessage(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

                try {
                    tmpProcesser.ComputeSignature();
                } catch (System.Security.Cryptography.CryptographicException e) {
                    // Other exception types from ComputeSignature pass through without being
                    // wrapped.
                    throw new FormApplicationException(9999, "XML署名ライブラリ", CLASS_NO, "169", e, 6161);
                } finally {
                    FormeGovLogger.writeEndMessage(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Runs an external tool given as an argument array. The first element is the program, the
        /// rest are its arguments, and the last element is also the file the tool writes its result
        /// to.
        /// </summary>
        internal class CallNative {

            private readonly string[] tpara;

            private readonly SignatureAppli _enclosing;

            public CallNative(SignatureAppli _enclosing, string[] para) {
                this._enclosing = _enclosing;
                tpara = para;
            }

            public virtual object run() {
                FileInfo file;
                try {
                    // The result file is created empty if missing, so it exists for the read after
                    // the tool runs. Access and IO errors map to ATTACHED_COPY_IO_ERROR, and
                    // security errors map to 9999.
                    file = FileInfoUtill.GetFileInfoInstance(tpara.Last());
                    if (!file.Exists) {
                        var tmp = file.Create();
                        _ = tmp.CanWrite;
                        tmp.Dispose();
                    }
                } catch (UnauthorizedAccessException ex) {
                    var moreInfo = $"message:{ex.Message}";
                    var message = "232";
                    throw new FormApplicationException(ATTACHED_COPY_IO_ERROR, moreInfo, CLASS_NO, message, ex, 6207);
                } catch (System.Security.SecurityException ex) {
                    var moreInfo = $"message:{ex.Message}";
                    var message = "233";
                    throw new FormApplicationException(9999, moreInfo, CLASS_NO, message, ex, 6213);
                } catch (IOException ex) {
                    var moreInfo = $"message:{ex.Message}";
                    var message = "234";
                    throw new FormApplicationException(ATTACHED_COPY_IO_ERROR, moreInfo, CLASS_NO, message, ex, 6219);
                }


                // The start log is written only after the result file is ready, so errors from the
                // block above are not preceded by it.
                FormeGovLogger.writeStartMessage(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

                // Copies the array and removes the program path, leaving only the arguments, which
                // includes the result file path.
                ArrayList forMakeProcess = new ArrayList(tpara);
                forMakeProcess.RemoveAt(0);
                ProcessStartInfo procIn = new ProcessStartInfo(tpara[0]);
                foreach (string s in forMakeProcess) {
                    procIn.ArgumentList.Add(s);
                }
                procIn.CreateNoWindow = true;
                procIn.UseShellExecute = false;
                procIn.ErrorDialog = true;
                procIn.Verb = "Open";
                procIn.WindowStyle = ProcessWindowStyle.Hidden;
                procIn.RedirectStandardOutput = true;
                // The call blocks until the tool exits, with no timeout. Standard output is
                // redirected and drained before waiting, so the tool cannot block on it.
                using (Process proc = Process.Start(procIn)) {
                    // Standard output is read and discarded; the tool's result comes only from the
                    // result file.
                    proc.StandardOutput.ReadToEnd();
                    proc.WaitForExit();
                }

                StringBuilder initWith = null;
                try {
                    // Each byte becomes one char, so bytes above 127 are not read as multibyte
                    // text. The file is deleted only after a full read succeeds.
                    using (var errReader = new BufferedStream(file.OpenRead())) {
                        initWith = new StringBuilder();
                        int t;
                        while ((t = errReader.ReadByte()) != -1) {
                            initWith.Append((char)t);
                        }
                    }
                    file.Delete();

                } catch (UnauthorizedAccessException ex) {
                    var moreInfo = $"message:{ex.Message}";
                    var message = "235";
                    throw new FormApplicationException(ATTACHED_COPY_IO_ERROR, moreInfo, CLASS_NO, message, ex, 6284);
                } catch (IOException ex) {
                    var moreInfo = $"message:{ex.Message}";
                    var message = "236";
                    throw new FormApplicationException(ATTACHED_COPY_IO_ERROR, moreInfo, CLASS_NO, message, ex, 6290);
                }
                // An empty result file gives "", which is not "OK" or "CANCEL", splits to a single
                // empty token and ends as error 9999 with message "173".
                string forRet = initWith.ToString();
                FormeGovLogger.writeDebugMessage("署名結果[" + forRet + "]");

                // Results starting with "OK" or "CANCEL" are returned as read, so the caller must
                // tell the two apart.
                if (!forRet.StartsWith("OK") && !forRet.StartsWith("CANCEL")) {
                    //文字列分離
                    string[] spl_ret = Regex.Split(forRet, @"[^a-zA-Z_0-9]");
                    if (spl_ret[0].Equals("NG")) {
                        // With "NG:1:19", 19 maps to code 5010 with the IC card message. Fewer
                        // than three tokens throws IndexOutOfRangeException, and a non-numeric
                        // third token throws FormatException.
                        string[] errinfo = matchErrNum(Convert.ToInt32(spl_ret[2]));
                        throw new FormApplicationException(Convert.ToInt32(errinfo[0]), errinfo[1], CLASS_NO, "172", 6303);
                    }
                    //想定外のエラー
                    throw new FormApplicationException(9999, forRet, CLASS_NO, "173", 6305);
                }
                FormeGovLogger.writeEndMessage(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);


                return forRet;
            }

            /// <summary>
            /// Returns the application error code in element 0 and the message in element 1.
            /// Numbers 14 and 15 share one entry, and any unlisted number, such as 7, gives 5005.
            /// </summary>
            private string[] matchErrNum(int errnum) {
                string[] ret = new string[2];

                switch (errnum) {
                    case 4:
                        ret[1] = "ファイル入力時にエラーが起きました。";
                        ret[0] = "2011";
                        break;
                    case 5:
                        ret[1] = "ファイル出力時にエラーが起きました。";
                        ret[0] = "2011";
                        break;
                    case 6:
                        ret[1] = "メモリを獲得できませんでした。";
                        ret[0] = "5008";
                        break;
                    case 14:
                    case 15:
                        ret[1] = "ヒープ領域を作成できませんでした。";
                        ret[0] = "5008";
                        break;
                    case 10:
                        ret[1] = "公的個人認証に必要な証明書が存在しません。";
                        ret[0] = "5009";
                        break;
                    case 19:
                        ret[1] = "ICカードアクセスができませんでした。";
                        ret[0] = "5010";
                        break;
                    default:
                        ret[1] = "署名値を求めることに失敗しました。";
                        ret[0] = "5005";
                        break;
                }
                return ret;
            }
        }
        #endregion
    }
}
