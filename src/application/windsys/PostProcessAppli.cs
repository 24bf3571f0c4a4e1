/*
 * Manages an identifier's work data on disk. It can delete the working folders or the encrypted
 * saved archive, copy chosen procedure subfolders of the identifier folder into a backup folder
 * and restore them, and prune procedure folders that do not match a procedure ID. Most public
 * entry points check their arguments and return a ReturnValues holding -1 and a
 * FormApplicationException on failure. The private helpers throw FormApplicationException tagged
 * with CLASS_NO and a code for each site. initialize must run before folder work on the
 * delete-working-folder, backup and restore paths, while init separately resolves the dialog
 * component name used to build the dialog application path.
 */
#pragma warning disable CA1416
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security;
using System.Text;
using zentaLio.application.common;

namespace zentaLio.application.windsys
{
    /// <summary>
    /// Instances carry state between calls: init fills dialogApplicationName, initialize fills
    /// workFolderPath and managementFolderPath, and getInstallFolderPath caches installFolderPath
    /// after its first successful read.
    /// </summary>
    [Serializable]
    public sealed class PostProcessAppli : AbstractAppli
    {

        /// <summary>
        /// Set by createWorkFolderFile from AppliCommonUtility.CLIENT_WORK_FOLDER once that folder
        /// is confirmed to exist; null until initialize has run.
        /// </summary>
        private string workFolderPath;
        /// <summary>
        /// Set by createManagementData from CLIENT_MANAGE_SAVED_FOLDER; getManagementFolderPath
        /// builds on it, so it is only meaningful after initialize.
        /// </summary>
        private string managementFolderPath;
        /// <summary>
        /// Lazily cached by getInstallFolderPath; it stays null while the install folder info file
        /// is missing, so each later call tries again.
        /// </summary>
        private string installFolderPath;

        /// <summary>
        /// Component file name chosen by init from the OS classification; getDialogApplicationPath
        /// appends it to the install folder, so init has to run first, and if init failed it stays
        /// at its previous value.
        /// </summary>
        private string dialogApplicationName;

        /// <summary>
        /// Passed as the class number in every FormApplicationException raised here, alongside the
        /// per-site code held in the local wCode variables.
        /// </summary>
        private const string CLASS_NO = "24";

        private string deleteFileName;

        public void init()
        {
            // Expands the OS_NAME key through getSystemProperty, maps the result to a
            // classification and then to the dialog component name. A FormApplicationException is
            // logged and swallowed, so the caller sees no error and dialogApplicationName is left
            // unassigned by this call.
            FormeGovLogger.writeStartMessage(GetType().Name, MethodBase.GetCurrentMethod().Name);

            try
            {
                // OSを取得
                string osName = getSystemProperty(OS_NAME);
                // ダイアログ部品の分類を取得
                int tempOsClassification = getOSClassification(osName);
                // ダイアログ部品名を取得
                dialogApplicationName = getDialogApplicationName(tempOsClassification);
            }
            catch (FormApplicationException e)
            {
                string message = "アプレットの初期化に失敗しました。";
                FormeGovLogger.writeDebugMessage(message);
                writeDebugMessage(e);
            }
            finally
            {
                FormeGovLogger.writeEndMessage(GetType().Name, MethodBase.GetCurrentMethod().Name);
            }
        }

        // 作業データ削除処理
        public ReturnValues deleteWorkData(string identifierName, string deleteTargetFlag, IWebBrowserEx webBrowser)
        {
            // Dispatches on deleteTargetFlag: "0" removes the working folders through
            // deleteIdentifier, and any other non-empty value removes the saved archive through
            // deleteIdentifier2. The flag is checked before the identifier, so a call with both
            // missing reports the flag error. Validation failures return -1 with the exception
            // inside ReturnValues; anything thrown later becomes -1 with 9999 and the exception's
            // message.
            FormeGovLogger.writeStartMessage(GetType().Name, MethodBase.GetCurrentMethod().Name);
            try
            {
                if (string.IsNullOrEmpty(deleteTargetFlag))
                {
                    string info6 = "delTargetFlg:null";
                    string wCode8 = "032";
                    return new ReturnValues(-1, 0, "FATAL", string.Empty,
                        new FormApplicationException(FormApplicationException.ERR_PARAM_ILLEGAL,
                            info6, CLASS_NO, wCode8, 107, "deleteWorkData"), null);
                }
                if (string.IsNullOrEmpty(identifierName))
                {
                    string info5 = "identifierName:null";
                    string wCode7 = "001";
                    return new ReturnValues(-1, 0, "FATAL", string.Empty,
                        new FormApplicationException(
                        FormApplicationException.ERR_PARAM_NULL, info5, CLASS_NO, wCode7, 114, "deleteWorkData"), null);
                }

                if ("0".Equals(deleteTargetFlag))
                {
                    // Only the working folders need the work folder checked (initialize): the saved
                    // archive is kept after SaveAndStop has removed the work folder.
                    initialize(identifierName, null);
                    deleteIdentifier(identifierName);
                }
                else
                {
                    // Only the saved archive is touched on this branch; work and backup folders
                    // stay in place and no initialize check runs.
                    deleteIdentifier2(identifierName, webBrowser);
                }
                // Success is reported as 0 with empty strings and no exception, the same shape
                // every entry point in this class uses.
                return new ReturnValues(0, 0, string.Empty, string.Empty, null, null);
            }
            catch (Exception e)
            {
                return new ReturnValues(-1, 9999,
                    FormApplicationException.ERR_LEVEL_FATAL, e.Message, e, null);
            }
            finally
            {
                FormeGovLogger.writeEndMessage(GetType().Name, MethodBase.GetCurrentMethod().Name);
            }
        }

        // （引数）識別子の作業フォルダを削除
        private void deleteIdentifier(string identifier)
        {
            // Removes three locations in order: the identifier's work folder, its backup folder,
            // and the client work temp folder. Each is deleted recursively only if it exists, so a
            // missing folder is not an error. A failure part way leaves the earlier deletions
            // done.
            FormeGovLogger.writeStartMessage(GetType().Name, MethodBase.GetCurrentMethod().Name);
            try
            {
                DirectoryInfo workFolder = new DirectoryInfo(getWorkFolderPath(identifier));
                if (workFolder.Exists)
                {
                    workFolder.Delete(true);
                }

                string backupFolderPath = AppliCommonUtility.getBackupFolderPath(identifier);
                if (Directory.Exists(backupFolderPath))
                {
                    DirectoryInfo backupInfo = new DirectoryInfo(backupFolderPath);
                    backupInfo.Delete(true);
                }
                // This path is a constant that does not include the identifier, so the whole temp
                // folder is cleared whichever identifier is being deleted.
                string clientWorkDir = AppliCommonUtility.CLIENT_WORK_TEMP_FOLDER;
                if (Directory.Exists(clientWorkDir))
                {
                    DirectoryInfo clientWorkDirInfo = new DirectoryInfo(clientWorkDir);
                    clientWorkDirInfo.Delete(true);
                }


            }
            catch (UnauthorizedAccessException e)
            {
                // Each filesystem exception type maps to its own code; DirectoryNotFoundException
                // and PathTooLongException derive from IOException and so land in the last
                // handler.
                string info6 = "message:" + e.Message;
                string wCode8 = "044";
                throw new FormApplicationException(
                    FormApplicationException.ERR_FILE_ACCESS_DENIED, info6, CLASS_NO, wCode8, e, 175, "deleteIdentifier");
            }
            catch (SecurityException e)
            {
                string info6 = "message:" + e.Message;
                string wCode8 = "045";
                throw new FormApplicationException(FormApplicationException.ERR_UNEXPECTED,
                    info6, CLASS_NO, wCode8, e, 179, "deleteIdentifier");
            }
            catch (IOException e)
            {
                string info6 = "message:" + e.Message;
                string wCode8 = "046";
                throw new FormApplicationException(FormApplicationException.ERR_FILE_ACCESS_DENIED,
                    info6, CLASS_NO, wCode8, e, 183, "deleteIdentifier");
            }
            finally
            {
                FormeGovLogger.writeEndMessage(GetType().Name, MethodBase.GetCurrentMethod().Name);
            }
        }

        // （引数）識別子の保存ファイルを削除
        private void deleteIdentifier2(string identifierName, IWebBrowserEx webBrowser)
        {
            FormeGovLogger.writeStartMessage(GetType().Name, MethodBase.GetCurrentMethod().Name);
            try
            {
                // The archive is named identifierName plus ".zip.enc" inside the client management
                // saved folder. For identifier "ABC" the file ABC.zip.enc there is deleted, and
                // nothing happens if it is absent.
                string savedFileFullPath = Path.Combine(AppliCommonUtility.CLIENT_MANAGE_SAVED_FOLDER, identifierName + ".zip.enc");

                if (File.Exists(savedFileFullPath))
                {
                    File.Delete(savedFileFullPath);
                }
            }
            catch (UnauthorizedAccessException e)
            {
                string info6 = "message:" + e.Message;
                string wCode8 = "044";
                throw new FormApplicationException(
                    FormApplicationException.ERR_FILE_ACCESS_DENIED, info6, CLASS_NO, wCode8, e, 213, "deleteIdentifier2");
            }
            catch (SecurityException e)
            {
                string info6 = "message:" + e.Message;
                string wCode8 = "045";
                throw new FormApplicationException(FormApplicationException.ERR_UNEXPECTED,
                    info6, CLASS_NO, wCode8, e, 219, "deleteIdentifier2");
            }
            catch (IOException e)
            {
                string info6 = "message:" + e.Message;
                string wCode8 = "046";
                throw new FormApplicationException(FormApplicationException.ERR_FILE_ACCESS_DENIED,
                    info6, CLASS_NO, wCode8, e, 225, "deleteIdentifier2");
            }
            finally
            {
                FormeGovLogger.writeEndMessage(GetType().Name, MethodBase.GetCurrentMethod().Name);
            }
        }

        // 遡上フォルダのデータをバックアップフォルダに退避させます
        public ReturnValues backupAppliData(string identifierName, List<string> procNameList)
        {
            // Checks run in this order: list null or empty, identifier null or empty, a procedure
            // name equal to the backup folder's own name, then duplicate names. Only after all
            // pass does initialize run with the names, followed by createBackupFolder.
            FormeGovLogger.writeStartMessage(GetType().Name, MethodBase.GetCurrentMethod().Name);

            try
            {
                // プロシージャ名リストチェック
                if (null == procNameList || procNameList.Count == 0)
                {
                    string info6 = "procName:null";
                    string wCode8 = "008";
                    return new ReturnValues(-1, 0, "FATAL", string.Empty,
                        new FormApplicationException(FormApplicationException.ERR_PARAM_ILLEGAL,
                            info6, CLASS_NO, wCode8, 254, "backupAppliData"), null);
                }
                // 識別子のチェック
                if (string.IsNullOrEmpty(identifierName))
                {
                    string info5 = "identifierName:null";
                    string wCode7 = "005";
                    return new ReturnValues(-1, 0, "FATAL", string.Empty,
                        new FormApplicationException(FormApplicationException.ERR_PARAM_NULL,
                            info5, CLASS_NO, wCode7, 262, "backupAppliData"), null);
                }
                // 引数チェック プロシージャ名がバックアップフォルダではないか
                string backupFolderName = Path.GetFileName(AppliCommonUtility.getBackupFolderPath(identifierName));
                // Only the last segment of the backup folder path is compared, ordinally and
                // case-sensitively. For example, if that segment is "B", the list ["P1","B"] is
                // rejected on "B" before any folder is touched.
                foreach (string wkProcName in procNameList)
                {
                    if (backupFolderName.Equals(wkProcName, StringComparison.Ordinal))
                    {
                        string info6 = "procName:" + wkProcName;
                        string wCode8 = "042";
                        return new ReturnValues(-1, 0, "FATAL", string.Empty,
                            new FormApplicationException(FormApplicationException.ERR_BACKUPFOLDER_ERROR,
                                info6, CLASS_NO, wCode8, 276, "backupAppliData"), null);
                    }
                }
                // プロシージャ名の重複チェック
                string duplicationName = AppliCommon.getDuplications(procNameList);
                // A non-empty result from getDuplications means the list repeats a name, and that
                // returned name goes into the error info.
                if (!string.IsNullOrEmpty(duplicationName))
                {
                    string info6 = "procName:" + duplicationName;
                    string wCode8 = "009";
                    return new ReturnValues(-1, 0, "FATAL", string.Empty,
                        new FormApplicationException(FormApplicationException.ERR_RECEIPTNO_DUPLICATION,
                            info6, CLASS_NO, wCode8, 286, "backupAppliData"), null);
                }

                // The list is copied to an array because initialize and createBackupFolder take
                // string[]; the copy keeps the list order.
                string[] procNames = new string[procNameList.Count];
                procNameList.CopyTo(procNames, 0);

                // initialize runs before the copy, so a missing work or management folder or a
                // failed procedure check stops the backup before the old backup folder is deleted.
                initialize(identifierName, procNames);
                createBackupFolder(identifierName, procNames);

                ReturnValues rvls = new ReturnValues(0, 0, string.Empty, string.Empty, null, null);
                return rvls;
            }
            catch (Exception e)
            {
                // Exceptions from initialize or createBackupFolder, including
                // FormApplicationException, are not rethrown; they come back as -1 with 9999.
                return new ReturnValues(-1, 9999,
                    FormApplicationException.ERR_LEVEL_FATAL, e.Message, e, null);
            }
            finally
            {
                FormeGovLogger.writeEndMessage(GetType().Name, MethodBase.GetCurrentMethod().Name);
            }
        }

        // 署名者以外のプロシージャIDを削除
        public ReturnValues extractionFolder(string identifierName, string procId, string signFlag)
        {

            // Keeps only the procedure folders under the identifier's work folder that match
            // procId and deletes the rest recursively. Unlike the other entry points there is no
            // start or end logging, and exceptions other than the three handled around the delete,
            // for instance from GetDirectories, reach the caller. A missing work folder returns -1
            // with 9999 and code 057.
            DirectoryInfo workFolder = new DirectoryInfo(getWorkFolderPath(identifierName));
            if (!workFolder.Exists)
            {
                string info = "identifierName:" + identifierName;
                string wCode3 = "057";
                return new ReturnValues(-1, 9999, FormApplicationException.ERR_LEVEL_FATAL, string.Empty
                    , new FormApplicationException(FormApplicationException.ERR_UNEXPECTED, info, CLASS_NO, wCode3, 327, "extractionFolder"), null);
            }

            DirectoryInfo[] procFolders = workFolder.GetDirectories();
            // 前にアップされた行政書類のデータを削除

            for (int i = 0; i < procFolders.Length; i++)
            {
                string procFolderName = procFolders[i].Name;

                // With signFlag "true", the folder name minus its last three characters must be a
                // prefix of procId; otherwise the name must equal procId exactly. Example: folder
                // "P1234001" gives "P1234", so procId "P1234002" keeps it when signFlag is "true"
                // but deletes it otherwise.
                if (signFlag.Equals("true"))
                {
                    if (procId.StartsWith(procFolderName.Substring(0, procFolders[i].Name.Length - 3)))
                    {
                        continue;
                    }
                }

                else if (procId.Equals(procFolderName))
                {
                    continue;
                }

                // The path is rebuilt from getWorkFolderPath and the folder name; it points at the
                // same child folder as procFolders[i].
                DirectoryInfo proc = new DirectoryInfo(Path.Combine(getWorkFolderPath(identifierName), procFolderName));

                try
                {
                    // Deletion stops at the first failure and returns an error; folders already
                    // removed in earlier iterations stay removed.
                    proc.Delete(true);
                }
                catch (IOException e)
                {
                    string info = "message:" + e.Message;
                    string wCode3 = "058";
                    return new ReturnValues(-1, 9999, FormApplicationException.ERR_LEVEL_FATAL, string.Empty,
                        new FormApplicationException(FormApplicationException.ERR_FILE_ACCESS_DENIED, info, CLASS_NO, wCode3, e, 367, "extractionFolder"), null);
                }
                catch (UnauthorizedAccessException e)
                {
                    string info = "message:" + e.Message;
                    string wCode3 = "059";
                    return new ReturnValues(-1, 9999, FormApplicationException.ERR_LEVEL_FATAL, string.Empty,
                        new FormApplicationException(FormApplicationException.ERR_FILE_ACCESS_DENIED, info, CLASS_NO, wCode3, e, 373, "extractionFolder"), null);
                }
                catch (SecurityException e)
                {
                    string info = "message:" + e.Message;
                    string wCode3 = "060";
                    return new ReturnValues(-1, 9999, FormApplicationException.ERR_LEVEL_FATAL, string.Empty,
                        new FormApplicationException(FormApplicationException.ERR_UNEXPECTED, info, CLASS_NO, wCode3, e, 379, "extractionFolder"), null);
                }
            }
            return new ReturnValues(0, 0, string.Empty, string.Empty, null, null);
        }

        // バックアップフォルダ作成
        private void createBackupFolder(string identifierName, string[] procNames)
        {

            // Replaces any existing backup folder with a fresh one, then copies each named
            // procedure folder from the identifier folder into a subfolder of the same name.
            // Example: names ["P1","P2"] give backup\P1 and backup\P2 holding full copies of
            // identifier\P1 and identifier\P2.
            string wkIdentifierFolderPath = AppliCommonUtility.getIdentifierFolderPath(identifierName);

            DirectoryInfo backupFolder = new DirectoryInfo(AppliCommonUtility.getBackupFolderPath(identifierName));
            // Deleting the old backup first keeps files from an earlier backup out of the new one.
            // This delete is outside the try, so its exceptions reach backupAppliData unwrapped.
            if (backupFolder.Exists)
            {
                // バックアップフォルダが存在した場合、削除
                backupFolder.Delete(true);
            }
            // バックアップフォルダの作成
            createFolder(backupFolder);

            for (int i = 0; i < procNames.Length; i++)
            {
                try
                {
                    DirectoryInfo srcFolder = new DirectoryInfo(Path.Combine(wkIdentifierFolderPath, procNames[i]));
                    DirectoryInfo destFolder = new DirectoryInfo(Path.Combine(backupFolder.FullName, procNames[i]));
                    // A missing source folder makes the enumeration in copyFolder throw
                    // DirectoryNotFoundException, an IOException, which maps to code 048; an empty
                    // source folder raises copyFolder's own error instead.
                    createFolder(destFolder);
                    copyFolder(srcFolder, destFolder);
                }
                catch (UnauthorizedAccessException e)
                {
                    string info8 = "message:" + e.Message;
                    string wCode4 = "047";
                    throw new FormApplicationException(FormApplicationException.ERR_FILE_ACCESS_DENIED,
                        info8, CLASS_NO, wCode4, e, 425, "createBackupFolder");
                }
                catch (IOException e)
                {
                    string info8 = "message:" + e.Message;
                    string wCode4 = "048";
                    throw new FormApplicationException(FormApplicationException.ERR_FILE_ACCESS_DENIED,
                        info8, CLASS_NO, wCode4, e, 431, "createBackupFolder");
                }
                catch (SecurityException e)
                {
                    string info8 = "message:" + e.Message;
                    string wCode4 = "049";
                    throw new FormApplicationException(FormApplicationException.ERR_UNEXPECTED,
                        info8, CLASS_NO, wCode4, e, 437, "createBackupFolder");
                }
            }
        }


        // バックアップフォルダからリストアを行います
        public ReturnValues restoreAppliData(string identifierName)
        {
            // Validates the identifier, runs initialize without procedure names, deletes the whole
            // identifier folder and then rebuilds it from the backup through restoreBackupFolder.
            // The delete comes first so that content not in the backup does not survive the
            // restore. Any failure along the way is returned as -1 with 9999.
            FormeGovLogger.writeStartMessage(GetType().Name, MethodBase.GetCurrentMethod().Name);
            try
            {
                if (string.IsNullOrEmpty(identifierName))
                {
                    string info5 = "identifierName:null";
                    string wCode7 = "011";
                    return new ReturnValues(-1, 0, "FATAL", string.Empty,
                        new FormApplicationException(FormApplicationException.ERR_PARAM_NULL,
                            info5, CLASS_NO, wCode7, 462, "restoreAppliData"), null);
                }
                initialize(identifierName, null);

                // Directory.Delete throws DirectoryNotFoundException when the identifier folder is
                // absent, and the catch below turns that into a failure result.
                Directory.Delete(AppliCommonUtility.getIdentifierFolderPath(identifierName), true);

                restoreBackupFolder(identifierName);

                ReturnValues rvls = new ReturnValues(0, 0, string.Empty, string.Empty, null, null);
                return rvls;
            }
            catch (Exception e)
            {
                return new ReturnValues(-1, 9999,
                    FormApplicationException.ERR_LEVEL_FATAL, e.Message, e, null);
            }
            finally
            {
                FormeGovLogger.writeEndMessage(GetType().Name, MethodBase.GetCurrentMethod().Name);
            }
        }


        // リストア処理   バックアップフォルダを遡上フォルダにリストアする
        private void restoreBackupFolder(string identifierName)
        {

            // Copies each subfolder of the backup folder into the identifier's work folder under
            // the same name, then deletes the backup folder. A missing backup folder throws code
            // 030.
            string wkBackupFolderPath = AppliCommonUtility.getBackupFolderPath(identifierName);
            DirectoryInfo backupFolder = new DirectoryInfo(wkBackupFolderPath);

            if (!backupFolder.Exists)
            {
                string info = "backupFolder:" + backupFolder.FullName;
                string wCode3 = "030";
                throw new FormApplicationException(FormApplicationException.ERR_UNEXPECTED
                    , info, CLASS_NO, wCode3, 502, "restoreBackupFolder");
            }

            DirectoryInfo[] procFolders = backupFolder.GetDirectories();

            List<DirectoryInfo> procFolderList = new List<DirectoryInfo>();

            foreach (DirectoryInfo folder in procFolders)
            {
                procFolderList.Add(folder);
            }

            // This early return also leaves the backup folder in place, since its deletion only
            // comes after the loop.
            if (procFolderList.Count == 0)
            {
                // バックアップフォルダがあってもその配下にプロシージャフォルダがない場合CSVファイルだけはある
                return;
            }

            foreach (DirectoryInfo folder in procFolderList)
            {
                string wProcName = folder.Name;

                // The destination lies in the same folder as getIdentifierFolderPath, which
                // restoreAppliData has just deleted.
                DirectoryInfo destFolder = new DirectoryInfo(Path.Combine(getWorkFolderPath(identifierName), wProcName));
                DirectoryInfo srcFolder = new DirectoryInfo(Path.Combine(wkBackupFolderPath, wProcName));

                // srcFolder is the same folder that was enumerated, so this check only fails if it
                // vanished after GetDirectories; it reuses code 030.
                if (!srcFolder.Exists)
                {
                    string info = "backupFolder:" + srcFolder.FullName;
                    string wCode3 = "030";
                    throw new FormApplicationException(FormApplicationException.ERR_UNEXPECTED
                        , info, CLASS_NO, wCode3, 532, "restoreBackupFolder");
                }

                try
                {
                    // An existing destination is emptied rather than deleted, so the folder itself
                    // is kept and refilled. A missing one is made with Create, which also builds
                    // missing parent folders such as the identifier folder.
                    if (destFolder.Exists)
                    {
                        foreach (FileInfo file in destFolder.GetFiles())
                        {
                            file.Delete();
                        }

                        foreach (DirectoryInfo childFolder in destFolder.GetDirectories())
                        {
                            childFolder.Delete(true);
                        }
                    }
                    else
                    {
                        destFolder.Create();
                    }
                    // copyFolder throws when the backup subfolder has no entries, so an empty
                    // procedure backup stops the restore here.
                    copyFolder(srcFolder, destFolder);
                }
                catch (IOException e)
                {
                    string info8 = "message:" + e.Message;
                    string wCode4 = "050";
                    throw new FormApplicationException(FormApplicationException.ERR_FILE_ACCESS_DENIED,
                        info8, CLASS_NO, wCode4, e, 563, "restoreBackupFolder");
                }
                catch (UnauthorizedAccessException e)
                {
                    string info8 = "message:" + e.Message;
                    string wCode4 = "051";
                    throw new FormApplicationException(FormApplicationException.ERR_FILE_ACCESS_DENIED,
                        info8, CLASS_NO, wCode4, e, 569, "restoreBackupFolder");
                }
                catch (SecurityException e)
                {
                    string info8 = "message:" + e.Message;
                    string wCode4 = "052";
                    throw new FormApplicationException(FormApplicationException.ERR_UNEXPECTED,
                        info8, CLASS_NO, wCode4, e, 575, "restoreBackupFolder");
                }
            }

            // 関係なくなったバックアップフォルダを消す。
            try
            {
                DirectoryInfo wkBackupFolder = new DirectoryInfo(wkBackupFolderPath);
                // Runs only after every procedure folder was copied, so a failed copy leaves the
                // backup available for another restore.
                wkBackupFolder.Delete(true);
            }
            catch (IOException e)
            {
                string info8 = "message:" + e.Message;
                string wCode4 = "053";
                throw new FormApplicationException(FormApplicationException.ERR_FILE_ACCESS_DENIED,
                    info8, CLASS_NO, wCode4, e, 590, "restoreBackupFolder");
            }
            catch (UnauthorizedAccessException e)
            {
                string info8 = "message:" + e.Message;
                string wCode4 = "054";
                throw new FormApplicationException(FormApplicationException.ERR_FILE_ACCESS_DENIED,
                    info8, CLASS_NO, wCode4, e, 596, "restoreBackupFolder");
            }
            catch (SecurityException e)
            {
                string info8 = "message:" + e.Message;
                string wCode4 = "055";
                throw new FormApplicationException(FormApplicationException.ERR_UNEXPECTED,
                    info8, CLASS_NO, wCode4, e, 602, "restoreBackupFolder");
            }
        }

        private static bool isExists(FileInfo file)
        {
            return file.Exists;
        }

        private static bool isExistsFolder(FileInfo file)
        {
            // Takes a FileInfo but checks for a directory at its full path; callers wrap folder
            // paths in FileInfo to use it.
            return Directory.Exists(file.FullName);
        }

        private static void createFolder(DirectoryInfo folder)
        {
            // An existing folder counts as success. Otherwise CreateDirectory is called and the
            // returned DirectoryInfo's Exists decides. When that is false, the thrown code is 014
            // or 034 depending on folder.Exists.
            bool create = folder.Exists;
            if (!create)
            {
                create = Directory.CreateDirectory(folder.FullName).Exists;
            }
            if (!create)
            {
                string[] info = new string[2];
                StringBuilder sb = new();
                info[0] = sb.Append("folderPath:").Append(folder.FullName).ToString();
                info[1] = "message:フォルダの作成に失敗しました。";
                string wCode;
                if (folder.Exists)
                {
                    wCode = "014";
                    throw new FormApplicationException(FormApplicationException.ERR_UNEXPECTED, info, CLASS_NO, wCode, 654, "createFolder");
                }
                else
                {
                    wCode = "034";
                    throw new FormApplicationException(FormApplicationException.ERR_FILE_ACCESS_DENIED, info, CLASS_NO, wCode, 659, "createFolder");
                }
            }
        }

        private void copyFolder(DirectoryInfo srcFolder, DirectoryInfo destFolder)
        {
            // Enumerates every file and folder below srcFolder recursively with the "*" pattern,
            // then recreates each under destFolder. An empty source throws code 035. Example:
            // entry src\sub\a.xml has relative path sub\a.xml and is written to dest\sub\a.xml
            // once dest\sub exists.
            string wFile = "*";
            string[] entries = Directory.GetFileSystemEntries(srcFolder.FullName, wFile, SearchOption.AllDirectories);

            int entrySize = entries.Length;
            if (entrySize == 0)
            {
                string info = "srcFolder:" + srcFolder.FullName;
                throw new FormApplicationException(FormApplicationException.ERR_FILE_ACCESS_DENIED,
                    info, CLASS_NO, "035", 680, "copyFolder");
            }
            for (int i = 0; i < entrySize; i++)
            {
                // Subfolders are recreated under destFolder and every file is written to the same
                // relative path, so nested structure is kept.
                string relativePath = Path.GetRelativePath(srcFolder.FullName, entries[i]);
                // An entry counts as a file when no directory exists at its path.
                if (!new DirectoryInfo(entries[i]).Exists)
                {
                    // フォルダ以外をコピー
                    FileInfo destFile = FileInfoUtill.GetFileInfoInstance(Path.Combine(destFolder.FullName, relativePath));
                    // Creating the parent here covers files met before their folder entry;
                    // CreateDirectory does nothing when the folder already exists.
                    Directory.CreateDirectory(destFile.DirectoryName!);
                    copy(FileInfoUtill.GetFileInfoInstance(entries[i]), destFile);
                }
                else
                {
                    Directory.CreateDirectory(Path.Combine(destFolder.FullName, relativePath));
                }
            }
        }

        private static void copy(FileInfo srcFile, FileInfo destFile)
        {
            FileStream? inStream = null;
            FileStream? outStream = null;
            try
            {
                // Streams the source in 1024-byte chunks until Read returns 0; destFile.Create
                // truncates any file already at the target, so a repeated copy overwrites it.
                inStream = srcFile.OpenRead();
                outStream = destFile.Create();
                byte[] buffer = new byte[1024];
                int length;
                while ((length = inStream.Read(buffer, 0, buffer.Length)) != 0)
                {
                    outStream.Write(buffer, 0, length);
                }
            }
            catch (IOException e)
            {
                // Only IOException is wrapped here, with code 015 and both paths;
                // UnauthorizedAccessException from opening either file propagates unchanged to the
                // caller's handlers.
                string[] info = new string[3];
                info[0] = "message:" + e.Message;
                info[1] = "srcFile:" + srcFile.FullName;
                info[2] = "destFile:" + destFile.FullName;
                throw new FormApplicationException(
                    FormApplicationException.ERR_FILE_ACCESS_DENIED, info, CLASS_NO, "015", e, "copy", 727);
            }
            finally
            {
                // Close errors are logged and not thrown, so an exception from the copy itself is
                // not replaced by one from closing.
                try
                {
                    if (inStream != null)
                    {
                        inStream.Dispose();
                    }
                    if (outStream != null)
                    {
                        outStream.Dispose();
                    }
                }
                catch (IOException ex)
                {
                    FormeGovLogger.writeExceptionMessage(typeof(PostProcessAppli).Name, MethodBase.GetCurrentMethod().Name, ex);
                }
            }
        }

        private static System.Xml.XmlDocument parseIdentifierProc(FileInfo xmlFile)
        {

            try
            {
                // Reads the file as text through readFile and parses it into an XmlDocument. read
                // rethrows FileNotFoundException only when the file is absent, and that maps here
                // to error number 1003; malformed XML maps to ERR_UNEXPECTED.
                return OperateDocument.parse(readFile(xmlFile));
            }
            catch (FileNotFoundException e)
            {
                StringBuilder sb = new();
                string[] info = new string[2];
                info[0] = sb.Append("identifierProcFilePath:").Append(xmlFile.FullName).ToString();
                sb.Clear();
                info[1] = sb.Append("message:").Append(e.Message).ToString();
                string wCode = "016";
                throw new FormApplicationException(
                    1003, info, CLASS_NO, wCode, e, "parseIdentifierProc", 772);
            }
            catch (System.Xml.XmlException e)
            {
                StringBuilder sb = new();
                string[] info = new string[2];
                info[0] = sb.Append("identifierProcFilePath:").Append(xmlFile.FullName).ToString();
                sb.Clear();
                info[1] = sb.Append("message:").Append(e.Message).ToString();
                string wCode = "017";
                throw new FormApplicationException(FormApplicationException.ERR_UNEXPECTED,
                    info, CLASS_NO, wCode, e, "parseIdentifierProc", 780);
            }
        }

        private static System.Xml.XmlDocument parseWorkFolderInfoFile(FileInfo xmlFile)
        {

            try
            {
                // Same steps as parseIdentifierProc, with error number 1001 for a missing file and
                // codes 018 and 019.
                return OperateDocument.parse(readFile(xmlFile));
            }
            catch (FileNotFoundException e)
            {
                StringBuilder sb = new();
                string[] info = new string[2];
                info[0] = sb.Append("workfolderFilePath:").Append(xmlFile.FullName).ToString();
                sb.Clear();
                info[1] = sb.Append("message:").Append(e.Message).ToString();
                string wCode = "018";
                throw new FormApplicationException(1001,
                    info, CLASS_NO, wCode, e, "parseWorkFolderInfoFile", 805);
            }
            catch (System.Xml.XmlException e)
            {
                StringBuilder sb = new();
                string[] info = new string[2];
                info[0] = sb.Append("workfolderFilePath:").Append(xmlFile.FullName).ToString();
                sb.Clear();
                info[1] = sb.Append("message:").Append(e.Message).ToString();
                string wCode = "019";
                throw new FormApplicationException(FormApplicationException.ERR_UNEXPECTED,
                    info, CLASS_NO, wCode, e, "parseWorkFolderInfoFile", 813);
            }
        }

        private static string readFile(FileInfo file)
        {
            return read(file);
        }

        private static string read(FileInfo file)
        {

            // 例外時にクローズ対象はnull以外でクローズ処理を呼び出す側から例外は出ないため
            FileStream? inStream = null;
            StreamReader? sReader = null;
            try
            {
                // Opens with FileShare.ReadWrite so the file can be read while another handle has
                // it open for writing. Decodes UTF-8 and rejoins lines with "\n", so CRLF becomes
                // LF and a final "\n" is added even when the file lacked one; an empty file yields
                // an empty string.
                inStream = new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                sReader = new StreamReader(inStream, Encoding.UTF8);
                StringBuilder sb = new();
                string data;
                while ((data = sReader.ReadLine()) != null)
                {
                    sb.Append(data + "\n");
                }
                return sb.ToString();

            }
            catch (FileNotFoundException fne)
            {
                // A FileNotFoundException while the file does exist becomes access-denied code
                // 029. When the file is truly absent the original is rethrown, so callers such as
                // parseIdentifierProc and readCPInstFolderFile can map it themselves.
                if (file.Exists)
                {
                    StringBuilder sb = new();
                    string[] info = new string[2];
                    info[0] = sb.Append("filePath:").Append(file.FullName).ToString();
                    info[1] = sb.Append("message:").Append(fne.Message).ToString();
                    string wCode = "029";
                    throw new FormApplicationException(
                        FormApplicationException.ERR_FILE_ACCESS_DENIED, info, CLASS_NO, wCode, fne, "read", 867);
                }
                else
                {
                    throw;
                }
            }
            catch (IOException e)
            {
                // Other I/O failures, including DirectoryNotFoundException, map to code 020.
                StringBuilder sb = new();
                string[] info = new string[2];
                info[0] = sb.Append("filePath:").Append(file.FullName).ToString();
                info[1] = sb.Append("message:").Append(e.Message).ToString();
                string wCode = "020";
                throw new FormApplicationException(
                    FormApplicationException.ERR_FILE_ACCESS_DENIED, info, CLASS_NO, wCode, e, "read", 881);
            }
            finally
            {
                try
                {
                    if (inStream != null)
                    {
                        inStream.Dispose();
                    }
                    if (sReader != null)
                    {
                        sReader.Dispose();
                    }
                }
                catch (IOException ex)
                {
                    FormeGovLogger.writeExceptionMessage(typeof(PostProcessAppli).Name, MethodBase.GetCurrentMethod().Name, ex);
                }
            }
        }

        private static void saveFile(FileInfo xmlFile, string xmlDoc)
        {
            save(xmlFile, xmlDoc);
        }

        private static void save(FileInfo file, string xmlDoc)
        {

            // 例外時にクローズ対象はnull以外でクローズ処理を呼び出す側から例外は出ないため
            BufferedStream? outStream = null;

            try
            {
                // Line endings are normalized to "\n" before encoding, and Encoding.UTF8.GetBytes
                // writes no byte order mark. FileMode.Create replaces any existing file content.
                byte[] bytes = Encoding.UTF8.GetBytes(xmlDoc.Replace("\r\n", "\n"));
                outStream = new BufferedStream(new FileStream(file.FullName, FileMode.Create));
                outStream.Write(bytes, 0, bytes.Length);

            }
            catch (EncoderFallbackException e)
            {
                string[] info = new string[2];
                info[0] = "filePath:" + file.FullName;
                info[1] = "message:" + e.Message;
                string wCode = "056";
                throw new FormApplicationException(
                    FormApplicationException.ERR_FILE_ACCESS_DENIED, info, CLASS_NO, wCode, e, "save", 947);
            }
            catch (IOException e)
            {
                StringBuilder sb = new();
                string[] info = new string[2];
                info[0] = sb.Append("filePath:").Append(file.FullName).ToString();
                sb.Clear();
                info[1] = sb.Append("message:").Append(e.Message).ToString();
                string wCode = "021";
                throw new FormApplicationException(
                    FormApplicationException.ERR_FILE_ACCESS_DENIED, info, CLASS_NO, wCode, e, "save", 957);
            }
            finally
            {
                try
                {
                    if (outStream != null)
                    {
                        // Disposing the BufferedStream flushes any buffered bytes and closes the
                        // FileStream beneath it.
                        outStream.Dispose();
                    }
                }
                catch (IOException ex)
                {
                    FormeGovLogger.writeExceptionMessage(typeof(PostProcessAppli).Name, MethodBase.GetCurrentMethod().Name, ex);
                }
            }
        }

        // 初期設定を行います
        private void initialize(string identifierName, string[] procNames)
        {

            // The order matters: the work folder check, then the management folder check, each
            // recording its path in a field, and only then the identifier procedure check.
            // procNames is null for delete and restore, and the validated list for backup.
            createWorkFolderFile();
            createManagementData();

            CheckIdentifierProcClass checkIdentifierProcClassObj = new CheckIdentifierProcClass();
            checkIdentifierProcClassObj.checkIdentifierProc(identifierName, procNames);
        }

        // 管理用データのチェックを行います
        private void createManagementData()
        {
            // Only verifies that the client management saved folder is set and exists, then stores
            // it; nothing is created. A failure throws error number 1001 with code 022.
            string? managementFolder = AppliCommonUtility.CLIENT_MANAGE_SAVED_FOLDER;
            if (null == managementFolder || !isExistsFolder(FileInfoUtill.GetFileInfoInstance(managementFolder)))
            {
                string info = "managementFolder:" + managementFolder;
                string wCode = "022";
                throw new FormApplicationException(1001,
                    info, CLASS_NO, wCode, 1013, "createManagementData");
            }
            managementFolderPath = managementFolder;
        }

        // 識別子の作業フォルダのフォルダパスを取得します
        private string getWorkFolderPath(string identifier)
        {
            // Work folder and identifier folder are the same path here, so deleting or restoring
            // one affects the other.
            return AppliCommonUtility.getIdentifierFolderPath(identifier);
        }

        // 識別子の管理フォルダのフォルダパスを取得します
        private string getManagementFolderPath(string identifierName)
        {
            // Joins managementFolderPath and the identifier, each passed through addFileSeparator,
            // so it relies on createManagementData having run.
            StringBuilder sb = new StringBuilder();
            return sb.Append(AppliCommon.addFileSeparator(managementFolderPath))
                .Append(AppliCommon.addFileSeparator(identifierName)).ToString();
        }

        // ダイアログ部品の情報を取得
        private string getDialogApplicationPath()
        {
            // Three checks run in order, each throwing error number 5015: no install folder path
            // (037), install folder missing (038), and component file missing (039). On success it
            // returns the install folder, a separator and dialogApplicationName.
            FormeGovLogger.writeStartMessage(GetType().Name, MethodBase.GetCurrentMethod().Name);
            try
            {
                string folderpath = getInstallFolderPath();
                StringBuilder sb = new();
                FormeGovLogger.writeDebugMessage(" folderpath :" + folderpath);
                if (null == folderpath)
                {
                    string[] info = new string[2];
                    sb.Clear();
                    info[0] = sb.Append("filePath:").Append(folderpath).ToString();
                    sb.Clear();
                    info[1] = sb.Append("message:").Append("ダイアログ部品のインストールパスが取得できません。").ToString();
                    string wCode = "037";
                    FormeGovLogger.writeDebugMessage(info[1]);
                    throw new FormApplicationException(5015,
                        info, CLASS_NO, wCode, 1061, "getDialogApplicationPath");
                }
                if (!isExistsFolder(FileInfoUtill.GetFileInfoInstance(folderpath)))
                {
                    string[] info = new string[2];
                    sb.Clear();
                    info[0] = sb.Append("filePath:").Append(folderpath).ToString();
                    sb.Clear();
                    info[1] = sb.Append("message:").Append("インストールフォルダ情報ファイルに指定されているフォルダが存在しません。").ToString();
                    string wCode = "038";
                    FormeGovLogger.writeDebugMessage(info[1]);
                    throw new FormApplicationException(5015,
                        info, CLASS_NO, wCode, 1075, "getDialogApplicationPath");
                }
                string filepath = AppliCommon.addFileSeparator(folderpath) + dialogApplicationName;
                sb.Clear();
                FormeGovLogger.writeDebugMessage(" filepath   :" + filepath);
                if (!isExists(FileInfoUtill.GetFileInfoInstance(filepath)))
                {
                    string[] info = new string[2];
                    sb.Clear();
                    info[0] = sb.Append("filePath:").Append(folderpath).ToString();
                    sb.Clear();
                    info[1] = sb.Append("message:").Append("ダイアログ部品のファイルが見つかりません。").ToString();
                    string wCode = "039";
                    FormeGovLogger.writeDebugMessage(info[1]);
                    throw new FormApplicationException(5015,
                        info, CLASS_NO, wCode, 1092, "getDialogApplicationPath");
                }
                return filepath;
            }
            finally
            {
                FormeGovLogger.writeEndMessage(GetType().Name, MethodBase.GetCurrentMethod().Name);
            }
        }

        private string getInstallFolderPath()
        {
            FormeGovLogger.writeStartMessage(GetType().Name, MethodBase.GetCurrentMethod().Name);

            try
            {
                // The info file is read only while nothing is cached. A missing file returns null
                // without error, which getDialogApplicationPath reports as code 037.
                if (null == installFolderPath && existsCPInstFolderInfoFile())
                {
                    string contents = readCPInstFolderFile();
                    StringBuilder sb = new();
                    FormeGovLogger.writeDebugMessage("contents: " + contents);
                    // The whole file text is parsed as XML and handed to CPInstFolderFile; a parse
                    // error becomes error number 9999 with code 040.
                    CPInstFolderFile obj = new CPInstFolderFile(OperateDocument.parse(contents));
                    installFolderPath = obj.getFolderPath();
                }
                return installFolderPath;
            }
            catch (System.Xml.XmlException e)
            {
                string info = "message:" + e.Message;
                string wCode = "040";
                throw new FormApplicationException(9999,
                    info, CLASS_NO, wCode, 1139, "getInstallFolderPath");
            }
            finally
            {
                FormeGovLogger.writeEndMessage(GetType().Name, MethodBase.GetCurrentMethod().Name);
            }
        }

        private bool existsCPInstFolderInfoFile()
        {
            // Builds the info file path, logs it, and reports whether a file exists there.
            string cpInstFilePath = getCPInstFolderFilePath();

            StringBuilder sb = new();
            FormeGovLogger.writeDebugMessage("CPInstPath: " + cpInstFilePath);
            return isExists(FileInfoUtill.GetFileInfoInstance(cpInstFilePath));
        }

        private string readCPInstFolderFile()
        {
            FormeGovLogger.writeStartMessage(GetType().Name, MethodBase.GetCurrentMethod().Name);

            // Calls read directly. A FileNotFoundException, which read rethrows only when the file
            // is absent, becomes access-denied code 041, while other read failures arrive already
            // wrapped.
            FileInfo fileInfo = FileInfoUtill.GetFileInfoInstance(getCPInstFolderFilePath());
            try
            {
                return read(fileInfo);

            }
            catch (FileNotFoundException e)
            {
                string info = "message:" + e.Message;
                string wCode = "041";
                throw new FormApplicationException(
                    FormApplicationException.ERR_FILE_ACCESS_DENIED, info, CLASS_NO, wCode, e, 1179, "readCPInstFolderFile");
            }
            finally
            {
                FormeGovLogger.writeEndMessage(GetType().Name, MethodBase.GetCurrentMethod().Name);
            }
        }

        private string getCPInstFolderFilePath()
        {
            // The path is the expanded HOMEPATH value plus a separator, passed through
            // addWritablePath, followed by CPInstFolderFile.FILENAME.
            string homePath = getSystemProperty(HOMEPATH);
            StringBuilder sb = new StringBuilder();
            sb.Append(AppliCommon.addWritablePath(AppliCommon.addFileSeparator(homePath)));
            sb.Append(CPInstFolderFile.FILENAME);
            return sb.ToString();
        }

        private string getSystemProperty(string KEY)
        {
            // Environment.ExpandEnvironmentVariables replaces %NAME% references with their values
            // and leaves unknown references and plain text unchanged, so the result depends on the
            // form of the key constant.
            return Environment.ExpandEnvironmentVariables(KEY);
        }

        private void createWorkFolderFile()
        {
            // Like createManagementData, this only checks that CLIENT_WORK_FOLDER is set and
            // exists. It throws error number 1002 with code 071 if not, and otherwise records the
            // path in workFolderPath.
            string? workfolder = AppliCommonUtility.CLIENT_WORK_FOLDER;
            if (null == workfolder || !isExistsFolder(FileInfoUtill.GetFileInfoInstance(workfolder)))
            {
                string info = "workfolderPath:" + workfolder;
                string wCode = "071";
                throw new FormApplicationException(1002,
                    info, CLASS_NO, wCode, 1227, "createWorkFolderFile");
            }
            workFolderPath = workfolder;
        }

    }

}
#pragma warning restore CA1416
