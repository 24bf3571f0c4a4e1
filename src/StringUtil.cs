/*
 * Checks strings against csISO2022JP and converts them to bytes in that character set. canEncode
 * rejects only half-width katakana. getBytes converts one character at a time through the single
 * CharsetManager that the static constructor registers under that charset name. Both methods throw
 * ArgumentNullException on null, and the class is used only through its static members because its
 * constructor is private.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace zentaLio
{
    /// <summary>
    /// 文字列ユーティリティクラスです。
    /// </summary>
    public class StringUtil
    {
        // 各定数はC#以外の他言語からの流用が多いため、あえてUPPER_CAMEL_CASEとする。

        /// <summary>
        /// 定数（メイン文字セット名）
        /// </summary>
        private const string CHARSET_NAME_MAIN = "csISO2022JP";

        /// <summary>
        /// 定数（文字コードチェック用正規表現）
        /// </summary>
        private const string REGEX_HALF_KANA = "[｡-ﾟ]";

        /// <summary>
        /// 文字セット管理マップ
        /// </summary>
#pragma warning disable CA1861 // 定数である配列への参照を避ける
        private static readonly IReadOnlyDictionary<string, CharsetManager> CHARSET_MANAGER_MAP = new Dictionary<string, CharsetManager>();
#pragma warning restore CA1861 // 定数である配列への参照を避ける

        /// <summary>
        /// 静的イニシャライザ
        /// </summary>
        static StringUtil()
        {
            // メイン文字セット
            {
                // The map is typed read-only, so its one entry is added here through a cast before
                // any method can run; getBytes always looks up this same key.
                string charsetName = CHARSET_NAME_MAIN;
                ((Dictionary<string, CharsetManager>)CHARSET_MANAGER_MAP)[charsetName] = new CharsetManager(charsetName);
            }
        }

        /// <summary>
        /// コンストラクタは利用しない。
        /// </summary>
        private StringUtil()
        {
            // 特に何もしない。
        }

        /// <summary>
        /// 指定された文字列をシステムが扱える文字コードに変換可能か判定します。
        /// </summary>
        ///<param name="targetString">対象文字列</param>
        ///<returns>変換可能な場合は<code>true</code>、変換不可能の場合は<code>false</code></returns>
        /// <exception cref="ArgumentNullException">対象文字列がnullの場合</exception>
        public static bool canEncode(String targetString)
        {
            if (targetString == null)
            {
                throw new ArgumentNullException("targetString", "引数が不正です。[targetString=null]");
            }

            // 半角カナは使用禁止
            if (Regex.IsMatch(targetString, REGEX_HALF_KANA))
            {
                // One character in the half-width katakana range fails the whole string, so a
                // string holding a single ｱ returns false.
                return false;
            }

            // No other character is checked, so true does not by itself mean getBytes finds bytes
            // for every character.
            return true;
        }

        /// <summary>
        /// 指定された文字列をシステムが扱える文字コードでのByte型配列変換します。
        /// </summary>
        ///<param name="targetString">対象文字列</param>
        ///<returns>対象文字列をByte型配列化したｍもの</returns>
        /// <exception cref="ArgumentNullException">対象文字列がnullの場合</exception>
        public static byte[] getBytes(String targetString)
        {
            if (targetString == null)
            {
                throw new ArgumentNullException("targetString", "引数が不正です。[targetString=null]");
            }

            // 対象文字列に対応する文字セット管理を取得
            CharsetManager manager = CHARSET_MANAGER_MAP[CHARSET_NAME_MAIN];

            // 文字コード変換
            List<byte> bytesList = new List<byte>();
            // Each char, one UTF-16 code unit, is converted on its own and its bytes are appended
            // in input order; an empty string yields an empty array.
            foreach (char targetChar in targetString)
            {
                // 対象文字をバイト配列に変換
                byte[] bytes = null;
                // A false result stops the conversion at the first character that fails, and the
                // exception names that character and the charset.
                if (!manager.getBytes(targetChar, out bytes))
                {
                    // 以下の理由により、NotSupportedExceptionは送出しない。
                    // ・当システムではcsISO2022JP以外の文字コード化の方法を用意していないため、
                    //   仮にcsISO2022JPの対象文字ではない文字を与えられた場合は置き換え文字を使用して文字化けさせて返すため
                    //   よって、ここのチェックに来るケースは想定上ありえない
                    //   そのため、NotSupportedExceptionが発生するとしたら変換メソッド以外のバイト化メソッドをコールした場合かと思われる
                    throw new System.Text.EncoderFallbackException("指定された文字は対象文字セットに対応していません。[targetChar=" + targetChar + ", charset=" + manager.getCharsetName() + "]");
                }

                // 取得結果をListに格納
                foreach (byte bt in bytes)
                {
                    bytesList.Add(bt);
                }

            }

            // List型からBtye型配列に変換
            byte[] returnBytes = new byte[bytesList.Count];
            // Copies the collected bytes into an array of exactly their count, so characters
            // giving 2 and 3 bytes make a 5-byte result.
            int i = 0;
            foreach (byte bt in bytesList)
            {
                returnBytes[i] = bt;
                i++;
            }

            // 結果を返す
            return returnBytes;
        }
    }

}
