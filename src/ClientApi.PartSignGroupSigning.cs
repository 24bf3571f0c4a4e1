using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;
using System.Collections.Generic;
using zentaLio.application.windsys;
using zentaLio.application.windsys.common;
using System.IO;
using System.Linq;
using zentaLio.bean;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Security.Cryptography.Xml;
using System.Collections;
using zentaLio.application.common;
using zentaLio.application.minezo;
using log4net;
using System.Xml.Linq;
using System.Security.Cryptography;
using System.Globalization;
using log4net.Core;
#if USES_MISSING_MEMBERS
using zentaLio.application.windsys.interop;
#endif
namespace zentaLio
{
    public partial class ClientApi
    {

        /// <summary>
        /// Signs one group of applications that mixes part-sign and communal procedures, then sends
        /// or saves it. The steps run in order: back up, clear temp files, record form info and
        /// style sheets, build per-attachment kousei files, copy attachments, sign, and send. Once
        /// the backup succeeds, every later failure restores it before returning. methodName holds
        /// the last step reached, so the caller can report where a failure happened.
        /// </summary>
        private ReturnValues saveXmlAndSignPartSignGroup(string identifier, List<string> procIdList, List<string> signProcIdList, string signFlag, bool saveFlag, string copySrcProcIdListStr, List<string> signAttachedFileList, string kouseiAttachedFileNameListStr, string addSignFlag, string signedAttachedFileFabFileNameList, out string methodName, string signatureId, SignCertificateInfoBean? signInfo = null)
        {
            methodName = "init";
            SignatureAppli sigAppli = new SignatureAppli();
            sigAppli.init(webBrowser);

            // Lists arrive as strings joined by ";;;" between entries and ":::" between fields.
            // For example, "a.xml:::f1;;;b.xml:::f2" yields the entries "a.xml:::f1" and
            // "b.xml:::f2", and each entry splits into the fields [0] and [1].
            string[] listSeparator = new string[] { ";;;" };
            string[] fieldSeparator = new string[] { ":::" };
            List<string> divSizeArray = splitStringToList(kouseiAttachedFileNameListStr, listSeparator, StringSplitOptions.None);
            List<string> kouseiAttachedFileNameList = new List<string>();
            // Only beans whose procId is in signProcIdList count as communal here. Their procIds
            // drive the attachment splitting and the file cleanup further down.
            List<ApplyInfoBean> signProcIdApplyInfoList = applyInfoBeanList.Where(x => signProcIdList.Contains(x.procId)).ToList();

            
            List<string> communalProcIdList = new List<string>();
            foreach (ApplyInfoBean t in signProcIdApplyInfoList)
            {
                if (!communalProcIdList.Contains(t.procId))
                {
                    communalProcIdList.Add(t.procId);
                }
            }
            if (!string.IsNullOrEmpty(copySrcProcIdListStr))
            {
                kouseiAttachedFileNameList = splitStringToList(copySrcProcIdListStr, fieldSeparator, StringSplitOptions.None);
            }
            var deleteKouseiMap = new Dictionary<string, string>();
            foreach (string t in divSizeArray)
            {
                var fieldArray = splitStringToList(t, fieldSeparator, StringSplitOptions.None);
                // Single() throws if zero beans, or more than one, have this server check file
                // name. Each divSizeArray entry must therefore match exactly one bean, and the
                // throw happens before the backup exists.
                var fabFileName = applyInfoBeanList.Where(x => x.formInfoList[0].serverCheckFileName == fieldArray[0]).Select(x => x.fabFileName).Single();
                if (!string.IsNullOrEmpty(fieldArray[1]))
                {
                    // A later entry for the same fab file replaces the earlier one when its procId
                    // is in the copy source list. Through the communal route, only the first entry
                    // per fab file is kept.
                    if ((kouseiAttachedFileNameList.Count > 0 && kouseiAttachedFileNameList.Contains(fieldArray[0])) || (communalProcIdList.Contains(fieldArray[0]) && !deleteKouseiMap.ContainsKey(fabFileName)))
                    {
                        // Remove then Add acts as an overwrite, because Add alone throws on a
                        // duplicate key.
                        deleteKouseiMap.Remove(fabFileName);
                        deleteKouseiMap.Add(fabFileName, fieldArray[1]);
                    }
                }
            }
            // sendFlg "3" selects the procedures that are copied, sent and signed below. signFlg
            // "1" marks procedures that are skipped when signing.
            List<string> procIdList2 = applyInfoBeanList.Where(x => x.sendFlg == "3").Select(x => x.procId).ToList();
            List<string> signProcIdList2 = applyInfoBeanList.Where(x => x.signFlg == "1").Select(x => x.procId).ToList();
            List<ApplyInfoBean> alonePartSignApplyInfoList = applyInfoBeanList.Where(x => x.partSignGroupFlg == "0").ToList();
            List<ApplyInfoBean> singleSignPartSignApplyInfoList = applyInfoBeanList.Where(x => x.signFlg == "1" && x.partSignGroupFlg == "1").ToList();
            
            List<string> singleSignPartSignCommunalProcIdList = new List<string>();
            foreach (ApplyInfoBean t in singleSignPartSignApplyInfoList)
            {
                singleSignPartSignCommunalProcIdList.Add(t.procId);
            }
            string konseiFileName = "kousei.xml";
            // Every form of a bean outside part-sign group "1" gets its application info and style
            // sheet set below.
            List<ApplyInfoBean> applyInfoList = applyInfoBeanList.Where(x => x.partSignGroupFlg != "1").ToList();


            //　申請のバックアップを行う    【申請共通処理】
            bool bAddSignFlag = false;
            methodName = "backupAppliData";
            var postProcessAppli = new PostProcessAppli();
            // Distinct keeps the backup from handling the same procId twice when several beans
            // share it.
            List<string> procIdListDistinct = applyInfoBeanList.Select(x => x.procId).Distinct().ToList();
            ReturnValues rv = postProcessAppli.backupAppliData(identifier, procIdListDistinct);
            if (rv.procStatus != 0)
            {
                return rv;
            }


            //　保存したファイルを削除する（一時ファイル）    【申請共通処理】
            methodName = "savedAttachedFileDeleteFiles";
            // Clears temporary files from earlier runs in this identifier's work folder. A failure
            // here returns without restoring, since nothing has been changed yet.
            rv = savedAttachedFileDeleteFiles(Path.Combine(AppliCommonUtility.CLIENT_WORK_FOLDER, identifier));
            if (rv.procStatus != 0)
            {
                return rv;
            }

            
            // Records, per send procedure, the extra kousei files of standalone beans that either
            // carry no attachment attribute element or have minMaxFlg "0". The list is passed as
            // the removal list to editIndividualSignatureConfManageFile.
            var groupToCopyKouseiListMap = new Dictionary<string, List<string>>();
            foreach (ApplyInfoBean apply in alonePartSignApplyInfoList)
            {
                if (!signProcIdList.Contains(apply.procId) && !communalProcIdList.Contains(apply.procId))
                {
                    // The pattern "kousei*.xml" also matches the base "kousei.xml", which the name
                    // check below excludes.
                    string[] fileArray = Directory.GetFiles(AppliCommonUtility.getProcFolderPath(identifier, apply.normalOrSendProcId), "kousei*.xml");
                    string procId = "";
                    for (var k = 0; k < fileArray.Length; k++)
                    {
                        var kouseiFileName = Path.GetFileName(fileArray[k]);
                        XDocument conf = XDocument.Load(fileArray[k]);

                        procId = conf.Element("DataRoot").Element("構成情報").Element("管理情報").Element("手続番号").Element("手続ID").Value;
                        if (!konseiFileName.Equals(kouseiFileName) && apply.procId.Equals(procId))
                        {
                            var attachedFileInfoParent = conf.Element("DataRoot").Element("構成情報").Element("添付書類属性情報");
                            // First() throws if no bean has this sendProcId.
                            var minMax = applyInfoBeanList.Where(x => x.sendProcId == apply.normalOrSendProcId).Select(x => x.minMaxFlg).First();
                            if (attachedFileInfoParent == null || minMax.Equals("0"))
                            {
                                if (!groupToCopyKouseiListMap.ContainsKey(apply.normalOrSendProcId))
                                {
                                    var list = new List<string>();
                                    list.Add(kouseiFileName);
                                    groupToCopyKouseiListMap.Add(apply.normalOrSendProcId, list);
                                }
                                else
                                {
                                    var list = groupToCopyKouseiListMap[apply.normalOrSendProcId];
                                    if (!list.Contains(kouseiFileName))
                                    {
                                        list.Add(kouseiFileName);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            methodName = "setApplicationInfo";
            foreach (ApplyInfoBean apply in applyInfoList)
            {
                foreach (FormInfoBean f in apply.formInfoList)
                {
                    rv = sigAppli.setApplicationInfo(identifier, f.formId, f.formVersion, f.formName, f.formFileName, apply.normalOrSendProcId, apply.fabFileName);
                    if (rv.procStatus != 0)
                    {
                        postProcessAppli.restoreAppliData(identifier);
                        return rv;
                    }
                    rv = addStyleSheet(identifier, apply.normalOrSendProcId, f.formFileName, out methodName);
                    if (rv.procStatus != 0)
                    {
                        postProcessAppli.restoreAppliData(identifier);
                        return rv;
                    }
                }
            }


            // These three maps are keyed by communal procId. The first holds the copied kousei
            // paths, the second holds the matching fab file names in the same order, and the third
            // holds the conf file names signed later.
            var copiedKouseiFileNameListMap = new Dictionary<string, List<string>>();
            var copiedKouseiFileNameListMap2 = new Dictionary<string, List<string>>();
            var removeKouseiFileNameListMap = new Dictionary<string, List<string>>();
            if (signAttachedFileList != null)
            {
                foreach(var procId in communalProcIdList)
                {

                    var copiedKouseiFileNameList = new List<string>();
                    var attachedFabFileNameList = new List<string>();
                    // Starts with the send procIds joined to this procId. The new kousei file
                    // names are added to this list, and the whole list is used as the conf file
                    // list when signing.
                    var removeKouseiFileNameList = signProcIdList.Join(applyInfoBeanList, x => x, y => y.normalOrSendProcId, (x, y) => new { x, y }).Where(z => z.y.procId == procId).Select(z => z.y.normalOrSendProcId).ToList();


                    var kouseiFileNameList = Directory.GetFiles(AppliCommonUtility.getProcFolderPath(identifier, procId), "kousei*.xml");

                    var srcFileName = "";
                    var fabFileName = "";

                    for (var k = 0; k < kouseiFileNameList.Length; k++)
                    {
                        XDocument conf = XDocument.Load(kouseiFileNameList[k]);

                        var srcProcId = conf.Element("DataRoot").Element("構成情報").Element("管理情報").Element("手続番号").Element("手続ID").Value;
                        // Takes the first kousei file whose procedure ID is in the copy source
                        // list as the template for every copy. If none matches, fabFileName stays
                        // empty and this procId gets no map entries.
                        if (kouseiAttachedFileNameList.Contains(srcProcId))
                        {
                            srcFileName = kouseiFileNameList[k];
                            // The indexer in the loop below throws KeyNotFoundException unless
                            // deleteKouseiMap already holds this fabFileName.
                            fabFileName = applyInfoBeanList.Where(v => v.procId == srcProcId).Select(v => v.fabFileName).Single();
                            break;
                        }
                    }

                    if (!string.IsNullOrEmpty(fabFileName))
                    {
                        foreach (var signAttachedFile in signAttachedFileList)
                        {
                            var fieldArray = splitStringToList(signAttachedFile, fieldSeparator, StringSplitOptions.None);
                            if (fieldArray[0].Equals(procId))
                            {
                                var procFolder = AppliCommonUtility.getProcFolderPath(identifier, fieldArray[0]);
                                var baseKouseiFilePath = Path.Combine(AppliCommonUtility.getProcFolderPath(identifier, fieldArray[0]), "kousei.xml");
                                var baseConf = XDocument.Load(baseKouseiFilePath);
                                var attachedFileInfoList = baseConf.Element("DataRoot").Element("構成情報").Elements("添付書類属性情報");
                                var newFileName = "";
                                // Names use a millisecond timestamp, for example
                                // kousei20240101093015123.xml. The loop retries while the name
                                // exists, so two copies made in the same millisecond still get
                                // distinct files.
                                do
                                {
                                    newFileName = Path.Combine(procFolder, "kousei" + DateTime.Now.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture) + ".xml");
                                }
                                while (File.Exists(newFileName));


                                // The three lists grow together, so index i in each refers to the
                                // same copied file.
                                copiedKouseiFileNameList.Add(newFileName);
                                attachedFabFileNameList.Add(deleteKouseiMap[fabFileName]);
                                removeKouseiFileNameList.Add(Path.GetFileName(newFileName));
                                File.Copy(srcFileName, newFileName);

                                var conf2 = XDocument.Load(newFileName);
                                var attachedFileParent = conf2.Element("DataRoot").Element("構成情報").Element("添付書類属性情報");
                                if (attachedFileParent != null)
                                {
                                    // The template's own attachment attributes are dropped, so the
                                    // copy carries only the one attachment named in fieldArray[1].
                                    attachedFileParent.Remove();
                                }
                                foreach (var attachedFileInfo in attachedFileInfoList)
                                {
                                    if (attachedFileInfo.Element("添付書類ファイル名称").Value.Equals(fieldArray[1]))
                                    {
                                        // The matching attribute is moved from the base kousei.xml
                                        // into the copy. Saving both files means each attachment
                                        // ends up in exactly one conf file.
                                        conf2.Element("DataRoot").Element("構成情報").Element("管理情報").AddAfterSelf(attachedFileInfo);
                                        attachedFileInfo.Remove();
                                    }
                                }

                                // The base is saved after each copy because it loses one attribute
                                // per iteration.
                                AppliCommonUtility.SaveXml(conf2, newFileName);
                                AppliCommonUtility.SaveXml(baseConf, baseKouseiFilePath);
                            }
                        }
                        // communalProcIdList holds each procId once, so each is added once.
                        copiedKouseiFileNameListMap.Add(procId, copiedKouseiFileNameList);
                        copiedKouseiFileNameListMap2.Add(procId, attachedFabFileNameList);
                        removeKouseiFileNameListMap.Add(procId, removeKouseiFileNameList);
                    }
                }
            }
            var individualSignatureConfManageFileClass = new EditIndividualSignatureConfManageFileClass();
            // Deletes the tag mapping, server check and fixed-name files from each communal
            // procedure folder before the attachment copy. Directory.GetFiles returns full paths,
            // so the list is built with Path.Combine on the same folder so that entries compare
            // equal.
            foreach (var procId in communalProcIdList)
            {
                var removeKouseiFileNameList = new List<string>();
                var sendProcIdFolder = AppliCommonUtility.getProcFolderPath(identifier, procId);
                foreach (var apply in applyInfoBeanList.Where(x => x.procId == procId).ToList())
                {
                    var tagMappingFileName = apply.tagMappingFileName;
                    removeKouseiFileNameList.Add(Path.Combine(sendProcIdFolder, tagMappingFileName));
                    var tagServerCheckFileName = apply.formInfoList[0].serverCheckFileName;
                    removeKouseiFileNameList.Add(Path.Combine(sendProcIdFolder, tagServerCheckFileName));
                }
                removeKouseiFileNameList.Add(Path.Combine(sendProcIdFolder, "999000000000000009.xsl"));
                removeKouseiFileNameList.Add(Path.Combine(sendProcIdFolder, "999000000000000009check.xml"));
                foreach (var apply in applyInfoBeanList.Where(x => x.sendProcId == procId).ToList())
                {
                    var tagMappingFileName2 = apply.tagMappingFileName;
                    removeKouseiFileNameList.Add(Path.Combine(sendProcIdFolder, tagMappingFileName2));
                }
                foreach (string fileName in Directory.GetFiles(sendProcIdFolder, "*", SearchOption.AllDirectories))
                {
                    if (removeKouseiFileNameList.Contains(fileName) && File.Exists(fileName))
                    {
                        File.Delete(fileName);
                    }
                }
            }

            methodName = "copyAttachedFile";
            foreach (string procId in procIdList2)
            {

                var singleProcIdList = new List<string>() { procId };
                var files = Directory.GetFiles(AppliCommonUtility.getProcFolderPath(identifier, procId), "kousei*.xml");
                var copiedKouseiFileNameList2 = new List<string>();
                var signedAttachedFileFabFileNameList3 = new List<string>();
                foreach (var file in files)
                {
                    // Only the extra kousei files are tracked and matched to attachments. Every
                    // file, the base included, is still copied by copyAttachedFile below.
                    if(!"kousei.xml".Equals(Path.GetFileName(file)))
                    {


                        // The list is fetched or registered in the map once, so later additions
                        // through the local reference also appear in the map.
                        if (copiedKouseiFileNameListMap.ContainsKey(procId))
                        {
                            copiedKouseiFileNameList2 = copiedKouseiFileNameListMap[procId];
                        }
                        else
                        {
                            copiedKouseiFileNameListMap.Add(procId, copiedKouseiFileNameList2);
                        }

                        if (!copiedKouseiFileNameList2.Contains(file))
                        {
                            copiedKouseiFileNameList2.Add(file);
                        }


                        var xmlDataAppli = new XMLDataAppli();
                        rv = xmlDataAppli.readXMLDocFile(file);
                        if (rv.procStatus != 0)
                        {
                            FormeGovLogger.writeExceptionMessage("LoadApplication", "LoadProc", rv.cause);
                            postProcessAppli.restoreAppliData(identifier);
                            return rv;
                        }
                        // Reads the procedure ID from the file. riyoKanaListTemp[0] assumes the
                        // tag exists at least once.
                        var riyoKanaListTemp = new ConfInfoFile(OperateDocument.parse((string)rv.others[0])).getInnerTextByTagName("手続ID");
                        foreach (var x in divSizeArray)
                        {
                            var fieldArray = splitStringToList(x, fieldSeparator, StringSplitOptions.None);
                            if (fieldArray[0].Equals(riyoKanaListTemp[0]))
                            {
                                // Only the first divSizeArray entry with this procedure ID adds
                                // its attachment name per file.
                                if (copiedKouseiFileNameListMap2.ContainsKey(procId))
                                {
                                    signedAttachedFileFabFileNameList3 = copiedKouseiFileNameListMap2[procId];
                                }
                                else
                                {
                                    copiedKouseiFileNameListMap2.Add(procId, signedAttachedFileFabFileNameList3);
                                }
                                signedAttachedFileFabFileNameList3.Add(fieldArray[1]);
                                break;
                            }
                        }
                    }

                    rv = sigAppli.copyAttachedFile(identifier, singleProcIdList, Path.GetFileName(file));
                    if (rv.procStatus != 0)
                    {
                        postProcessAppli.restoreAppliData(identifier);
                        return rv;
                    }
                }


                if (communalProcIdList.Contains(procId))
                {
                    var kouseiDecompFolder = new List<string>();
                    if (copiedKouseiFileNameListMap.ContainsKey(procId))
                    {
                        kouseiDecompFolder = copiedKouseiFileNameListMap[procId];
                    }
                    var attachedFileDecompFolder = new List<string>();
                    if (copiedKouseiFileNameListMap2.ContainsKey(procId))
                    {
                        attachedFileDecompFolder = copiedKouseiFileNameListMap2[procId];
                    }

                    var removeKouseiFileNameList = new List<string>();
                    if (groupToCopyKouseiListMap.ContainsKey(procId))
                    {
                        removeKouseiFileNameList = groupToCopyKouseiListMap[procId];
                    }


                    methodName = "editIndividualSignatureConfManageFile";
                    // Communal procedures get their individual-signature conf management file
                    // rebuilt from the copied kousei list and attachment names, and then their
                    // attachment attributes removed.
                    rv = individualSignatureConfManageFileClass.editIndividualSignatureConfManageFile(kouseiDecompFolder, procId, identifier, attachedFileDecompFolder, removeKouseiFileNameList);

                    if (rv.procStatus != 0)
                    {
                        postProcessAppli.restoreAppliData(identifier);
                        return rv;
                    }
                    rv = attachedDocAttributeDelete(identifier, procId);
                    if (rv.procStatus != 0)
                    {
                        postProcessAppli.restoreAppliData(identifier);
                        return rv;
                    }
                }
            }

            // When the list is empty, replaceJoinName is skipped and rv still holds the last
            // successful status, so the check below passes.
            if(singleSignPartSignCommunalProcIdList.Count > 0)
                rv = sigAppli.replaceJoinName(identifier, singleSignPartSignCommunalProcIdList, konseiFileName);
            if (rv.procStatus != 0)
            {
                postProcessAppli.restoreAppliData(identifier);
                return rv;
            }


            methodName = "sendAppliData";
            // The first pass sends with the signing flag. When signFlag is "1", a second pass
            // further down sends again with signing off.
            rv = sigAppli.sendAppliDataPartSignGroup(identifier, procIdList2, konseiFileName, DIV_SIZE, "1".Equals(signFlag), saveFlag);
            if (rv.procStatus != 0)
            {
                postProcessAppli.restoreAppliData(identifier);
                return rv;
            }

            // 申請該当部署署名（他は署名しない、署名者チェックを行わない）
            if ("1".Equals(signFlag))
            {
                // Signing runs unless saving is off and every send procedure has
                // aapsSeikakuSeikyuFlg other than "0". When saveFlag is true, the value stays "0"
                // and signing always runs.
                var aapsSeikaku = "0";
                if (!saveFlag)
                {
                    foreach (var baseProcId in procIdList2)
                    {
                        aapsSeikaku = applyInfoBeanList.Where(x => x.procId == baseProcId).Select(x => x.aapsSeikakuSeikyuFlg).First();
                        if (aapsSeikaku.Equals("0"))
                        {
                            break;
                        }
                    }
                }
                if (aapsSeikaku.Equals("0"))
                {


                    if (signInfo != null && signInfo.SignatureIF == "1")
                    {
                        // Each queue item is one conf file to sign. The head is the current target
                        // and is dequeued only in PostSignCompleteAction, so every signature
                        // completes before the next one starts.
                        var targets = new Queue<(string folderPath, string confFileName, string baseProcId, string fabFileName)>();

                        foreach (var baseProcId in procIdList2)
                        {
                            // Procedures with signFlg "1" are left unsigned.
                            if (!signProcIdList2.Contains(baseProcId))
                            {
                                var sendProcIdFolder = AppliCommonUtility.getProcFolderPath(identifier, baseProcId);

                                var sendProcIdConfFileNameList = new List<string>();
                                if (communalProcIdList.Contains(baseProcId))
                                {
                                    if (removeKouseiFileNameListMap.ContainsKey(baseProcId))
                                    {
                                        sendProcIdConfFileNameList = removeKouseiFileNameListMap[baseProcId];
                                    }
                                    else
                                    {
                                        // If no split was made, the conf list is the joined send
                                        // procIds, the same way the split list was seeded.
                                        sendProcIdConfFileNameList = signProcIdList.Join(applyInfoBeanList, x => x, y => y.normalOrSendProcId, (x, y) => new { x, y }).Where(z => z.y.procId == baseProcId).Select(z => z.y.normalOrSendProcId).ToList();
                                    }
                                }
                                else
                                {
                                    sendProcIdConfFileNameList.Add(konseiFileName);
                                }
                                // Single() throws unless exactly one bean has this procId.
                                var fabFileName = applyInfoBeanList.Where(x => x.procId == baseProcId).Select(x => x.fabFileName).Single();
                                foreach (var confFileName in sendProcIdConfFileNameList)
                                {
                                    targets.Enqueue((sendProcIdFolder, confFileName, baseProcId, fabFileName));
                                }
                            }
                        }


                        //　申請者情報の読み込み
                        if (targets.Count > 0)
                        {
                            methodName = "digitalSignatureAuthAppli.Init";

                            var digitalSignatureAuthAppli = new DigitalSignatureAuthAppli();
                            // The instance is kept in a field so that signing callbacks arriving
                            // later can reach it.
                            _digitalSignatureAuthAppli = digitalSignatureAuthAppli;
                            digitalSignatureAuthAppli.Init(webBrowser);

                            // Starts signing the queue head. The page switch is queued on the main
                            // thread without being awaited, so the signing call can return before
                            // the page changes.
                            Func<ReturnValues> startNextDigitalSign = () =>
                            {
                                // ブラウザの操作は、メインスレッドで実行しなければならない。
                                MainThread.InvokeOnMainThreadAsync(() => {
                                    webBrowser.InvokeScript("TransitionPage", new object[] { "DigitalSignatureAuth" });
                                });

                                return digitalSignatureAuthAppli.SignWithDigitalAuthentication(targets.First().folderPath, targets.First().confFileName, bAddSignFlag, targets.First().baseProcId, applyInfoBeanList.First(x => x.procId == targets.First().baseProcId).dispProcName);
                            };

                            // Values are copied into locals before being captured, so the
                            // callbacks, which run after this method returns, use these values.
                            var capturedIdentifier = identifier;
                            var capturedBaseProcIdList = procIdList2;


                            var capturedBaseFabFileName = konseiFileName;
                            var capturedSaveFlag = saveFlag;
                            var capturedWebBrowser = webBrowser;

                            digitalSignatureAuthAppli.PostSignCompleteAction = () =>
                            {
                                try
                                {

                                    // Removes the target that just finished signing. When the
                                    // queue becomes empty, all signatures are done and the batch
                                    // is finalized and sent.
                                    targets.Dequeue();
                                    if (targets.Count == 0)
                                    {
#if USES_MISSING_MEMBERS
                                        var result = FuksuTempJSON.CreateFuksuListWithSignatureIF(capturedIdentifier, capturedBaseProcIdList);
                                        if (result.procStatus != 0)   //戻り値が0以外の場合
                                        {
                                            log4net.GlobalContext.Properties["resultInfo"] = COMMON_PROC_FAILURE + result.procStatus;
                                            FormeGovLogger.writeExceptionMessage("LoadApplication", "PostSignCompleteAction", result.cause);
                                            postProcessAppli.restoreAppliData(capturedIdentifier);

                                            webBrowser.InvokeScript("TransitionPage", new object[] { "Tetuduki" });
                                            webBrowser.InvokeScript("showNotificationDialog", new object[] { result.errorInfo });
                                            return false;
                                        }

                                        // The backup is deleted only after the signature list
                                        // succeeds. A later failure in this callback can no longer
                                        // restore it.
                                        postProcessAppli.deleteBackupAppliData(capturedIdentifier, capturedBaseProcIdList);
                                        
                                        //　ファイル送信(SL)
                                        //強制送信を行う
                                        if (capturedBaseProcIdList.Count > 0)
                                        {
                                            if (!Directory.Exists(AppliCommonUtility.CLIENT_WORK_FOLDER_TEMP))
                                            {
                                                Directory.CreateDirectory(AppliCommonUtility.CLIENT_WORK_FOLDER_TEMP);
                                            }

                                            foreach (string baseProcId in capturedBaseProcIdList)
                                            {
                                                foreach (var addSignInfoCheckItem in applyInfoBeanList.Where(x => x.procId == baseProcId))
                                                {
                                                    var tagMappingFileName2 = addSignInfoCheckItem.tagMappingFileName;
                                                    var procedureServerCheckFileName = addSignInfoCheckItem.formInfoList[0].serverCheckFileName;

                                                    // File.Copy throws if the target already exists in
                                                    // the shared temp folder. Two beans with the same
                                                    // file name would therefore fail the whole callback,
                                                    // and the outer catch returns false.
                                                    File.Copy(Path.Combine(AppliCommonUtility.CLIENT_WORK_FOLDER + "/" + capturedIdentifier + "/" + baseProcId, tagMappingFileName2), Path.Combine(AppliCommonUtility.CLIENT_WORK_FOLDER_TEMP, tagMappingFileName2));
                                                    File.Copy(Path.Combine(AppliCommonUtility.CLIENT_WORK_FOLDER + "/" + capturedIdentifier + "/" + baseProcId, procedureServerCheckFileName), Path.Combine(AppliCommonUtility.CLIENT_WORK_FOLDER_TEMP, procedureServerCheckFileName));
                                                }
                                            }
                                            string tetudukiSousinFolder = Path.Combine(AppliCommonUtility.SUBMIT_WORK_FOLDER, capturedIdentifier, AppliCommonUtility.FC_PROC_FOLDER, BASEPROCEDURE_ID);
                                            if (Directory.Exists(tetudukiSousinFolder))
                                            {
                                                // Directory.Move fails if the target exists, so any
                                                // earlier send folder is removed first.
                                                Directory.Delete(tetudukiSousinFolder, true);
                                            }
                                            Directory.Move(AppliCommonUtility.CLIENT_WORK_FOLDER_TEMP, tetudukiSousinFolder);


                                            var sendAppli = new SignatureAppli();

                                            result = sendAppli.forceSendData(capturedIdentifier, NO_SIGNED_DATA, capturedBaseProcIdList);

                                            if (result.procStatus != 0)
                                            {
                                                return false;
                                            }

                                            result = RikyouApps.DeleteFukusurenkeiFilesAndFolders(capturedIdentifier);
                                            if (result.procStatus != 0)
                                            {
                                                return false;
                                            }

                                            // The signing argument is always true whenever the
                                            // list is non-empty, because the list contains its own
                                            // first element.
                                            result = sendAppli.sendAppliData(capturedIdentifier, capturedBaseProcIdList, capturedBaseFabFileName, DIV_SIZE, capturedBaseProcIdList.Contains(capturedBaseProcIdList.First()), capturedSaveFlag);
                                            if (result.procStatus != 0)
                                            {
                                                FormeGovLogger.writeExceptionMessage("LoadApplication", "PostSignCompleteAction", result.cause);
                                                postProcessAppli.restoreAppliData(capturedIdentifier);
                                                webBrowser.InvokeScript("TransitionPage", new object[] { "Tetuduki" });
                                                webBrowser.InvokeScript("showNotificationDialog", new object[] { result.errorInfo });
                                                return false;
                                            }

                                        }

                                        baseProcessKakuninSakusei postProc = new();
                                        try
                                        {
                                            ReturnValues sousinOutput = postProc.sousin_baseProcesKakunin(capturedBaseProcIdList, capturedIdentifier, capturedBaseProcIdList.Contains(capturedBaseProcIdList.First()), false);
                                            if (sousinOutput.procStatus != 0)
                                            {
                                                return false;
                                            }

                                            capturedWebBrowser.InvokeScript("TransitionPage", new object[] { "Tetuduki" });
                                            capturedWebBrowser.InvokeScript("TransitionPage", new object[] { "Complete" });

                                            postProc.executePostProcess(capturedBaseProcIdList, capturedIdentifier);
                                        }
                                        catch (Exception e)
                                        {
                                            capturedWebBrowser.InvokeScript("TransitionPage", new object[] { "Tetuduki" });
                                            capturedWebBrowser.InvokeScript("showNotificationDialog", new object[] { e.Message });
                                        }
#else
                                        // 署名後の申請データを送信する
                                        var sendAppli = new SignatureAppli();
                                        sendAppli.init(capturedWebBrowser);
                                        var result = sendAppli.sendAppliDataPartSignGroup(capturedIdentifier, capturedBaseProcIdList, capturedBaseFabFileName, DIV_SIZE, false, capturedSaveFlag);
                                        if (result.procStatus != 0)
                                        {
                                            FormeGovLogger.writeExceptionMessage("LoadApplication", "PostSignCompleteAction", result.cause);
                                            postProcessAppli.restoreAppliData(capturedIdentifier);
                                            capturedWebBrowser.InvokeScript("TransitionPage", new object[] { "Tetuduki" });
                                            capturedWebBrowser.InvokeScript("showNotificationDialog", new object[] { result.errorInfo });
                                            return false;
                                        }
                                        capturedWebBrowser.InvokeScript("TransitionPage", new object[] { "Tetuduki" });
                                        capturedWebBrowser.InvokeScript("TransitionPage", new object[] { "Complete" });
#endif
                                    }
                                    else
                                    {
                                        // まだ署名対象データがある場合は次の署名処理を行う。
                                        digitalSignatureAuthAppli.SignWithDigitalAuthentication(targets.First().folderPath, targets.First().confFileName, bAddSignFlag, targets.First().baseProcId, applyInfoBeanList.First(x => x.procId == targets.First().baseProcId).dispProcName);
                                        capturedWebBrowser.InvokeScript("TransitionPage", new object[] { "DigitalSignatureAuth" });
                                        // 次の署名の完了でこの処理がもう一度呼ばれる
                                        return false;

                                    }
                                    return true;
                                }
                                catch (Exception e)
                                {
                                    // Any exception in this callback becomes a false result
                                    // without restoring the backup.
                                    return false;
                                }
                            };

                            digitalSignatureAuthAppli.PostCancelAction = () =>
                            {
                                // When targets remain, signing stopped partway, so the backup is
                                // restored. When the queue is empty, everything was already signed
                                // and nothing is restored.
                                if (targets.Count > 0)
                                {
                                    postProcessAppli.restoreAppliData(capturedIdentifier);
                                }

                            };

                            methodName = "SignWithDigitalAuthentication";
                            // The loop returns on any non-zero status. On status 0, the queue
                            // shrinks only through the callback, so the loop keeps calling
                            // startNextDigitalSign until the callback has emptied it.
                            while (targets.Count > 0)
                            {
                                rv = startNextDigitalSign();
                                // Status 3 returns without restoring or clearing the queue, so the
                                // callback flow can resume.
                                if(rv.procStatus == 3)
                                {
                                    return rv;
                                }
                                else if (rv.procStatus != 0)
                                {
                                    // Targets are cleared before restoring, so PostCancelAction
                                    // does not restore a second time.
                                    targets.Clear();

                                    postProcessAppli.restoreAppliData(identifier);
                                    return rv;
                                }

                            }
                        }
                    }
                    else
                    {


                        // others[0] holds the certificate and others[1] holds the PKCS#11 object,
                        // which may be null.
                        rv = selectCertificateUI(signInfo);
                        if (rv.procStatus != 0)
                        {
                            postProcessAppli.restoreAppliData(identifier);
                            return rv;
                        }
                        var certificate = (X509Certificate2)rv.others[0];
                        Pkcs11 pkcs11Obj = (Pkcs11)rv.others[1];


                        //　署名処理（バイナリを拡張IFを使って書き込む) 【申請共通処理】
                        foreach (var baseProcId in procIdList2)
                        {
                            if (!signProcIdList2.Contains(baseProcId))
                            {

                                var sendProcIdFolder = AppliCommonUtility.getProcFolderPath(identifier, baseProcId);
                                var sigClass = new SignatureClass();
                                var sendProcIdConfFileNameList = new List<string>();
                                if (communalProcIdList.Contains(baseProcId))
                                {
                                    if (removeKouseiFileNameListMap.ContainsKey(baseProcId))
                                    {
                                        sendProcIdConfFileNameList = removeKouseiFileNameListMap[baseProcId];
                                    }
                                    else
                                    {
                                        sendProcIdConfFileNameList = signProcIdList.Join(applyInfoBeanList, x => x, y => y.normalOrSendProcId, (x, y) => new { x, y }).Where(z => z.y.procId == baseProcId).Select(z => z.y.normalOrSendProcId).ToList();
                                    }
                                }
                                else
                                {
                                    sendProcIdConfFileNameList.Add(konseiFileName);
                                }

                                methodName = "signature";
                                foreach (var confFileName in sendProcIdConfFileNameList)
                                {
                                    rv = sigClass.signature(sendProcIdFolder, certificate, confFileName, pkcs11Obj, bAddSignFlag, signatureId, signInfo);
                                    if (rv.procStatus != 0)
                                    {
                                        // Signature and cryptographic exceptions reported as -1
                                        // are shown to the user and recast as status 1.
                                        if (rv.procStatus == -1)
                                        {
                                            //署名例外の場合
                                            if (rv.cause is SignatureException || rv.cause is CryptographicException)
                                            {
                                                webBrowser.InvokeScript("showNotificationDialog", new object[] { rv.errorInfo });
                                                FormeGovLogger.writeExceptionMessage("signatureClass", methodName, rv.cause);
                                                rv.procStatus = 1;   //暗号系エラー
                                            }
                                        }
                                        // The token session is logged out and closed on every
                                        // exit, success or failure.
                                        if (pkcs11Obj != null)
                                        {
                                            pkcs11Obj.Logout();
                                        }
                                        if (pkcs11Obj != null)
                                        {
                                            pkcs11Obj.CloseSession();
                                        }
                                        postProcessAppli.restoreAppliData(identifier);
                                        return rv;
                                    }
                                }
                            }
                        }
                        if (pkcs11Obj != null)
                        {
                            pkcs11Obj.Logout();
                        }
                        if (pkcs11Obj != null)
                        {
                            pkcs11Obj.CloseSession();
                        }
                    }
                }

                methodName = "sendAppliData";
                // The second send runs with signing off, after the signatures are written. When
                // the digital authentication path is taken, this send still runs right after the
                // loop.
                rv = sigAppli.sendAppliDataPartSignGroup(identifier, procIdList2, konseiFileName, DIV_SIZE, false, saveFlag);
                if (rv.procStatus != 0)
                {
                    postProcessAppli.restoreAppliData(identifier);
                    return rv;
                }
            }
            return rv;
        }
    }
}
