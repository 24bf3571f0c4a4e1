using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Web;
using System.Xml.Linq;
using Microsoft.VisualBasic;
using zentaLio.application.common;
#if USES_MISSING_MEMBERS
using zentaLio.application.error;
using zentaLio.application.invest;
using zentaLio.application.logger;
using zentaLio.application.navigate;
using zentaLio.application.util;
using windsys.com;
using com.bellerel.error;
#endif
using zentaLio.application.windsys;
using zentaLio.bean;
using zentaLio.Properties;
using ICSharpCode.SharpZipLib.Zip;

namespace zentaLio
{
    /// <summary>
    /// Javascriptから呼び出されるクラス.
    /// オブジェクト名は「clientApi」
    /// </summary>
    public partial class ClientApi
    {
        #region 申請処理系
        /// <summary>
        /// 添付変化時処理.
        /// <remarks>引数は可変、添付ファイルリスト取得の処理と作成している申請に合わせて変更可能</remarks>
        /// </summary>
        /// <param name="identifier">申請書識別ID</param>
        /// <param name="attachedLastIndex">最新の添付ファイル番号(「add-file-1」等の「1」にあたる部分)</param>
        /// <returns>処理結果</returns>
        public ReturnValues F3egclFileManageAppli_AppendAttachedAttributePartSign(string identifier, string attachedLastIndex)
        {
            var methodName = "F3egclFileManageAppli_AppendAttachedAttributePartSign";

            if (string.IsNullOrEmpty(identifier))
            {
                return new ReturnValues(-1, 4001, "FATAL", "identifier:" + identifier, null, null);
            }

            // 手続識別子を取得
            List<string> lstProcIds = this.applyInfoBeanList.Select(x => x.procId).ToList();

            // 申請書情報データの退避
            methodName = nameof(PostProcessAppli.backupAppliData);
            PostProcessAppli postProcessAppli = new PostProcessAppli();
            ReturnValues returnValues = postProcessAppli.backupAppliData(identifier, lstProcIds);
            if (returnValues.procStatus != 0) return returnValues;

            SignatureAppli signatureAppli = new SignatureAppli();

            signatureAppli.init(this.webBrowser);

            // 添付情報保存JSONに残したままの不要な添付情報を削除
            List<string> procIdForSanitize = new List<string>();
            List<string> filePathForSanitize = new List<string>();
            List<string> fileNameForSanitize = new List<string>();
            List<string> fileCategoryForSanitize = new List<string>();
            List<string> fileNameForSanitize2 = new List<string>();

            for (int i = 1; i <= int.Parse(attachedLastIndex); i++)
            {
                if (System.Convert.ToBoolean(this.webBrowser.InvokeScript("eval", new object[] { "$('#area-add-file-" + i + "').length > 0" })))
                {
                    if (System.Convert.ToBoolean(this.webBrowser.InvokeScript("eval", new object[] { "$('#checbox-" + i + "').length == 0 || ($('#checbox-" + i + "').length > 0 && $('#checbox-" + i + "').prop('checked'))" })))
                    {
                        string procIdVal = System.Convert.ToString(this.webBrowser.InvokeScript("eval", new object[] { "$('#procId-" + i + "').val();" }));
                        procIdForSanitize.Add(procIdVal);
                        string filePathVal = System.Convert.ToString(this.webBrowser.InvokeScript("eval", new object[] { "$('#file-upload-path-" + i + "').val();" }));
                        if (zentaLio.shim.ShimMethods.IsMacOS())
                        {
                            filePathVal = filePathVal.Normalize(NormalizationForm.FormD);
                        }
                        filePathForSanitize.Add(filePathVal);
                        string fileNameVal = System.Convert.ToString(this.webBrowser.InvokeScript("eval", new object[] { "$('#fabmanageFileName-" + i + "').val();" }));
                        fileNameForSanitize.Add(fileNameVal);
                        string fileCategoryVal = System.Convert.ToString(this.webBrowser.InvokeScript("eval", new object[] { "$('input[name=file-type-" + i + "]:checked').next().text();" }));
                        fileCategoryForSanitize.Add(fileCategoryVal);
                        string fileNameVal2 = System.Convert.ToString(this.webBrowser.InvokeScript("eval", new object[] { "document.getElementById('file-name-" + i + "').value" }));
                        fileNameForSanitize2.Add(fileNameVal2);
                    }
                }
            }

            foreach (ApplyInfoBean item in this.applyInfoBeanList)
            {
                string procId = item.procId;
                string attachedFileName = item.fabFileName;
                methodName = "signatureAppli.delAttachedInfoPartSign";

                // 添付情報サニタイズ
                signatureAppli.delAttachedInfoPartSign(identifier, procId, attachedFileName);
            }

            foreach (string procIdVal in procIdForSanitize.Distinct())
            {
                foreach (string filePath in Directory.GetFiles(AppliCommonUtility.getProcFolderPath(identifier, procIdVal), "*"))
                {
                    for (int i = 0; i < fileNameForSanitize.Count; i++)
                    {
                        string fileName = fileNameForSanitize[i];

                        if (Path.GetFileName(filePath).Equals(fileName))
                        {
                            // 添付情報サニタイズ
                            methodName = "signatureAppli.setAttachedInfoPartSign";
                            returnValues = signatureAppli.setAttachedInfoPartSign(identifier, procIdVal, fileName, fileCategoryForSanitize[i], fileNameForSanitize2[i], filePathForSanitize[i]);
                            if (returnValues.procStatus != 0)
                            {
                                // 申請書情報データの復元
                                postProcessAppli.restoreAppliData(identifier);
                                return returnValues;
                            }
                        }
                    }
                }
            }

            // 電子添付文書のファイル名サニタイズのためのファイルの利用有無の更新
            string attachedDocProcId = this.applyInfoBeanList.Where(x => x.actionType.Equals("4")).Select(x => x.procId).Single();
            Dictionary<string, bool> dicAttachedDocFileStatus = new Dictionary<string, bool>();
            if (this.dicAttachedDocFileNameStatus.ContainsKey(attachedDocProcId))
            {
                dicAttachedDocFileStatus = this.dicAttachedDocFileNameStatus[attachedDocProcId];
            }
            methodName = "signatureAppli.delAttachedInfoPartSign";
            signatureAppli.updateAttachedDocFileNameStatus(dicAttachedDocFileStatus, filePathForSanitize);

            // ※添付ファイルサイズの値が不正にも関わらずJavascriptのチェック処理をエラーとしていない場合があるため、C#でも添付ファイルサイズチェック
            AttachedCheckResultBean attachedCheckFileResultBean = new AttachedCheckResultBean();
            List<string> rejectedExtensionsEmpty = new List<string>();
            List<string> passwordZipFileList = new List<string>();
            List<string> confirmedProcIds = new List<string>();
            int attachedListSize = 0;

            for (int i = 0; i < procIdForSanitize.Count; i++)
            {
                if (!confirmedProcIds.Contains(procIdForSanitize[i]))
                {
                    confirmedProcIds.Add(procIdForSanitize[i]);

                    returnValues = signatureAppli.checkAttachedFile(identifier, procIdForSanitize[i], fileNameForSanitize[i], rejectedExtensionsEmpty, (attachedListSize + 1), int.Parse(attachedLastIndex), dicAttachedDocFileStatus, true, passwordZipFileList);
                    AttachedCheckResultBean sanitizeResultTemp = (AttachedCheckResultBean)returnValues.others[0];

                    if (sanitizeResultTemp.attachedErrDic != null)
                    {
                        foreach (var val in sanitizeResultTemp.attachedErrDic)
                        {
                            attachedCheckFileResultBean.attachedErrDic.Add(val.Key + attachedListSize, val.Value);
                        }
                    }

                    setCheckResultAll(sanitizeResultTemp.duplicateFileDic, attachedCheckFileResultBean.duplicateFileDic, attachedListSize);
                    setCheckResultAll(sanitizeResultTemp.unusableDocNameDic, attachedCheckFileResultBean.unusableDocNameDic, attachedListSize);
                    setCheckResultAll(sanitizeResultTemp.unusableFileNameDic, attachedCheckFileResultBean.unusableFileNameDic, attachedListSize);
                    setCheckResultAll(sanitizeResultTemp.sizeOrverFileNameDic, attachedCheckFileResultBean.sizeOrverFileNameDic, attachedListSize);
                    setCheckResultAll(sanitizeResultTemp.unusableExtentionFileNameDic, attachedCheckFileResultBean.unusableExtentionFileNameDic, attachedListSize);
                    setCheckResultAll(sanitizeResultTemp.zipFolderLayerErrorFileNameDic, attachedCheckFileResultBean.zipFolderLayerErrorFileNameDic, attachedListSize);
                    setCheckResultAll(sanitizeResultTemp.zipInnerFileExtentionErrorFileNameDic, attachedCheckFileResultBean.zipInnerFileExtentionErrorFileNameDic, attachedListSize);
                    setCheckResultAll(sanitizeResultTemp.zipInZipFileNameDic, attachedCheckFileResultBean.zipInZipFileNameDic, attachedListSize);
                    setCheckResultAll(sanitizeResultTemp.zipPasswordNameDic, attachedCheckFileResultBean.zipPasswordNameDic, attachedListSize);
                    attachedListSize += sanitizeResultTemp.attachedListSize;
                }
            }

            // コンテナから外出しした返却結果情報ファイルの狭間反映
            if (this.exeTagMappingFlag)
            {
                FileManageAppli fileManageAppli = new FileManageAppli();

                // 申請書情報データ.申請様式.申請書様式.手続ファイル名
                string fabFormFileName = "";
                // 申請書情報データ.申請様式.申請書様式.手続識別子
                string fabFormProcId = "";

                foreach (ApplyInfoBean item in this.applyInfoBeanList)
                {
                    // 申請書様式の場合、申請書情報データ.申請様式.申請書様式.手続ファイル名、
                    // 申請書情報データ.申請様式.申請書様式.手続識別子を退避しておく
                    if ("1" == (item.actionType))
                    {
                        fabFormProcId = item.procId;
                        fabFormFileName = item.fabFileName;
                    }

                    // 電子添付文書の場合、申請書情報データ.申請様式.申請書様式.手続ファイル名、
                    // 申請書情報データ.申請様式.申請書様式.手続識別子を退避しておく
                    if ("4".Equals(item.actionType))
                    {
                        fabFormProcId = item.procId;
                        fabFormFileName = item.fabFileName;
                    }
                    else if ("3" == (item.actionType))
                    {
                        continue;
                    }
                    else
                    {
                        // 申請様式ファイル名リストを取得
                        List<string> formNameList = new List<string>();
                        foreach (FormInfoBean item2 in item.formInfoList)
                        {
                            // ※電子フォーム部品が存在すると同時に電子フォーム定義情報と電子フォーム部品がセットになっていればよい。
                            if (!string.IsNullOrEmpty(item2.formFileName))
                            {
                                formNameList.Add(item2.formFileName);
                            }
                        }
                        // コンテナから外出しした返却結果情報ファイルの狭間反映
                        methodName = "fileManageAppli.transcribeConfInfo";
                        returnValues = fileManageAppli.transcribeConfInfo(identifier, formNameList, item.procId, item.tagMappingFileName, fabFormFileName, fabFormProcId);
                        if (returnValues.procStatus != 0)
                        {
                            // 申請書情報データの復元
                            postProcessAppli.restoreAppliData(identifier);
                            return returnValues;
                        }
                    }
                }
            }

            // 添付ファイルチェックエラーの場合
            int chkRet = this.setAttachedError(attachedCheckFileResultBean);
            if (chkRet == 1)
            {
                // 申請書情報データの復元
                postProcessAppli.restoreAppliData(identifier);
                returnValues = new ReturnValues(1, 0, "FATAL", string.Empty, null, null);
                return returnValues;
            }
            else if (chkRet == -1)
            {
                // 申請書情報データの復元
                postProcessAppli.restoreAppliData(identifier);
                returnValues = new ReturnValues(-1, 0, "FATAL", string.Empty, null, null);
                return returnValues;
            }

            // 申請書情報データの復元用にフォルダの退避フォルダを削除
            string brackupFolderPath = AppliCommonUtility.getBackupFolderPath(identifier);
            if (Directory.Exists(brackupFolderPath))
            {
                DirectoryInfo dirInfo = new DirectoryInfo(brackupFolderPath);
                dirInfo.Delete(true);
            }

            returnValues = new ReturnValues(0, 0, string.Empty, string.Empty, null, null);
            return returnValues;
        }

        /// <summary>
        /// AppendPresentationOrg
        /// <remarks>引数は可変、申請提出等の処理と作成している申請に合わせて変更可能</remarks>
        /// </summary>
        /// <param name="identifier">申請書識別ID</param>
        /// <returns>処理結果</returns>
        public ReturnValues F3egclPostProcessAppli_AppendPresentationOrg(string identifier, string fabFormProcId, string fabFormFileName, string applyFormProcId, string applyFormFileName, string presentationOrgId, string presentationOrgName)
        {
            var methodName = "AppendPresentationOrg";

            if (string.IsNullOrEmpty(identifier))
            {
                return new ReturnValues(-1, 4001, "FATAL", "identifier:" + identifier, null, null);
            }

            if (string.IsNullOrEmpty(fabFormProcId))
            {
                return new ReturnValues(-1, 4001, "FATAL", "fabFormProcId:" + fabFormProcId, null, null);
            }

            if (string.IsNullOrEmpty(fabFormFileName))
            {
                return new ReturnValues(-1, 4001, "FATAL", "fabFormFileName:" + fabFormFileName, null, null);
            }

            string filePath = Path.Combine(AppliCommonUtility.getProcFolderPath(identifier, fabFormProcId), fabFormFileName);

            //Max259Byteチェック 
            if ((int.Parse(zentaLioCommonResources.FilePathMaxLength)) < filePath.Length)
            {
                return new ReturnValues(-1, 4001, "FATAL", "filePath:overMax" + filePath, null, null);
            }

            if (!File.Exists(filePath))
            {
                return new ReturnValues(-1, 4001, "FATAL", "file:notExists" + filePath, null, null);
            }

            // 申請データ保存
            methodName = "F3egclXMLDataAppli_saveAppliData";
            int ret = F3egclXMLDataAppli_saveAppliData(identifier, applyFormProcId, applyFormFileName, false).procStatus;
            if (ret < 0)
            {
                return new ReturnValues(-1, 4001, "FATAL", "saveAppliData", null, null);
            }

            // 以下、電子フォーム使用時にFORMファイルに提出先情報を書き込む。
            methodName = "XDocument.Load";
            XDocument load = XDocument.Load(filePath);
            load.Element("DataRoot").Element("構成情報").Element("提出先情報").Element("提出先識別子").SetValue(presentationOrgId);
            load.Element("DataRoot").Element("構成情報").Element("提出先情報").Element("提出先名称").SetValue(presentationOrgName);
            methodName = "XDocument.Save";
            AppliCommonUtility.SaveXml(load, filePath);

            var returnValues = new ReturnValues(0, 0, string.Empty, string.Empty, null, null);

            // コンテナから外出しした返却結果情報ファイルの狭間反映
            if (this.exeTagMappingFlag)
            {
                FileManageAppli fileManageAppli = new FileManageAppli();
                // 申請書情報データ.申請様式.申請書様式.手続ファイル名
                string fabFormFileNameTmp = "";
                // 申請書情報データ.申請様式.申請書様式.手続識別子
                string fabFormProcIdTmp = "";

                foreach (ApplyInfoBean item in this.applyInfoBeanList)
                {
                    // 申請書様式の場合、申請書情報データ.申請様式.申請書様式.手続ファイル名、
                    // 申請書情報データ.申請様式.申請書様式.手続識別子を退避しておく
                    if ("1" == (item.actionType))
                    {
                        fabFormProcIdTmp = item.procId;
                        fabFormFileNameTmp = item.fabFileName;
                    }

                    // 電子添付文書の場合、申請書情報データ.申請様式.申請書様式.手続ファイル名、
                    // 申請書情報データ.申請様式.申請書様式.手続識別子を退避しておく
                    if ("4".Equals(item.actionType))
                    {
                        fabFormProcIdTmp = item.procId;
                        fabFormFileNameTmp = item.fabFileName;
                    }
                    else if ("3" == (item.actionType))
                    {
                        continue;
                    }
                    else
                    {
                        // 申請様式ファイル名リストを取得
                        List<string> formNameList = new List<string>();
                        foreach (FormInfoBean item2 in item.formInfoList)
                        {
                            // ※電子フォーム部品が存在すると同時に電子フォーム定義情報と電子フォーム部品がセットになっていればよい。
                            if (!string.IsNullOrEmpty(item2.formFileName))
                            {
                                formNameList.Add(item2.formFileName);
                            }
                        }
                        // コンテナから外出しした返却結果情報ファイルの狭間反映
                        methodName = "fileManageAppli.transcribeConfInfo";
                        returnValues = fileManageAppli.transcribeConfInfo(identifier, formNameList, item.procId, item.tagMappingFileName, fabFormFileNameTmp, fabFormProcIdTmp);

                        if (returnValues.procStatus != 0)
                        {
                            return returnValues;
                        }

                        methodName = "clientApi.read";
                        string xmlPath = Path.Combine(AppliCommonUtility.CLIENT_WORK_FOLDER, identifier, applyFormProcId, applyFormFileName);
                        returnValues = this.read(xmlPath);
                        if (returnValues.procStatus != 0)
                        {
                            return returnValues;
                        }

                        string jsResons = returnValues.others[0].ToString();

                        ret = 0;
                        methodName = "int.TryParse";
                        if (int.TryParse(this.webBrowser.clientApi.callF3egclCallSetXMLDoc(jsResons).ToString(), out ret) && ret < 0)
                        {
                            string msg = new StringBuilder().Append("F3egclCallSetXMLDoc():").Append(ret).ToString();
                            string clsNo = CLASS_NO;
                            string msgNo = "011";
                            returnValues = new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(9999, msg, clsNo, msgNo, 4274, "SetPresentationOrgInfo"), null);
                            return returnValues;
                        }
                    }
                }
            }
            return returnValues;
        }

        /// <summary>
        /// RegistMinistRefInfo
        /// <remarks>引数は可変、申請提出等の処理と作成している申請に合わせて変更可能</remarks>
        /// </summary>
        /// <param name="identifier">申請書識別ID</param>
        /// <returns>処理結果</returns>
        public ReturnValues F3egclPostProcessAppli_RegistMinistRefInfo(string identifier, string fabFormProcId, string fabFormFileName, string applyFormFileName, string applyFormFileData, string ministRefInfoListStr)
        {
            var methodName = "AppendPresentationOrg";

            if (string.IsNullOrEmpty(identifier))
            {
                return new ReturnValues(-1, 4001, "FATAL", "identifier:" + identifier, null, null);
            }

            if (string.IsNullOrEmpty(fabFormProcId))
            {
                return new ReturnValues(-1, 4001, "FATAL", "fabFormProcId:" + fabFormProcId, null, null);
            }

            if (string.IsNullOrEmpty(fabFormFileName))
            {
                return new ReturnValues(-1, 4001, "FATAL", "fabFormFileName:" + fabFormFileName, null, null);
            }

            int ret = int.Parse(zentaLioCommonResources.FilePathMaxLength);

            if (!string.IsNullOrEmpty(applyFormFileName) && !string.IsNullOrEmpty(applyFormFileData))
            {
                string applyFormFilePath = Path.Combine(AppliCommonUtility.getProcFolderPath(identifier, fabFormProcId), applyFormFileName);

                //Max259Byteチェック 
                if (ret < applyFormFilePath.Length)
                {
                    return new ReturnValues(-1, 4001, "FATAL", "applyFormFilePath:overMax" + applyFormFilePath, null, null);
                }

                if (!File.Exists(applyFormFilePath))
                {
                    return new ReturnValues(-1, 4001, "FATAL", "applyFormFilePath:notExists" + applyFormFilePath, null, null);
                }
                FileInfo fileInfo = new FileInfo(applyFormFilePath);

                string applyFormFileDataEncoded = Encoding.UTF8.GetString(System.Convert.FromBase64String(applyFormFileData));

                methodName = "fileManageAppli.saveXmlData";
                FileManageAppli fileManageAppli = new FileManageAppli();
                fileManageAppli.saveXmlData(fileInfo, applyFormFileDataEncoded);
            }

            string filePath = Path.Combine(AppliCommonUtility.getProcFolderPath(identifier, fabFormProcId), fabFormFileName);

            //Max259Byteチェック 
            if (ret < filePath.Length)
            {
                return new ReturnValues(-1, 4001, "FATAL", "filePath:overMax" + filePath, null, null);
            }

            if (!File.Exists(filePath))
            {
                return new ReturnValues(-1, 4001, "FATAL", "file:notExists" + filePath, null, null);
            }

            // 以下、電子フォーム使用時にFORMファイルに府省照会情報を書き込む。
            methodName = "XDocument.Load";
            XDocument load = XDocument.Load(filePath);
            string[] ministRefInfoList = ministRefInfoListStr.Split(',');

            var ministRefInfo = load.Element("DataRoot").Element("構成情報").Element("府省照会情報");

            int i = 1;
            foreach (var ministRef in ministRefInfoList)
            {
                ministRefInfo.Element("府省照会" + i.ToString()).Element("府省照会情報").SetValue(ministRef);
                i++;
            }

            methodName = "XDocument.Save";
            AppliCommonUtility.SaveXml(load, filePath);

            var returnValues = new ReturnValues(0, 0, string.Empty, string.Empty, null, null);
            return returnValues;
        }

#if USES_MISSING_MEMBERS
        /// <summary>
        /// 申請提出処理処理.
        /// <remarks>引数は可変、申請提出等の処理と作成している申請に合わせて変更可能</remarks>
        /// </summary>
        /// <param name="identifier">申請書識別ID</param>
        /// <param name="attachFileIndex">最新の添付ファイル番号(「add-file-1」等の「1」にあたる部分)</param>
        /// <returns>処理結果</returns>
        public ReturnValues F3egclPostProcessAppli_EntrySignCheck(string identifier, string attachFileIndex, bool addSignFlag)
        {
            var methodName = "F3egclPostProcessAppli_EntrySignCheck";

            int lastAttachFileIndex = int.Parse(attachFileIndex);
            this.resetProgress();

            PostProcessAppli postProcessAppli = new PostProcessAppli();
            methodName = nameof(postProcessAppli.TempDataCheck);
            ReturnValues returnValues = postProcessAppli.TempDataCheck(identifier, this.webBrowser);
            if (returnValues.procStatus != 0)
            {
                return returnValues;
            }

            // 返却結果情報ファイル名を取得
            string resultConfFileName = string.Empty;
            // 返却結果情報ファイル名_ファイルリスト
            List<string> resultConfFileNameList = new List<string>();

            // 提出先情報より返却結果情報ファイル名を取得する
            resultConfFileName = this.applyInfoBeanList.Where(x => x.actionType.Equals("2")).Select(x => x.presentationOrgInfo.resultConfFileName).Single();


            string folderPath = AppliCommonUtility.getProcFolderPath(identifier, Constants.PART_SIGN_PROC_NAME);
            DirectoryInfo procfolderInfo = new DirectoryInfo(folderPath);

            FileInfo[] procfiles = procfolderInfo.GetFiles();
            foreach (var file in procfiles)
            {
                resultConfFileNameList.Add(file.Name);
            }

            if (string.IsNullOrEmpty(resultConfFileName))
            {
                return new ReturnValues(-1, 4001, "FATAL", "resultConfFileName:" + resultConfFileName, null, null);
            }

            // 署名検証_申請書など本体ファイルチェック
            FileManageAppli fileManageAppli = new FileManageAppli();
            methodName = nameof(FileManageAppli.checkFormUsingResultConf);
            returnValues = fileManageAppli.checkFormUsingResultConf(identifier, resultConfFileNameList, Constants.PART_SIGN_PROC_NAME, resultConfFileName);
            if (returnValues.procStatus != 0)
            {
                return returnValues;
            }

            // 署名検証_添付企画ファイルチェック
            returnValues = fileManageAppli.checkSchemaUsingFabDef(identifier, resultConfFileNameList, Constants.PART_SIGN_PROC_NAME, resultConfFileName);
            if (returnValues.procStatus != 0)
            {
                return returnValues;
            }
            methodName = nameof(postProcessAppli.backupAppliData);
            returnValues = postProcessAppli.backupAppliData(identifier, new List<string>() { this.baseProcId });
            if (returnValues.procStatus != 0)
            {
                return returnValues;
            }

            // 申請書情報データの初期処理
            SignatureAppli signatureAppli = new SignatureAppli();
            signatureAppli.init(this.webBrowser);

            // 削除する添付対象情報を構築
            List<string> deleteActionSignAttachedList = this.applyInfoBeanList.Select(x => x.procId).Where(x=>!x.Equals(this.baseProcId)).ToList();

            // 添付情報保存JSONに残したままの不要な添付対象枝番情報を削除
            foreach (var item in this.applyInfoBeanList)
            {
                if (item.procId.Equals(this.baseProcId))
                {
                    continue;
                }

                // 「該当あり」のものを最初に削除する
                methodName = "signatureAppli.delAttachedInfoPartSign";
                signatureAppli.delAttachedInfoPartSign(identifier, item.procId, item.fabFileName);
            }

            signatureAppli.delTag2PartSign();

            // BaseProcIdの添付情報のみ残し、他は部分署名情報[添付対象]から削除
            foreach (var item in this.applyInfoBeanList.Where(x => !deleteActionSignAttachedList.Contains(x.procId)))
            {
                // 「該当なし」のものを最後に削除する
                methodName = "signatureAppli.delAttachedInfoPartSign";
                signatureAppli.delAttachedInfoPartSign(identifier, item.procId, item.fabFileName);
            }

            // 添付情報初期化
            signatureAppli.delMultiProcTestValues();

            // 提出先機関の名称を取得
            string presentationOrgName = string.Empty;
            presentationOrgName = this.applyInfoBeanList.Where(x => x.actionType.Equals("2")).Select(x => x.presentationOrgInfo.presentationOrgName).Single();

            var bAddSignFlag = addSignFlag;

            // データ暗号化状態チェック
            bool bFileSecureType = this.webBrowser.clientApi.callF3egclGetFileSecureTypeStatus();
            if (bFileSecureType)
            {
                return new ReturnValues(-1, 61510, string.Empty, string.Empty, null, null);
            }

            // 連続申請処理対象全てをコンテナから転送
            returnValues = signatureAppli.sendAppliData(identifier, new List<string>() { this.baseProcId }, null, this.DIV_SIZE, bFileSecureType, false);
            if (returnValues.procStatus != 0)
            {
                return returnValues;
            }

            // パート署名処理を行う
            SavePartSignAppli savePartSignAppli = new SavePartSignAppli();
            string[] pathArray = this.targetFabFileName.Split(',');

            List<string> partSignFileNameList = new List<string>();
            // 対象ファイル名を格納する。
            foreach (var fileName in pathArray)
            {
                int index = this.applyInfoBeanList.Select(x => x.fabFileName).ToList().IndexOf(fileName);
                if (index >= 0)
                {
                    partSignFileNameList.Add(this.applyInfoBeanList[index].fabFileName);
                }
                else
                {
                    return new ReturnValues(-1, 4001, "FATAL", "targetFabFileName:不正な値 " + fileName, null, null);
                }
            }

            methodName = nameof(savePartSignAppli.executePartSign);
            // パート署名処理を行う
            returnValues = savePartSignAppli.executePartSign(this.webBrowser, identifier, partSignFileNameList, this.targetSignAttributeAvailable, this.targetSignAttribute);
            if (returnValues.procStatus != 0)
            {
                // 申請書情報データの復元後、処理失敗をnewReturnValuesで返す。
                returnValues = postProcessAppli.restoreAppliData(identifier);
                return new ReturnValues(-1, 0, "FATAL", string.Empty, null, null);
            }

            bool authUseFlag = this.IsUsedAuthentication();
            if (authUseFlag)
            {
                // 署名と記録が非同期になるためプログレスバーを非表示にしておく
                this.webBrowser.clientApi.callF3egclResetGuiProgress();

                methodName = nameof(DigitalSignatureAuthAppli.Initialize);
                DigitalSignatureAuthAppli digitalSignatureAuthAppli = new DigitalSignatureAuthAppli();
                string jsonFilePath = digitalSignatureAuthAppli.Initialize(identifier);

                if (!string.IsNullOrEmpty(jsonFilePath))
                {
                    string jsonResult = string.Empty;

                    //JSONファイル取得
                    //① ユーザーが選択した手続ファイル（jsonResult）
                    string targetFileNamesJsonRaw = File.ReadAllText(jsonFilePath);

                    //文字列化（改行・前後空白除去、空なら空扱い）
                    string effectiveJson = (targetFileNamesJsonRaw ?? string.Empty).Trim();
                    if (effectiveJson.Length > 0)
                    {
                        //② constants.formファイル名取得
                        string constantsFormFileName = GetConstantFormFileName(partSignFileNameList);
            
                        //手続ファイル名のオブジェクト化
                        JsonNode targetRoot = JsonNode.Parse(effectiveJson);
                        JsonArray targetFileNameArray = targetRoot["フォーム"] as JsonArray;

                        //constants.form を強制的に含める
                        if (!string.IsNullOrEmpty(constantsFormFileName))
                        {
                            
                            bool exists = targetFileNameArray
                                .Any(x => string.Equals(x.GetValue<string>(), constantsFormFileName, StringComparison.OrdinalIgnoreCase));
            
                            if (!exists)
                            {
                                // 構築した手続ファイル名の配列に constants.formファイル名 追加
                                targetFileNameArray.Add(constantsFormFileName);
                            }
                        }
            
                        //署名アルゴリズム取得
                        string manageFormFileName = GetManageFormFileName(partSignFileNameList);
                        string algorithm = GetAlgorithm(partSignFileNameList, manageFormFileName);

                        //署名アルゴリズムに対応した手続ファイルの選別
                        string absolutePath = AppliCommonUtility.getProcFolderPath(identifier,Constants.PART_SIGN_PROC_NAME);
                        JsonArray arrangedJsonFiles = new JsonArray();
                        foreach (string targetFileNameJson in targetFileNameArray.Select(x => x.GetValue<string>()))
                        {
                            //② constants.form の場合
                            if (!string.IsNullOrEmpty(constantsFormFileName)
                                && string.Equals(targetFileNameJson, constantsFormFileName, StringComparison.OrdinalIgnoreCase))
                            {
                                //フォームファイルをそのまま挿入
                                arrangedJsonFiles.Add(targetFileNameJson);
                            }
                            else
                            {
                                //署名中フォルダ内のファイルを回す
                                foreach (string fileNameInTemp in Directory.GetFiles(absolutePath, "*"))
                                {
                                    string nameInTemp = Path.GetFileName(fileNameInTemp);
                                    
                                    //フォルダ名がファイル名に対応
                                    bool isMatched = string.Equals(nameInTemp, targetFileNameJson, StringComparison.OrdinalIgnoreCase);
                                    
                                    //アルゴリズムに対応した手続ファイルを選別
                                    if (isMatched)
                                    {
                                        switch (algorithm)
                                        {
                                            case Constants.CM07: //カレント方式
                                            case Constants.CM25: //ユースケース純正カレント方式
                                                string encryptedFileName = nameInTemp + ENC_EXTENSION;
                                                arrangedJsonFiles.Add(encryptedFileName);
                                                break;
                                            case Constants.CM08: //先頭添付方式
                                                if (Path.GetExtension(nameInTemp) != zentaLio.application.common.Consts.KANKYOU_PART_CONF)
                                                {
                                                    string encryptedFileName2 = nameInTemp + ENC_EXTENSION;
                                                    arrangedJsonFiles.Add(encryptedFileName2);
                                                }
                                                break;
                                            case Constants.CM16: //第1の配列要素のみ付与する方式
                                                arrangedJsonFiles.Add(targetFileNameJson + ENC_EXTENSION);
                                                break;
                                            default:
                                                StaticLogger.ErrorLine($"予期せぬ署名アルゴリズム: {algorithm}", "FATAL", null, null);

                                                methodName = nameof(postProcessAppli.restoreAppliData);
                                                returnValues = postProcessAppli.restoreAppliData(identifier);
                                                return new ReturnValues(-1, 0, "FATAL", string.Empty, null, null);
                                        }
                                    }
                                }
                            }
                        }

                        jsonResult = arrangedJsonFiles.ToJsonString();
                    }

                    // 署名対象を順に署名する
                    Queue<string> targets = new Queue<string>();
                    targets.Enqueue(jsonResult);
                    string signConfFolderPath = AppliCommonUtility.getConfigFolderPath(identifier);
                    while (targets.Count > 0)
                    {
                        string target = targets.Dequeue();
                        ReturnValues signResult = digitalSignatureAuthAppli.SignWithDigitalAuthentication(signConfFolderPath, target, bAddSignFlag, this.baseProcId, presentationOrgName);

                        // 部分署名のキャンセルの場合
                        if (signResult.procStatus == 3)
                        {
                            targets.Clear();
                            returnValues = postProcessAppli.restoreAppliData(identifier);

                            return new ReturnValues(-9, 0, string.Empty, string.Empty, null, null);
                        }

                        if (signResult.procStatus != 0)
                        {
                            targets.Clear();
                            returnValues = postProcessAppli.restoreAppliData(identifier);
                            return new ReturnValues(-1, 0, "FATAL", signResult.procStatus == 1 ? string.Empty : signResult.errorInfo, null, null);
                        }
                    }
                }
                else
                {
                    // パート署名処理を行う
                    returnValues = savePartSignAppli.savePartSign(this.webBrowser, identifier, partSignFileNameList, this.targetSignAttributeAvailable, this.targetSignAttribute, this.baseProcId, bAddSignFlag);
                    if (returnValues.procStatus != 0)
                    {
                        // 申請書情報データの復元後、処理失敗をnewReturnValuesで返す。
                        returnValues = postProcessAppli.restoreAppliData(identifier);
                        return new ReturnValues(-1, 0, "FATAL", string.Empty, null, null);
                    }
                }
            }
            else
            {
                // パート署名処理を行う
                returnValues = savePartSignAppli.savePartSign(this.webBrowser, identifier, partSignFileNameList, this.targetSignAttributeAvailable, this.targetSignAttribute);
                if (returnValues.procStatus != 0)
                {
                    // 申請書情報データの復元後、処理失敗をnewReturnValuesで返す。
                    returnValues = postProcessAppli.restoreAppliData(identifier);
                    return new ReturnValues(-1, 0, "FATAL", string.Empty, null, null);
                }
            }
            // コンテナから転送されたことにして、申請データ送信（保存）に移行させる
            this.isTransfering = true;

            string baseFabFileName = applyInfoBeanList.Where(x => x.procId == this.baseProcId).Select(x => x.fabFileName).Single();
            int saveRet = F3egclXMLDataAppli_saveAppliData(identifier, string.Empty, string.Empty, true);
            if (saveRet < 0)
            {// 申請データ保存が失敗、NGの場合
                methodName = nameof(postProcessAppli.restoreAppliData);
                returnValues = postProcessAppli.restoreAppliData(identifier);
                return new ReturnValues(-1, 0, "FATAL", string.Empty, null, null);
            }
            string nextPageUrl = "mainForm.html";

            // 申請データの保存が不要な場合には申請データ保存処理を行わない。
            methodName = "AppliDataSaveNeeded";
            DalrarenAppliDataSaveOutput appliDataSave = AppliCommonUtility.IsAppliDataSaveNeeded(identifier);

            // なし以外の場合に申請データファイルを生成する。
            if (appliDataSave.fileOutput != AppliDataFileOutput.None)
            {
                methodName = "sendAppliData";
                returnValues = signatureAppli.sendAppliData(identifier, applyInfoBeanList.Select(x => x.procId).ToList(), baseFabFileName, this.DIV_SIZE, false, true);
                if (returnValues.procStatus != 0)
                {
                    StaticLogger.ErrorLine("署名後の申請データ送信に失敗しました。", "FATAL", null, null);
                    methodName = nameof(postProcessAppli.restoreAppliData);
                    returnValues = postProcessAppli.restoreAppliData(identifier);
                    return new ReturnValues(-1, 0, "FATAL", string.Empty, null, null);
                }
            }

            methodName = nameof(postProcessAppli.getApplyComplProcurement);
            returnValues = postProcessAppli.getApplyComplProcurement(identifier, nextPageUrl);
            if (returnValues.procStatus != 0)
            {
                return returnValues;
            }

            // 返却結果情報コンテナから外出しした返却結果情報ファイルを署名中作業フォルダに複製し、
            // 返却結果情報ファイルに記載された署名検証対象ファイル一覧についてコンテナから外出しした署名検証対象ファイルを署名中作業フォルダに複製する
            string resut = returnValues.others[0].ToString();

            string confFolderPath = AppliCommonUtility.getConfigFolderPath(identifier);
            methodName = "getSendingTargetFolderListJson";
            returnValues = AppliCommonUtility.getSendingTargetFolderListJson(confFolderPath, resut);
            if (returnValues.procStatus != 0)
            {
                return returnValues;
            }
            string encodeToStrJson = returnValues.others[0].ToString();

            methodName = "getSendedFileList";
            returnValues = AppliCommonUtility.getSendedFileList(confFolderPath, encodeToStrJson);
            if (returnValues.procStatus != 0)
            {
                return returnValues;
            }
            Dictionary<string, List<string>> sendFileList = new Dictionary<string, List<string>> { { identifier, (List<string>)returnValues.others[0] } };

            // コンテナから外出しした返却結果情報ファイルから、コンテナに保管されている実際に送信されているファイルの一覧情報を、
            // ファイル保存メッセージのJSONの具体的なフォーマットに変換する
            methodName = "getFilesJson";
            returnValues = AppliCommonUtility.getFilesJson(sendFileList);
            if (returnValues.procStatus != 0)
            {
                return returnValues;
            }
            string filesJson = returnValues.others[0].ToString();

            // コンテナから外出しした返却結果情報ファイルから、署名検証に用いる手続ファイルの一覧を取得し、署名済みの手続ファイルをコンテナーから取り出した上でデジタル署名対象となる手続識別子の一覧を取得する
            methodName = "F3egclCheckDigitalSign";
            returnValues = this.F3egclCheckDigitalSign(confFolderPath, resut, filesJson, identifier);
            if (returnValues.procStatus != 0)
            {
                return returnValues;
            }
            if (!((bool)returnValues.others[0]))
            {
                StaticLogger.ErrorLine("署名検証でエラーが発生しました。", "FATAL", null, null);
                methodName = nameof(postProcessAppli.restoreAppliData);
                returnValues = postProcessAppli.restoreAppliData(identifier);
                return new ReturnValues(-1, 0, "FATAL", string.Empty, new SignaturedInfoValidateException(SignaturedInfoValidateException.ErrorCode.ERR_110_003), null);
            }

            object returnValueObj = returnValues.others[1];
            StaticLogger.InfoLine("署名検証結果：" + returnValueObj);
            if (SignatureAppli.SIGN_OK.Equals(returnValueObj))
            {
                methodName = nameof(postProcessAppli.restoreAppliData);
                returnValues = postProcessAppli.restoreAppliData(identifier);
                return new ReturnValues(0, 0, string.Empty, string.Empty, null, null);
            }
            else  // 署名検証に失敗した場合は返却結果情報ファイル内から署名検証失敗の理由を取得し、今後の処理は行わず、
                  // 直ちに認証に失敗したことを理由とする異常終了のレスポンスを返却する。
            {
                string error = returnValueObj + "署名検証でエラーが発生しました。";
                StaticLogger.ErrorLine(error, "FATAL", null, null);
                methodName = nameof(postProcessAppli.restoreAppliData);
                returnValues = postProcessAppli.restoreAppliData(identifier);
                return new ReturnValues(-1, 0, "FATAL", string.Empty, new SignaturedInfoValidateException(SignaturedInfoValidateException.ErrorCode.ERR_110_003), null);
            }
        }
#endif

        /// <summary>
        /// F3egclPostProcessAppli_restoreAppliData.
        /// </summary>
        /// <param name="identifier">申請書識別ID</param>
        public ReturnValues F3egclPostProcessAppli_restoreAppliData(string identifier)
        {
            var methodName = "F3egclPostProcessAppli_restoreAppliData";

            if (string.IsNullOrEmpty(identifier))
            {
                return new ReturnValues(-1, 1007, "FATAL", "identifier:" + identifier, null, null);
            }

            PostProcessAppli postProcessAppli = new PostProcessAppli();
            methodName = nameof(postProcessAppli.restoreAppliData);
            var returnValues = postProcessAppli.restoreAppliData(identifier);

            return returnValues;
        }
        #endregion

        #region 手続き終了後の後処理系

        /// <summary>
        /// F3egclPostProcessAppli_deleteAppliData.
        /// </summary>
        /// <param name="identifierId">申請書識別ID</param>
        public ReturnValues F3egclPostProcessAppli_deleteAppliData(string identifierId, string workDeleteFlag)
        {
            var methodName = "F3egclPostProcessAppli_deleteAppliData";

            if (string.IsNullOrEmpty(identifierId))
            {
                return new ReturnValues(-1, 1007, "FATAL", "identifier:" + identifierId, null, null);
            }

            if (string.IsNullOrEmpty(workDeleteFlag))
            {
                return new ReturnValues(-1, 4001, "FATAL", "workDeleteFlag:" + workDeleteFlag, null, null);
            }

            var identifier = identifierId.Replace(ENC_EXTENSION, "");

            var isDeleteWorkData = Convert.ToBoolean(workDeleteFlag);

            PostProcessAppli postProcessAppli = new PostProcessAppli();
            if (isDeleteWorkData)
            {
                methodName = nameof(postProcessAppli.deleteWorkData);
                postProcessAppli.deleteWorkData(identifier, "0", this.webBrowser);
            }

            DeleteClientInfoManageFileClass deleteClientInfoManageFileClass = new DeleteClientInfoManageFileClass();

            methodName = nameof(deleteClientInfoManageFileClass.deleteClientInfoManageFile);
            ReturnValues returnValues = deleteClientInfoManageFileClass.deleteClientInfoManageFile(identifier, this.webBrowser);
            if (returnValues.procStatus != 0)
            {
                return returnValues;
            }

            methodName = nameof(postProcessAppli.deleteWorkData);
            returnValues = postProcessAppli.deleteWorkData(identifier, "1", this.webBrowser);

            SignatureAppli signatureAppli = new SignatureAppli();
            signatureAppli.init(this.webBrowser);
            signatureAppli.deleteCloudTempData(identifier);

            return returnValues;
        }
        #endregion

        #region 添付系
        /// <summary>
        /// 添付ファイル画面設定処理.
        /// </summary>
        /// <param name="index">添付ブロックのインデックス</param>
        /// <param name="filePath">ファイルパス</param>
        /// <returns>ReturnValues</returns>
        public ReturnValues SetAttachedFile2UI(int index, string filePath)
        {
            var methodName = "setAttachedFile2UI";
            SetAttachedFile2UIClass setAttachedFile2UIClass = new SetAttachedFile2UIClass();
            ReturnValues returnValues = setAttachedFile2UIClass.setAttachedFile2UI(index, filePath, webBrowser, this.attachDoneFileNameList);

            return returnValues;
        }

        /// <summary>
        /// open_Btn_Clickイベントメソッド.
        /// </summary>
        /// <param name="index">添付ブロックのインデックス</param>
        /// <returns>ReturnValues</returns>
        public ReturnValues AddAttachedFile_Click(int index)
        {
            var methodName = "ShowDialog";

            string filePath = string.Empty;

            string[] openFilelDialog;

            // Dialogを表示し、OKが押されたファイル情報を取得する
            if (zentaLio.shim.ShimMethods.GetSystemDialogs().OpenFiles("添付ファイルを参照", false, null, out openFilelDialog) == zentaLio.shim.UIResult.OK)
            {
                filePath = openFilelDialog[0];
            }

            // ファイルが存在かチェック
            if (!File.Exists(filePath))
            {
                return default(ReturnValues);
            }

            // 参照先のファイルへ一時的な書込みやデータの受け渡しを行うため、パーミッションを取得する。
            webBrowser.GetAccessPermission(filePath);


            SetAttachedFile2UIClass setAttachedFile2UIClass = new SetAttachedFile2UIClass();
            methodName = nameof(setAttachedFile2UIClass.setAttachedFile2UI);
            ReturnValues returnValues = setAttachedFile2UIClass.setAttachedFile2UI(index, filePath, webBrowser, this.attachDoneFileNameList);

            if (returnValues.procStatus != 0 && returnValues.logLevel.Equals("ERROR"))
            {
                this.webBrowser.InvokeScript("showNotificationDialog", new object[] { returnValues.errorInfo });
            }

            return returnValues;
        }

        /// <summary>
        /// 添付ファイル用ドラッグ&ドロップ処理.
        /// </summary>
        /// <param name="index">添付ブロックのインデックス</param>
        /// <returns>ReturnValues</returns>
        public ReturnValues AddAttachedFile_Drop(int index)
        {
            var methodName = "AddAttachedFile_Drop";

            // JSのコードを変数に格納
            string js = "getDragDropFile(" + index + ")";

            // JSの設定取得処理を実行結果を取得
            string fileData = Convert.ToString(webBrowser.InvokeScript("eval", new object[] { js }));

            string fileNameOrg = Convert.ToString(webBrowser.InvokeScript("eval", new object[] { "$('#file-upload-" + index + "').val();" }));

            if (!string.IsNullOrEmpty(fileData))
            {

                byte[] bin = Convert.FromBase64String(fileData);

                string workFolder = AppliCommonUtility.CLIENT_WORK_TEMP_FOLDER;

                if (!Directory.Exists(workFolder))
                {
                    Directory.CreateDirectory(workFolder);
                }

                workFolder = Path.Combine(workFolder, DateAndTime.Now.ToString("yyyyMMddHHmmssfffffff"));

                while (Directory.Exists(workFolder))
                {
                    Thread.Sleep(1);
                    workFolder = Path.Combine(AppliCommonUtility.CLIENT_WORK_TEMP_FOLDER, DateAndTime.Now.ToString("yyyyMMddHHmmssfffffff"));
                }

                Directory.CreateDirectory(workFolder);

                string fileName = Path.GetFileName(fileNameOrg);
                var outputPath = Path.Combine(workFolder, fileName);

                if (string.IsNullOrEmpty(fileName)
                    || !string.Equals(Path.GetDirectoryName(Path.GetFullPath(outputPath)), Path.GetFullPath(workFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), StringComparison.Ordinal))
                {
                    return new ReturnValues(-1, 4001, "FATAL", "fileName:" + fileNameOrg, null, null);
                }

                File.WriteAllBytes(outputPath, bin);

                this.dragAndDropAppli.dragEnter(index);

                methodName = nameof(DragAndDropAppli.drop);
                ReturnValues returnValues = this.dragAndDropAppli.drop(webBrowser, outputPath, this.attachDoneFileNameList);

                if (returnValues.procStatus != 0 && returnValues.logLevel.Equals("ERROR"))
                {
                    this.webBrowser.InvokeScript("showNotificationDialog", new object[] { returnValues.errorInfo });
                }

                return returnValues;
            }
            return new ReturnValues(-1, 0, "FATAL", string.Empty, new Exception(js + " の実行に失敗しました。"), null);
        }

        /// <summary>
        /// OnDropイベント.
        /// </summary>
        /// <param name="filePath">ファイルパス</param>
        /// <returns>ReturnValues</returns>
        public ReturnValues OnDrop(string filePath)
        {
            var methodName = "drop";
            ReturnValues returnValues = this.dragAndDropAppli.drop(webBrowser, filePath, this.attachDoneFileNameList);

            if (returnValues.procStatus != 0 && returnValues.logLevel.Equals("ERROR"))
            {
                this.webBrowser.InvokeScript("showNotificationDialog", new object[] { returnValues.errorInfo });
            }

            return returnValues;
        }
        #endregion

#if USES_MISSING_MEMBERS
        /// <summary>
        /// タイマーコントロール名取得処理.
        /// </summary>
        /// <param name="arriveId">到達ID</param>
        /// <returns>ReturnValues</returns>
        public ReturnValues GetArrive(string arriveId)
        {
            var methodName = "GetArrive";

            PostProcessAppli postProcessAppli = new PostProcessAppli();
            TimeoutThread tt = new TimeoutThread();

            ReturnValues returnValues = new ReturnValues(0, 0, string.Empty, string.Empty, null, null);
            ThreadStart timeout = delegate ()
            {
                tt.Timeout(arriveId);
                returnValues = postProcessAppli.getTimeoutControlName(this.webBrowser, identifier);
            };

            Thread Timeout_th = new Thread(timeout);

            try
            {
                methodName = nameof(Timeout_th.Start);

                Timeout_th.Start();

                methodName = nameof(Timeout_th.Join);

                Timeout_th.Join();
            }

            finally
            {
                if (Timeout_th.IsAlive)
                {
                    Timeout_th.Interrupt();
                }
            }

            return returnValues;
        }
#endif

    }
}
