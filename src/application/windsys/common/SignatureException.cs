/*
 * An exception that stores a MessageCode and its format arguments, and builds its Message text
 * through Messages.GetMessage on every read instead of passing text to the base constructor.
 */
using System;

namespace zentaLio.application.windsys.common
{
    /// <summary>
    /// 受付クライアントであるオブジェクトの署名時例外処理
    /// </summary>
    [Serializable]
    public class SignatureException : Exception
    {
        /// <summary>
        /// 処理結果ステータスに格納してある「メッセージ」を返却
        /// </summary>
        public MessageCode MessageCode { get; }
        public override string Message
        {
            get
            {
                return Messages.GetMessage(this.MessageCode, msgArgs);
            }
        }

        private object[] msgArgs;

        public SignatureException(MessageCode msgCode, params Object[] msgArgs)
        {
            this.MessageCode = msgCode;
            this.msgArgs = msgArgs;
        }
    }
}
