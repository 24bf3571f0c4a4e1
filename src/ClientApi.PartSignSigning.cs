/*
 * Partial ClientApi members that pass attachment selection and drops through the UI call wrappers,
 * and that rebuild an application's kousei XML files before signing and sending them.
 * saveXmlAndSignPartSign does the main work. It backs up the procedure folders and splits selected
 * attachments into new timestamped kousei files. It then updates the management file and signs
 * each target file, either through a dialog-driven digital authentication flow or with a
 * certificate from selectCertificateUI and a Pkcs11 session. Most failing steps after the backup
 * restore it and return the failing ReturnValues, with the out methodName naming the step. When
 * saving, saveXmlAndSignPartSign fills the shared appliFileNameList and attachFileNameList fields,
 * which its post-sign callback later hands to the save dialog.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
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

namespace zentaLio {
    public partial class ClientApi {

        /// <summary>
        /// Runs AddAttachedFile_Click through ActionAppli and CallWindows with the shared
        /// webBrowser and returns its int result. The end-of-call log sits in finally, so it is
        /// written even when the wrapped call throws.
        /// </summary>
        public int AddAttachedFile_selectFile(int index) {
            FormeGovLogger.writeStartInfo(GetType().Name, MethodBase.GetCurrentMethod().Name);
            try {
                return ActionAppli(() => {
                    methodName = "AddAttachedFile_selectFile";
                    return CallWindows(() => { return AddAttachedFile_Click(index); }, webBrowser);
                });
            } finally {
                FormeGovLogger.writeEndInfo(GetType().Name, MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Forwards the drag-enter index straight to dragAndDropAppli, with none of the logging or
        /// wrapping used by the select and drop entry points.
        /// </summary>
        public void AddAttachedFile_DragEnter(int index) {
            dragAndDropAppli.dragEnter(index);
        }

        /// <summary>
        /// Same wrapper pattern as AddAttachedFile_selectFile, handing the dropped path to OnDrop.
        /// The name set inside the lambda is "AddAttachedFile_drop", spelled differently from this
        /// method's own name, which goes to the log.
        /// </summary>
        public int AddAttachedFile_Dorp(string filePath) {
            FormeGovLogger.writeStartInfo(GetType().Name, MethodBase.GetCurrentMethod().Name);
            try {
                return ActionAppli(() => {
                    methodName = "AddAttachedFile_drop";
                    return CallWindows(() => { return OnDrop(filePath); }, webBrowser);
                });
            } finally {
                FormeGovLogger.writeEndInfo(GetType().Name, MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// The out methodName is overwritten before each step, so a failed return carries that
        /// step's name. Preconditions: applyInfoBeanList holds at least one actionType "4" entry
        /// and exactly one entry for that base procId, and addSignFlag is text Convert.ToBoolean
        /// accepts (null counts as false). Returns procStatus 3 when a signing dialog was opened;
        /// the remaining work then runs in PostSignCompleteAction.
        /// </summary>
        ReturnValues saveXmlAndSignPartSign(String identifier, List<String> procIdList, List<String> signProcIdList, String signFlag, bool saveFlag, String copySrcProcId, List<String> signAttachedFileList, String kouseiAttachedFileNameListStr, String addSignFlag, String signedAttachedFileFabFileNameList, out String methodName, String signatureId, SignCertificateInfoBean signInfo = null) {
            methodName = "init";

            ReturnValues returnValues;
            // 1.申請書面取得時に使用した情報をフォルダ下のファイルから取得する
            var signAppli = new SignatureAppli();
            signAppli.init(webBrowser);
            List<String> signedAttachedFilesMoto = new List<string>();
            //申請情報リストを基本手続IDのみに絞る。
            List<string> baseProcIdList = applyInfoBeanList.Where(x => x.actionType.Equals("4")).Select(x => x.procId).ToList(); ;
            string baseProcId = baseProcIdList[0];
            //添付ファイル構成情報ファイルより処理対象手続の新規構成ファイルを検索する。
            string[] kouseiFilesSeparator1 = { ";;;" };
            string[] kouseiFilesSeparator2 = { ":::" };
            List<string> kouseiFiles = splitStringToList(kouseiAttachedFileNameListStr, kouseiFilesSeparator1, StringSplitOptions.None);
            string kouseiFileNewProc = "";
            foreach (string kouseiFileInfoStr in kouseiFiles) {
                List<string> kouseiFileInfo = splitStringToList(kouseiFileInfoStr, kouseiFilesSeparator2, StringSplitOptions.None);
                if (!string.IsNullOrEmpty(kouseiFileInfo[1])) {
                    if (kouseiFileInfo[0].Equals(copySrcProcId) || kouseiFileInfo[0].Equals(baseProcId)) {
                        kouseiFileNewProc = kouseiFileInfo[1];
                    }
                }
            }

            //処理対象手続（基本手続以外）
            string[] processConfigKouseiProcList = procIdList.Where(x => !x.Equals(baseProcId)).ToArray();
            //添付書類署名以外の申請情報
            List<zentaLio.bean.ApplyInfoBean> applyInfoBeanProcList = applyInfoBeanList.Where(x => !x.actionType.Equals("2")).ToList();
            // Single throws unless exactly one entry has the base procId. This fab file name is
            // the base kousei file, later read for attachment names and passed to every
            // sendAppliData call.
            string strApplyInfoBeanKouseiFileName = applyInfoBeanList.Where(x => x.procId.Equals(baseProcId)).Select(x => x.fabFileName).Single();
            //構成ファイル名称
            List<string> kouseiBaseProcIdList = signProcIdList.Join(applyInfoBeanList, x => x, y => y.procId, (x, y) => y.fabFileName).ToList();
            //申請リストを添付書類署名に絞る
            List<zentaLio.bean.ApplyInfoBean> applyInfoBeanBeanSignAttachedList = applyInfoBeanList.Where(x => x.actionType.Equals("2")).ToList();
            List<string> attachedSignDeleteCommonFileNames = new List<string>();
            // Split on ":::" only; null or empty input leaves the list empty. These names join the
            // signing targets just before either signing path runs.
            if (signedAttachedFileFabFileNameList != null && signedAttachedFileFabFileNameList.Length > 0) {
                attachedSignDeleteCommonFileNames = splitStringToList(signedAttachedFileFabFileNameList, kouseiFilesSeparator2, StringSplitOptions.None);
            }
            // Convert.ToBoolean accepts "True" or "False" in any letter case and throws
            // FormatException on other text. In add-sign mode only the base procedure is backed
            // up, and the kousei rebuild below is skipped.
            bool bAddSignFlag = Convert.ToBoolean(addSignFlag);
            if (bAddSignFlag) {
                procIdList = baseProcIdList;
            }
            // 2.現状の申請書面フォルダをバックアップする
            methodName = "backupAppliData";
            var processAppli = new PostProcessAppli();
            // A failed backup returns without restore because nothing has changed yet. Every later
            // failed step restores this backup, except the deletion right after it.
            returnValues = processAppli.backupAppliData(identifier, procIdList);

            if (returnValues.procStatus != 0) {
                return returnValues;
            }

            //署名付添付ファイル削除
            methodName = "savedAttachedFileDeleteFiles";
            // Removes the saved signed attachment files under this identifier's work folder before
            // any kousei file is rebuilt.
            returnValues = savedAttachedFileDeleteFiles(Path.Combine(AppliCommonUtility.CLIENT_WORK_FOLDER, identifier));

            if (returnValues.procStatus != 0) {
                return returnValues;
            }

            // Collects procIds whose application data is dropped. It stays empty in add-sign mode,
            // so the later filter keeps every fab file.
            List<string> deleteActionSignAttachedList = new List<string>();

            // 添付書類署名付けなし
            if (!bAddSignFlag) {

                var deleteConfCommonFileNames = new List<string>();

                //添付書類署名で添付情報を削除する手続IDのリストを取得する
                foreach (zentaLio.bean.ApplyInfoBean appinfo in applyInfoBeanProcList) {
                    // A non-attachment-signing procedure that is neither signed nor the base is
                    // dropped. The name of the first kousei*.xml returned for its folder is queued
                    // for deletion, so that folder must contain at least one.
                    if (!signProcIdList.Contains(appinfo.procId) && !baseProcId.Equals(appinfo.procId)) {
                        //申請情報を削除する手続IDを保持する
                        deleteActionSignAttachedList.Add(appinfo.procId);
                        //構成情報を削除するファイルのパスを取得

                        string[] procDeleteAttachedFiles = Directory.GetFiles(AppliCommonUtility.getProcFolderPath(identifier, appinfo.procId), "kousei*.xml");
                        //構成情報を削除する構成情報ファイル名のリストを作成
                        deleteConfCommonFileNames.Add(Path.GetFileName(procDeleteAttachedFiles[0]));
                    }
                }

                methodName = "setApplicationInfo";
                // Each form of the attachment-signing (actionType "2") entries gets its
                // application info set and its work XML stored by addStyleSheet. The first failure
                // restores the backup.
                foreach (zentaLio.bean.ApplyInfoBean applyInfoBean in applyInfoBeanBeanSignAttachedList) {
                    foreach (zentaLio.bean.FormInfoBean formInfoBean in applyInfoBean.formInfoList) {
                        returnValues = signAppli.setApplicationInfo(identifier, formInfoBean.formId, formInfoBean.formVersion, formInfoBean.formName, formInfoBean.formFileName, formInfoBean.procId, applyInfoBean.fabFileName);
                        if (returnValues.procStatus != 0) {
                            processAppli.restoreAppliData(identifier);
                            return returnValues;
                        }
                        returnValues = addStyleSheet(identifier, formInfoBean.procId, formInfoBean.formFileName, out methodName);
                        if (returnValues.procStatus != 0) {
                            processAppli.restoreAppliData(identifier);
                            return returnValues;
                        }
                    }
                }
                //コピー
                var fileLength = (string.IsNullOrEmpty(copySrcProcId)) ? Directory.GetFiles(AppliCommonUtility.getProcFolderPath(identifier, baseProcId), "kousei*.xml") :
                    Directory.GetFiles(AppliCommonUtility.getProcFolderPath(identifier, copySrcProcId), "kousei*.xml");
                String folderPath = AppliCommonUtility.getProcFolderPath(identifier, baseProcId);

                String baseConfSrc = Path.Combine(AppliCommonUtility.getProcFolderPath(identifier, baseProcId), "kousei.xml");

                // Attachment elements moved into new files are removed from this base document,
                // which is saved again after each attachment is handled.
                XDocument baseConfNewDoc = XDocument.Load(baseConfSrc);
                IEnumerable<XElement> baseConfItems = baseConfNewDoc.Element("DataRoot").Element("構成情報").Elements("添付書類属性情報");

                List<string> newAttach = new List<string>();
                if (signAttachedFileList != null) {
                    foreach (string stritem in signAttachedFileList) {
                        //重複チェック
                        String signAttachsignedAttachedFile = "";
                        // Names use a 17-digit yyyyMMddHHmmssfff stamp. The loop retries until the
                        // clock reaches a millisecond with no existing file, so two attachments
                        // handled in the same millisecond still get distinct files.
                        do {
                            signAttachsignedAttachedFile = Path.Combine(folderPath, "kousei" + DateTime.Now.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture) + ".xml");
                        } while (File.Exists(signAttachsignedAttachedFile));

                        // newAttach and signedAttachedFilesMoto grow together, pairing each new
                        // file with kouseiFileNewProc. The new file name is also added to the
                        // signing targets.
                        newAttach.Add(signAttachsignedAttachedFile);
                        signedAttachedFilesMoto.Add(kouseiFileNewProc);
                        kouseiBaseProcIdList.Add(Path.GetFileName(signAttachsignedAttachedFile));

                        File.Copy(fileLength[0].ToString(), signAttachsignedAttachedFile);

                        // The first 添付書類属性情報 element copied from the template is removed before
                        // the matching element from the base document is inserted.
                        XDocument newDoc = XDocument.Load(signAttachsignedAttachedFile);
                        XElement confItem = newDoc.Element("DataRoot").Element("構成情報").Element("添付書類属性情報");
                        if (confItem != null) {
                            confItem.Remove();
                        }
                        //開始手続での申請
                        if (string.IsNullOrEmpty(copySrcProcId)) {
                            newDoc.Element("DataRoot").Element("構成情報").Element("管理情報").Element("申請種別").Value = "添付書類署名";
                        }

                        // Each base element whose 添付書類ファイル名称 equals the current attachment is
                        // inserted after 管理情報 in the new file, then detached from the base
                        // document.
                        foreach (XElement item in baseConfItems) {
                            if (item.Element("添付書類ファイル名称").Value.Equals(stritem)) {
                                newDoc.Element("DataRoot").Element("構成情報").Element("管理情報").AddAfterSelf(item);
                                item.Remove();
                            }
                        }
                        AppliCommonUtility.SaveXml(newDoc, signAttachsignedAttachedFile);
                        AppliCommonUtility.SaveXml(baseConfNewDoc, baseConfSrc);
                    }
                }

                methodName = "individualSignatureBinding";
                var individualSignatureB = new EditIndividualSignatureConfManageFileClass();
                // Runs after the new kousei files have been written into the base folder, and
                // receives the base plus the other target procedures.
                returnValues = individualSignatureB.individualSignatureBinding(identifier, baseProcId, processConfigKouseiProcList);
                if (returnValues.procStatus != 0) {
                    processAppli.restoreAppliData(identifier);
                    return returnValues;
                }

                // 添付書類コピー
                var copyIdList = new List<string> { baseProcId };
                // The base folder is listed again, so the new timestamped files are included.
                // Every kousei file, kousei.xml too, is copied for the base procedure via
                // copyAttachedFile.
                string[] baseConfFiles = Directory.GetFiles(AppliCommonUtility.getProcFolderPath(identifier, baseProcId), "kousei*.xml");
                methodName = "copyAttachedFile";
                foreach (string confFile in baseConfFiles) {
                    if (!"kousei.xml".Equals(Path.GetFileName(confFile))) {
                        // Files created above are already in newAttach with their source name.
                        // Pre-existing attachment kousei files are added here, and only their
                        // source name is appended to signedAttachedFilesMoto to keep the two lists
                        // aligned. If no procedure matches, the alignment is lost.
                        bool isCreatedAbove = newAttach.Contains(confFile);
                        if (!isCreatedAbove) {
                            newAttach.Add(confFile);
                        }
                        var xmlDataAppli = new XMLDataAppli();
                        returnValues = xmlDataAppli.readXMLDocFile(confFile);
                        if (returnValues.procStatus != 0) {
                            FormeGovLogger.writeExceptionMessage("LoadApplication", "LoadProc", returnValues.cause);
                            processAppli.restoreAppliData(identifier);
                            return returnValues;
                        }
                        // The first 手続ID in the file selects the matching kouseiFiles entry.
                        List<string> confProcIds = new ConfInfoFile(OperateDocument.parse((string)returnValues.others[0])).getInnerTextByTagName("手続ID");
                        foreach (string confKouseiFileStr in kouseiFiles) {
                            List<string> confKouseiFileInfo = splitStringToList(confKouseiFileStr, kouseiFilesSeparator2, StringSplitOptions.None);
                            if (!isCreatedAbove && confKouseiFileInfo[0].Equals(confProcIds[0])) {
                                signedAttachedFilesMoto.Add(confKouseiFileInfo[1]);
                                break;
                            }
                        }
                    }
                    returnValues = signAppli.copyAttachedFile(identifier, copyIdList, Path.GetFileName(confFile));
                    if (returnValues.procStatus != 0) {
                        processAppli.restoreAppliData(identifier);
                        return returnValues;
                    }
                }

                methodName = "editIndividualSignatureConfManageFile";
                // Passes newAttach and signedAttachedFilesMoto as parallel lists, together with
                // the dropped procedures' kousei names.
                returnValues = individualSignatureB.editIndividualSignatureConfManageFile(newAttach, baseProcId, identifier, signedAttachedFilesMoto, deleteConfCommonFileNames);
                if (returnValues.procStatus != 0) {
                    processAppli.restoreAppliData(identifier);
                    return returnValues;
                }
            } // if (!bAddSignFlag)

            // Runs in both modes, after the kousei rebuild when there is one.
            returnValues = attachedDocAttributeDelete(identifier, baseProcId);
            if (returnValues.procStatus != 0) {
                processAppli.restoreAppliData(identifier);
                return returnValues;
            }

            // Fab file names of every application entry except the dropped procedures, used to
            // collect form names when saving.
            List<string> applyInfoBeanBeanList = applyInfoBeanList
                .Where(x => !deleteActionSignAttachedList.Contains(x.procId))
                .Select(x => x.fabFileName).ToList();

            // Attachment names come from the base kousei file. Names of kousei files listed in
            // kouseiFiles and names of application forms are then removed. For attachments [a.pdf,
            // f.xml] with form f.xml, only a.pdf remains.
            if (saveFlag) {

                appliFileNameList = new List<string>();
                attachFileNameList = new List<string>();

                var baseProcIdFolderPath = AppliCommonUtility.getProcFolderPath(identifier, baseProcId);
                attachFileNameList.AddRange(signAppli.getAttachedDocNameList(Path.Combine(baseProcIdFolderPath, strApplyInfoBeanKouseiFileName)));
                foreach (string kouseiBaseProcIdStr in applyInfoBeanBeanList) {
                    appliFileNameList.AddRange(signAppli.getAppliFormNameList(Path.Combine(baseProcIdFolderPath, kouseiBaseProcIdStr)));
                }

                //添付書類署名の構成ファイル名と申請書面名を除外対象として配列化する
                var appliSignFileList = new List<string>();
                foreach (string i in kouseiFiles) {
                    var splitStr = splitStringToList(i, kouseiFilesSeparator2, StringSplitOptions.None);
                    // Index 1 is read again here, so every entry needs the ":::" separator on this
                    // path as well.
                    appliSignFileList.Add(splitStr[1]);
                }

                appliSignFileList.AddRange(appliFileNameList);

                foreach (string removeStr in appliSignFileList) {
                    attachFileNameList.RemoveAll(s => s.Equals(removeStr));
                }
            }


            if (!bAddSignFlag) {
                // 6.申請データ更新を行う
                methodName = "sendAppliData";
                // In normal mode the data is sent once before signing, with the flag taken from
                // signFlag. In add-sign mode this first send is skipped.
                returnValues = signAppli.sendAppliData(identifier, baseProcIdList, strApplyInfoBeanKouseiFileName, DIV_SIZE, "1".Equals(signFlag), saveFlag);
                if (returnValues.procStatus != 0) {
                    processAppli.restoreAppliData(identifier);
                    return returnValues;
                }
            }

            // 署名ボタンが押された場合
            if ("1".Equals(signFlag)) {
                //署名省略判定
                String gBizIDSignOmitApplyFlagstr = (saveFlag) ? "0" : applyInfoBeanList.Where(x => x.procId.Equals(baseProcId)).Select(x => x.gbizIdSignOmitApplyFlag).First();
                //署名省略以外
                if (gBizIDSignOmitApplyFlagstr.Equals("0")) {
                    // SignatureIF "1" selects the digital authentication path. A null signInfo or
                    // any other value takes the certificate path.
                    if (signInfo?.SignatureIF == "1") {
                        string confFolderPath = AppliCommonUtility.getProcFolderPath(identifier, baseProcId);
                        // 申請データから表示申請名称を抽出
                        string dispProcName = applyInfoBeanList
                            .Where(x => x.procId.Equals(baseProcId))
                            .Select(x => x.dispProcName)
                            .Single();

                        methodName = "digitalSignatureAuthAppli.Init";
                        var digitalSignatureAuthAppli = new DigitalSignatureAuthAppli();
                        // The instance is stored in the _digitalSignatureAuthAppli field as well
                        // as used locally.
                        _digitalSignatureAuthAppli = digitalSignatureAuthAppli;
                        digitalSignatureAuthAppli.Init(webBrowser);

                        methodName = "SignWithDigitalAuthentication";

                        kouseiBaseProcIdList.AddRange(attachedSignDeleteCommonFileNames);

                        //Queueを使うことで署名対象を取り出していき、取り出す要素がなくなったら最後に行う処理を行います。
                        var targets = new Queue<string>(kouseiBaseProcIdList); // 署名対象を保持するキュー

                        while (targets.Count > 0) {
                            string target = targets.Dequeue();
                            returnValues = digitalSignatureAuthAppli.SignWithDigitalAuthentication(
                                confFolderPath, target, bAddSignFlag, baseProcId, dispProcName);

                            // 署名ダイアログが表示された場合
                            if (returnValues.procStatus == 3) {
                                // コールバック：ダイアログの[署名]ボタン押下後の処理
                                var capIdentifier = identifier;
                                var capBaseProcIdList = baseProcIdList;
                                var capBaseFabFileName = strApplyInfoBeanKouseiFileName;
                                var capSaveFlag = saveFlag;
                                var capWebBrowser = webBrowser;
                                digitalSignatureAuthAppli.PostSignCompleteAction = () => {
                                    // Returns false when another dialog opens, leaving the
                                    // undequeued targets in the queue. Returns true once all
                                    // targets, the send and the optional save have finished.
                                    while (targets.Count > 0) {
                                        string nextTarget = targets.Dequeue();

                                        var result = digitalSignatureAuthAppli.SignWithDigitalAuthentication(
                                            confFolderPath, nextTarget, bAddSignFlag, baseProcId, dispProcName);

                                        // ダイアログを表示した場合、中断して飛び出す
                                        if (result.procStatus == 3) {
                                            return false;
                                        }

                                        //署名処理が正常終了しなかった場合
                                        if (result.procStatus != 0) {
                                            // Status 1 becomes an exception with an empty message;
                                            // other failures carry errorInfo.
                                            throw new Exception(
                                                result.procStatus == 1 ?
                                                string.Empty : result.errorInfo);
                                        }
                                    }

                                    // 署名処理を完走したか、対象がなくなるほど署名処理が実行され切った

                                    //署名後の申請データ更新を行う
                                    var signAppliCallback = new SignatureAppli();
                                    signAppliCallback.init(capWebBrowser);

                                    // Sends with the sign flag false, as the final send on the
                                    // non-dialog path does.
                                    var returnValuesCallback = signAppliCallback.sendAppliData(
                                        capIdentifier,
                                        capBaseProcIdList,
                                        capBaseFabFileName,
                                        DIV_SIZE,
                                        false,
                                        capSaveFlag);
                                    if (returnValuesCallback.procStatus != 0) {
                                        throw new Exception("署名後の申請データ送信に失敗しました。");
                                    }

                                    if (capSaveFlag) {
                                        // 申請書面とかを持っている
                                        List<ApplicationFileBean> applicationFileBeanList = new List<ApplicationFileBean>();
                                        ApplicationFileBean applicationFileBean = new ApplicationFileBean();
                                        applicationFileBean.applicationNameList = appliFileNameList;
                                        applicationFileBean.attachedDocNameList = attachFileNameList;
                                        applicationFileBeanList.Add(applicationFileBean);

                                        // The save dialog gets a single ApplicationFileBean built
                                        // from the fields filled when saveFlag was set. A cancel
                                        // throws with an empty message; any other non-OK result
                                        // throws with an error message.
                                        var saveDataWindow = ShimMethods.GetUICaller().SaveDataWindow(
                                            capIdentifier, applicationFileBeanList, true, capWebBrowser, true);
                                        var dialogresult = ShimMethods.GetUICaller().ShowDialog(saveDataWindow);

                                        if (dialogresult != UIResult.OK) {
                                            if (dialogresult == UIResult.Canceled) {
                                                throw new Exception("");
                                            }
                                            throw new Exception("申請データ保存でエラーが発生しました。");
                                        }
                                    }

                                    return true;
                                };
                                // On cancel, the pending targets are dropped and the backup is
                                // restored.
                                digitalSignatureAuthAppli.PostCancelAction = () => {
                                    targets.Clear();
                                    processAppli.restoreAppliData(capIdentifier);
                                };

                                return returnValues;
                            }

                            // 署名ダイアログが表示されない場合
                            if (returnValues.procStatus != 0) {
                                // 署名検証側で失敗した場合、即座に打ち切り
                                processAppli.restoreAppliData(identifier);
                                return returnValues;
                            }
                        }
                    } else {
                        // 署名証明書を選択する
                        returnValues = selectCertificateUI(signInfo);
                        if (returnValues.procStatus != 0) {
                            processAppli.restoreAppliData(identifier);
                            return returnValues;
                        }

                        // selectCertificateUI returns the certificate in others[0] and the Pkcs11
                        // object in others[1]. The code below checks the latter for null before
                        // each use.
                        var signAuth = (System.Security.Cryptography.X509Certificates.X509Certificate2)returnValues.others[0];
                        var pkcs11 = (zentaLio.application.windsys.common.Pkcs11)returnValues.others[1];
                        string confFolderPath = AppliCommonUtility.getProcFolderPath(identifier, baseProcId);

                        var sional = new SignatureClass();

                        kouseiBaseProcIdList.AddRange(attachedSignDeleteCommonFileNames);

                        methodName = "signature";
                        // Every target is signed with the same certificate and session; the first
                        // failure ends the loop.
                        foreach (string signProcId in kouseiBaseProcIdList) {
                            returnValues = sional.signature(confFolderPath, signAuth, signProcId, pkcs11, bAddSignFlag, signatureId, signInfo);
                            if (returnValues.procStatus != 0) {
                                if (returnValues.procStatus == -1) {
                                    // A -1 caused by SignatureException or CryptographicException
                                    // is shown through the page's showNotificationDialog script,
                                    // logged, and reported as status 1 instead.
                                    if (returnValues.cause is zentaLio.application.windsys.common.SignatureException ||
                                        returnValues.cause is System.Security.Cryptography.CryptographicException) {
                                        webBrowser.InvokeScript("showNotificationDialog", new object[] { returnValues.errorInfo });
                                        FormeGovLogger.writeExceptionMessage("signatureClass", methodName, returnValues.cause);
                                        returnValues.procStatus = 1;
                                    }
                                }

                                // The session is logged out and closed before the restore on
                                // failure, and in the same way after the loop on success.
                                if (pkcs11 != null)
                                    pkcs11.Logout();

                                if (pkcs11 != null)
                                    pkcs11.CloseSession();

                                processAppli.restoreAppliData(identifier);
                                return returnValues;
                            }
                        }
                        if (pkcs11 != null)
                            pkcs11.Logout();

                        if (pkcs11 != null)
                            pkcs11.CloseSession();

                    }
                }

                // データ更新
                methodName = "sendAppliData";
                // Final send with the sign flag false. It is reached after certificate signing,
                // after digital signing that opened no dialog, or when signing is omitted.
                returnValues = signAppli.sendAppliData(identifier, baseProcIdList, strApplyInfoBeanKouseiFileName, DIV_SIZE, false, saveFlag);
                if (returnValues.procStatus != 0) {
                    processAppli.restoreAppliData(identifier);
                    return returnValues;
                }
            }

            // When signFlag is not "1", this is the result of the first send, or of
            // attachedDocAttributeDelete in add-sign mode.
            return returnValues;
        }

        /// <summary>
        /// 取って込めていない書式情報を含める
        /// </summary>
        /// <param name="identifier"></param>
        /// <param name="procId"></param>
        /// <param name="formFileName"></param>
        /// <param name="methodName"></param>
        /// <returns></returns>
        private ReturnValues addStyleSheet(String identifier, String procId, String formFileName, out String methodName) {

            #region 申請書面XMLフォーマットデータの取得

            // 申請書面XMLフォーマットデータを取得する
            String xhtmlDoc = string.Empty;
            // The form file is read line by line and rejoined with "\n". CRLF endings become LF
            // and the text always ends with a newline: "a\r\nb" becomes "a\nb\n".
            String filePath = Path.Combine(AppliCommonUtility.getProcFolderPath(identifier, procId), formFileName);

            using (var stream = new BufferedStream(FileInfoUtill.GetFileInfoInstance(filePath).OpenRead())) {
                using (StreamReader reader = new StreamReader(stream)) {
                    StringBuilder responseData = new StringBuilder();
                    String lines;
                    while ((lines = reader.ReadLine()) != null) {
                        responseData.Append(lines).Append("\n");
                    }
                    xhtmlDoc = responseData.ToString();
                }
            }

            #endregion

            ReturnValues returnValues;
            {
                // ヘッダ部分を取得する
                methodName = "F3egclXMLDataAppli_getEditXMLHeader";
                // A failed header result is returned unchanged. On success, its others[0] string
                // is what gets stored as the work XML file, and methodName names whichever step
                // ran last.
                returnValues = F3egclXMLDataAppli_getEditXMLHeader(xhtmlDoc, true);

                if (returnValues.procStatus == 0) {
                    methodName = "F3egclXMLDataAppli_storeWorkXMLFile";
                    returnValues = F3egclXMLDataAppli_storeWorkXMLFile(identifier, procId, formFileName,
                        (String)returnValues.others[0]);
                }
            }

            return returnValues;
        }

        /// <summary>
        /// Formats entries as "Info1=x,Info2=y," with a trailing comma, counting from 1. Null or an
        /// empty array gives an empty string.
        /// </summary>
        private string CreateErrorDetail(string[] errorInfo) {
            StringBuilder builder = new StringBuilder();
            int count = 1;
            if (errorInfo == null) {
                return string.Empty;
            }
            foreach (var i in errorInfo) {
                builder.Append("Info").Append(count).Append("=").Append(i).Append(",");
                count++;
            }
            return builder.ToString();
        }

        //#13646
        private ReturnValues copyApplication(string identifier, string procName, string srcApplyName, string destApplyName) {
            // Uses a fresh SignatureAppli bound to webBrowser on each call and returns its
            // copyApplication result unchanged.
            var signAppli = new SignatureAppli();
            signAppli.init(webBrowser);
            return signAppli.copyApplication(identifier, procName, srcApplyName, destApplyName);
        }

    }
}
