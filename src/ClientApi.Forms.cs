/*
 * Exposes COM-visible ClientApi entry points that copy, add, save, preview and delete application
 * form templates, return to the previous screen, and rebuild the form XML from values held in the
 * embedded browser. Each entry point except the attached-file preview first rejects empty
 * arguments with an ERROR ReturnValues. Several entry points then refresh the work files through
 * F3egclXMLDataAppli_Disp2WorkFile before they convert, delete or map, and each stops at the first
 * step whose procStatus is not OK. Unexpected exceptions are wrapped in a FormApplicationException
 * with code 9020, logged through FormeGovLogger and rethrown. The attached-file preview is the
 * exception: it returns an error result instead. The methods share the class fields webBrowser and
 * applyInfoBeanList.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using zentaLio.application.windsys;
using zentaLio.application.minezo;

namespace zentaLio
{
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]

    public partial class ClientApi
    {
        #region 申請書雛形受領
        /// <summary>
        /// 共通[手続ｺﾋﾟｰ:申請書雛形]
        /// </summary>
        /// <param name="identifier">識別コード</param>
        /// <param name="applyFormProcId">ｺﾋﾟｰ対象手続ＩＤ</param>
        /// <param name="applyFormFileName">ｺﾋﾟｰ対象申請フォーマットファイル名</param>
        /// <param name="nextApplyFormFileName">コピー先申請フォーマットファイル名</param>
        /// <param name="tagMappingFileName">申請書雛形と入力画面とのタグオブジェクト対応定義ファイル名</param>
        /// <returns>処理結果情報</returns>
        public ReturnValues F3egclXMLDataAppli_copyForm(string identifier, string applyFormProcId, string applyFormFileName, string nextApplyFormFileName, string tagMappingFileName)
        {
            ReturnValues returnValues = null;
            string methodName = "F3egclXMLDataAppli_copyForm";
            // Reflection yields this method's own name, which the catch passes to
            // FormApplicationException and to the logger so the log entry points at this entry
            // point.
            string callMethod = MethodBase.GetCurrentMethod().Name;

            try
            {
                //----------入力値チェック----------
                if (string.IsNullOrEmpty(identifier))
                {
                    // An empty identifier is reported with E1007, and every other missing argument
                    // below uses E4001. The checks run in parameter order, so only the first empty
                    // argument is reported.
                    return returnValues = new ReturnValues(ERROR, ErrorCode.ERROR_E1007_LEVEL, LOG_LEVEL_FATAL, ("procName:" + identifier), null, null);
                }

                if (string.IsNullOrEmpty(applyFormProcId))
                {
                    // The message is the label followed by the value, so a null applyFormProcId
                    // gives the text "applyFormProcId:", because null concatenates as empty.
                    return returnValues = new ReturnValues(ERROR, ErrorCode.ERROR_E4001_LEVEL, LOG_LEVEL_FATAL, ("applyFormProcId:" + applyFormProcId), null, null);
                }

                if (string.IsNullOrEmpty(applyFormFileName))
                {
                    return returnValues = new ReturnValues(ERROR, ErrorCode.ERROR_E4001_LEVEL, LOG_LEVEL_FATAL, ("applyFormFileName:" + applyFormFileName), null, null);
                }

                // tagMappingFileName is not checked here and goes to the tag-mapping step exactly
                // as received.
                if (string.IsNullOrEmpty(nextApplyFormFileName))
                {
                    return returnValues = new ReturnValues(ERROR, ErrorCode.ERROR_E4001_LEVEL, LOG_LEVEL_FATAL, ("nextApplyFormFileName:" + nextApplyFormFileName), null, null);
                }

                //----------手続ｺﾋﾟｰ:申請書雛形----------
                methodName = "copyApplication";
                // Copies the template of applyFormProcId under nextApplyFormFileName. The tag
                // mapping below is attempted only when this copy reports OK.
                returnValues = copyApplication(identifier, applyFormProcId, applyFormFileName, nextApplyFormFileName);

                // Any status other than OK, ERROR included, is handed back exactly as
                // copyApplication produced it.
                if (returnValues.procStatus != OK)
                {
                    return returnValues;
                }

                //----------申請書雛形と入力画面とのタグオブジェクト対応----------
                methodName = "F3egclInitAppli_tagMapping";
                // The mapping uses the source procedure and its original file name rather than the
                // copy's new name. Its result is wrapped in a new ReturnValues before procStatus
                // is read.
                returnValues = new ReturnValues(F3egclInitAppli_tagMapping(identifier, applyFormProcId, applyFormFileName, tagMappingFileName));

                if (returnValues.procStatus != OK)
                {
                    return returnValues;
                }

                // Success is reported as a fresh OK result, so no details carried by the copy or
                // mapping results reach the caller.
                returnValues = new ReturnValues(OK, OK, String.Empty, String.Empty, null, null);
                return returnValues;
            }
            catch (Exception e)
            {
                //予期せぬエラー処理
                var fae = new FormApplicationException(9020, string.Empty, CLASS_NO, string.Empty, e, method: @callMethod);
                returnValues = new ReturnValues(ERROR, ErrorCode.ERROR_E9020_LEVEL, LOG_LEVEL_FATAL, MESSAGE_EXCEPTION + e.Message, fae, null);
                FormeGovLogger.writeExceptionMessage(GetType().Name, @callMethod, fae); // 共通ログ出力
                // The exception is logged first and then rethrown, so callers receive the wrapped
                // FormApplicationException with the original exception inside rather than an error
                // ReturnValues.
                throw fae;
            }
        }

        /// <summary>
        /// 共通[追加読込(ﾌｧｲﾙ名表示)：申請書雛形]
        /// </summary>
        /// <param name="identifier">識別コード</param>
        /// <param name="applyFormProcId">ｺﾋﾟｰ対象手続ＩＤ</param>
        /// <param name="applyFormFileName">ｺﾋﾟｰ対象申請フォーマットファイル名</param>
        /// <returns>処理結果情報</returns>
        public ReturnValues F3egclXMLDataAppli_addForm(string identifier, string applyFormProcId, string applyFormFileName)
        {
            ReturnValues returnValues = null;
            string methodName = "F3egclXMLDataAppli_addForm";
            string callMethod = MethodBase.GetCurrentMethod().Name;

            try
            {
                //----------入力値チェック----------
                if (string.IsNullOrEmpty(identifier))
                {
                    return returnValues = new ReturnValues(ERROR, ErrorCode.ERROR_E1007_LEVEL, LOG_LEVEL_FATAL, ("identifier:" + identifier), null, null);
                }

                if (string.IsNullOrEmpty(applyFormProcId))
                {
                    return returnValues = new ReturnValues(ERROR, ErrorCode.ERROR_E4001_LEVEL, LOG_LEVEL_FATAL, ("applyFormProcId:" + applyFormProcId), null, null);
                }

                if (string.IsNullOrEmpty(applyFormFileName))
                {
                    return returnValues = new ReturnValues(ERROR, ErrorCode.ERROR_E4001_LEVEL, LOG_LEVEL_FATAL, ("applyFormFileName:" + applyFormFileName), null, null);
                }

               
                // Delegates to F3egclXMLDataAppli_Disp2WorkFile with the stylesheet flag fixed to
                // false. Its result, OK or not, is returned unchanged.
                returnValues = this.F3egclXMLDataAppli_Disp2WorkFile(identifier, applyFormProcId, applyFormFileName, false, out methodName);

                return returnValues;
            }
            catch (Exception e)
            {
                //予期せぬエラー処理
                var fae = new FormApplicationException(9020, string.Empty, CLASS_NO, string.Empty, e, method: @callMethod);
                returnValues = new ReturnValues(ERROR, ErrorCode.ERROR_E9020_LEVEL, LOG_LEVEL_FATAL, MESSAGE_EXCEPTION + e.Message, fae, null);
                FormeGovLogger.writeExceptionMessage(GetType().Name, @callMethod, fae); // 共通ログ出力
                throw fae;
            }
        }

        /// <summary>
        /// 共通[データ読込(XML書き出し)：申請書雛形]
        /// </summary>
        /// <param name="identifier">識別コード</param>
        /// <param name="applyFormProcId">ｺﾋﾟｰ対象手続ＩＤ</param>
        /// <param name="applyFormFileName">ｺﾋﾟｰ対象申請フォーマットファイル名</param>
        /// <param name="addStylesheetFlag">スタイルシート挿入フラグ</param>
        /// <returns>処理結果情報</returns>
        public ReturnValues F3egclXMLDataAppli_saveAppliData(string identifier, string applyFormProcId, string applyFormFileName, bool addStylesheetFlag)
        {
            ReturnValues returnValues = null;
            string methodName = "F3egclXMLDataAppli_saveAppliData";
            string callMethod = MethodBase.GetCurrentMethod().Name;

            try
            {
                //----------入力値チェック----------
                if (string.IsNullOrEmpty(identifier))
                {
                    return returnValues = new ReturnValues(ERROR, ErrorCode.ERROR_E1007_LEVEL, LOG_LEVEL_FATAL, ("identifier:" + identifier), null, null);
                }

                if (string.IsNullOrEmpty(applyFormProcId))
                {
                    return returnValues = new ReturnValues(ERROR, ErrorCode.ERROR_E4001_LEVEL, LOG_LEVEL_FATAL, ("applyFormProcId:" + applyFormProcId), null, null);
                }

                if (string.IsNullOrEmpty(applyFormFileName))
                {
                    return returnValues = new ReturnValues(ERROR, ErrorCode.ERROR_E4001_LEVEL, LOG_LEVEL_FATAL, ("applyFormFileName:" + applyFormFileName), null, null);
                }


                // Follows the same path as F3egclXMLDataAppli_addForm, with the same three checks,
                // except that addStylesheetFlag is passed through. The two entry points therefore
                // differ only in that flag.
                returnValues = this.F3egclXMLDataAppli_Disp2WorkFile(identifier, applyFormProcId, applyFormFileName, addStylesheetFlag, out methodName);

                return returnValues;
            }
            catch (Exception e)
            {
                //予期せぬエラー処理
                var fae = new FormApplicationException(9020, string.Empty, CLASS_NO, string.Empty, e, method: @callMethod);
                returnValues = new ReturnValues(ERROR, ErrorCode.ERROR_E9020_LEVEL, LOG_LEVEL_FATAL, MESSAGE_EXCEPTION + e.Message, fae, null);
                FormeGovLogger.writeExceptionMessage(GetType().Name, @callMethod, fae); // 共通ログ出力
                throw fae;
            }
        }

        /// <summary>
        /// 共通[ファイル添付(プレビュー)]
        /// </summary>
        /// <param name="fileName">プレビュー対象ファイル名</param>
        /// <returns>処理結果情報</returns>
        public ReturnValues F3egclXMLDataAppli_previewAttachedFile(string fileName)
        {
            ReturnValues returnValues = null;
            string methodName = "F3egclXMLDataAppli_previewAttachedFile";

            try
            {
                //ファイルパスをアプリケーションのホームディレクトリで作成(ﾃﾞｨｽﾌﾟﾚｲ用申請HTML)
                var filePath = Path.Combine(Path.Combine(application.common.AppliCommonUtility.CLIENT_WORK_FOLDER, KOUBUNSHO_FOLDER_NAME),
                        fileName + ".html");

                // The path is CLIENT_WORK_FOLDER, then KOUBUNSHO_FOLDER_NAME, then fileName plus
                // ".html", so a fileName of "doc1" opens doc1.html in that folder. A null fileName
                // still yields a name of ".html". Only on macOS is the file opened in a browser;
                // on other platforms nothing is opened and the method still returns OK.
                if (shim.ShimMethods.IsMacOS())
                {
                    // new Uri needs an absolute path. A relative one raises UriFormatException,
                    // which the catch below turns into an error result.
                    shim.ShimMethods.OSX_OpenBrowser(new Uri(filePath));
                }

                returnValues = new ReturnValues(OK, OK, String.Empty, String.Empty, null, null);
                return returnValues;
            }
            catch (Exception e)
            {
                //予期せぬエラー処理
                returnValues = new ReturnValues(ERROR, 9999, LOG_LEVEL_FATAL, e.Message, e, null);
                // Unlike the other entry points here, a failure is returned as an ERROR result
                // with code 9999 and the raw exception, and nothing is logged or rethrown.
                return returnValues;
            }
        }

        /// <summary>
        /// 共通[画面表示(起動時)：申請書雛形]
        /// </summary>
        /// <param name="identifier">識別コード</param>
        /// <param name="applyFormProcId">ｺﾋﾟｰ対象手続ＩＤ</param>
        /// <param name="applyFormFileName">ｺﾋﾟｰ対象申請フォーマットファイル名</param>
        /// <param name="previewFormFileName">プレビュー申請フォーマットファイル名</param>
        /// <param name="addSignFlag">署名付き物理文書添付有無フラグ</param>
        /// <returns>処理結果情報</returns>
        public ReturnValues F3egclXMLDataAppli_previewForm(string identifier, string applyFormProcId, string applyFormFileName, string previewFormFileName, string addSignFlag)
        {
            ReturnValues returnValues = null;
            string methodName = "F3egclXMLDataAppli_previewForm";
            string callMethod = MethodBase.GetCurrentMethod().Name;

            try
            {
                //----------入力値チェック----------
                if (string.IsNullOrEmpty(identifier))
                {
                    return returnValues = new ReturnValues(ERROR, ErrorCode.ERROR_E1007_LEVEL, LOG_LEVEL_FATAL, ("identifier:" + identifier), null, null);
                }

                if (string.IsNullOrEmpty(applyFormProcId))
                {
                    return returnValues = new ReturnValues(ERROR, ErrorCode.ERROR_E4001_LEVEL, LOG_LEVEL_FATAL, ("applyFormProcId:" + applyFormProcId), null, null);
                }

                if (string.IsNullOrEmpty(applyFormFileName))
                {
                    return returnValues = new ReturnValues(ERROR, ErrorCode.ERROR_E4001_LEVEL, LOG_LEVEL_FATAL, ("applyFormFileName:" + applyFormFileName), null, null);
                }

                if (string.IsNullOrEmpty(previewFormFileName))
                {
                    return returnValues = new ReturnValues(ERROR, ErrorCode.ERROR_E4001_LEVEL, LOG_LEVEL_FATAL, ("previewFormFileName:" + previewFormFileName), null, null);
                }

                // addSignFlag must be non-empty and is then parsed by Convert.ToBoolean. Only text
                // such as "true" or "False" passes; any other value throws FormatException and
                // ends in the 9020 catch.
                if (string.IsNullOrEmpty(addSignFlag))
                {
                    return returnValues = new ReturnValues(ERROR, ErrorCode.ERROR_E4001_LEVEL, LOG_LEVEL_FATAL, ("addSignFlag:" + addSignFlag), null, null);
                }

                //署名付き物理文書の添付がある場合はデータ状態（ＳＶ側データ）による申請書プレビューにて表示するため、
                //dispで取得したデータを使用しないのでデータ取得をしません。
                if (!Convert.ToBoolean(addSignFlag))
                {
                    // When the flag is false, the work files are refreshed first, and a failed
                    // refresh stops before any HTML is produced. When it is true, the conversion
                    // below runs on whatever work files already exist.
                    returnValues = this.F3egclXMLDataAppli_Disp2WorkFile(identifier, applyFormProcId, applyFormFileName, false, out methodName);
                    if (returnValues.procStatus != OK)
                    {
                        return returnValues;
                    }
                }

                //----------申請書プレビュー----------
                Xml2HtmlClass xml2Html = new Xml2HtmlClass();
                methodName = "xml2Html";
                // The conversion is driven by previewFormFileName, not applyFormFileName, and its
                // result is returned as is.
                returnValues = xml2Html.xml2Html(identifier, applyFormProcId, previewFormFileName);

                return returnValues;
            }
            catch (Exception e)
            {
                //予期せぬエラー処理
                var fae = new FormApplicationException(9020, string.Empty, CLASS_NO, string.Empty, e, method: @callMethod);
                returnValues = new ReturnValues(ERROR, ErrorCode.ERROR_E9020_LEVEL, LOG_LEVEL_FATAL, MESSAGE_EXCEPTION + e.Message, fae, null);
                FormeGovLogger.writeExceptionMessage(GetType().Name, @callMethod, fae); // 共通ログ出力
                throw fae;
            }
        }

        /// <summary>
        /// 共通[プレビュー：プレビューファイル名変更]
        /// </summary>
        /// <param name="identifier">識別コード</param>
        /// <param name="procName">HTML変換対象手続ＩＤ</param>
        /// <param name="sendHtml">HTML</param>
        /// <returns>処理結果情報</returns>
        /// <remarks>
        /// previewFormConfirmメソッド修正時、保存処理も修正する必要があるためここに記述しています。
        /// </remarks>
        public ReturnValues F3egclXMLDataAppli_previewFormConfirm(string identifier, string procName, string sendHtml)
        {
            ReturnValues returnValues = null;
            string methodName = "F3egclXMLDataAppli_previewFormConfirm";

            try
            {
                //入力値チェック
                if (string.IsNullOrEmpty(identifier))
                {
                    return returnValues = new ReturnValues(ERROR, ErrorCode.ERROR_E1007_LEVEL, LOG_LEVEL_FATAL, ("identifier:" + identifier), null, null);
                }

                if (string.IsNullOrEmpty(procName))
                {
                    return returnValues = new ReturnValues(ERROR, ErrorCode.ERROR_E4001_LEVEL, LOG_LEVEL_FATAL, ("procName:" + procName), null, null);
                }

                if (string.IsNullOrEmpty(sendHtml))
                {
                    return returnValues = new ReturnValues(ERROR, ErrorCode.ERROR_E4001_LEVEL, LOG_LEVEL_FATAL, ("sendHtml:" + sendHtml), null, null);
                }

                Xml2HtmlClass xml2Html = new Xml2HtmlClass();
                methodName = "xml2Html";
                // Converts the caller-supplied HTML text for procName through xml2HtmlConvert.
                // Unlike F3egclXMLDataAppli_previewForm, no work-file refresh runs first.
                returnValues = xml2Html.xml2HtmlConvert(identifier, procName, sendHtml);
                return returnValues;
            }
            catch (Exception e)
            {
                //予期せぬエラー処理
                var fae = new FormApplicationException(9020, string.Empty, CLASS_NO, string.Empty, e, method: MethodBase.GetCurrentMethod().Name);
                returnValues = new ReturnValues(ERROR, ErrorCode.ERROR_E9020_LEVEL, LOG_LEVEL_FATAL, MESSAGE_EXCEPTION + e.Message, fae, null);
                FormeGovLogger.writeExceptionMessage(GetType().Name, MethodBase.GetCurrentMethod().Name, fae); // 共通ログ出力
                throw fae;
            }
        }

        /// <summary>
        /// 共通[削除:申請書雛形]
        /// </summary>
        /// <param name="identifier">識別コード</param>
        /// <param name="applyFormProcId">ｺﾋﾟｰ対象手続ＩＤ</param>
        /// <param name="applyFormFileName">ｺﾋﾟｰ対象申請フォーマットファイル名</param>
        /// <param name="deleteFormProcId">削除対象手続ＩＤ</param>
        /// <param name="deleteFormFileName">削除対象申請フォーマットファイル名</param>
        /// <param name="addCopiedFormFlag">削除対象手続ｺﾋﾟｰ時追加申請フォーマットファイル名</param>
        /// <returns>処理結果情報</returns>
        public ReturnValues F3egclXMLDataAppli_deleteForm(string identifier, string applyFormProcId, string applyFormFileName, string deleteFormProcId, string deleteFormFileName, string addCopiedFormFlag)
        {
            ReturnValues returnValues = null;
            string methodName = "F3egclXMLDataAppli_deleteForm";
            string callMethod = MethodBase.GetCurrentMethod().Name;

            try
            {
                //----------入力値チェック----------
                if (string.IsNullOrEmpty(identifier))
                {
                    return returnValues = new ReturnValues(ERROR, ErrorCode.ERROR_E1007_LEVEL, LOG_LEVEL_FATAL, ("identifier:" + identifier), null, null);
                }

                if (string.IsNullOrEmpty(applyFormProcId))
                {
                    return returnValues = new ReturnValues(ERROR, ErrorCode.ERROR_E4001_LEVEL, LOG_LEVEL_FATAL, ("applyFormProcId:" + applyFormProcId), null, null);
                }

                if (string.IsNullOrEmpty(applyFormFileName))
                {
                    return returnValues = new ReturnValues(ERROR, ErrorCode.ERROR_E4001_LEVEL, LOG_LEVEL_FATAL, ("applyFormFileName:" + applyFormFileName), null, null);
                }

                if (string.IsNullOrEmpty(deleteFormProcId))
                {
                    return returnValues = new ReturnValues(ERROR, ErrorCode.ERROR_E4001_LEVEL, LOG_LEVEL_FATAL, ("deleteFormProcId:" + deleteFormProcId), null, null);
                }

                if (string.IsNullOrEmpty(deleteFormFileName))
                {
                    return returnValues = new ReturnValues(ERROR, ErrorCode.ERROR_E4001_LEVEL, LOG_LEVEL_FATAL, ("deleteFileName:" + deleteFormFileName), null, null);
                }

                if (string.IsNullOrEmpty(addCopiedFormFlag))
                {
                    return returnValues = new ReturnValues(ERROR, ErrorCode.ERROR_E4001_LEVEL, LOG_LEVEL_FATAL, ("addCopiedFormFlag:" + addCopiedFormFlag), null, null);
                }

                // Parsing makes any flag other than true/false text throw FormatException. The
                // catch turns that into a 9020 exception before any work file is refreshed or
                // deleted.
                Convert.ToBoolean(addCopiedFormFlag);

                //----------データ受領:申請書雛形(起動時）----------
                returnValues = this.F3egclXMLDataAppli_Disp2WorkFile(identifier, applyFormProcId, applyFormFileName, false, out methodName);

                // The work files of the procedure that stays are refreshed before anything is
                // deleted. If that refresh fails, no file and no application info is removed.
                if (returnValues.procStatus != OK)
                {
                    return returnValues;
                }

                //----------指定した手順ファイル削除----------
                methodName = "AppliCommonUtility.getProcFolderPath";
                // The folder is resolved for deleteFormProcId, the procedure being removed, not
                // for applyFormProcId.
                string procPath = application.common.AppliCommonUtility.getProcFolderPath(identifier, deleteFormProcId);

                DeleteFileClass deleteFile = new DeleteFileClass();
                methodName = "deleteFile";
                // deleteFile receives the folder and deleteFormFileName.
                // F3egclXMLDataAppli_deleteFormPartSign instead passes only the folder, to
                // deleteFolder.
                returnValues = deleteFile.deleteFile(procPath, deleteFormFileName);

                if (returnValues.procStatus != OK)
                {
                    return returnValues;
                }

                //----------削除対象情報削除----------
                methodName = "delApplicationInfo";
                // Single requires exactly one applyInfoBeanList entry whose procId equals
                // deleteFormProcId. Zero or duplicate entries throw InvalidOperationException,
                // which reaches the 9020 catch after the file has already been deleted.
                var applyInfo = applyInfoBeanList.Where(a => a.procId.Equals(deleteFormProcId)).Select(a => a.applyId).Single();
                // The result of delApplicationInfo becomes this method's result unchanged.
                returnValues = new SignatureAppli().delApplicationInfo(identifier, deleteFormFileName, deleteFormProcId, applyInfo);

                return returnValues;
            }
            catch (Exception e)
            {
                //予期せぬエラー処理
                var fae = new FormApplicationException(9020, string.Empty, CLASS_NO, string.Empty, e, method: @callMethod);
                returnValues = new ReturnValues(ERROR, ErrorCode.ERROR_E9020_LEVEL, LOG_LEVEL_FATAL, MESSAGE_EXCEPTION + e.Message, fae, null);
                FormeGovLogger.writeExceptionMessage(GetType().Name, @callMethod, fae); // 共通ログ出力
                throw fae;
            }
        }

        /// <summary>
        /// 共通[削除:申請行全体(申請書雛形＋添付文書）]
        /// </summary>
        /// <param name="identifier">識別コード</param>
        /// <param name="deleteFormProcId">削除対象手続ＩＤ</param>
        /// <param name="applyFormProcId">手続ＩＤ</param>
        /// <param name="applyFormFileName">申請フォーマットファイル名</param>
        /// <returns>処理結果情報</returns>
        public ReturnValues F3egclXMLDataAppli_deleteFormPartSign(string identifier, string deleteFormProcId, string applyFormProcId, string applyFormFileName = null)
        {
            ReturnValues returnValues = null;
            string methodName = "F3egclXMLDataAppli_deleteFormPartSign";
            string callMethod = MethodBase.GetCurrentMethod().Name;

            try
            {
                //----------入力値チェック----------
                if (string.IsNullOrEmpty(identifier))
                {
                    return returnValues = new ReturnValues(ERROR, ErrorCode.ERROR_E1007_LEVEL, LOG_LEVEL_FATAL, ("identifier:" + identifier), null, null);
                }

                if (string.IsNullOrEmpty(deleteFormProcId))
                {
                    return returnValues = new ReturnValues(ERROR, ErrorCode.ERROR_E4001_LEVEL, LOG_LEVEL_FATAL, ("deleteFormProcId:" + deleteFormProcId), null, null);
                }

                // A null or empty applyFormProcId skips the refresh, so a row can be deleted
                // without naming a remaining procedure. applyFormFileName defaults to null and is
                // not checked here.
                if (!string.IsNullOrEmpty(applyFormProcId))
                {
                    //----------データ受領:申請書雛形(起動時）----------
                    returnValues = this.F3egclXMLDataAppli_Disp2WorkFile(identifier, applyFormProcId, applyFormFileName, false, out methodName);

                    if (returnValues.procStatus != OK)
                    {
                        return returnValues;
                    }
                }
                //----------指定した手順ファイル削除----------
                methodName = "AppliCommonUtility.getProcFolderPath";
                string procPath = application.common.AppliCommonUtility.getProcFolderPath(identifier, deleteFormProcId);

                DeleteFileClass deleteFile = new DeleteFileClass();
                methodName = "deleteFile";
                // deleteFolder is given the whole procedure folder path rather than a file name.
                // Unlike F3egclXMLDataAppli_deleteForm, no applyInfoBeanList entry is looked up or
                // removed here.
                returnValues = deleteFile.deleteFolder(procPath);

                return returnValues;
            }
            catch (Exception e)
            {
                //予期せぬエラー処理
                var fae = new FormApplicationException(9020, string.Empty, CLASS_NO, string.Empty, e, method: @callMethod);
                returnValues = new ReturnValues(ERROR, ErrorCode.ERROR_E9020_LEVEL, LOG_LEVEL_FATAL, MESSAGE_EXCEPTION + e.Message, fae, null);
                FormeGovLogger.writeExceptionMessage(GetType().Name, @callMethod, fae); // 共通ログ出力
                throw fae;
            }
        }

        #endregion


        #region 前の画面
        /// <summary>
        /// 共通[前の画面]
        /// </summary>
        /// <param name="identifier">識別コード</param>
        /// <returns>処理結果情報</returns>
        public ReturnValues F3egclXMLDataAppli_backProcess(string identifier)
        {
            ReturnValues returnValues = null;
            string methodName = "F3egclXMLDataAppli_backProcess";
            string callMethod = MethodBase.GetCurrentMethod().Name;

            try
            {
                //入力値チェック
                if (string.IsNullOrEmpty(identifier))
                {
                    return returnValues = new ReturnValues(ERROR, ErrorCode.ERROR_E1007_LEVEL, LOG_LEVEL_FATAL, "identifier:" + identifier, null, null);
                }

                // 識別コードのレジストリへの保存はinitWorkData
                InitWorkDataClass initWorkData = new InitWorkDataClass();
                methodName = "initWorkData";
                // initWorkData takes no arguments; the identifier is only checked for emptiness in
                // this method.
                returnValues = initWorkData.initWorkData();

                // Browser access permission is released even when initWorkData reports an error,
                // and that initWorkData result is still what the caller receives.
                webBrowser.ReleaseAccessPermission();

                return returnValues;
            }
            catch (Exception e)
            {
                //予期せぬエラー処理
                var fae = new FormApplicationException(9020, string.Empty, CLASS_NO, string.Empty, e, method: @callMethod);
                returnValues = new ReturnValues(ERROR, ErrorCode.ERROR_E9020_LEVEL, LOG_LEVEL_FATAL, MESSAGE_EXCEPTION + e.Message, fae, null);
                FormeGovLogger.writeExceptionMessage(GetType().Name, @callMethod, fae); // 共通ログ出力
                throw fae;
            }
        }

        #endregion

        #region ＸＭＬ情報受領
        /// <summary>
        /// 共通[タグ対応付けＸＭＬ文書受領]
        /// </summary>
        /// <param name="mappingXMLDoc">タグ対応付けXML文書</param>
        /// <param name="structureXMLDoc">申請書雛形構造定義XML文書</param>
        /// <param name="repeatXMLDoc">繰り返し構造入力情報定義XML文書</param>
        /// <returns>処理結果情報</returns>
        public ReturnValues F3egclXMLDataAppli_getXMLFormInfo(string structureXMLDoc, string mappingXMLDoc, string repeatXMLDoc)
        {
            ReturnValues returnValues = null;
            string methodName = null;
            string callMethod = MethodBase.GetCurrentMethod().Name;
            try
            {
                //入力値チェックはgetXMLFormInfoで実施

                //----------タグ対応付けＸＭＬ文書受領----------
                methodName = "F3egclXMLDataAppli_getXMLFormInfo";
                XMLDataAppli xmlDataAppli = new XMLDataAppli();
                // Every later call in this method uses this same xmlDataAppli instance, so a
                // failure here returns before the browser is read at all.
                returnValues = xmlDataAppli.getXMLFormInfo(structureXMLDoc, mappingXMLDoc, repeatXMLDoc);

                if (returnValues.procStatus != OK)
                {
                    return returnValues;
                }

                //処理継続
                string eleId = "";
                string setValue = "";

                //ブラウザの項目情報を再取得します。
                returnValues = xmlDataAppli.getItemCount();

                if (returnValues.procStatus != OK)
                {
                    return returnValues;
                }

                // The item count arrives as others[0] and is converted with Convert.ToInt32. A
                // count of 0 skips the loop and goes straight to getXMLDoc with no values written.
                int iItemCount = Convert.ToInt32(returnValues.others[0]);

                //ブラウザの値を登録情報に再設定します。
                for (int i = 0; i < iItemCount; i++)
                {
                    // For each index i, the item name is read first and then its repeat flag. The
                    // first non-OK step ends the whole method, and items before it have already
                    // been written.
                    returnValues = xmlDataAppli.getItemName(i);

                    if (returnValues.procStatus != OK)
                    {
                        return returnValues;
                    }

                    eleId = (string)returnValues.others[0];

                    returnValues = xmlDataAppli.isRepeatItem(i);

                    if (returnValues.procStatus != OK)
                    {
                        return returnValues;
                    }

                    // others[0] is cast to bool. Repeat items are left untouched and never read
                    // from the page.
                    if (!(bool)returnValues.others[0])
                    {
                        //繰り返し項目ではない場合のみ設定する
                        setValue = Convert.ToString(webBrowser.InvokeScript("F3egclGetValue", new object[] { eleId }));
                        returnValues = xmlDataAppli.setItemValue(i, setValue);

                        if (returnValues.procStatus != OK)
                        {
                            return returnValues;
                        }
                    }
                }

                //再作成したＸＭＬ文書を返却します。
                returnValues = xmlDataAppli.getXMLDoc();

                // The rebuilt document comes back inside the ReturnValues from getXMLDoc, which is
                // returned unchanged.
                return returnValues;
            }
            catch (Exception e)
            {
                //予期せぬエラー処理
                var fae = new FormApplicationException(9020, string.Empty, CLASS_NO, string.Empty, e, method: @callMethod);
                returnValues = new ReturnValues(ERROR, ErrorCode.ERROR_E9020_LEVEL, LOG_LEVEL_FATAL, MESSAGE_EXCEPTION + e.Message, fae, null);
                FormeGovLogger.writeExceptionMessage(GetType().Name, @callMethod, fae); // 共通ログ出力
                throw fae;
            }
        }


        #endregion

    }
}
