/*
 * Looks up message text in the common resource set, using the enum value's name as the key, and
 * fills placeholders with String.Format. The MessageCode overload formats only when arguments are
 * supplied. The MessageLogCode overload always formats and prefixes the code name and a newline.
 */
using System;

namespace zentaLio.application.windsys.common
{
    /// <summary>
    /// メッセージ管理クラス
    /// </summary>
    public class Messages
    {
        /// <summary>
        /// メッセージリソースからメッセージを取得して返す
        /// </summary>
        /// <param name="msgCode">メッセージID</param>
        /// <returns>メッセージ</returns>
        public static String GetMessage(MessageCode msgCode, params Object[] msgArgs)
        {
            //メッセージを取得する
            string strMsg = Properties.zentaLioCommonResources.ResourceManager.GetString(msgCode.ToString());

            //メッセージに引用数が存在する場合、メッセージ置換する
            if (msgArgs != null && msgArgs.Length > 0)
            {
                strMsg = String.Format(strMsg, msgArgs);
            }

            return strMsg;
        }

        /// <summary>
        ///ログメッセージを取得して返す
        /// </summary>
        /// <param name="msgLogCode">ログメッセージID</param>
        /// <returns>メッセージ</returns>
        public static String GetMessage(MessageLogCode msgLogCode, params Object[] msgArgs)
        {
            // An empty argument array is replaced by two empty strings, so placeholders {0} and
            // {1} in the resource text format to empty text.
            if (msgArgs != null && msgArgs.Length == 0)
            {
                object[] tempNull = new string[2] { "", "" };
                msgArgs = tempNull;
            }

            //メッセージを取得する
            return msgLogCode + Environment.NewLine + String.Format(Properties.zentaLioCommonResources.ResourceManager.GetString(msgLogCode.ToString()), msgArgs);
        }
    }
}
