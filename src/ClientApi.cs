/*
 * Implements host-side entry points of the partial ClientApi class, most of them public int
 * methods that log start and end and run their work through ActionAppli, plus private helpers for
 * signing and for showing attachment errors. saveXmlAndSign drives the save-and-send path: it
 * backs up the application data, clears saved attachment files, prepares forms unless an
 * additional signature is being added, and sends the first part of the data. When signing is
 * requested it then signs each target process, either through the DigitalSignatureAuthAppli flow
 * or with a selected certificate and PKCS#11 session, and sends the second part. Most failures
 * after the backup call restoreAppliData to roll it back. setAttachedError and
 * setAttachedErrorMessage push check results into the browser page through
 * webBrowser.InvokeScript, walking rows in key order. The methods share the instance fields
 * webBrowser and applyInfoBeanList.
 */
using System;
using System.Web;
using System.Collections.Generic;
using System.Configuration;
using System.Runtime.InteropServices;
using System.Linq;
using System.IO;
using zentaLio.application.common;
using zentaLio.application.windsys;
using zentaLio.application.windsys.common;
using zentaLio.bean;
using zentaLio.shim;
using System.Reflection;
using System.Text.Json;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace zentaLio
{
    /// <summary>
    /// 申請書類本体の作成・署名・送信・添付書類の設定など
    /// JavaScriptから呼び出されるメソッドを定義する
    /// </summary>
    public partial class ClientApi
    {
        /// <summary>
        ///申請書類本体の読み込み
        /// </summary>
        /// <returns></returns>
        public int F3egclFileManageAppli_LoadApplication()
        {
            // The start and end log entries bracket the call, and the finally block writes the end
            // entry even when ActionAppli throws.
            FormeGovLogger.writeStartInfo(GetType().Name, MethodInfo.GetCurrentMethod().Name);
            try
            {
                // loadApplicationAction is passed as a delegate, and the int status that
                // ActionAppli returns goes straight back to the caller.
                return ActionAppli(loadApplicationAction);
            }
            finally
            {
                FormeGovLogger.writeEndInfo(GetType().Name, MethodInfo.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// ビューワ上に添付ファイルの容量一括取得対象GridView一括パス情報を設定する。
        /// </summary>
        /// <param name="index">パス情報をセットする一括パス情報グリッドビューのインデックス。</param>
        /// <param name="filePath">一括パス情報。</param>
        /// <returns></returns>
        public int F3egclFileManageAppli_SetAttachedFileSize(int index, string filePath)
        {
            FormeGovLogger.writeStartInfo(GetType().Name, MethodInfo.GetCurrentMethod().Name);
            try
            {
                return ActionAppli(() =>
                {

                    zentaLio.application.windsys.FileManageAppli fileManegeAppli = new zentaLio.application.windsys.FileManageAppli();

                    // SetAttachedFile2UI does the work for the given grid index and path, and its
                    // procStatus becomes the lambda's result.
                    ReturnValues ret = SetAttachedFile2UI(index, filePath);

                    // Both branches return procStatus, so any status, zero or not, reaches
                    // ActionAppli unchanged.
                    if (ret.procStatus != 0)
                    {
                        return ret.procStatus;
                    }
                    else
                    {
                        return ret.procStatus;
                    }
                });
            }
            finally
            {
                FormeGovLogger.writeEndInfo(GetType().Name, MethodInfo.GetCurrentMethod().Name);
            }

        }

        /// <summary>
        /// 添付情報の追記チェック実施結果全体を設定します。（添付情報の追記：部分署名、枝番）
        /// </summary>
        /// <param name="partResult">部分署名添付チェック実施結果</param>
        /// <param name="allResult">添付書類すべて結果</param>
        /// <param name="indexCount">該当添付文書のインデックス</param>
        private void setCheckResultAll(System.Collections.Generic.Dictionary<int, string> partResult, System.Collections.Generic.Dictionary<int, string> allResult, int indexCount)
        {

            // A null partResult adds nothing. When partResult has entries, allResult must be
            // non-null.
            if (partResult != null)
            {
                foreach (KeyValuePair<int, string> kvp in partResult)
                {
                    // Keys are shifted by indexCount. For example, partResult keys 0 and 2 with
                    // indexCount 5 become 5 and 7. Dictionary.Add throws ArgumentException if a
                    // shifted key is already in allResult.
                    allResult.Add(kvp.Key + indexCount, kvp.Value);
                }
            }
        }

        /// <summary>
        /// 特定・総定行政機関の表記情報をセットする
        /// </summary>
        /// <param name="fabFormFileName">変更対象ｆａｂファイル名</param>
        /// <param name="applyFormFileName">変更対象別紙申請書式インスタンスファイル名</param>
        /// <param name="presentationOrgId">表記行政機関ID</param>
        /// <param name="presentationOrgName">表記行政機関名</param>
        public int SetPresentationOrgInfo(
            string identifier,
            string fabFormProcId,
            string fabFormFileName,
            string applyFormProcId,
            string applyFormFileName,
            string presentationOrgId,
            string presentationOrgName)
        {
            FormeGovLogger.writeStartInfo(GetType().Name, MethodInfo.GetCurrentMethod().Name);
            try
            {
                return ActionAppli(() =>
                {
                    zentaLio.application.windsys.FileManageAppli fileManegeAppli = new zentaLio.application.windsys.FileManageAppli();

                    // All seven arguments are forwarded in the same order they were received, and
                    // the resulting procStatus is returned through ActionAppli.
                    ReturnValues ret = F3egclPostProcessAppli_AppendPresentationOrg(
                                                identifier,
                                                fabFormProcId,
                                                fabFormFileName,
                                                applyFormProcId,
                                                applyFormFileName,
                                                presentationOrgId,
                                                presentationOrgName);
                    if (ret.procStatus != 0)
                    {
                        return ret.procStatus;
                    }
                    else
                    {
                        return ret.procStatus;
                    }
                });
            }
            finally
            {
                FormeGovLogger.writeEndInfo(GetType().Name, MethodInfo.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 他機関参照情報をセットする
        /// </summary>
        /// <param name="fabFormFileName">変更対象ｆａｂファイル名</param>
        /// <param name="ministRefInfoListStr">他機関参照情報リスト文字列("[org1][proc1][form1],[org2][proc2][form2],[org3][proc3][form3]")</param>
        /// <returns></returns>
        public int SetMinistRefInfo(
            string identifier,
            string fabFormProcId,
            string fabFormFileName,
            string ministRefInfoListStr,
            string applyFormFileName,
            string applyFormFileData)
        {
            FormeGovLogger.writeStartInfo(GetType().Name, MethodInfo.GetCurrentMethod().Name);
            try
            {
                return ActionAppli(() =>
                {
                    zentaLio.application.windsys.FileManageAppli fileManegeAppli = new zentaLio.application.windsys.FileManageAppli();

                    // The argument order differs from this method's parameters:
                    // ministRefInfoListStr is passed last, after applyFormFileName and
                    // applyFormFileData.
                    ReturnValues ret = F3egclPostProcessAppli_RegistMinistRefInfo(
                    identifier,
                    fabFormProcId,
                    fabFormFileName,
                    applyFormFileName,
                    applyFormFileData,
                    ministRefInfoListStr);

                    if (ret.procStatus != 0)
                    {
                        return ret.procStatus;
                    }
                    else
                    {
                        return ret.procStatus;
                    }
                });
            }
            finally
            {
                FormeGovLogger.writeEndInfo(GetType().Name, MethodInfo.GetCurrentMethod().Name);
            }
        }
        /// <summary>
        /// methodName is an out parameter that is overwritten before each step, so on return it
        /// holds the label of the last step started. saveFlag selects the save path over sending.
        /// addSignFlag skips preparation and goes straight to signing. signInfo picks the signing
        /// mechanism.
        /// </summary>
        private ReturnValues saveXmlAndSign(string identifier, System.Collections.Generic.List<string> procIdList, string fabFormFileName, string signFlag, out string methodName, bool saveFlag, bool addSignFlag, string signatureId, zentaLio.bean.SignCertificateInfoBean signInfo = null)
        {

            //////////////////////
            // 申請書類データ退避
            //////////////////////
            methodName = "backupAppliData";
            // The backup is taken before anything is changed. Later failures from copyAttachedFile
            // onward mostly call restoreAppliData(identifier) to return to this state.
            PostProcessAppli postProcessAppli = new PostProcessAppli();
            ReturnValues ret = postProcessAppli.backupAppliData(identifier, procIdList);
            if (ret.procStatus != 0)
            {
                return ret;
            }

            methodName = "savedAttachedFileDeleteFiles";
            // The working folder is CLIENT_WORK_FOLDER combined with identifier. A failure here
            // returns before any restore, because nothing has been copied or signed yet.
            ret = savedAttachedFileDeleteFiles(Path.Combine(AppliCommonUtility.CLIENT_WORK_FOLDER, identifier));
            if (ret.procStatus != 0)
            {
                return ret;
            }

            methodName = "init";
            SignatureAppli signatureAppli = new SignatureAppli();
            // init must run before any other SignatureAppli call. The same instance is reused for
            // the first and second sendAppliData below.
            signatureAppli.init(webBrowser);

            // When addSignFlag is true, copying, character checks, form setup and the first send
            // are all skipped. Only the signing block and the second send run, and only when
            // signFlag is "1".
            if (!addSignFlag)
            {
                methodName = "copyAttachedFile";
                ret = signatureAppli.copyAttachedFile(identifier, procIdList, fabFormFileName);
                if (ret.procStatus != 0)
                {
                    postProcessAppli.restoreAppliData(identifier);
                    return ret;
                }

                methodName = "unusableCharacterCheck";
                ret = zentaLio.application.windsys.common.InputCheck.unusableCharacterCheck(identifier, procIdList, fabFormFileName);
                if (ret.procStatus != 0)
                {
                    postProcessAppli.restoreAppliData(identifier);
                    return ret;
                }

                // Only processes in applyInfoBeanList with actionType "1" receive application info
                // and style sheets. This list is filtered from the bean list, not from procIdList.
                var processList = applyInfoBeanList.Where(x => x.actionType.Equals("1")).ToList();

                methodName = "setApplicationInfo";
                foreach (ApplyInfoBean process in processList)
                {
                    foreach (FormInfoBean form in process.formInfoList)
                    {
                        // setApplicationInfo runs once per form of each selected process, and each
                        // form is paired with its own process's procId.
                        ret = signatureAppli.setApplicationInfo(identifier, form.formId, form.formVersion, form.formName, form.formFileName, process.procId, fabFormFileName);
                        if (ret.procStatus != 0)
                        {
                            postProcessAppli.restoreAppliData(identifier);
                            return ret;
                        }

                        // addStyleSheet writes its own step name into methodName through its out
                        // parameter, replacing "setApplicationInfo" for later reporting.
                        ret = addStyleSheet(identifier, process.procId, form.formFileName, out methodName);
                        if (ret.procStatus != 0)
                        {
                            postProcessAppli.restoreAppliData(identifier);
                            return ret;
                        }
                    }
                }

                // jointNameAttribute対応
                ret = signatureAppli.replaceJoinName(identifier, procIdList, fabFormFileName);
                if (ret.procStatus != 0)
                {
                    postProcessAppli.restoreAppliData(identifier);
                    return ret;
                }

                // 署名付きが存在しない場合は、申請書データを送信の前半部分を生成する
                methodName = "sendAppliData 1";
                // The boolean tells sendAppliData whether signing will follow. DIV_SIZE is passed
                // unchanged to both sendAppliData calls in this method.
                ret = signatureAppli.sendAppliData(identifier, procIdList, fabFormFileName, DIV_SIZE, "1".Equals(signFlag), saveFlag);
                if (ret.procStatus != 0)
                {
                    postProcessAppli.restoreAppliData(identifier);
                    return ret;
                }
            }

            // 署名必要フラグが署名であれば
            if ("1".Equals(signFlag))
            {
                List<string> targetProcessList = null;
                // When saving, every procIdList entry is signed. Otherwise only processes with
                // signType not "0" and gbizIdSignOmitApplyFlag "0" are signed. For example,
                // signType "0","1","1" with flags "0","0","1" leaves only the second process.
                if (saveFlag)
                {
                    targetProcessList = procIdList;
                }
                else
                {
                    targetProcessList = applyInfoBeanList
                        .Where(x => !x.signType.Equals("0") && x.gbizIdSignOmitApplyFlag.Equals("0"))
                        .Select(x => x.procId)
                        .ToList();
                }

                // An empty target list skips signing entirely, but the second sendAppliData below
                // still runs.
                if (targetProcessList.Count > 0)
                {
                    //電子署名を行い、申請データを送信する
                    if (signInfo != null && signInfo.SignatureIF == "1")
                    {
                        // The Queue constructor copies the projected sequence immediately. Single
                        // throws if a target procId does not appear exactly once in
                        // applyInfoBeanList.
                        var targets = new Queue<(string procFolderPath, string fabFormFileName, string procId, string dispProcName)>(
                            targetProcessList.Select(targetProcId =>
                            {
                                var process = applyInfoBeanList.Single(x => x.procId.Equals(targetProcId));
                                return (
                                    AppliCommonUtility.getProcFolderPath(identifier, targetProcId),
                                    process.fabFileName,
                                    targetProcId,
                                    process.dispProcName);
                            }));

                        methodName = "digitalSignatureAuthAppli.Init";
                        var digitalSignatureAuthAppli = new DigitalSignatureAuthAppli();
                        // Storing the instance in _digitalSignatureAuthAppli keeps a reference to
                        // it, and to the callbacks set below, after this method returns.
                        _digitalSignatureAuthAppli = digitalSignatureAuthAppli;

                        digitalSignatureAuthAppli.Init(webBrowser);

                        // Each call dequeues one target. Queue.Dequeue throws
                        // InvalidOperationException when the queue is empty, so every caller
                        // checks Count first.
                        Func<ReturnValues> startNextDigitalSign = () =>
                        {
                            var target = targets.Dequeue();
                            return digitalSignatureAuthAppli.SignWithDigitalAuthentication(target.procFolderPath, target.fabFormFileName, addSignFlag, target.procId, target.dispProcName);
                        };

                        // These locals fix the values that the callbacks use, independent of later
                        // changes to the parameters or to the webBrowser field.
                        var capturedIdentifier = identifier;
                        var capturedProcIdList = procIdList;
                        var capturedFabFormFileName = fabFormFileName;
                        var capturedSaveFlag = saveFlag;
                        var capturedWebBrowser = webBrowser;

                        // The completion callback draws from the same queue as the loop below, so
                        // each target is signed once whichever loop reaches it. It returns false
                        // on cancel (status 3) and throws on other failures, with an empty message
                        // for status 1 and errorInfo otherwise. It then sends the data and, when
                        // saving, shows the save dialog.
                        digitalSignatureAuthAppli.PostSignCompleteAction = () =>
                        {
                            while (targets.Count > 0)
                            {
                                var nextRet = startNextDigitalSign();

                                // 署名途中でキャンセル押下
                                if (nextRet.procStatus == 3)
                                {
                                    return false;
                                }
                                else if (nextRet.procStatus != 0)
                                {
                                    throw new Exception(
                                        nextRet.procStatus == 1
                                            ? string.Empty
                                            : nextRet.errorInfo);
                                }
                            }

                            // A fresh SignatureAppli is created and initialised here rather than
                            // reusing the outer instance, and it sends with the signing flag
                            // false.
                            var nextSignatureAppli = new SignatureAppli();
                            nextSignatureAppli.init(capturedWebBrowser);
                            var sendRet = nextSignatureAppli.sendAppliData(
                                capturedIdentifier,
                                capturedProcIdList,
                                capturedFabFormFileName,
                                DIV_SIZE,
                                false,
                                capturedSaveFlag);

                            if (sendRet.procStatus != 0)
                            {
                                throw new Exception("署名後の申請データ送信に失敗しました。");
                            }

                            if (capturedSaveFlag)
                            {
                                var appliformNameList = new List<string>();
                                var attachedDocNameList = new List<string>();

                                foreach (var tmpProcessBean in applyInfoBeanList)
                                {
                                    // Names are gathered for every process in applyInfoBeanList,
                                    // but each one reads the fab file named by
                                    // capturedFabFormFileName, not the process's own fabFileName.
                                    var tmpFabFilePath = AppliCommonUtility.getProcFolderPath(capturedIdentifier, tmpProcessBean.procId);
                                    appliformNameList.AddRange(
                                        nextSignatureAppli.getAppliFormNameList(Path.Combine(tmpFabFilePath, capturedFabFormFileName)));
                                    attachedDocNameList.AddRange(
                                        nextSignatureAppli.getAttachedDocNameList(Path.Combine(tmpFabFilePath, capturedFabFormFileName)));
                                }

                                var folderNames = new List<ApplicationFileBean>();
                                var appliData = new ApplicationFileBean();
                                appliData.applicationNameList = appliformNameList;
                                appliData.attachedDocNameList = attachedDocNameList;
                                folderNames.Add(appliData);

                                var uiResult = ShimMethods.GetUICaller().SaveDataWindow(
                                    capturedIdentifier,
                                    folderNames,
                                    true,
                                    capturedWebBrowser,
                                    true);

                                // A Canceled result throws with an empty message. Any other non-OK
                                // result throws with a save-error message. Only OK lets the
                                // callback return true.
                                var result = ShimMethods.GetUICaller().ShowDialog(uiResult);
                                if (result != zentaLio.shim.UIResult.OK)
                                {
                                    if (result == zentaLio.shim.UIResult.Canceled)
                                    {
                                        throw new Exception("");
                                    }
                                    throw new Exception("申請データ保存でエラーが発生しました。");
                                }
                            }

                            return true;
                        };
                        // On cancel the queue is cleared so no further targets are signed, and the
                        // backup taken at the start is restored.
                        digitalSignatureAuthAppli.PostCancelAction = () =>
                        {
                            targets.Clear();
                            postProcessAppli.restoreAppliData(capturedIdentifier);
                        };

                        methodName = "SignWithDigitalAuthentication";
                        // The first signature is started here. Status 3 is returned as is, without
                        // clearing the queue or restoring the backup.
                        while (targets.Count > 0)
                        {
                            ret = startNextDigitalSign();

                            // 署名途中でキャンセル押下
                            if (ret.procStatus == 3)
                            {
                                return ret;
                            }
                            else if (ret.procStatus != 0)
                            {
                                // On any other failure the remaining targets are dropped before
                                // the backup is restored.
                                targets.Clear();
                                postProcessAppli.restoreAppliData(identifier);
                                return ret;
                            }
                        }
                    }
                    else
                    {
                        // 署名に必要な情報を取得する
                        methodName = "selectCertificateUI";
                        // On success, selectCertificateUI supplies the chosen certificate in
                        // others[0] and a Pkcs11 object in others[1], cast as shown.
                        ret = selectCertificateUI(signInfo);
                        if (ret.procStatus != 0)
                        {
                            postProcessAppli.restoreAppliData(identifier);
                            return ret;
                        }
                        X509Certificate2 selectedCert = (X509Certificate2)ret.others[0];
                        Pkcs11 p11 = (Pkcs11)ret.others[1];

                        //署名情報を生成する
                        var signatureClass = new SignatureClass();
                        methodName = "signature";

                        // Every target is signed with the same certificate and PKCS#11 session.
                        // Each process's fab file name is looked up with Single, which throws
                        // unless exactly one bean matches.
                        foreach (var targetProcId in targetProcessList)
                        {
                            var procFolderPath = AppliCommonUtility.getProcFolderPath(identifier, targetProcId);

                            var fabFileName = applyInfoBeanList.Where(x => x.procId.Equals(targetProcId)).Select(x => x.fabFileName).Single();
                            ret = signatureClass.signature(procFolderPath, selectedCert, fabFileName, p11, addSignFlag, signatureId, signInfo);

                            // 署名エラー
                            if (ret.procStatus != 0)
                            {
                                // A -1 status caused by SignatureException or
                                // CryptographicException is shown to the user, logged, and
                                // downgraded to 1. A -1 with any other cause stays -1.
                                if (ret.procStatus == -1)
                                {
                                    if (ret.cause is SignatureException || ret.cause is CryptographicException)
                                    {
                                        webBrowser.InvokeScript(
                                            "showNotificationDialog",
                                            new Object[] { ret.errorInfo });

                                        FormeGovLogger.writeExceptionMessage(
                                            "signatureClass",
                                            methodName,
                                            ret.cause);

                                        ret.procStatus = 1;
                                    }
                                }
                                // On failure the session is logged out and closed before the
                                // backup is restored. The same happens after the loop on success.
                                if (p11 != null)
                                {
                                    p11.Logout();
                                }
                                if (p11 != null)
                                {
                                    p11.CloseSession();
                                }

                                postProcessAppli.restoreAppliData(identifier);
                                return ret;
                            }
                        }

                        if (p11 != null)
                        {
                            p11.Logout();
                        }
                        if (p11 != null)
                        {
                            p11.CloseSession();
                        }
                    }
                }

                //　署名済み申請書類データ送信の後半部分を生成する
                methodName = "sendAppliData 2";
                // The second send runs after either signing path, including when addSignFlag
                // skipped the first send, and always passes false for the signing flag.
                ret = signatureAppli.sendAppliData(identifier, procIdList, fabFormFileName, DIV_SIZE, false, saveFlag);
                if (ret.procStatus != 0)
                {
                    postProcessAppli.restoreAppliData(identifier);
                    return ret;
                }
            }
            // When signFlag is not "1", ret is the last preparation result. With addSignFlag true
            // as well, that is the result of savedAttachedFileDeleteFiles.
            return ret;
        }

        /// <summary>
        /// 添付ファイルエラーの表示
        /// </summary>
        /// <param name="resultBean">
        /// AttachedCheckResultBean：添付書類チェック処理結果
        /// </param> 
        /// <returns>処理結果</returns>
        private int setAttachedError(AttachedCheckResultBean resultBean)
        {
            // The result is -1 as soon as any script call returns -1. Otherwise it is 1 if any
            // error collection had entries, and 0 if none did.
            bool isErrFlg = false;

            // 文字長さエラーファイル名取得
            if (resultBean.attachedErrDic != null && resultBean.attachedErrDic.Count > 0)
            {
                isErrFlg = true;
                int attachedGridIndex = 0;

                // Entries are walked in ascending key order, so the offset returned by each script
                // call accumulates row by row.
                foreach (var fileNameIndex in resultBean.attachedErrDic.OrderBy(x => x.Key))
                {
                    // The script receives key+1 plus the previous call's return value. For keys 0
                    // and 3, the first call gets 1; if it returns 2, the second gets 4+2=6.
                    int gridVIewIndex = fileNameIndex.Key + 1;
                    int errIndex = fileNameIndex.Value;


                    // 文字長さエラー表示処理
                    attachedGridIndex = (int)webBrowser.InvokeScript("addErrorCheckCode", new Object[] { gridVIewIndex + attachedGridIndex, errIndex });

                    if (attachedGridIndex == -1)
                    {
                        return attachedGridIndex;
                    }
                }
            }

            // 添付ファイル禁止文字列エラー（重複ファイル、不使用文字列、長すぎファイルネーム、使用不可拡張子、ZIP容量超過）
            int ret = setAttachedErrorMessage(resultBean.duplicateFileDic, "addErrorNotUseFile");
            if (ret == -1)
            {
                return ret;
            }
            else if (ret == 1)
            {
                // エラーフラグ更新
                isErrFlg = true;
            }

            ret = setAttachedErrorMessage(resultBean.unusableDocNameDic, "addErrorNotUseStrFileName");
            if (ret == -1)
            {
                return ret;
            }
            else if (ret == 1)
            {
                // エラーフラグ更新
                isErrFlg = true;
            }

            ret = setAttachedErrorMessage(resultBean.unusableFileNameDic, "addErrorNotUseStrFilePath");
            if (ret == -1)
            {
                return ret;
            }
            else if (ret == 1)
            {
                // エラーフラグ更新
                isErrFlg = true;
            }
            // ファイルネーム長さチェック
            ret = setAttachedErrorMessage(resultBean.sizeOrverFileNameDic, "addErrorSizeOrver");
            if (ret == -1)
            {
                return ret;
            }
            else if (ret == 1)
            {
                // エラーフラグ更新
                isErrFlg = true;
            }
            // 添付ファイルの拡張子チェック
            ret = setAttachedErrorMessage(resultBean.unusableExtentionFileNameDic, "addErrorUnusableExtention");
            if (ret == -1)
            {
                return ret;
            }
            else if (ret == 1)
            {
                // エラーフラグ更新
                isErrFlg = true;
            }
            // 添付ファイル（ZIP圧縮したファイル）フォルダ層がすべきチェック
            ret = setAttachedErrorMessage(resultBean.zipFolderLayerErrorFileNameDic, "addErrorZipFolderLayer");
            if (ret == -1)
            {
                return ret;
            }
            else if (ret == 1)
            {
                // エラーフラグ更新
                isErrFlg = true;
            }
            // 添付ファイル（ZIP圧縮ファイル）内ファイルの拡張子チェック
            ret = setAttachedErrorMessage(resultBean.zipInnerFileExtentionErrorFileNameDic, "addErrorZipInnerFileExtention");
            if (ret == -1)
            {
                return ret;
            }
            else if (ret == 1)
            {
                // エラーフラグ更新
                isErrFlg = true;
            }
            // 添付ファイル（ZIP圧縮ファイル）内にZIP圧縮ファイルの存在チェック
            ret = setAttachedErrorMessage(resultBean.zipInZipFileNameDic, "addErrorZipInZip");
            if (ret == -1)
            {
                return ret;
            }
            else if (ret == 1)
            {
                // エラーフラグ更新
                isErrFlg = true;
            }
            // 添付ファイル（ZIP圧縮ファイル）のパスワードチェック
            ret = setAttachedErrorMessage(resultBean.zipPasswordNameDic, "addErrorZipPassword");
            if (ret == -1)
            {
                return ret;
            }
            else if (ret == 1)
            {
                // エラーフラグ更新
                isErrFlg = true;
            }

            //　エラーフラグが真の場合
            if (isErrFlg == true)
            {
                //　警告を返す
                return 1;
            }

            // 処理結果を返す
            return ret;
        }

        /// <summary>
        /// 添付ファイルエラーメッセージの表示
        /// </summary>
        /// <param name="errorDic">添付ファイルのエラー一覧</param>
        /// <param name="jsMethodName">呼び出す"JavaScript"メソッド名</param>
        /// <returns>処理結果</returns>
        private int setAttachedErrorMessage(Dictionary<int, string> errorDic, string jsMethodName)
        {

            // The status stays 0 for a null or empty collection and becomes 1 once there is
            // something to show.
            int returnStatus = 0;

            // エラー一覧が存在する場合
            if (errorDic != null && errorDic.Count > 0)
            {
                // ステータスを上書きする
                returnStatus = 1;

                // The offset restarts at 0 for each collection, so offsets never carry over from
                // one error category to the next.
                int attachedGridIndex = 0;

                foreach (var fileNameIndex in errorDic.OrderBy(x => x.Key))
                {
                    int gridVIewIndex = fileNameIndex.Key + 1;

                    // Each call passes key+1 plus the previous return value. For keys 1 and 4,
                    // with the first call returning 3, the arguments are 2 and then 5+3=8.
                    attachedGridIndex = (int)webBrowser.InvokeScript(jsMethodName, new Object[] { gridVIewIndex + attachedGridIndex });

                    if (attachedGridIndex == -1)
                    {
                        return attachedGridIndex;
                    }
                }
            }

            // A -1 from the script has already returned above, so only 0 or 1 reaches this line.
            return returnStatus;
        }
    }
}
