/*
 * Exposes COM-facing entry points for group applications with partial signatures: holding and
 * closing a group, importing group application data, signing and sending, and deleting one form's
 * files. Each public entry writes a start log, wraps the real work in a Func<ReturnValues>, and
 * passes it to ActionAppli, which turns the result into the int returned to the caller. The end
 * log is written in a finally block. The lambdas hand the methodName field to the worker as an out
 * argument, so it holds the name of the last step reached. Deletion is the only worker defined
 * here: it validates its inputs, may restore the apply form to a work file, then deletes the
 * deleted form's files from its process folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Security.Cryptography;
using log4net.Repository.Hierarchy;

namespace zentaLio
{
    // dalraRenDtApklnu.exeがCOMサーバーとして使用するパブリックメソッド定義クラス
    public partial class ClientApi
    {
        /// <summary>
        /// グループ申請の削除
        /// </summary>
        public int F3egclXMLDataAppli_deleteFormPartSignForGroupApply(string identifier, string deleteFormProcId, string applyFormProcId, string applyFormFileName)
        {
            // The class name comes from the runtime type and the method name from reflection; both
            // are used only to pair the start and end log entries.
            string cname1 = this.GetType().Name;
            string methodName1 = System.Reflection.MethodBase.GetCurrentMethod().Name;
            // The start entry is written before the try, so the finally block writes the end entry
            // even when ActionAppli throws.
            zentaLio.application.windsys.FormeGovLogger.writeStartInfo(cname1, methodName1);
            try
            {
                Func<ReturnValues> logic1 = () =>
                {
                    // The applyInfoBeanList field is passed as the list searched for the form to
                    // delete, and the worker writes its current step into the methodName field.
                    ReturnValues ret = deleteFormPartSignForGroupApply(identifier, deleteFormProcId, applyFormProcId, applyFormFileName, applyInfoBeanList, out methodName);

                    return ret;
                };

                // ActionAppli runs the lambda and converts the ReturnValues into the int result.
                return ActionAppli(logic1);
            }
            finally
            {
                zentaLio.application.windsys.FormeGovLogger.writeEndInfo(cname1, methodName1);
            }
        }

        private ReturnValues deleteFormPartSignForGroupApply(string identifier, string deleteFormProcId, string applyFormProcId, string applyFormFileName
                                                           , List<zentaLio.bean.ApplyInfoBean> targetApplyInfo, out string methodName)
        {
            // This is set first so an early validation return names this method; it is reassigned
            // before each outside call so a failure names the step that was running.
            methodName = "deleteFormPartSignForGroupApply";

            if (string.IsNullOrEmpty(identifier))
            {
                // A null or empty identifier returns FATAL with E1007 and the rejected value in
                // the message, before any file is touched.
                return new ReturnValues((int)ReturnValues.S.FATAL, (int)ReturnValues.S1.E1007, ReturnValues.F.FATAL, "identifier:" + identifier, null, null);
            }

            if (string.IsNullOrEmpty(deleteFormProcId))
            {
                // The same check for the form to delete uses E4001.
                return new ReturnValues((int)ReturnValues.S.FATAL, (int)ReturnValues.S1.E4001, ReturnValues.F.FATAL, "deleteFormProcId:" + deleteFormProcId, null, null);
            }

            ReturnValues retGet = null;
            // The work-file restore runs only when both the apply proc id and the file name are
            // given; if either is missing, this step is skipped.
            if(!string.IsNullOrEmpty(applyFormProcId) && !string.IsNullOrEmpty(applyFormFileName))
            {
                // Single throws if no bean, or more than one, matches applyFormProcId. The folder
                // used is the bean's normalOrSendProcId, not its procId.
                string procIdFolder = applyInfoBeanList.Where(x => x.procId.Equals(applyFormProcId)).Select(x => x.normalOrSendProcId).Single();
                retGet = F3egclXMLDataAppli_Disp2WorkFile(identifier, procIdFolder, applyFormFileName, false, out methodName);
                // Any status other than NORMAL is returned as it is, and nothing is deleted.
                if (retGet.procStatus != (int)zentaLio.ReturnValues.S.NORMAL)
                {
                    return retGet;
                }

            }

            // 削除するフォームの情報
            zentaLio.bean.ApplyInfoBean deleteApplyInfoBean = targetApplyInfo.Where(x => x.procId.Equals(deleteFormProcId)).Single();
            // The id comes from the first form entry, so an empty formInfoList throws here. It
            // also builds three derived names; for example, formId "A01" gives "A01.xsl",
            // "A01check.xml" and "A01schema.xsd".
            string deleteFormId = deleteApplyInfoBean.formInfoList[0].formId;
            List<String> deleteFileNameList = new List<string>();
            // Each form file of the deleted bean is added, followed by its fab and tag-mapping
            // files.
            foreach (zentaLio.bean.FormInfoBean formInfoBean in deleteApplyInfoBean.formInfoList) {
                deleteFileNameList.Add(formInfoBean.formFileName);
            }
            deleteFileNameList.Add(deleteApplyInfoBean.fabFileName);
            deleteFileNameList.Add(deleteApplyInfoBean.tagMappingFileName);
            deleteFileNameList.Add(deleteFormId + ".xsl");
            deleteFileNameList.Add(deleteFormId + "check.xml");
            deleteFileNameList.Add(deleteFormId + "schema.xsd");

            methodName = "AppliCommonUtility.getProcFolderPath";
            // Every name is resolved inside the folder of the deleted bean's normalOrSendProcId.
            string procFolderPath = zentaLio.application.common.AppliCommonUtility.getProcFolderPath(identifier, deleteApplyInfoBean.normalOrSendProcId);
            zentaLio.application.windsys.DeleteFileClass deleteFile = new zentaLio.application.windsys.DeleteFileClass();
            methodName = "deleteFile";
            foreach (var deleteFileName in deleteFileNameList)
            {
                // Files that are already missing are skipped, so the call can be repeated after a
                // partial deletion. The first failed delete returns its status and leaves the
                // later files in place.
                if (File.Exists(Path.Combine(procFolderPath, deleteFileName)))
                {
                    retGet = deleteFile.deleteFile(procFolderPath, deleteFileName);
                    if (retGet.procStatus != (int)zentaLio.ReturnValues.S.NORMAL)
                    {
                        return retGet;
                    }
                }
            }

            // The worker returns NORMAL with E0 and empty messages once every existing file has
            // been deleted.
            return new ReturnValues((int)ReturnValues.S.NORMAL, (int)ReturnValues.S1.E0, string.Empty, string.Empty, null, null);
        }


        /// <summary>
        /// 申請のクローズ処理（保留）
        /// </summary>
        /// <param name="identifier">identifier</param>
        /// <param name="groupId">groupId</param>
        /// <param name="groupProcName">groupProcName</param>
        /// <param name="applyFormProcId">applyFormProcId</param>
        /// <param name="applyFormFileName">applyFormFileName</param>
        /// <param name="suspendInfo">suspendInfo</param> ... 保留理由
        /// <param name="appDataName">appDataName</param>
        public int F3egclFileManageAppli_SaveAndStopPartSignGroup(string identifier, string groupId, string groupProcName
                                                                , string applyFormProcId, string applyFormFileName, string suspendInfo, string appDataName, string keycloakId)
        {
            string cname1 = this.GetType().Name;
            string methodName1 = System.Reflection.MethodBase.GetCurrentMethod().Name;
            zentaLio.application.windsys.FormeGovLogger.writeStartInfo(cname1, methodName1);
            // The same log, lambda and ActionAppli pattern is used, so the end log is written on
            // every exit path.
            try
            {
                Func<ReturnValues> logic1 = () =>
                {
                    // suspendInfo carries the hold reason and keycloakId is passed through; this
                    // entry does no checking of its own before saveandstop.
                    return saveandstop(identifier, groupId: groupId, groupProcName: groupProcName, applyFormProcId: applyFormProcId, applyFormFileName: applyFormFileName, suspendInfo: suspendInfo, appDataName: appDataName, keycloakId: keycloakId, methodName: out methodName);
                };

                return ActionAppli(logic1);
            }
            finally
            {
                // The end log is written whether saveandstop returns or throws.
                zentaLio.application.windsys.FormeGovLogger.writeEndInfo(cname1, methodName1);
            }
        }

        public int F3egclFileManageAppli_importAppliDataPartSignGroup(string fileName, string procType, string groupId
                                                                    , string noticeSubId, string keycloakId)
        {
            string cname1 = this.GetType().Name;
            string methodName1 = System.Reflection.MethodBase.GetCurrentMethod().Name;
            zentaLio.application.windsys.FormeGovLogger.writeStartInfo(cname1, methodName1);
            try
            {
                Func<ReturnValues> logic1 = () =>
                {
                    // Unlike the other entries, this one takes no identifier; the group and notice
                    // ids are passed straight to importAppliDataGroup.
                    return  importAppliDataGroup(fileName, procType, groupId, noticeSubId, keycloakId,out methodName);
                };

                // The int result is the one ActionAppli derives from the ReturnValues of
                // importAppliDataGroup.
                return ActionAppli(logic1);
            }
            finally
            {
                zentaLio.application.windsys.FormeGovLogger.writeEndInfo(cname1, methodName1);
            }
        }


        /// <summary>
        /// 関連付け後署名送信
        /// </summary>
        /// <param name="procIdListStr">procIdListStr (Pipe-separated)</param>
        /// <param name="signProcIdListStr">signProcIdListStr (Pipe-separated) 内ダミーに対し署名とタグ付けを行う</param>
        /// <param name="signFlag">signFlag "0":署名処理なし/"1":署名処理あり"2":署名処理あり[署名対象＝フォーム]/"3":署名処理あり[署名対象＝フォーム＋添付ファイル]</param>
        /// <param name="copySrcProcIdListStr">copySrcProcIdListStr (Pipe-separated) コピー元の申請先申請ID（複写でないときnull）新規作成の場合はnullでよい</param>
        /// <param name="signAttachedFileListStr">signAttachedFileListStr (Pipe-separated) 署名対象添付ファイル指定ファイルファイル作成時 CSV なしで署名対象の添付ファイルを渡す</param>
        /// <param name="addSignFlag">addSignFlag:add sign flag</param>
        /// <param name="signedAttachedFileFabFileNameList">Optional. Pipe-separated app-folder FAB names.</param>
        /// <param name="signInfoJson">Optional. signInfo JSON (same as kyosei-sign readSign SIGNINFO).</param>
        public int F3egclFileManageAppli_SignAndSendPartSignGroup(string identifier, string procIdListStr, string signProcIdListStr
            , string signFlag, string copySrcProcIdListStr, string signAttachedFileListStr, string kouseiAttachedFileNameListStr
            , string addSignFlag, string signedAttachedFileFabFileNameList, string signatureId, string signInfoJson = null)
        {
            string cname1 = this.GetType().Name;
            string methodName1 = System.Reflection.MethodBase.GetCurrentMethod().Name;
            zentaLio.application.windsys.FormeGovLogger.writeStartInfo(cname1, methodName1);
            try
            {
                Func<ReturnValues> logic1 = () =>
                {
                    // The pipe-separated lists are passed on as single strings without being split
                    // here. If the caller omits signInfoJson, it reaches signAndSend as null.
                    // Named arguments let the parameter order differ from the signature order.
                    return signAndSend(identifier, procIdListStr, signProcIdListStr, signFlag, copySrcProcIdListStr
                        , signAttachedFileListStr: signAttachedFileListStr, kouseiAttachedFileNameListStr: kouseiAttachedFileNameListStr, addSignFlag: addSignFlag, signedAttachedFileFabFileNameList: signedAttachedFileFabFileNameList, signInfoJson: signInfoJson, signatureId: signatureId, methodName: out methodName);
                };

                // ActionAppli converts the ReturnValues from signAndSend into the int result.
                return ActionAppli(logic1);
            }
            finally
            {
                // The end log is paired with the start entry from the same reflected names.
                zentaLio.application.windsys.FormeGovLogger.writeEndInfo(cname1, methodName1);
            }
        }

    }
}
