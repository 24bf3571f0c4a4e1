/*
 * Deletes either one file inside a given folder or a whole folder tree, and reports the outcome as
 * a ReturnValues object instead of throwing. Both methods follow the same path: write a start log
 * entry, check that the path is non-empty, check that it exists on disk, delete, then return a
 * zero result. A failed check returns -1 with "FATAL" and an unthrown FormApplicationException
 * whose detail code tells the failed check apart. Any exception thrown during the work is caught
 * and returned with code 9999, and the finally block writes the end log entry on every return
 * path.
 */
using System;
using System.IO;
using System.Reflection;

namespace zentaLio.application.windsys
{
    public class DeleteFileClass
    {
        /// <summary>
        /// Passed into every FormApplicationException built here as the class identifier, next to
        /// the per-check detail codes "001" to "003".
        /// </summary>
        const string CLASS_NO = "0";

        /*=======================================================================*/
        /**
         * @file    deleteFile
         * @brief   ファイル削除
         * @param   string filePath
         *             ドキュメントフォルダのパス
         * @param   string fileName
         *             削除ファイル名
         * @return  ReturnValues
         *             結果オブジェクト
         */
        /*=======================================================================*/
        public ReturnValues deleteFile(String filePath, String fileName)
        {
            // This call sits outside the try, so if it throws, the exception reaches the caller
            // and no end message is logged.
            FormeGovLogger.writeStartMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);

            try
            {
                // Assigned only after both the folder checks pass.
                String delFilePath;

                //-----------------
                // パラメータ検証
                //-----------------
                if (String.IsNullOrEmpty(filePath))
                {
                    // Detail "001" marks a null or empty folder path, "002" a missing folder and
                    // "003" a missing file, so callers can tell the checks apart by detail.
                    string methodName = "deleteFile";
                    string message = "filePath:null";
                    string detail  = "001";

                    return new ReturnValues(
                        -1,
                        0,
                        "FATAL",
                        String.Empty,
                        new FormApplicationException(
                            4001,
                            message,
                            CLASS_NO,
                            detail,
                            45,
                            methodName),
                        null);
                }

                //--------------------------
                // ファイルフォルダ存在確認
                //--------------------------
                if (!Directory.Exists(filePath))
                {
                    string methodName = "deleteFile";
                    string message = "filePath:notExist";
                    string detail  = "002";

                    return new ReturnValues(
                        -1,
                        0,
                        "FATAL",
                        String.Empty,
                        new FormApplicationException(
                            4001,
                            message,
                            CLASS_NO,
                            detail,
                            52,
                            methodName),
                        null);
                }

                //-------------------------
                // ファイル存在確認
                //-------------------------
                delFilePath = Path.Combine(filePath, fileName);
                // fileName is not checked itself: a null name makes Path.Combine throw, which the
                // catch turns into code 9999. An empty name makes Path.Combine return filePath
                // unchanged, and File.Exists is false for a folder, so the result is detail "003".
                if (!File.Exists(delFilePath))
                {
                    string methodName = "deleteFile";
                    string message = "file:notExist";
                    string detail  = "003";

                    return new ReturnValues(
                        -1,
                        0,
                        "FATAL",
                        String.Empty,
                        new FormApplicationException(
                            4001,
                            message,
                            CLASS_NO,
                            detail,
                            61,
                            methodName),
                        null);
                }

                //------------------
                // 一件のファイル削除
                //------------------
                File.Delete(delFilePath);

                // Success is -1 free: status 0, code 0, empty strings and no exception.
                return new ReturnValues(0, 0, String.Empty, String.Empty, null, null);
            }
            catch (Exception exp)
            {
                // Filesystem errors such as a file in use or denied access land here as status -1,
                // code 9999, with the exception's message and the exception itself.
                return new ReturnValues(-1, 
                    9999, 
                    "FATAL", 
                    exp.Message, 
                    exp, 
                    null);
            }
            finally
            {
                // Runs after the early validation returns too, so each start entry is paired with
                // an end entry.
                FormeGovLogger.writeEndMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            }
        }

        /*=======================================================================*/
        /**
         * @file    deleteFolder
         * @brief   削除フォルダ
         * @param   forderPath
         * @return  ReturnValues
         *             結果オブジェクト
         */
        /*=======================================================================*/
        public ReturnValues deleteFolder(String forderPath)
        {
            // Same layout as deleteFile: log, validate, check existence, delete, and map
            // exceptions to code 9999.
            FormeGovLogger.writeStartMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);

            try
            {
                //-----------------
                // パラメータ検証
                //-----------------
                if (String.IsNullOrEmpty(forderPath))
                {
                    string methodName = "deleteFolder";
                    string message = "forderPaht:null";
                    string detail  = "001";

                    return new ReturnValues(
                        -1,
                        0,
                        "FATAL",
                        String.Empty,
                        new FormApplicationException(
                            4001,
                            message,
                            CLASS_NO,
                            detail,
                            95,
                            methodName),
                        null);
                }

                //--------------------------
                // ファイルフォルダ存在確認
                //--------------------------
                if (!Directory.Exists(forderPath))
                {
                    // Directory.Exists is false for a path that names a file, so passing a file
                    // path gives detail "002" and nothing is deleted.
                    string methodName = "deleteFolder";
                    string message = "forderPaht:notExist";
                    string detail  = "002";

                    return new ReturnValues(
                        -1,
                        0,
                        "FATAL",
                        String.Empty,
                        new FormApplicationException(
                            4001,
                            message,
                            CLASS_NO,
                            detail,
                            102,
                            methodName),
                        null);
                }

                //-------------------------
                // フォルダ削除
                //-------------------------
                DirectoryInfo target = new DirectoryInfo(forderPath);
                // The true argument deletes recursively, removing every file and subfolder along
                // with the folder itself. Without it, a non-empty folder would throw, and the
                // catch would report code 9999.
                target.Delete(true);

                return new ReturnValues(0, 0, String.Empty, String.Empty, null, null);
            }
            catch (Exception exp)
            {
                // A failure during the recursive delete, such as a locked or read-only entry, is
                // returned here rather than thrown.
                return new ReturnValues(-1, 
                    9999, 
                    "FATAL", 
                    exp.Message, 
                    exp, 
                    null);
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            }

        }
    }
}
