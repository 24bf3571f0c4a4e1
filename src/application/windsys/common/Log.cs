using System.Diagnostics;
namespace zentaLio.application.windsys.common
{
    /// <summary>
    /// ログ管理クラス
    /// </summary>
    /// <remarks>Frameworkが提供するinfo、error情報の出力をサポートする</remarks>
    public class Log
    {

        /// <summary>
        /// デバッグレベルのメッセージを出力する。
        /// </summary>
        /// <param name="message">デバッグメッセージ</param>
        [Conditional("DEBUG")]
        public static void Debug(string message)
        {

            // debug
            Trace.TraceInformation(message);
        }

        /// <summary>
        ///  エラーレベルのメッセージを出力する。
        /// </summary>
        /// <param name="msgLogCode">メッセージコード</param>
        /// <param name="msgArgs">メッセージパラメータ</param>
        public static void Error(MessageLogCode msgLogCode, params object[] msgArgs)
        {

            //メッセージを取得する
            Trace.TraceError(Messages.GetMessage(msgLogCode, msgArgs));
        }

    }
}
