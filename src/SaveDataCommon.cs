/*
 * Works out the size of an identifier's work folder as a readable string, adds a .zip extension to
 * file names, and saves application data. SaveProc first has SignatureAppli save the data from the
 * identifier's client work folder. Only if that save succeeds, and only when deleteFlag is set,
 * does it ask PostProcessAppli to delete the work data, passing CLASS_NO. GetAppDataSize relies on
 * the recursive GetDirectorySize to total every file below the folder.
 */
using System;
using System.IO;
using zentaLio.application.windsys;
using zentaLio.application.common;
using System.Threading.Tasks;

namespace zentaLio
{
    /// <summary>
    /// ファイル保存機能
    /// </summary>
    public class SaveDataCommon
    {
        #region メッセージ

        public readonly string SAVE_PLACE_MESSAGE = "保存先を指定してください。";

        public readonly string FILENAME_INPUT_MESSAGE = "ファイル名を入力してください。";

        public readonly string PASSWORD_INPUT_MESSAGE = "パスワードを入力してください。";

        public readonly string PASSWORD_DIGIT_MESSAGE = "パスワードは8桁以上で入力してください。";

        public readonly string FILEPATHLENGTH_MAXOVER = "ファイルパスを256文字以下で指定してください。";

        public readonly string BAN_CHARACTER_MESSAGE = "ファイル名に使用できない文字が使用されています。";

        public readonly string DIRECTORY_NOTEXISTS = "保存先が存在しません。";

        public readonly string FILE_ALREADY_EXISTS = "ファイルが既に存在します。";

        public readonly string SAVE_FAIL_MESSAGE = "保存処理に失敗しました。";

        #endregion メッセージ

        #region 画面パラメータ

        /// <summary>
        /// Passed as the class number to deleteWorkData in SaveProc.
        /// </summary>
        public readonly string CLASS_NO = "0";

        public readonly string APPLICATION_FILENAME = "申請書名";

        public readonly string APPLICATION_DATASIZE = "申請データサイズ";

        public readonly string ATTACHED_FILENAME = "添付書類名";

        #endregion 画面パラメータ

        /// <summary>
        /// データサイズを取得
        /// </summary>
        /// <param name="identifierName">識別子名</param>
        /// <returns>データサイズ</returns>
        public string GetAppDataSize(string identifierName)
        {
            // データサイズを取得する
            DirectoryInfo appWorkFolder = new DirectoryInfo(AppliCommonUtility.getIdentifierFolderPath(identifierName));
            // Total bytes of every file in the folder and all its subfolders.
            long appWorkSize = GetDirectorySize(appWorkFolder);

            // データ単位に変換
            string appWorkDataSize = "0.0Kbyte";
            // Powers of two set the unit: 1,572,864 bytes is at least 2^20, so it gives 1.5Mbyte,
            // while 1,536 bytes gives 1.5Kbyte.
            if (appWorkSize >= Math.Pow(2, 20))
            {
                // Math.Round keeps one decimal, and ToString formats the number with the current
                // culture.
                appWorkDataSize = Math.Round(appWorkSize / (Math.Pow(2, 20)), 1).ToString() + "Mbyte";
            }
            else if (appWorkSize >= Math.Pow(2, 10))
            {
                appWorkDataSize = Math.Round(appWorkSize / (Math.Pow(2, 10)), 1).ToString() + "Kbyte";
            }

            return appWorkDataSize;
        }

        /// <summary>
        /// 拡張子確認
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <returns>拡張子付きファイル名</returns>
        public string AddZipExtension(string fileName)
        {

            // Path.GetExtension keeps the leading dot, and Equals compares case-sensitively, so
            // "report" becomes "report.zip" while "report.zip" is returned unchanged.
            if (!FILE_EXTENSION.Equals(Path.GetExtension(fileName)))
            {
                // 拡張子付きファイル名
                return fileName + FILE_EXTENSION;
            }

            return fileName;
        }

        private const string FILE_EXTENSION = ".zip";

        /// <summary>
        /// ファイル保存処理
        /// </summary>
        /// <param name="identifier">識別子</param>
        /// <param name="savePath">保存先</param> 
        /// <param name="fileName">ファイル名</param>
        /// <param name="password">パスワード</param>
        /// <param name="deleteFlag">作業データ削除確認フラグ</param>
        /// <param name="webBrowser">WebBrowserExクラス</param>
        /// <param name="cloudSaveFlag">クラウド保存フラグ</param>
        /// <returns>戻り値</returns>
        public async Task<ReturnValues> SaveProc(string identifier, string savePath, string fileName, string password, Boolean deleteFlag, 
            IWebBrowserEx webBrowser, bool cloudSaveFlag)
        {
            SignatureAppli signAppli = new SignatureAppli();
            string strWorkpath = Path.Combine(AppliCommonUtility.CLIENT_WORK_FOLDER, identifier);
            // ConfigureAwait(false) lets the rest of this method continue off the caller's
            // synchronization context.
            ReturnValues bkret = await signAppli.saveAppliData(identifier, null, strWorkpath, savePath, fileName, password, webBrowser, cloudSaveFlag).ConfigureAwait(false);
            // A failed save is logged and returned as is, so the work data is never deleted.
            if (bkret.procStatus != ProcStatus.OK)
            {
                FormeGovLogger.writeExceptionMessage("SaveData", "SaveProc", bkret.cause);
                return bkret;
            }

            // 【完了】処理
            if (deleteFlag)
            {
                PostProcessAppli postProcAppli = new PostProcessAppli();
                // deleteWorkData is synchronous, so it runs on the thread pool to keep this method
                // asynchronous.
                bkret = await Task.Run(() => postProcAppli.deleteWorkData(identifier, CLASS_NO, webBrowser)).ConfigureAwait(false);
            }

            // When deleteFlag is false, bkret still holds the successful save result, so this
            // check passes.
            if (bkret.procStatus != ProcStatus.OK)
            {
                FormeGovLogger.writeExceptionMessage("SaveData", "SaveProc", bkret.cause);
                return bkret;
            }


            // A fresh OK result is returned rather than bkret.
            return new ReturnValues(ProcStatus.OK, StatusType.TRUE, String.Empty, String.Empty, null, null);
        }

        /// <summary>
        /// 指定された DirectoryInfo オブジェクトのサイズをバイト単位で取得
        /// </summary>
        /// <param name="dirInfo">取得するフォルダ</param>
        /// <returns>フォルダサイズ</returns>
        private long GetDirectorySize(DirectoryInfo dirInfo)
        {
            // If the folder does not exist, GetFiles throws DirectoryNotFoundException, and
            // nothing here catches it.
            long size = 0;

            // ファイルサイズを取得
            foreach (FileInfo fileInfo in dirInfo.GetFiles())
            {
                size += fileInfo.Length;
            }

            // 子ディレクトリのサイズを取得
            foreach (DirectoryInfo subInfo in dirInfo.GetDirectories())
            {
                // The recursion descends one level per subfolder, so nesting depth sets the call
                // depth.
                size += GetDirectorySize(subInfo);
            }

            return size;
        }
    }
}
