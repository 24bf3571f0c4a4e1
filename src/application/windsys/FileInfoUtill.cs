using System.IO;
using static zentaLio.application.common.AppliCommonUtility;
using System;

namespace zentaLio.application.windsys
{
    public static class FileInfoUtill
    {
        /// <summary>
        /// ファイルパスの最大長
        /// </summary>
        private static readonly int MAX_PATH_SIZE = 256;

        /// <summary>
        /// ファイルパスの最大長を検査し FileInfo を取得する
        /// </summary>
        /// <param name="filepath">検査対象のファイルパス</param>
        /// <returns>検査済み FileInfo</returns>
        public static FileInfo GetFileInfoInstance(string filepath)
        {
            CheckPathSize(filepath);
            return new FileInfo(filepath);
        }

        /// <summary>
        /// ファイルパスの最大長を検査しファイルサイズを取得する
        /// </summary>
        /// <param name="filepath">検査対象のファイルパス</param>
        /// <returns>GetFileInfoInstance で取得した FileInfo から取得したファイルサイズ</returns>
        public static long GetFileSizeByte(string filepath)
        {
            CheckPathSize(filepath);
            FileInfo fileInfo = new FileInfo(filepath);
            return fileInfo.Length;
        }

        /// <summary>
        /// ファイルパスの長さをチェックする
        /// </summary>
        /// <param name="filepath">検査するファイルパス</param>
        private static void CheckPathSize(string filepath)
        {
            // ファイルパスのバイト数超過のチェック。
            // 
            // null を渡したときは、こちらで例外を送出しなくても大丈夫です。
            // FileInfo クラスや File クラスは、引数がnull だと、渡したもの一切無視して、
            // こちらの意図していない未知の場所から親切に ArgumentNullException を送出
            // してくれますので、そちらに任せてしまう方が、
            // この先別のことを考える必要が無くて良いでしょう。
            // また、単なる空文字列（長さがゼロ）も、大丈夫です。これも親切にケアしてくれる。
            //
            // ファイルパスの最大サイズだけチェック。
            if (filepath == null)
            {
                // A null path is passed through unchecked. The FileInfo constructor that follows
                // raises ArgumentNullException for it.
                return;
            }

            // A path of exactly 256 characters is accepted. Only 257 characters or more raise
            // error 2013, and the message includes the full path.
            if (filepath.Length > MAX_PATH_SIZE)
            {
                string val = new System.Text.StringBuilder().Append("filePath:").Append(filepath).ToString();
                throw new FormApplicationException(2013, val, null, "001");
            }
        }
    }
}
