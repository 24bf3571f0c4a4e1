using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using zentaLio.application.common;
using zentaLio.application.windsys;
using System.Text;
using System.Runtime.CompilerServices;
using zentaLio.bean;
using System.Xml;
using zentaLio.application.windsys.common;
using zentaLio.application.minezo;
using System.Linq;
using System.Text.RegularExpressions;

namespace zentaLio
{
    /// <summary>
    /// commonApiのAPIを定義するクラス
    /// </summary>
    public partial class ClientApi
    {
        #region 処理定義

        /// <summary>
        /// ApplyImplForm.jsの自動保存処理のインターバル処理で呼出される「部分署名グループ申請のフォーム削除処理」のAPIです。
        /// また、formComplete.jsonの処理で利用しています。
        /// </summary>
        /// <param name="identifier">セッションID</param>
        /// <param name="applyFormProcId">「フォーム削除」処理を実施しフォーム選択角丸画面に遷移いただく際に、遷移ボタンにセットしたprocId属性値（手続き処理ID）を設定します。</param>
        /// <param name="applyFormFileName">「フォーム削除」処理を実施しフォーム選択角丸画面に遷移いただく際に、遷移ボタンにセットしたform-param属性値（遷移するフォームのファイル名）を設定します。</param>
        /// <param name="deleteFormProcId">削除対象のformのprocIdを設定します。</param>
        /// <param name="deleteFormFileName">削除対象のformのファイル名を設定します。</param>
        /// <param name="addCopiedFormFlag">フォーム複製追加フラグを設定します。「true」固定です。</param>
        public ReturnValues F3egclXMLDataAppli_deleteFormPartSignGroup(string identifier,
            string applyFormProcId,
            string applyFormFileName,
            string deleteFormProcId,
            string deleteFormFileName,
            string addCopiedFormFlag)
        {
            //署名グループ開封時、申請入力画面遷移前からCLIENT_WORK_IMPL_PATHにファイルを残しているのでそのファイルを削除
            var output = new ReturnValues();
            // Here methodName is the class member, not a parameter; it is reassigned before each
            // later step and is also filled through the out argument of
            // F3egclXMLDataAppli_Disp2WorkFile.
            methodName = "F3egclXMLDataAppli_deleteFormPartSignGroup";
            //セッションＩＤチェック
            if (string.IsNullOrEmpty(identifier))
            {
                //セッションＩＤ異常時
                output = new ReturnValues(-1, DalraRenErrorCode.FORM_ERROR_DIC1007, "FATAL", "identifier:" + identifier, null, null);
                return output;
            }

            //＜引数チェック＞
            if (string.IsNullOrEmpty(applyFormProcId))
            {
                //引数異常時
                output = new ReturnValues(-1, DalraRenErrorCode.FORM_ERROR_DIC4001, "FATAL", "applyFormProcId:" + applyFormProcId, null, null);
                // An empty or null session ID is reported with FORM_ERROR_DIC1007, while each
                // empty argument gets FORM_ERROR_DIC4001 with the argument name in the detail
                // text; the checks stop at the first failure.
                return output;
            }
            if (string.IsNullOrEmpty(applyFormFileName))
            {
                //引数異常時
                output = new ReturnValues(-1, DalraRenErrorCode.FORM_ERROR_DIC4001, "FATAL", "applyFormFileName:" + applyFormFileName, null, null);
                return output;
            }
            if (string.IsNullOrEmpty(deleteFormProcId))
            {
                //引数異常時
                output = new ReturnValues(-1, DalraRenErrorCode.FORM_ERROR_DIC4001, "FATAL", "deleteFormProcId:" + deleteFormProcId, null, null);
                return output;
            }
            if (string.IsNullOrEmpty(deleteFormFileName))
            {
                //引数異常時
                output = new ReturnValues(-1, DalraRenErrorCode.FORM_ERROR_DIC4001, "FATAL", "deleteFileName:" + deleteFormFileName, null, null);
                return output;
            }
            if (string.IsNullOrEmpty(addCopiedFormFlag))
            {
                //引数異常時
                output = new ReturnValues(-1, DalraRenErrorCode.FORM_ERROR_DIC4001, "FATAL", "addCopiedFormFlag:" + addCopiedFormFlag, null, null);
                return output;
            }
            //複製フラグはここでは使用しない。
            _ = Convert.ToBoolean(addCopiedFormFlag);

            //処理パターン１	「保存」ボタン	⇒	フォーム削除	⇒	フォームの選択	⇒	表示(保存用)	⇒	申請入力	⇒	データ保存

            //※ここでは、メモリにある申請データからプロセス情報を取得するため
            //、「取得対象ファイルのメモリ作成」⇒「取得したいファイルの申請データをメモリ初期化(F3egclXMLDataAppli_Disp2WorkFile)」の処理を行っています。
            // 取得対象ファイルのメモリ作成
            output = this.F3egclXMLDataAppli_Disp2WorkFile(identifier,
            applyFormProcId, applyFormFileName, false, out methodName);
            // Convert.ToBoolean above discards its value but throws FormatException for any text
            // other than true or false (case-insensitive), so a bad flag ends in an exception
            // rather than a -1 result. The bean lookup below runs only after the work-file
            // preparation returns status 0.
            if (output.procStatus != 0) { return output; }

            // 削除するフォームのメモリ情報を取得する（基となるフォームのプロセス情報取得）
            methodName = $"{nameof(AppliCommonUtility)}.{nameof(AppliCommonUtility.getProcFolderPath)}";
            // Single throws InvalidOperationException when no bean, or more than one, has
            // deleteFormProcId, so the form to delete must appear exactly once in
            // applyInfoBeanList.
            var procInfo = this.applyInfoBeanList
                .Where(x => x.procId.Equals(deleteFormProcId))
                .Single();

            // 作業中の申請フォルダにあるファイルを削除する
            var deleteFile = new zentaLio.application.windsys.DeleteFileClass();

            methodName = "deleteFile";
            // The file is removed from the proc folder derived from the session ID and the bean's
            // normalOrSendProcId; the method's final result is the one returned by
            // delApplicationInfo below.
            output = deleteFile.deleteFile(AppliCommonUtility.getProcFolderPath(identifier, procInfo.normalOrSendProcId), deleteFormFileName);
            methodName = "delApplicationInfo";
            // sendProcId is read from the same bean as procInfo, so the last two arguments of
            // delApplicationInfo carry the same normalOrSendProcId; Single again requires exactly
            // one match.
            var sendProcId = this.applyInfoBeanList.Where(a => a.procId.Equals(deleteFormProcId))
                .Select(a => a.normalOrSendProcId)
                .Single();
            output = new zentaLio.application.windsys.SignatureAppli().delApplicationInfo(identifier, deleteFormFileName, procInfo.normalOrSendProcId, sendProcId);


            return output;

        }



        /// <summary>
        /// 申請データを保存し、一時中断を行います。
        /// </summary> 
        /// <param name="identifier">セッションID</param>
        /// <param name="appDataName">グループ申請データのファイル名(拡張子なし)</param>
        /// <param name="applyFormProcId">保存をするフォーム選択画面にセットされたprocId</param>
        /// <param name="applyFormFileName">保存をするフォーム選択画面にセットされたform-param</param>
        /// <param name="suspendInfo"> グループ提出告示処理情報</param>
        /// <param name="keycloakId"> ユーザID</param>
        /// <param name="groupId"> グループID</param>
        /// <param name="groupProcName"> グループ手続名</param>
        /// <returns>戻り値は「0」:正常終了、「-1」:異常終了です。</returns>
        /// <remarks>戻り値は「0」:正常終了、「-1」:異常終了です。</remarks>
        public ReturnValues saveandstop(string identifier,
            string appDataName,
            string applyFormProcId,
            string applyFormFileName,
            string suspendInfo,
            string keycloakId,
            string groupId,
            string groupProcName,
            out string methodName)
        {
            // methodName is an out parameter here; it starts as the API name and is overwritten
            // before each step.
            methodName = "F3egclFileManageAppli_SaveAndStopPartSignGroup";
            var output = new ReturnValues();
            DeleteFileClass deleteFile = new DeleteFileClass();
            if (string.IsNullOrWhiteSpace(appDataName))
            {
                // A blank or whitespace-only appDataName ends the call before any other check with
                // a result built from 1 and no error code, so nothing is saved and the work folder
                // is left untouched.
                output = new ReturnValues(1, 0, string.Empty, string.Empty, null, null);
                return output;
            }
            //セッションＩＤチェック
            if (string.IsNullOrEmpty(identifier))
            {
                //セッションＩＤ異常時
                output = new ReturnValues(-1, DalraRenErrorCode.FORM_ERROR_DIC1007, "FATAL", "identifier:" + identifier, null, null);
                return output;
            }

            //＜引数チェック＞
            if (string.IsNullOrEmpty(applyFormProcId))
            {
                //引数異常時
                output = new ReturnValues(-1, DalraRenErrorCode.FORM_ERROR_DIC4001, "FATAL", "applyFormProcId:" + applyFormProcId, null, null);
                return output;
            }
            if (string.IsNullOrEmpty(applyFormFileName))
            {
                //引数異常時
                output = new ReturnValues(-1, DalraRenErrorCode.FORM_ERROR_DIC4001, "FATAL", "applyFormFileName:" + applyFormFileName, null, null);
                return output;
            }
            if (string.IsNullOrEmpty(suspendInfo))
            {
                //引数異常時
                output = new ReturnValues(-1, DalraRenErrorCode.FORM_ERROR_DIC4001, "FATAL", "suspendInfo:" + suspendInfo, null, null);
                return output;
            }
            if (string.IsNullOrEmpty(keycloakId))
            {
                //引数異常時
                output = new ReturnValues(-1, DalraRenErrorCode.FORM_ERROR_DIC4001, "FATAL", "keycloakId:" + keycloakId, null, null);
                return output;
            }

            //保存済データがあった場合の削除処理
            output = this.savedAttachedFileDeleteFiles(Path.Combine(AppliCommonUtility.CLIENT_WORK_FOLDER, identifier));
            // Saved attachment data under the session work folder is cleared first; a nonzero
            // status aborts before the forms are prepared again.
            if (output.procStatus != 0)
            {
                return output;
            }

            //処理パターン１	「保存」ボタン	⇒	フォーム削除	⇒	フォームの選択	⇒	表示(保存用)	⇒	申請入力	⇒	データ保存
            //※ここでは、メモリにある申請データからプロセス情報を取得するため
            //、「取得対象ファイルのメモリ作成」⇒「取得したいファイルの申請データをメモリ初期化(F3egclXMLDataAppli_Disp2WorkFile)」の処理を行っています。
            // 取得対象ファイルのメモリ作成
            output = this.F3egclXMLDataAppli_Disp2WorkFile(identifier,
            applyFormProcId, applyFormFileName, false, out methodName);
            // applyInfoBeanList is read by the loops below only after this preparation succeeds.
            if (output.procStatus != 0) { return output; }

            #region 保存
            //一時保存を取得
            var signature = new SignatureAppli();
            // One SignatureAppli, initialised with the browser, is reused for every attachment
            // copy, every application-info update and the temp-data save.
            signature.init(this.webBrowser);
            methodName = "copyAttachedFile";


            //添付ファイルのコピー
            foreach (ApplyInfoBean applyInfoBean in this.applyInfoBeanList)
            {
                // Attachments are copied for every bean, one proc ID per call, each paired with
                // that bean's fabFileName; the first failure stops the whole save.
                List<string> procIdList = new List<string>() { applyInfoBean.normalOrSendProcId };
                string fabFileName = applyInfoBean.fabFileName;
                output = signature.copyAttachedFile(identifier, procIdList, fabFileName);
                if (output.procStatus != 0)
                {
                    return output;
                }
            }

            //コピーしたフォームの申請情報のアップデート
            foreach (ApplyInfoBean applyInfoBean in this.applyInfoBeanList.Where(x => x.actionType.Equals("1") || x.actionType.Equals("2")).ToList())
            {
                // Only beans whose actionType is "1" or "2" have their form information rewritten,
                // one setApplicationInfo call per FormInfoBean; ToList fixes the filtered set
                // before any call runs.
                foreach (FormInfoBean formInfo in applyInfoBean.formInfoList)
                {
                    methodName = "setApplicationInfo";
                    output = signature.setApplicationInfo(identifier, formInfo.formId, formInfo.formVersion, formInfo.formName, formInfo.formFileName,
                                                            applyInfoBean.normalOrSendProcId, applyInfoBean.fabFileName);
                    if (output.procStatus != 0)
                    {
                        return output;
                    }
                }
            }

            //データをファイル化（圧縮）し、zipファイル化
            var workFolderPath = Path.Combine(AppliCommonUtility.CLIENT_WORK_FOLDER, identifier);
            var dirPath = AppliCommonUtility.CLIENT_MANAGE_SAVED_FOLDER;
            // With identifier "abc" the archive is abc.zip in CLIENT_MANAGE_SAVED_FOLDER, built
            // from the whole session work folder.
            var zipFileName = identifier + ".zip";

            methodName = "fileZip";
            var fileZip = new zentaLio.application.windsys.FileZipClass();
            output = fileZip.fileZip(workFolderPath, dirPath, zipFileName, null);
            if (output.procStatus != 0)
            {
                return output;
            }


            //申請データ 保存処理
            signature.saveTempData(this.webBrowser, dirPath, zipFileName);

            // ■グループ提出告示処理情報を結合
            Dictionary<string, ReflectSuspendProcInfoBean> procSuspendInfoDic = new Dictionary<string, ReflectSuspendProcInfoBean>();
            // suspendInfo holds one entry per proc separated by ";;;", and each entry holds nine
            // ":::" fields: field 0 is the dictionary key and fields 1 to 8 become arriveId,
            // noticeSubId, corpoationName, applicantName, procName, procType, ministRefImplFlag
            // and sendProcId.
            string[] splitComma = new string[] { ";;;" };

            // Split「;;;」
            methodName = "splitStringToList";
            List<string> procSuspendInfoList = splitStringToList(suspendInfo, splitComma, StringSplitOptions.None);
            // If splitStringToList yields no entries the save reports FORM_ERROR_DIC4001, by which
            // point the zip has already been written and handed to saveTempData.
            if (procSuspendInfoList.Count == 0)
            {
                output = new ReturnValues(-1, DalraRenErrorCode.FORM_ERROR_DIC4001, "FATAL", "applyFormFileName:" + applyFormFileName, null, null);
                return output;
            }

            // 作成日時
            DateTime createDateTime = System.DateTime.Now;

            // Split「:::」
            string[] splitColon = new string[] { ":::" };
            // For example "P1:::A:::N:::C:::AP:::PN:::PT:::0:::S1" becomes key P1 with arriveId A,
            // ministRefImplFlag 0 and sendProcId S1; every bean gets the same createDateTime,
            // taken once before the loop.
            foreach (string value in procSuspendInfoList)
            {
                List<string> procSuspendList = splitStringToList(value, splitColon, StringSplitOptions.None);

                // procIdに対してデータは９件
                if (procSuspendList.Count != 9)
                {
                    // Any entry with other than nine fields aborts the whole save with
                    // FORM_ERROR_DIC4001.
                    output = new ReturnValues(-1, DalraRenErrorCode.FORM_ERROR_DIC4001, "FATAL", "procSuspendInfo:" + procSuspendList, null, null);
                    return output;
                }

                // Dictionaryに格納
                ReflectSuspendProcInfoBean procSuspendInfo = new ReflectSuspendProcInfoBean();
                procSuspendInfo.arriveId = procSuspendList[1];
                procSuspendInfo.noticeSubId = procSuspendList[2];
                procSuspendInfo.corpoationName = procSuspendList[3];
                procSuspendInfo.applicantName = procSuspendList[4];
                procSuspendInfo.procName = procSuspendList[5];
                procSuspendInfo.procType = procSuspendList[6];
                procSuspendInfo.createDate = createDateTime;
                procSuspendInfo.ministRefImplFlag = procSuspendList[7];
                procSuspendInfo.sendProcId = procSuspendList[8];

                // Dictionary.Add throws ArgumentException if two entries share the same field 0,
                // so each key may appear only once in suspendInfo.
                procSuspendInfoDic.Add(procSuspendList[0], procSuspendInfo);
            }

            // The name recorded in the manage file is the zip name plus ".enc", e.g. abc.zip.enc;
            // importAppliDataGroup later strips ".enc" to find the zip and matches suspend records
            // against this same form of name.
            string zipFileName_enc = zipFileName + ".enc";
            methodName = "editClientInfoManageFile";
            var editClientInfoManageFileClass = new EditClientInfoManageFileClass();
            // The manage file entry ties the archive to appDataName, groupId, groupProcName, the
            // parsed suspend info and keycloakId; a failure here returns before the work folder is
            // removed.
            output = editClientInfoManageFileClass.editClientInfoManageFile(zipFileName_enc, appDataName, groupId, groupProcName, procSuspendInfoDic, keycloakId, true, this.webBrowser); ;
            if (output.procStatus != 0)
            {
                return output;
            }
            #endregion


            // 作業中の申請フォルダにあるファイルを削除する
            methodName = "deleteFolder";
            // The session work folder is deleted last, only after the archive and its manage entry
            // exist, and the method returns this deletion's result.
            output = deleteFile.deleteFolder(workFolderPath);
            _ = output.procStatus; ;
            return output;
        }


        /// <summary>
        /// 申請データ一時保存ファイルを読み込みます。
        /// </summary>
        /// <param name="identifier">セッションID</param>
        public ReturnValues importAppliDataGroup(string fileName, string procType, string groupId, string noticeSubId, string keycloakId, out string methodName)
        {
            methodName = "F3egclFileManageAppli_importAppliData";

            // tempフォルダのデータのファイルパス
            string saveXmlFile = string.Empty;

            // The finally block runs on every return path and also when an exception escapes,
            // removing the decrypted zip and the file at CLIENT_MANAGE_FILE_PATH.
            try
            {
                //セッションＩＤチェック
                if (string.IsNullOrEmpty(fileName))
                {
                    //セッションＩＤ異常時
                    return new ReturnValues(-1, DalraRenErrorCode.FORM_ERROR_DIC1007, "FATAL", "fileName:" + fileName, null, null);
                }
                var initWorkDataClass = new zentaLio.application.windsys.InitWorkDataClass();

                // ワーキングフォルダの初期化
                methodName = "initWorkData";
                // The working data is initialised first; a failure returns before the temp data is
                // loaded or decrypted.
                var output = initWorkDataClass.initWorkData();
                if (output.procStatus != 0)
                {
                    return output;
                }

                //一時保存を取得
                var managementFileManageAppli = new FileManageAppli();

                // The decrypt step below then expects a file named fileName inside
                // CLIENT_MANAGE_SAVED_FOLDER.
                managementFileManageAppli.loadCloudTempData(this.webBrowser, fileName);

                var dirPath = AppliCommonUtility.CLIENT_MANAGE_SAVED_FOLDER;

                // fileName (TEMP/ID.zipを復号化する)
                var dataEncryptoClass = new DataEncryptoClass();
                methodName = "dataDecrypto";
                // Replace drops every ".enc" occurrence, so abc.zip.enc becomes abc.zip;
                // saveXmlFile is set from that name so the finally block deletes the decrypted zip
                // even if a later step fails.
                var zipFile = fileName.Replace(".enc", "");
                saveXmlFile = Path.Combine(dirPath, zipFile);
                output = dataEncryptoClass.dataDecrypto(Path.Combine(dirPath, fileName)); // TEMPフォルダにある暗号化したZipファイルが指定したフローダに復号化して、拡張子zipで出力する
                if (output.procStatus != 0)
                {
                    return output;
                }

                methodName = "importAppliData";
                output = managementFileManageAppli.importAppliData("kousei.xml", dirPath, zipFile, null); // TEMPフォルダにある束ねられたzipファイルを解凍して、kousei.xmlファイルを読み込みます

                // Any import failure is turned into status 1 while the rest of the returned values
                // are kept. On success others[0] is the procId-to-file-name dictionary and
                // others[1] the folder name, both taken before output is reused.
                if (output.procStatus != 0)
                {
                    // メッセージ改変
                    output.procStatus = 1;

                    return output;
                }

                // procIdをキーにしたDictionaryになっています
                Dictionary<string, string> fileNameDic = (Dictionary<string, string>)output.others[0];

                // SaveDataを展開するフォルダパスを取得
                string workDirectory = (string)output.others[1];

                //中断情報反映

                var reflectSuspendProcInfoClass = new ReflectSuspendProcInfoClass();
                // The suspend information is read for keycloakId; on success others[0] carries it
                // as an XmlDocument whose 申請案件 elements describe saved archives.
                output = reflectSuspendProcInfoClass.reflectSuspendProcInfo(keycloakId, this.webBrowser);

                if (output.procStatus != 0)
                {
                    // 中断情報ファイルがない場合は後続の処理を行わずに正常終了とする
                    return new ReturnValues(1, 0, string.Empty, string.Empty, null, null);
                }

                var resapplyDoc = (XmlDocument)output.others[0];

                var resapplyNodeList = resapplyDoc.GetElementsByTagName("申請案件");

                // Only 申請案件 entries whose file name is the work directory name plus ".zip" and
                // ENC_EXTENSION (the saved archive's name) are used when resuming.
                var checkFileName = workDirectory + ".zip" + ENC_EXTENSION;

                // procIdStr accumulates "procId:::flag" pairs joined by ";;;" and is later stored
                // as ministRefTypeExeFlagStr for checkUsefulDataPartSignGroup.
                string procIdStr = string.Empty;

                // Collects only the procs whose file in the archive is kousei.xml; those are the
                // procs whose configuration is loaded below.
                var procIdVequals01List = new List<KeyValuePair<string, string>>();

                //送付先IDをキー、当該処理のprocIdを値としたDictionary
                var sendbackIdDic = new Dictionary<string, List<string>>();

                // リスト内容を分解し再開時に再開する処理を実際に決定します
                foreach (XmlElement resapplyElement in resapplyNodeList)
                {
                    // Each 申請案件 element is expected to carry a TAG_FILE_NAME child; its text is
                    // compared with checkFileName to pick the record for this archive.
                    var filenameNode = resapplyElement.GetElementsByTagName(TAG_FILE_NAME).Item(0);

                    var fileNameStr = filenameNode.InnerText;

                    //「拡張子が処理IDの.zipファイル」の処理を中断情報と照らし合わせ、
                    //再開時に反映する。
                    if (checkFileName.Equals(fileNameStr))
                    {
                        //処理IDとグループ操作実行フラグ（府省照会系である場合は府省照会実施フラグになる）を取得して
                        //「処理ID0:府省照会実施有無フラグ0;;処理ID1:府省照会実施有無フラグ1;;・・・；

                        var resapplyDataList = resapplyElement.GetElementsByTagName("申請再開情報");
                        // length and listIndex let the last 申請再開情報 entry of a record omit the
                        // trailing ";;;".
                        int length = resapplyDataList.Count;
                        string[] spritBarArr2 = new string[] { ":::", ";;;" };
                        int listIndex = 0;
                        foreach (XmlNode resapplyNode in resapplyDataList)
                        {
                            var resapplyNode1 = (XmlElement)resapplyNode;
                            var procId = resapplyNode1.GetElementsByTagName("手続識別子")
                                                .Item(0)
                                                .InnerText;

                            var ministRefTypeExeFlag = resapplyNode1.GetElementsByTagName("府省照会実施フラグ")
                                                .Item(0)
                                                .InnerText;

                            //「処理ID0:府省照会実施フラグ0;;処理ID1:府省照会実施フラグ1;;・・・；
                            string ministRefTypeExeFlagStr =
                                procIdStr + procId + spritBarArr2[0] + ministRefTypeExeFlag;

                            // With entries P1 flag 0 and P2 flag 1, the first pass gives
                            // "P1:::0;;;" and the last gives "P1:::0;;;P2:::1".
                            if (length - 1 == listIndex)
                            {
                                procIdStr = ministRefTypeExeFlagStr;
                            }
                            else
                            {
                                procIdStr = ministRefTypeExeFlagStr + spritBarArr2[1];
                            }

                            listIndex++;

                            // 中断情報開始処理IDを含むkousei.xmlから情報を取得
                            var procIdVequals01 = fileNameDic.Where(s => s.Key == procId && s.Value == "kousei.xml").FirstOrDefault();

                            // FirstOrDefault yields a KeyValuePair with a null key when nothing
                            // matches, so both parts are tested before adding.
                            if (procIdVequals01.Key != null && procIdVequals01.Value != null)
                            {
                                procIdVequals01List.Add(procIdVequals01);
                            }

                            // 中断情報の送付先指定で処理する
                            var sendTargetProcessId = resapplyNode1.GetElementsByTagName("送信用手続識別子").Item(0).InnerText;
                            // A proc with an empty 送信用手続識別子, or one naming a key not yet present,
                            // starts its own group keyed by its own procId; otherwise it joins
                            // that key's list. P1 (no target) then P2 (target P1) gives {P1: [P1,
                            // P2]}, but if P2 came first it would form its own group; a repeated
                            // procId key makes Add throw.
                            if (string.IsNullOrEmpty(sendTargetProcessId) || !sendbackIdDic.Keys.Contains(sendTargetProcessId))
                            {
                                var procList = new List<string>();
                                procList.Add(procId);
                                sendbackIdDic.Add(procId, procList);
                            }
                            else
                            {
                                sendbackIdDic[sendTargetProcessId].Add(procId);
                            }
                        }
                    }
                }

                //申請データ情報を格納
                var confInfoDataBean = new ConfInfoDataBean();
                //今回の識別子
                confInfoDataBean.identifierName = workDirectory;
                //お知らせ識別子
                confInfoDataBean.noticeSubId = noticeSubId;

                //申請情報を取込
                List<string> procIdList = new List<string>();

                // Each kousei.xml proc is loaded into the same ConfInfoDataBean; a negative result
                // from either loader ends the import with status 1, and only fully loaded procs
                // enter procIdList.
                foreach (KeyValuePair<string, string> procIdVequals01 in procIdVequals01List)
                {
                    string procId = procIdVequals01.Key;
                    string fileName1 = procIdVequals01.Value;

                    methodName = "loadConfFile";
                    if (managementFileManageAppli.loadConfFilePartSignGroup(confInfoDataBean, procId, fileName1, false) < 0)
                    {
                        //読込failed
                        return new ReturnValues(1, 0, string.Empty, string.Empty, null, null);
                    }

                    // Dummy configuration files listed for this proc in dummyConfFileDic are
                    // merged in one by one after its main file.
                    if (confInfoDataBean.dummyConfFileDic.ContainsKey(procId))
                    {
                        foreach (var dummyFileName in confInfoDataBean.dummyConfFileDic[procId])
                        {
                            methodName = "loadDummyConfFileAfterMerge";
                            if (managementFileManageAppli.loadDummyConfFileAfterMerge(confInfoDataBean, procId, dummyFileName, false) < 0)
                            {
                                //読込failed
                                return new ReturnValues(1, 0, string.Empty, string.Empty, null, null);
                            }
                        }
                    }

                    procIdList.Add(procId);
                }

                var datakind = "0";

                //「通常申請手続_グループ」の場合は手続種別名を設定
                if (procType.Equals(CommonCodes.GetCode(CommonCodes.ProcTypeCode.GROUP_APPLY)))
                {
                    // Only the group-apply proc type has its type name written into the bean;
                    // other types leave procType unchanged.
                    confInfoDataBean.procType = CommonCodes.GetCodeName(CommonCodes.ProcTypeCode.GROUP_APPLY);
                }

                methodName = "checkUsefulData";
                // The flag string must be on the bean before checkUsefulDataPartSignGroup runs,
                // which receives the bean, datakind "0", the group ID and the loaded proc IDs.
                confInfoDataBean.ministRefTypeExeFlagStr = procIdStr;
                var outputVal = managementFileManageAppli.checkUsefulDataPartSignGroup(this.webBrowser, confInfoDataBean, datakind, groupId, procIdList);

                // A negative result or 1 is passed back as the status; any other value goes on to
                // build the restart text.
                if ((outputVal < 0) || (outputVal == 1))
                {
                    return new ReturnValues((int)outputVal, 0, string.Empty, string.Empty, null, null);
                }
                var sb = new StringBuilder();
                // The restart text has one group per sendbackIdDic key, groups joined by ";;;" and
                // parts by ":::"; each group opens with its key and the conf entry named
                // "kousei.xml___" plus that key, written as entry key, "___" and content.
                foreach (var item in sendbackIdDic)
                {
                    if (sb.Length != 0)
                    {
                        sb.Append(";;;");
                    }
                    sb.Append(item.Key);
                    sb.Append(":::");
                    var firstKey = "kousei.xml___" + item.Key;
                    var metDataVal = confInfoDataBean.confFileStrDic
                        .Where(x => x.Key.Equals(firstKey)).FirstOrDefault();
                    // A group whose own kousei.xml entry is missing ends the import with status 1,
                    // and the page script is not called.
                    if (metDataVal.Key == null)
                    {
                        //読込failed
                        return new ReturnValues(1, 0, string.Empty, string.Empty, null, null);
                    }
                    sb.Append(metDataVal.Key);
                    sb.Append("___");
                    sb.Append(metDataVal.Value);

                    foreach (var procId in item.Value)
                    {
                        // The key proc is skipped here because its data was already written as the
                        // group's opening entry.
                        if (procId.Equals(item.Key))
                        {
                            continue;
                        }
                        var dataByConfFileStr = confInfoDataBean.confFileStrDic
                            .Where(x =>
                            {
                                // Members are found by a conf entry key matching kousei, 17
                                // digits, .xml, "___" and the procId; IsMatch is unanchored and
                                // the first match wins, while members without such an entry are
                                // left out.
                                return Regex.IsMatch(x.Key, "kousei[0-9]{17}.xml___" + procId);
                            }).FirstOrDefault();
                        if (dataByConfFileStr.Key == null)
                        {
                            continue;
                        }
                        sb.Append(":::");
                        sb.Append(dataByConfFileStr.Key);
                        sb.Append("___");
                        sb.Append(dataByConfFileStr.Value);
                    }
                }

                // For {P1: [P1, P2]} resultTxt reads P1:::kousei.xml___P1___<P1 text>:::kousei<17
                // digits>.xml___P2___<P2 text>, and it is passed with identifierName to the page
                // script restartInputApplicationPartSignGroup.
                var resultTxt = sb.ToString();

                // 申請ページへ
                this.webBrowser.InvokeScript("restartInputApplicationPartSignGroup", new object[] { confInfoDataBean.identifierName, resultTxt });

                // Status 0 is returned only after the script call; the finally block still runs
                // afterwards.
                return new ReturnValues(0, 0, string.Empty, string.Empty, null, null);
            }
            finally
            {
                // Tempフォルダにあるファイルを削除
                if (!string.IsNullOrEmpty(saveXmlFile))
                {
                    // saveXmlFile stays empty when the method returns before the decrypt step, so
                    // only a zip path that was actually computed is deleted.
                    FileInfo saveXmlDelFile = new FileInfo(saveXmlFile);
                    if (saveXmlDelFile.Exists)
                    {
                        saveXmlDelFile.Delete();
                    }
                }

                //部分署名用クラウド一時発行DATAファイルを削除
                FileInfo managementFileDelFile = new FileInfo(AppliCommonUtility.CLIENT_MANAGE_FILE_PATH);
                // The file at CLIENT_MANAGE_FILE_PATH is removed on every exit if it exists,
                // whichever step ended the call.
                if (managementFileDelFile.Exists)
                {
                    managementFileDelFile.Delete();
                }
            }
        }

        #endregion 処理定義

        #region 署名確定、申請データ送信
        /// <summary>
        /// ApplyImplForm.jsの署名/送信処理「F3egclFileManageAppli_SignAndSend(identifier, procIdListStr, signProcIdListStr, signFlag)」のAPIです。
        /// </summary>
        /// <param name="identifier">セッションID</param>
        /// <param name="procIdListStr">「:::」区切りの文字列で処理ID文字列を格納</param>
        /// <param name="signProcIdListStr">「:::」区切りの文字列で処理ID文字列を格納</param>
        /// <param name="signFlag">「1」:署名+送信、「0」:送信</param>
        /// <remarks>戻り値は「0」:正常終了、「-1」:異常終了です。</remarks>
        public ReturnValues signAndSend(string identifier,
            string procIdListStr,
            string signProcIdListStr,
            string signFlag,
            string copySrcProcIdListStr,
            out string methodName,
            string? signAttachedFileListStr = null,
            //署名トークンの自動化対応
            string? signInfoJson = null,
            //KouseiスキーマInputType1メンテ
            string? signatureId = null,
            //kousei添付フォルダ
            string? kouseiAttachedFileNameListStr = null,
            string? addSignFlag = null,
            //#3487 署名付き添付ファイル
            string signedAttachedFileFabFileNameList = "")
        {
            // The argument checks stop at the first failure: the session ID with
            // FORM_ERROR_DIC1007, then procIdListStr, signProcIdListStr and signFlag with
            // FORM_ERROR_DIC4001.
            methodName = "F3egclFileManageAppli_SignAndSendPartSignGroup";
            var output = new ReturnValues();

            //セッションＩＤチェック
            if (string.IsNullOrEmpty(identifier))
            {
                //セッションＩＤ異常時
                output = new ReturnValues(-1, DalraRenErrorCode.FORM_ERROR_DIC1007, "FATAL", "identifier:" + identifier, null, null);
                return output;
            }
            //＜引数チェック＞
            if (string.IsNullOrEmpty(procIdListStr))
            {
                //引数異常時
                output = new ReturnValues(-1, DalraRenErrorCode.FORM_ERROR_DIC4001, "FATAL", "procIdListStr:" + procIdListStr, null, null);
                return output;
            }

            //引数異常時
            if (string.IsNullOrEmpty(signProcIdListStr))
            {
                output = new ReturnValues(-1, DalraRenErrorCode.FORM_ERROR_DIC4001, "FATAL", "signProcIdListStr:" + signProcIdListStr, null, null);
                return output;
            }
            // signFlag 0:送信 1:署名+送信

            //引数異常時
            if (!("0".Equals(signFlag) || "1".Equals(signFlag)))
            {
                // signFlag must be exactly "0" or "1"; any other text, null included, is rejected.
                output = new ReturnValues(-1, DalraRenErrorCode.FORM_ERROR_DIC4001, "FATAL", "signFlag:" + signFlag, null, null);
                return output;
            }

            //#2603
            var splitColon = new string[] { ":::" };
            // "P1:::P2" becomes [P1, P2]; the signing list is split the same way, while
            // copySrcProcIdListStr and kouseiAttachedFileNameListStr are forwarded unsplit.
            List<string> procIdList = splitStringToList(procIdListStr, splitColon, StringSplitOptions.None);
            List<string> signProcIdList = splitStringToList(signProcIdListStr, splitColon, StringSplitOptions.None);
            List<string>? signedAttachedFileNameList = null;
            // Attached file names are split on ";;;" instead; with no such text the list stays
            // null rather than empty.
            if (!string.IsNullOrEmpty(signAttachedFileListStr))
            {
                var splitAttached = new string[] { ";;;" };
                signedAttachedFileNameList = this.splitStringToList(signAttachedFileListStr, splitAttached, StringSplitOptions.None);
            }

            SignCertificateInfoBean? signCertificateInfo = null;
            if (!string.IsNullOrEmpty(signInfoJson))
            {
                try
                {
                    signCertificateInfo = JsonUtil.Deserialize<SignCertificateInfoBean>(signInfoJson);
                }
                catch (Exception ex)
                {
                    // Malformed signInfoJson is logged and treated as absent, so the call
                    // continues with a null certificate instead of failing.
                    FormeGovLogger.writeExceptionMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
                    signCertificateInfo = null;

                }
            }
            //部分署名
            methodName = "saveXmlAndSignPartSignGroup";
            // The fifth argument is fixed to false; methodName is set to the callee name and then
            // overwritten through the out argument of saveXmlAndSignPartSignGroup, whose result is
            // returned unchanged.
            output = this.saveXmlAndSignPartSignGroup(identifier, procIdList, signProcIdList, signFlag, false,
            copySrcProcIdListStr,
            signedAttachedFileNameList, kouseiAttachedFileNameListStr, addSignFlag, signedAttachedFileFabFileNameList, out methodName, signatureId, signCertificateInfo);

            return output;
        }
        #endregion
    }
}
