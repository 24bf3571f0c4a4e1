/*
 * Holds the validated rules for one single-item input check, taken from the inputData entry of a
 * parsed definition table. The constructor takes the first entry of that list. checkDefinition
 * then runs each private has*(Hashtable) probe, which returns whether a rule kind is present and
 * also stores that answer in the matching exist* field. The parameterless has*() accessors only
 * read those stored flags, so they mean something only after construction has succeeded.
 * checkDefinition enforces which rule kinds may be combined and checks every listed
 * specified-letter character. The static isCheck and isCheckNonSpace work on the outer table
 * without building an instance, and getSpecifiedLetter turns the validated list into one string of
 * allowed characters.
 */
using System;
using System.Collections;
using System.Xml;
using System.Reflection;

namespace zentaLio.application.windsys.common
{
    /// <summary>
    /// 単項目チェックのルールを表現するクラス
    /// </summary>
    internal class InputDataDefinition
    {
        /// <summary>
        /// 単項目定義ファイルの要素名：単項目
        /// </summary>
        internal const String ELEMENT_INPUTDATA = "inputData";

        /// <summary>
        /// 半角英字の要素名
        /// </summary>
        private const String ELEMENT_HALFENGLISH = "halfEnglish";

        /// <summary>
        /// 半角文字の要素名
        /// </summary>
        private const String ELEMENT_HALFALLCHAR = "halfAllChar";

        /// <summary>
        /// 全角ひらがなの要素名
        /// </summary>
        private const String ELEMENT_FULLHIRACHAR = "fullHiraChar";

        /// <summary>
        /// 全角カタカナの要素名
        /// </summary>
        private const String ELEMENT_FULLKANACHAR = "fullKanaChar";

        /// <summary>
        /// 全角数字の要素名
        /// </summary>
        private const String ELEMENT_FULLNUMERAL = "fullNumeral";

        /// <summary>
        /// 全角文字の要素名
        /// </summary>
        private const String ELEMENT_FULLALLCHAR = "fullAllChar";

        /// <summary>
        /// 非半角スペースの要素名
        /// </summary>
        private const String ELEMENT_NONSPACE = "nonspace";

        /// <summary>
        /// 指定文字の要素名
        /// </summary>
        private const String ELEMENT_SPECIFIEDLETTER = "specifiedLetter";

        /// <summary>
        /// 指定文字情報の要素名
        /// </summary>
        private const String ELEMENT_LIST = "list";

        /// <summary>
        /// メールアドレスの要素名
        /// </summary>
        private const String ELEMENT_MAIL = "mail";

        /// <summary>
        /// 住民票コードの要素名
        /// </summary>
        private const String ELEMENT_RESIDENT = "resident";

        /// <summary>
        /// 郵便番号の要素名
        /// </summary>
        private const String ELEMENT_POST = "post";

        /// <summary>
        /// 電話番号の要素名
        /// </summary>
        private const String ELEMENT_TEL = "tel";

        /// <summary>
        /// 画面より受け取った入力値の改行コード
        /// </summary>
        private const String LINEFEED = "\\n";

        /// <summary>
        /// 画面より受け取った入力値のタブ
        /// </summary>
        private const String TAB = "\\t";

        /// <summary>
        /// 単項目定義ファイルが指す定義情報
        /// </summary>
        private readonly Hashtable definition;

        /// <summary>
        /// 「半角英字」の文字列を含む場合、<c>true</c>；それ以外、<c>false</c>。
        /// </summary>
        private bool existHalfEnglish = false;

        /// <summary>
        /// 「半角文字」の文字列を含む場合、<c>true</c>；それ以外、<c>false</c>。
        /// </summary>
        private bool existHalfAllChar = false;

        /// <summary>
        /// 「全角ひらがな」の文字列を含む場合、<c>true</c>；それ以外、<c>false</c>。
        /// </summary>
        private bool existFullHiraChar = false;

        /// <summary>
        /// 「全角カタカナ」の文字列を含む場合、<c>true</c>；それ以外、<c>false</c>。
        /// </summary>
        private bool existFullKanaChar = false;

        /// <summary>
        /// 「全角数字」の文字列を含む場合、<c>true</c>；それ以外、<c>false</c>。
        /// </summary>
        private bool existFullNumeral = false;

        /// <summary>
        /// 「全角文字」の文字列を含む場合、<c>true</c>；それ以外、<c>false</c>。
        /// </summary>
        private bool existFullAllChar = false;

        /// <summary>
        /// 「指定文字」の文字列を含む場合、<c>true</c>；それ以外、<c>false</c>。
        /// </summary>
        private bool existSpecifiedLetter = false;

        /// <summary>
        /// 「非半角スペース」の文字列を含む場合、<c>true</c>；それ以外、<c>false</c>。
        /// </summary>
        private bool existNonspace = false;

        /// <summary>
        /// 「日付」の文字列を含む場合、<c>true</c>；それ以外、<c>false</c>。
        /// </summary>
        private bool existDate = false;

        /// <summary>
        /// 「E-Mailアドレス」の文字列を含む場合、<c>true</c>；それ以外、<c>false</c>。
        /// </summary>
        private bool existMail = false;

        /// <summary>
        /// 「住民票コード」の文字列を含む場合、<c>true</c>；それ以外、<c>false</c>。
        /// </summary>
        private bool existResident = false;

        /// <summary>
        /// 「郵便番号」の文字列を含む場合、<c>true</c>；それ以外、<c>false</c>。
        /// </summary>
        private bool existPost = false;

        /// <summary>
        /// 「電話番号」の文字列を含む場合、<c>true</c>；それ以外、<c>false</c>。
        /// </summary>
        private bool existTel = false;

        /// <summary>
        /// 単項目定義ファイルの定義情報から、<see cref="InputDataDefinition"/>クラスのインスタンスを初期化する。
        /// </summary>
        /// <param name="definition">単項目定義ファイルの定義情報</param>
        /// <exception cref="FormeGovException">単項目定義ファイルの定義に誤りがある場合</exception>
        public InputDataDefinition(Hashtable definition)
        {
            // The outer table maps inputData to a list, and only that list's first entry is used;
            // it is itself a table of rule elements. A failed cast of that entry becomes a
            // FormeGovException. Other exceptions from this lookup pass through unchanged, such as
            // a null list when the key is absent or an out-of-range index on an empty list.
            ArrayList inputData = (ArrayList)definition[ELEMENT_INPUTDATA];
            Hashtable inputDataElements = null;
            try
            {
                inputDataElements = (Hashtable)inputData[0];
            }
            catch (InvalidCastException)
            {
                throw new FormeGovException(2,
                "単項目チェックの内容に期待した要素が存在しません。",
                  148, ".ctor");
            }
            // 定義ファイルの内容が正しいか検証
            checkDefinition(inputDataElements);
            // The inner rule table is kept, not the outer table passed in, so getDefinition and
            // getSpecifiedLetter read rule elements directly. It is assigned only after
            // checkDefinition returns, so an invalid definition never yields an instance.
            this.definition = inputDataElements;
        }

        /// <summary>
        /// 単項目定義ファイルの定義情報に「単項目」が含まれるか否か
        /// </summary>
        /// <param name="definition">単項目定義ファイルの定義情報</param>
        /// <returns>定義情報に単項目が含まれる場合、<c>true</c>；それ以外、<c>false</c>。</returns>
        /// <exception cref="FormeGovException">単項目定義ファイルの定義に誤りがある場合</exception>
        public static bool isCheck(Hashtable definition)
        {
            // Logging brackets the body as in the other methods here. The end message is written
            // in finally, so it is logged even when the check throws.
            FormeGovLogger.writeStartMessage(typeof(InputDataDefinition).Name,
                MethodBase.GetCurrentMethod().Name);
            try
            {
                // A missing inputData key is not an error and yields false. An empty list under
                // the key still yields true, because only the upper limit is checked.
                bool result = definition.Contains(ELEMENT_INPUTDATA);
                if (result)
                {
                    // The value is cast to ArrayList, so the parsed table must hold each element
                    // as a list. More than one inputData block is rejected, which is why later
                    // code can read index 0 alone.
                    if (((System.Collections.ArrayList)(definition[ELEMENT_INPUTDATA])).Count > 1)
                    {
                        throw new FormeGovException(1,
                            "単項目チェックの内容に誤りがあります。",
                            182, "isCheck");
                    }

                }

                return result;
            }
            finally
            {
                FormeGovLogger.writeEndMessage(typeof(InputDataDefinition).Name,
                    MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 単項目定義ファイルの定義情報に「単項目」の「非半角スペース」が含まれるか否か
        /// </summary>
        /// <param name="definition">単項目定義ファイルの定義情報</param>
        /// <returns>定義情報に単項目の非半角スペースが含まれる場合、<c>true</c>；
        ///それ以外、<c>false</c>。</returns>
        /// <exception cref="FormeGovException">単項目定義ファイルの定義に誤りがある場合</exception>
        public static bool isCheckNonSpace(Hashtable definition)
        {
            FormeGovLogger.writeStartMessage(typeof(InputDataDefinition).Name,
                MethodBase.GetCurrentMethod().Name);
            try
            {
                bool result = false;
                // isCheck runs first, so the one-block rule is enforced here as well before the
                // first entry is read. Unlike hasNonSpace, this tests only key presence with
                // Contains and does not call InputCheck.hasEmptyElement.
                if (isCheck(definition))
                {
                    result = ((Hashtable)((System.Collections.ArrayList)definition[ELEMENT_INPUTDATA])[0]).
                        Contains(ELEMENT_NONSPACE);
                }

                return result;
            }
            finally
            {
                FormeGovLogger.writeEndMessage(typeof(InputDataDefinition).Name,
                    MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 単項目定義ファイルの定義が問題ないことを確認する
        /// </summary>
        /// <param name="definition">単項目定義ファイルの定義情報</param>
        /// <exception cref="FormeGovException">単項目定義ファイルの定義に誤りがある場合</exception>
        private void checkDefinition(Hashtable definition)
        {
            // Runs every probe and then decides whether the combination of rule kinds is legal.
            // Any illegal combination throws FormeGovException, which aborts the constructor.
            FormeGovLogger.writeStartMessage(GetType().Name,
                MethodBase.GetCurrentMethod().Name);
            try
            {
                // アプリケーション定義ファイルの単項目に必要な情報をインスタンス変数に保持する
                System.Collections.BitArray ba = new System.Collections.BitArray(12);
                // Bit positions 0 to 11 map one-to-one to the twelve kinds in the order below, and
                // the checks further down rely on bits 6 to 11 being nonspace, date, mail,
                // resident, post and tel. Every probe runs before any decision is made, so every
                // exist* flag is assigned even when a later rule throws.
                ba.Set(0, hasHalfEnglish(definition));
                ba.Set(1, hasHalfAllChar(definition));
                ba.Set(2, hasFullHiraChar(definition));
                ba.Set(3, hasFullKanaChar(definition));
                ba.Set(4, hasFullNumeral(definition));
                ba.Set(5, hasFullAllChar(definition));
                ba.Set(6, hasNonSpace(definition));
                ba.Set(7, hasDate(definition));
                ba.Set(8, hasMail(definition));
                ba.Set(9, hasResident(definition));
                ba.Set(10, hasPost(definition));
                ba.Set(11, hasTel(definition));
                // The specified-letter rule is tracked outside the bit set, so it never counts
                // toward the cardinality tests below.
                if (hasSpecifiedLetter(definition))
                {
                    // When specified letters are present, none of the kinds at bits 6 to 11 may
                    // appear alongside them.
                    if (ba.Get(6) || ba.Get(7) || ba.Get(8) || ba.Get(9) || ba.Get(10) || ba.Get(11))
                    {
                        throw new FormeGovException(1,
                           "単項目チェックの内容に誤りがあります。",
                           296, "checkDefinition");
                    }
                    // At most one character-class kind from bits 0 to 5 may accompany specified
                    // letters, and none at all is also allowed. Example: halfEnglish plus
                    // specifiedLetter gives a count of 1 and passes, while fullHiraChar plus
                    // fullKanaChar plus specifiedLetter gives 2 and throws.
                    if (cardinality(ba) > 1)
                    {
                        throw new FormeGovException(1,
                           "単項目チェックの内容に誤りがあります。",
                           300, "checkDefinition");
                    }
                    // The listed characters are validated only after the combination rules have
                    // passed.
                    checkSpecifiedLetterDefinition(definition);

                }
                else
                {
                    // Without specified letters, exactly one kind must be present. An empty
                    // definition (count 0) throws, and so does any pair, such as mail with tel
                    // (count 2).
                    if (cardinality(ba) != 1)
                    {
                        throw new FormeGovException(1,
                           "単項目チェックの内容に誤りがあります。",
                           307, "checkDefinition");
                    }

                }
            }
            finally
            {
                FormeGovLogger.writeEndMessage(GetType().Name,
                    MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// ビットセットがセットされている数を「濃度」として返す
        /// </summary>
        /// <param name="bitArray">ビットセット</param>
        /// <returns>ビットセットがセットされている数</returns>
        private int cardinality(System.Collections.BitArray bitArray)
        {
            // Counts true bits by enumerating the whole array. With bits 0 and 5 set in the 12-bit
            // array, the result is 2.
            int result = 0;
            foreach (bool element in bitArray)
            {
                if (element) result++;
            }
            return result;
        }

        /// <summary>
        /// 「半角英字」の文字列を含むか否かを取得する
        /// </summary>
        /// <returns>「半角英字」の文字列を含む場合、<c>true</c>；それ以外、<c>false</c>。</returns>
        internal virtual bool hasHalfEnglish()
        {
            // Returns the flag stored by the private overload during construction. Every
            // parameterless has*() accessor below works the same way.
            return existHalfEnglish;
        }

        /// <summary>
        /// 「半角英字」の文字列を含むか否かを取得する
        /// </summary>
        /// <param name="definition">単項目定義の定義情報</param>
        /// <returns>「半角英字」の文字列を含む場合、<c>true</c>；それ以外、<c>false</c>。</returns>
        /// <exception cref="FormeGovException">単項目定義ファイルの定義に誤りがある場合</exception>
        private bool hasHalfEnglish(Hashtable definition)
        {
            FormeGovLogger.writeStartMessage(GetType().Name,
                MethodBase.GetCurrentMethod().Name);
            try
            {
                // The presence test is delegated to InputCheck.hasEmptyElement. The result is
                // stored before it is returned, so hasHalfEnglish() can answer later without the
                // table; this kind is bit 0 in checkDefinition.
                existHalfEnglish = InputCheck.hasEmptyElement(definition, ELEMENT_HALFENGLISH);
                return existHalfEnglish;
            }
            finally
            {
                FormeGovLogger.writeEndMessage(GetType().Name,
                    MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 「半角文字」の文字列を含むか否かを取得する
        /// </summary>
        /// <returns>「半角文字」の文字列を含む場合、<c>true</c>；それ以外、<c>false</c>。</returns>
        internal virtual bool hasHalfAllChar()
        {
            return existHalfAllChar;
        }

        /// <summary>
        /// 「半角文字」の文字列を含むか否かを取得する
        /// </summary>
        /// <param name="definition">単項目定義の定義情報</param>
        /// <returns>「半角文字」の文字列を含む場合、<c>true</c>；それ以外、<c>false</c>。</returns>
        /// <exception cref="FormeGovException">単項目定義ファイルの定義に誤りがある場合</exception>
        private bool hasHalfAllChar(Hashtable definition)
        {
            FormeGovLogger.writeStartMessage(GetType().Name,
                MethodBase.GetCurrentMethod().Name);
            try
            {
                // Same pattern as hasHalfEnglish, stored in existHalfAllChar; this kind is bit 1
                // in checkDefinition.
                existHalfAllChar = InputCheck.hasEmptyElement(definition, ELEMENT_HALFALLCHAR);
                return existHalfAllChar;
            }
            finally
            {
                FormeGovLogger.writeEndMessage(GetType().Name,
                    MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 「全角ひらがな」の文字列を含むか否かを取得する
        /// </summary>
        /// <returns>「全角ひらがな」の文字列を含む場合、<c>true</c>；
        ///それ以外、<c>false</c>。</returns>
        internal virtual bool hasFullHiraChar()
        {
            return existFullHiraChar;
        }

        /// <summary>
        /// 「全角ひらがな」の文字列を含むか否かを取得する
        /// </summary>
        /// <param name="definition">単項目定義の定義情報</param>
        /// <returns>「全角ひらがな」の文字列を含む場合、<c>true</c>；それ以外、<c>false</c>。</returns>
        /// <exception cref="FormeGovException">単項目定義ファイルの定義に誤りがある場合</exception>
        private bool hasFullHiraChar(Hashtable definition)
        {
            FormeGovLogger.writeStartMessage(GetType().Name,
                MethodBase.GetCurrentMethod().Name);
            try
            {
                // Same pattern, stored in existFullHiraChar; bit 2 in checkDefinition.
                existFullHiraChar = InputCheck.hasEmptyElement(definition, ELEMENT_FULLHIRACHAR);
                return existFullHiraChar;
            }
            finally
            {
                FormeGovLogger.writeEndMessage(GetType().Name,
                    MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 「全角カタカナ」の文字列を含むか否かを取得する
        /// </summary>
        /// <returns>「全角カタカナ」の文字列を含む場合、<c>true</c>；それ以外、<c>false</c>。</returns>
        internal virtual bool hasFullKanaChar()
        {
            return existFullKanaChar;
        }

        /// <summary>
        /// 「全角カタカナ」の文字列を含むか否かを取得する
        /// </summary>
        /// <param name="definition">単項目定義の定義情報</param>
        /// <returns>「全角カタカナ」の文字列を含む場合、<c>true</c>；それ以外、<c>false</c>。</returns>
        /// <exception cref="FormeGovException">単項目定義ファイルの定義に誤りがある場合</exception>
        private bool hasFullKanaChar(Hashtable definition)
        {
            FormeGovLogger.writeStartMessage(GetType().Name,
                MethodBase.GetCurrentMethod().Name);
            try
            {
                // Same pattern, stored in existFullKanaChar; bit 3 in checkDefinition.
                existFullKanaChar = InputCheck.hasEmptyElement(definition, ELEMENT_FULLKANACHAR);
                return existFullKanaChar;
            }
            finally
            {
                FormeGovLogger.writeEndMessage(GetType().Name,
                    MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 「全角数字」の文字列を含むか否かを取得する
        /// </summary>
        /// <returns>「全角数字」の文字列を含む場合、<c>true</c>；それ以外、<c>false</c>。</returns>
        internal virtual bool hasFullNumeral()
        {
            return existFullNumeral;
        }

        /// <summary>
        /// 「全角数字」の文字列を含むか否かを取得する
        /// </summary>
        /// <param name="definition">単項目定義の定義情報</param>
        /// <returns>「全角数字」の文字列を含む場合、<c>true</c>；それ以外、<c>false</c>。</returns>
        /// <exception cref="FormeGovException">単項目定義ファイルの定義に誤りがある場合</exception>
        private bool hasFullNumeral(Hashtable definition)
        {
            FormeGovLogger.writeStartMessage(GetType().Name,
                MethodBase.GetCurrentMethod().Name);
            try
            {
                // Same pattern, stored in existFullNumeral; bit 4 in checkDefinition.
                existFullNumeral = InputCheck.hasEmptyElement(definition, ELEMENT_FULLNUMERAL);
                return existFullNumeral;
            }
            finally
            {
                FormeGovLogger.writeEndMessage(GetType().Name,
                    MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 「全角文字」の文字列を含むか否かを取得する
        /// </summary>
        /// <returns>「全角文字」の文字列を含む場合、<c>true</c>；それ以外、<c>false</c>。</returns>
        internal virtual bool hasFullAllChar()
        {
            return existFullAllChar;
        }

        /// <summary>
        /// 「全角文字」の文字列を含むか否かを取得する
        /// </summary>
        /// <param name="definition">単項目定義の定義情報</param>
        /// <returns>「全角文字」の文字列を含む場合、<c>true</c>；それ以外、<c>false</c>。</returns>
        /// <exception cref="FormeGovException">単項目定義ファイルの定義に誤りがある場合</exception>
        private bool hasFullAllChar(Hashtable definition)
        {
            FormeGovLogger.writeStartMessage(GetType().Name,
                MethodBase.GetCurrentMethod().Name);
            try
            {
                // Same pattern, stored in existFullAllChar; bit 5, the last kind that may be
                // combined with specified letters.
                existFullAllChar = InputCheck.hasEmptyElement(definition, ELEMENT_FULLALLCHAR);
                return existFullAllChar;
            }
            finally
            {
                FormeGovLogger.writeEndMessage(GetType().Name,
                    MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 「指定文字」の文字列を含むか否かを取得する
        /// </summary>
        /// <returns>「指定文字」の文字列を含む場合、<c>true</c>；それ以外、<c>false</c>。</returns>
        internal virtual bool hasSpecifiedLetter()
        {
            // True only when the specifiedLetter key was present and held at most one entry, as
            // checked by hasSpecifiedLetter(Hashtable).
            return existSpecifiedLetter;
        }

        /// <summary>
        /// 「指定文字」の文字列を含むか否かを取得する
        /// </summary>
        /// <param name="definition">単項目定義の定義情報</param>
        /// <returns>「指定文字」の文字列を含む場合、<c>true</c>；それ以外、<c>false</c>。</returns>
        /// <exception cref="FormeGovException">単項目定義ファイルの定義に誤りがある場合</exception>
        private bool hasSpecifiedLetter(Hashtable definition)
        {
            FormeGovLogger.writeStartMessage(GetType().Name,
                MethodBase.GetCurrentMethod().Name);
            try
            {
                // Unlike the character-class kinds, presence here is a plain key lookup with
                // Contains. The entry must be a list with at most one element, because
                // checkSpecifiedLetterDefinition and getSpecifiedLetter read only index 0. A
                // second entry throws, and the flag stays true when that happens.
                existSpecifiedLetter = definition.Contains(ELEMENT_SPECIFIEDLETTER);
                if (existSpecifiedLetter)
                {
                    if (((System.Collections.ArrayList)(definition[ELEMENT_SPECIFIEDLETTER])).Count > 1)
                    {
                        throw new FormeGovException(1,
                            "単項目チェックの内容に誤りがあります。",
                            582, "hasSpecifiedLetter");
                    }

                }
                return existSpecifiedLetter;
            }
            finally
            {
                FormeGovLogger.writeEndMessage(GetType().Name,
                    MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 「非半角スペース」の文字列を含むか否かを取得する
        /// </summary>
        /// <returns>「非半角スペース」の文字列を含む場合、<c>true</c>；それ以外、<c>false</c>。</returns>
        internal virtual bool hasNonSpace()
        {
            return existNonspace;
        }

        /// <summary>
        /// 「非半角スペース」の文字列を含むか否かを取得する
        /// </summary>
        /// <param name="definition">単項目定義の定義情報</param>
        /// <returns>「非半角スペース」の文字列を含む場合、<c>true</c>；それ以外、<c>false</c>。</returns>
        /// <exception cref="FormeGovException">単項目定義ファイルの定義に誤りがある場合</exception>
        private bool hasNonSpace(Hashtable definition)
        {
            FormeGovLogger.writeStartMessage(GetType().Name,
                MethodBase.GetCurrentMethod().Name);
            try
            {
                // Same pattern, stored in existNonspace; bit 6, which excludes specified letters.
                existNonspace = InputCheck.hasEmptyElement(definition, ELEMENT_NONSPACE);
                return existNonspace;
            }
            finally
            {
                FormeGovLogger.writeEndMessage(GetType().Name,
                    MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 「日付」の文字列を含むか否かを取得する
        /// </summary>
        /// <returns>「日付」の文字列を含む場合、<c>true</c>；それ以外、<c>false</c>。</returns>
        internal virtual bool hasDate()
        {
            // Stored by hasDate(Hashtable), which checks the date key directly.
            return existDate;
        }

        /// <summary>
        /// 「日付」の文字列を含むか否かを取得する
        /// </summary>
        /// <param name="definition">単項目定義の定義情報</param>
        /// <returns>「日付」の文字列を含む場合、<c>true</c>；それ以外、<c>false</c>。</returns>
        /// <exception cref="FormeGovException">単項目定義ファイルの定義に誤りがある場合</exception>
        private bool hasDate(Hashtable definition)
        {
            FormeGovLogger.writeStartMessage(GetType().Name,
                MethodBase.GetCurrentMethod().Name);
            try
            {
                // Date uses a literal key rather than a constant. Like the specified-letter rule,
                // it uses key presence plus an at-most-one-entry rule instead of
                // InputCheck.hasEmptyElement; this kind is bit 7.
                existDate = definition.Contains("date");
                if (existDate)
                {
                    if (((System.Collections.ArrayList)(definition["date"])).Count > 1)
                    {
                        throw new FormeGovException(1,
                            "単項目チェックの内容に誤りがあります。",
                            656, "hasDate");
                    }

                }

                return existDate;
            }
            finally
            {
                FormeGovLogger.writeEndMessage(GetType().Name,
                    MethodBase.GetCurrentMethod().Name);
            }
        }
        /// <summary>
        /// 「E-Mailアドレス」の文字列を含むか否かを取得する
        /// </summary>
        /// <returns>「E-Mailアドレス」の文字列を含む場合、<c>true</c>；それ以外、<c>false</c>。</returns>
        internal virtual bool hasMail()
        {
            return existMail;
        }

        /// <summary>
        /// 「E-Mailアドレス」の文字列を含むか否かを取得する
        /// </summary>
        /// <param name="definition">単項目定義の定義情報</param>
        /// <returns>「E-Mailアドレス」の文字列を含む場合、<c>true</c>；それ以外、<c>false</c>。</returns>
        /// <exception cref="FormeGovException">単項目定義ファイルの定義に誤りがある場合</exception>
        private bool hasMail(Hashtable definition)
        {
            FormeGovLogger.writeStartMessage(GetType().Name,
                MethodBase.GetCurrentMethod().Name);
            try
            {
                // Same pattern, stored in existMail; bit 8.
                existMail = InputCheck.hasEmptyElement(definition, ELEMENT_MAIL);
                return existMail;
            }
            finally
            {
                FormeGovLogger.writeEndMessage(GetType().Name,
                    MethodBase.GetCurrentMethod().Name);
            }
        }
        /// <summary>
        /// 「住民票コード」の文字列を含むか否かを取得する
        /// </summary>
        /// <returns>「住民票コード」の文字列を含む場合、<c>true</c>；それ以外、<c>false</c>。</returns>
        internal virtual bool hasResident()
        {
            return existResident;
        }

        /// <summary>
        /// 「住民票コード」の文字列を含むか否かを取得する
        /// </summary>
        /// <param name="definition">単項目定義の定義情報</param>
        /// <returns>「住民票コード」の文字列を含む場合、<c>true</c>；それ以外、<c>false</c>。</returns>
        /// <exception cref="FormeGovException">単項目定義ファイルの定義に誤りがある場合</exception>
        private bool hasResident(Hashtable definition)
        {
            FormeGovLogger.writeStartMessage(GetType().Name,
                MethodBase.GetCurrentMethod().Name);
            try
            {
                // Same pattern, stored in existResident; bit 9.
                existResident = InputCheck.hasEmptyElement(definition, ELEMENT_RESIDENT);
                return existResident;
            }
            finally
            {
                FormeGovLogger.writeEndMessage(GetType().Name,
                    MethodBase.GetCurrentMethod().Name);
            }
        }
        /// <summary>
        /// 「郵便番号」の文字列を含むか否かを取得する
        /// </summary>
        /// <returns>「郵便番号」の文字列を含む場合、<c>true</c>；それ以外、<c>false</c>。</returns>
        internal virtual bool hasPost()
        {
            return existPost;
        }

        /// <summary>
        /// 「郵便番号」の文字列を含むか否かを取得する
        /// </summary>
        /// <param name="definition">単項目定義の定義情報</param>
        /// <returns>「郵便番号」の文字列を含む場合、<c>true</c>；それ以外、<c>false</c>。</returns>
        /// <exception cref="FormeGovException">単項目定義ファイルの定義に誤りがある場合</exception>
        private bool hasPost(Hashtable definition)
        {
            FormeGovLogger.writeStartMessage(GetType().Name,
                MethodBase.GetCurrentMethod().Name);
            try
            {
                // Same pattern, stored in existPost; bit 10.
                existPost = InputCheck.hasEmptyElement(definition, ELEMENT_POST);
                return existPost;
            }
            finally
            {
                FormeGovLogger.writeEndMessage(GetType().Name,
                    MethodBase.GetCurrentMethod().Name);
            }
        }
        /// <summary>
        /// 「電話番号」の文字列を含むか否かを取得する
        /// </summary>
        /// <returns>「電話番号」の文字列を含む場合、<c>true</c>；それ以外、<c>false</c>。</returns>
        internal virtual bool hasTel()
        {
            return existTel;
        }

        /// <summary>
        /// 「電話番号」の文字列を含むか否かを取得する
        /// </summary>
        /// <param name="definition">単項目定義の定義情報</param>
        /// <returns>「電話番号」の文字列を含む場合、<c>true</c>；それ以外、<c>false</c>。</returns>
        /// <exception cref="FormeGovException">単項目定義ファイルの定義に誤りがある場合</exception>
        private bool hasTel(Hashtable definition)
        {
            FormeGovLogger.writeStartMessage(GetType().Name,
                MethodBase.GetCurrentMethod().Name);
            try
            {
                // Same pattern, stored in existTel; bit 11, the last of the kinds that exclude
                // specified letters.
                existTel = InputCheck.hasEmptyElement(definition, ELEMENT_TEL);
                return existTel;
            }
            finally
            {
                FormeGovLogger.writeEndMessage(GetType().Name,
                    MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 指定文字の文字列に誤りがないか検証する。
        /// </summary>
        /// <param name="definition">単項目定義の定義情報</param>
        private void checkSpecifiedLetterDefinition(Hashtable definition)
        {
            // Validates every item in the list held by the single specifiedLetter entry. Each item
            // must be an XmlNode whose text is one acceptable character or one of the two escapes.
            // The first failure throws and stops the loop.
            FormeGovLogger.writeStartMessage(GetType().Name,
                MethodBase.GetCurrentMethod().Name);
            try
            {
                ArrayList specifiedLetters = (ArrayList)definition[ELEMENT_SPECIFIEDLETTER];
                Hashtable specifiedLetterElements = null;
                try
                {
                    // A first entry that is not a table becomes a FormeGovException instead of an
                    // InvalidCastException.
                    specifiedLetterElements = (Hashtable)specifiedLetters[0];
                }
                catch (InvalidCastException)
                {
                    throw new FormeGovException(2,
                    "単項目チェックの内容に期待した要素が存在しません。",
                    847, "checkSpecifiedLetterDefinition");
                }
                ArrayList values = (ArrayList)specifiedLetterElements[ELEMENT_LIST];
                int valuesSize = values.Count;
                for (int i = 0; i < valuesSize; i++)
                {
                    XmlNode valueNode = null;
                    try
                    {
                        // A list item that is not an XmlNode is also turned into a
                        // FormeGovException.
                        valueNode = (XmlNode)values[i];
                    }
                    catch (InvalidCastException)
                    {
                        throw new FormeGovException(2,
                        "単項目チェックの内容に期待した要素が存在しません。",
                        861, "checkSpecifiedLetterDefinition");
                    }
                    // InputCheck.getValue supplies the node's text, and the comparisons below work
                    // on that whole string.
                    String value = InputCheck.getValue(valueNode);
                    // The two-character escape texts for line feed and tab are exempt from the
                    // checks below, because they are not single characters as written.
                    // getSpecifiedLetter replaces them later.
                    if (!value.Equals(LINEFEED) && !value.Equals(TAB))
                    {
                        // 文字数チェック
                        System.Globalization.StringInfo strInfo = new System.Globalization.StringInfo(value);

                        // Counts text elements rather than chars, so a surrogate pair, or a base
                        // letter with combining marks, counts as one. "ab" counts as two and
                        // throws, and an empty value counts as zero and throws too.
                        if (strInfo.LengthInTextElements != 1)
                        {
                            throw new FormeGovException(1,
                           "単項目チェックの内容に誤りがあります。",
                           873, "checkSpecifiedLetterDefinition");
                        }

                        // 半角文字チェック
                        if (!StringUtil.canEncode(value) && !System.Text.RegularExpressions.Regex.IsMatch(value, "^([ -~])$"))
                        {
                            // 変換できない文字は、システムで利用する一部の記号のみ許容する
                            if (!System.Text.RegularExpressions.Regex.IsMatch(value, "^([―～∥－￠￡￢])$"))
                            {
                                // Reached when StringUtil.canEncode rejects the character and it
                                // is not a printable ASCII character from space to tilde. Only the
                                // seven symbols in this pattern are then accepted; any other
                                // character throws.
                                throw new FormeGovException(1,
                                       "単項目チェックの内容に誤りがあります。",
                                       882, "checkSpecifiedLetterDefinition");
                            }
                        }
                        else
                        {
                            // Otherwise the character's byte length decides whether it passes.
                            // StringUtil.getBytes is tried first.
                            byte[] byte_strtarget = null;
                            try
                            {
                                byte_strtarget = StringUtil.getBytes(value);
                            }
                            catch (System.Text.EncoderFallbackException)
                            {
                                // When that encoder raises EncoderFallbackException, the length is
                                // taken from UTF-8 instead.
                                byte_strtarget = System.Text.Encoding.UTF8.GetBytes(value);
                            }
                            // UNICODEの括弧の場合は３バイトにデコードされる場合があるので、対応
                            // 例：'﹙' u+FE59、u+FE5A、u+FF0B
                            //    デコード後':(b8fb2829efbc89)'
                            if (byte_strtarget.Length != 2 && byte_strtarget.Length != 3 && !System.Text.RegularExpressions.Regex.IsMatch(value, "^([ -~])$"))
                            {
                                // A printable ASCII character passes whatever its byte count. Any
                                // other character must encode to 2 or 3 bytes; for example, if the
                                // UTF-8 fallback is used, a hiragana character gives 3 bytes and
                                // passes.
                                throw new FormeGovException(1,
                                   "単項目チェックの内容に誤りがあります。",
                                   897, "checkSpecifiedLetterDefinition");
                            }
                        }

                    }

                }
            }
            finally
            {
                FormeGovLogger.writeEndMessage(GetType().Name,
                    MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 指定文字を取得する。
        /// </summary>
        /// <returns>指定文字</returns>
        internal virtual String getSpecifiedLetter()
        {
            // Precondition: construction succeeded with a specified-letter rule. Without one, the
            // chained lookup fails instead of returning an empty string.
            FormeGovLogger.writeStartMessage(GetType().Name,
                MethodBase.GetCurrentMethod().Name);
            try
            {
                ArrayList specifiedLetters = (ArrayList)((Hashtable)((ArrayList)definition[ELEMENT_SPECIFIEDLETTER])[0])[ELEMENT_LIST];

                System.Text.StringBuilder specifiedLetter = new System.Text.StringBuilder();
                // Items are read with the same casts that checkSpecifiedLetterDefinition already
                // applied to every item during construction.
                int specifiedLettersSize = specifiedLetters.Count;
                for (int i = 0; i < specifiedLettersSize; i++)
                {
                    String letter = InputCheck.getValue((XmlNode)specifiedLetters[i]);
                    // The line-feed escape expands to carriage return, line feed, line feed,
                    // carriage return, so both control characters appear in the result. Example:
                    // items "-", the line-feed escape and "/" give "-", CR, LF, LF, CR, "/".
                    if (letter.Equals(LINEFEED))
                    {
                        letter = "\r\n\n\r";
                    }
                    else if (letter.Equals(TAB))
                    {
                        // The tab escape becomes a single tab character.
                        letter = "\t";
                    }
                    // Characters are appended in list order, and duplicates are kept as given.
                    specifiedLetter.Append(letter);
                }
                return specifiedLetter.ToString();
            }
            finally
            {
                FormeGovLogger.writeEndMessage(GetType().Name,
                    MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 単項目定義ファイルの定義情報を返す
        /// </summary>
        /// <returns>単項目定義ファイルの定義情報</returns>
        internal virtual Hashtable getDefinition()
        {
            // Returns the inner rule table kept by the constructor, not the outer table. The same
            // instance is returned, so changes made through it by a caller are seen by later
            // getSpecifiedLetter calls.
            return definition;
        }
    }
}
