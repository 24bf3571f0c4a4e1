/*
 * Provides the save entry points that call the signing services and then let the user confirm the
 * save in a dialog, plus a call that verifies signatures. Both save entry points check their
 * arguments, require signFlag to be exactly "1", split ":::"-separated ID lists, optionally
 * deserialize certificate info from JSON, call the service, and build one ApplicationFileBean from
 * the shared appliFileNameList and attachFileNameList fields for SaveDataWindow. A cancelled
 * dialog restores the application data and returns status 1. Any other non-OK dialog result
 * restores it and returns error 3019. The applyInfoBeanList entry with actionType "4" is the copy
 * source whose kousei.xml supplies attached-file names.
 */
using zentaLio;
using zentaLio.application.windsys;
using zentaLio.application.minezo;
using zentaLio.bean;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
namespace zentaLio
{
    
    public partial class ClientApi
    {
        #region 本人確認情報受領

        /// <summary>
        /// 共通[署名付きデータのＳＶ書き出し]
        /// </summary>
        /// <param name="identifier">識別コード</param>
        /// <param name="procIdListStr">書き出し対象手続ＩＤリスト（:::区切りで指定）</param>
        /// <param name="fabFormFileName">ＦＡＢ形式申請書雛形ファイル名</param>
        /// <param name="signFlag">電子署名有無フラグ</param>
        /// <param name="addSignFlag">署名付き物理文書添付有無フラグ</param>
        /// <param name="signInfoJson">署名用証明書情報（Json形式の文字列）</param>
        /// <param name="signatureId">署名情報</param>
        /// <returns>処理結果情報</returns>
        public ReturnValues F3egclFileManageAppli_SignAndSave(string identifier, string procIdListStr, string fabFormFileName, string signFlag, string addSignFlag, string signInfoJson, string signatureId)
        {
            ReturnValues returnValues = null;
            string methodName = "F3egclFileManageAppli_SignAndSave";
            string callMethod = MethodBase.GetCurrentMethod().Name;
            try
            {
                //入力値チェック

                if (string.IsNullOrEmpty(identifier))
                {
                    return returnValues = new ReturnValues(ERROR, ErrorCode.ERROR_E1007_LEVEL, LOG_LEVEL_FATAL, ("identifier:" + identifier), null, null);
                }

                if (string.IsNullOrEmpty(procIdListStr))
                {
                    return returnValues = new ReturnValues(ERROR, ErrorCode.ERROR_E4001_LEVEL, LOG_LEVEL_FATAL, ("procIdListStr:" + procIdListStr), null, null);
                }

                if (string.IsNullOrEmpty(fabFormFileName))
                {
                    return returnValues = new ReturnValues(ERROR, ErrorCode.ERROR_E4001_LEVEL, LOG_LEVEL_FATAL, ("fabFormFileName:" + fabFormFileName), null, null);
                }

                // The comparison is exact on the string "1", so null, " 1" and "true" are all
                // rejected with E4001.
                if (!"1".Equals(signFlag))
                {
                    //電子署名有無フラグは常に1（署名する）を指定
                    return returnValues = new ReturnValues(ERROR, ErrorCode.ERROR_E4001_LEVEL, LOG_LEVEL_FATAL, ("signFlag:" + signFlag), null, null);
                }

                if (string.IsNullOrEmpty(addSignFlag))
                {
                    return returnValues = new ReturnValues(ERROR, ErrorCode.ERROR_E4001_LEVEL, LOG_LEVEL_FATAL, ("addSignFlag:" + addSignFlag), null, null);
                }
                SignCertificateInfoBean signCertificateInfo = null;
                // Certificate info is optional. Empty JSON leaves signCertificateInfo null, and
                // JSON that fails to deserialize is only logged, so signing also proceeds with
                // null in that case.
                if (!string.IsNullOrEmpty(signInfoJson))
                {
                    try
                    {
                        signCertificateInfo = JsonUtil.Deserialize<SignCertificateInfoBean>(signInfoJson);
                    }
                    catch (Exception e)
                    {
                        FormeGovLogger.writeExceptionMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, e);
                    }
                }
                string[] splitChars = { ":::" };
                // Splitting with StringSplitOptions.None keeps empty entries. "P1:::P2" gives [P1,
                // P2], "P1::::::P2" gives [P1, "", P2], and a trailing ":::" adds a final empty
                // ID.
                List<string> procIdList = new(procIdListStr.Split(splitChars, StringSplitOptions.None));
                // Convert.ToBoolean accepts only true/false text, in any case. "1" or "yes" throws
                // FormatException and ends in the 9020 catch before anything is saved.
                var addSignFlagBool = Convert.ToBoolean(addSignFlag);
                //------署名とデータ保存
                returnValues = this.saveXmlAndSign(identifier, procIdList, fabFormFileName, signFlag, out methodName, true, addSignFlagBool, signatureId, signCertificateInfo);
                // saveXmlAndSign receives the parsed list, the literal signFlag, the boolean flag
                // and the possibly null certificate info. A failure returns before the name lists
                // are touched.
                if (returnValues.procStatus != OK)
                {
                    return returnValues;
                }

                //---------申請書名と添付文書名の一覧を作り直します
                appliFileNameList = new();
                attachFileNameList = new();

                methodName = "signatureAppli.init";
                // init is called with webBrowser before any name list is read from the template
                // files.
                var signatureAppli = new SignatureAppli();

                //準備
                signatureAppli.init(webBrowser);

                // Names are gathered for every entry of applyInfoBeanList, not only for the IDs in
                // procIdListStr. With two entries, the lists take the names from
                // folder1/fabFormFileName and then from folder2/fabFormFileName, in that order.
                foreach (var item in applyInfoBeanList)
                {
                    string procPath = application.common.AppliCommonUtility.getProcFolderPath(identifier, item.procId);
                    appliFileNameList.AddRange(signatureAppli.getAppliFormNameList(Path.Combine(procPath, fabFormFileName)));
                    attachFileNameList.AddRange(signatureAppli.getAttachedDocNameList(Path.Combine(procPath, fabFormFileName)));
                }


                List<ApplicationFileBean> applicationFileList = new();
                ApplicationFileBean applicationFileBean = new();
                applicationFileBean.applicationNameList = appliFileNameList;
                applicationFileBean.attachedDocNameList = attachFileNameList;
                // The dialog gets a single ApplicationFileBean holding all form names and all
                // attached-document names together.
                applicationFileList.Add(applicationFileBean);

                // データ保存画面を表示
                PostProcessAppli postProcessAppli = new ();
                methodName = "sd.ShowDialog";

                // SaveDataWindow and ShowDialog go through the platform UI caller. The dialog
                // object is opaque here, and only the UIResult is used.
                object sd = shim.ShimMethods.GetUICaller().SaveDataWindow(identifier, applicationFileList, true, webBrowser, true);
                shim.UIResult result = shim.ShimMethods.GetUICaller().ShowDialog(sd);

                // There are three outcomes. OK falls through to the final return with the
                // saveXmlAndSign result, Canceled restores data and returns status 1 with code 0,
                // and any other result restores data and returns error 3019.
                if (result != shim.UIResult.OK)
                {
                    if(result == shim.UIResult.Canceled)
                    {
                        //保存画面からキャンセルが返却されたらこちらで処理する
                        methodName = "postProcessAppli.restoreAppliData";
                        returnValues = postProcessAppli.restoreAppliData(identifier);
                        if (returnValues.procStatus != OK)
                        {
                            return returnValues;
                        }
                        // Status 1 with code 0 separates a user cancel from both OK and ERROR, but
                        // only when restoreAppliData itself succeeded.
                        returnValues = new ReturnValues(1, 0, string.Empty, string.Empty, null, null);
                        return returnValues;
                    }
                    methodName = "postProcessAppli.restoreAppliData";
                    // Restoration runs before the error is built. If restoration fails, its own
                    // result is returned instead of the 3019 error.
                    returnValues = postProcessAppli.restoreAppliData(identifier);

                    if (returnValues.procStatus != OK)
                    {
                        return returnValues;
                    }
                    var message = "申請データ保存でエラーが発生しました。";

                    // 外部ファイル（共通メッセージ）より取得
                    var messageId = "222";
                    // エラーログ生成
                    returnValues = new ReturnValues(ERROR, OK, "FATAL", string.Empty, new FormApplicationException(3019, message, CLASS_NO, messageId, 2614, "F3egclFileManageAppli_SignAndSave"), null);
                    // The returned exception carries code 3019, messageId "222" and this method's
                    // name.
                    return returnValues;
                }

            }
            catch (Exception e)
            {
                //予期せぬエラー処理
                var fae = new FormApplicationException(9020, string.Empty, CLASS_NO, string.Empty, e, method: @callMethod);
                returnValues = new ReturnValues(ERROR, ErrorCode.ERROR_E9020_LEVEL, LOG_LEVEL_FATAL, MESSAGE_EXCEPTION + e.Message, fae, null);
                FormeGovLogger.writeExceptionMessage(GetType().Name, @callMethod, fae); // 共通ログ出力
                throw fae;
            }

            // This is reached only after the dialog returns OK, so returnValues still holds the
            // saveXmlAndSign result.
            return returnValues;
        }


        /// <summary>
        ///  共通[手続き類型内含む一部署名]
        /// </summary>
        /// <param name="identifier">識別コード</param>
        /// <param name="procIdListStr">書き出し対象手続ＩＤリスト（:::区切りで指定）</param>
        /// <param name="signProcIdListStr">書き出し対象かつ署名対象手続ＩＤリスト（:::区切りで指定）</param>
        /// <param name="copySrcProcId">コピー元手続ＩＤ</param>
        /// <param name="signAttachedFileListStr">添付文ファイル</param>
        /// <param name="addSignFlag">署名付き物理文書添付有無フラグ</param>
        /// <param name="signFlag">署名付きデータセットを含む申請書雛形書き出し区分  ※申請書雛形は常に書き出し、署名付きデータセットは署名対象手続に含まれる場合動的に署名情報欄（※）を制御して書き出し対象にします。</param>
        /// <param name="signInfoJson">署名用証明書情報（Json形式の文字列）</param>
        /// <param name="kouseiAttachedFileNameListStr">構成情報ファイル名</param>
        /// <param name="signedAttachedFileFabFileNameList">署名付き物理文書一覧　識別IDとファイル名をスペースで区切りで格納したものを:::区切りで指定</param>
        /// <param name="signatureId">署名情報</param>
        /// <returns>処理結果情報</returns>
        public ReturnValues F3egclFileManageAppli_SignAndSavePartSign(string identifier, string procIdListStr, string signProcIdListStr, string copySrcProcId,
            string signAttachedFileListStr, string addSignFlag, string signFlag, string signInfoJson, string kouseiAttachedFileNameListStr, string signedAttachedFileFabFileNameList, string signatureId)
        {
            ReturnValues returnValues = null;
            string methodName = "F3egclFileManageAppli_SignAndSavePartSign";
            string callMethod = MethodBase.GetCurrentMethod().Name;
            try
            {
                // 入力値チェック
                if (string.IsNullOrEmpty(identifier))
                {
                    return returnValues = new ReturnValues(ERROR, ErrorCode.ERROR_E1007_LEVEL, LOG_LEVEL_FATAL, ("identifier:" + identifier), null, null);
                }

                if (string.IsNullOrEmpty(procIdListStr))
                {
                    return returnValues = new ReturnValues(ERROR, ErrorCode.ERROR_E4001_LEVEL, LOG_LEVEL_FATAL, ("procIdListStr:" + procIdListStr), null, null);
                }

                // An empty sign list is allowed only for the copy type, where both copySrcProcId
                // and signAttachedFileListStr are given. A null list is then normalised to an
                // empty string before splitting.
                if (string.IsNullOrEmpty(signProcIdListStr))
                {
                    //コピー型
                    if (!string.IsNullOrEmpty(copySrcProcId) && !string.IsNullOrEmpty(signAttachedFileListStr))
                    {
                        signProcIdListStr = string.Empty;
                    }
                    else
                    {
                        return returnValues = new ReturnValues(ERROR, ErrorCode.ERROR_E4001_LEVEL, LOG_LEVEL_FATAL, ("signProcIdListStr:" + signProcIdListStr), null, null);
                    }
                }

                if (string.IsNullOrEmpty(addSignFlag))
                {
                    return returnValues = new ReturnValues(ERROR, ErrorCode.ERROR_E4001_LEVEL, LOG_LEVEL_FATAL, ("addSignFlag:" + addSignFlag), null, null);
                }

                //常に１書き出しします。
                if (!"1".Equals(signFlag))
                {
                    //電子署名有無フラグは常に1（署名する）を指定
                    return returnValues = new ReturnValues(ERROR, ErrorCode.ERROR_E4001_LEVEL, LOG_LEVEL_FATAL, ("signFlag:" + signFlag), null, null);
                }

                //明細系コピー型情報を変数に格納
                //返送()型で取得
                List<ApplyInfoBean> copySourceInfo = applyInfoBeanList.Where(x => x.actionType.Equals("4")).ToList();

                //コピー元の構成情報から添付書類情報を取得
                System.Collections.Generic.IEnumerable<System.Xml.Linq.XElement> resultXML
                = copySourceInfo.Count == 0 ? Enumerable.Empty<System.Xml.Linq.XElement>() : System.Xml.Linq.XDocument.Load(Path.Combine(application.common.AppliCommonUtility.getProcFolderPath(identifier, copySourceInfo[0].procId), "kousei.xml"))
                    .Element("DataRoot").Element("構成情報").Elements("添付書類属性情報");
                // resultXML above is empty when no applyInfoBeanList entry has actionType "4".
                // Otherwise it is read from kousei.xml in the first such entry's folder, and a
                // missing DataRoot or 構成情報 element makes Element return null and throw into the
                // 9020 catch.
                List<string> copyAttachedFileNameList = new List<string>();
                //コピー元の書面が格納されている場合、署名データ出力用リストに追加
                foreach (System.Xml.Linq.XElement x in resultXML)
                {
                    // Each 添付書類属性情報 element must contain 添付書類ファイル名称; otherwise Value is read from
                    // null and throws.
                    copyAttachedFileNameList.Add(x.Element("添付書類ファイル名称").Value);
                }

                //書面情報
                var copyAttachedFileFullPathList = new List<string>();
                foreach(var copyAttachedFileName in copyAttachedFileNameList)
                {
                    // Only names that exist as files in the copy-source folder are kept. This list
                    // is non-empty only when copySourceInfo has an entry, so copySourceInfo[0]
                    // here cannot run past an empty list.
                    var attachedFilePath = Path.Combine(application.common.AppliCommonUtility.getProcFolderPath(identifier, copySourceInfo[0].procId), copyAttachedFileName);
                    if (File.Exists(attachedFilePath))
                    {
                        copyAttachedFileFullPathList.Add(attachedFilePath);
                    }
                }

                //リスト型に変換
                string[] splitChars = { ":::" };
                // Both ID lists keep empty entries, using the same split as
                // F3egclFileManageAppli_SignAndSave.
                List<string> procIdList = splitStringToList(procIdListStr, splitChars, StringSplitOptions.None);
                List<string> signProcIdList = splitStringToList(signProcIdListStr, splitChars, StringSplitOptions.None);

                List<string> signAttachedFileList = null;
                // signAttachedFileList stays null, not empty, when no attached-file list was
                // given.
                if (!string.IsNullOrEmpty(signAttachedFileListStr))
                {
                    signAttachedFileList = splitStringToList(signAttachedFileListStr, splitChars, StringSplitOptions.None);
                }

                SignCertificateInfoBean signCertificateInfoBean = null;
                // This follows the same optional rule as the other save entry point: bad JSON is
                // logged, and signing goes on with null.
                if (!string.IsNullOrEmpty(signInfoJson))
                {
                    try
                    {
                        signCertificateInfoBean = JsonUtil.Deserialize<SignCertificateInfoBean>(signInfoJson);
                    }
                    catch (Exception e)
                    {
                        FormeGovLogger.writeExceptionMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, e);
                    }
                }

                // サービス呼び出し
                methodName = "saveXmlAndSignPartSign";
                returnValues = this.saveXmlAndSignPartSign(identifier, procIdList, signProcIdList,
                    signFlag, true, copySrcProcId, signAttachedFileList, kouseiAttachedFileNameListStr, addSignFlag, signedAttachedFileFabFileNameList, out methodName, signatureId, signCertificateInfoBean);
                

                //異常終了のチェック
                if (returnValues.procStatus != OK)
                {
                    return returnValues;
                }

                // kouseiAttachedFileNameListStr, signedAttachedFileFabFileNameList and addSignFlag
                // were handed to saveXmlAndSignPartSign as raw, unparsed strings, and by this
                // point it has reported OK.
                List<ApplicationFileBean> applicationFileList = new();
                ApplicationFileBean applicationFileBean = new();
                // Unlike F3egclFileManageAppli_SignAndSave, this method does not rebuild the
                // shared name lists, so the dialog shows appliFileNameList and attachFileNameList
                // exactly as they stand at this point.
                applicationFileBean.applicationNameList = appliFileNameList;
                applicationFileBean.attachedDocNameList = attachFileNameList;
                applicationFileList.Add(applicationFileBean);

                // データ保存画面を表示
                PostProcessAppli postProcessAppli = new ();
                methodName = "sd.ShowDialog";

                object sd = shim.ShimMethods.GetUICaller().SaveDataWindow(identifier, applicationFileList, true, webBrowser, true);
                shim.UIResult result = shim.ShimMethods.GetUICaller().ShowDialog(sd);
                // The outcomes match the other save entry point. OK returns the service result,
                // Canceled restores data and returns status 1, and anything else restores data and
                // returns error 3019.
                if (result != shim.UIResult.OK)
                {

                    if (result == shim.UIResult.Canceled)
                    {
                        //保存画面からキャンセルが返却されたらこちらで処理する
                        methodName = "postProcessAppli.restoreAppliData";
                        returnValues = postProcessAppli.restoreAppliData(identifier);
                        if (returnValues.procStatus != OK)
                        {
                            return returnValues;
                        }
                        returnValues = new ReturnValues(1, 0, string.Empty, string.Empty, null, null);
                        return returnValues;
                    }
                    methodName = "postProcessAppli.restoreAppliData";
                    returnValues = postProcessAppli.restoreAppliData(identifier);

                    if (returnValues.procStatus != OK)
                    {
                        return returnValues;
                    }
                    var message = "申請データ保存でエラーが発生しました。";

                    // 外部ファイル（共通メッセージ）より取得
                    var messageId = "222";
                    // エラーログ生成
                    returnValues = new ReturnValues(ERROR, OK, "FATAL", string.Empty, new FormApplicationException(3019, message, CLASS_NO, messageId, 2809, "F3egclFileManageAppli_SignAndSavePartSign"), null);
                    return returnValues;
                }
            }
            catch (Exception e)
            {
                //予期せぬエラー処理
                var fae = new FormApplicationException(9020, string.Empty, CLASS_NO, string.Empty, e, method: @callMethod);
                returnValues = new ReturnValues(ERROR, ErrorCode.ERROR_E9020_LEVEL, LOG_LEVEL_FATAL, MESSAGE_EXCEPTION + e.Message, fae, null);
                FormeGovLogger.writeExceptionMessage(GetType().Name, @callMethod, fae); // 共通ログ出力
                throw fae;
            }

            // This is reached only after the dialog returns OK, so returnValues still holds the
            // saveXmlAndSignPartSign result.
            return returnValues;
        }

        /// <summary>
        /// 共通[署名検証]
        /// </summary>
        /// <returns>処理結果情報</returns>
        public ReturnValues F3egclFileManageAppli_EvidenceVerify(string identifier, string signProcIdListStr, string signAttachedFileListStr)
        {
            ReturnValues returnValues = null;
            try
            {
                // The progress form opens before validation, so each early return below closes it
                // first.
                shim.ShimMethods.GetUICaller().ShowProgressForm();

                IApplyFileService applyFileService = new ApplyFileService();

                if (string.IsNullOrEmpty(identifier))
                {
                    shim.ShimMethods.GetUICaller().CloseProgressForm();
                    // A missing argument here produces code 9022 with a SystemFormeGovException
                    // whose text is an ArgumentNullException naming the parameter, rather than the
                    // E1007 or E4001 used elsewhere.
                    return new ReturnValues(ERROR, 9022, "", "", new SystemFormeGovException(CLASS_NO, 9022, "", nameof(F3egclFileManageAppli_EvidenceVerify), new ArgumentNullException(nameof(identifier)).ToString()));
                }

                if (string.IsNullOrEmpty(signProcIdListStr))
                {
                    shim.ShimMethods.GetUICaller().CloseProgressForm();
                    return new ReturnValues(ERROR, 9022, "", "", new SystemFormeGovException(CLASS_NO, 9022, "", nameof(F3egclFileManageAppli_EvidenceVerify), new ArgumentNullException(nameof(signProcIdListStr)).ToString()));
                }

                if (string.IsNullOrEmpty(signAttachedFileListStr))
                {
                    shim.ShimMethods.GetUICaller().CloseProgressForm();
                    return new ReturnValues(ERROR, 9022, "", "", new SystemFormeGovException(CLASS_NO, 9022, "", nameof(F3egclFileManageAppli_EvidenceVerify), new ArgumentNullException(nameof(signAttachedFileListStr)).ToString()));
                }

                string[] splitChars = { ":::" };
                // RemoveEmptyEntries drops empty IDs, so "P1::::::P2" gives [P1, P2]; the save
                // entry points use None instead.
                List<string> signProcIdList = splitStringToList(signProcIdListStr, splitChars, StringSplitOptions.RemoveEmptyEntries);
                List<string> signAttachedFileList = splitStringToList(signAttachedFileListStr, splitChars, StringSplitOptions.RemoveEmptyEntries);

                //コピー元の取得
                List<ApplyInfoBean> copySourceInfo = applyInfoBeanList.Where(x => x.actionType.Equals("4")).ToList();

                //コピー元の構成情報から添付書類情報を取得
                System.Collections.Generic.IEnumerable<System.Xml.Linq.XElement> resultXML
                = System.Xml.Linq.XDocument.Load(Path.Combine(application.common.AppliCommonUtility.getProcFolderPath(identifier, copySourceInfo[0].procId), "kousei.xml"))
                    .Element("DataRoot").Element("構成情報").Elements("添付書類属性情報");

                //コピーするファイルのリスト
                var copyAttachedFileList = new List<string>();
                // copySourceInfo[0] above is read without a count check. At least one
                // applyInfoBeanList entry with actionType "4" is therefore required; otherwise an
                // ArgumentOutOfRangeException reaches the 9020 catch.
                foreach (System.Xml.Linq.XElement x in resultXML)
                {
                    // Unlike the partial-sign save, names go to EvidenceVerify without a check
                    // that the files exist.
                    copyAttachedFileList.Add(x.Element("添付書類ファイル名称").Value);
                }

                //サービス呼び出し
                returnValues = applyFileService.EvidenceVerify(identifier, signProcIdList, signAttachedFileList, copyAttachedFileList);
            }
            catch (Exception ex)
            {
                //予期せぬエラー処理
                var fae = new FormApplicationException(9020, string.Empty, CLASS_NO, string.Empty, ex, method: nameof(F3egclFileManageAppli_EvidenceVerify));
                returnValues = new ReturnValues(ERROR, ErrorCode.ERROR_E9020_LEVEL, LOG_LEVEL_FATAL, MESSAGE_EXCEPTION + ex.Message, fae, null);
                FormeGovLogger.writeExceptionMessage(GetType().Name, nameof(F3egclFileManageAppli_EvidenceVerify), fae); // 共通ログ出力
                throw fae;
            }

            // The EvidenceVerify result is returned as received from the service.
            return returnValues;
        }
        #endregion
    }
}
