/*
 * Manages the XML working files of applications kept under a client work folder. It checks names,
 * builds per-identifier and per-procedure folder paths, reads and writes UTF-8 XML, and copies
 * confirmation-info, application, style-sheet and attached files between folders. Two
 * transcription paths apply rules from a tag-mapping file to application documents held in memory
 * and save those documents only if at least one rule succeeded. Most public entry points log their
 * start and end and turn failures into a ReturnValues with status -1 instead of throwing;
 * initialize must run before getWorkFolderPath, because the work folder path is a field set there.
 * The later methods load confirmation-info files into a ConfInfoDataBean, join the collected lists
 * into a ";;;"-separated form body and POST it to the server, and other methods list and download
 * cloud-saved data.
 */
using zentaLio.application.common;
using zentaLio.application.minezo;
using zentaLio.application.windsys.common;
using zentaLio.Properties;
using ICSharpCode.SharpZipLib.Checksum;
using ICSharpCode.SharpZipLib.Zip;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

namespace zentaLio.application.windsys
{
    /// <summary>
    /// Serializable application object that carries per-call state in instance fields: the
    /// validated work folder path and the cursor over tag values. Calls that share an instance
    /// therefore see each other's state. Most public methods return a ReturnValues whose procStatus
    /// is 0 on success and -1 on failure, with the cause attached. A few methods throw instead,
    /// such as the two-argument importAppliData and the private copy helpers.
    /// </summary>
    [Serializable]
    public sealed class FileManageAppli : AbstractAppli
    {
        /// <summary>
        /// Holds the same "12" that every FormApplicationException in this class passes as a
        /// literal, so editing this constant alone changes none of those calls.
        /// </summary>
        private const string CLASS_NO = "12";
        private const int ERROR_REFERENCE = 2009;
        /// <summary>
        /// Set only by createWorkFolderFile, and only after the folder is confirmed to exist.
        /// getWorkFolderPath builds every per-procedure path from it, so each operation must call
        /// initialize (or createWorkFolderFile directly) before asking for a path.
        /// </summary>
        private string workFolderPath;
        /// <summary>
        /// Replaced on each accessWorkXMLFileByTagName call. firstTagValue then starts a fresh
        /// enumerator over the new list.
        /// </summary>
        private ArrayList tagValueList;
        /// <summary>
        /// Cursor shared by hasNextTagValue and nextTagValue. After a new
        /// accessWorkXMLFileByTagName it still points into the previous list until firstTagValue is
        /// called again.
        /// </summary>
        private IEnumerator tagValueIterator;
        private string importIdentifierName;
        private string importProcName;
        private string importFolder;
        private string installFolderPath;
        /// <summary>
        /// Read only by getConfInfoFileCount and getConfInfoFileName, and both treat null as an
        /// empty list.
        /// </summary>
        private string[] confInfoFilenames;
        /// <summary>
        /// Caption handed to the attached-file chooser in referAttachedFile.
        /// </summary>
        private const string DIALOG_MESSAGE = "添付ファイルを参照";
        /// <summary>
        /// Fills tags in one or more application files with text built from the confirmation info
        /// and from literal rule values. It checks the arguments, reads the confirmation info from
        /// the kouseiProcId folder (or the procId folder), and reads the tag mapping and every
        /// application file from the procId folder. It then runs each mapping rule and writes all
        /// application files back only if at least one rule completed. Returns status 0 on success
        /// and -1 with a cause on any failure.
        /// </summary>
        public ReturnValues transcribeConfInfo(string identifierName, List<string> appliFilenames, string procId, string tagMappingName, string confInfoName, string kouseiProcId)
        {
            // The start message is paired with the end message in finally, so both are logged
            // whichever branch returns.
            FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            try
            {
                // パラメータチェック
                if (appliFilenames == null)
                {
                    string messageInfo = "appliFilenames:null";
                    string messageId = "011";
                    return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4001, messageInfo, "12", messageId, 128, "transcribeConfInfo"), null);
                }
                // Every name must pass AppliCommon.isFilename before any folder is touched. The
                // first bad name ends the call with status -1 and puts that name in the message.
                // An empty list passes these checks; the method then reads no application files
                // and has nothing to save.
                foreach (string appliFilename in appliFilenames)
                {
                    if (!AppliCommon.isFilename(appliFilename))
                    {
                        string messageInfo = "appliFilenames:" + appliFilename;
                        string messageId = "012";
                        return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4006, messageInfo, "12", messageId, 139, "transcribeConfInfo"), null);
                    }
                }
                // The checks run in a fixed order, and identifierName is checked last even though
                // it is used first. When several arguments are bad, the caller sees the earliest
                // failing check in this sequence.
                if (string.IsNullOrEmpty(procId))
                {
                    string messageInfo = "procId:null";
                    string messageId = "001";
                    return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4001, messageInfo, "12", messageId, 147, "transcribeConfInfo"), null);
                }
                if (string.IsNullOrEmpty(tagMappingName))
                {
                    string messageInfo = "tagMappingName:null";
                    string messageId = "002";
                    return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4001, messageInfo, "12", messageId, 154, "transcribeConfInfo"), null);
                }
                if (string.IsNullOrEmpty(confInfoName))
                {
                    string messageInfo = "confInfoName:null";
                    string messageId = "003";
                    return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4001, messageInfo, "12", messageId, 161, "transcribeConfInfo"), null);
                }
                if (!AppliCommon.isFilename(tagMappingName))
                {
                    string messageInfo = "tagMappingFileName:" + tagMappingName;
                    string messageId = "004";
                    return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4006, messageInfo, "12", messageId, 169, "transcribeConfInfo"), null);
                }
                if (!AppliCommon.isFilename(confInfoName))
                {
                    string messageInfo = "confInfoName:" + confInfoName;
                    string messageId = "005";
                    return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4006, messageInfo, "12", messageId, 177, "transcribeConfInfo"), null);
                }
                if (string.IsNullOrEmpty(identifierName))
                {
                    string messageInfo = "identifierName:null";
                    string messageId = "006";
                    return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(1007, messageInfo, "12", messageId, 185, "transcribeConfInfo"), null);
                }
                // 手続種別領域、アプリケーション領域、保存領域への絶対パスの確認
                string[] procIds = new string[1];
                string[] procIds2 = new string[1];
                // procIds selects the folder the confirmation info is read from: kouseiProcId, or
                // procId when the two are equal. For example, procId "P1" and kouseiProcId "K1"
                // read the confirmation info under the K1 folder, while the tag mapping and
                // application files still come from the P1 folder through procIds2.
                if (procId.Equals(kouseiProcId))
                {
                    procIds[0] = procId;
                }
                else
                {
                    procIds[0] = kouseiProcId;
                }
                procIds2[0] = procId;
                // Only the procId folder is passed to initialize for checking. initialize also
                // sets workFolderPath, which every getWorkFolderPath call below depends on.
                initialize(identifierName, procIds2);
                string confInfoPath = Path.Combine(getWorkFolderPath(identifierName, procIds, 0), confInfoName);
                // FilePathMaxLength is a resource string parsed on every call. A longer combined
                // path is refused before the file is opened. A non-numeric resource makes
                // int.Parse throw, and that failure reaches the general catch.
                if (int.Parse(zentaLioCommonResources.FilePathMaxLength) < confInfoPath.Length)
                {
                    string messageInfo = "filePath:overMax";
                    string messageId = "007";
                    return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4001, messageInfo, "12", messageId, 211, "transcribeConfInfo"), null);
                }
                // 取得した手続領域の中に、申請情報があるかどうかの判定
                FileInfo confInfoFile = FileInfoUtill.GetFileInfoInstance(confInfoPath);
                // Read confInfo file.
                XmlDocument confInfoDoc = parseConfInfo(confInfoFile);
                // 取得したアプリケーション領域の中に、取得データのファイルがあるかどうかの判定
                string tagMappingFileName = Path.Combine(getWorkFolderPath(identifierName, procIds2, 0), tagMappingName);
                // A missing or malformed tag-mapping file makes parseTagMappingFile throw a
                // FormApplicationException. That exception is not caught here, so it reaches the
                // general catch as status -1 with 9999.
                FileInfo tagMappingFile = FileInfoUtill.GetFileInfoInstance(tagMappingFileName);
                // Read TagMapping.ｘｍｌファイル
                XmlDocument tagMappingDoc = parseTagMappingFile(tagMappingFile);
                TagMappingFile TagMappingFile;
                try
                {
                    // Wrapping the document can fail with FormIllegalDocumentException. That
                    // failure is returned as 3013 with the mapping file path and the exception
                    // message, before any application file is read.
                    TagMappingFile = new TagMappingFile(tagMappingDoc);
                }
                catch (FormIllegalDocumentException e)
                {
                    string messageInfo = "filePath:" + tagMappingFile.FullName;
                    string messageInfo2 = "message:" + e.Message;
                    string[] messageInfo3 = new string[] { messageInfo, messageInfo2 };
                    string messageId = "008";
                    return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(3013, messageInfo3, "12", messageId, e, "transcribeConfInfo", 235), null);
                }
                // Read appliFile.
                int number = appliFilenames.Count;
                // All application files are parsed up front, in list order. A missing or malformed
                // file therefore stops the call before any rule runs and before anything is
                // written. The two arrays stay aligned by index so each document can later be
                // saved to the file it came from.
                FileInfo[] appliFiles = new FileInfo[number];
                AppliFile[] appliFileNodes = new AppliFile[number];
                for (int i = 0; i < number; i++)
                {
                    string appliFileName = Path.Combine(getWorkFolderPath(identifierName, procIds2, 0), appliFilenames[i]);
                    appliFiles[i] = FileInfoUtill.GetFileInfoInstance(appliFileName);
                    XmlDocument appliDoc = parseAppliFile(appliFiles[i]);
                    appliFileNodes[i] = new AppliFile(appliDoc);
                }
                // Counts the rules that finished without a warning. The count gates the
                // write-back, so if every rule raises a warning, no file is rewritten.
                int ruleCount = 0;
                TagMappingFile.GetRuleList().ForEach(
                    rule =>
                    {
                        // Fresh lists and text for each rule. Elements of one rule never leak into
                        // the next rule's posting string.
                        ArrayList applitags = new ArrayList();
                        ArrayList childApplitags = new ArrayList();
                        System.Text.StringBuilder postingstring = new System.Text.StringBuilder();
                        try
                        {
                            // ルールに含まれるすべてのタグを取得
                            rule.GetRuleElementList().ForEach(element =>
                            {
                                // Sorts each element by its type code. Codes 1 and 2 collect
                                // target tags. Codes 3 and 4 add text to the posting string in
                                // rule order. Any other code is ignored.
                                switch (element.getType())
                                {
                                    case 1:
                                        applitags.Add(element);
                                        break;
                                    case 2:
                                        childApplitags.Add(element);
                                        break;
                                    // Code 3 looks its text up in the confirmation info. A missing
                                    // node raises a warning here, which abandons the rest of this
                                    // rule before any application document is changed.
                                    case 3:
                                        //「申請情報」ファイルより対応する情報を取得して、文字列をコピーする
                                        postingstring.Append(getPostingString(confInfoDoc, element));
                                        break;
                                    // Code 4 adds its own value as literal text. For example, a
                                    // code-3 element yielding "Tokyo" followed by a code-4 value
                                    // "-shi" gives "Tokyo-shi".
                                    case 4:
                                        postingstring.Append(element.getValue());
                                        break;
                                }
                            }
                           );
                            // The posting string is complete only after the whole element loop.
                            // That is why tags are collected first and given the string
                            // afterwards: a tag listed before the text pieces still receives the
                            // full text.
                            if (applitags.Count > 0)
                            {
                                // 同じルール内にある取得データタグのリストを更新して、取得データファイルに書き込む内容を取得する
                                TagMappingAppliTag[] applitaglist = getTagMappingAppliTags(applitags, postingstring.ToString());
                                // 取得した取得データのタグを、アプリ情報のタグ上書きする
                                replaceTagValue(appliFileNodes, applitaglist);
                            }
                            // Child tags get the same posting string as ordinary tags but are
                            // written through replaceLastTagValue, which addresses them by tag
                            // value rather than by XPath.
                            if (childApplitags.Count > 0)
                            {
                                TagMappingChildAppliTag[] childApplitaglist = getTagMappingChildAppliTags(childApplitags, postingstring.ToString());
                                replaceLastTagValue(appliFileNodes, childApplitaglist);
                            }
                            // Reached only when the rule ran to the end. A warning skips this
                            // increment, so that rule does not count toward the write-back gate.
                            ruleCount++;
                        }
                        catch (FormApplicationWarningException e)
                        {
                            // Only warnings are absorbed per rule. Each one is logged at debug
                            // level with the current ruleCount and the exception's info strings,
                            // e.g. "ruleCount:2,xPath:/a/b". Any other exception leaves ForEach
                            // and ends the whole call through the outer catch, with nothing saved.
                            string[] info = e.getErrorInfo();
                            if (info != null)
                            {
                                System.Text.StringBuilder debugInfo = new System.Text.StringBuilder();
                                debugInfo.Append("ruleCount:").Append(ruleCount.ToString());
                                for (int i = 0; i < info.Length; i++)
                                {
                                    debugInfo.Append(",").Append(info[i]);
                                }
                                string debug = debugInfo.ToString();
                                FormeGovLogger.writeDebugMessage(new string[] { debug });
                            }
                        }
                    }
                );
                // xml出力
                if (ruleCount > 0)
                {
                    // Each document is written back by index to the file it was read from. This
                    // happens whether or not a rule touched that particular document.
                    for (int i = 0; i < appliFileNodes.Length; i++)
                    {
                        saveFile(appliFiles[i], appliFileNodes[i].getString());
                    }
                }
                return new ReturnValues(0, 0, string.Empty, string.Empty, null, null);
            }
            catch (SecurityException e)
            {
                string messageInfo = "message:" + e.Message;
                string messageId = "092";
                return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(9999, messageInfo, "12", messageId, e, 355, "transcribeConfInfo"), null);
            }
            catch (Exception e)
            {
                // Any other failure, including the FormApplicationException thrown by the parse
                // helpers, becomes status -1 with 9999 and the exception's message.
                return new ReturnValues(-1, 9999, "FATAL", e.Message, e, null);
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }
        /// <summary>
        /// Casts every collected element to TagMappingAppliTag and gives each the same posting
        /// string. ArrayList.ToArray throws InvalidCastException if an element has another type.
        /// The array holds the same tag objects that were collected, so the string is added to
        /// those objects.
        /// </summary>
        private TagMappingAppliTag[] getTagMappingAppliTags(ArrayList taglist, string postingstring)
        {
            TagMappingAppliTag[] result = (TagMappingAppliTag[])taglist.ToArray(typeof(TagMappingAppliTag));
            for (int i = 0; i < result.Length; i++)
            {
                result[i].addCopyString(postingstring);
            }
            return result;
        }
        /// <summary>
        /// Same as getTagMappingAppliTags, for child tags cast to TagMappingChildAppliTag.
        /// </summary>
        private TagMappingChildAppliTag[] getTagMappingChildAppliTags(ArrayList taglist, string postingstring)
        {
            TagMappingChildAppliTag[] result = (TagMappingChildAppliTag[])taglist.ToArray(typeof(TagMappingChildAppliTag));
            for (int i = 0; i < result.Length; i++)
            {
                result[i].addCopyString(postingstring);
            }
            return result;
        }
        /// <summary>
        /// Applies every tag's XPath and copy string to every application document, with files in
        /// the outer loop and tags in the inner one. Two files and three tags give six
        /// replacements, done in tag order within each file.
        /// </summary>
        private void replaceTagValue(AppliFile[] applifiles, TagMappingAppliTag[] applitags)
        {
            for (int i = 0; i < applifiles.Length; i++)
            {
                for (int j = 0; j < applitags.Length; j++)
                {
                    string xpath = applitags[j].getXPath();
                    string copystring = applitags[j].getCopyString();
                    applifiles[i].replaceTagValue(xpath, copystring);
                }
            }
        }
        /// <summary>
        /// Same nesting as replaceTagValue. The target here is named by the tag's value, and the
        /// work is handed to AppliFile.replaceLastTagValue.
        /// </summary>
        private void replaceLastTagValue(AppliFile[] applifiles, TagMappingChildAppliTag[] childapplitags)
        {
            for (int i = 0; i < applifiles.Length; i++)
            {
                for (int j = 0; j < childapplitags.Length; j++)
                {
                    string tag = childapplitags[j].getValue();
                    string copystring = childapplitags[j].getCopyString();
                    applifiles[i].replaceLastTagValue(tag, copystring);
                }
            }
        }
        /// <summary>
        /// Evaluates the element's XPath against the confirmation info and uses only the first node
        /// found. A null node list raises a warning (3002, "014"), so the caller skips the rule. A
        /// null node value becomes an empty string, so the rule still runs and writes empty text.
        /// The element must be a TagMappingConfInfoTag or the cast throws.
        /// </summary>
        private string getPostingString(XmlDocument confInfoDoc, XMLElement element)
        {
            string xPath = ((TagMappingConfInfoTag)element).getXPath();
            ArrayList nodes = OperateDocument.getNodesByOrderXPath(confInfoDoc, xPath);
            string val = null;
            if (nodes == null)
            {
                string messageInfo = "xPath:" + xPath;
                string messageId = "014";
                throw new FormApplicationWarningException(3002, messageInfo, "12", messageId, 479, "getPostingString");
            }
            val = OperateDocument.getValueByNode((XmlNode)nodes[0]);
            if (val == null)
            {
                return string.Empty;
            }
            return val;
        }
        /// <summary>
        /// Reads every value of the named tag from one work XML file in the procedure folder and
        /// returns them as the single item of others. It also keeps them in tagValueList for the
        /// first/next methods. On failure it returns -1 and leaves tagValueList unchanged.
        /// </summary>
        public ReturnValues accessWorkXMLFileByTagName(string identifierName, string procId, string workXmlFile, string tagName)
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            try
            {
                // パラメータチェック
                if (string.IsNullOrEmpty(procId))
                {
                    string messageInfo = "procId:null";
                    string messageId = "020";
                    return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4001, messageInfo, "12", messageId, 520, "accessWorkXMLFileByTagName"), null);
                }
                if (string.IsNullOrEmpty(workXmlFile))
                {
                    string messageInfo = "workXmlFile:null";
                    string messageId = "021";
                    return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4001, messageInfo, "12", messageId, 527, "accessWorkXMLFileByTagName"), null);
                }
                if (string.IsNullOrEmpty(tagName))
                {
                    string messageInfo = "tagName:null";
                    string messageId = "022";
                    return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4001, messageInfo, "12", messageId, 534, "accessWorkXMLFileByTagName"), null);
                }
                if (!AppliCommon.isFilename(workXmlFile))
                {
                    string messageInfo = "workXmlFile:" + workXmlFile;
                    string messageId = "023";
                    return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4006, messageInfo, "12", messageId, 542, "accessWorkXMLFileByTagName"), null);
                }
                if (string.IsNullOrEmpty(identifierName))
                {
                    string messageInfo = "identifierName:null";
                    string messageId = "024";
                    return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(1007, messageInfo, "12", messageId, 549, "accessWorkXMLFileByTagName"), null);
                }
                // 手続種別、申請書保存領域への絶対パスの確認
                string[] procIdList = new string[1];
                procIdList[0] = procId;
                // initialize checks the identifier and procedure folder and sets workFolderPath,
                // which the next getWorkFolderPath call needs.
                initialize(identifierName, procIdList);
                // 取得したアプリケーション領域の中に、取得データのファイルがあるかどうかの判定
                string workXmlPath = Path.Combine(getWorkFolderPath(identifierName, procIdList, 0), workXmlFile);
                if (int.Parse(zentaLioCommonResources.FilePathMaxLength) < workXmlPath.Length)
                {
                    string messageInfo = "filePath:overMax";
                    string messageId = "025";
                    return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4001, messageInfo, "12", messageId, 566, "accessWorkXMLFileByTagName"), null);
                }
                FileInfo workXmlFile2 = FileInfoUtill.GetFileInfoInstance(workXmlPath);
                // Uses the generic parse helper, so a missing file is reported as 2008 and
                // malformed XML as 3007.
                XmlDocument workXmlDoc = parseFile(workXmlFile2);
                // The same list object is stored in the field and returned. A caller that changes
                // the returned list also changes what firstTagValue walks.
                tagValueList = OperateDocument.getValuesByTagName(workXmlDoc, tagName);
                ArrayList actionResults = new ArrayList();
                actionResults.Add(tagValueList);
                return new ReturnValues(0, 0, string.Empty, string.Empty, null, actionResults);
            }
            catch (UnauthorizedAccessException e)
            {
                string messageInfo = "message:" + e.Message;
                string messageId = "025";
                return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(9999, messageInfo, "12", messageId, e, 587, "accessWorkXMLFileByTagName"), null);
            }
            catch (SecurityException e)
            {
                string messageInfo = "message:" + e.Message;
                string messageId = "093";
                return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(9999, messageInfo, "12", messageId, e, 593, "accessWorkXMLFileByTagName"), null);
            }
            catch (Exception e)
            {
                return new ReturnValues(-1, 9999, "FATAL", e.Message, e, null);
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }
        /// <summary>
        /// Moves the shared enumerator forward and reports whether it landed on an item, so it must
        /// be called before each nextTagValue. Returns false if firstTagValue has not run. Two
        /// calls in a row skip a value.
        /// </summary>
        public bool hasNextTagValue()
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            try
            {
                bool result = false;
                if (tagValueIterator != null)
                {
                    result = tagValueIterator.MoveNext();
                }
                return result;
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }
        /// <summary>
        /// Starts a new enumerator over tagValueList and returns the first value, or null when the
        /// list is empty or was never read. The enumerator already sits on the first item, so the
        /// pattern is firstTagValue, then hasNextTagValue and nextTagValue pairs. For values [a, b]
        /// that gives a, then true and b, then false.
        /// </summary>
        public string firstTagValue()
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            try
            {
                string result = null;
                if (tagValueList != null)
                {
                    tagValueIterator = tagValueList.GetEnumerator();
                    result = tagValueIterator.MoveNext() ? (string)tagValueIterator.Current : null;
                }
                return result;
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }
        /// <summary>
        /// Returns the enumerator's current item without moving it, so repeated calls return the
        /// same value. Returns null before firstTagValue has run.
        /// </summary>
        public string nextTagValue()
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            try
            {
                string result = null;
                if (tagValueIterator != null)
                {
                    result = (string)tagValueIterator.Current;
                }
                return result;
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }
        /// <summary>
        /// Opens the attached-file chooser. Returns status 0 with the chosen path as others[0], or
        /// status 1 with no results when the chooser returns null or an empty string, which is how
        /// a cancel reaches the caller.
        /// </summary>
        public ReturnValues referAttachedFile()
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            try
            {
                string attachedFile = ReferenceAttachedFileChooser.showDialog(DIALOG_MESSAGE);
                if (!string.IsNullOrEmpty(attachedFile))
                {
                    ArrayList actionResults = new ArrayList();
                    actionResults.Add(attachedFile);
                    return new ReturnValues(0, 0, string.Empty, string.Empty, null, actionResults);
                }
                return new ReturnValues(1, 0, string.Empty, string.Empty, null, null);
            }
            catch (Exception e)
            {
                return new ReturnValues(-1, 9999, "FATAL", e.Message, e, null);
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }
        /// <summary>
        /// Copies the applicant, contact and, optionally, presentation parts from the confirmation
        /// info of one procedure into the file of the same name in another procedure. The
        /// destination file must already exist and parse, because it is edited in place rather than
        /// replaced. Returns the saved XML as others[0].
        /// </summary>
        public ReturnValues copyConfInfo(string identifierName, string srcProcName, string destProcName, string confInfoName, string presentationOrgFlag)
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            try
            {
                // パラメータチェック
                if (string.IsNullOrEmpty(srcProcName))
                {
                    string messageInfo = "srcProcName:null";
                    string messageId = "029";
                    return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4001, messageInfo, "12", messageId, 753, "copyConfInfo"), null);
                }
                if (string.IsNullOrEmpty(destProcName))
                {
                    string messageInfo = "destProcName:null";
                    string messageId = "030";
                    return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4001, messageInfo, "12", messageId, 760, "copyConfInfo"), null);
                }
                if (string.IsNullOrEmpty(confInfoName))
                {
                    string messageInfo = "confInfoName:null";
                    string messageId = "031";
                    return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4001, messageInfo, "12", messageId, 767, "copyConfInfo"), null);
                }
                if (!AppliCommon.isFilename(confInfoName))
                {
                    string messageInfo = "confInfoName:" + confInfoName;
                    string messageId = "032";
                    return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4006, messageInfo, "12", messageId, 776, "copyConfInfo"), null);
                }
                // The two procedure names must differ (ordinal, case-sensitive). Copying a file
                // onto itself is refused with 4002.
                if (srcProcName.Equals(destProcName))
                {
                    string messageInfo = "srcProcName:" + srcProcName;
                    string messageId = "033";
                    return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4002, messageInfo, "12", messageId, 784, "copyConfInfo"), null);
                }
                if (string.IsNullOrEmpty(identifierName))
                {
                    string messageInfo = "identifierName:null";
                    string messageId = "034";
                    return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(1007, messageInfo, "12", messageId, 791, "copyConfInfo"), null);
                }
                // 手続種別、元手続種別領域、先手続種別領域、申請書保存領域への絶対パスの確認
                string[] procIdList = new string[2];
                // Index 0 is the source procedure and index 1 the destination; the
                // getWorkFolderPath calls below select them by these indexes. Both folders are
                // checked by initialize.
                procIdList[0] = srcProcName;
                procIdList[1] = destProcName;
                initialize(identifierName, procIdList);
                try
                {
                    // 取得した手続領域の中に、確認情報ファイルがあるかどうかを判定
                    string source = Path.Combine(getWorkFolderPath(identifierName, procIdList, 0), confInfoName);
                    if (int.Parse(zentaLioCommonResources.FilePathMaxLength) < source.Length)
                    {
                        string messageInfo = "filePath:overMax";
                        string messageId = "035";
                        return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4001, messageInfo, "12", messageId, 812, "copyConfInfo"), null);
                    }
                    // The destination path has its own length check. The two folders can have
                    // names of different lengths, so one path may pass while the other fails.
                    string destination = Path.Combine(getWorkFolderPath(identifierName, procIdList, 1), confInfoName);
                    if (int.Parse(zentaLioCommonResources.FilePathMaxLength) < destination.Length)
                    {
                        string messageInfo = "filePath:overMax";
                        string messageId = "036";
                        return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4001, messageInfo, "12", messageId, 821, "copyConfInfo"), null);
                    }
                    // 確認情報ファイルを読み込む
                    FileInfo sourceFile = FileInfoUtill.GetFileInfoInstance(source);
                    // Parse failures here come from parseConfInfo as FormApplicationException.
                    // They bypass the FormIllegalDocumentException catches and reach the general
                    // catch.
                    ConfInfoFile srcConfInfoFile = new ConfInfoFile(parseConfInfo(sourceFile));
                    FileInfo destFile = FileInfoUtill.GetFileInfoInstance(destination);
                    ConfInfoFile destConfInfoFile = new ConfInfoFile(parseConfInfo(destFile));
                    ArrayList presentations = null;
                    ArrayList applications;
                    ArrayList contacts;
                    try
                    {
                        // Reading from the source is wrapped on its own. A malformed source is
                        // then reported with the source path (037), and a failed copy into the
                        // destination with the destination path (038).
                        applications = srcConfInfoFile.getApplicantNodeList();
                        contacts = srcConfInfoFile.getContactNodeList();
                        // Presentation nodes are read only when the flag is exactly "1". Null or
                        // any other value leaves presentations null, and the destination's
                        // presentation part untouched.
                        if ("1".Equals(presentationOrgFlag))
                        {
                            presentations = srcConfInfoFile.getPresentationNodeList();
                        }
                    }
                    catch (FormIllegalDocumentException e)
                    {
                        string[] errorInfo = new string[2];
                        errorInfo[0] = "filePath:" + sourceFile.FullName;
                        errorInfo[1] = "message:" + e.Message;
                        string messageId = "037";
                        return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(3002, errorInfo, "12", messageId, 859, "copyConfInfo"), null);
                    }
                    try
                    {
                        // Only the first node of each list is copied. An empty list skips that
                        // part and leaves whatever the destination already has.
                        if (applications.Count > 0)
                        {
                            destConfInfoFile.copyApplicant((XmlNode)applications[0]);
                        }
                        if (contacts.Count > 0)
                        {
                            destConfInfoFile.copyContact((XmlNode)contacts[0]);
                        }
                        if ("1".Equals(presentationOrgFlag))
                        {
                            if (presentations != null)
                            {
                                if (0 < presentations.Count)
                                {
                                    destConfInfoFile.copyPresentation((XmlNode)presentations[0]);
                                }
                            }
                        }
                    }
                    catch (FormIllegalDocumentException e)
                    {
                        string[] errorInfo = new string[2];
                        errorInfo[0] = "filePath:" + destFile.FullName;
                        errorInfo[1] = "message:" + e.Message;
                        string messageId = "038";
                        return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(3002, errorInfo, "12", messageId, 888, "copyConfInfo"), null);
                    }
                    // The saved string is also returned as others[0]. Note that save converts CRLF
                    // to LF, so the file on disk can differ from the returned string in line
                    // endings.
                    string finalXmlStr = destConfInfoFile.getString();
                    saveFile(destFile, finalXmlStr);
                    ArrayList actionResults = new ArrayList();
                    actionResults.Add(finalXmlStr);
                    return new ReturnValues(0, 0, string.Empty, string.Empty, null, actionResults);
                }
                catch (FormIllegalDocumentException e)
                {
                    string[] errorInfo = new string[2];
                    // Handles FormIllegalDocumentException raised outside the two inner blocks and
                    // reports it as 3001 with the source path.
                    errorInfo[0] = "filePath:" + Path.Combine(getWorkFolderPath(identifierName, procIdList, 0), confInfoName);
                    errorInfo[1] = "message:" + e.Message;
                    string messageId = "039";
                    return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(3001, errorInfo, "12", messageId, 906, "copyConfInfo"), null);
                }
            }
            catch (SecurityException e)
            {
                string messageInfo = "message:" + e.Message;
                string messageId = "094";
                return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(9999, messageInfo, "12", messageId, e, 913, "copyConfInfo"), null);
            }
            catch (Exception e)
            {
                return new ReturnValues(-1, 9999, "FATAL", e.Message, e, null);
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }
        //取得データ取込み機能からの参照用
        public void importAppliData(string identifierName, string confInfoName)
        {
            // Both arguments are logged at debug level before any check. Unlike the other entry
            // points, this overload reports problems by throwing FormApplicationException rather
            // than returning a ReturnValues.
            FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            FormeGovLogger.writeDebugMessage(new string[] { " identifierName :" + identifierName });
            FormeGovLogger.writeDebugMessage(new string[] { " confInfoName   :" + confInfoName });
            try
            {
                // パラメータチェック
                if (confInfoName == null || confInfoName.Equals(string.Empty))
                {
                    string messageInfo = "confInfoName:null" + confInfoName;
                    string messageId = "040";
                    throw new FormApplicationException(4001, messageInfo, "12", messageId, 973, "importAppliData");
                }
                if (!AppliCommon.isFilename(confInfoName))
                {
                    string messageInfo = "confInfoName:" + confInfoName;
                    string messageId = "041";
                    throw new FormApplicationException(4006, messageInfo, "12", messageId, 982, "importAppliData");
                }
                if (identifierName != null)
                {
                    string messageInfo = "identifierName:" + identifierName;
                    string messageId = "042";
                    throw new FormApplicationException(1006, messageInfo, "12", messageId, 991, "importAppliData");
                }
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }
        /// <summary>引数で指定した確認情報ファイルをコピーする。
        /// </summary>
        /// <param name="srcFolderPath">コピー元確認情報ファイルのディレクトリパス</param>
        /// <param name="destFolderPath">コピー先確認情報ファイルのディレクトリパス</param>
        /// <param name="confInfoName">コピー確認情報名</param>
        private void copyConfInfoFile(string srcFolderPath, string destFolderPath, string confInfoName)
        {
            // Joins confInfoName onto both folders without the containment test used by
            // copyStyleSheet. A missing source fails inside copyFile when the source is opened and
            // surfaces as FormApplicationException 2011 (068).
            FileInfo srcFile = FileInfoUtill.GetFileInfoInstance(Path.Combine(srcFolderPath, confInfoName));
            FileInfo destFile = FileInfoUtill.GetFileInfoInstance(Path.Combine(destFolderPath, confInfoName));
            copyFile(srcFile, destFile);
        }
        /// <summary>引数で指定したスタイルシートファイルをコピーする。
        /// </summary>
        /// <param name="srcFolderPath">コピー元スタイルシートファイルのディレクトリパス</param>
        /// <param name="destFolderPath">コピー先スタイルシートファイルのディレクトリパス</param>
        /// <param name="styleSheetName">コピースタイルシート名</param>
        private void copyStyleSheet(string srcFolderPath, string destFolderPath, string styleSheetName)
        {
            // Both joined paths must stay inside their folders after normalisation. For example, a
            // style-sheet name "..\x.xsl" resolves outside srcFolderPath and is refused with 4006
            // before any file is opened.
            if (!isInsideFolder(srcFolderPath, Path.Combine(srcFolderPath, styleSheetName)) || !isInsideFolder(destFolderPath, Path.Combine(destFolderPath, styleSheetName)))
            {
                string messageInfo = "styleSheetName:" + styleSheetName;
                string messageId = "046";
                throw new FormApplicationException(4006, messageInfo, "12", messageId, 1028, "copyStyleSheet");
            }
            FileInfo srcFile = FileInfoUtill.GetFileInfoInstance(Path.Combine(srcFolderPath, styleSheetName));
            // Existence is tested only after the containment test. A name that escapes the folder
            // is therefore reported as 4006 even if no such file exists.
            if (!isExists(srcFile))
            {
                string messageInfo = "filePath:" + srcFile.FullName;
                string messageId = "047";
                throw new FormApplicationException(2005, messageInfo, "12", messageId, 1033, "copyStyleSheet");
            }
            FileInfo destFile = FileInfoUtill.GetFileInfoInstance(Path.Combine(destFolderPath, styleSheetName));
            copyFile(srcFile, destFile);
        }
        /// <summary>引数で指定した申請書ファイルをコピーする。
        /// <p>申請書ファイル内の、スタイルシートをコピーも行う。</p>
        /// </summary>
        /// <param name="srcFolderPath">コピー元申請書ファイルのディレクトリパス</param>
        /// <param name="destFolderPath">コピー先申請書ファイルのディレクトリパス</param>
        /// <param name="appliFilenames">申請書名配列</param>
        private void copyAppliFile(string srcFolderPath, string destFolderPath, System.Collections.ArrayList appliFilenames)
        {
            // Files are copied one at a time in list order. A failure throws at once and leaves
            // the files copied so far in the destination.
            int count = appliFilenames.Count;
            for (int i = 0; i < count; i++)
            {
                // ファイル名が設定されていない場合は次の処理を行う。
                string appliFilename = (string)appliFilenames[i];
                // Null entries are skipped so a list with gaps can be passed as is.
                if (appliFilename is null)
                {
                    continue;
                }
                FileInfo srcFile = null;
                {
                    try
                    {
                        srcFile = FileInfoUtill.GetFileInfoInstance(Path.Combine(srcFolderPath, appliFilename));
                        XmlDocument doc = parseAppliFile(srcFile);
                        // The style sheet named inside the application file is copied before the
                        // application file itself. A bad or missing sheet therefore throws before
                        // this application file reaches the destination.
                        string styleSheet = OperateDocument.getStyleSheet(doc);
                        copyStyleSheet(srcFolderPath, destFolderPath, styleSheet);
                        FileInfo destFile = FileInfoUtill.GetFileInfoInstance(Path.Combine(destFolderPath, appliFilename));
                        copyFile(srcFile, destFile);
                    }
                    catch (FormIllegalDocumentException e)
                    {
                        string[] errorInfo = new string[2];
                        errorInfo[0] = "filePath:" + Path.Combine(srcFolderPath, appliFilename);
                        errorInfo[1] = "message:" + e.Message;
                        string messageId = "048";
                        // Malformed application XML from parseAppliFile is not caught here,
                        // because it arrives as FormApplicationException. This catch and the next
                        // handle only the document-shape exceptions raised while the style sheet
                        // is read.
                        throw new FormApplicationException(3003, errorInfo, "12", messageId, e, "copyAppliFile", 1085);
                    }
                    catch (FormNotExpectedElementException e)
                    {
                        string[] errorInfo = new string[2];
                        errorInfo[0] = "filePath:" + Path.Combine(srcFolderPath, appliFilename);
                        errorInfo[1] = "message:" + e.Message;
                        string messageId = "049";
                        throw new FormApplicationException(3004, errorInfo, "12", messageId, e, "copyAppliFile", 1096);
                    }
                }
            }
        }
        /// <summary>
        /// 添付情報の情報にある添付を、引数で指定した申請書処理中フォルダパスから申請書処理中フォルダパスにコピーする
        /// </summary>
        /// <param name="srcFolderPath">コピー元申請書処理中フォルダパス</param>
        /// <param name="destFolderPath">コピー先申請書処理中フォルダパス</param>
        /// <param name="attachedTypes">添付情報における添付種別</param>
        /// <param name="attachedFiles">添付情報における添付ファイル</param>
        /// <returns></returns>
        public ReturnValues CopyAttachedFile(string srcFolderPath, string destFolderPath, ArrayList attachedTypes, ArrayList attachedFiles)
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            try
            {
                // attachedTypes drives the loop, and attachedFiles is read at the same index, so
                // attachedFiles must be at least as long. Only entries whose type is "添付" and
                // whose file name is not null are copied; all others are skipped silently.
                int number = attachedTypes.Count;
                for (int i = 0; i < number; i++)
                {
                    string attachedType = (string)attachedTypes[i];
                    // 添付種別が「添付」の場合
                    if ("添付".Equals(attachedType))
                    {
                        string attachedFile = (string)attachedFiles[i];
                        if (attachedFile is not null)
                        {
                            // Each file name must resolve inside both folders. "a.pdf" passes,
                            // while "..\a.pdf" or an absolute path elsewhere is refused with 4006
                            // and ends the whole call.
                            if (!isInsideFolder(srcFolderPath, Path.Combine(srcFolderPath, attachedFile)) || !isInsideFolder(destFolderPath, Path.Combine(destFolderPath, attachedFile)))
                            {
                                string messageInfo = "attachedFile:" + attachedFile;
                                string messageId = "051";
                                return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4006, messageInfo, "12", messageId, 1130, "CopyAttachedFile"), null);
                            }
                            FileInfo srcFile = FileInfoUtill.GetFileInfoInstance(Path.Combine(srcFolderPath, attachedFile));
                            // 添付ファイルの存在確認
                            if (!isExists(srcFile))
                            {
                                string messageInfo = "filePath:" + srcFile.FullName;
                                string messageId = "050";
                                return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(2006, messageInfo, "12", messageId, 1137, "CopyAttachedFile"), null);
                            }
                            FileInfo destFile = FileInfoUtill.GetFileInfoInstance(Path.Combine(destFolderPath, attachedFile));
                            // A failure in copyFile throws FormApplicationException, which the
                            // general catch turns into status -1 with 9999.
                            copyFile(srcFile, destFile);
                        }
                    }
                }
                return new ReturnValues(0, 0, string.Empty, string.Empty, null, null);
            }
            catch (SecurityException e)
            {
                string messageInfo = "message:" + e.Message;
                string messageId = "094";
                return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(9999, messageInfo, "12", messageId, e, 1151, "CopyAttachedFile"), null);
            }
            catch (Exception e)
            {
                return new ReturnValues(-1, 9999, "FATAL", e.Message, e, null);
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }
        public string getImportIdentifierName()
        {
            return importIdentifierName;
        }
        public string getImportProcName()
        {
            return importProcName;
        }
        public string getImportFolder()
        {
            return importFolder;
        }
        /// <summary>
        /// Wraps FileInfo.Exists, which is false for a directory of the same name. Folder checks go
        /// through isExistsFolder instead.
        /// </summary>
        internal static bool isExists(FileInfo file)
        {
            return file.Exists;
        }
        /// <summary>
        /// Normalises both paths and tests whether the file path starts with the folder path plus a
        /// trailing separator. For example, folder "C:\work" becomes "C:\work\". Then
        /// "C:\work\a.xml" passes, "C:\work\..\a.xml" (which becomes "C:\a.xml") fails, and
        /// "C:\work2\a.xml" fails because of the added separator. An empty folder means the current
        /// directory. The comparison ignores case.
        /// </summary>
        private static bool isInsideFolder(string folderPath, string filePath)
        {
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(folderPath) ? Directory.GetCurrentDirectory() : folderPath);
            if (!Path.EndsInDirectorySeparator(baseFull))
            {
                baseFull += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(filePath);
            return fullPath.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Tests the FileInfo's full path as a directory, because FileInfo.Exists is false for
        /// directories.
        /// </summary>
        private static bool isExistsFolder(FileInfo file)
        {
            return Directory.Exists(file.FullName);
        }
        /// <summary>
        /// Reads the whole file as UTF-8 and parses it. A missing file becomes 2008 and malformed
        /// XML becomes 3007. The parseConfInfo, parseAppliFile, parseTagMappingFile,
        /// parseIdentifierProc and parseWorkFolderInfoFile helpers below follow the same shape and
        /// differ only in the path label and the codes they raise.
        /// </summary>
        internal static XmlDocument parseFile(FileInfo xmlFile)
        {
            try
            {
                string xmlStr = readFile(xmlFile);
                return OperateDocument.parse(xmlStr);
            }
            catch (FileNotFoundException e)
            {
                string[] errorInfo = new string[2];
                errorInfo[0] = "filePath:" + xmlFile.FullName;
                errorInfo[1] = "message:" + e.Message;
                string messageId = "052";
                throw new FormApplicationException(2008, errorInfo, "12", messageId, e, "parseFile", 1242);
            }
            catch (XmlException e)
            {
                string[] errorInfo = new string[2];
                errorInfo[0] = "filePath:" + xmlFile.FullName;
                errorInfo[1] = "message:" + e.Message;
                string messageId = "053";
                throw new FormApplicationException(3007, errorInfo, "12", messageId, e, "parseFile", 1252);
            }
        }
        /// <summary>
        /// Confirmation-info variant: a missing file becomes 2001 and malformed XML becomes 3001,
        /// labelled with confInfoPath.
        /// </summary>
        internal static XmlDocument parseConfInfo(FileInfo xmlFile)
        {
            try
            {
                string xmlStr = readFile(xmlFile);
                return OperateDocument.parse(xmlStr);
            }
            catch (FileNotFoundException e)
            {
                string[] errorInfo = new string[2];
                errorInfo[0] = "confInfoPath:" + xmlFile.FullName;
                errorInfo[1] = "message:" + e.Message;
                string messageId = "054";
                throw new FormApplicationException(2001, errorInfo, "12", messageId, e, "parseConfInfo", 1277);
            }
            catch (XmlException e)
            {
                string[] errorInfo = new string[2];
                errorInfo[0] = "confInfoPath:" + xmlFile.FullName;
                errorInfo[1] = "message:" + e.Message;
                string messageId = "055";
                throw new FormApplicationException(3001, errorInfo, "12", messageId, e, "parseConfInfo", 1287);
            }
        }
        /// <summary>
        /// Application-file variant: a missing file becomes 2002 and malformed XML becomes 3003.
        /// copyAppliFile and the transcription paths rely on these codes.
        /// </summary>
        internal static XmlDocument parseAppliFile(FileInfo xmlFile)
        {
            try
            {
                string xmlStr = readFile(xmlFile);
                return OperateDocument.parse(xmlStr);
            }
            catch (FileNotFoundException e)
            {
                string[] errorInfo = new string[2];
                errorInfo[0] = "appliFilePath:" + xmlFile.FullName;
                errorInfo[1] = "message:" + e.Message;
                string messageId = "056";
                throw new FormApplicationException(2002, errorInfo, "12", messageId, e, "parseAppliFile", 1312);
            }
            catch (XmlException e)
            {
                string[] errorInfo = new string[2];
                errorInfo[0] = "appliFilePath:" + xmlFile.FullName;
                errorInfo[1] = "message:" + e.Message;
                string messageId = "057";
                throw new FormApplicationException(3003, errorInfo, "12", messageId, e, "parseAppliFile", 1322);
            }
        }
        /// <summary>
        /// Tag-mapping variant: a missing file becomes 2003 and malformed XML becomes 3005.
        /// </summary>
        private static XmlDocument parseTagMappingFile(FileInfo xmlFile)
        {
            try
            {
                string xmlStr = readFile(xmlFile);
                return OperateDocument.parse(xmlStr);
            }
            catch (FileNotFoundException e)
            {
                string[] errorInfo = new string[2];
                errorInfo[0] = "tagMappingPath:" + xmlFile.FullName;
                errorInfo[1] = "message:" + e.Message;
                string messageId = "058";
                throw new FormApplicationException(2003, errorInfo, "12", messageId, e, "parseTagMappingFile", 1347);
            }
            catch (XmlException e)
            {
                string[] errorInfo = new string[2];
                errorInfo[0] = "tagMappingPath:" + xmlFile.FullName;
                errorInfo[1] = "message:" + e.Message;
                string messageId = "059";
                throw new FormApplicationException(3005, errorInfo, "12", messageId, e, "parseTagMappingFile", 1357);
            }
        }
        /// <summary>
        /// Identifier-procedure variant: a missing file becomes 1003 and malformed XML becomes
        /// 9999.
        /// </summary>
        private static XmlDocument parseIdentifierProc(FileInfo xmlFile)
        {
            try
            {
                string xmlStr = readFile(xmlFile);
                return OperateDocument.parse(xmlStr);
            }
            catch (FileNotFoundException e)
            {
                string[] errorInfo = new string[2];
                errorInfo[0] = "identifierProcFilePath:" + xmlFile.FullName;
                errorInfo[1] = "message:" + e.Message;
                string messageId = "060";
                throw new FormApplicationException(1003, errorInfo, "12", messageId, e, "parseIdentifierProc", 1382);
            }
            catch (XmlException e)
            {
                string[] errorInfo = new string[2];
                errorInfo[0] = "identifierProcFilePath:" + xmlFile.FullName;
                errorInfo[1] = "message:" + e.Message;
                string messageId = "061";
                throw new FormApplicationException(9999, errorInfo, "12", messageId, e, "parseIdentifierProc", 1392);
            }
        }
        /// <summary>
        /// Work-folder-information variant: a missing file becomes 1001 and malformed XML becomes
        /// 9999.
        /// </summary>
        private static XmlDocument parseWorkFolderInfoFile(FileInfo xmlFile)
        {
            try
            {
                string xmlStr = readFile(xmlFile);
                return OperateDocument.parse(xmlStr);
            }
            catch (FileNotFoundException e)
            {
                string[] errorInfo = new string[2];
                errorInfo[0] = "workfolderFilePath:" + xmlFile.FullName;
                errorInfo[1] = "message:" + e.Message;
                string messageId = "062";
                throw new FormApplicationException(1001, errorInfo, "12", messageId, e, "parseWorkFolderInfoFile", 1417);
            }
            catch (XmlException e)
            {
                string[] errorInfo = new string[2];
                errorInfo[0] = "workfolderFilePath:" + xmlFile.FullName;
                errorInfo[1] = "message:" + e.Message;
                string messageId = "063";
                throw new FormApplicationException(9999, errorInfo, "12", messageId, e, "parseWorkFolderInfoFile", 1427);
            }
        }
        /// <summary>
        /// Creates the directory if it does not exist yet. When the returned DirectoryInfo reports
        /// that it does not exist, the error code depends on whether a file of that name is
        /// present: 9999 ("064") if so, 2011 ("085") if not. An existing directory passes without
        /// change.
        /// </summary>
        internal static void createFolder(FileInfo folderPath)
        {
            bool result = true;
            if (!Directory.Exists(folderPath.FullName))
            {
                result = Directory.CreateDirectory(folderPath.FullName).Exists;
            }
            if (!result)
            {
                string[] errorInfo = new string[2];
                errorInfo[0] = "folderPath:" + folderPath.FullName;
                errorInfo[1] = "message:フォルダの作成に失敗しました。";
                if (isExists(folderPath))
                {
                    string messageId = "064";
                    throw new FormApplicationException(9999, errorInfo, "12", messageId, 1460, "createFolder");
                }
                else
                {
                    string messageId = "085";
                    throw new FormApplicationException(2011, errorInfo, "12", messageId, 1465, "createFolder");
                }
            }
        }
        private bool canReferFolder(DirectoryInfo folder)
        {
            return folder.Exists;
        }
        private static string readFile(FileInfo file)
        {
            return read(file);
        }
        /// <summary>
        /// Opens the file for reading while letting other processes keep it open for reading or
        /// writing. It decodes the file as UTF-8 and rebuilds the text one line at a time.
        /// </summary>
        private static string read(FileInfo file)
        {
            FileStream imp = null;
            StreamReader sr = null;
            try
            {
                imp = new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                sr = new StreamReader(imp, Encoding.UTF8);
                System.Text.StringBuilder doc = new System.Text.StringBuilder();
                string str;
                // Every line gets "\n" back whatever its original ending. "a\r\nb" becomes
                // "a\nb\n", and a file without a final newline gains one.
                while ((str = sr.ReadLine()) != null)
                {
                    doc.Append(str + "\n");
                }
                return doc.ToString();
            }
            catch (FileNotFoundException e)
            {
                string[] errorInfo;
                // A FileNotFoundException for a file that does exist is wrapped as 2011 (077).
                // Otherwise the exception is rethrown unchanged, so the parse helpers can map it
                // to their own missing-file codes.
                if (file.Exists)
                {
                    errorInfo = new string[2];
                    errorInfo[0] = "filePath:" + file.FullName;
                    errorInfo[1] = "message:" + e.Message;
                    string messageId = "077";
                    throw new FormApplicationException(2011, errorInfo, "12", messageId, e, "read", 1534);
                }
                else
                {
                    throw;
                }
            }
            catch (IOException e)
            {
                // Other I/O failures, such as a missing directory or a sharing violation, become
                // 2011 (065). This catch does not rethrow, so the parse helpers' own missing-file
                // codes do not apply to them.
                string[] errorInfo = new string[2];
                errorInfo[0] = "filePath:" + file.FullName;
                errorInfo[1] = "message:" + e.Message;
                string messageId = "065";
                throw new FormApplicationException(2011, errorInfo, "12", messageId, e, "read", 1549);
            }
            finally
            {
                try
                {
                    // Exceptions from disposing are only logged, so the text already read, or the
                    // original exception, is what reaches the caller.
                    imp?.Dispose();
                    sr?.Dispose();
                }
                catch (IOException e)
                {
                    FormeGovLogger.writeExceptionMessage(typeof(XMLDataAppli).Name, System.Reflection.MethodBase.GetCurrentMethod().Name, e);
                }
            }
        }
        private static void saveFile(FileInfo xmlFile, string xmlDoc)
        {
            save(xmlFile, xmlDoc);
        }
        /// <summary>
        /// Writes the string as UTF-8 after turning each CRLF into LF, so "a\r\nb" is stored as
        /// "a\nb". FileMode.Create truncates an existing file, so the old content is gone as soon
        /// as the stream opens.
        /// </summary>
        private static void save(FileInfo file, string xmlDoc)
        {
            BufferedStream imp = null;
            try
            {
                byte[] data = Encoding.UTF8.GetBytes(xmlDoc.Replace("\r\n", "\n"));
                // The buffered data is written out when the BufferedStream is disposed in finally.
                // Until then, part of the content may still sit in the buffer.
                imp = new BufferedStream(new FileStream(file.FullName, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite));
                imp.Write(data, 0, data.Length);
            }
            catch (EncoderFallbackException e)
            {
                string[] errorInfo = new string[2];
                errorInfo[0] = "filePath:" + file.FullName;
                errorInfo[1] = "message:" + e.Message;
                string messageId = "097";
                throw new FormApplicationException(2011, errorInfo, "12", messageId, e, "save", 1614);
            }
            catch (IOException e)
            {
                string[] errorInfo = new string[2];
                errorInfo[0] = "filePath:" + file.FullName;
                errorInfo[1] = "message:" + e.Message;
                string messageId = "066";
                throw new FormApplicationException(2011, errorInfo, "12", messageId, e, "save", 1624);
            }
            finally
            {
                try
                {
                    imp?.Dispose();
                }
                catch (IOException e)
                {
                    FormeGovLogger.writeExceptionMessage(typeof(FileManageAppli).Name, System.Reflection.MethodBase.GetCurrentMethod().Name, e);
                }
            }
        }
        /// <summary>
        /// Converts IOException from the copy into 2011 (068), listing the message and both paths.
        /// Missing or unreadable sources arrive here from OpenRead.
        /// </summary>
        internal void copyFile(FileInfo srcFile, FileInfo destFile)
        {
            try
            {
                copy(srcFile, destFile);
            }
            catch (IOException e)
            {
                string[] errorInfo = new string[3];
                errorInfo[0] = "message:" + e.Message;
                errorInfo[1] = "srcFile:" + srcFile.FullName;
                errorInfo[2] = "destFile:" + destFile.FullName;
                string messageId = "068";
                throw new FormApplicationException(2011, errorInfo, "12", messageId, e, "copyFile", 1671);
            }
        }
        /// <summary>
        /// Opens the source first, so a missing source fails before the destination is created or
        /// truncated.
        /// </summary>
        private static void copy(FileInfo srcFile, FileInfo destFile)
        {
            FileStream destFile2 = null;
            FileStream srcFile2 = null;
            try
            {
                srcFile2 = srcFile.OpenRead();
                try
                {
                    // Failures while creating the destination are split by exception type into
                    // 2011 (098, 099) and 2009 (069). An IOException raised here is already
                    // wrapped, so copyFile's catch does not see it.
                    destFile2 = destFile.Create();
                }
                catch (UnauthorizedAccessException e)
                {
                    string[] errorInfo = new string[2];
                    errorInfo[0] = "filePath:" + srcFile.FullName;
                    errorInfo[1] = "message:" + e.Message;
                    string messageId = "098";
                    throw new FormApplicationException(2011, errorInfo, "12", messageId, e, "copy", 1706);
                }
                catch (IOException e)
                {
                    string[] errorInfo = new string[2];
                    errorInfo[0] = "filePath:" + srcFile.FullName;
                    errorInfo[1] = "message:" + e.Message;
                    string messageId = "099";
                    throw new FormApplicationException(2011, errorInfo, "12", messageId, e, "copy", 1714);
                }
                catch (SecurityException e)
                {
                    string[] errorInfo = new string[2];
                    errorInfo[0] = "filePath:" + srcFile.FullName;
                    errorInfo[1] = "message:" + e.Message;
                    string messageId = "069";
                    throw new FormApplicationException(2009, errorInfo, "12", messageId, e, "copy", 1726);
                }
                // Copies in 1024-byte chunks and flushes after each chunk until Read returns 0. An
                // empty source produces an empty destination.
                var buffer = new byte[1024];
                int len;
                while ((len = srcFile2.Read(buffer, 0, buffer.Length)) != 0)
                {
                    destFile2.Write(buffer, 0, len);
                    destFile2.Flush();
                }
            }
            finally
            {
                try
                {
                    // The destination is disposed before the source. An IOException during
                    // disposal is logged, not thrown.
                    destFile2?.Dispose();
                    srcFile2?.Dispose();
                }
                catch (IOException e)
                {
                    FormeGovLogger.writeExceptionMessage(typeof(FileManageAppli).Name, System.Reflection.MethodBase.GetCurrentMethod().Name, e);
                }
            }
        }
        private static string getUserName()
        {
            return Environment.UserName;
        }
        /// <summary>
        /// Sets workFolderPath first and then checks the identifier and procedure folders. An
        /// exception from either step leaves the later steps of the calling method unrun.
        /// </summary>
        internal void initialize(string identifierId, string[] procFolderNames)
        {
            createWorkFolderFile();
            CheckIdentifierProcClass checkIdentifierProcClass = new CheckIdentifierProcClass();
            checkIdentifierProcClass.checkIdentifierProc(identifierId, procFolderNames);
        }
        /// <summary>
        /// 作業フォルダのパスを取得する
        /// </summary>
        /// <exception cref="FormApplicationException">作業フォルダが存在しない</exception>
        private void createWorkFolderFile()
        {
            // The path comes from AppliCommonUtility.CLIENT_WORK_FOLDER. A null path or a missing
            // directory throws 1002 and leaves workFolderPath unchanged.
            string newWorkFolderPath = AppliCommonUtility.CLIENT_WORK_FOLDER;
            if (newWorkFolderPath == null || !isExistsFolder(FileInfoUtill.GetFileInfoInstance(newWorkFolderPath)))
            {
                string messageInfo = "workfolderPath:" + newWorkFolderPath;
                string messageId = "071";
                throw new FormApplicationException(1002, messageInfo, "12", messageId, 1808, "createWorkFolderFile");
            }
            workFolderPath = newWorkFolderPath;
        }
        internal string getWorkFolderPath(string identifierName, string[] procIds, int index)
        {
            // Concatenates the work folder, the identifier and the chosen procedure, each passed
            // through AppliCommon.addFileSeparator. procIds[index] must exist, or indexing throws.
            return AppliCommon.addFileSeparator(workFolderPath) + AppliCommon.addFileSeparator(identifierName) + AppliCommon.addFileSeparator(procIds[index]);
        }
        /// <summary>
        /// Reads the install folder once from the CPInst folder file and caches it. If that file is
        /// absent, null is returned and nothing is cached, so the next call looks again. Only
        /// XmlException is converted here (9999, "083").
        /// </summary>
        private string getInstallFolderPath()
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            try
            {
                if (installFolderPath is null && existsCPInstFolderInfoFile())
                {
                    string contents = readCPInstFolderFile();
                    FormeGovLogger.writeDebugMessage(new string[] { "contents: " + contents });
                    CPInstFolderFile cpInstFolderFile = new CPInstFolderFile(OperateDocument.parse(contents));
                    installFolderPath = cpInstFolderFile.getFolderPath();
                }
                return installFolderPath;
            }
            catch (XmlException e)
            {
                string messageInfo = "message:" + e.Message;
                string messageId = "083";
                throw new FormApplicationException(9999, messageInfo, "12", messageId, e, 1865, "getInstallFolderPath");
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }
        private bool existsCPInstFolderInfoFile()
        {
            string CPInstPath = getCPInstFolderFilePath();
            FormeGovLogger.writeDebugMessage(new string[] { "CPInstPath: " + CPInstPath });
            // Logs the computed path at debug level before testing it. The test uses FileInfo
            // semantics, so a directory of that name counts as absent.
            return isExists(FileInfoUtill.GetFileInfoInstance(CPInstPath));
        }
        private string readCPInstFolderFile()
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            FileInfo file = FileInfoUtill.GetFileInfoInstance(getCPInstFolderFilePath());
            try
            {
                // Uses the same UTF-8 line reader as the XML helpers, so its FileNotFoundException
                // and IOException handling applies here.
                return read(file);
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }
        private string getCPInstFolderFilePath()
        {
            // Expands any environment-variable references in HOMEPATH. The result goes through
            // addFileSeparator and addWritablePath before CPInstFolderFile.FILENAME is appended.
            string claseaHome = getSystemProperty(HOMEPATH);
            return AppliCommon.addWritablePath(AppliCommon.addFileSeparator(claseaHome)) + CPInstFolderFile.FILENAME;
        }
        private string getSystemProperty(string KEY)
        {
            // Despite its name, this only calls Environment.ExpandEnvironmentVariables on the
            // given text. A reference to an undefined variable is left as written.
            return Environment.ExpandEnvironmentVariables(KEY);
        }
        /// <summary>
        /// Unzips an application archive into the work folder and reports, for each directory
        /// inside the unpacked tree, the first file whose name starts with confInfoPrefix. It
        /// returns others[0] as a Dictionary from directory name to file name (empty when none) and
        /// others[1] as the unpacked folder name.
        /// </summary>
        public ReturnValues importAppliData(string confInfoPrefix, string folderPath, string fileName, string password)
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            System.Text.StringBuilder debugMessage = new System.Text.StringBuilder();
            FormeGovLogger.writeDebugMessage(new string[] { " confInfoPrefix :" + confInfoPrefix });
            debugMessage.Clear();
            FormeGovLogger.writeDebugMessage(new string[] { " folderPath     :" + folderPath });
            debugMessage.Clear();
            FormeGovLogger.writeDebugMessage(new string[] { " fileName       :" + fileName });
            debugMessage.Clear();
            // The password is never logged. An empty or null password logs as empty, and any other
            // password as "********".
            FormeGovLogger.writeDebugMessage(new string[] { " password       :" + (string.IsNullOrEmpty(password) ? string.Empty : "********") });
            try
            {
                // パラメータチェック
                if (string.IsNullOrEmpty(confInfoPrefix))
                {
                    debugMessage.Clear();
                    string messageInfo = "confInfoPrefix:null" + confInfoPrefix;
                    string messageId = "086";
                    return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4001, messageInfo, "12", messageId, 1960, "importAppliData"), null);
                }
                if (string.IsNullOrEmpty(folderPath))
                {
                    string messageInfo = "folderPath:null";
                    string messageId = "088";
                    return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4001, messageInfo, "12", messageId, 1968, "importAppliData"), null);
                }
                if (string.IsNullOrEmpty(fileName))
                {
                    string messageInfo = "fileName:null";
                    string messageId = "089";
                    return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4001, messageInfo, "12", messageId, 1976, "importAppliData"), null);
                }
                Dictionary<string, string> confFileList = new Dictionary<string, string>();
                string workDirName = string.Empty;
                // A missing source folder is not an error. The call skips unzipping and returns
                // status 0 with an empty dictionary and an empty folder name.
                if (new DirectoryInfo(folderPath).Exists)
                {
                    string sourceZipPath = Path.Combine(folderPath, fileName);
                    if (int.Parse(zentaLioCommonResources.FilePathMaxLength) < sourceZipPath.Length)
                    {
                        string messageInfo = "filePath:overMax";
                        string messageId = "091";
                        return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4001, messageInfo, "12", messageId, 1996, "importAppliData"), null);
                    }
                    // 申請書をzip解凍する。
                    FileUnzipClass fileUnzipClass = new FileUnzipClass();
                    // An unzip failure (-1) is passed back as is. Any other status continues, and
                    // others[0] is then expected to hold the name of the unpacked folder.
                    ReturnValues retVal = fileUnzipClass.fileUnzip(sourceZipPath, password);
                    if (retVal.procStatus == -1)
                    {
                        return retVal;
                    }
                    // 作業フォルダ情報ファイルより作業フォルダを取得する
                    createWorkFolderFile();
                    workDirName = retVal.others[0].ToString();
                    // 期待動作＊作業フォルダ配下の手続ディレクトリにある申請情報ファイルを検索し、元申請のデータがまだあるかどうかを確認する。
                    string[] procDirs = Directory.GetDirectories(Path.Combine(workFolderPath, workDirName), "*", SearchOption.AllDirectories);
                    int length = procDirs.Length;
                    for (int i = 0; i < length; i++)
                    {
                        DirectoryInfo procDir = new DirectoryInfo(procDirs[i]);
                        // getFileNames searches the directory and everything below it. With
                        // work/A/B/kousei1.xml, both A and B report kousei1.xml. With two such
                        // files under B, A would see two names.
                        string[] fileNames = getFileNames(procDir, confInfoPrefix);
                        // For any prefix other than exactly "kousei.xml", each directory must
                        // contain at least one match, or the call fails with 2001.
                        if (!confInfoPrefix.Equals("kousei.xml") && fileNames == null)
                        {
                            debugMessage.Clear();
                            string messageInfo = "confInfo Prefix:" + confInfoPrefix;
                            string messageId = "092";
                            return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(2001, messageInfo, "12", messageId, 2035, "importAppliData"), null);
                        }
                        // With the prefix "kousei.xml" a directory may have no match, but more
                        // than one match fails with 2012 and reports the count.
                        if (confInfoPrefix.Equals("kousei.xml") && fileNames != null && fileNames.Length > 1)
                        {
                            debugMessage.Clear();
                            string messageInfo = "confInfo count:" + fileNames.Length;
                            string messageId = "093";
                            return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(2012, messageInfo, "12", messageId, 2043, "importAppliData"), null);
                        }
                        string confFileName2 = string.Empty;
                        // When several names match, the first one returned by the directory
                        // listing is used. Directories with no match map to an empty string.
                        if (fileNames != null)
                        {
                            confFileName2 = fileNames[0];
                        }
                        string procId = procDir.Name;
                        // Keys are bare directory names. Two directories with the same name at
                        // different depths make Add throw, and the call ends in the general catch
                        // with status -1.
                        confFileList.Add(procId, confFileName2);
                    }
                }
                // The dictionary and the folder name are returned in that fixed order. Callers
                // read them by position.
                ArrayList actionResults = new ArrayList() { confFileList, workDirName };
                return new ReturnValues(0, 0, string.Empty, string.Empty, null, actionResults);
            }
            catch (UnauthorizedAccessException e)
            {
                string messageInfo = "message:" + e.Message;
                string messageId = "100";
                return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(2011, messageInfo, "12", messageId, e, 2070, "importAppliData"), null);
            }
            catch (SecurityException e)
            {
                string messageInfo = "message:" + e.Message;
                string messageId = "101";
                return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(9999, messageInfo, "12", messageId, e, 2076, "importAppliData"), null);
            }
            catch (Exception e)
            {
                return new ReturnValues(-1, 9999, "FATAL", e.Message, e, null);
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }
        /// <summary>
        /// Returns 0 while confInfoFilenames is null.
        /// </summary>
        public int getConfInfoFileCount()
        {
            int count = 0;
            if (confInfoFilenames != null)
            {
                count = confInfoFilenames.Length;
            }
            return count;
        }
        /// <summary>
        /// Returns null while confInfoFilenames is null. Otherwise an index outside the array
        /// throws IndexOutOfRangeException.
        /// </summary>
        public string getConfInfoFileName(int index)
        {
            string name = null;
            if (confInfoFilenames != null)
            {
                name = confInfoFilenames[index];
            }
            return name;
        }
        /// <summary>
        /// Lists every file at any depth under the folder and keeps the bare names that start with
        /// the prefix (StartsWith with the current culture). Returns null, not an empty array, when
        /// nothing matches; importAppliData relies on this.
        /// </summary>
        private string[] getFileNames(DirectoryInfo folder, string prefix)
        {
            string pattern = "*";
            string[] ret = null;
            string[] allFiles = Directory.GetFiles(folder.FullName, pattern, SearchOption.AllDirectories);
            if (allFiles != null)
            {
                ArrayList results = new ArrayList();
                for (int i = 0; i < allFiles.Length; i++)
                {
                    if (File.Exists(allFiles[i]))
                    {
                        string fileName = Path.GetFileName(allFiles[i]);
                        if (fileName.StartsWith(prefix))
                        {
                            results.Add(fileName);
                        }
                    }
                }
                if (results.Count != 0)
                {
                    ret = (string[])results.ToArray(typeof(string));
                }
            }
            return ret;
        }
        public ReturnValues transcribeAppliData(string identifierName, List<string> appliFilenames, string procId, string accessAppliFileName, string tagMappingName)
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            try
            {
                //
                // 引数チェック
                //
                ReturnValues returnValues = parameterCheckTranscribeAppliData(identifierName, appliFilenames, procId, accessAppliFileName, tagMappingName);
                // parameterCheckTranscribeAppliData signals failure with a non-null cause, and the
                // check here uses that rather than the status value.
                if (returnValues.cause != null)
                {
                    return returnValues;
                }
                //
                // 手続種別、申請書保存領域への絶対パスの確認
                //
                string[] procIdList = new string[1] { procId };
                // initialize checks the identifier and procedure and sets workFolderPath. The
                // folder paths themselves come from AppliCommonUtility below.
                initialize(identifierName, procIdList);
                string identifierPath = AppliCommonUtility.getIdentifierFolderPath(identifierName);
                string procPath = AppliCommonUtility.getProcFolderPath(identifierName, procId);
                //
                // 引数の申請書のファイル形式チェック
                //
                XmlDocument accessAppliDoc = parseAppliFile(FileInfoUtill.GetFileInfoInstance(Path.Combine(procPath, accessAppliFileName)));
                // The access application and the tag mapping are both read from the procedure
                // folder. A failure in either ends the call with status -1 before any other
                // application is loaded.
                string tagMappingFilePath = Path.Combine(procPath, tagMappingName);
                FileInfo tagMappingFile = FileInfoUtill.GetFileInfoInstance(tagMappingFilePath);
                // TagMapping.ｘｍｌファイル
                XmlDocument tagMappingDoc = parseTagMappingFile(tagMappingFile);
                TagMappingFile tagmappingDoc;
                try
                {
                    // A mapping document that TagMappingFile rejects is returned as 3013 (111)
                    // with its path.
                    tagmappingDoc = new TagMappingFile(tagMappingDoc);
                }
                catch (FormIllegalDocumentException e)
                {
                    string[] errorInfo = new string[2];
                    errorInfo[0] = "filePath:" + tagMappingFile.FullName;
                    errorInfo[1] = "message:" + e.Message;
                    string messageId = "111";
                    return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(3013, errorInfo, "12", messageId, e, "transcribeAppliData", 2221), null);
                }
                //
                // 取得対象となる申請書ファイルを検索し、ディクショナリへ格納する
                //
                Dictionary<string, FileInfo> applications = new Dictionary<string, FileInfo>();
                // The two dictionaries are filled together under the same bare file-name keys. One
                // holds where each file lives, the other the parsed document and whether the
                // procedure folder holds a file matching its name pattern.
                Dictionary<string, KeyValuePair<AppliFile, bool>> appliFiles = new Dictionary<string, KeyValuePair<AppliFile, bool>>();
                // Fills both dictionaries with every application file under the identifier folder
                // that shares a name stem with one of the requested files. All of them are parsed
                // before any rule runs.
                createAppliFileDic(accessAppliFileName, identifierPath, procPath, appliFilenames, applications, appliFiles);

                //
                //  同処理中グループだけの転記指定ルール分
                //
                int ruleCount = 0;
                try
                {
                    // From-to rules run first. Each rule that completes adds 1 to ruleCount. A
                    // warning skips the rule without stopping the others.
                    ruleCount = loopRuleListFromTo(ruleCount, tagmappingDoc, accessAppliFileName, accessAppliDoc, appliFiles);
                }
                catch (FormIllegalDocumentException e)
                {
                    string[] errorInfo = new string[2];
                    errorInfo[0] = "filePath:" + tagMappingFile.FullName;
                    errorInfo[1] = "message:" + e.Message;
                    string messageId = "113";
                    return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(3013, errorInfo, "12", messageId, e, "transcribeAppliData", 2247), null);
                }
                //
                //  同期指定の転記指定ルール分
                //
                try
                {
                    // Sync rules run second and write into the same in-memory documents. Where a
                    // sync rule and a from-to rule target the same XPath in the same file, the
                    // sync value is the one saved.
                    ruleCount = loopRuleListSync(ruleCount, tagmappingDoc, accessAppliFileName, accessAppliDoc, appliFiles);
                }
                catch (FormIllegalDocumentException e)
                {
                    string[] errorInfo = new string[2];
                    errorInfo[0] = "filePath:" + tagMappingFile.FullName;
                    errorInfo[1] = "message:" + e.Message;
                    string messageId = "116";
                    return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(3013, errorInfo, "12", messageId, e, "transcribeAppliData", 2264), null);
                }
                //
                // xml出力
                //
                if (ruleCount > 0)
                {
                    // Pairs each location with its document by file name and writes every loaded
                    // document back, touched or not, when at least one rule of either kind
                    // completed.
                    foreach (var anItem in applications.Join(appliFiles, x => x.Key, y => y.Key, (x, y) => new { file = x.Value, appli = y.Value.Key }).ToArray())
                    {
                        saveFile(anItem.file, anItem.appli.getString());
                    }
                }
                return new ReturnValues(0, 0, string.Empty, string.Empty, null, null);
            }
            catch (SecurityException e)
            {
                string messageInfo = "message:" + e.Message;
                string messageId = "117";
                return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(9999, messageInfo, "12", messageId, e, 2288, "transcribeAppliData"), null);
            }
            catch (Exception e)
            {
                return new ReturnValues(-1, 9999, "FATAL", e.Message, e, null);
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }
        /// <summary>
        /// 取得データ変換(返却形式１)処理で使用する引数のチェック処理を行う
        /// </summary>
        /// <param name="identifierName">識別ID付与システムで使用する識別ID名称</param>
        /// <param name="appliFilenames">取得データファイルの配列</param>
        /// <param name="procName">処理中グループ名称</param>
        /// <param name="accessAppliFileName">合わせまたは選択コードを取得するために読み込みを行う申請書</param>
        /// <param name="tagMappingName">タグマッピングファイル名</param>
        /// <returns></returns>
        private ReturnValues parameterCheckTranscribeAppliData(string identifierName, List<string> appliFilenames, string procName, string accessAppliFileName, string tagMappingName)
        {
            // Checks the arguments in a fixed order and returns the first failure. Unlike
            // transcribeConfInfo, an empty application list is refused here. Each name must also
            // exist somewhere under the identifier folder.
            if (string.IsNullOrEmpty(identifierName))
            {
                string messageInfo = "identifierName:null";
                string messageId = "102";
                return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(1007, messageInfo, "12", messageId, 2321, "parameterCheckTranscribeAppliData"), null);
            }
            if (appliFilenames == null || appliFilenames.Count == 0)
            {
                string messageInfo = "appliFilenames:null";
                string messageId = "103";
                return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4001, messageInfo, "12", messageId, 2329, "parameterCheckTranscribeAppliData"), null);
            }
            foreach (string item in appliFilenames)
            {
                if (!AppliCommon.isFilename(item))
                {
                    string messageInfo = "appliFilename:" + item;
                    string messageId = "104";
                    return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4006, messageInfo, "12", messageId, 2340, "parameterCheckTranscribeAppliData"), null);
                }
                // Searches the whole identifier folder, subfolders included, using the name as the
                // search pattern. A file that exists only outside that tree fails with 4001
                // ("105").
                if (Enumerable.ToList<string>(Directory.EnumerateFiles(AppliCommonUtility.getIdentifierFolderPath(identifierName), item, SearchOption.AllDirectories)).Count == 0)
                {
                    string messageInfo = "appliFile:notExists";
                    string messageId = "105";
                    return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4001, messageInfo, "12", messageId, 2353, "parameterCheckTranscribeAppliData"), null);
                }
            }
            if (string.IsNullOrEmpty(procName))
            {
                string messageInfo = "procName:null";
                string messageId = "106";
                return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4001, messageInfo, "12", messageId, 2362, "parameterCheckTranscribeAppliData"), null);
            }
            if (string.IsNullOrEmpty(accessAppliFileName))
            {
                string messageInfo = "accessAppliFileName:null";
                string messageId = "107";
                return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4001, messageInfo, "12", messageId, 2370, "parameterCheckTranscribeAppliData"), null);
            }
            if (!AppliCommon.isFilename(accessAppliFileName))
            {
                string messageInfo = "accessAppliFileName:" + accessAppliFileName;
                string messageId = "108";
                return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4006, messageInfo, "12", messageId, 2379, "parameterCheckTranscribeAppliData"), null);
            }
            if (string.IsNullOrEmpty(tagMappingName))
            {
                string messageInfo = "tagMappingName:null";
                string messageId = "109";
                return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4001, messageInfo, "12", messageId, 2387, "parameterCheckTranscribeAppliData"), null);
            }
            if (!AppliCommon.isFilename(tagMappingName))
            {
                string messageInfo = "tagMappingName:" + tagMappingName;
                string messageId = "110";
                return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4006, messageInfo, "12", messageId, 2396, "parameterCheckTranscribeAppliData"), null);
            }
            return new ReturnValues(0, 0, string.Empty, string.Empty, null, null);
        }
        /// <summary>
        /// 引数から引数をもとに、取得対象となるすべての申請書ファイルを検索し、ディクショナリへ格納する
        /// </summary>
        /// <param name="accessAppliFileName">合わせまたは選択コードを取得するために読み込みを行う申請書</param>
        /// <param name="identifierFolderPath">識別IDの申請書保存領域のフォルダパス</param>
        /// <param name="procFolderPath">処理中グループの申請書保存領域のフォルダパス</param>
        /// <param name="appliFilenames">取得データファイルの配列</param>
        /// <param name="applications">取得対象となるファイル名が含まれる申請書ファイル情報（識別ID配下）</param>
        /// <param name="appliFiles">読み込み済の申請書ファイルの内容</param>
        private void createAppliFileDic(string accessAppliFileName, string identifierFolderPath, string procFolderPath, List<string> appliFilenames, Dictionary<string, FileInfo> applications, Dictionary<string, KeyValuePair<AppliFile, bool>> appliFiles)
        {
            // Builds the name stem of each requested file (the access application is skipped) and
            // loads every file under the identifier folder whose name starts with that stem. The
            // first file found for a given name is kept, and later files with the same name in
            // other subfolders are ignored.
            foreach (string targetAppliFile in appliFilenames)
            {
                if (targetAppliFile.Equals(accessAppliFileName))
                {
                    continue;
                }
                // The stem is the part of the name without extension before the first '_',
                // followed by '*'. For example, "form_02.xml" gives "form*", which matches
                // "form_01.xml", "form_02.xml" and also "formB.xml".
                string sameTagNameAppliPattern = Path.GetFileNameWithoutExtension(targetAppliFile).Split('_', StringSplitOptions.None)[0] + "*";
                IEnumerable<string> files = Directory.EnumerateFiles(identifierFolderPath, sameTagNameAppliPattern, SearchOption.AllDirectories);
                // The flag records whether the procedure folder has any file matching this
                // pattern. It is stored on every file loaded for the pattern, including files
                // found in other folders. Empty-target rules use it to choose their documents.
                bool hasMatchingPattern = Enumerable.ToList<string>(Directory.EnumerateFiles(procFolderPath, sameTagNameAppliPattern, SearchOption.AllDirectories)).Count > 0;
                foreach (string file in files)
                {
                    string keys = Path.GetFileName(file);
                    // A file already loaded under an earlier stem keeps its first entry and flag.
                    // Requested files whose stems overlap therefore load each file only once.
                    if (applications.ContainsKey(keys))
                    {
                        continue;
                    }
                    FileInfo fileInfo = FileInfoUtill.GetFileInfoInstance(file);
                    AppliFile obj = new AppliFile(parseAppliFile(fileInfo));
                    KeyValuePair<AppliFile, bool> item = new KeyValuePair<AppliFile, bool>(obj, hasMatchingPattern);
                    applications.Add(keys, fileInfo);
                    appliFiles.Add(keys, item);
                }
            }
        }
        /// <summary>
        /// TagMappingファイルの転記元指定タグの転記ルールリスト繰り返し処理の実行処理
        /// </summary>
        /// <param name="ruleCount">処理対象件数</param>
        /// <param name="tagmapping">タグマッピングの状態を管理する変数</param>
        /// <param name="accessAppliFileName">合わせまたは選択コードを取得するために読み込みを行う申請書</param>
        /// <param name="accessAppliDoc">アクセスの申請書のXMLDocument</param>
        /// <param name="appliFiles">読み込み済の申請書ファイルの内容</param>
        /// <returns>転記元指定タグの処理対象件数</returns>
        private int loopRuleListFromTo(int ruleCount, TagMappingFile tagmapping, string accessAppliFileName, XmlDocument accessAppliDoc, Dictionary<string, KeyValuePair<AppliFile, bool>> appliFiles)
        {
            // Runs each from-to rule in order and counts the ones that complete. Rules that raise
            // a warning are logged at debug level with the count reached so far and then skipped.
            // The count passed in is continued, not reset.
            foreach (TagMappingRuleFromTo rule in tagmapping.GetRuleListFromTo())
            {
                try
                {
                    transcribeAppliFromTo(rule, accessAppliFileName, accessAppliDoc, appliFiles);
                    ruleCount++;
                }
                catch (FormApplicationWarningException e)
                {
                    string[] info = e.getErrorInfo();
                    if (info != null)
                    {
                        System.Text.StringBuilder debugInfo = new System.Text.StringBuilder();
                        debugInfo.Append("ruleCount:").Append(ruleCount.ToString());
                        for (int i = 0; i < info.Length; i++)
                        {
                            debugInfo.Append(",").Append(info[i]);
                        }
                        string debug = debugInfo.ToString();
                        FormeGovLogger.writeDebugMessage(new string[] { debug });
                    }
                }
            }
            return ruleCount;
        }
        /// <summary>
        /// 転記元指定の申請書内部にある転記先指定Xpathリストの各Xpaht（タグ）をXpathで指定された転記方法で置き換える（転記指定）
        ///　置換方法
        ///　・通常(Replace): 転記先xpathで指定されるtagの中のinnerTextを指定された文字列で置き換える
        ///　・前接(Insert): 転記先xpathで指定されるtagの中のinnerTextの文字列の先頭に指定された文字列を挿入する
        ///　・後接(Attach): 転記先xpathで指定されるtagの中のinnerTextの文字列の末尾に指定された文字列を挿入する
        /// </summary>
        /// <param name="rule"></param>
        /// <param name="accessAppliFileName">転記元指定タグを含む申請書ファイル</param>
        /// <param name="accessAppliDoc">転記元指定タグを含む申請書</param>
        /// <param name="appliFiles">申請書</param>
        private void transcribeAppliFromTo(TagMappingRuleFromTo rule, string accessAppliFileName, XmlDocument accessAppliDoc, Dictionary<string, KeyValuePair<AppliFile, bool>> appliFiles)
        {
            // Takes the replacement text from the rule's base tag in the access application and
            // writes it to every XPath in the rule's transcribe list, choosing target documents by
            // file name. The rule is refused with a warning when its base file names a different
            // application.
            string srcStr = string.Empty;
            bool isOmittedBaseFile = false;
            XmlNode baseTag = rule.getBaseFileTag();
            string? targetAppliFileName = rule.getBaseFileName(baseTag);
            // A named base file must equal the access application name exactly. An omitted base
            // file (null) is accepted and changes which transcribe list the rule returns.
            if (targetAppliFileName is not null && !targetAppliFileName.Equals(accessAppliFileName))
            {
                string messageInfo = "accessAppliFile:notMatch";
                string messageId = "112";
                throw new FormApplicationWarningException(3013, messageInfo, "12", messageId, 2541, "transcribeAppliFromTo");
            }
            else if (targetAppliFileName is null)
            {
                isOmittedBaseFile = true;
            }
            string xpath = rule.getBaseXPath(baseTag);
            // The source text always comes from the access application document. That document is
            // parsed separately and is never itself changed by this method.
            srcStr = rule.getBaseFileReplaceStr(baseTag, accessAppliDoc);
            foreach (KeyValuePair<string, string> anItem in rule.getTranscribeList(isOmittedBaseFile))
            {
                string xpath2 = anItem.Key;
                string targetAppliFileName2 = anItem.Value;
                // An empty or null target name means every loaded document whose flag is true,
                // i.e. every document whose name pattern also matched a file in the procedure
                // folder.
                if (string.IsNullOrEmpty(targetAppliFileName2))
                {
                    foreach (AppliFile targetAppli in appliFiles.Values.Where(x => x.Value is true).Select(x => x.Key).ToArray())
                    {
                        targetAppli.replaceTagValue(xpath2, srcStr);
                    }
                }
                else
                {
                    // A named target is reduced to its stem, and every loaded file whose name
                    // starts with it is written. For example, target "form_01.xml" gives stem
                    // "form" and writes to "form_01.xml" and "form_02.xml" alike.
                    string mainName = Path.GetFileNameWithoutExtension(targetAppliFileName2).Split('_', StringSplitOptions.None)[0];
                    foreach (AppliFile targetAppli in appliFiles.Where(x => x.Key.StartsWith(mainName)).Select(x => x.Value.Key).ToArray())
                    {
                        targetAppli.replaceTagValue(xpath2, srcStr);
                    }
                }
            }
        }
        /// <summary>
        /// TagMappingファイルの同期指定タグの転記ルールリスト繰り返し処理の実行処理
        /// </summary>
        /// <param name="ruleCount">処理対象件数</param>
        /// <param name="tagmapping">タグマッピングの状態を管理する変数</param>
        /// <param name="accessAppliFileName">合わせまたは選択コードを取得するために読み込みを行う申請書</param>
        /// <param name="accessAppliDoc">アクセスの申請書のXMLDocument</param>
        /// <param name="appliFiles">読み込み済の申請書ファイルの内容</param>
        /// <returns>同期指定タグの処理対象件数</returns>
        private int loopRuleListSync(int ruleCount, TagMappingFile tagmapping, string accessAppliFileName, XmlDocument accessAppliDoc, Dictionary<string, KeyValuePair<AppliFile, bool>> appliFiles)
        {
            // Same loop as loopRuleListFromTo for sync rules. Each rule that completes adds to the
            // running count, and each warning is logged and skipped.
            foreach (TagMappingRuleSync rule in tagmapping.GetRuleListSync())
            {
                try
                {
                    transcribeAppliSync(rule, accessAppliFileName, accessAppliDoc, appliFiles);
                    ruleCount++;
                }
                catch (FormApplicationWarningException e)
                {
                    string[] info = e.getErrorInfo();
                    if (info != null)
                    {
                        System.Text.StringBuilder debugInfo = new System.Text.StringBuilder();
                        debugInfo.Append("ruleCount:").Append(ruleCount.ToString());
                        for (int i = 0; i < info.Length; i++)
                        {
                            debugInfo.Append(",").Append(info[i]);
                        }
                        string debug = debugInfo.ToString();
                        FormeGovLogger.writeDebugMessage(new string[] { debug });
                    }
                }
            }
            return ruleCount;
        }
        /// <summary>
        /// Xpathで指名された申請書から取得した同期文字列を同期先の指定Xpathリストの各申請書のXpaht（タグ）の値に置き換える（同期指定）
        /// </summary>
        /// <param name="rule"></param>
        /// <param name="accessAppliFileName">転記元指定タグを含む申請書ファイル</param>
        /// <param name="accessAppliDoc">転記元指定タグを含む申請書</param>
        /// <param name="appliFiles">申請書</param>
        private void transcribeAppliSync(TagMappingRuleSync rule, string accessAppliFileName, XmlDocument accessAppliDoc, Dictionary<string, KeyValuePair<AppliFile, bool>> appliFiles)
        {
            // Reads one value from the access application and copies it to the listed XPath in
            // every other loaded application that matches the rule's file names. The rule's
            // dictionary maps file name to XPath, and the access application must be one of its
            // keys.
            string syncStr = string.Empty;
            Dictionary<string, string> syncDic = rule.getSyncList();
            if (!syncDic.ContainsKey(accessAppliFileName))
            {
                string messageInfo = "accessAppliFile:notMatch";
                string messageId = "114";
                throw new FormApplicationWarningException(3013, messageInfo, "12", messageId, 2666, "transcribeAppliSync");
            }
            string accessBaseXpath = syncDic[accessAppliFileName];
            // The XPath registered for the access application is evaluated on the access document.
            // A null node list raises a warning, so this rule is skipped.
            ArrayList accessBaseTags = OperateDocument.getNodesByOrderXPath(accessAppliDoc, accessBaseXpath);
            if (accessBaseTags is null)
            {
                string messageInfo = "syncXpath:notExist";
                string messageId = "115";
                throw new FormApplicationWarningException(3013, messageInfo, "12", messageId, 2678, "transcribeAppliSync");
            }
            // Uses the InnerText of the first matching node, so nested text is joined and markup
            // is dropped.
            syncStr = ((XmlNode)accessBaseTags[0]).InnerText;

            foreach (KeyValuePair<string, string> anItem in syncDic)
            {
                string targetAppliFileName = anItem.Key;
                string targetBaseXpath = anItem.Value;
                string mainName = Path.GetFileNameWithoutExtension(targetAppliFileName).Split('_', StringSplitOptions.None)[0];
                // For each entry, every loaded file that starts with the entry's stem, except the
                // access application itself, gets the entry's XPath set to the value. For example,
                // entries {"form_01.xml": "/a", "list_01.xml": "/b"} with access "form_01.xml"
                // write /a in "form_02.xml" and /b in "list_01.xml".
                foreach (AppliFile targetAppli in appliFiles.Where(x => x.Key.Equals(accessAppliFileName) == false && x.Key.StartsWith(mainName)).Select(x => x.Value.Key).ToArray())
                {
                    targetAppli.replaceTagValue(targetBaseXpath, syncStr);
                }
            }
        }
        /// <summary>
        /// 文字列のXMLドキュメントを指定されたファイルへ保存する
        /// </summary>
        /// <param name="xmlFile">XMLファイルを参照するインスタンス</param>
        /// <param name="xmlDoc">保存するXMLドキュメントの文字列</param>
        /// <returns>実行結果を格納するReturnValues</returns>
        public ReturnValues saveXmlData(FileInfo xmlFile, string xmlDoc)
        {
            // Writes the string to the given file through save. Note that success is reported as
            // status 1, not 0, while failures are -1, including 4001 for a null file or empty
            // content.
            FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            try
            {
                // パラメータチェック
                if (xmlFile == null)
                {
                    string messageInfo = "xmlFile:Null";
                    string messageId = "002";
                    return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4001, messageInfo, "12", messageId, 2724, "saveXmlData"), null);
                }
                if (string.IsNullOrEmpty(xmlDoc))
                {
                    string messageInfo = "xmlDoc:NullOrEmpty";
                    string messageId = "003";
                    return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4001, messageInfo, "12", messageId, 2731, "saveXmlData"), null);
                }

                save(xmlFile, xmlDoc);
                return new ReturnValues(1, 0, string.Empty, string.Empty, null, null);
            }
            catch (Exception e)
            {
                return new ReturnValues(-1, 9999, "FATAL", e.Message, e, null);
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }
        // 申請読み込み
        public int loadConfFile(zentaLio.bean.ConfInfoDataBean confInfoData, string procId, string confFileName, bool checkAddSign)
        {
            // Loads one confirmation-info file from the procedure folder into confInfoData.
            // Returns 0 when all parts were read. Returns -2 when signing is expected but the file
            // has no Signature and no dummy entry, -3 when a Signature is present but signing is
            // not expected, and -1 for any other failure. Parts stored before a later step fails
            // stay in confInfoData.
            int ret = -1;
            // 確認情報ファイル読み込み
            string procIdDirPath = AppliCommonUtility.getProcFolderPath(confInfoData.identifierName, procId);
            // The read goes through XMLDataAppli. A non-zero status is logged with its cause and
            // reported as -1.
            ReturnValues tmpRet = loadConfFile(procIdDirPath, confFileName);
            if (tmpRet.procStatus != 0)
            {
                FormeGovLogger.writeExceptionMessage("LoadApplication", "LoadProc", tmpRet.cause);
                return ret;
            }
            // others[0] carries the XML text, which is parsed again here into a ConfInfoFile.
            ConfInfoFile confInfo = new ConfInfoFile(OperateDocument.parse((string)tmpRet.others[0]));

            // 様式ファイル添付情報がnull以外の場合、添付ファイル情報を確認情報取込み用ディクショナリに格納
            ArrayList attachedFilenameList = confInfo.getAttachedFilenameList();
            if (attachedFilenameList != null)
            {
                // Keeps only non-null attached names containing "kousei" followed by 17 digits and
                // "xml", for example "kousei20240101123456789.xml".
                List<string> attachedFilenameDummyConfFile = System.Linq.Enumerable.ToList<string>(System.Linq.Enumerable.Where<string>(System.Linq.Enumerable.Cast<string>(attachedFilenameList), (string x) => (x != null && Regex.IsMatch(x, "kousei[0-9]{17}.xml"))));
                // Entries are added even when the filtered list is empty. The procedure then
                // counts as having a dummy entry in the -2 check below. A procedure added twice
                // makes Add throw, and the exception reaches the caller.
                confInfoData.dummyConfFileDic.Add(procId, attachedFilenameDummyConfFile);
                confInfoData.attachedProcList.Add(procId);
            }
            // 後閉じ処理目的のダミー確認情報ファイルが存在するかどうか
            List<string> signatureIntextList = getSignatureIntextList(confInfo);
            // With signing expected, a file with no Signature passes only when this procedure has
            // a dummy entry.
            if (checkAddSign && signatureIntextList.Count == 0 && !confInfoData.dummyConfFileDic.ContainsKey(procId))
            {
                ret = -2;
                return ret;
            }
            // With signing not expected, any Signature element is rejected with -3.
            if (!checkAddSign && signatureIntextList.Count > 0)
            {
                ret = -3;
                return ret;
            }
            // 手続ID取得
            string retProcId = string.Empty;
            // The procedure ID inside the file must match the folder's procId (match flag true).
            if (!loadProcIdFromConf(confInfoData, confInfo, confFileName, procId, true, ref retProcId))
            {
                return ret;
            }
            // 手続種別
            List<string> procTypeInTextList = confInfo.getInnerTextByTagName(FAB_APPLY_TYPE);
            // Exactly one procedure type is required. Its value overwrites confInfoData.procType,
            // so the last file loaded sets the value that is sent.
            if (procTypeInTextList.Count == 0 || procTypeInTextList.Count > 1)
            {
                return ret;
            }
            confInfoData.procType = procTypeInTextList[0];
            // 初回受付番号
            List<string> arriveIdInTextList = confInfo.getInnerTextByTagName("初回受付番号");
            // The first reception number is optional. More than one is a failure. Exactly one
            // overwrites confInfoData.arriveId.
            if (arriveIdInTextList.Count > 1)
            {
                return ret;
            }
            if (arriveIdInTextList.Count == 1)
            {
                confInfoData.arriveId = arriveIdInTextList[0];
            }
            // 様式ID/バージョン
            if (!loadConfFormInfoFromConf(confInfoData, confInfo))
            {
                return ret;
            }
            // 申請書様式ID/申請書様式バージョン
            if (!loadApplyFormInfoFromConf(confInfoData, confInfo, procId))
            {
                return ret;
            }
            // Dictionaryに入れる
            setConfFileStrDic(confInfoData, confInfo.getString(), signatureIntextList.Count.ToString(), confFileName, retProcId);
            // Reached only after setConfFileStrDic succeeded. A repeated file-and-procedure key
            // would have thrown there instead.
            ret = 0;
            return ret;
        }
        /// <summary>
        /// 統合後確認情報ファイル存在チェック
        /// </summary>
        /// <param name="confInfoData"></param>
        /// <param name="procId"></param>
        /// <param name="confFileName"></param>
        /// <param name="checkAddSign"></param>
        /// <returns></returns>
        public int loadDummyConfFileAfterMerge(zentaLio.bean.ConfInfoDataBean confInfoData, string procId, string confFileName, bool checkAddSign)
        {
            // Loads a merged confirmation-info file. Unlike loadConfFile, it does not require the
            // procedure ID inside the file to match the folder, and it does not touch the
            // attached-file data or store procType. Return codes are the same: 0, -1, -2 and -3.
            int ret = -1;
            // 確認情報ファイル読み込み
            string procIdDirPath = AppliCommonUtility.getProcFolderPath(confInfoData.identifierName, procId);
            ReturnValues tmpRet = loadConfFile(procIdDirPath, confFileName);
            if (tmpRet.procStatus != 0)
            {
                FormeGovLogger.writeExceptionMessage("LoadApplication", "LoadProc", tmpRet.cause);
                return ret;
            }
            ConfInfoFile confInfo = new ConfInfoFile(OperateDocument.parse((string)tmpRet.others[0]));
            // 手続種別
            List<string> procTypeInTextList = confInfo.getInnerTextByTagName(FAB_APPLY_TYPE);
            if (procTypeInTextList.Count == 0 || procTypeInTextList.Count > 1)
            {
                return ret;
            }
            string procType = procTypeInTextList[0];
            // 後閉じ処理目的のダミー確認情報ファイルが存在するかどうか
            List<string> signatureIntextList = getSignatureIntextList(confInfo);
            // -2 applies only when signing is expected and the procedure type is "添付書類署名" and no
            // Signature is present. Other types without a Signature pass.
            if (checkAddSign && "添付書類署名".Equals(procType) && signatureIntextList.Count == 0)
            {
                ret = -2;
                return ret;
            }
            if (!checkAddSign && signatureIntextList.Count > 0)
            {
                ret = -3;
                return ret;
            }
            // 手続ID取得
            string retProcId = string.Empty;
            // Match flag false: the file's own procedure ID is accepted even if it differs from
            // procId. That ID is used for the form list and the result key below.
            if (!loadProcIdFromConf(confInfoData, confInfo, confFileName, procId, false, ref retProcId))
            {
                return ret;
            }
            // 様式ID/バージョン
            if (!loadConfFormInfoFromConf(confInfoData, confInfo))
            {
                return ret;
            }
            // 申請書様式ID/申請書様式バージョン
            if (!loadApplyFormInfoFromConf(confInfoData, confInfo, retProcId))
            {
                return ret;
            }
            // Dictionaryに入れる
            setConfFileStrDic(confInfoData, confInfo.getString(), signatureIntextList.Count.ToString(), confFileName, retProcId);
            ret = 0;
            return ret;
        }
        /// <summary>
        /// 統合前確認情報ファイル存在チェック
        /// </summary>
        /// <param name="confInfoData"></param>
        /// <param name="procId"></param>
        /// <returns></returns>
        public int loadDummyConfFileBeforeMerge(zentaLio.bean.ConfInfoDataBean confInfoData, string procId)
        {
            // Expects exactly one file named "kousei*.xml" anywhere under the procedure folder.
            // Zero or several return -1. The file must carry no Signature element.
            int ret = -1;
            // 確認情報ファイル読み込み
            string procIdDirPath = AppliCommonUtility.getProcFolderPath(confInfoData.identifierName, procId);
            // The search includes subfolders, so a second match in any subfolder also fails the
            // check.
            string[] files = Directory.GetFiles(procIdDirPath, "kousei*.xml", SearchOption.AllDirectories);
            if(files.Length == 0 || files.Length > 1)
            {
                return ret;
            }
            string confFileName = Path.GetFileName(files[0]);
            ReturnValues tmpRet = loadConfFile(procIdDirPath, confFileName);
            if (tmpRet.procStatus != 0)
            {
                FormeGovLogger.writeExceptionMessage("LoadApplication", "LoadProc", tmpRet.cause);
                return ret;
            }
            ConfInfoFile confInfo = new ConfInfoFile(OperateDocument.parse((string)tmpRet.others[0]));
            // 統合前の確認情報はダミーのため署名が存在しないことを確認する
            List<string> signatureIntextList = getSignatureIntextList(confInfo);
            // Any Signature element fails the check. Only unsigned dummy files are accepted here.
            if (signatureIntextList.Count > 0)
            {
                return ret;
            }
            // 手続ID取得
            string retProcId = string.Empty;
            if (!loadProcIdFromConf(confInfoData, confInfo, confFileName, procId, true, ref retProcId))
            {
                return ret;
            }
            // 様式ID/バージョン
            if (!loadConfFormInfoFromConf(confInfoData, confInfo))
            {
                return ret;
            }
            // 申請書様式ID/申請書様式バージョン
            if (!loadApplyFormInfoFromConf(confInfoData, confInfo, procId))
            {
                return ret;
            }
            // Dictionaryに入れる
            setConfFileStrDic(confInfoData, confInfo.getString(), signatureIntextList.Count.ToString(), confFileName, retProcId);
            ret = 0;
            return ret;
        }
        /// <summary>
        /// 確認情報ファイルの読み込み処理
        /// </summary>
        /// <param name="procIdDirPath">統合後の確認情報を配置した手続き毎フォルダのパス</param>
        /// <param name="confFileName">統合後の確認情報ファイル名</param>
        /// <returns>読み込みの戻り値</returns>
        private ReturnValues loadConfFile(string procIdDirPath, string confFileName)
        {
            // Builds the full path and reads the file through XMLDataAppli.readXMLDocFile. Callers
            // expect status 0 and the XML text in others[0].
            XMLDataAppli xmlDataAppli = new XMLDataAppli();
            string confFilePath = Path.Combine(procIdDirPath, confFileName);
            return xmlDataAppli.readXMLDocFile(confFilePath);
        }
        /// <summary>
        /// 手続IDを確認情報から取得してチェック
        /// </summary>
        /// <param name="confInfoData"></param>
        /// <param name="confInfo"></param>
        /// <param name="confFileName"></param>
        /// <param name="procId"></param>
        /// <param name="machFlag"></param>
        /// <param name="returnProcId"></param>
        /// <returns></returns>
        private bool loadProcIdFromConf(zentaLio.bean.ConfInfoDataBean confInfoData, ConfInfoFile confInfo, string confFileName, string procId, bool machFlag, ref string returnProcId)
        {
            // Requires exactly one procedure ID element. When the match flag is set, it must also
            // equal procId.
            List<string> procIdInTextList = confInfo.getInnerTextByTagName("手続ID");
            if (procIdInTextList.Count != 1)
            {
                return false;
            }
            if (machFlag && !procIdInTextList[0].Equals(procId))
            {
                return false;
            }
            // Groups file names by procedure ID. The first file creates the list and later files
            // append to it. checkUsefulData later sorts each list and sends only its first name.
            if (!confInfoData.procIdConfDic.Keys.Contains(procIdInTextList[0]))
            {
                List<string> confFileList = new List<string>();
                confFileList.Add(confFileName);
                confInfoData.procIdConfDic.Add(procIdInTextList[0], confFileList);
            }
            else
            {
                confInfoData.procIdConfDic[procIdInTextList[0]].Add(confFileName);
            }
            returnProcId = procIdInTextList[0];
            return true;
        }
        /// <summary>
        /// Signature要素を取得
        /// </summary>
        /// <param name="confInfo"></param>
        /// <returns></returns>
        private List<string> getSignatureIntextList(ConfInfoFile confInfo)
        {
            // Returns the inner text of every element named "Signature". Callers use only the
            // count: 0 means unsigned.
            return confInfo.getInnerTextByTagName("Signature");
        }
        /// <summary>
        /// 様式ID/バージョン情報取得
        /// </summary>
        /// <param name="confInfoData"></param>
        /// <param name="confInfo"></param>
        /// <returns></returns>
        private bool loadConfFormInfoFromConf(zentaLio.bean.ConfInfoDataBean confInfoData, ConfInfoFile confInfo)
        {
            // Both the form ID and the form version must occur exactly once.
            List<string> confFormIdInTextList = confInfo.getInnerTextByTagName("様式ID");
            if (confFormIdInTextList.Count != 1)
            {
                return false;
            }
            List<string> confFormVerInTextList = confInfo.getInnerTextByTagName("様式バージョン");
            if (confFormVerInTextList.Count != 1)
            {
                return false;
            }
            if (!confInfoData.confFormList.Contains(confFormIdInTextList[0]))
            {
                int confFormVer = 0;
                // The version must parse as an integer and is stored without leading zeros. For
                // example, ID "F1" with version "03" is stored as "F1:::3", while version "v3"
                // fails with false.
                if (!int.TryParse(confFormVerInTextList[0], out confFormVer))
                {
                    return false;
                }
                confInfoData.confFormList.Add(confFormIdInTextList[0] + ":::" + confFormVer.ToString());
            }
            return true;
        }
        /// <summary>
        /// 申請書様式ID/申請書様式バージョン情報取得
        /// </summary>
        /// <param name="confInfoData"></param>
        /// <param name="confInfo"></param>
        /// <param name="procId"></param>
        /// <returns></returns>
        private bool loadApplyFormInfoFromConf(zentaLio.bean.ConfInfoDataBean confInfoData, ConfInfoFile confInfo, string procId)
        {
            // The form IDs and versions are paired by position, so their counts must match. Zero
            // pairs passes with nothing added.
            List<string> applyFormIdInTextList = confInfo.getInnerTextByTagName("申請書様式ID");
            List<string> applyFormVerInTextList = confInfo.getInnerTextByTagName("申請書様式バージョン");
            if (!applyFormVerInTextList.Count.Equals(applyFormIdInTextList.Count))
            {
                return false;
            }
            for (int i = 0; i < applyFormIdInTextList.Count; i++)
            {
                if (!confInfoData.applyFormList.Contains(applyFormIdInTextList[i]))
                {
                    int confFormVer = 0;
                    if (!int.TryParse(applyFormVerInTextList[i], out confFormVer))
                    {
                        return false;
                    }
                    // Each entry is stored as procId, ID and integer version joined by ":::". For
                    // example, "P1", "A9" and "02" give "P1:::A9:::2". A non-numeric version stops
                    // at that pair, and pairs added before it remain.
                    confInfoData.applyFormList.Add(procId + ":::" + applyFormIdInTextList[i] + ":::" + confFormVer.ToString());
                }
            }
            return true;
        }
        /// <summary>
        /// 確認文字列、署名カウント、確認情報ファイル名をDictionaryに入れる
        /// </summary>
        /// <param name="confInfoData"></param>
        /// <param name="confInfoStr"></param>
        /// <param name="signCount"></param>
        /// <param name="confFileName"></param>
        /// <param name="procId"></param>
        private void setConfFileStrDic(zentaLio.bean.ConfInfoDataBean confInfoData, string confInfoStr, string signCount, string confFileName, string procId)
        {
            // The key is the file name and procedure ID joined by "___". The value is the XML and
            // the signature count joined the same way. Loading the same file for the same
            // procedure twice makes Add throw.
            confInfoData.confFileStrDic.Add(confFileName + "___" + procId, confInfoStr + "___" + signCount);
        }
        /// <summary>
        /// チェック結果OKの場合の出力パラメータデータ生成処理
        /// </summary>
        /// <param name="webBrowser"></param>
        /// <param name="confInfoData"></param>
        /// <returns></returns>
        public int checkUsefulData(IWebBrowserEx webBrowser, zentaLio.bean.ConfInfoDataBean confInfoData, string readModeFlag, string groupId)
        {
            // Joins each collected list with ";;;" and POSTs the results. For procIdConfDic it
            // sends each procedure ID with the first file name after an in-place sort. Returns the
            // integer the server answers with, or -1 if the reply is not a number.
            System.Text.StringBuilder tmp1 = new System.Text.StringBuilder();
            foreach (KeyValuePair<string, List<string>> item in confInfoData.procIdConfDic)
            {
                if (tmp1.Length != 0)
                {
                    tmp1.Append(";;;");
                }
                // The sort changes the bean's lists themselves. For example, {"P1": ["b.xml",
                // "a.xml"], "P2": ["c.xml"]} becomes "P1:::a.xml;;;P2:::c.xml".
                item.Value.Sort();
                tmp1.Append(item.Key + ":::" + item.Value[0]);
            }
            string procIdConfList = tmp1.ToString();
            tmp1.Clear();
            foreach (string tmpStr in confInfoData.confFormList)
            {
                if (tmp1.Length != 0)
                {
                    tmp1.Append(";;;");
                }
                tmp1.Append(tmpStr);
            }
            string confFileVerList = tmp1.ToString();
            tmp1.Clear();
            foreach (string tmpStr in confInfoData.applyFormList)
            {
                if (tmp1.Length != 0)
                {
                    tmp1.Append(";;;");
                }
                tmp1.Append(tmpStr);
            }
            string formFileVerList = tmp1.ToString();
            tmp1.Clear();
            foreach (string procId in confInfoData.attachedProcList)
            {
                if (tmp1.Length != 0)
                {
                    tmp1.Append(";;;");
                }
                tmp1.Append(procId);
            }
            string attachedProcList = tmp1.ToString();
            // procType, arriveId, noticeSubId and ministRefTypeExeFlagStr are taken from the bean
            // as they stand after the last load.
            return SendHttpRequest(webBrowser, confInfoData.procType, procIdConfList, confFileVerList, formFileVerList, readModeFlag, confInfoData.arriveId, confInfoData.noticeSubId, groupId, confInfoData.ministRefTypeExeFlagStr, attachedProcList);
        }
        /// <summary>
        /// One entry of the cloud save-data list, mapped from JSON objects with the keys "name" and
        /// "mtime".
        /// </summary>
        public sealed class CloudSavedDataEntry
        {
            [JsonPropertyName("name")]
            public string Name { get; set; }
            [JsonPropertyName("mtime")]
            public long Mtime { get; set; }
        }
        /// <summary>
        /// POSTs to the save-data list endpoint without a request body and returns the deserialised
        /// entries. A JSON null yields an empty list. Network or JSON errors are not caught here.
        /// </summary>
        public List<CloudSavedDataEntry> getCloudDataList(IWebBrowserEx webBrowser)
        {
            ProxyUtil proxyUtil = new ProxyUtil(webBrowser);
            const string path = "/cloud-data/list-savedata";
            setCodeBase(ClientApi.codeBase);
            var request = new Uri(getCodeBase(), $"{AbstractAppli.getVirtualPath(false)}{path}");
            const string method = "POST";
            const string contentType = "application/x-www-form-urlencoded";
            var res = (HttpWebResponse)AppliCommonUtility.GetResponseWithLog(proxyUtil.getHttpWebRequest(request, method, contentType));
            List<CloudSavedDataEntry> returnList = new List<CloudSavedDataEntry>();
            // Get the stream containing content returned by the server.  
            // The using block ensures the stream is automatically closed.
            using (Stream dataStream = res.GetResponseStream())
            {
                // Open the stream using a StreamReader for easy access.  
                using StreamReader reader = new StreamReader(dataStream, Encoding.UTF8);
                // Read the content fully up to the end.  
                string responseStr = Regex.Unescape(reader.ReadToEnd());

                // The response is passed through Regex.Unescape before parsing, so escape
                // sequences in the body are turned into characters first.
                var fileList = JsonSerializer.Deserialize<List<CloudSavedDataEntry>>(responseStr);
                if (fileList != null)
                {
                    foreach (var item in fileList)
                    {
                        returnList.Add(item);
                    }
                }
                return returnList;
            }
        }
        /// <summary>
        /// Downloads one saved archive into the managed saved folder, with the name sent in the
        /// zipName header. It deletes any existing copy first and then writes directly into the
        /// target. It returns true when the copy finishes; failures propagate as exceptions.
        /// </summary>
        public bool getCloudDownlordData(IWebBrowserEx webBrowser, string fileName)
        {
            ProxyUtil proxyUtil = new ProxyUtil(webBrowser);
            const string cPath = "/cloud-data/load-savedata";
            setCodeBase(ClientApi.codeBase);
            var request = new Uri(getCodeBase(), $"{AbstractAppli.getVirtualPath(false)}{cPath}");
            const string cMethod = "POST";
            const string cContentType = "application/x-www-form-urlencoded";
            HttpWebRequest webrequest = proxyUtil.getHttpWebRequest(request, cMethod, cContentType);
            var head1 = "=?utf-8?B?";
            var head2 = "?=";
            // The header value is an RFC 2047 encoded-word with Base64 UTF-8. For example, "a.zip"
            // becomes "=?utf-8?B?YS56aXA=?=", which lets non-ASCII names travel in an HTTP header.
            var filename64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(fileName));
            string zipFileName = string.Join(string.Empty, [head1, filename64, head2]);
            webrequest.Headers.Add("zipName", zipFileName);
            var res = (HttpWebResponse)AppliCommonUtility.GetResponseWithLog(webrequest);
            string saveZipPath = Path.Combine(AppliCommonUtility.CLIENT_MANAGE_SAVED_FOLDER, fileName);
            // The old copy is removed before the request body is read, so a failed download leaves
            // no file or a partly written one.
            if (File.Exists(saveZipPath))
            {
                File.Delete(saveZipPath);
            }
            using (Stream dataStream2 = res.GetResponseStream())
            using (var fileStream = File.Create(saveZipPath))
            {
                dataStream2.CopyTo(fileStream);
                return true;
            }
        }
        /// <summary>
        /// Downloads temporary data for one archive into a ".tmp" file and only then replaces the
        /// existing file. A failed download leaves the previous copy in place.
        /// </summary>
        public void loadCloudTempData(IWebBrowserEx webBrowser, string zipFileName)
        {
            string cloudTmpPath = $"{AppliCommonUtility.CLIENT_MANAGE_SAVED_FOLDER}{Path.DirectorySeparatorChar}{zipFileName}";
            string tmpFileName = $"{cloudTmpPath}.tmp";
            try
            {
                //Web通信
                const string cPath = "/cloud-data/load-tempdata";
                setCodeBase(ClientApi.codeBase);
                // This endpoint is built on the fixed "/recept" prefix rather than getVirtualPath.
                var request = new Uri(getCodeBase(), $"/recept{cPath}");
                const string cMethod = "POST";
                const string cContentType = "application/x-www-form-urlencoded";
                ProxyUtil proxyUtil = new ProxyUtil(webBrowser);
                var webrequest = proxyUtil.getHttpWebRequest(request, cMethod, cContentType);
                string filename64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(zipFileName));
                string zipFileNameParam = $"=?utf-8?B?{filename64}?=";
                webrequest.Headers.Add("zipName", zipFileNameParam);
                using (var dataStream = AppliCommonUtility.GetResponseWithLog(webrequest).GetResponseStream())
                using (var fileStream = File.Create(tmpFileName))
                {
                    dataStream.CopyTo(fileStream);
                }
                //Web通信に成功した場合はファイルを置き換える
                if (File.Exists(cloudTmpPath))
                {
                    File.Delete(cloudTmpPath);
                }
                // Move runs only after the download stream is fully copied and closed, so the
                // target never holds a partial download from this call.
                File.Move(tmpFileName, cloudTmpPath);
            }
            catch (Exception e)
            {
                FormeGovLogger.writeExceptionMessage(nameof(FileManageAppli), System.Reflection.MethodBase.GetCurrentMethod().Name, e);
                //Web通信で失敗した場合はここまでに作成されていれば削除
                if (File.Exists(tmpFileName))
                {
                    try
                    {
                        File.Delete(tmpFileName);
                    }
                    catch (Exception deleteException)
                    {
                        FormeGovLogger.writeExceptionMessage(nameof(FileManageAppli), System.Reflection.MethodBase.GetCurrentMethod().Name, deleteException);
                    }
                }
                //前のファイルは残っていても上層で処理するため例外は握りつぶさない
                if (!File.Exists(cloudTmpPath))
                {
                    // The failure is rethrown only when no earlier copy exists. With an older file
                    // on disk the error is logged and the method returns normally, leaving that
                    // older file.
                    throw;
                }
            }
        }
        /// <summary>
        /// Downloads the management file in the same temp-then-replace way as loadCloudTempData, to
        /// the fixed CLIENT_MANAGE_ENC_FILE_PATH.
        /// </summary>
        public void loadTempDataManage(IWebBrowserEx webBrowser)
        {
            //一時ファイルはclientexpansionのものと同じものを使っている（設定でまとめて管理している）為かぶらないよう末尾に追記
            string tmpFileName = $"{AppliCommonUtility.CLIENT_MANAGE_ENC_FILE_PATH}.tmp";
            try
            {
                const string cPath = "/cloud-data/load-tempdatamanage";
                setCodeBase(ClientApi.codeBase);
                var request = new Uri(getCodeBase(), $"{AbstractAppli.getVirtualPath(false)}{cPath}");
                const string cMethod = "POST";
                const string cContentType = "application/x-www-form-urlencoded";
                ProxyUtil proxyUtil = new ProxyUtil(webBrowser);
                using (var dataStream = AppliCommonUtility.GetResponseWithLog(proxyUtil.getHttpWebRequest(request, cMethod, cContentType)).GetResponseStream())
                using (var fileStream = File.Create(tmpFileName))
                {
                    dataStream.CopyTo(fileStream);
                }
                //Web通信に成功した場合はファイルを置き換える
                if (File.Exists(AppliCommonUtility.CLIENT_MANAGE_ENC_FILE_PATH))
                {
                    File.Delete(AppliCommonUtility.CLIENT_MANAGE_ENC_FILE_PATH);
                }
                // Replacement happens only after a complete download. Between Delete and Move, no
                // file exists at the target path.
                File.Move(tmpFileName, AppliCommonUtility.CLIENT_MANAGE_ENC_FILE_PATH);
            }
            catch (Exception)
            {
                //Web通信で失敗した場合はここまでに作成されていれば削除
                if (File.Exists(tmpFileName))
                {
                    try
                    {
                        // Every failure ends in this catch without being rethrown or logged; only
                        // a failed cleanup is logged. The previous management file is left as it
                        // was, so callers cannot tell that the refresh failed.
                        File.Delete(tmpFileName);
                    }
                    catch (Exception e)
                    {
                        FormeGovLogger.writeExceptionMessage(nameof(FileManageAppli), System.Reflection.MethodBase.GetCurrentMethod().Name, e);
                    }
                }
            }
        }
        /// <summary>
        /// 添付書類入力支援Genieに送信する申請文字列を送信実行
        /// </summary>
        /// <param name="webBrowser"></param>
        /// <param name="procType"></param>
        /// <param name="procIdConfList"></param>
        /// <param name="confFileVerList"></param>
        /// <param name="formFileVerList"></param>
        /// <param name="readModeFlag"></param>
        /// <returns></returns>
        private int SendHttpRequest(IWebBrowserEx webBrowser, string procType, string procIdConfList, string confFileVerList, string formFileVerList, string readModeFlag, string arriveId, string noticeSubId, string groupId, string ministRefTypeExeFlagStr, string attachedProcList)
        {
            // Builds a form-encoded body from the values and POSTs it to the import-load endpoint.
            // The reply is parsed as an integer, and -1 is returned if it is not one.
            System.Text.StringBuilder param = new System.Text.StringBuilder();
            // Values are appended exactly as given, so a separator such as ';;;' or ':::' inside
            // them reaches the server unchanged. For example, the first two fields give
            // "procType=X&procIdConfListStr=P1:::a.xml".
            param.Append("procType=" + procType);
            param.Append("&procIdConfListStr=" + procIdConfList);
            param.Append("&confFileVerListStr=" + confFileVerList);
            param.Append("&formFileVerListStr=" + formFileVerList);
            param.Append("&readModeFlag=" + readModeFlag);
            param.Append("&arriveId=" + arriveId);
            param.Append("&noticeSubId=" + noticeSubId);
            param.Append("&groupId=" + groupId);
            param.Append("&ministRefTypeExeFlagStr=" + ministRefTypeExeFlagStr);
            param.Append("&attachedProcListStr=" + attachedProcList);
            byte[] paramByte = Encoding.UTF8.GetBytes(param.ToString());
            const string path = "/application-form-import/load";
            setCodeBase(ClientApi.codeBase);
            var request = new Uri(getCodeBase(), $"{AbstractAppli.getVirtualPath(false)}{path}");
            const string method = "POST";
            const string contentType = "application/x-www-form-urlencoded";
            ProxyUtil proxyUtil = new ProxyUtil(webBrowser);
            HttpWebRequest webrequest = proxyUtil.getHttpWebRequest(request, method, contentType);
            webrequest.Timeout = 111111111;
            if (webrequest != null)
            {
                webrequest.ContentLength = paramByte.Length;
                using (var newStream = webrequest.GetRequestStream())
                {
                    newStream.Write(paramByte, 0, paramByte.Length);
                }

                using (StreamReader sr = new StreamReader(AppliCommonUtility.GetResponseWithLog(webrequest).GetResponseStream()))
                {
                    // The whole response body must be an integer: "0" gives 0, while "ok" or an
                    // empty body gives -1.
                    return int.TryParse(sr.ReadToEnd(), out var val) ? val : -1;
                }
            }
            else
            {
                // Returns 1 when no request object was obtained, a value distinct from the
                // server's own answers and from -1.
                return 1;
            }
        }

        /// <summary>
        /// 添付書類署名で取得処理する申請の組み合わせを決定する
        /// </summary>
        /// <param name="confInfoData"></param>
        /// <param name="procId"></param>
        /// <param name="confFileName"></param>
        /// <param name="checkAddSign"></param>
        /// <returns></returns>
        public int loadConfFilePartSignGroup(zentaLio.bean.ConfInfoDataBean confInfoData, string procId, string confFileName, bool checkAddSign)
        {
            // Variant of loadConfFile for the part-sign group. It finds dummy files by listing the
            // procedure folder itself, not the attached-file list, and records the procedure as
            // attached whenever an attached list exists. Return codes are the same: 0, -1, -2 and
            // -3.
            int ret = -1;
            // 確認情報ファイル読み込み
            string procIdDirPath = AppliCommonUtility.getProcFolderPath(confInfoData.identifierName, procId);
            ReturnValues tmpRet = loadConfFile(procIdDirPath, confFileName);
            if (tmpRet.procStatus != 0)
            {
                FormeGovLogger.writeExceptionMessage("LoadApplication", "LoadProc", tmpRet.cause);
                return ret;
            }
            ConfInfoFile confInfo = new ConfInfoFile(OperateDocument.parse((string)tmpRet.others[0]));

            // 後閉じ処理目的のダミー確認情報ファイルが存在するかどうか
            List<string> confFileList = Directory.GetFiles(procIdDirPath, "*", SearchOption.TopDirectoryOnly).Where(x => Regex.IsMatch(x, "kousei[0-9]{17}.xml")).Select(x => Path.GetFileName(x)).ToList();
            if (confFileList.Count != 0)
            {
                // Added only when at least one dummy file was found. A procedure already in the
                // dictionary makes Add throw.
                confInfoData.dummyConfFileDic.Add(procId, confFileList);
            }
            // 様式ファイル添付情報がnull以外の場合、添付ファイル情報を確認情報取込み用ディクショナリに格納
            if (confInfo.getAttachedFilenameList() != null)
            {
                // Any non-null attached list, even an empty one, marks the procedure as attached.
                confInfoData.attachedProcList.Add(procId);
            }
            List<string> signatureIntextList = getSignatureIntextList(confInfo);
            if (checkAddSign && signatureIntextList.Count == 0 && !confInfoData.dummyConfFileDic.ContainsKey(procId))
            {
                ret = -2;
                return ret;
            }
            if (!checkAddSign && signatureIntextList.Count > 0)
            {
                ret = -3;
                return ret;
            }
            // 手続ID取得
            string retProcId = string.Empty;
            if (!loadProcIdFromConf(confInfoData, confInfo, confFileName, procId, true, ref retProcId))
            {
                return ret;
            }
            // 手続種別
            List<string> procTypeInTextList = confInfo.getInnerTextByTagName(FAB_APPLY_TYPE);
            if (procTypeInTextList.Count == 0 || procTypeInTextList.Count > 1)
            {
                return ret;
            }
            confInfoData.procType = procTypeInTextList[0];
            // 初回受付番号
            List<string> arriveIdInTextList = confInfo.getInnerTextByTagName("初回受付番号");
            if (arriveIdInTextList.Count > 1)
            {
                return ret;
            }
            if (arriveIdInTextList.Count == 1)
            {
                confInfoData.arriveId = arriveIdInTextList[0];
            }
            // 様式ID/バージョン
            if (!loadConfFormInfoFromConf(confInfoData, confInfo))
            {
                return ret;
            }
            // 申請書様式ID/申請書様式バージョン
            if (!loadApplyFormInfoFromConf(confInfoData, confInfo, procId))
            {
                return ret;
            }
            // Dictionaryに入れる
            setConfFileStrDic(confInfoData, confInfo.getString(), signatureIntextList.Count.ToString(), confFileName, retProcId);
            ret = 0;
            return ret;
        }

        /// <summary>
        /// チェック結果OKの場合の出力パラメータデータ生成処理
        /// </summary>
        /// <param name="webBrowser"></param>
        /// <param name="confInfoData"></param>
        /// <returns></returns>
        public int checkUsefulDataPartSignGroup(IWebBrowserEx webBrowser, zentaLio.bean.ConfInfoDataBean confInfoData, string readModeFlag, string groupId, List<string> groupProcIdList)
        {
            // Same joining as checkUsefulData, with one extra ";;;"-joined field built from
            // groupProcIdList. The result is sent to the part-sign-group endpoint.
            System.Text.StringBuilder tmp1 = new System.Text.StringBuilder();
            foreach (KeyValuePair<string, List<string>> item in confInfoData.procIdConfDic)
            {
                if (tmp1.Length != 0)
                {
                    tmp1.Append(";;;");
                }
                item.Value.Sort();
                tmp1.Append(item.Key + ":::" + item.Value[0]);
            }
            string procIdConfList = tmp1.ToString();
            tmp1.Clear();
            foreach (string tmpStr in confInfoData.confFormList)
            {
                if (tmp1.Length != 0)
                {
                    tmp1.Append(";;;");
                }
                tmp1.Append(tmpStr);
            }
            string confFileVerList = tmp1.ToString();
            tmp1.Clear();
            foreach (string tmpStr in confInfoData.applyFormList)
            {
                if (tmp1.Length != 0)
                {
                    tmp1.Append(";;;");
                }
                tmp1.Append(tmpStr);
            }
            string formFileVerList = tmp1.ToString();
            tmp1.Clear();
            // groupProcIdList is sent in the order given. An empty list sends an empty field.
            foreach (string tmpStr in groupProcIdList)
            {
                if (tmp1.Length != 0)
                {
                    tmp1.Append(";;;");
                }
                tmp1.Append(tmpStr);
            }
            string groupProcIdListStr = tmp1.ToString();
            tmp1.Clear();
            foreach (string procId in confInfoData.attachedProcList)
            {
                if (tmp1.Length != 0)
                {
                    tmp1.Append(";;;");
                }
                tmp1.Append(procId);
            }
            string attachedProcList = tmp1.ToString();
            // groupProcIdListStr is passed before attachedProcList, matching the order of the
            // target method's parameters.
            return SendHttpRequestPartSignGroup(webBrowser, confInfoData.procType, procIdConfList, confFileVerList, formFileVerList, readModeFlag, confInfoData.arriveId, confInfoData.noticeSubId, groupId, confInfoData.ministRefTypeExeFlagStr, groupProcIdListStr, attachedProcList);
        }

        /// <summary>
        /// 添付書類署名で取得処理する申請の組み合わせを決定する処理
        /// </summary>
        /// <param name="webBrowser"></param>
        /// <param name="procType"></param>
        /// <param name="procIdConfList"></param>
        /// <param name="confFileVerList"></param>
        /// <param name="formFileVerList"></param>
        /// <param name="readModeFlag"></param>
        /// <returns></returns>
        private int SendHttpRequestPartSignGroup(IWebBrowserEx webBrowser, string procType, string procIdConfList, string confFileVerList, string formFileVerList, string readModeFlag, string arriveId, string noticeSubId, string groupId, string ministRefTypeExeFlagStr, string groupProcIdListStr, string attachedProcListStr)
        {
            // Same request shape as SendHttpRequest, with groupProcIdListStr added before
            // attachedProcListStr. It uses the part-sign-group endpoint and the same integer-or--1
            // reply rule.
            System.Text.StringBuilder param = new System.Text.StringBuilder();
            param.Append("procType=" + procType);
            param.Append("&procIdConfListStr=" + procIdConfList);
            param.Append("&confFileVerListStr=" + confFileVerList);
            param.Append("&formFileVerListStr=" + formFileVerList);
            param.Append("&readModeFlag=" + readModeFlag);
            param.Append("&arriveId=" + arriveId);
            param.Append("&noticeSubId=" + noticeSubId);
            param.Append("&groupId=" + groupId);
            param.Append("&ministRefTypeExeFlagStr=" + ministRefTypeExeFlagStr);
            param.Append("&groupProcIdListStr=" + groupProcIdListStr);
            param.Append("&attachedProcListStr=" + attachedProcListStr);
            byte[] paramByte = Encoding.UTF8.GetBytes(param.ToString());
            // Only the endpoint path and the extra field differ from SendHttpRequest. The two
            // methods must be changed together if the request format changes.
            const string path = "/application-form-import/load-partsign-group";
            setCodeBase(ClientApi.codeBase);
            var request = new Uri(getCodeBase(), $"{AbstractAppli.getVirtualPath(false)}{path}");
            const string method = "POST";
            const string contentType = "application/x-www-form-urlencoded";
            ProxyUtil proxyUtil = new ProxyUtil(webBrowser);
            HttpWebRequest webrequest = proxyUtil.getHttpWebRequest(request, method, contentType);
            webrequest.Timeout = 111111111;
            if (webrequest != null)
            {
                webrequest.ContentLength = paramByte.Length;
                using (var newStream = webrequest.GetRequestStream())
                {
                    newStream.Write(paramByte, 0, paramByte.Length);
                }

                using (StreamReader sr = new StreamReader(AppliCommonUtility.GetResponseWithLog(webrequest).GetResponseStream()))
                {
                    return int.TryParse(sr.ReadToEnd(), out var val) ? val : -1;
                }
            }
            else
            {
                return 1;
            }
        }
    }
}
