/*
 * Edits each procedure folder's composition-information file and checks the attachments it lists.
 * Most writers go through editConfInfo, which loads the file, runs a lambda on the
 * composition-information element, saves the file and turns exceptions into a ReturnValues.
 * Attachment rows are read from the page through webBrowser scripts, written as attached-document
 * elements placed before the fee element, and their files copied into the procedure folder.
 * checkAttachedFile later reads those elements back through ConfInfoFile and records problems by
 * position in an AttachedCheckResultBean.
 */
using System.Collections;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using zentaLio.application.common;
using zentaLio.application.windsys.common;
using zentaLio.bean;
using zentaLio.shim;

namespace zentaLio.application.windsys
{
    /// <summary>
    /// 構成情報ファイル（kousei.xml）の申請書属性情報・添付書類属性情報・手数料情報の編集と、添付書類の確認
    /// </summary>
    public sealed partial class SignatureAppli : AbstractAppli
    {
        /// <summary>
        /// 構成情報ファイルに記載された添付書類（添付種別「添付」）が手続フォルダにあることを確かめる。
        /// 無いものは画面の添付欄（ファイル名とパス）から手続フォルダに複写する。
        /// </summary>
        public ReturnValues copyAttachedFile(string identifier, List<string> procIds, string confInfoName)
        {
            try
            {
                // Procedures are handled in turn. The first attachment that cannot be located
                // stops everything with error 2006, and files already copied stay in place.
                foreach (string procId in procIds)
                {
                    string procFolderPath = AppliCommonUtility.getProcFolderPath(identifier, procId);
                    ConfInfoFile confInfoFile = new ConfInfoFile(parseConfInfo(Path.Combine(procFolderPath, confInfoName)));
                    ArrayList attachedFiles = confInfoFile.getAttachedFilenameList();
                    ArrayList attachedTypes = confInfoFile.getAttachedTypeList();
                    // The null test covers a file with no attached-document elements. Types come
                    // from the same maps, so index i refers to the same element in both lists.
                    for (int i = 0; attachedFiles != null && i < attachedFiles.Count; i++)
                    {
                        string attachedFile = (string)attachedFiles[i];
                        // Skips entries whose type is not the literal 添付, entries with no file
                        // name, and files already in the folder, so only missing attachments are
                        // copied.
                        if (!"添付".Equals(attachedTypes[i]) || string.IsNullOrEmpty(attachedFile) || File.Exists(Path.Combine(procFolderPath, attachedFile)))
                        {
                            continue;
                        }
                        string srcPath = findAttachedFilePath(attachedFile);
                        if (srcPath == null)
                        {
                            return new ReturnValues(-1, 0, "FATAL", string.Empty,
                                new FormApplicationException(2006, "filePath:" + Path.Combine(procFolderPath, attachedFile), CLASS_NO, "043"), null);
                        }
                        // File.Copy without overwrite; the existence check above guarantees the
                        // destination is free.
                        File.Copy(srcPath, Path.Combine(procFolderPath, attachedFile));
                    }
                }
                return new ReturnValues();
            }
            catch (FormApplicationException e)
            {
                return new ReturnValues(-1, 0, "FATAL", string.Empty, e, null);
            }
            catch (Exception e)
            {
                // Any other failure, such as an I/O error during the copy, maps to
                // ATTACHED_COPY_IO_ERROR with the exception message.
                return new ReturnValues(-1, ATTACHED_COPY_IO_ERROR, "FATAL", e.Message, e, null);
            }
        }

        /// <summary>
        /// 構成情報ファイルの申請書属性情報に様式を記載する。同じ申請書ファイル名称の記載があれば書き換える。
        /// </summary>
        public ReturnValues setApplicationInfo(string identifier, string formId, string formVersion, string formName, string formFileName, string procId, string confInfoName)
        {
            return editConfInfo(Path.Combine(AppliCommonUtility.getProcFolderPath(identifier, procId), confInfoName), confInfo =>
            {
                // The entry is always rebuilt from the arguments; nothing from an older entry is
                // kept.
                XElement applicationInfo = new XElement(Constant.APPLY_ATTRIBUTE_INFO,
                    new XElement(Constant.APPLY_FORM_ID, formId),
                    new XElement(Constant.APPLY_FORM_VERSION, formVersion),
                    new XElement(Constant.APPLICATION_FROM_NAME, formName),
                    new XElement(Constant.APPLICATION_DOC_FILE_NAME, formFileName));
                // An existing entry with the same file name is replaced where it stands, keeping
                // its position among the entries.
                XElement current = confInfo.Elements(Constant.APPLY_ATTRIBUTE_INFO)
                    .FirstOrDefault(x => formFileName.Equals((string)x.Element(Constant.APPLICATION_DOC_FILE_NAME)));
                XElement last = confInfo.Elements(Constant.APPLY_ATTRIBUTE_INFO).LastOrDefault();
                if (current != null)
                {
                    current.ReplaceWith(applicationInfo);
                }
                else if (last != null)
                {
                    // Without a match, the new entry goes right after the last existing entry.
                    last.AddAfterSelf(applicationInfo);
                }
                else
                {
                    // With no entries at all, the new entry goes right after the management
                    // element. If that element is absent, the exception surfaces from editConfInfo
                    // as EXCEPTION_UNKNOWN.
                    confInfo.Element(Constant.MANAGE_INFO).AddAfterSelf(applicationInfo);
                }
            });
        }

        /// <summary>
        /// 手続フォルダの構成情報ファイル（kousei*.xml）から、申請書ファイル名称の申請書属性情報を削除する。
        /// </summary>
        public ReturnValues delApplicationInfo(string identifier, string formFileName, string procId, string applyId)
        {
            string procFolderPath = AppliCommonUtility.getProcFolderPath(identifier, procId);
            // Every file matching kousei*.xml in the folder is edited, not one named file. The
            // first failure stops the loop and tags its error info with applyId.
            foreach (string confInfoPath in Directory.GetFiles(procFolderPath, "kousei*.xml"))
            {
                // Remove on the filtered sequence deletes all matching entries, so duplicates of
                // the same file name go together.
                ReturnValues returnValues = editConfInfo(confInfoPath, confInfo =>
                    confInfo.Elements(Constant.APPLY_ATTRIBUTE_INFO)
                        .Where(x => formFileName.Equals((string)x.Element(Constant.APPLICATION_DOC_FILE_NAME))).Remove());
                if (returnValues.procStatus != 0)
                {
                    returnValues.errorInfo = "applyId:" + applyId;
                    return returnValues;
                }
            }
            return new ReturnValues();
        }

        /// <summary>
        /// 構成情報ファイルに記載された申請書様式名称の一覧
        /// </summary>
        public List<string> getAppliFormNameList(string confInfoPath)
        {
            return getConfInfoValues(confInfoPath, Constant.APPLY_ATTRIBUTE_INFO, Constant.APPLICATION_FROM_NAME);
        }

        /// <summary>
        /// 構成情報ファイルに記載された添付書類名称の一覧
        /// </summary>
        public List<string> getAttachedDocNameList(string confInfoPath)
        {
            // Entries without a name child yield empty strings, so indices line up with the other
            // per-attachment lists.
            return getConfInfoValues(confInfoPath, Constant.ATTSACHED_DOC, Constant.ATTSACHED_DOC_NAME);
        }

        /// <summary>
        /// 構成情報ファイルに記載された添付書類のファイルサイズ（KB、小数第1位に切り上げ。画面の表示と同じ形式）の一覧。
        /// 手続フォルダに無い添付書類は 0。
        /// </summary>
        public List<string> getAttachedFileSize(string confInfoPath)
        {
            string folderPath = Path.GetDirectoryName(confInfoPath);
            // Size in KB, rounded up to one decimal place. For example, 1500 bytes is 1.4648 KB;
            // times 10 is 14.648, the ceiling is 15, and dividing by 10 gives 1.5. A missing name
            // combines to the folder path, which FileInfo does not report as an existing file, so
            // it shows 0. ToString uses the current culture's decimal separator.
            return getConfInfoValues(confInfoPath, Constant.ATTSACHED_DOC, Constant.ATTSACHED_DOC_FILE_NAME)
                .Select(fileName => new FileInfo(Path.Combine(folderPath, fileName)))
                .Select(file => file.Exists ? (Math.Ceiling(((double)file.Length / 1024) * 10) / 10).ToString() : "0")
                .ToList();
        }

        /// <summary>
        /// 指定されたインデックス番目に格納されているチェック結果のエラー位置（手続ID:::ファイル名:::XPath_番号）を取得する
        /// </summary>
        /// <param name="index">チェック記述リストのインデックス</param>
        /// <returns>エラー位置かnull（エラー時の色付けがない項目）</returns>
        public ReturnValues getCheckItemErrorXPath(int index)
        {
            string ret = null;
            // When no check results are stored, the method returns null in others[0] rather than
            // an error.
            if (inputCheckErrorInfo != null)
            {
                // An empty slot at the index is reported as an unknown error at step 031, with the
                // index and the list size in the description.
                if (inputCheckErrorInfo[index] == null)
                {
                    string[] desc = new string[] { "index:" + index, "errorListSize:" + inputCheckErrorInfo.Count };
                    return new ReturnValues(-1, 0, "FATAL", string.Empty,
                        new FormApplicationException(FormStatus.EXCEPTION_UNKNOWN, desc, CLASS_NO, "031"), null);
                }
                // Slot 3 holds the colour key, which carries the XPath of the item.
                ret = ((string[])inputCheckErrorInfo[index])[3];
            }
            return new ReturnValues(0, 0, string.Empty, string.Empty, null, new ArrayList { ret });
        }

        /// <summary>
        /// jointNameAttribute対応：申請者連絡先情報が2件以上ある新規申請の構成情報ファイルは、申請種別を連名申請にする。
        /// </summary>
        public ReturnValues replaceJoinName(string identifier, List<string> procIds, string confInfoName)
        {
            foreach (string procId in procIds)
            {
                ReturnValues returnValues = editConfInfo(Path.Combine(AppliCommonUtility.getProcFolderPath(identifier, procId), confInfoName), confInfo =>
                {
                    // Only the first apply-type element anywhere below the composition information
                    // is read and changed.
                    XElement applyType = confInfo.Descendants(FAB_APPLY_TYPE).FirstOrDefault();
                    // The type is changed only for a new application with two or more applicant
                    // contacts. Otherwise the file is still saved, with its content unchanged.
                    if (applyType != null && FABMANAGE_APPLY_KIND_NEWAPPLY.Equals(applyType.Value)
                        && confInfo.Descendants(FAB_APPLICANT_CONTACT).Count() > 1)
                    {
                        // REPLACE_JOINNAME is parsed as an XML fragment and only its text is
                        // written, so the element keeps its own name.
                        applyType.Value = XElement.Parse(REPLACE_JOINNAME).Value;
                    }
                });
                // The first failing procedure stops the loop, and files converted before it stay
                // converted.
                if (returnValues.procStatus != 0)
                {
                    return returnValues;
                }
            }
            return new ReturnValues();
        }

        /// <summary>
        /// 画面の添付欄（1～attachedLastIndex のうち選択されているもの）を構成情報ファイルの添付書類属性情報に書き、
        /// 添付ファイルを手続フォルダに複写する。添付書類ファイル名の利用有無は画面の添付欄に合わせる。
        /// </summary>
        public ReturnValues setAttachedInfo(string identifier, string procId, string confInfoName, int attachedLastIndex, Dictionary<string, bool> attachedDocFileNameStatus)
        {
            string procFolderPath = AppliCommonUtility.getProcFolderPath(identifier, procId);
            var attachedRows = new List<(string type, string docName, string path)>();
            // Rows are numbered from 1 through attachedLastIndex inclusive. Missing or unselected
            // rows are skipped, so positions in the file follow only the selected rows, in screen
            // order.
            for (int i = 1; i <= attachedLastIndex; i++)
            {
                if (isAttachedRowSelected(i))
                {
                    // The type is the label text right after the row's checked radio button; the
                    // name and path come from the row's name and upload-path fields. Each value is
                    // an empty string when the script yields null.
                    attachedRows.Add((pageValue("$('input[name=file-type-" + i + "]:checked').next().text();"),
                        pageValue("document.getElementById('file-name-" + i + "').value"),
                        pageValue("$('#file-upload-path-" + i + "').val();")));
                }
            }
            ReturnValues returnValues = editConfInfo(Path.Combine(procFolderPath, confInfoName), confInfo =>
            {
                // All existing attached-document elements are removed first, so the file ends up
                // listing exactly the selected rows.
                confInfo.Elements(Constant.ATTSACHED_DOC).Remove();
                foreach (var row in attachedRows)
                {
                    addAttachedInfo(confInfo, procFolderPath, row.type, row.docName, row.path);
                }
            });
            // Usage flags change only after the file was saved; after a failed edit the dictionary
            // stays as it was.
            if (returnValues.procStatus == 0)
            {
                updateAttachedDocFileNameStatus(attachedDocFileNameStatus, attachedRows.Select(x => x.path).ToList());
            }
            return returnValues;
        }

        /// <summary>
        /// 構成情報ファイルに添付書類属性情報を1件加え、添付ファイルを手続フォルダに複写する（部分署名）。
        /// </summary>
        public ReturnValues setAttachedInfoPartSign(string identifier, string procId, string confInfoName, string attachedType, string attachedDocName, string filePath)
        {
            string procFolderPath = AppliCommonUtility.getProcFolderPath(identifier, procId);
            // Appends one entry and keeps the existing ones, unlike setAttachedInfo, which
            // rewrites them all.
            return editConfInfo(Path.Combine(procFolderPath, confInfoName), confInfo => addAttachedInfo(confInfo, procFolderPath, attachedType, attachedDocName, filePath));
        }

        /// <summary>
        /// 構成情報ファイルの添付書類属性情報をすべて削除する（部分署名）。構成情報ファイルが無ければ何もしない。
        /// </summary>
        public void delAttachedInfoPartSign(string identifier, string procId, string confInfoName)
        {
            string confInfoPath = Path.Combine(AppliCommonUtility.getProcFolderPath(identifier, procId), confInfoName);
            // The existence check means a missing file is not reported at all; the edit's own
            // result is not returned either.
            if (File.Exists(confInfoPath))
            {
                editConfInfo(confInfoPath, confInfo => confInfo.Elements(Constant.ATTSACHED_DOC).Remove());
            }
        }

        /// <summary>
        /// 添付書類ファイル名の利用有無を更新する：画面で添付されているファイルは利用あり、それ以外は利用なし。
        /// </summary>
        public void updateAttachedDocFileNameStatus(Dictionary<string, bool> attachedDocFileNameStatus, List<string> filePaths)
        {
            // Every known name is reset to false first, so any name absent from filePaths ends up
            // unused.
            foreach (string fileName in attachedDocFileNameStatus.Keys.ToList())
            {
                attachedDocFileNameStatus[fileName] = false;
            }
            // Keys are bare file names, so two paths with the same name share one entry, and a
            // name not yet in the dictionary is added as true. Empty paths from unfilled rows are
            // ignored.
            foreach (string filePath in filePaths.Where(x => !string.IsNullOrEmpty(x)))
            {
                attachedDocFileNameStatus[Path.GetFileName(filePath)] = true;
            }
        }

        /// <summary>
        /// 構成情報ファイルに記載された添付書類を確認する（others[0]：AttachedCheckResultBean）。
        /// </summary>
        public ReturnValues checkAttachedFile(string identifier, string procId, string confInfoName, int startIndex, int attachedLastIndex, Dictionary<string, bool> attachedDocFileNameStatus)
        {
            // Runs the full check with no rejected extensions, partSignFlag false, and a new list
            // for password-protected zip names that the caller never sees.
            return checkAttachedFile(identifier, procId, confInfoName, new List<string>(), startIndex, attachedLastIndex, attachedDocFileNameStatus, false, new List<string>());
        }

        /// <summary>
        /// 構成情報ファイルに記載された添付書類を確認する（others[0]：AttachedCheckResultBean）。結果のキーは添付書類の並び順（0から）。
        /// 手続フォルダに無いファイル、種別・名称の未記載、重複したファイル名、使用できない文字、使用できない拡張子、
        /// 添付できないzipファイル（フォルダ構成、中のファイルの拡張子、zipの中のzip、パスワード付き）を調べる。
        /// パスワード付きzipファイルの名前は passwordZipFileList に加える。
        /// </summary>
        public ReturnValues checkAttachedFile(string identifier, string procId, string confInfoName, List<string> rejectedExtensions, int startIndex, int attachedLastIndex,
            Dictionary<string, bool> attachedDocFileNameStatus, bool partSignFlag, List<string> passwordZipFileList)
        {
            try
            {
                string procFolderPath = AppliCommonUtility.getProcFolderPath(identifier, procId);
                ConfInfoFile confInfoFile = new ConfInfoFile(parseConfInfo(Path.Combine(procFolderPath, confInfoName)));
                // A file with no attached-document elements gives an empty list, and the result
                // reports size 0.
                ArrayList attachedAttributes = confInfoFile.getAttachedAttributeList() ?? new ArrayList();
                // Extensions come from the first bracketed part of the page text, with spaces
                // removed, split on commas. For example, text ending in [pdf, zip, txt] yields
                // pdf, zip and txt. Without brackets the list is empty, and zip contents are not
                // inspected.
                string[] attachableExtensions = Regex.Match(pageValue("$('#attachableExtension').text();"), @"\[(.*?)\]").Value
                    .Trim('[', ']').Replace(" ", "").Split(',', StringSplitOptions.RemoveEmptyEntries);
                AttachedCheckResultBean result = new AttachedCheckResultBean { attachedListSize = attachedAttributes.Count };
                var fileNames = new List<string>();
                for (int i = 0; i < attachedAttributes.Count; i++)
                {
                    var attribute = (Hashtable)attachedAttributes[i];
                    string type = (string)attribute[Constant.ATTACHED_TYPE];
                    string docName = (string)attribute[Constant.ATTSACHED_DOC_NAME];
                    string fileName = (string)attribute[Constant.ATTSACHED_DOC_FILE_NAME];
                    // A missing file name combines to the folder path itself, which File.Exists
                    // reports as absent.
                    string filePath = Path.Combine(procFolderPath, fileName ?? string.Empty);
                    // Type, file name and existence errors are exclusive: only the first one that
                    // applies is recorded for the index.
                    if (string.IsNullOrEmpty(type))
                    {
                        result.attachedErrDic.Add(i, CODE_INVALID_TYPE);
                    }
                    else if (string.IsNullOrEmpty(fileName))
                    {
                        result.attachedErrDic.Add(i, CODE_LACK_ATTACHED_DOCNAME);
                    }
                    else if (!File.Exists(filePath))
                    {
                        result.attachedErrDic.Add(i, CODE_NOT_EXIST_FILE);
                    }
                    // A missing document name is recorded separately, even when one of the errors
                    // above was also recorded for the same index.
                    if (string.IsNullOrEmpty(docName))
                    {
                        result.unusableDocNameDic.Add(i, fileName);
                    }
                    // Without a file name, the name-based checks below cannot run.
                    if (string.IsNullOrEmpty(fileName))
                    {
                        continue;
                    }
                    // Uses ordinal, case-sensitive matching. The first occurrence of a name is not
                    // flagged; only later ones with the same name enter the duplicate list.
                    if (fileNames.Contains(fileName))
                    {
                        result.duplicateFileDic.Add(i, fileName);
                    }
                    fileNames.Add(fileName);
                    if (!invalidCheck(fileName))
                    {
                        result.unusableFileNameDic.Add(i, fileName);
                    }
                    // The extension without its dot; for example, report.PDF gives PDF. The
                    // comparisons below ignore case.
                    string extension = Path.GetExtension(fileName).Trim('.');
                    // A rejected extension takes precedence over the zip check, so a rejected zip
                    // is never opened.
                    if (rejectedExtensions.Contains(extension, StringComparer.OrdinalIgnoreCase))
                    {
                        result.unusableExtentionFileNameDic.Add(i, fileName);
                    }
                    else if ("zip".Equals(extension, StringComparison.OrdinalIgnoreCase) && attachableExtensions.Length > 0 && File.Exists(filePath))
                    {
                        // The passwordZipFileList comes from the caller and only grows, including
                        // across calls.
                        checkZipFile(result, i, fileName, filePath, attachableExtensions, passwordZipFileList);
                    }
                }
                // Status 0 means the check itself ran; recorded problems are returned inside the
                // result bean.
                return new ReturnValues(0, 0, string.Empty, string.Empty, null, new ArrayList { result });
            }
            catch (FormApplicationException e)
            {
                return new ReturnValues(-1, 0, "FATAL", string.Empty, e, null);
            }
            catch (Exception e)
            {
                // Any other exception, such as malformed XML, maps to EXCEPTION_UNKNOWN with its
                // message.
                return new ReturnValues(-1, FormStatus.EXCEPTION_UNKNOWN, "FATAL", e.Message, e, null);
            }
        }

        /// <summary>
        /// 構成情報ファイルの手数料情報の項目に、画面で入力された値を順に設定する（空の値も位置を保つ）。
        /// </summary>
        public ReturnValues setFeeInfo(string confInfoPath, List<string> inputFeeList)
        {
            return editConfInfo(confInfoPath, confInfo =>
            {
                // Uses the children of the first fee element, in document order. Without a fee
                // element nothing changes, but the file is still saved.
                List<XElement> feeItems = confInfo.Element("手数料情報")?.Elements().ToList() ?? new List<XElement>();
                // Values are paired by position up to the shorter list. With three fee items and
                // two inputs, the first two items are set and the third keeps its value; extra
                // inputs are ignored.
                for (int i = 0; i < feeItems.Count && i < inputFeeList.Count; i++)
                {
                    feeItems[i].Value = inputFeeList[i];
                }
            });
        }

        /// <summary>
        /// URLが存在するか（GETの応答ヘッダが成功）を調べる。存在すれば 0、応答がエラーなら 1、接続できなければ -1。
        /// </summary>
        public ReturnValues UrlExistsCheck(string url)
        {
            try
            {
                // A new HttpClient is created for each call and disposed on return.
                using var client = new HttpClient();
                // ResponseHeadersRead completes once the headers arrive, so the body is not read.
                // Send is the synchronous form and blocks the calling thread.
                using var response = client.Send(new HttpRequestMessage(HttpMethod.Get, url), HttpCompletionOption.ResponseHeadersRead);
                // A 2xx status gives 0. Anything else, for example 404, gives status 1 with the
                // numeric code in the error info.
                return response.IsSuccessStatusCode
                    ? new ReturnValues()
                    : new ReturnValues(1, 0, string.Empty, "url:" + url + " status:" + (int)response.StatusCode, null, null);
            }
            catch (Exception e) when (e is HttpRequestException || e is UriFormatException || e is InvalidOperationException || e is TaskCanceledException)
            {
                // Covers connection failures, malformed or relative URLs and timeouts. Other
                // exception types propagate to the caller.
                return new ReturnValues(-1, 0, "FATAL", "url:" + url, e, null);
            }
        }

        /// <summary>添付するzipファイルを確認し、エラーを結果に記録する。</summary>
        private void checkZipFile(AttachedCheckResultBean result, int index, string fileName, string filePath, string[] attachableExtensions, List<string> passwordZipFileList)
        {
            // This scratch folder is deleted after every check, whatever the outcome, so each zip
            // starts without leftovers.
            string tmpDir = Path.Combine(AppliCommonUtility.CLIENT_WORK_FOLDER, "tmp");
            try
            {
                // The returned code chooses the list: 1 records a folder-layout error, 2 an
                // inner-extension error, and 3 a zip inside the zip. Any other value records
                // nothing.
                switch (zipCheck(filePath, attachableExtensions))
                {
                    case "1": result.zipFolderLayerErrorFileNameDic.Add(index, fileName); break;
                    case "2": result.zipInnerFileExtentionErrorFileNameDic.Add(index, fileName); break;
                    case "3": result.zipInZipFileNameDic.Add(index, fileName); break;
                }
            }
            catch (ICSharpCode.SharpZipLib.Zip.ZipException e) when (e.Message == ZipArchiveUtil.PasswordErrorMessage)
            {
                // Only a ZipException whose message equals ZipArchiveUtil.PasswordErrorMessage
                // lands here. The name goes both into the result and into the caller's list; other
                // exceptions propagate to checkAttachedFile.
                result.zipPasswordNameDic.Add(index, fileName);
                passwordZipFileList.Add(fileName);
            }
            finally
            {
                if (Directory.Exists(tmpDir))
                {
                    Directory.Delete(tmpDir, true);
                }
            }
        }

        /// <summary>構成情報に添付書類属性情報を加え（手数料情報の前）、添付ファイルを手続フォルダに複写する。</summary>
        private static void addAttachedInfo(XElement confInfo, string procFolderPath, string attachedType, string attachedDocName, string filePath)
        {
            // On macOS the path is normalized to Unicode form C first, so the derived file name
            // uses composed characters.
            if (ShimMethods.IsMacOS())
            {
                filePath = filePath.Normalize();
            }
            string fileName = Path.GetFileName(filePath);
            string destPath = Path.Combine(procFolderPath, fileName);
            // The file is copied only when the source exists and is not already the destination;
            // overwrite replaces an earlier copy with the same name. A missing source still gets
            // an entry in the XML.
            if (File.Exists(filePath) && !Path.GetFullPath(filePath).Equals(Path.GetFullPath(destPath)))
            {
                File.Copy(filePath, destPath, true);
            }
            XElement attachedInfo = new XElement(Constant.ATTSACHED_DOC,
                new XElement(Constant.ATTACHED_TYPE, attachedType),
                new XElement(Constant.ATTSACHED_DOC_NAME, attachedDocName),
                new XElement(Constant.ATTSACHED_DOC_FILE_NAME, fileName),
                new XElement(Constant.SUBMISSION_INFO, Constant.STR_ONE));
            // New entries go just before the fee element so that attachments stay ahead of it;
            // without a fee element they are appended at the end.
            XElement feeInfo = confInfo.Element("手数料情報");
            if (feeInfo != null)
            {
                feeInfo.AddBeforeSelf(attachedInfo);
            }
            else
            {
                confInfo.Add(attachedInfo);
            }
        }

        /// <summary>画面の添付欄が選択されているか（欄があり、チェックボックスが無いか選択されている）。</summary>
        private bool isAttachedRowSelected(int index)
        {
            // A row counts when its area exists and it either has no checkbox or has a checked
            // one. The second script runs only when the first returns true.
            return Convert.ToBoolean(webBrowser.InvokeScript("eval", new object[] { "$('#area-add-file-" + index + "').length > 0" }))
                && Convert.ToBoolean(webBrowser.InvokeScript("eval", new object[] { "$('#checbox-" + index + "').length == 0 || ($('#checbox-" + index + "').length > 0 && $('#checbox-" + index + "').prop('checked'))" }));
        }

        /// <summary>画面の添付欄からファイル名の添付ファイルのパスを探す。無ければ null。</summary>
        private string findAttachedFilePath(string fileName)
        {
            // Without a browser there is nothing to search, so the caller reports the attachment
            // as missing.
            if (webBrowser == null)
            {
                return null;
            }
            // Walks rows from 1 up to the first index without an area, so a gap in the numbering
            // ends the search.
            for (int i = 1; Convert.ToBoolean(webBrowser.InvokeScript("eval", new object[] { "$('#area-add-file-" + i + "').length > 0" })); i++)
            {
                string path = pageValue("$('#file-upload-path-" + i + "').val();");
                // The upload path must end in exactly this name (case-sensitive) and must still
                // exist; the first such row wins.
                if (fileName.Equals(Path.GetFileName(path)) && File.Exists(path))
                {
                    return path;
                }
            }
            return null;
        }

        /// <summary>画面のスクリプトの値（文字列）</summary>
        private string pageValue(string script)
        {
            // The script is run through eval in the page, and a null result becomes an empty
            // string.
            return Convert.ToString(webBrowser.InvokeScript("eval", new object[] { script })) ?? string.Empty;
        }

        /// <summary>構成情報ファイルの要素の値の一覧（ファイルが無ければ空）</summary>
        private static List<string> getConfInfoValues(string confInfoPath, string elementName, string valueName)
        {
            // A missing file gives an empty list instead of an error.
            if (!File.Exists(confInfoPath))
            {
                return new List<string>();
            }
            // Elements without the value child give empty strings, so there is one entry per
            // element.
            return XDocument.Load(confInfoPath).Root.Element(Constant.CONF_INFO).Elements(elementName)
                .Select(x => (string)x.Element(valueName) ?? string.Empty).ToList();
        }

        /// <summary>構成情報ファイルの構成情報を編集して保存する。</summary>
        private static ReturnValues editConfInfo(string confInfoPath, Action<XElement> edit)
        {
            try
            {
                // The whole file is loaded, edited in memory and written back; if the edit throws,
                // nothing is saved.
                XDocument document = XDocument.Load(confInfoPath);
                edit(document.Root.Element(Constant.CONF_INFO));
                AppliCommonUtility.SaveXml(document, confInfoPath);
                return new ReturnValues();
            }
            catch (FileNotFoundException e)
            {
                // A missing file maps to 2002 with its path. Any other exception, including one
                // thrown by the edit lambda, maps to EXCEPTION_UNKNOWN.
                return new ReturnValues(-1, 2002, "FATAL", "filePath:" + confInfoPath, e, null);
            }
            catch (Exception e)
            {
                return new ReturnValues(-1, FormStatus.EXCEPTION_UNKNOWN, "FATAL", e.Message, e, null);
            }
        }
    }
}
