/*
 * Prepares and drives a browser-hosted application-form session kept under a per-identifier work
 * folder, and suspends it into a saved, recorded archive. It downloads forms, pushes form XML
 * values into page fields through script calls, maps tags between form files and configuration
 * files, and zips the work folder when a session is suspended. F3egclInitAppli_initAppli fills the
 * shared fields applyInfoBeanList, exeTagMappingFlag, singlePartSignFlag and
 * dicAttachedDocFileNameStatus. F3egclInitAppli_tagMapping and F3egclFileManageAppli_SaveAndStop
 * later read those fields, so they rely on initialization having run. Procedure and form switching
 * write the page's current content to a work file and then call the tag mapping. Each public
 * method stops at the first step whose ReturnValues.procStatus is not RET_SUCCESS, and several
 * first check caller-supplied path parts with IsInsideFolder.
 */
using zentaLio.application.common;
using zentaLio.application.windsys;
using zentaLio.application.windsys.common;
using zentaLio.application.minezo;
using zentaLio.bean;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace zentaLio
{
    /// <summary>
    /// Webにてクライアント機能を利用するためのアプリケーションインターフェースクラス
    /// </summary>
    public partial class ClientApi
    {
        /// <summary>
        /// 申請書初期化処理を実行します。
        /// </summary>
        /// <param name="identifier">識別子</param>
        /// <param name="appliListStr">手続リスト（JSON文字列）</param>
        /// <param name="procType">手続き種別</param>
        /// <param name="addSignFlag">電子署名付与有無</param>
        /// <param name="controlType">制御種別</param>
        /// <param name="procId">対象手続きID</param>
        /// <param name="procFabFormFileName">対象手続に対する様式ファイル名</param>
        /// <param name="applyFormFileNameListStr">対象様式のファイル名リスト（文字列を「:::」を区切り文字とする）</param>
        /// <param name="addFormProcIdListStr">追加様式のプロセスIDリスト（文字列を「:::」を区切り文字とする）</param>
        /// <param name="deleteFormProcIdListStr">削除様式のプロセスIDリスト（文字列を「:::」を区切り文字とする）</param>
        /// <param name="applyFormProcId">対象プロセスID</param>
        /// <param name="applyFormFileName">対象表示ファイル名</param>
        public void F3egclInitAppli_initAppli(string identifier, string appliListStr, string procType, string addSignFlag, string controlType, string procId, string procFabFormFileName, string applyFormFileNameListStr, string addFormProcIdListStr, string deleteFormProcIdListStr, string applyFormProcId, string applyFormFileName)
        {
            string methodName = "F3egclInitAppli_initAppli";
            // returnValues starts as RET_FATAL, so any exit before a step succeeds leaves a
            // failure status; every step reassigns it, and the finally block below reads it.
            ReturnValues returnValues = new ReturnValues(ReturnValues.RET_FATAL, 0, string.Empty, string.Empty, null, null);
            // Convert.ToBoolean on a string accepts "true" or "false" in any letter case with
            // surrounding whitespace, returns false for null, and throws FormatException on other
            // text; because this is before the try, such an error skips the redisplay in finally.
            bool isAddSign = Convert.ToBoolean(addSignFlag);
            // Both the initial procedure's data-structure file and the form to be redisplayed must
            // resolve inside CLIENT_WORK_FOLDER at each step of identifier, procId and file name.
            // The return below is before the try, so neither the redisplay nor the work-data
            // cleanup in finally runs.
            if (!IsInsideFolder(AppliCommonUtility.CLIENT_WORK_FOLDER, identifier, procId, procFabFormFileName)
                || !IsInsideFolder(AppliCommonUtility.CLIENT_WORK_FOLDER, identifier, applyFormProcId, applyFormFileName))
            {
                returnValues = new ReturnValues(ReturnValues.RET_FATAL, 1007, "FATAL", "identifier:" + identifier, null, null);
                return;
            }
            try
            {
                // 手続リスト内容の設定
                methodName = "initAppli.setApplyList";
                // setApplyList parses the JSON procedure list; on success others[0] holds the
                // List<ApplyInfoBean> stored in applyInfoBeanList, which every later branch
                // iterates.
                InitAppli iAppli = new InitAppli();
                returnValues = iAppli.setApplyList(appliListStr);
                if (returnValues.procStatus != ReturnValues.RET_SUCCESS)
                {
                    return;
                }
                this.applyInfoBeanList = (List<ApplyInfoBean>)returnValues.others[0];
                //添付ファイル追加修正差し替え対応用 フラグ取得もし修正の場合は書類結合するように
                bool partAmendSoapFlag = Convert.ToBoolean(Convert.ToString(this.webBrowser.InvokeScript("eval", new object[] { "document.getElementsByName('partAmendSoapFlag') ? document.getElementsByName('partAmendSoapFlag')[0].value : ''" })));

                // Tag mapping is on for every procedure type except the partial-amendment code,
                // where it follows partAmendSoapFlag. Example: procType equal to the PART_AMEND
                // code with the page flag "false" disables mapping here and in
                // F3egclInitAppli_tagMapping.
                this.exeTagMappingFlag = !procType.Equals(CommonCodes.GetCode(CommonCodes.ProcTypeCode.PART_AMEND)) || partAmendSoapFlag;

                // singlePartSignFlag is true only when no entry has action type "1"; the RESTART
                // branch then gathers all attachment status under the single action-type "4"
                // procedure.
                int signCount = this.applyInfoBeanList.Where(x => x.actionType.Equals("1")).ToList().Count();
                this.singlePartSignFlag = signCount == 0;

                // The controlType blocks below are separate if statements, each entered when
                // controlType equals its code; INIT and BASIC_INFO_SET also share the tag-mapping
                // block further down.
                if (controlType.Equals(CommonCodes.GetCode(CommonCodes.ControlTypeCode.INIT)))
                {
                    // WindsysFileInfo.xml情報初期化
                    methodName = "initWorkDataClass.initWorkData";
                    InitWorkDataClass iwClass = new InitWorkDataClass();
                    // The WindsysFileInfo.xml work data is reset before any form is fetched; a
                    // failed reset returns before the download.
                    returnValues = iwClass.initWorkData();
                    if (returnValues.procStatus != ReturnValues.RET_SUCCESS)
                    {
                        return;
                    }

                    // 様式ファイルの取得
                    methodName = "downloadAppliFormClass.downloadAppliForm";
                    DownloadAppliFormClass dlfClass_ = new DownloadAppliFormClass(this.webBrowser);
                    // INIT fetches forms with both flags false; the BASIC_INFO_SET, RESTART and
                    // ADD_FORM branches use other flag combinations.
                    returnValues = dlfClass_.downloadAppliForm(identifier, false, false);
                    if (returnValues.procStatus != ReturnValues.RET_SUCCESS)
                    {
                        return;
                    }


                    // 添付様式ファイル名ステータス情報を初期化
                    this.dicAttachedDocFileNameStatus = new Dictionary<string, Dictionary<string, bool>> { };
                }

                // 添付様式ファイルを取得
                if (controlType.Equals(CommonCodes.GetCode(CommonCodes.ControlTypeCode.BASIC_INFO_SET)))
                {
                    // 様式ファイルの取得
                    methodName = "downloadAppliFormClass.downloadAppliForm";
                    DownloadAppliFormClass dlfClass_ = new DownloadAppliFormClass(this.webBrowser);
                    returnValues = dlfClass_.downloadAppliForm(identifier, true, false);
                    if (returnValues.procStatus != ReturnValues.RET_SUCCESS)
                    {
                        return;
                    }

                    // Example: identifier "A", procId "P1" and procFabFormFileName "f.xml" give
                    // WORK/A/P1/kousei_riyousha.xml as the source and WORK/A/P1/f.xml as the
                    // target of the replacement below.
                    string clientUseUserInfPath = Path.Combine(AppliCommonUtility.CLIENT_WORK_FOLDER, identifier, procId);
                    string clientUseUserInf = Path.Combine(clientUseUserInfPath, "kousei_riyousha.xml");
                    string dataStructure = Path.Combine(clientUseUserInfPath, procFabFormFileName);

                    // 構成情報ファイル内の変数記述要素の情報をデータ構造ファイルに設定する
                    methodName = "replaceConfManageContentClass.replaceConfManageContent";
                    ReplaceConfManageContentClass rcClass = new ReplaceConfManageContentClass();
                    // The configuration file's variable elements are written into the
                    // data-structure file, so this must succeed before the configuration files are
                    // deleted below.
                    returnValues = rcClass.replaceConfManageContent(clientUseUserInf, dataStructure);
                    if (returnValues.procStatus != ReturnValues.RET_SUCCESS)
                    {
                        return;
                    }

                    // 構成情報ファイルを削除
                    methodName = "deleteFile.deleteFile";
                    DeleteFileClass dFile_ = new DeleteFileClass();
                    // AllDirectories walks every depth under the identifier folder, which is
                    // itself not in the list; each subfolder holding kousei_riyousha.xml has it
                    // deleted, and the first failed delete ends initialization with that status.
                    var dirLis = Directory.GetDirectories(Path.Combine(AppliCommonUtility.CLIENT_WORK_FOLDER, identifier), "*", SearchOption.AllDirectories);
                    for (int iCnt = 0; iCnt < dirLis.Length; iCnt++)
                    {
                        // 構成情報ファイルを削除
                        string path = Path.Combine(AppliCommonUtility.CLIENT_WORK_FOLDER, identifier, dirLis[iCnt]);
                        if (System.IO.File.Exists(
                            Path.Combine(AppliCommonUtility.CLIENT_WORK_FOLDER, identifier, dirLis[iCnt], "kousei_riyousha.xml")))
                        {
                            returnValues = dFile_.deleteFile(path, "kousei_riyousha.xml");
                            if (returnValues.procStatus != ReturnValues.RET_SUCCESS)
                            {
                                return;
                            }
                        }
                    }


                }

                // 再起動の場合
                if (controlType.Equals(CommonCodes.GetCode(CommonCodes.ControlTypeCode.RESTART)))
                {
                    // Entries with action type "2" are left out of the size calculation.
                    List<ApplyInfoBean> lstApplyInfo = this.applyInfoBeanList.Where(x => !x.actionType.Equals("2")).ToList();

                    // 添付様式ファイルサイズを設定
                    methodName = "setAttachedFileSize";
                    this.setAttachedFileSize(identifier, lstApplyInfo, procId, isAddSign);

                    string partAmendProcId = string.Empty;
                    if (this.singlePartSignFlag)
                    {
                        // Single throws InvalidOperationException unless exactly one entry has
                        // action type "4"; the finally block still redisplays the form before that
                        // exception leaves the method.
                        partAmendProcId = this.applyInfoBeanList.Where(x => x.actionType.Equals("4")).Select(x => x.procId).Single();
                    }

                    // 添付様式ファイルステータス情報を初期化
                    this.dicAttachedDocFileNameStatus = new Dictionary<string, Dictionary<string, bool>> { };

                   

                    // 添付様式ファイルステータス情報を設定
                    string[] dirs = Directory.GetDirectories(Path.Combine(AppliCommonUtility.CLIENT_WORK_FOLDER, identifier));
                    // Only top-level subfolders are read, and each folder name is taken as a
                    // procId. Example: folders P1 and P2 normally give keys P1 and P2; with
                    // singlePartSignFlag set and action-type "4" procId P9, both map to P9 and
                    // their file names merge into one dictionary.
                    for (int iCnt = 0; iCnt < dirs.Length; iCnt++)
                    {
                        string procId2 = Path.GetFileName(dirs[iCnt]);
                        if (this.singlePartSignFlag)
                        {
                            procId2 = partAmendProcId;
                        }
                        // The ContainsKey guard lets several folders share one key without Add
                        // throwing.
                        if (!this.dicAttachedDocFileNameStatus.ContainsKey(procId2))
                        {
                            this.dicAttachedDocFileNameStatus.Add(procId2, new Dictionary<string, bool> { });
                        }

                        // Only the first file matching kousei*.xml is read; a folder with no match
                        // keeps the empty dictionary added above.
                        string[] files = Directory.GetFiles(dirs[iCnt], "kousei*.xml");
                        if (files.Length > 0)
                        {


                            // Each attachment entry under DataRoot/構成情報 adds its file name with
                            // status true; a name already present is left unchanged, so duplicates
                            // across folders collapse into one entry.
                            foreach (var e in XDocument.Load(files[0]).Element("DataRoot").Element("構成情報").Elements("添付書類属性情報"))
                            {
                                string fileName = e.Element("添付書類ファイル名称").Value;
                                Dictionary<string, bool> dicStatus2 = this.dicAttachedDocFileNameStatus[procId2];
                                if (!dicStatus2.ContainsKey(fileName))
                                {
                                    dicStatus2.Add(fileName, true);
                                }
                            }
                        }
                    }

                    // 署名手続の場合
                    if (!isAddSign)
                    {
                        // 様式ファイルの取得
                        methodName = "downloadAppliFormClass.downloadAppliForm";
                        DownloadAppliFormClass dlfClass2 = new DownloadAppliFormClass(this.webBrowser);
                        // Forms are fetched again with the third flag set, only when no signature
                        // is being added.
                        returnValues = dlfClass2.downloadAppliForm(identifier, false, true);
                        if (returnValues.procStatus != ReturnValues.RET_SUCCESS)
                        {
                            return;
                        }
                    }
                }
                // Tag mapping runs only for INIT or BASIC_INFO_SET, never for RESTART or ADD_FORM,
                // and only when exeTagMappingFlag allows it.
                if (controlType.Equals(CommonCodes.GetCode(CommonCodes.ControlTypeCode.INIT)) || 
                    controlType.Equals(CommonCodes.GetCode(CommonCodes.ControlTypeCode.BASIC_INFO_SET)))
                {
                    // 状態管理情報対応
                    if (exeTagMappingFlag)
                    {
                        // タグマッピング処理を実行する。
                        FileManageAppli fmClass = new FileManageAppli();

                        // sproc and dataStructure carry over between iterations, so list order
                        // matters: they hold the procId and data-structure file name of the most
                        // recent entry with action type "1" or "4", and stay empty if no such
                        // entry came first.
                        string sproc = "";
                        string dataStructure = "";
                        foreach (var item in this.applyInfoBeanList)
                        {
                            // Because the "4" test is a separate if rather than else-if, an
                            // action-type "1" entry also reaches the else branch. Traced by type:
                            // "1" records itself and is transcribed, "4" is recorded only, "3" is
                            // skipped, and any other type is transcribed with the last recorded
                            // values.
                            if ("1".Equals(item.actionType))
                            {
                                sproc = item.procId;
                                dataStructure = item.fabFileName;
                            }
                            if ("4".Equals(item.actionType))
                            {
                                sproc = item.procId;
                                dataStructure = item.fabFileName;

                            }
                            else if (!"3".Equals(item.actionType))
                            {
                                // 一部修正以外の場合
                                List<string> lstFormFileName = new List<string> { };
                                // Forms with null or empty file names are dropped before
                                // transcription.
                                foreach (var item2 in item.formInfoList)
                                {
                                    if (!String.IsNullOrEmpty(item2.formFileName))
                                    {
                                        lstFormFileName.Add(item2.formFileName);
                                    }
                                }
                                // 構成情報ファイルのタグ情報を様式ファイルの要素に転記する
                                methodName = "fileManageAppli.transcribeConfInfo";
                                // The first failed transcription ends initialization; entries
                                // after it are not processed.
                                returnValues = fmClass.transcribeConfInfo(identifier, lstFormFileName, item.procId, item.tagMappingFileName, dataStructure, sproc);
                                if (returnValues.procStatus != ReturnValues.RET_SUCCESS)
                                {
                                    return;
                                }

                            }
                           
                        }

                       
                    }
                }

                // RemoveEmptyEntries drops blanks left by doubled or trailing separators:
                // "a.xml:::b.xml:::" yields ["a.xml", "b.xml"].
                string[] separator = new string[] { ":::" };
                List<string> lstFormFileName2 = new List<string>(applyFormFileNameListStr.Split(separator, StringSplitOptions.RemoveEmptyEntries));


                // Only the emptiness of addFormProcIdListStr decides whether forms are downloaded;
                // the ids themselves are not passed. Additions and deletions can both happen in
                // one call.
                if (controlType.Equals(CommonCodes.GetCode(CommonCodes.ControlTypeCode.ADD_FORM)))
                {
                    // 追加様式ファイルの場合
                    if (!String.IsNullOrEmpty(addFormProcIdListStr))
                    {
                        // 様式ファイルの取得
                        DownloadAppliFormClass dlfClass_2 = new DownloadAppliFormClass(this.webBrowser);
                        returnValues = dlfClass_2.downloadAppliForm(identifier, false, true);
                        if (returnValues.procStatus != ReturnValues.RET_SUCCESS)
                        {
                            methodName = "downloadAppliFormClass.downloadAppliForm";
                            return;
                        }

                    }

                    // 削除様式ファイルの場合
                    if (!String.IsNullOrEmpty(deleteFormProcIdListStr))
                    {
                        // Each id goes to F3egclXMLDataAppli_deleteFormPartSign with null for the
                        // last two arguments; the first non-success stops the loop, and earlier
                        // deletions stay in place.
                        foreach (var item in this.splitStringToList(deleteFormProcIdListStr, separator, StringSplitOptions.None))
                        {
                            if (this.F3egclXMLDataAppli_deleteFormPartSign(identifier, item, null, null).procStatus != ReturnValues.RET_SUCCESS)
                            {
                                methodName = "F3egclXMLDataAppli_deleteFormPartSign";
                                return;
                            }
                        }
                    }
                }

                // Success is set only after every step of the chosen branches has passed; an
                // earlier return leaves the failing step's status or the initial RET_FATAL.
                returnValues = new ReturnValues(ReturnValues.RET_SUCCESS, 0, string.Empty, string.Empty, null, null);


            }
            finally
            {
                // The finally block runs on every exit from the try, including early returns and
                // exceptions, so once the path checks pass the target form is always redisplayed.
                var returnValues2 = this.ApplyFormXml2UI(identifier, procId,
                     applyFormProcId, applyFormFileName, isAddSign);

                // Only a status numerically below RET_SUCCESS triggers cleanup: deleteWorkData
                // removes the identifier's work data with argument "0". The display failure
                // replaces the overall status only when the main flow had succeeded, so an earlier
                // failure stays the reported cause.
                if (returnValues2.procStatus < ReturnValues.RET_SUCCESS)
                {
                    // 直後のXMLデータ表示処理に失敗した場合にworkデータ削除
                    PostProcessAppli ppAppli_ = new PostProcessAppli();
                    ppAppli_.deleteWorkData(identifier, "0", this.webBrowser);
                    if (returnValues.procStatus == ReturnValues.RET_SUCCESS)
                    {
                        returnValues = returnValues2;
                    }
                }
            }

        }

        /// <summary>
        /// 書面作成処理を実行します。
        /// </summary>
        /// <param name="identifier">識別子</param>
        /// <param name="strAttachedFileNames">添付書類ファイル名（JSON文字列）</param>
        public void F3egclInitAppli_initDocumentDetails(string identifier, string strAttachedFileNames)
        {
            string methodName = "F3egclInitAppli_initDocumentDetails";
            ReturnValues returnValues = new ReturnValues(ReturnValues.RET_FATAL, 0, string.Empty, string.Empty, null, null);

            // WindsysFileInfo.xml情報初期化
            methodName = "initWorkDataClass.initWorkData";
            InitWorkDataClass iwClass = new InitWorkDataClass();
            // The work data is reset before the page is read; a failed reset returns before
            // anything is downloaded.
            returnValues = iwClass.initWorkData();
            if (returnValues.procStatus != ReturnValues.RET_SUCCESS)
            {
                return;
            }

            // 本文書類の取得
            string valueHtml = Convert.ToString(this.webBrowser.InvokeScript("eval",
                new object[]{"var e=document.getElementsByName('strHtml'); " +
                    "(e && e.length>0 && e[0]) ? e[0].value : ''" }));
            methodName = "downloadFile";
            // The body HTML comes from the page field strHtml, and the script yields an empty
            // string when that field is missing; it is saved under KOUBUNSHO_FOLDER_NAME as
            // "kanbunsho".
            returnValues = this.downloadFile(
                KOUBUNSHO_FOLDER_NAME, valueHtml, "kanbunsho");
            if (returnValues.procStatus != ReturnValues.RET_SUCCESS)
            {
                return;
            }

            // 添付書類の取得
            string[] attachedFileNames = System.Text.Json.JsonSerializer.Deserialize<string[]>(strAttachedFileNames, (System.Text.Json.JsonSerializerOptions)null) ?? Array.Empty<string>();
            // Deserialize throws JsonException on malformed JSON, and a JSON null becomes an empty
            // array through ??; with no attachments the method ends successfully after saving the
            // body.
            if (attachedFileNames.Length == 0)
            {
                returnValues = new ReturnValues(ReturnValues.RET_SUCCESS, 0, string.Empty, string.Empty, null, null);
                return;

            }
            for (int i = 0; i < attachedFileNames.Length; i++)
            {
                // Each name must resolve inside KOUBUNSHO_FOLDER_NAME before it is used as a page
                // field name and a file name; the first name that fails ends the method with 4001
                // and keeps the files already saved.
                if (!IsInsideFolder(KOUBUNSHO_FOLDER_NAME, attachedFileNames[i]))
                {
                    returnValues = new ReturnValues(ReturnValues.RET_FATAL, 4001, "FATAL", "attachedFileName:" + attachedFileNames[i], null, null);
                    return;
                }
                // JavaScriptStringEncode escapes the name so it can sit inside the single-quoted
                // string of the eval script.
                string valueString = Convert.ToString(this.webBrowser.InvokeScript("eval",
                    new object[]{"var e=document.getElementsByName('"+ System.Web.HttpUtility.JavaScriptStringEncode(attachedFileNames[i]) + "'); "+
                    "(e && e.length>0 && e[0]) ? e[0].value : ''" }));
                methodName = "downloadFile";
                returnValues = this.downloadFile(
                    KOUBUNSHO_FOLDER_NAME, valueString, attachedFileNames[i]);
                if (returnValues.procStatus != ReturnValues.RET_SUCCESS)
                {
                    return;
                }
            }
            returnValues = new ReturnValues(ReturnValues.RET_SUCCESS, 0, string.Empty, string.Empty, null, null);
            return;
        }

        /// <summary>
        /// タグマッピング処理を実行します。
        /// </summary>
        /// <param name="identifier">識別子</param>
        /// <param name="procId">対象検証ID</param>
        /// <param name="applyFormFileName">対象検証対象ファイル名</param>
        /// <param name="tagMappingFileName">ハッシュ値検証ファイル名</param>
        public int F3egclInitAppli_tagMapping(string identifier, string procId, string applyFormFileName, string tagMappingFileName)
        {
            string methodName = "F3egclInitAppli_tagMapping";
            ReturnValues returnValues = new ReturnValues(ReturnValues.RET_FATAL, 0, string.Empty, string.Empty, null, null);

            // The path check comes before the flag test, so a bad path fails even when mapping is
            // off.
            if (!IsInsideFolder(AppliCommonUtility.CLIENT_WORK_FOLDER, identifier, procId, applyFormFileName))
            {
                returnValues = new ReturnValues(ReturnValues.RET_FATAL, 4001, "FATAL", "applyFormFileName:" + applyFormFileName, null, null);
                return returnValues.procStatus;
            }

            // タグマッピング処理を実行しない場合
            if (!this.exeTagMappingFlag)
            {
                returnValues = new ReturnValues(ReturnValues.RET_SUCCESS, 0, string.Empty, string.Empty, null, null);
                return returnValues.procStatus;
            }

            List<string> lstFormFileName = new List<string> { };
            // This reads applyInfoBeanList from initialization. Forms of action types "1" and "2"
            // are collected without the empty-name filter used at initialization. Example: entries
            // of types 1, 2 and 3 with two forms each give four names.
            foreach (var item in this.applyInfoBeanList.Where(x => x.actionType.Equals("1") || x.actionType.Equals("2")).ToList())
            {
                foreach (var item2 in item.formInfoList)
                {
                    lstFormFileName.Add(item2.formFileName);
                }
            }

            // 様式ファイルのタグ情報を構成情報ファイルの要素に転記する
            // タグ情報を構成情報ファイルに記載する

            methodName = "fileManageAppli.transcribeAppliData";
            var fmClass = new FileManageAppli();
            // The transcription's own status is returned as the method's int result, so the caller
            // sees the failing code.
            returnValues = fmClass.transcribeAppliData(identifier, lstFormFileName, procId, applyFormFileName, tagMappingFileName);
            if (returnValues.procStatus != ReturnValues.RET_SUCCESS)
            {
                return returnValues.procStatus;
            }

            returnValues = new ReturnValues(ReturnValues.RET_SUCCESS, 0, string.Empty, string.Empty, null, null);
            return returnValues.procStatus;
        }

        /// <summary>
        /// 途中保存処理を実行します。
        /// </summary>
        /// <param name="appDataName">整理番号</param>
        /// <param name="identifier">識別子</param>
        /// <param name="applyFormProcId">対象プロセスID</param>
        /// <param name="applyFormFileName">対象表示ファイル名</param>
        /// <param name="suspendInfo">中断時情報</param>
        /// <param name="keycloakId">キークロークID</param>
        /// <param name="groupId">グループID</param>
        /// <param name="groupProcName">グループ手続名</param>
        public void F3egclFileManageAppli_SaveAndStop(string appDataName, string identifier, string applyFormProcId, string applyFormFileName, string suspendInfo, string keycloakId, string groupId, string groupProcName)
        {
            string methodName = "F3egclFileManageAppli_SaveAndStop";
            ReturnValues returnValues = new ReturnValues(ReturnValues.RET_FATAL, 0, string.Empty, string.Empty, null, null);

            DeleteFileClass dfClass = new DeleteFileClass();

            // 整理番号のチェック
            if (string.IsNullOrWhiteSpace(appDataName))
            {
                // A null, empty or whitespace-only appDataName returns the literal status 1
                // instead of RET_FATAL, before any other check.
                returnValues = new ReturnValues(1, 0, string.Empty, string.Empty, null, null);
                return;
            }

            // 識別子のチェック
            if (string.IsNullOrEmpty(identifier))
            {
                // The remaining null-or-empty checks return FATAL, using 1007 for the identifier
                // and 4001 for the other arguments.
                returnValues = new ReturnValues(ReturnValues.RET_FATAL, 1007, "FATAL", "identifier:" + identifier, null, null);
                return;
            }

            // プロセスIDのチェック
            if (string.IsNullOrEmpty(applyFormProcId))
            {
                returnValues = new ReturnValues(ReturnValues.RET_FATAL, 4001, "FATAL", "applyFormProcId:" + applyFormProcId, null, null);
                return;
            }

            // 様式ファイル名のチェック
            if (string.IsNullOrEmpty(applyFormFileName))
            {
                returnValues = new ReturnValues(ReturnValues.RET_FATAL, 4001, "FATAL", "applyFormFileName:" + applyFormFileName, null, null);
                return;
            }

            // 中断時情報のチェック
            if (string.IsNullOrEmpty(suspendInfo))
            {
                returnValues = new ReturnValues(ReturnValues.RET_FATAL, 4001, "FATAL", "applyFormFileName:" + applyFormFileName, null, null);
                return;

            }

            // キークロークIDのチェック
            if (string.IsNullOrEmpty(keycloakId))
            {
                returnValues = new ReturnValues(ReturnValues.RET_FATAL, 4001, "FATAL", "keycloakId:" + keycloakId, null, null);
                return;
            }

            // The displayed form under the work folder and identifier + ".zip" under
            // CLIENT_MANAGE_SAVED_FOLDER must both resolve inside their folders; the same
            // identifier later names the zipped folder, the zip file and the folder that is
            // deleted.
            if (!IsInsideFolder(AppliCommonUtility.CLIENT_WORK_FOLDER, identifier, applyFormProcId, applyFormFileName)
                || !IsInsideFolder(AppliCommonUtility.CLIENT_MANAGE_SAVED_FOLDER, identifier + ".zip"))
            {
                returnValues = new ReturnValues(ReturnValues.RET_FATAL, 1007, "FATAL", "identifier:" + identifier, null, null);
                return;
            }

            // 出力したファイルの削除
            returnValues = this.savedAttachedFileDeleteFiles(Path.Combine(AppliCommonUtility.CLIENT_WORK_FOLDER, identifier));
            // Files previously output into the identifier's work folder are removed before the
            // page content is written and zipped.
            if (returnValues.procStatus != ReturnValues.RET_SUCCESS)
            {
                return;
            }

            // webブラウザに表示するコンテンツ情報を書き込む
            returnValues = F3egclXMLDataAppli_Disp2WorkFile(identifier, applyFormProcId, applyFormFileName, false, out methodName);
            // The page's current values are written into the work files before zipping, so the
            // archive includes what is on screen.
            if (returnValues.procStatus != ReturnValues.RET_SUCCESS)
            {
                return;
            }

            // init binds this SignatureAppli to the browser before copyAttachedFile,
            // setApplicationInfo and saveTempData use it.
            SignatureAppli signClass = new SignatureAppli();
            signClass.init(this.webBrowser);

            // 添付ファイルを総合的状態管理ファイルに登録
            methodName = "copyAttachedFile";
            // Every entry, whatever its action type, copies its attachments, each call given a
            // one-element procId list and the entry's own data-structure file name.
            foreach (var item in this.applyInfoBeanList)
            {
                List<string> procIdList = new List<string>() { item.procId };

                string fabFileName = item.fabFileName;


                // 添付ファイル領域へコピー
                returnValues = signClass.copyAttachedFile(identifier, procIdList, fabFileName);
                if (returnValues.procStatus != ReturnValues.RET_SUCCESS)
                {
                    return;
                }
            }

            // Application info is written only for the forms of entries with action type "1" or
            // "2".
            foreach (var item in this.applyInfoBeanList.Where(x => x.actionType.Equals("1") || x.actionType.Equals("2")).ToList())
            {
                foreach (var item2 in item.formInfoList)
                {
                    // 手続情報をWindsysFileInfoに記載する
                    methodName = "setApplicationInfo";
                    returnValues = signClass.setApplicationInfo(identifier, item2.formId,
                        item2.formVersion, item2.formName, item2.formFileName, item.procId, item.fabFileName);
                    if (returnValues.procStatus != ReturnValues.RET_SUCCESS)
                    {
                        return;
                    }
                }
            }

            // 様式ファイルフォルダをzip圧縮する
            string zipSrcPath = Path.Combine(AppliCommonUtility.CLIENT_WORK_FOLDER, identifier);
            // The folder WORK/identifier is zipped into the saved folder; for identifier "A" this
            // gives A.zip, and the manage-file entry below is named A.zip.enc.
            string zipSavePath = AppliCommonUtility.CLIENT_MANAGE_SAVED_FOLDER;
            string zipFileName = identifier + ".zip";

            methodName = "fileZip";
            FileZipClass fzClass_ = new FileZipClass();
            returnValues = fzClass_.fileZip(zipSrcPath, zipSavePath, zipFileName, null);
            if (returnValues.procStatus != ReturnValues.RET_SUCCESS)
            {
                return;
            }
            // 一次HDDに保存したウィンドシステムファイル一式をユーザPC上に保存する
            // 中断時保存ファイルダウンロード
            signClass.saveTempData(this.webBrowser, zipSavePath, zipFileName);

            // 中断時情報を総合的状態管理ファイルに保存する
            Dictionary<string, ReflectSuspendProcInfoBean> reflectProcInfo = new Dictionary<string, ReflectSuspendProcInfoBean>();

            // ②APから受け取った中断時保存情報をリストに格納
            string[] separator2 = new string[] { ";;;" };

            // saveTempData has already handed the zip over before suspendInfo is parsed, so a
            // malformed record returns after that download but before the manage file is updated
            // and the zip and work folder are deleted.
            methodName = "splitStringToList";
            List<string> procSuspendInfo = this.splitStringToList(suspendInfo, separator2, StringSplitOptions.None);

            if (procSuspendInfo.Count == 0)
            {

                returnValues = new ReturnValues(ReturnValues.RET_FATAL, 4001, "FATAL", "applyFormFileName:" + applyFormFileName, null, null);
                return;

            }
            // The timestamp is taken once, so every procedure in this save gets the same
            // createDate.
            DateTime totteDate = DateTime.Now;

            // 中断時情報⇒中断情報として一時保持するためのリストへ格納
            string[] separator = new string[] { ":::" };

            // Records are split on ";;;" and fields on ":::", and each record needs exactly 8
            // fields. Example: "K1:::a:::b:::c:::d:::e:::f:::g" stores key K1 with arriveId a,
            // noticeSubId b, and so on through ministRefImplFlag g.
            foreach (var item in procSuspendInfo)
            {
                List<string> suspendItem = this.splitStringToList(item, separator, StringSplitOptions.None);

                if (suspendItem.Count != 8)
                {
                    returnValues = new ReturnValues(ReturnValues.RET_FATAL, 4001, "FATAL", "procSuspendInfo:" + suspendItem, null, null);
                    return;
                }

                ReflectSuspendProcInfoBean procInfoBean = new ReflectSuspendProcInfoBean()
                {
                    arriveId = suspendItem[1],
                    noticeSubId = suspendItem[2],
                    corpoationName = suspendItem[3],
                    applicantName = suspendItem[4],
                    procName = suspendItem[5],
                    procType = suspendItem[6],
                    createDate = totteDate,
                    ministRefImplFlag = suspendItem[7],
                };
                // Dictionary.Add throws ArgumentException if two records share the same first
                // field.
                reflectProcInfo.Add(suspendItem[0], procInfoBean);
            }

            //中断した手続情報を総合的状態管理ファイルに記録する
            methodName = "editClientInfoManageFile";
            // The manage-file entry is keyed by the zip name with ".enc" appended.
            string fileName = zipFileName + ".enc";
            var editFileClass = new EditClientInfoManageFileClass();
            returnValues = editFileClass.editClientInfoManageFile(fileName, appDataName, groupId, groupProcName, reflectProcInfo, keycloakId, false, this.webBrowser);
            if (returnValues.procStatus != ReturnValues.RET_SUCCESS)
            {
                return;
            }

            // zip圧縮ファイルを削除
            methodName = "deleteFile";
            // Cleanup runs only after the record is written: the zip is deleted first, then the
            // whole work folder.
            returnValues = dfClass.deleteFile(zipSavePath, zipFileName);
            if (returnValues.procStatus != ReturnValues.RET_SUCCESS)
            {
                return;
            }

            // フォルダを削除
            methodName = "deleteFolder";
            returnValues = dfClass.deleteFolder(zipSrcPath);
            if (returnValues.procStatus != ReturnValues.RET_SUCCESS)
            {
                return;
            }

            // Access permission is released only when every step succeeded; any earlier return
            // keeps it.
            this.webBrowser.ReleaseAccessPermission();
        }

        /// <summary>
        /// XMLデータ表示処理をUIに反映を実行します。
        /// </summary>
        /// <param name="xmlDoc">XMLドキュメント</param>
        /// <param name="mappingXMLDoc">マッピング済みXMLドキュメント</param>
        /// <param name="structureXMLDoc">データ構造ファイル</param>
        /// <param name="repeatXMLDoc">繰返し構造ファイル</param>
        public void F3egclXMLDataAppli_setXMLFormInfo(string xmlDoc, string mappingXMLDoc, string structureXMLDoc, string repeatXMLDoc)
        {
            // All the item queries below read from the documents this one instance loads.
            XMLDataAppli xmlClass_ = new XMLDataAppli();
            string methodName = "setXMLFormInfo";

            // 戻り値の情報を初期化
            ReturnValues returnValues = xmlClass_.setXMLFormInfo(xmlDoc, mappingXMLDoc, structureXMLDoc, repeatXMLDoc);
            // A load failure returns before dispFormDefinition is replaced, so it keeps the
            // definition it held before; once set, it stays even if a later display step fails.
            if (returnValues.procStatus != ReturnValues.RET_SUCCESS)
            {
                return;
            }
            // 表示中の様式の定義（画面の入力値を作業ファイルに書き戻すときに使う）
            dispFormDefinition = (mappingXMLDoc, structureXMLDoc, repeatXMLDoc);
            string itemName = "";
            string repeatItemName = "";
            string itemValue = "";

            methodName = "getItemCount";
            returnValues = xmlClass_.getItemCount();
            if (returnValues.procStatus != ReturnValues.RET_SUCCESS)
            {
                return;
            }
            int itemCount = (int)returnValues.others[0];


            int repeatCount = 0;
            int repeatItemCount = 0;

            // Items are addressed by index from 0 to itemCount - 1; each is either a plain item
            // sent with F3egclSetValueForXml or a repeat group.
            for (int i = 0; i < itemCount; i++)
            {

                methodName = "getItemName";
                returnValues = xmlClass_.getItemName(i);
                if (returnValues.procStatus != ReturnValues.RET_SUCCESS)
                {
                    return;
                }
                itemName = (String)returnValues.others[0];

                methodName = "isRepeatItem";
                returnValues = xmlClass_.isRepeatItem(i);
                if (returnValues.procStatus != ReturnValues.RET_SUCCESS)
                {
                    return;
                }
                if (!((bool)returnValues.others[0]))
                {
                    // 繰り返しタグが存在しない
                    methodName = "getItemValue";
                    returnValues = xmlClass_.getItemValue(i);
                    if (returnValues.procStatus != ReturnValues.RET_SUCCESS)
                    {
                        return;
                    }
                    itemValue = (String)returnValues.others[0];
                    // Null values become empty strings, so the page field is cleared rather than
                    // given null.
                    if (itemValue == null)
                    {

                        itemValue = "";

                    }

                    // 繰り返しなし要素に値を設定する
                    methodName = "invoke:F3egclSetValueForXml";
                    returnValues = webBrowser.InvokeScriptWithErrorHandling("F3egclSetValueForXml", new object[] { itemName, itemValue });
                    if (returnValues.procStatus != ReturnValues.RET_SUCCESS)
                    {
                        return;
                    }
                }
                else
                {
                    // 繰り返しタグは存在する
                    methodName = "getRepeatCount";
                    returnValues = xmlClass_.getRepeatCount(i);
                    if (returnValues.procStatus != ReturnValues.RET_SUCCESS)
                    {
                        return;
                    }
                    repeatCount = (int)returnValues.others[0];

                    // 繰り返し要素の件数分の要素を確保する
                    methodName = "invoke:F3egclGrpLength";

                    // Rows are only added, never removed: starting from the page's current row
                    // count, F3egclGrpAddRow runs until repeatCount is reached. Example: 1
                    // existing row and repeatCount 3 gives two additions; 4 existing rows and
                    // repeatCount 2 gives none.
                    for (int j = Convert.ToInt32(webBrowser.InvokeScript("F3egclGrpLength", new object[] { itemName })); j < repeatCount; j++)
                    {
                        returnValues = webBrowser.InvokeScriptWithErrorHandling("F3egclGrpAddRow", new object[] { itemName });
                        if (returnValues.procStatus != ReturnValues.RET_SUCCESS)
                        {
                            return;
                        }
                    }

                    // 要素を設定するためにrow管理番号リストを取得
                    methodName = "invoke:F3egclGrpGetRepeatIdxList";
                    // The script returns the page's row management numbers, and the cast below
                    // needs that result to arrive as an object array.
                    object repeatIdxList = webBrowser.InvokeScript("F3egclGrpGetRepeatIdxList", new object[] { itemName });

                    // 一次元配列に置き換える
                    object[] row = new object[((object[])repeatIdxList).Length];
                    // The copy lets index k pick the page row for the k-th repeat value.
                    for (int k = 0; k < row.Length; k++)
                    {
                        row[k] = ((object[])repeatIdxList)[k];
                    }

                    // 繰り返し要素の項目数を取得する
                    methodName = "getRepeatItemCount";
                    returnValues = xmlClass_.getRepeatItemCount(i);
                    if (returnValues.procStatus != ReturnValues.RET_SUCCESS)
                    {
                        return;
                    }
                    repeatItemCount = (int)returnValues.others[0];


                    // Values are set one repeat item at a time: for each item j, every row k below
                    // repeatCount gets value (i, j, k) on page row row[k]. Rows the page kept
                    // beyond repeatCount are not written.
                    for (int j = 0; j < repeatItemCount; j++)
                    {
                        methodName = "getRepeatItemName";
                        returnValues = xmlClass_.getRepeatItemName(i, j);
                        if (returnValues.procStatus != ReturnValues.RET_SUCCESS)
                        {
                            return;
                        }
                        repeatItemName = (String)returnValues.others[0];
                        for (int k = 0; k < repeatCount; k++)
                        {
                            methodName = "getRepeatItemValue";
                            returnValues = xmlClass_.getRepeatItemValue(i, j, k);
                            if (returnValues.procStatus != ReturnValues.RET_SUCCESS)
                            {
                                return;
                            }
                            itemValue = (String)returnValues.others[0];
                            if (itemValue == null)
                            {
                                itemValue = "";
                            }

                            // 繰り返し要素に値を設定する
                            methodName = "invoke:F3egclSetValueForXml2";
                            returnValues = webBrowser.InvokeScriptWithErrorHandling("F3egclSetValueForXml2", new object[] { repeatItemName, itemValue, row[k] });
                            if (returnValues.procStatus != ReturnValues.RET_SUCCESS)
                            {
                                return;
                            }
                        }
                    }
                }
            }

            // データ構造ファイルより要素を取得し、自動記入定義に必要なデータ構造するのに実行します。
            methodName = "invoke:F3egclSetDataStructure";
            // The data-structure document from getHexXMLDoc goes to F3egclSetDataStructure only
            // after all values are on the page; a failure here leaves those values set.
            returnValues = xmlClass_.getHexXMLDoc();
            if (returnValues.procStatus != ReturnValues.RET_SUCCESS)
            {
                return;
            }
            Object strHexXMLDoc = returnValues.others[0];
            returnValues = webBrowser.InvokeScriptWithErrorHandling("F3egclSetDataStructure", new object[] { strHexXMLDoc });
            if (returnValues.procStatus != ReturnValues.RET_SUCCESS)
            {
                return;
            }

            returnValues = new ReturnValues(ReturnValues.RET_SUCCESS, 0, string.Empty, string.Empty, null, null);
        }

        /// <summary>
        /// 手続切り替え処理を実行します。
        /// </summary>
        /// <param name="identifier">識別子</param>
        /// <param name="applyFormProcId">対象検証ID</param>
        /// <param name="applyFormFileName">対象検証対象ファイル名</param>
        /// <param name="tagMappingFileName">ハッシュ値検証ファイル名</param>
        public void F3egclXMLDataAppli_changeProc(string identifier, string applyFormProcId, string applyFormFileName, string tagMappingFileName)
        {
            string methodName = "F3egclXMLDataAppli_changeProc";
            ReturnValues returnValues;
            // The checks run in order: identifier (1007), process ID and file name (4001), then
            // path containment (4001).
            if (string.IsNullOrEmpty(identifier))
            {
                returnValues = new ReturnValues(ReturnValues.RET_FATAL, 1007, "FATAL", "identifier:" + identifier, null, null);
                return;
            }
            if (string.IsNullOrEmpty(applyFormProcId))
            {
                returnValues = new ReturnValues(ReturnValues.RET_FATAL, 4001, "FATAL", "applyFormProcId:" + applyFormProcId, null, null);
                return;
            }
            if (string.IsNullOrEmpty(applyFormFileName))
            {
                returnValues = new ReturnValues(ReturnValues.RET_FATAL, 4001, "FATAL", "applyFormFileName:" + applyFormFileName, null, null);
                return;
            }
            if (!IsInsideFolder(AppliCommonUtility.CLIENT_WORK_FOLDER, identifier, applyFormProcId, applyFormFileName))
            {
                returnValues = new ReturnValues(ReturnValues.RET_FATAL, 4001, "FATAL", "applyFormFileName:" + applyFormFileName, null, null);
                return;
            }

            // webブラウザに表示するコンテンツ情報を書き込む
            returnValues = F3egclXMLDataAppli_Disp2WorkFile(identifier, applyFormProcId, applyFormFileName, false, out methodName);
            if (returnValues.procStatus != ReturnValues.RET_SUCCESS)
            {
                return;
            }

            // タグマッピング処理を実行する。
            methodName = "F3egclInitAppli_tagMapping";
            // Mapping runs only after the page content has been written successfully; its int
            // status is compared directly with RET_SUCCESS.
            if (F3egclInitAppli_tagMapping(identifier, applyFormProcId, applyFormFileName, tagMappingFileName) != ReturnValues.RET_SUCCESS)
            {
                return;
            }

            returnValues = new ReturnValues(ReturnValues.RET_SUCCESS, 0, string.Empty, string.Empty, null, null);
            return;
        }


        /// <summary>
        /// フォーム切り替え処理を実行します。
        /// </summary>
        /// <param name="identifier">識別子</param>
        /// <param name="formProcId">対象検証ID</param>
        /// <param name="formFileName">対象検証対象ファイル名</param>
        /// <param name="tagMappingFileName">ハッシュ値検証ファイル名</param>
        public void F3egclXMLDataAppli_changeForm(string identifier, string formProcId, string formFileName, string tagMappingFileName)
        {
            string methodName = "F3egclXMLDataAppli_changeForm";
            ReturnValues returnValues;
            // The same validation, write and mapping sequence as F3egclXMLDataAppli_changeProc
            // runs here, with formProcId and formFileName in place of the apply-form arguments.
            if (string.IsNullOrEmpty(identifier))
            {
                returnValues = new ReturnValues(ReturnValues.RET_FATAL, 1007, "FATAL", "identifier:" + identifier, null, null);
                return;
            }
            if (string.IsNullOrEmpty(formProcId))
            {
                returnValues = new ReturnValues(ReturnValues.RET_FATAL, 4001, "FATAL", "formProcId:" + formProcId, null, null);
                return;
            }
            if (string.IsNullOrEmpty(formFileName))
            {
                returnValues = new ReturnValues(ReturnValues.RET_FATAL, 4001, "FATAL", "formFileName:" + formFileName, null, null);
                return;
            }

            if (!IsInsideFolder(AppliCommonUtility.CLIENT_WORK_FOLDER, identifier, formProcId, formFileName))
            {
                returnValues = new ReturnValues(ReturnValues.RET_FATAL, 4001, "FATAL", "formFileName:" + formFileName, null, null);
                return;
            }

            // webブラウザに表示するコンテンツ情報を書き込む
            returnValues = F3egclXMLDataAppli_Disp2WorkFile(identifier, formProcId, formFileName, false, out methodName);
            if (returnValues.procStatus != ReturnValues.RET_SUCCESS)
            {
                return;
            }

            // タグマッピング処理を実行する。
            methodName = "F3egclInitAppli_tagMapping";
            // Mapping is skipped entirely when the write above fails.
            if (F3egclInitAppli_tagMapping(identifier, formProcId, formFileName, tagMappingFileName) != ReturnValues.RET_SUCCESS)
            {
                return;
            }

            returnValues = new ReturnValues(ReturnValues.RET_SUCCESS, 0, string.Empty, string.Empty, null, null);
            return;
        }

        /// <summary>
        /// 指定フォルダ配下に順に連結したパスが、すべて当該フォルダ内に収まるか判定します。
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, params string[] names)
        {
            // A null or empty baseFolder resolves against the current directory, and GetFullPath
            // also resolves "." and ".." segments.
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            // The trailing separator keeps a sibling such as C:\work2 from passing as inside
            // C:\work; the base itself lacks that separator, so a part that resolves exactly to
            // the base fails.
            string prefix = basePath.EndsWith(Path.DirectorySeparatorChar) ? basePath : basePath + Path.DirectorySeparatorChar;
            string current = basePath;
            // Parts are applied cumulatively, and every intermediate path is checked, not just the
            // last. Example with base C:\work: "A", "P1", "f.xml" passes each step, while "A",
            // "..", "A" fails at the second step even though the end path would be inside. A
            // rooted part replaces the current path in Combine and passes only if it lies under
            // the base.
            foreach (string name in names)
            {
                // Null or empty parts add no segment; with no parts left the method returns true.
                if (string.IsNullOrEmpty(name))
                {
                    continue;
                }
                current = Path.GetFullPath(Path.Combine(current, name));
                // Ordinal comparison is case-sensitive, so a path that differs from the base only
                // in letter case is rejected.
                if (!current.StartsWith(prefix, StringComparison.Ordinal))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
