/*
 * Runs group-signature save, check and edit operations over the shared applyInfoBeanList field.
 * Each returns a ReturnValues whose procStatus callers test and whose others list carries any
 * payload. The save path backs up application data, clears saved attachments, extracts the target
 * folder, copies attachments and form info through a SignatureAppli bound to webBrowser, and fills
 * the appliFileNameList and attachFileNameList fields. It then shows a save dialog and restores
 * the backup on every return after the backup succeeds. Two check methods walk the forms of
 * actionType "1" or "2" entries and return per-form error arrays, keyed by form file name, as
 * JSON, while two setters edit a fab file and, when exeTagMappingFlag is set, transcribe
 * configuration per entry and push the re-read apply form to the browser.
 */
using zentaLio.application.common;
using zentaLio.application.windsys;
using zentaLio.application.minezo;
using zentaLio.bean;
using zentaLio.Properties;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;




namespace zentaLio
{
    public partial class ClientApi
    {
        /// <summary>
        /// F3egclFileManageAppli_SaveApplicationPartSignGroupメソッド
        /// </summary>
        public ReturnValues F3egclFileManageAppli_SaveApplicationPartSignGroup(string identifier, string procId, string procIdListStr, string signFlag)
        {
            // Validates inputs, backs up data, prepares the target process, shows the save dialog
            // and restores the backup whatever the dialog returns. An empty identifier yields
            // error _1007; any other empty argument yields _4001.
            ReturnValues returnValues = null;
            string methodName = "F3egclFileManageAppli_SaveApplicationPartSignGroup";
            if (String.IsNullOrEmpty(identifier))
            {
                return new ReturnValues(-1, (int)ErrorNo._1007, ReturnValues.LOG_LEVEL_FATAL, ("identifier:" + identifier), null, null);
            }
            else if (String.IsNullOrEmpty(procId))
            {
                return new ReturnValues(-1, (int)ErrorNo._4001, ReturnValues.LOG_LEVEL_FATAL, ("procId:" + procId), null, null);
            }
            else if (String.IsNullOrEmpty(procIdListStr))
            {
                return new ReturnValues(-1, (int)ErrorNo._4001, ReturnValues.LOG_LEVEL_FATAL, ("procIdListStr:" + procIdListStr), null, null);
            }
            else if (String.IsNullOrEmpty(signFlag))
            {
                return new ReturnValues(-1, (int)ErrorNo._4001, ReturnValues.LOG_LEVEL_FATAL, ("signFlag:" + signFlag), null, null);
            }

            // The backup list holds every entry's normalOrSendProcId with duplicates removed, not
            // only procId; for example, entries with A, A and B give [A, B].
            List<string> procIdList = applyInfoBeanList.Select(x => x.normalOrSendProcId).Distinct().ToList();

            methodName = "backupAppliData";

            PostProcessAppli postProcessAppli = new PostProcessAppli();
            // On backup failure the method returns before anything is changed, so no restore is
            // attempted on this path.
            returnValues = postProcessAppli.backupAppliData(identifier, procIdList);
            if (returnValues.procStatus != ErrorNo.OK)
            {
                return returnValues;
            }

            // Deleting previously saved attachments is attempted only after the backup exists. On
            // failure the data is restored and the error result is returned.
            returnValues = savedAttachedFileDeleteFiles(Path.Combine(AppliCommonUtility.CLIENT_WORK_FOLDER, identifier));
            if (returnValues.procStatus != ErrorNo.OK)
            {
                postProcessAppli.restoreAppliData(identifier);
                return returnValues;
            }

            methodName = "extractionFolder";
            // extractionFolder receives signFlag unchanged; a failure here also restores before
            // returning.
            returnValues = postProcessAppli.extractionFolder(identifier, procId, signFlag);
            if (returnValues.procStatus != ErrorNo.OK)
            {
                postProcessAppli.restoreAppliData(identifier);
                return returnValues;
            }

            methodName = "init";
            SignatureAppli signatureAppli = new SignatureAppli();
            // signatureAppli is bound to webBrowser before any copy, set-info or name-list call
            // below uses it.
            signatureAppli.init(webBrowser);

            List<ApplyInfoBean> targetApplyInfoList;

            // Entries already marked actionType "1" for this normalOrSendProcId are used directly;
            // only when there are none does preprocess_SaveApplicationPartSignGroup supply the
            // list.
            List<ApplyInfoBean> tempTargetApplyInfoList = applyInfoBeanList.Where(x => x.normalOrSendProcId == procId && x.actionType == "1").ToList();

            if (tempTargetApplyInfoList.Count > 0)
            {
                targetApplyInfoList = tempTargetApplyInfoList;

            }
            else
            {
                methodName = "preprocess_SaveApplicationPartSignGroup";
                returnValues = preprocess_SaveApplicationPartSignGroup(identifier, procId);
                if (returnValues.procStatus != ErrorNo.OK)
                {
                    postProcessAppli.restoreAppliData(identifier);
                    return returnValues;
                }

                // This relies on others[0] holding a List<ApplyInfoBean>; any other type makes the
                // cast throw InvalidCastException.
                targetApplyInfoList = (List<ApplyInfoBean>)returnValues.others[0];
            }

            methodName = "copyAttachedFile";
            foreach (ApplyInfoBean applyInfoBean in targetApplyInfoList)
            {
                // The same procId filter repeats in all three loops below. When signFlag is
                // exactly "true" (case-sensitive), an entry matches if its procId starts with
                // procId minus its last three characters: procId "ABC123001" gives prefix
                // "ABC123", so "ABC123002" also matches. Any other signFlag requires an exact
                // match. With "true", a procId shorter than three characters makes Substring throw
                // ArgumentOutOfRangeException.
                if (signFlag.Equals("true"))
                {
                    if (!applyInfoBean.procId.StartsWith(procId.Substring(0, (procId.Length - 3))))
                    {
                        continue;
                    }
                }
                else
                {
                    if (!applyInfoBean.procId.Equals(procId))
                    {
                        continue;
                    }
                }

                // Each copy call gets a one-element list holding just this entry's procId,
                // together with that entry's own fab file name; the first failure restores and
                // aborts.
                List<string> refListExecuted = new List<string>([applyInfoBean.procId]);
                string fabFileName = applyInfoBean.fabFileName;
                returnValues = signatureAppli.copyAttachedFile(identifier, refListExecuted, fabFileName);
                if (returnValues.procStatus != ErrorNo.OK)
                {
                    postProcessAppli.restoreAppliData(identifier);
                    return returnValues;
                }
            }
            // Form info is registered only for actionType "1" or "2" entries, one
            // setApplicationInfo call per form with the entry's procId and fab file; the first
            // failure restores and aborts.
            List<ApplyInfoBean> formApplyInfoBeanList = targetApplyInfoList.Where(x => x.actionType == "1" || x.actionType == "2").ToList();
            methodName = "setApplicationInfo";
            foreach (ApplyInfoBean applyInfoBean in formApplyInfoBeanList)
            {
                if (signFlag.Equals("true"))
                {
                    if (!applyInfoBean.procId.StartsWith(procId.Substring(0, (procId.Length - 3))))
                    {
                        continue;
                    }
                }
                else
                {
                    if (!applyInfoBean.procId.Equals(procId))
                    {
                        continue;
                    }
                }
                foreach (FormInfoBean formInfoBean in applyInfoBean.formInfoList)
                {
                    returnValues = signatureAppli.setApplicationInfo(identifier, formInfoBean.formId, formInfoBean.formVersion, formInfoBean.formName, formInfoBean.formFileName, applyInfoBean.procId, applyInfoBean.fabFileName);
                    if (returnValues.procStatus != ErrorNo.OK)
                    {
                        postProcessAppli.restoreAppliData(identifier);
                        return returnValues;
                    }
                }
            }

            // The shared name-list fields are replaced, not appended to, on each call, so
            // afterwards they hold only this save's names.
            appliFileNameList = new List<string>();
            attachFileNameList = new List<string>();
            foreach (ApplyInfoBean applyInfoBean in targetApplyInfoList)
            {
                if (signFlag.Equals("true"))
                {
                    if (!applyInfoBean.procId.StartsWith(procId.Substring(0, (procId.Length - 3))))
                    {
                        continue;
                    }
                }
                else
                {
                    if (!applyInfoBean.procId.Equals(procId))
                    {
                        continue;
                    }
                }
                methodName = "getProcFolderPath";
                string procFolderPath = AppliCommonUtility.getProcFolderPath(identifier, applyInfoBean.procId);
                string fabFileName = applyInfoBean.fabFileName;
                // actionType "1" contributes both form names and attached document names, "2" only
                // form names, and any other type only attached document names. All are read from
                // the fab file in the entry's process folder.
                if (applyInfoBean.actionType.Equals("1") || applyInfoBean.actionType.Equals("2"))
                {
                    methodName = "AddRange";
                    appliFileNameList.AddRange(signatureAppli.getAppliFormNameList(Path.Combine(procFolderPath, fabFileName)));
                }
                if (!applyInfoBean.actionType.Equals("2"))
                {
                    methodName = "AddRange";
                    attachFileNameList.AddRange(signatureAppli.getAttachedDocNameList(Path.Combine(procFolderPath, fabFileName)));
                }
            }

            // The dialog receives one ApplicationFileBean that references the two field lists
            // themselves.
            List<ApplicationFileBean> documentList = new List<ApplicationFileBean>();
            ApplicationFileBean applicationFileBean = new ApplicationFileBean();
            applicationFileBean.applicationNameList = appliFileNameList;
            applicationFileBean.attachedDocNameList = attachFileNameList;
            documentList.Add(applicationFileBean);

            methodName = "ShowDialog";
            object formUiCaller = shim.ShimMethods.GetUICaller().SaveDataWindow(identifier, documentList, false, webBrowser, false);
            shim.UIResult dialogResult = shim.ShimMethods.GetUICaller().ShowDialog(formUiCaller);
            // OK returns restoreAppliData's own result, so a failed restore reaches the caller.
            // Canceled reports success with first value 1 whatever the restore returned. Any other
            // outcome reports error _3019 wrapped in a FormApplicationException.
            if (dialogResult == shim.UIResult.OK)
            {
                methodName = "restoreAppliData";
                returnValues = postProcessAppli.restoreAppliData(identifier);
            }
            else if (dialogResult == shim.UIResult.Canceled)
            {
                methodName = "restoreAppliData";
                postProcessAppli.restoreAppliData(identifier);
                returnValues = new ReturnValues(1, (int)ErrorNo.OK, string.Empty, string.Empty, null, null);
            }
            else
            {
                methodName = "restoreAppliData";
                postProcessAppli.restoreAppliData(identifier);
                string message = "申請データ保存でエラーが発生しました。";
                string logNo = "224";
                returnValues = new ReturnValues(-1, (int)ErrorNo.OK, ReturnValues.LOG_LEVEL_FATAL, string.Empty, new FormApplicationException((int)ErrorNo._3019, message, CLASS_NO, logNo, (int)ReturnValueNo.N10004, "F3egclFileManageAppli_SaveApplicationPartSignGroup"), null);
            }
            return returnValues;
        }


        /// <summary>
        /// F3egclSignatureAppli_checkInputItemPartSignGroupメソッド
        /// </summary>
        public ReturnValues F3egclSignatureAppli_checkInputItemPartSignGroup(string identifier)
        {
            // Runs the signature input check on every form of actionType "1" or "2" entries and,
            // for each form with errors, gathers a set of arrays. The result is a JSON string in
            // others[0], serialized from an empty dictionary when nothing failed. Any failing step
            // returns its own ReturnValues at once, discarding errors gathered so far.
            IDictionary errors = new Dictionary<string, string[][]>();
            ReturnValues returnValues = null;
            string methodName = null;
            methodName = "F3egclSignatureAppli_checkInputItemPartSignGroup";
            SignatureAppli signatureAppli = new SignatureAppli();
            signatureAppli.init(webBrowser);

            List<ApplyInfoBean> ApplyInfoBeanList = applyInfoBeanList.Where(x => x.actionType.Equals("1") || x.actionType.Equals("2")).ToList();

            foreach (ApplyInfoBean applyInfoBean in ApplyInfoBeanList)
            {
                foreach (FormInfoBean formInfoBean in applyInfoBean.formInfoList)
                {
                    methodName = "checkInputItem";
                    // checkInputItem reports the error count in others[0]; the indexed getters
                    // below are called with indices 0 to count minus 1 before the next form is
                    // checked.
                    returnValues = signatureAppli.checkInputItem(identifier, applyInfoBean.normalOrSendProcId, formInfoBean.formFileName, formInfoBean.serverCheckFileName);
                    if (returnValues.procStatus != ErrorNo.OK)
                    {
                        return returnValues;
                    }

                    // The count is parsed from its string form; a non-integer value yields error
                    // _1007.
                    if (!int.TryParse(returnValues.others[0].ToString(), out int errorNum))
                    {
                        return new ReturnValues(-1, (int)ErrorNo._1007, ReturnValues.LOG_LEVEL_FATAL, "errorNum:parse error", null, null);
                    }

                    if (errorNum != 0) // errorNum が 0 以外の場合はエラーとして処理
                    {
                        var errorInfos = new List<string[]>();
                        var errorXPaths = new List<string>();
                        var procIds = new List<string>();
                        var holeProcessTitles = new List<string>();
                        var formNames = new List<string>();
                        var xpaths = new List<string>();
                        var errorInfosList = new List<string[]>();
                        var procIdList = new List<string>();
                        var errorInfosString = new List<string>();



                        // エラー情報の取得
                        int errorOrder = 0;
                        // エラーメッセージ
                        string errorMessage = null;
                        string errorItemName = null;
                        string xpath = null;

                        // エラー数分ループ
                        for (int i = 0; i < errorNum; i++)
                        {
                            // Each error index is queried in order for display order, item name,
                            // error code (kept as the message) and XPath. The first three are
                            // stored as one [message, item name, order] triple and the XPath goes
                            // into a separate list.
                            methodName = "getErrorItemOrder";
                            returnValues = signatureAppli.getErrorItemOrder(i);
                            if (returnValues.procStatus != ErrorNo.OK)
                            {
                                return returnValues;
                            }
                            // The order arrives boxed and is unboxed as int, so others[0] must be
                            // exactly a boxed int.
                            errorOrder = (int)returnValues.others[0];

                            methodName = "getErrorItemName";
                            returnValues = signatureAppli.getErrorItemName(i);
                            if (returnValues.procStatus != ErrorNo.OK)
                            {
                                return returnValues;
                            }
                            errorItemName = (string)returnValues.others[0];

                            methodName = "getCheckItemErrorCode";
                            returnValues = signatureAppli.getCheckItemErrorCode(i);
                            if (returnValues.procStatus != ErrorNo.OK)
                            {
                                return returnValues;
                            }
                            errorMessage = (string)returnValues.others[0];



                            methodName = "getCheckItemErrorXPath";
                            returnValues = signatureAppli.getCheckItemErrorXPath(i);
                            if (returnValues.procStatus != ErrorNo.OK)
                            {
                                return returnValues;
                            }
                            xpath = (string)returnValues.others[0];



                            List<string> errorInfo = new List<string>();
                            errorInfo.Add(errorMessage);
                            errorInfo.Add(errorItemName);
                            errorInfo.Add(errorOrder.ToString()); // `int` を `string` に変換

                            errorInfos.Add(errorInfo.ToArray());
                            errorXPaths.Add(xpath);
                        }

                        // Each error adds one element to procIds, holeProcessTitles, formNames,
                        // xpaths and procIdList, but three to errorInfosString. For example, two
                        // errors give arrays of 2, 2, 2, 2, 6 and 2 entries.
                        for (int index = 0; index < errorInfos.Count; index++)
                        {
                            procIds.Add(applyInfoBean.normalOrSendProcId);
                            holeProcessTitles.Add(applyInfoBean.dispProcName);
                            formNames.Add(formInfoBean.formName);
                            xpaths.Add(errorXPaths[index]);
                            foreach (string errorinfo in errorInfos[index])
                            {
                                // Commas are replaced with the HTML entity so that later comma
                                // joining or splitting on the browser side cannot shift fields.
                                // For example, "a,b" becomes "a&#44;b".
                                string item = errorinfo.Replace(",", "&#44;");
                                errorInfosString.Add(item);
                            }


                            procIdList.Add(applyInfoBean.normalOrSendProcId);



                        }
                        // The six arrays are stored in fixed order: process ids, display process
                        // names, form names, XPaths, flattened escaped error triples, and process
                        // ids again.
                        errorInfosList.Add(procIds.ToArray());
                        errorInfosList.Add(holeProcessTitles.ToArray());
                        errorInfosList.Add(formNames.ToArray());
                        errorInfosList.Add(xpaths.ToArray());
                        errorInfosList.Add(errorInfosString.ToArray());
                        errorInfosList.Add(procIdList.ToArray());
                        // Keyed by form file name; Dictionary.Add throws ArgumentException if two
                        // checked forms share a file name.
                        errors.Add(formInfoBean.formFileName, errorInfosList.ToArray()); // エラー情報を追加
                    }
                }
            }
            // Serialized only after every form has been checked.
            var jsonString = JsonUtil.Serialize(errors);
            ArrayList resultList = new ArrayList { jsonString }; // 結果リストに追加
            return returnValues = new ReturnValues(0, (int)ErrorNo.OK, string.Empty, string.Empty, null, resultList);
        }
        /// <summary>
        /// F3egclTagConfCheck_tagConfCheckメソッド
        /// </summary>
        public ReturnValues F3egclTagConfCheck_tagConfCheckPartSignGroup(string identifier)
        {
            // Runs the tag configuration check on each form of actionType "1" or "2" entries, with
            // a new TagConfCheckClass per form. A failing check returns its result at once. A
            // non-null others list is recorded under the form file name as [[normalOrSendProcId],
            // messages], and the dictionary is returned as JSON in others[0].
            string methodName = "F3egclTagConfCheck_tagConfCheckPartSignGroup";
            IDictionary errors = new Dictionary<string, string[][]>();
            List<ApplyInfoBean> ApplyInfoBeanList = applyInfoBeanList.Where(x => x.actionType.Equals("1") || x.actionType.Equals("2")).ToList();

            foreach (ApplyInfoBean applyInfoBean in ApplyInfoBeanList)
            {
                foreach (FormInfoBean formInfoBean in applyInfoBean.formInfoList)
                {
                    TagConfCheckClass tagConfCheckClass = new TagConfCheckClass();
                    methodName = "tagConfCheck";
                    var returnValuesBean = tagConfCheckClass.tagConfCheck(identifier, applyInfoBean.normalOrSendProcId, formInfoBean.formFileName, formInfoBean.formId);
                    if (returnValuesBean.procStatus != ErrorNo.OK)
                    {
                        return returnValuesBean;
                    }
                    // A null others means the form has no findings; a non-null but empty list
                    // still adds an entry whose second array is empty.
                    if (returnValuesBean.others != null)
                    {
                        var errorInfos = new List<string[]>();
                        var procIdList = new List<string>();

                        procIdList.Add(applyInfoBean.normalOrSendProcId);

                        errorInfos.Add(procIdList.ToArray());
                        // ToArray(typeof(string)) throws InvalidCastException if any element is
                        // not a string.
                        errorInfos.Add(((string[])returnValuesBean.others.ToArray(typeof(string))));

                        // Same duplicate-key rule as the input check: two forms with the same file
                        // name make Add throw.
                        errors.Add(formInfoBean.formFileName, errorInfos.ToArray());

                    }


                }
            }
            var jsonString = JsonUtil.Serialize(errors);
            ArrayList resultList = new ArrayList { jsonString }; // 結果リストに追加
            return new ReturnValues(0, (int)ErrorNo.OK, string.Empty, string.Empty, null, resultList);
        }
        /// <summary>
        /// F3egclSetPresentationOrgInfoPartSignGroupメソッド
        /// </summary>
        public ReturnValues F3egclSetPresentationOrgInfoPartSignGroup(string identifier, string fabFormProcId, string fabFormFileName, string applyFormFileName, string presentationOrgId, string presentationOrgName)
        {
            // Writes the submission destination identifier and name into a fab file after saving
            // the apply form data. When exeTagMappingFlag is set, it then transcribes
            // configuration for each entry and pushes the apply form to the browser. Only
            // identifier, fabFormProcId and fabFormFileName are checked for empty, each yielding
            // _4001.
            string methodName = "AppendPresentationOrg";
            if (string.IsNullOrEmpty(identifier))
            {
                return new ReturnValues(-1, (int)ErrorNo._4001, ReturnValues.LOG_LEVEL_FATAL, ("identifier:" + identifier), null, null);
            }
            else if (string.IsNullOrEmpty(fabFormProcId))
            {
                return new ReturnValues(-1, (int)ErrorNo._4001, ReturnValues.LOG_LEVEL_FATAL, ("fabFormProcId:" + fabFormProcId), null, null);
            }
            else if (string.IsNullOrEmpty(fabFormFileName))
            {
                return new ReturnValues(-1, (int)ErrorNo._4001, ReturnValues.LOG_LEVEL_FATAL, ("fabFormFileName:" + fabFormFileName), null, null);
            }

            string fileBasePath = Path.Combine(AppliCommonUtility.getProcFolderPath(identifier, fabFormProcId), fabFormFileName);

            // The limit comes from the FilePathMaxLength resource, and int.Parse throws if that is
            // not an integer. A path exactly at the limit is accepted.
            if (int.Parse(zentaLioCommonResources.FilePathMaxLength) < fileBasePath.Length)
            {
                return new ReturnValues(-1, (int)ErrorNo._4001, ReturnValues.LOG_LEVEL_FATAL, ("filePath:overMax" + fileBasePath), null, null);
            }

            if (System.IO.File.Exists(fileBasePath) == false)
            {
                return new ReturnValues(-1, (int)ErrorNo._4001, ReturnValues.LOG_LEVEL_FATAL, ("file:notExists" + fileBasePath), null, null);
            }

            methodName = "F3egclXMLDataAppli_saveAppliData";
            // saveAppliData runs before the XML is loaded; only a negative procStatus counts as
            // failure, and its detail is replaced by a generic "saveAppliData" result.
            if (F3egclXMLDataAppli_saveAppliData(identifier, fabFormProcId, applyFormFileName, false).procStatus < 0)
            {
                return new ReturnValues(-1, (int)ErrorNo._4001, ReturnValues.LOG_LEVEL_FATAL, "saveAppliData", null, null);
            }

            methodName = "XDocument.Load";
            XDocument xDocument = XDocument.Load(fileBasePath);
            // DataRoot/構成情報/提出先情報 and both child elements must exist; a missing element makes
            // Element return null and the next call throw NullReferenceException.
            xDocument.Element("DataRoot").Element("構成情報").Element("提出先情報").Element("提出先識別子").SetValue(presentationOrgId);
            xDocument.Element("DataRoot").Element("構成情報").Element("提出先情報").Element("提出先名称").SetValue(presentationOrgName);
            methodName = "XDocument.Save";
            AppliCommonUtility.SaveXml(xDocument, fileBasePath);
            // Reading all lines and writing them back re-encodes the file as UTF-8 without a byte
            // order mark, ends each line with the platform newline and leaves a trailing newline.
            string[] lineArray = File.ReadAllLines(fileBasePath);
            File.WriteAllLines(fileBasePath, lineArray);
            // Without tag mapping, this OK result is what the method returns.
            ReturnValues returnValues = new ReturnValues((int)ErrorNo.OK, (int)ErrorNo.OK, string.Empty, string.Empty, null, null);

            // Entries are processed in list order. An actionType "1" or "4" entry becomes the
            // current source of normalOrSendProcId and fab file, and "3" is skipped. Any other
            // type, such as "2", uses the nearest earlier "1" or "4" values, or empty strings if
            // none came before. For example, [1(A, a.fab), 2(B), 4(C, c.fab), 2(D)] transcribes B
            // with A and a.fab, and D with C and c.fab.
            if (exeTagMappingFlag)
            {
                FileManageAppli fileManageAppli = new FileManageAppli();
                string fabFileName = "";
                string normalOrSendProcId = "";
                foreach (ApplyInfoBean applyInfoBean in applyInfoBeanList)
                {
                    if ("1".Equals(applyInfoBean.actionType))
                    {
                        normalOrSendProcId = applyInfoBean.normalOrSendProcId;
                        fabFileName = applyInfoBean.fabFileName;
                    }
                    if ("4".Equals(applyInfoBean.actionType))
                    {
                        normalOrSendProcId = applyInfoBean.normalOrSendProcId;
                        fabFileName = applyInfoBean.fabFileName;
                    }
                    else if ("3".Equals(applyInfoBean.actionType))
                    {
                        continue;
                    }
                    List<string> formNames = new List<string>();
                    foreach (FormInfoBean formInfoBean in applyInfoBean.formInfoList)
                    {
                        // Forms with an empty file name are left out of the transcription list.
                        if (!string.IsNullOrEmpty(formInfoBean.formFileName))
                        {
                            formNames.Add(formInfoBean.formFileName);
                        }
                    }
                    methodName = "fileManageAppli.transcribeConfInfo";
                    // The entry's own normalOrSendProcId and tagMappingFileName go with the
                    // carried fab file and process id. A failure returns at once, leaving earlier
                    // entries already transcribed.
                    returnValues = fileManageAppli.transcribeConfInfo(identifier, formNames, applyInfoBean.normalOrSendProcId, applyInfoBean.tagMappingFileName, fabFileName, normalOrSendProcId);
                    if (returnValues.procStatus != ErrorNo.OK)
                    {
                        return returnValues;
                    }
                    methodName = "clientApi.read";
                    // The same apply form file under fabFormProcId is re-read and pushed after
                    // every processed entry, not once at the end.
                    string filePath = Path.Combine(AppliCommonUtility.CLIENT_WORK_FOLDER, identifier, fabFormProcId, applyFormFileName);
                    returnValues = read(filePath);
                    if (returnValues.procStatus != ErrorNo.OK)
                    {
                        return returnValues;
                    }
                    string docOrBase64Str = returnValues.others[0].ToString();
                    int setReturn = 0;

                    methodName = "int.TryParse";
                    // Only a result that parses as a negative integer counts as failure (N10392);
                    // a non-numeric result is ignored and the loop continues.
                    if (int.TryParse(webBrowser.clientApi.callF3egclCallSetXMLDoc(docOrBase64Str).ToString(), out setReturn) && setReturn < 0)
                    {
                        string message = "F3egclCallSetXMLDoc():" + setReturn;
                        string logNo = "011";
                        return new ReturnValues(-1, (int)ErrorNo.OK, ReturnValues.LOG_LEVEL_FATAL, string.Empty, new FormApplicationException((int)ErrorNo._9999, message, CLASS_NO, logNo, (int)ReturnValueNo.N10392, "SetPresentationOrgInfoPartSignGroup"), null);
                    }
                }
            }
            // After tag mapping this is the last entry's read result, or the earlier OK result if
            // every entry had actionType "3".
            return returnValues;
        }
        /// <summary>
        /// F3egclFileManageAppli_AppendFeeInfoAttributePartSignGroupメソッド
        /// </summary>
        public ReturnValues F3egclFileManageAppli_AppendFeeInfoAttributePartSignGroup(string identifier, string procId, string inputFeeListStr, string applyFormFileName)
        {
            // Writes fee information into the fab file of the entry whose procId equals procId,
            // then optionally runs the same transcribe-and-push loop as the destination setter. An
            // empty identifier yields _1007 and an empty procId yields _4001; inputFeeListStr and
            // applyFormFileName are not checked here.
            string methodName = "F3egclFileManageAppli_AppendFeeInfoAttributePartSignGroup";

            if (string.IsNullOrEmpty(identifier))
            {
                return new ReturnValues(-1, (int)ErrorNo._1007, ReturnValues.LOG_LEVEL_FATAL, ("identifier:" + identifier), null, null);
            }
            else if (string.IsNullOrEmpty(procId))
            {
                return new ReturnValues(-1, (int)ErrorNo._4001, ReturnValues.LOG_LEVEL_FATAL, ("procId:" + procId), null, null);
            }

            string[] delimiter = { ":::" };
            // Fee values are separated by ":::", with StringSplitOptions.None passed through to
            // the split.
            List<string> inputFeeList = splitStringToList(inputFeeListStr, delimiter, StringSplitOptions.None);

            SignatureAppli signatureAppli = new SignatureAppli();
            signatureAppli.init(webBrowser);

            string procPath = AppliCommonUtility.getProcFolderPath(identifier, procId);
            // This matches on procId, not normalOrSendProcId, and Single throws
            // InvalidOperationException unless exactly one entry matches.
            string fabFileName = applyInfoBeanList.Where(x => x.procId.Equals(procId)).Select(x => x.fabFileName).Single();
            string filePath = Path.Combine(procPath, fabFileName);
            methodName = "signatureAppli.setFeeInfo";
            // setFeeInfo's result is what the method returns when exeTagMappingFlag is false or
            // every entry has actionType "3"; otherwise later loop results replace it.
            ReturnValues returnValues = signatureAppli.setFeeInfo(filePath, inputFeeList);
            if (exeTagMappingFlag)
            {
                FileManageAppli fileManageAppli = new FileManageAppli();
                string fabFileName2 = "";
                string normalOrSendProcId = "";
                // Same carry rule as the destination setter, except the carried id is the "1" or
                // "4" entry's procId rather than its normalOrSendProcId.
                foreach (ApplyInfoBean applyInfoBean in applyInfoBeanList)
                {
                    if ("1".Equals(applyInfoBean.actionType))
                    {
                        normalOrSendProcId = applyInfoBean.procId;
                        fabFileName2 = applyInfoBean.fabFileName;
                    }
                    if ("4".Equals(applyInfoBean.actionType))
                    {
                        normalOrSendProcId = applyInfoBean.procId;
                        fabFileName2 = applyInfoBean.fabFileName;
                    }
                    else if ("3".Equals(applyInfoBean.actionType))
                    {
                        continue;
                    }
                    List<string> formNames = new List<string>();
                    foreach (FormInfoBean formInfoBean in applyInfoBean.formInfoList)
                    {
                        if (!string.IsNullOrEmpty(formInfoBean.formFileName))
                        {
                            formNames.Add(formInfoBean.formFileName);
                        }
                    }
                    methodName = "fileManageAppli.transcribeConfInfo";
                    returnValues = fileManageAppli.transcribeConfInfo(identifier, formNames, applyInfoBean.normalOrSendProcId, applyInfoBean.tagMappingFileName, fabFileName2, normalOrSendProcId);
                    if (returnValues.procStatus != ErrorNo.OK)
                    {
                        return returnValues;
                    }
                    methodName = "clientApi.read";
                    // The re-read path is CLIENT_WORK_FOLDER/identifier/procId/applyFormFileName,
                    // built directly rather than through getProcFolderPath as the fee file path
                    // was.
                    string filePath2 = Path.Combine(AppliCommonUtility.CLIENT_WORK_FOLDER, identifier, procId, applyFormFileName);
                    returnValues = read(filePath2);
                    if (returnValues.procStatus != ErrorNo.OK)
                    {
                        return returnValues;
                    }
                    string docOrBase64Str = returnValues.others[0].ToString();
                    int setReturn = 0;

                    methodName = "int.TryParse";
                    // A result that parses as a negative integer fails with N10511; anything else
                    // lets the loop continue.
                    if (int.TryParse(webBrowser.clientApi.callF3egclCallSetXMLDoc(docOrBase64Str).ToString(), out setReturn) && setReturn < 0)
                    {
                        string message = "F3egclCallSetXMLDoc():" + setReturn;
                        string logNo = "011";
                        return new ReturnValues(-1, (int)ErrorNo.OK, ReturnValues.LOG_LEVEL_FATAL, string.Empty, new FormApplicationException((int)ErrorNo._9999, message, CLASS_NO, logNo, (int)ReturnValueNo.N10511, "F3egclFileManageAppli_AppendFeeInfoAttributePartSignGroup"), null);
                    }
                }


            }
            // Returns the fee-setting result, or the last loop result when tag mapping processed
            // at least one entry.
            return returnValues;
        }
    }
}
