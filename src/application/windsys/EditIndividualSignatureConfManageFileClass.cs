/*
 * Merges separately signed configuration files into a procedure's kousei.xml, and gathers other
 * procedures' files into one procedure folder. editIndividualSignatureConfManageFile checks its
 * inputs and sorts the source XML files so that, within each procedure ID, files carrying 申請書属性情報
 * come first. It then hands each file, together with the parent document, to Signature, which
 * builds 添付書類属性情報 entries and inserts them before 手数料情報. The parent is saved only after every file
 * has been merged. individualSignatureBinding moves the files named in each other procedure's
 * configuration into the target folder and then deletes that procedure's folder. Both public
 * methods report failure through ReturnValues with -1 instead of throwing.
 */
using System;

using System.Collections.Generic;
using System.Xml;
using System.Reflection;
using System.IO;
using zentaLio.application;
using System.Linq;
using System.Xml.Linq;
using zentaLio.application.common;

namespace zentaLio.application.windsys
{
    public class EditIndividualSignatureConfManageFileClass
    {
        /// <summary>
        /// Passed with a distinct per-check code to each FormApplicationException raised here, so
        /// every validation failure carries this value alongside its own code.
        /// </summary>
        private const string CLASS_NO = "0";

        /// <summary>
        /// 個別署名対応：構成情報編集クラス
        /// </summary>
        /// <param name="dummyFilePathList">事前作成の辞典構成ファイルパス(複数受付)</param>
        /// <param name="procId">手続ID</param>
        /// <param name="identifier">識別子</param>
        /// <param name="attachedFileNameList">添付書類様式名称リスト</param>
        /// <param name="deleteDummyKouseiFileNameList">削除対象のダミー構成ファイル名</param>
        /// <returns>正常(0)…return 0   異常(-1)…return -1(エラー情報取得メソッドで取得)</returns>
        public ReturnValues editIndividualSignatureConfManageFile(List<string> dummyFilePathList, string procId, string identifier, List<string> attachedFileNameList, List<string> deleteDummyKouseiFileNameList)
        {
            // The matching end message is written in finally, so it is logged on early validation
            // returns and on caught exceptions alike.
            FormeGovLogger.writeStartMessage(GetType().Name, MethodBase.GetCurrentMethod().Name);

            try
            {
                // An empty list returns error 4001; a null list instead throws here and ends in
                // the catch as 9999.
                if (dummyFilePathList.Count == 0)
                {
                    string val = "dummyProcIdList:null";
                    return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4001, val, CLASS_NO, "001"));
                }

                foreach (string dummyFilePath in dummyFilePathList)
                {
                    // Only the containing directory is checked, not the file; a missing file fails
                    // later at Load and ends as 9999. A bare file name yields an empty directory
                    // name, which Directory.Exists reports as false.
                    if (!Directory.Exists(Path.GetDirectoryName(dummyFilePath)))
                    {
                        string val = "dummyFilePath:notExist";
                        return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4001, val, CLASS_NO, "002"));
                    }
                }

                if (String.IsNullOrEmpty(procId))
                {
                    string val = "procId:null";
                    return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4001, val, CLASS_NO, "003"));
                }

                // identifier is not validated in this method. filesKousei[0] is read before
                // merging, so an empty result throws there and surfaces as 9999.
                string[] filesKousei = Directory.GetFiles(AppliCommonUtility.getProcFolderPath(identifier, procId), "kousei.xml");

                XmlDocument xmlDoc = new XmlDocument();                
                // Tuple fields: first 手続ID text or "", rank 1 when 申請書属性情報 exists else 2, source
                // path, and the attachment name at the same index.
                var sortedNameList = new List<(string, int, string, string)>();

                //添付書類であるか申請書であるかを判断して、申請書を先に登録する。
                for (int i = 0; i < dummyFilePathList.Count; i++)
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(dummyFilePathList[i]);
                    ConfInfoFile document = new ConfInfoFile(doc);
                    List<string> docAppliKind = document.getInnerTextByTagName("手続ID");
                    List<string> applicationCreate = document.getInnerTextByTagName("申請書属性情報");

                    // attachedFileNameList must be at least as long as dummyFilePathList, or the
                    // index throws. Example: a file with 手続ID "P1" and an application block
                    // becomes ("P1", 1, path, name).
                    sortedNameList.Add((docAppliKind?.Count > 0 ? docAppliKind.First() : "", applicationCreate?.Count > 0 ? 1 : 2, dummyFilePathList[i], attachedFileNameList[i]));
                }

                // OrderBy is stable, so ties keep input order. Example: (P2,2),(P1,2),(P1,1)
                // becomes (P1,1),(P1,2),(P2,2). An empty 手続ID sorts before any non-empty one.
                sortedNameList = sortedNameList.OrderBy(s => s.Item1).ThenBy(s => s.Item2).ToList();

                dummyFilePathList = (sortedNameList.Select(s => s.Item3).ToList());
                var attachedFileNameList2 = (sortedNameList.Select(s => s.Item4).ToList());
                // Writes the reordered names back into the caller's list object, so the caller
                // sees the new order. Paths and names stay paired by index.
                for(int i = 0; i < attachedFileNameList2.Count; i++)
                {
                    attachedFileNameList[i] = attachedFileNameList2[i];
                }
                

                //完成版構成情報(親)を読み込む
                xmlDoc.Load(filesKousei[0]);

                for (int i = 0; i < dummyFilePathList.Count; i++)
                {
                    // Signature mutates xmlDoc in place and returns it, so entries accumulate in
                    // the sorted order.
                    xmlDoc = Signature(dummyFilePathList[i], xmlDoc, attachedFileNameList[i], deleteDummyKouseiFileNameList);
                    //構成情報子ファイルの読込が終わったら、子ファイルを削除する
                    if (deleteDummyKouseiFileNameList.Contains(Path.GetFileName(dummyFilePathList[i])))
                    {
                        // The source file is deleted right after its merge. If a later file fails,
                        // files already deleted stay gone, while kousei.xml, which is saved only
                        // at the end, is left unchanged.
                        File.Delete(dummyFilePathList[i]);
                    }
                    if (xmlDoc == null)
                    {
                        string val = "confInfoCount:over";
                        return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(2012, val, CLASS_NO, "006"));
                    }
                }

                //最後に、完成した構成情報を保存する
                AppliCommonUtility.SaveXml(xmlDoc, Path.Combine(AppliCommonUtility.getProcFolderPath(identifier, procId), "kousei.xml"));

                return new ReturnValues(0);
            }
            catch (Exception ex)
            {
                // Any exception, including index, null and I/O errors raised above, becomes code
                // 9999 with the exception message.
                return new ReturnValues(-1, 9999, "FATAL", ex.Message, ex);
            }
            finally
            {
                FormeGovLogger.writeEndMessage(GetType().Name, MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 構成情報を由来元の構成情報に付け加える
        /// </summary>
        /// <param name="filePath">付け加えるファイルのパス</param>
        /// <param name="document">由来元の構成情報</param>
        /// <param name="attachedFileName">添付書類様式名称</param>
        /// <returns>整形したXML</returns>
        private XmlDocument Signature(string filePath, XmlDocument document, string attachedFileName, List<string> deleteDummyKouseiFileNameList)
        {
            // Keys run "1", "2", … in insertion order. Each value is a nine-item list: parent tag,
            // then four tag/value pairs (種別, 名称, ファイル名称, 提出情報), read by fixed index below.
            Dictionary<string, List<string>> appendTagList = new Dictionary<string, List<string>>();//付け加えるタグ
            int appendTagListKeyCount = 0;

            //添付書類の”様式”を添付書類として付け足す
            if (!deleteDummyKouseiFileNameList.Contains(Path.GetFileName(filePath)))
            {
                // A file whose name is not in the delete list is itself registered as an
                // attachment, under attachedFileName, with 提出情報 "1".
                List<string> appendAttachedTagList = new List<string>();
                appendAttachedTagList.Add("添付書類属性情報");
                appendAttachedTagList.Add("添付種別");
                appendAttachedTagList.Add("添付");
                appendAttachedTagList.Add("添付書類名称");
                appendAttachedTagList.Add(attachedFileName);
                appendAttachedTagList.Add("添付書類ファイル名称");
                appendAttachedTagList.Add(Path.GetFileName(filePath));
                appendAttachedTagList.Add("提出情報");
                appendAttachedTagList.Add("1");

                appendTagListKeyCount++;
                appendTagList.Add(appendTagListKeyCount.ToString(), appendAttachedTagList);
            }

            XmlDocument _document = new XmlDocument();
            _document.Load(filePath);

            XmlElement elementNotProcIdent = _document.DocumentElement;
            XmlNodeList applicKindList = elementNotProcIdent.GetElementsByTagName("申請種別");
            // If 申請種別 is absent, Item(0) is null and InnerText throws, which the caller reports as
            // 9999. Any value other than the two handled kinds adds nothing beyond the entry
            // above.
            string applicKind = applicKindList.Item(0).InnerText;
            //申請書作成時
            if ("申請書作成".Equals(applicKind))
            {
                XmlNodeList applicAttrList = elementNotProcIdent.GetElementsByTagName("申請書属性情報");
                // One entry per 申請書属性情報, each with 添付種別 fixed to "添付".
                for (int i = 0; i < applicAttrList.Count; i++)
                {
                    List<string> appendApplicTagList = new List<string>();
                    appendApplicTagList.Add("添付書類属性情報");
                    appendApplicTagList.Add("添付種別");
                    appendApplicTagList.Add("添付");

                    XmlNodeList appliAttrChildList = (applicAttrList.Item(i).ChildNodes);
                    // Tag/value pairs are added in the order the children appear, so their element
                    // order follows the source. Both 申請書様式名称 and 申請書ファイル名称 must be present; with
                    // either one missing, the list has seven items and index 7 in the insertion
                    // loop throws.
                    for (int j = 0; j < appliAttrChildList.Count; j++)
                    {
                        string nodeName = appliAttrChildList.Item(j).Name;
                        if ("申請書様式名称".Equals(nodeName))
                        {
                            appendApplicTagList.Add("添付書類名称");
                            appendApplicTagList.Add(appliAttrChildList.Item(j).InnerText);
                        }
                        if ("申請書ファイル名称".Equals(nodeName)) {
                            appendApplicTagList.Add("添付書類ファイル名称");
                            appendApplicTagList.Add(appliAttrChildList.Item(j).InnerText);
                        }
                    }
                    appendApplicTagList.Add("提出情報");
                    appendApplicTagList.Add("1");

                    appendTagListKeyCount++;
                    appendTagList.Add(appendTagListKeyCount.ToString(), appendApplicTagList);

                }

            } else if ("添付書類署名".Equals(applicKind)) //添付書類署名時
            {

                List<string> appendAttachedTagList = new List<string>();

                // An entry is added only when 添付種別 exists. 添付書類名称, 添付書類ファイル名称 and 提出情報 must then
                // exist as well, since Item(0) is read for each; only the first occurrence of each
                // tag is used.
                applicKindList = elementNotProcIdent.GetElementsByTagName("添付種別");
                if (applicKindList.Count > 0)
                {
                    appendAttachedTagList.Add("添付書類属性情報");
                    appendAttachedTagList.Add("添付種別");
                    appendAttachedTagList.Add(applicKindList.Item(0).InnerText);

                    appendAttachedTagList.Add("添付書類名称");
                    applicKindList = elementNotProcIdent.GetElementsByTagName("添付書類名称");
                    appendAttachedTagList.Add(applicKindList.Item(0).InnerText);

                    appendAttachedTagList.Add("添付書類ファイル名称");
                    applicKindList = elementNotProcIdent.GetElementsByTagName("添付書類ファイル名称");
                    appendAttachedTagList.Add(applicKindList.Item(0).InnerText);

                    appendAttachedTagList.Add("提出情報");
                    applicKindList = elementNotProcIdent.GetElementsByTagName("提出情報");
                    appendAttachedTagList.Add(applicKindList.Item(0).InnerText);
                    appendTagListKeyCount++;
                    appendTagList.Add(appendTagListKeyCount.ToString(), appendAttachedTagList);
                }
            }

            XmlElement ele = document.DocumentElement;
            // If 構成情報 is missing, ele2 is null and insertion throws.
            XmlNode ele2 = ele.SelectSingleNode("/DataRoot/構成情報");
            // If 手数料情報 is missing, elem3 is null and XmlNode.InsertBefore appends at the end
            // instead.
            XmlNode elem3 = ele.SelectSingleNode("/DataRoot/構成情報/手数料情報");

            //追加する項目
            for (int i = 1; i <= appendTagList.Count; i++)
            {
                // Keys are looked up by i.ToString(), matching the counter used when adding.
                // Because each entry goes just before 手数料情報, entries keep their key order.
                // Example: key "1" for the file itself plus "2" and "3" for two application blocks
                // gives three 添付書類属性情報 elements in that order.
                XmlElement element3 = document.CreateElement(appendTagList[i.ToString()][0]);
                ele2.InsertBefore(element3, elem3);

                XmlElement element4 = document.CreateElement(appendTagList[i.ToString()][1]);
                element4.AppendChild(document.CreateTextNode(appendTagList[i.ToString()][2]));
                element3.AppendChild(element4);

                element4 = document.CreateElement(appendTagList[i.ToString()][3]);
                // An empty or null name leaves the element without a text node. Items 2 and 8
                // always get one, even when empty.
                if (!string.IsNullOrEmpty(appendTagList[i.ToString()][4])) {
                    element4.AppendChild(document.CreateTextNode(appendTagList[i.ToString()][4]));
                }
                element3.AppendChild(element4);

                element4 = document.CreateElement(appendTagList[i.ToString()][5]);
                if (!string.IsNullOrEmpty(appendTagList[i.ToString()][6])) {
                    element4.AppendChild(document.CreateTextNode(appendTagList[i.ToString()][6]));
                }
                element3.AppendChild(element4);

                element4 = document.CreateElement(appendTagList[i.ToString()][7]);
                element4.AppendChild(document.CreateTextNode(appendTagList[i.ToString()][8]));
                element3.AppendChild(element4);
            }
            // Returns the same instance that was passed in, already modified.
            return document;
        }

        public ReturnValues individualSignatureBinding(string identifier, string procId, string[] otherProcList)
        {
            FormeGovLogger.writeStartMessage(GetType().Name, MethodBase.GetCurrentMethod().Name);

            try
            {
                if (String.IsNullOrEmpty(identifier))
                {
                    string val1 = "identifier:null";
                    return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4001, val1, CLASS_NO, "007"));
                }

                if (String.IsNullOrEmpty(procId))
                {
                    string val2 = "procId:null";
                    return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4001, val2, CLASS_NO, "008"));
                }

                // A null array throws here instead and ends as 9999.
                if (otherProcList.Length == 0)
                {
                    string val2 = "otherProcList:null";
                    return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4001, val2, CLASS_NO, "009"));
                }

                //他の手続ファイルをのをプロセスフォルダに移動
                string MOVEPATH = AppliCommonUtility.getProcFolderPath(identifier, procId);
                // Each other procedure is handled completely before the next: attachments,
                // application files, its kousei file (moved with overwrite, replacing a same-named
                // file in the target), then recursive deletion of its folder. A failure midway
                // leaves earlier procedures already moved and deleted.
                foreach (string document in otherProcList)
                {
                    // A recursive snapshot taken before any move. Files from subfolders land flat
                    // in the target folder.
                    string[] files = Directory.GetFiles(AppliCommonUtility.getProcFolderPath(identifier, document), "*", SearchOption.AllDirectories);
                    // Searches the top directory only. The first match is used, and no match
                    // throws at filesKousei[0].
                    string[] filesKousei = Directory.GetFiles(AppliCommonUtility.getProcFolderPath(identifier, document), "kousei*.xml");

                    XDocument xd = XDocument.Load(filesKousei[0]);

                    //添付書類ファイルを同じプロセスフォルダに保存
                    var kouseiInfosAtt = xd.Element("DataRoot").Element("構成情報").Elements("添付書類属性情報");
                    foreach (string strfile in files)
                    {
                        foreach (var kouseiInfo in kouseiInfosAtt)
                        {
                            // Names are compared without extension, so for a listed "doc.pdf" a
                            // file "doc.xml" is moved as well. File.Move here does not overwrite,
                            // so an existing target name throws.
                            if (Path.GetFileNameWithoutExtension(Path.GetFileName(kouseiInfo.Element("添付書類ファイル名称").Value)).Equals(Path.GetFileNameWithoutExtension(strfile)))
                            {
                                File.Move(strfile, Path.Combine(MOVEPATH, Path.GetFileName(strfile)));
                                break;
                            }
                        }
                    }

                    //申請書ファイルを同じプロセスフォルダに保存
                    var kouseiInfosApp = xd.Element("DataRoot").Element("構成情報").Elements("申請書属性情報");
                    foreach (string strfile in files)
                    {
                        foreach (var kouseiInfo in kouseiInfosApp)
                        {
                            // A missing 申請書ファイル名称 or 申請書様式ID element makes .Value throw, ending as
                            // 9999.
                            if (Path.GetFileNameWithoutExtension(kouseiInfo.Element("申請書ファイル名称").Value).Equals(Path.GetFileNameWithoutExtension(strfile)))
                            {
                                File.Move(strfile, Path.Combine(MOVEPATH, Path.GetFileName(strfile)));
                                break;
                            }

                            //様式IDが同じかつ申請書FILE名称が1のファイル
                            if (Path.GetFileNameWithoutExtension(kouseiInfo.Element("申請書様式ID").Value).Equals(Path.GetFileNameWithoutExtension(strfile))
                            && Path.GetFileNameWithoutExtension(kouseiInfo.Element("申請書ファイル名称").Value)
                            .Substring(Path.GetFileNameWithoutExtension(kouseiInfo.Element("申請書ファイル名称").Value).Length - 1).Equals("1"))
                            {
                                // Reached when the file's base name equals 申請書様式ID and the base of
                                // 申請書ファイル名称 ends in "1". Example: ID "F01" with file name
                                // "F01_1.xml" moves "F01.pdf". An empty 申請書ファイル名称 makes
                                // Substring(-1) throw.
                                File.Move(strfile, Path.Combine(MOVEPATH, Path.GetFileName(strfile)));
                                break;
                            }
                        }
                    }

                    //構成情報ファイルも保存
                    File.Move(filesKousei[0], Path.Combine(MOVEPATH, Path.GetFileName(filesKousei[0])), true);
                    //プロセスフォルダを削除
                    Directory.Delete(AppliCommonUtility.getProcFolderPath(identifier, document), true);
                }

                // Success is returned only after every listed procedure has been moved and its
                // folder deleted.
                return new ReturnValues(0);
            }
            catch (Exception ex)
            {
                return new ReturnValues(-1, 9999, "FATAL", ex.Message, ex);
            }
            finally
            {
                FormeGovLogger.writeEndMessage(GetType().Name, MethodBase.GetCurrentMethod().Name);
            }
        }
    }
}
