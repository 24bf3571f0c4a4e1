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
        /// 一部署名グループの申請からフォームを削除する。
        /// </summary>
        /// <param name="identifier">identifier</param>
        public int F3egclXMLDataAppli_deleteFormPartSignGroup(string identifier, string applyFormProcId, string applyFormFileName
            , string deleteFormProcId, string deleteFormFileName, string addCopiedFormFlag)
        {
            string cname1 = this.GetType().Name;
            string methodName1 = System.Reflection.MethodBase.GetCurrentMethod().Name;
            // The end log is written in the finally block, so it appears even when the logic
            // throws.
            zentaLio.application.windsys.FormeGovLogger.writeStartInfo(cname1, methodName1);
            try
            {
                // Before each step methodName2 is set to that step's name, so the name passed back
                // identifies the step that was running when an error status is returned.
                ActionAppliDelegateWithReturnValues logic1 = (string procId, List<zentaLio.bean.ApplyInfoBean> targetApplyInfo, out string methodName2) =>
                {
                    methodName2 = "deleteFormPartSignGroup";

                    if (string.IsNullOrEmpty(deleteFormProcId))
                    {
                        return new ReturnValues((int)ReturnValues.S.FATAL, (int)ReturnValues.S1.E4001, ReturnValues.F.FATAL, "deleteFormProcId:" + deleteFormProcId, null, null);
                    }

                    // Single throws if no entry in targetApplyInfo, or more than one, has
                    // deleteFormProcId, so each procId must appear exactly once there.
                    zentaLio.bean.ApplyInfoBean deleteApplyInfoBean = targetApplyInfo.Where(x => x.procId.Equals(deleteFormProcId)).Single();
                    bool result = false;
                    methodName2 = "deleteFormPartSignGroup.copyApplyDataToTmp";
                    result = copyApplyDataToTmp(identifier, deleteApplyInfoBean);
                    if (!result)
                    {
                        return new ReturnValues((int)ReturnValues.S.ERROR, (int)ReturnValues.S1.E9999, ReturnValues.F.ERROR, deleteApplyInfoBean.applyFile + "->tmp", null, null);
                    }

                    string deleteApplyProcId = deleteApplyInfoBean.procId;

                    methodName2 = "deleteFormPartSignGroup.applyInfoBeanList";
                    int deleteApplyInfoBeanIndex = -1; // 削除する申請の要素番号
                    for (int i = 0; i < applyInfoBeanList.Count; i++)
                    {
                        if (applyInfoBeanList[i].procId.Equals(deleteApplyProcId))
                        {
                            deleteApplyInfoBeanIndex = i;
                            break;
                        }
                    }

                    if (deleteApplyInfoBeanIndex < 0)
                    {
                        return new ReturnValues((int)ReturnValues.S.ERROR, (int)ReturnValues.S1.E9999, ReturnValues.F.ERROR, "logic", null, null);
                    }
                    // The form ID is read here, before the form definition and work files are
                    // replaced, because the later sub-delete call needs the ID of the form being
                    // removed.
                    string actDeleteFormId = deleteApplyInfoBean.formInfoList[0].formId;

                    // 版の変更があった場合、申請に紐づくフォーム定義も削除する
                    methodName2 = "deleteFormPartSignGroup.deleteFormDefinitionFabricationRv";
                    result = deleteFormDefinitionFabricationRv(identifier, deleteApplyInfoBean);
                    if (!result)
                    {
                        return new ReturnValues((int)ReturnValues.S.ERROR, (int)ReturnValues.S1.E9999, ReturnValues.F.ERROR, "logic", null, null);
                    }

                    // 元の申請情報
                    zentaLio.bean.ApplyInfoBean orgApplyInfoBean = applyInfoBeanList[deleteApplyInfoBeanIndex];
                    // 復元した申請情報
                    zentaLio.bean.ApplyInfoBean newApplyInfoBean = deleteApplyInfoBean;

                    methodName2 = "deleteFormPartSignGroup.deleteOriginalInfoWorkFile";
                    // Order matters: the original work files are removed first, then the restored
                    // data is moved into place. Only when both succeed does line 93 swap the list
                    // entry, so an earlier failure leaves applyInfoBeanList unchanged.
                    result = deleteOriginalInfoWorkFile(identifier, new List<zentaLio.bean.ApplyInfoBean> { orgApplyInfoBean });
                    if (!result)
                    {
                        return new ReturnValues((int)ReturnValues.S.ERROR, (int)ReturnValues.S1.E9999, ReturnValues.F.ERROR, "logic", null, null);
                    }

                    methodName2 = "deleteFormPartSignGroupleteOrgInfoBean.moveWorkToFormDefinitionFabrication";
                    result = moveWorkToFormDefinitionFabrication(identifier, new List<zentaLio.bean.ApplyInfoBean> { newApplyInfoBean});
                    if (!result)
                    {
                        return new ReturnValues((int)ReturnValues.S.ERROR, (int)ReturnValues.S1.E9999, ReturnValues.F.ERROR, "logic", null, null);
                    }

                    // The entry keeps its index so that other entries in applyInfoBeanList keep
                    // their positions. The file list below is built from orgApplyInfoBean, not
                    // from this new entry.
                    applyInfoBeanList[deleteApplyInfoBeanIndex] = newApplyInfoBean;

                    List<String> fileList = new List<String>();
                    {
                        zentaLio.bean.ApplyInfoBean applyInfoBean = orgApplyInfoBean;
                        // フォーム関連
                        List<zentaLio.bean.FormInfoBean> formGroupList = getDummyFormInfoBeanList(applyInfoBean); //元申請のフォーム一式
                        for (int j = 0; j < formGroupList.Count; j++)
                        {

                            // These fields are cleared on each form entry, and orgFormFileNameList
                            // is filled in, so that the original sheet files are left out when
                            // this group is deleted.
                            zentaLio.bean.FormInfoBean formInfoBean = formGroupList[j];
                            formInfoBean.formId = null;
                            formInfoBean.formCycle = null;
                            formInfoBean.formCycleUnit = null;
                            formInfoBean.formCycleTerm = null;
                            formInfoBean.customFlag = null;
                            formInfoBean.formName = null;
                            formInfoBean.formFormat = null;
                            formInfoBean.formUpdateDate = null;
                            formInfoBean.schemaVersion = null;
                            formInfoBean.maxRepeat = null;
                            formInfoBean.orgFormFileNameList = getOrgFormFileNameList(applyInfoBean); // ありシートorAccessファイルどちらでも良い。削除時に除外するため必要
                        }
                        fileList.Add(applyInfoBean.fabFileName);
                        // The info archive is named after the procId of the removed application.
                        // For example, procId "P1" gives "P1.infozip".
                        fileList.Add(deleteApplyProcId + ".infozip");
                        for (int j = 0; j < formGroupList.Count; j++)
                        {
                            fileList.Add(formGroupList[j].formFileName);
                            fileList.Add(formGroupList[j].formSuccessHistoryFileName);
                            fileList.Add(formGroupList[j].formJudgeResultFileName);
                            fileList.Add(formGroupList[j].tagInfoFileName);
                            // The stamp and check files take the full form file name plus a
                            // suffix. For example, "F.xml" gives "F.xml_stamp.jpg" and
                            // "F.xml_check.xml".
                            fileList.Add(formGroupList[j].formFileName + "_stamp.jpg");
                            fileList.Add(formGroupList[j].formFileName + "_check.xml");
                        }
                    }

                    methodName2 = "deleteFormPartSignGroup.F3egclXMLDataAppli_deleteFormPartSignSub";
                    // Files are deleted only after this call returns status 0. On any other status
                    // it is returned unchanged and nothing in fileList is deleted.
                    ReturnValues retValuesDeleteForm = F3egclXMLDataAppli_deleteFormPartSignSub(identifier
                                                                                              , applyFormProcId
                                                                                              , applyFormFileName
                                                                                              , actDeleteFormId
                                                                                              , addCopiedFormFlag);

                    if (retValuesDeleteForm.procStatus != 0)
                    {
                        return retValuesDeleteForm;
                    }

                    string infoWorkFolder = clsFolder.getWorkTempFolder(identifier) + @"\infoWork";

                    foreach (var fileName in fileList)
                    {
                        string filePath;
                        // A name with no backslash is treated as relative to the infoWork folder.
                        // For example, "a.xml" becomes "<work temp>\infoWork\a.xml". A name that
                        // contains a backslash is used as a path as it stands.
                        if (fileName.IndexOf('\\') < 0)
                        {
                            filePath = Path.Combine(infoWorkFolder, fileName);
                        }
                        else
                        {
                            filePath = fileName;
                        }

                        // An entry may be a file or a directory. A directory is removed with all
                        // its contents, and names that no longer exist are skipped.
                        if (File.Exists(filePath))
                        {
                            Try_File.Delete(filePath);
                        }
                        else if (Directory.Exists(filePath))
                        {
                            Try_Directory.Delete(filePath, true);
                        }
                    }

                    zentaLio.application.windsys.WindSysDataBaseClass windSysDataBase = new zentaLio.application.windsys.WindSysDataBaseClass();
                    // Message "73002" is recorded against normalOrSendProcId only after all the
                    // steps above have succeeded.
                    windSysDataBase.ExecAddAppliInfoMessage(identifier, newApplyInfoBean.normalOrSendProcId, "73002");

                    return new ReturnValues((int)ReturnValues.S.NORMAL, 0, string.Empty, string.Empty, null, null);
                };

                // ActionAppli runs the logic and turns its ReturnValues into the int result.
                return ActionAppli(logic1);
            }
            finally
            {
                zentaLio.application.windsys.FormeGovLogger.writeEndInfo(cname1, methodName1);
            }
        }

        /// <summary>
        /// グループ申請の削除
        /// </summary>
        public int F3egclXMLDataAppli_deleteFormPartSignForGroupApply(string identifier, string deleteFormProcId, string applyFormProcId, string applyFormFileName)
        {
            string cname1 = this.GetType().Name;
            string methodName1 = System.Reflection.MethodBase.GetCurrentMethod().Name;
            zentaLio.application.windsys.FormeGovLogger.writeStartInfo(cname1, methodName1);
            try
            {
                ActionAppliDelegateWithReturnValues logic1 = (string procId, List<zentaLio.bean.ApplyInfoBean> targetApplyInfo, out string methodName2) =>
                {
                    ReturnValues ret = deleteFormPartSignForGroupApply(identifier, deleteFormProcId, applyFormProcId, applyFormFileName, targetApplyInfo, out methodName2);

                    return ret;
                };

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
            methodName = "deleteFormPartSignForGroupApply";

            // identifier and deleteFormProcId are checked before anything is written or deleted.
            if (string.IsNullOrEmpty(identifier))
            {
                return new ReturnValues((int)ReturnValues.S.FATAL, (int)ReturnValues.S1.E1007, ReturnValues.F.FATAL, "identifier:" + identifier, null, null);
            }

            if (string.IsNullOrEmpty(deleteFormProcId))
            {
                return new ReturnValues((int)ReturnValues.S.FATAL, (int)ReturnValues.S1.E4001, ReturnValues.F.FATAL, "deleteFormProcId:" + deleteFormProcId, null, null);
            }

            ReturnValues retGet = null;
            if(!string.IsNullOrEmpty(applyFormProcId) && !string.IsNullOrEmpty(applyFormFileName))
            {
                // Single throws unless exactly one entry in applyInfoBeanList has applyFormProcId.
                // The display data is written to the work file only when both the procId and the
                // file name are given.
                string procIdFolder = applyInfoBeanList.Where(x => x.procId.Equals(applyFormProcId)).Select(x => x.normalOrSendProcId).Single();
                retGet = F3egclXMLDataAppli_Disp2WorkFile(identifier, procIdFolder, applyFormFileName, false, out methodName);
                if (retGet.procStatus != (int)zentaLio.ReturnValues.S.NORMAL)
                {
                    return retGet;
                }

            }

            // 削除するフォームの情報
            zentaLio.bean.ApplyInfoBean deleteApplyInfoBean = targetApplyInfo.Where(x => x.procId.Equals(deleteFormProcId)).Single();
            // Only the first form's ID is used to name the definition files, but every form file
            // in the application is deleted.
            string deleteFormId = deleteApplyInfoBean.formInfoList[0].formId;
            List<String> deleteFileNameList = new List<string>();
            foreach (zentaLio.bean.FormInfoBean formInfoBean in deleteApplyInfoBean.formInfoList) {
                deleteFileNameList.Add(formInfoBean.formFileName);
            }
            deleteFileNameList.Add(deleteApplyInfoBean.fabFileName);
            deleteFileNameList.Add(deleteApplyInfoBean.tagMappingFileName);
            // The definition file names are built from the form ID. For example, "X" gives
            // "X.xsl", "Xcheck.xml" and "Xschema.xsd"; the last two have no separator.
            deleteFileNameList.Add(deleteFormId + ".xsl");
            deleteFileNameList.Add(deleteFormId + "check.xml");
            deleteFileNameList.Add(deleteFormId + "schema.xsd");

            methodName = "AppliCommonUtility.getProcFolderPath";
            string procFolderPath = zentaLio.application.common.AppliCommonUtility.getProcFolderPath(identifier, deleteApplyInfoBean.normalOrSendProcId);
            zentaLio.application.windsys.DeleteFileClass deleteFile = new zentaLio.application.windsys.DeleteFileClass();
            methodName = "deleteFile";
            foreach (var deleteFileName in deleteFileNameList)
            {
                // Missing files are skipped. The first file that fails to delete stops the loop,
                // and the files after it are left in place.
                if (File.Exists(Path.Combine(procFolderPath, deleteFileName)))
                {
                    retGet = deleteFile.deleteFile(procFolderPath, deleteFileName);
                    if (retGet.procStatus != (int)zentaLio.ReturnValues.S.NORMAL)
                    {
                        return retGet;
                    }
                }
            }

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
            try
            {
                // The procIdFolderPath and targetApplyInfo supplied by ActionAppli are not passed
                // on; saveandstop works only from the COM arguments.
                ActionAppliDelegateWithReturnValues logic1 = (string procIdFolderPath, List<zentaLio.bean.ApplyInfoBean> targetApplyInfo, out string methodName2) =>
                {
                    return saveandstop(identifier, groupId, groupProcName, applyFormProcId, applyFormFileName, suspendInfo, appDataName, keycloakId, out methodName2);
                };

                return ActionAppli(logic1);
            }
            finally
            {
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
                ActionAppliDelegateWithReturnValues logic1 = (string procIdFolderPath, List<zentaLio.bean.ApplyInfoBean> targetApplyInfo, out string methodName2) =>
                {
                    // The import runs through ActionAppli like the other entry points, so it
                    // returns and logs its status in the same way.
                    return  importAppliDataGroup(fileName, procType, groupId, noticeSubId, keycloakId,out methodName2);
                };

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
                ActionAppliDelegateWithReturnValues logic1 = (string procIdFolderPath, List<zentaLio.bean.ApplyInfoBean> targetApplyInfo, out string methodName2) =>
                {
                    // The list arguments are pipe-separated strings and are passed unsplit.
                    // signInfoJson may be null because it is optional.
                    return signAndSend(identifier, procIdListStr, signProcIdListStr, signFlag, copySrcProcIdListStr
                        , signAttachedFileListStr, kouseiAttachedFileNameListStr, addSignFlag, signedAttachedFileFabFileNameList, signInfoJson, signatureId, out methodName2);
                };

                return ActionAppli(logic1);
            }
            finally
            {
                zentaLio.application.windsys.FormeGovLogger.writeEndInfo(cname1, methodName1);
            }
        }

    }
}
