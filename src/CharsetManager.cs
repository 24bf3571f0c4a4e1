/*
 * Turns single characters into the raw bytes of a legacy Japanese encoding, with the mode-switch
 * escape sequences removed. The constructor builds an encoding that throws on characters it cannot
 * represent. getBytes uses that exception to report characters the charset does not contain.
 */
using System;
using System.Text;

namespace zentaLio
{
    /// <summary>
    /// 文字セット管理クラスです。
    /// 1文字ずつ、エスケープシーケンスを除いたバイト列に変換します（ASCIIは1バイト、全角文字は2バイト）。
    /// </summary>
    public class CharsetManager
    {
        /// <summary>
        /// 文字セット名
        /// </summary>
        private readonly string charsetName;

        /// <summary>
        /// エンコーディング（変換できない文字は例外とする）
        /// </summary>
        private readonly Encoding encoding;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="charsetName">文字セット名</param>
        public CharsetManager(string charsetName = "csISO2022JP")
        {
            // Code-page encodings such as ISO-2022-JP are only available through this provider, so
            // it must be registered before GetEncoding is called.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            this.charsetName = charsetName;
            // Exception fallbacks make unmappable characters throw instead of becoming '?', which
            // is what lets getBytes detect them.
            this.encoding = Encoding.GetEncoding(charsetName, EncoderFallback.ExceptionFallback, DecoderFallback.ExceptionFallback);
        }

        /// <summary>
        /// 文字セット名を取得します。
        /// </summary>
        public string getCharsetName()
        {
            return charsetName;
        }

        /// <summary>
        /// 指定された文字をエスケープシーケンスを除いたバイト配列に変換します。
        /// </summary>
        /// <param name="targetChar">対象文字</param>
        /// <param name="bytes">変換結果</param>
        /// <returns>変換できた場合は<code>true</code>、対象文字セットにない文字の場合は<code>false</code></returns>
        public bool getBytes(char targetChar, out byte[] bytes)
        {
            bytes = null;
            byte[] encoded;
            try
            {
                encoded = encoding.GetBytes(new[] { targetChar });
            }
            catch (EncoderFallbackException)
            {
                // The character is not in the charset, so bytes stays null.
                return false;
            }

            // ESC ( B / ESC $ B などの3バイトのエスケープシーケンスを取り除く
            var list = new System.Collections.Generic.List<byte>();
            for (int i = 0; i < encoded.Length; i++)
            {
                // Each escape is taken as three bytes: ESC is skipped here and i += 2 skips the
                // next two. A full-width character encoded as ESC $ B, two data bytes, ESC ( B
                // therefore leaves only its two data bytes.
                if (encoded[i] == 0x1B)
                {
                    i += 2;
                    continue;
                }
                list.Add(encoded[i]);
            }
            bytes = list.ToArray();
            return true;
        }
    }
}
