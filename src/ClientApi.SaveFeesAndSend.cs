/*
 * Implements the ClientApi entry points that add attachment attributes, save application data,
 * record fee information and sign or send, each keyed by an identifier. Each method first rejects
 * missing or invalid string arguments with a -1 ReturnValues. It then creates SignatureAppli,
 * PostProcessAppli or FileManageAppli helpers, calls them in a fixed order, and stops at the first
 * helper result whose procStatus is non-zero. AppendAttachedAttribute, SaveApplication and the
 * signMaxFlag branch of SignAndSend call backupAppliData before changing anything, and call
 * restoreAppliData on their failure paths. The shared fields applyInfoBeanList, exeTagMappingFlag
 * and webBrowser decide which procedures are processed, whether tag mapping runs, and what
 * SignatureAppli.init receives.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using zentaLio.application.common;
using zentaLio.application.windsys;
using zentaLio.application.minezo;
using zentaLio.bean;
using zentaLio.shim;

namespace zentaLio
{
    public partial class ClientApi
    {
        /// <summary>
        /// Delegate type for a parameterless action that hands back both its ReturnValues and a
        /// method name through out parameters.
        /// </summary>
        private delegate void ActionAppliDelegateWithReturnValues(out ReturnValues returnValues, out string methodName);

        /// <summary>
        /// Writes attachment information into the form of procedure fabFormProcId and, if enabled,
        /// re-runs tag mapping. It then checks the attachments and turns the check result into a
        /// status. Success deletes the backup folder, while a failure or a 1 or -1 from
        /// setAttachedError restores the backup taken at the start. attachedLastIndex is not
        /// checked and must be a decimal integer string, because int.Parse throws otherwise.
        /// </summary>
        public ReturnValues F3egclFileManageAppli_AppendAttachedAttribute(string identifier, string fabFormProcId, string fabFormFileName, string attachedLastIndex)
        {
            string methodName = "F3egclFileManageAppli_AppendAttachedAttribute";
            ReturnValues returnValues;
            // 引数未設定Check
            if (string.IsNullOrEmpty(identifier))
            {
                // A missing argument yields -1 with code 4001 and the argument name as message;
                // the value is null or empty, so nothing follows the colon.
                returnValues = new ReturnValues(-1
                                                    , 4001
                                                    , "FATAL"
                                                    , "identifier:" + identifier
                                                    , null
                                                    , null);
                return returnValues;
            }
            if (string.IsNullOrEmpty(fabFormProcId))
            {
                returnValues = new ReturnValues(-1
                                                    , 4001
                                                    , "FATAL"
                                                    , "fabFormProcId:" + fabFormProcId
                                                    , null
                                                    , null);
                return returnValues;
            }
            if (string.IsNullOrEmpty(fabFormFileName))
            {
                returnValues = new ReturnValues(-1
                                                    , 4001
                                                    , "FATAL"
                                                    , "fabFormFileName:" + fabFormFileName
                                                    , null
                                                    , null);
                return returnValues;
            }
            // The backup covers the procId of every entry in applyInfoBeanList, not only
            // fabFormProcId.
            List<string> procIdList = applyInfoBeanList.Select(x => x.procId).ToList();
            methodName = "backupAppliData";
            PostProcessAppli postProcessAppli = new PostProcessAppli();
            // A failed backup returns before anything has been changed, so there is nothing to
            // restore.
            returnValues = postProcessAppli.backupAppliData(identifier, procIdList);
            if (returnValues.procStatus != 0)
            {
                return returnValues;
            }
            // init receives webBrowser before any other SignatureAppli call in this method.
            SignatureAppli signatureAppli = new SignatureAppli();
            signatureAppli.init(webBrowser);
            // If fabFormProcId has no entry in dicAttachedDocFileNameStatus, an empty dictionary
            // is used. Otherwise the stored instance itself is passed, not a copy, so
            // setAttachedInfo and checkAttachedFile both receive the same object.
            Dictionary<string, bool> dicAttachedFileCheck = new Dictionary<string, bool>();
            if (dicAttachedDocFileNameStatus.ContainsKey(fabFormProcId))
            {
                dicAttachedFileCheck = dicAttachedDocFileNameStatus[fabFormProcId];
            }
            methodName = "signatureAppli.setAttachedInfo";
            returnValues = signatureAppli.setAttachedInfo(identifier, fabFormProcId, fabFormFileName, int.Parse(attachedLastIndex), dicAttachedFileCheck);
            if (returnValues.procStatus != 0)
            {
                // From here on, every failing step restores the backup before returning its
                // result.
                postProcessAppli.restoreAppliData(identifier);
                return returnValues;
            }
            // Conf info is transcribed for each entry in list order. procIdNextProcId and
            // formIdNextProcId hold the procId and fabFileName of the latest entry with actionType
            // 1 or 4. A type 4 entry only records them and is skipped, a type 1 entry records them
            // and is then processed itself, type 3 entries are skipped, and any other entry uses
            // the last recorded pair, or empty strings if none came before it. Example: for types
            // 1, 2, 4, 2 the first type 2 entry gets the first entry's ids and the second gets the
            // third entry's ids.
            if (exeTagMappingFlag)
            {
                FileManageAppli fileManageAppli = new FileManageAppli();
                string formIdNextProcId = "";
                string procIdNextProcId = "";
                foreach (var applyInfoBean in applyInfoBeanList)
                {
                    if ("1".Equals(applyInfoBean.actionType))
                    {
                        procIdNextProcId = applyInfoBean.procId;
                        formIdNextProcId = applyInfoBean.fabFileName;
                    }
                    if ("4".Equals(applyInfoBean.actionType))
                    {
                        procIdNextProcId = applyInfoBean.procId;
                        formIdNextProcId = applyInfoBean.fabFileName;
                        continue;
                    }
                    // 添付類は対象外
                    else if ("3".Equals(applyInfoBean.actionType))
                    {
                        continue;

                    }

                    // Only non-empty formFileName values are passed; an entry with no such forms
                    // still gets a call with an empty list.
                    List<string> procFormNameList = new List<string>();
                    foreach (var formInfoBean in applyInfoBean.formInfoList)
                    {
                        if (!string.IsNullOrEmpty(formInfoBean.formFileName))
                        {
                            procFormNameList.Add(formInfoBean.formFileName);
                        }
                    }
                    methodName = "fileManageAppli.transcribeConfInfo";
                    returnValues = fileManageAppli.transcribeConfInfo(identifier,
                                                                                    procFormNameList,
                                                                                    applyInfoBean.procId,
                                                                                    applyInfoBean.tagMappingFileName,
                                                                                    formIdNextProcId,
                                                                                    procIdNextProcId);
                    if (returnValues.procStatus != 0)
                    {
                        // A transcription failure restores the backup before returning.
                        postProcessAppli.restoreAppliData(identifier);
                        return returnValues;
                    }
                }
                if (returnValues.procStatus != 0)
                {
                    postProcessAppli.restoreAppliData(identifier);
                    return returnValues;
                }
            }
            // 署名済添付書類の参検チェック処理
            methodName = "signatureAppli.checkAttachedFile";
            // Called with 1 and the parsed attachedLastIndex. On success, others[0] must hold an
            // AttachedCheckResultBean, or the cast below throws InvalidCastException.
            returnValues = signatureAppli.checkAttachedFile(identifier, fabFormProcId, fabFormFileName, 1, int.Parse(attachedLastIndex), dicAttachedFileCheck);
            if (returnValues.procStatus != 0)
            {
                postProcessAppli.restoreAppliData(identifier);
                return returnValues;
            }
            // 添付書類参検エラー情報取得
            AttachedCheckResultBean attachedCheckResultBean = (AttachedCheckResultBean)returnValues.others[0];
            // A result of 1 or -1 restores the backup and returns that same value as the first
            // constructor argument, with code 0 and no message. Any other value counts as success.
            int retVal = setAttachedError(attachedCheckResultBean);
            if (retVal == 1)
            {
                postProcessAppli.restoreAppliData(identifier);
                returnValues = new ReturnValues(1,
                                                                                 0,
                                                                                 "FATAL",
                                                                                 null,
                                                                                 null,
                                                                                 null);
                return returnValues;
            }
            else if (retVal == -1)
            {
                postProcessAppli.restoreAppliData(identifier);
                returnValues = new ReturnValues(-1,
                                                                                 0,
                                                                                 "FATAL",
                                                                                 null,
                                                                                 null,
                                                                                 null);
                return returnValues;
            }
            else
            {
                // 書類フォルダのバックアップ削除
                String backupFolderPath = AppliCommonUtility.getBackupFolderPath(identifier);
                // Success discards the backup by deleting the getBackupFolderPath folder
                // recursively; a missing folder is simply skipped.
                if (Directory.Exists(backupFolderPath))
                {
                    DirectoryInfo di = new DirectoryInfo(backupFolderPath);
                    di.Delete(true);
                }
                returnValues = new ReturnValues(0,
                                                0,
                                                string.Empty,
                                                string.Empty,
                                                null,
                                                null);
                return returnValues;
            }
        }

        /// <summary>
        /// 申請データ保存
        /// </summary>
        /// <returns></returns>
        public ReturnValues F3egclFileManageAppli_SaveApplication(string identifier, string procId, string procIdListStr, string signFlag) {
            // Saves application data for procId in this order: argument checks, backup,
            // savedAttachedFileDeleteFiles, folder extraction, attachment copying, form info
            // writing, then the save dialog. A missing identifier reports code 1007 and the other
            // arguments report 4001. Each failure after the backup ends with restoreAppliData, and
            // so do the OK, Cancel and other dialog results.
            string methodName = "F3egclFileManageAppli_SaveApplication";
            // 引数未設定Check
            if (string.IsNullOrEmpty(identifier))
            {
                return new ReturnValues(-1,
                                                1007,
                                                "FATAL",
                                                "identifier:" + identifier,
                                                null,
                                                null);
            }
            if (string.IsNullOrEmpty(procId))
            {
                return new ReturnValues(-1,
                                                4001,
                                                "FATAL",
                                                "procId:" + procId,
                                                null,
                                                null);
            }
            if (string.IsNullOrEmpty(procIdListStr))
            {
                return new ReturnValues(-1,
                                                4001,
                                                "FATAL",
                                                "procIdListStr:" + procIdListStr,
                                                null,
                                                null);
            }
            if (string.IsNullOrEmpty(signFlag))
            {
                return new ReturnValues(-1,
                                                4001,
                                                "FATAL",
                                                "signFlag:" + signFlag,
                                                null,
                                                null);
            }
            // procIdListStr is split on the literal separator ':::', so "P1:::P2" gives P1 and P2.
            // This list is used only to choose what backupAppliData saves.
            string[] c = { ":::" };
            List<string> procIdList = splitStringToList(procIdListStr, c, StringSplitOptions.None);

            methodName = "backupAppliData";
            PostProcessAppli postProcessAppli = new PostProcessAppli();
            ReturnValues returnValues = postProcessAppli.backupAppliData(identifier, procIdList);
            if (returnValues.procStatus != 0)
            {
                return returnValues;
            }
            else
            {
                // savedAttachedFileDeleteFiles runs on the identifier's folder under
                // CLIENT_WORK_FOLDER after the backup, and a failure there restores that backup.
                returnValues = savedAttachedFileDeleteFiles(Path.Combine(AppliCommonUtility.CLIENT_WORK_FOLDER, identifier));
                if (returnValues.procStatus != 0)
                {
                    postProcessAppli.restoreAppliData(identifier);
                    return returnValues;
                }
            }

            methodName = "extractionFolder";
            // signFlag is passed through as given. Only the exact string "true" changes the
            // filtering below, so any other non-empty value, including "True", is treated like
            // false there.
            returnValues = postProcessAppli.extractionFolder(identifier, procId, signFlag);
            if (returnValues.procStatus != 0)
            {
                postProcessAppli.restoreAppliData(identifier);
                return returnValues;
            }

            // 署名処理
            methodName = "init";
            // init receives webBrowser before copyAttachedFile, setApplicationInfo or the
            // name-list calls below.
            SignatureAppli signatureAppli = new SignatureAppli();
            signatureAppli.init(webBrowser);
            // 添付書類集約
            methodName = "copyAttachedFile";

            // Filtering rule shared by the three loops below. With signFlag "true", an entry is
            // kept when its procId starts with procId minus its last three characters, so procId
            // ABC001 keeps ABC001 and ABC002; otherwise only the exact procId is kept. A
            // three-character procId keeps every entry, and a shorter one makes Substring throw
            // ArgumentOutOfRangeException.
            foreach (var applyInfoBean in applyInfoBeanList)
            {
                if (signFlag.Equals("true"))
                {
                    if (!applyInfoBean.procId.StartsWith(procId.Substring(0, procId.Length - 3)))
                    {
                        continue;
                    }
                }
                else if (!(applyInfoBean.procId.Equals(procId)))
                {
                    continue;
                }
                // Attachments are copied one procedure at a time, each call getting a one-element
                // list with that entry's procId plus its fabFileName.
                List<string> copyProcFormFileList = new List<string> { applyInfoBean.procId };
                string applyFormFileName = applyInfoBean.fabFileName;
                returnValues = signatureAppli.copyAttachedFile(identifier, copyProcFormFileList, applyFormFileName);
                if (returnValues.procStatus != 0)
                {
                    postProcessAppli.restoreAppliData(identifier);
                    return returnValues;
                }
            }
           // アプリケーション情報設定
           List<ApplyInfoBean> applyInfoBeanListFilter1 = applyInfoBeanList.Where(x => x.actionType.Equals("1") || x.actionType.Equals("2")).ToList();
            methodName = "setApplicationInfo";
            // Application info is written only for type 1 or 2 entries that pass the procId
            // filter, with one setApplicationInfo call per form of the entry. The first failing
            // form restores the backup and stops the method.
            foreach(var applyInfoBean in applyInfoBeanListFilter1)
            {
                if (signFlag.Equals("true"))
                {
                    if (!applyInfoBean.procId.StartsWith(procId.Substring(0, procId.Length - 3)))
                    {
                        continue;
                    }
                }
                else if (!(applyInfoBean.procId.Equals(procId)))
                {
                    continue;
                }
                foreach (var item3 in applyInfoBean.formInfoList)
                {
                    returnValues = signatureAppli.setApplicationInfo(identifier,
                                                                                        item3.formId,
                                                                                        item3.formVersion,
                                                                                        item3.formName,
                                                                                        item3.formFileName,
                                                                                        applyInfoBean.procId,
                                                                                        applyInfoBean.fabFileName);
                    if (returnValues.procStatus != 0)
                    {
                        postProcessAppli.restoreAppliData(identifier);
                        return returnValues;
                    }

                }
            }
            // The two name lists are fields that are replaced on each call, rebuilt here, and
            // handed to the save dialog. Type 1 and 2 entries add their application form names,
            // and every type except 2 adds its attached document names. A type 1 entry therefore
            // feeds both lists, and a type 2 entry only the first.
            appliFileNameList = new List<string>();
            attachFileNameList = new List<string>();
            foreach (var applyInfoBean in applyInfoBeanList)
            {
                if (signFlag.Equals("true"))
                {
                    if (!applyInfoBean.procId.StartsWith(procId.Substring(0, procId.Length - 3)))
                    {
                        continue;
                    }
                }
                else if (!applyInfoBean.procId.Equals(procId))
                {
                    continue;
                }
                methodName = "getProcFolderPath";
                // Both name lists are read from the entry's fabFileName inside its own procedure
                // folder.
                string procFolderPath = AppliCommonUtility.getProcFolderPath(identifier, applyInfoBean.procId);
                string applyFormFileName = applyInfoBean.fabFileName;
                if (applyInfoBean.actionType.Equals("1") || applyInfoBean.actionType.Equals("2"))
                {
                    methodName = "AddRange";
                    appliFileNameList.AddRange(signatureAppli.getAppliFormNameList(Path.Combine(procFolderPath, applyFormFileName)));
                }
                // 添付書類に申請書類を入れて、提出する場合はファイルリストに入れない
                if (!applyInfoBean.actionType.Equals("2"))
                {
                    methodName = "AddRange";
                    attachFileNameList.AddRange(signatureAppli.getAttachedDocNameList(Path.Combine(procFolderPath, applyFormFileName)));
                }
            }
            // The dialog receives a single ApplicationFileBean that holds both lists.
            List<ApplicationFileBean> applicationFileBeanList = new List<ApplicationFileBean>();
            ApplicationFileBean applicationFileBean = new ApplicationFileBean();
            applicationFileBean.applicationNameList = appliFileNameList;
            applicationFileBean.attachedDocNameList = attachFileNameList;
            applicationFileBeanList.Add(applicationFileBean);
            methodName = "ShowDialog";
            object caller = ShimMethods.GetUICaller().SaveDataWindow(identifier, applicationFileBeanList, false, webBrowser, false);
            UIResult dr = webBrowser.ShowDialog(caller);
            // OK returns restoreAppliData's own result, and Cancel restores and returns 1 as the
            // first constructor argument. Any other result restores and returns -1 carrying a
            // FormApplicationException with codes 3019 and 3107 and class number 224.
            switch (dr)
            {
                case UIResult.OK:
                    // 申請データ保存完了
                    methodName = "restoreAppliData";
                    returnValues = postProcessAppli.restoreAppliData(identifier);
                    break;
                case UIResult.Canceled:
                    // バックアップデータを復元する
                    methodName = "restoreAppliData";
                    postProcessAppli.restoreAppliData(identifier);
                    returnValues = new ReturnValues(1, 0, string.Empty, string.Empty, null, null);
                    break;
                default:
                    // バックアップデータを復元する
                    methodName = "restoreAppliData";
                    postProcessAppli.restoreAppliData(identifier);
                    string message = "申請データ保存でエラーが発生しました。";
                    string classNo = "224";
                    FormApplicationException exception = new FormApplicationException(3019, message, CLASS_NO, classNo, 3107, "F3egclFileManageAppli_SaveApplication");
                    returnValues = new ReturnValues(-1, 0, "FATAL", string.Empty, exception, null);
                    break;
            }
            return returnValues;
        }

        /// <summary>
        /// Writes the fee values into the form file of procId. When exeTagMappingFlag is set, it
        /// also re-runs tag mapping and, after each mapped entry, reads a form and passes it to
        /// callF3egclCallSetXMLDoc. This method takes no backup and restores nothing on failure.
        /// </summary>
        public ReturnValues F3egclFileManageAppli_AppendFeeInfoAttribute(string identifier, string procId, string inputFeeListStr, string applyFormProcId, string applyFormFileName)
        {
            string methodName = "F3egclFileManageAppli_AppendFeeInfoAttribute";
            // 引数未設定Check
            if (string.IsNullOrEmpty(identifier))
            {
                // A missing identifier reports 1007 and a missing procId 4001; inputFeeListStr,
                // applyFormProcId and applyFormFileName are not checked.
                return new ReturnValues(-1,
                                                1007,
                                                "FATAL",
                                                "identifier:" + identifier,
                                                null,
                                                null);
            }
            if (string.IsNullOrEmpty(procId))
            {
                return new ReturnValues(-1,
                                                4001,
                                                "FATAL",
                                                "procId:" + procId,
                                                null,
                                                null);
            }
            string[] c = { ":::" };
            // inputFeeListStr is split on ':::' into the fee values handed to setFeeInfo.
            List<string> inputFeeList= splitStringToList(inputFeeListStr, c, StringSplitOptions.None);

            // 情報設定処理
            SignatureAppli signatureAppli = new SignatureAppli();
            signatureAppli.init(webBrowser);
            string procFolderPath = AppliCommonUtility.getProcFolderPath(identifier, procId);
            // Single throws InvalidOperationException unless exactly one entry in
            // applyInfoBeanList has this procId.
            string fabFormFileName = applyInfoBeanList.Where(x => x.procId.Equals(procId)).Select(x => x.fabFileName).Single();
            string setFeeInfoTargetFile = Path.Combine(procFolderPath, fabFormFileName);
            methodName = "signatureAppli.setFeeInfo";
            // A failure of setFeeInfo is returned before any tag mapping runs.
            ReturnValues returnValues = signatureAppli.setFeeInfo(setFeeInfoTargetFile, inputFeeList);
            if (returnValues.procStatus != 0)
            {
                return returnValues;
            }
            // Entry selection and the procIdNextProcId/formIdNextProcId tracking match
            // AppendAttachedAttribute. Here, each processed entry is also followed by a read and a
            // set-XML call, and any failure returns at once.
            if (exeTagMappingFlag)
            {
                FileManageAppli fileManageAppli = new FileManageAppli();
                string formIdNextProcId = "";
                string procIdNextProcId = "";
                foreach (var applyInfoBean in applyInfoBeanList)
                {
                    if ("1".Equals(applyInfoBean.actionType))
                    {
                        procIdNextProcId = applyInfoBean.procId;
                        formIdNextProcId = applyInfoBean.fabFileName;
                    }
                    if ("4".Equals(applyInfoBean.actionType))
                    {
                        procIdNextProcId = applyInfoBean.procId;
                        formIdNextProcId = applyInfoBean.fabFileName;
                        continue;
                    }
                    // 添付類は対象外
                    else if ("3".Equals(applyInfoBean.actionType))
                    {
                        continue;

                    }

                    List<string> procFormNameList = new List<string>();
                    foreach (var formInfoBean in applyInfoBean.formInfoList)
                    {
                        if (!string.IsNullOrEmpty(formInfoBean.formFileName))
                        {
                            procFormNameList.Add(formInfoBean.formFileName);
                        }
                    }
                    methodName = "fileManageAppli.transcribeConfInfo";
                    returnValues = fileManageAppli.transcribeConfInfo(identifier,
                                                                                    procFormNameList,
                                                                                    applyInfoBean.procId,
                                                                                    applyInfoBean.tagMappingFileName,
                                                                                    formIdNextProcId,
                                                                                    procIdNextProcId);
                    if (returnValues.procStatus != 0)
                    {
                        return returnValues;
                    }
                    methodName = "clientApi.read";
                    // The same file is read for every entry,
                    // CLIENT_WORK_FOLDER\identifier\applyFormProcId\applyFormFileName, whatever
                    // entry is being processed.
                    String fileXMLDocDataPath= Path.Combine(AppliCommonUtility.CLIENT_WORK_FOLDER, identifier, applyFormProcId, applyFormFileName);
                    returnValues = read(fileXMLDocDataPath);
                    if (returnValues.procStatus != 0)
                    {
                        return returnValues;
                    }
                    // read puts an id in others[0], which is turned into a string and passed to
                    // callF3egclCallSetXMLDoc.
                    string callId = returnValues.others[0].ToString();
                    int F3egclCallSetXMLDocRet = 0;
                    methodName = "int.TryParse";
                    // Only a result that parses as a negative integer is an error; a non-negative
                    // or non-numeric result lets the loop go on. The error is -1 wrapping a
                    // FormApplicationException with code 9999, class number 011 and the value in
                    // its message, e.g. "F3egclCallSetXMLDoc():-2".
                    if (int.TryParse(webBrowser.clientApi.callF3egclCallSetXMLDoc(callId).ToString(), out F3egclCallSetXMLDocRet)
                            && (F3egclCallSetXMLDocRet < 0))
                    {
                        String message = new StringBuilder().Append("F3egclCallSetXMLDoc():")
                                .Append(F3egclCallSetXMLDocRet).ToString();

                        String classNo = "011";

                        returnValues = new ReturnValues(-1, 0, "FATAL", string.Empty,
                                new FormApplicationException(9999, message,
                                        CLASS_NO, classNo, 3225,
                                        "F3egclFileManageAppli_AppendFeeInfoAttribute"), null);
                        return returnValues;
                    }
                }
            }

            // Returns the last ReturnValues obtained: setFeeInfo's when tag mapping is off or no
            // entry is processed, otherwise the last read result.
            return returnValues;
        }

        #region ActionAppli_SignAndSend
        /// <summary>
        /// With signMaxFlag false, it delegates to saveXmlAndSign with the procIds from
        /// procIdListStr. With signMaxFlag true, procIdListStr and fabFormFileName matter only for
        /// validation: it backs up and sends every type 1 and 4 procedure through sendAppliData.
        /// </summary>
        public ReturnValues F3egclFileManageAppli_SignAndSend(string identifier, string procIdListStr, string fabFormFileName, string signFlag, string signMaxFlag, string addSignFlag, string signInfoJson, string signatureId) {
            string methodName = "F3egclFileManageAppli_SignAndSend";
            // 引数未設定Check
            if (string.IsNullOrEmpty(identifier))
            {
                return new ReturnValues(-1,
                                                1007,
                                                "FATAL",
                                                "identifier:" + identifier,
                                                null,
                                                null);
            }
            if (string.IsNullOrEmpty(procIdListStr))
            {
                return new ReturnValues(-1,
                                                4001,
                                                "FATAL",
                                                "procIdListStr:" + procIdListStr,
                                                null,
                                                null);
            }
            if (string.IsNullOrEmpty(fabFormFileName))
            {
                return new ReturnValues(-1,
                                                4001,
                                                "FATAL",
                                                "fabFormFileName:" + fabFormFileName,
                                                null,
                                                null);
            }
            // signFlag must be exactly "0" or "1", so null and empty values fail this test as
            // well.
            if (!"0".Equals(signFlag) && !"1".Equals(signFlag))
            {
                return new ReturnValues(-1,
                                                4001,
                                                "FATAL",
                                                "signFlag:" + signFlag,
                                                null,
                                                null);
            }
            if (string.IsNullOrEmpty(signMaxFlag))
            {
                return new ReturnValues(-1,
                                                4001,
                                                "FATAL",
                                                "signMaxFlag:" + signMaxFlag,
                                                null,
                                                null);
            }
            string[] c = { ":::" };
            // The split keeps empty segments, so "A:::" gives A and an empty string.
            String[] wup = procIdListStr.Split(c, StringSplitOptions.None);
            List<string> procIdList = new List<string>(wup);

            // Convert.ToBoolean accepts "true" or "false" in any letter case and throws
            // FormatException for other text. addSignFlag is not validated, and a null addSignFlag
            // converts to false.
            bool exeType = Convert.ToBoolean(signMaxFlag);

            bool exeAddSign = Convert.ToBoolean(addSignFlag);
            SignCertificateInfoBean returnSignCertificateInfoBean = null;
            // A signInfoJson that fails to deserialize is only logged; the certificate bean stays
            // null and processing goes on.
            if (!string.IsNullOrEmpty(signInfoJson)) {
                try
                {
                    returnSignCertificateInfoBean = JsonUtil.Deserialize<SignCertificateInfoBean>(signInfoJson);
                } catch (Exception e) {
                    FormeGovLogger.writeExceptionMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, e);

                }
            }
            if (!exeType)
            {
                methodName = "saveXmlAndSign";
                // saveXmlAndSign overwrites methodName through its out parameter, and its result
                // is returned unchanged.
                ReturnValues returnValues = saveXmlAndSign(identifier, procIdList, fabFormFileName, signFlag, out methodName, false, exeAddSign, signatureId, returnSignCertificateInfoBean);
                return returnValues;
            }
            else
            {
                // The send list is every applyInfoBeanList procId with actionType 1 or 4, in list
                // order, and the form file name is taken from the first of them. If there is no
                // such entry, selecting the name throws.
                procIdList = (
                    from x in applyInfoBeanList
                    where x.actionType.Equals("1") || x.actionType.Equals("4")
                    select x.procId
                ).ToList();
                fabFormFileName = (
                        from x in applyInfoBeanList
                        where x.procId.Equals(procIdList[0])
                        select x.fabFileName
                ).First();

                methodName = "backupAppliData";
                PostProcessAppli postProcessAppli = new PostProcessAppli();
                // The backup covers exactly the procIds about to be sent.
                ReturnValues returnValues = postProcessAppli.backupAppliData(identifier, procIdList);
                if (returnValues.procStatus != 0)
                {
                    return returnValues;
                }
                SignatureAppli signatureAppli = new SignatureAppli();
                signatureAppli.init(webBrowser);
                methodName = "sendAppliData";
                // sendAppliData receives DIV_SIZE and two false flags. On failure the backup is
                // restored; on success the result is returned without touching the backup.
                returnValues = signatureAppli.sendAppliData(identifier, procIdList, fabFormFileName, DIV_SIZE, false, false);
                if (returnValues.procStatus != 0)
                {
                    postProcessAppli.restoreAppliData(identifier);
                    return returnValues;
                }
                return returnValues;
            }
        }
        /// <summary>
        /// Validates the partial-sign arguments, reads the attachment file names listed in
        /// kousei.xml, splits the ':::'-separated lists and hands everything to
        /// saveXmlAndSignPartSign, whose result is returned unchanged.
        /// </summary>
        public ReturnValues F3egclFileManageAppli_SignAndSendPartSign(
            string identifier,
            string procIdListStr,
            string signProcIdListStr,
            string copySrcProcId,
            string signAttachedFileListStr,
            string addSignFlag,
            string signFlag,
            string signInfoJson,
            string kouseiAttachedFileNameListStr,
            string signedAttachedFileFabFileNameList,
            string signatureId)
        {
            string methodName = "F3egclFileManageAppli_SignAndSendPartSign";
            // 引数未設定Check
            if (string.IsNullOrEmpty(identifier))
            {
                return new ReturnValues(-1,
                                                1007,
                                                "FATAL",
                                                "identifier:" + identifier,
                                                null,
                                                null);
            }
            if (string.IsNullOrEmpty(procIdListStr))
            {
                return new ReturnValues(-1,
                                                4001,
                                                "FATAL",
                                                "procIdListStr:" + procIdListStr,
                                                null,
                                                null);
            }
            // signProcIdListStr may be empty only when both copySrcProcId and
            // signAttachedFileListStr are given; a null value is then turned into string.Empty
            // before it is split.
            if (string.IsNullOrEmpty(signProcIdListStr))
            {
                if (!string.IsNullOrEmpty(copySrcProcId) && !string.IsNullOrEmpty(signAttachedFileListStr)) {
                    // 供給的負担金は起動時データが作成されないため、元データフォルダからコピーして対応
                    signProcIdListStr = string.Empty;
                }
                else {
                    return new ReturnValues(-1,
                                                    4001,
                                                    "FATAL",
                                                    "signProcIdListStr:" + signProcIdListStr,
                                                    null,
                                                    null);
                }
            }
            if (string.IsNullOrEmpty(addSignFlag))
            {
                return new ReturnValues(-1,
                                                4001,
                                                "FATAL",
                                                "addSignFlag:" + addSignFlag,
                                                null,
                                                null);
            }
            // signFlag must be exactly "0" or "1", as in SignAndSend.
            if (!"0".Equals(signFlag) && !"1".Equals(signFlag))
            {
                return new ReturnValues(-1,
                                                4001,
                                                "FATAL",
                                                "signFlag:" + signFlag,
                                                null,
                                                null);
            }

            // kousei.xml is read from the folder of the first actionType 4 entry; with no such
            // entry, the [0] index throws ArgumentOutOfRangeException. XDocument.Load throws if
            // the file is missing, and a missing DataRoot or 構成情報 element makes the chained
            // Element calls throw NullReferenceException.
            List<ApplyInfoBean> applyInfoBeanListFilter1 = applyInfoBeanList.Where(x => x.actionType.Equals("4")).ToList();
            string systemDirPath = Path.Combine(AppliCommonUtility.getProcFolderPath(identifier, applyInfoBeanListFilter1[0].procId), "kousei.xml");
            methodName = "XDocument.Load";
            IEnumerable<XElement> kouseiAttributeInfoElementList = XDocument.Load(systemDirPath).Element("DataRoot").Element("構成情報").Elements("添付書類属性情報");
            // Each 添付書類属性情報 element must contain 添付書類ファイル名称, whose text is taken as a file name in
            // that same folder.
            List<string> attachedFileNameList = new List<string>();
            foreach (XElement element in kouseiAttributeInfoElementList)
            {
                attachedFileNameList.Add(element.Element("添付書類ファイル名称").Value);
            }
            // Only names whose file exists are kept, as full paths, so listed but absent
            // attachments drop out without an error.
            List<string> attachedFileList = new List<string>();
            foreach (string fileName in attachedFileNameList)
            {
                string targetFolderPath = AppliCommonUtility.getProcFolderPath(identifier, applyInfoBeanListFilter1[0].procId);
                if (System.IO.File.Exists(Path.Combine(targetFolderPath, fileName)))
                {
                    attachedFileList.Add(Path.Combine(targetFolderPath, fileName));
                }
            }
            string[] procIdSplitKey = { ":::" };
            // procIdListStr and signProcIdListStr are always split. signAttachedFileListStr is
            // split only when non-empty, so the list passed on is null when it is empty.
            List<string> firstAndSecondProcIdList = splitStringToList(procIdListStr, procIdSplitKey, StringSplitOptions.None);
            List<string> firstAndSecondSignProcIdList = splitStringToList(signProcIdListStr, procIdSplitKey, StringSplitOptions.None);
            List<string> firstAndSecondSignAttachedFileList = null;
            if(!string.IsNullOrEmpty(signAttachedFileListStr))
            {
                firstAndSecondSignAttachedFileList = splitStringToList(signAttachedFileListStr, procIdSplitKey, StringSplitOptions.None);
            }
            SignCertificateInfoBean returnSignCertificateInfoBean= null;
            if (!string.IsNullOrEmpty(signInfoJson))
            {
                try
                {
                    returnSignCertificateInfoBean = JsonUtil.Deserialize<SignCertificateInfoBean>(signInfoJson);
                }
                catch (Exception e)
                {
                    FormeGovLogger.writeExceptionMessage(GetType().Name, MethodBase.GetCurrentMethod().Name, e);

                }
            }
            methodName = "saveXmlAndSignPartSign";
            // addSignFlag is passed as a string, false is passed as the fifth argument, and
            // methodName is set through out.
            ReturnValues returnValues = saveXmlAndSignPartSign(
                identifier, firstAndSecondProcIdList,
                firstAndSecondSignProcIdList, 
                signFlag, 
                false,
                copySrcProcId,
                firstAndSecondSignAttachedFileList,
                kouseiAttachedFileNameListStr,
                addSignFlag.ToString(),
                signedAttachedFileFabFileNameList,
                out methodName,
                signatureId,
                returnSignCertificateInfoBean
                );

            return returnValues;

        }
        #endregion ActionAppli_SignAndSend
    }
}
