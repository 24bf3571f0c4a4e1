/*
 * Validates the numeric rule of an input item and then exposes it. The rule is held as nested
 * Hashtable and ArrayList structures, where each element name maps to an ArrayList of entries. The
 * constructor takes the first entry under numerical and runs checkDefinition, which probes the
 * intDigit, decimalDigit and point elements, caches whether each exists in the instance flags, and
 * validates each one found. It throws FormeGovException on the first inconsistency. The rule is
 * stored only after that check passes, so the getters read a structure already shown to have the
 * expected shape. Callers use the static isCheck to learn whether an item has a numeric rule at
 * all, then the parameterless has* accessors to decide which getters apply.
 */
using System;
using System.Collections;
using System.Reflection;


namespace zentaLio.application.windsys.common
{
    /// <summary>
    /// 数値要素の定義情報クラスです。
    /// </summary>
    internal class NumericalDefinition
    {
        #region 定数
        /// <summary>
        /// Element names used as keys in the rule Hashtables; each key maps to an ArrayList whose
        /// entries are nested Hashtables or values read back through InputCheck.
        /// </summary>
        private const string ELEMENT_NUMERICAL = "numerical";
        private const string ELEMENT_INTDIGIT = "intDigit";
        private const string ELEMENT_DECIMALDIGIT = "decimalDigit";
        private const string ELEMENT_POINT = "point";
        private const string ELEMENT_NUMBER = "number";
        private const string ELEMENT_EQUAL = "equal";
        private const string ELEMENT_WITHIN = "within";
        private const string ELEMENT_VALUE = "value";
        private const string ELEMENT_MORETHAN = "moreThan";
        private const string ELEMENT_LESSTHAN = "lessThan";

        /// <summary>
        /// Codes returned by getPointType. The first three are for a point rule that has equal
        /// together with moreThan, with lessThan, or alone; the last two are for moreThan or
        /// lessThan without equal.
        /// </summary>
        internal const int TYPE_MORETHAN = 0;
        internal const int TYPE_LESSTHAN = 1;
        internal const int TYPE_EQUAL = 2;
        internal const int TYPE_OVER = 3;
        internal const int TYPE_SHORT = 4;
        #endregion

        /// <summary>
        /// The single numeric rule Hashtable, assigned only after checkDefinition passes; it stays
        /// null when the first numerical entry is not a Hashtable.
        /// </summary>
        private readonly System.Collections.Hashtable definition;

        /// <summary>
        /// Presence flags written by the private has* probes during construction and read back by
        /// the parameterless has* accessors.
        /// </summary>
        private bool existIntDigit = false;
        private bool existDecimalDigit = false;
        private bool existPoint = false;
        /// <summary>
        /// Set only by checkPointDefinition, when both a moreThan and a lessThan point rule exist
        /// and the moreThan value is not below the lessThan value.
        /// </summary>
        private bool isOutOfRange = false;

        /// <summary>
        /// 数値要素の定義情報を作成します。
        /// </summary>
        /// <param name="definition">数値要素のルール情報</param>
        /// <exception cref="FormeGovException">定義情報の誤りを検出した場合</exception>
        public NumericalDefinition(System.Collections.Hashtable definition)
        {
            // Only entry 0 of the numerical list is read; isCheck is where a list with more than
            // one entry is rejected, so callers are expected to pass it first.
            System.Collections.Hashtable temp = ((System.Collections.ArrayList)definition[ELEMENT_NUMERICAL])[0] as System.Collections.Hashtable;
            // When the first entry is not a Hashtable, as yields null, so validation is skipped
            // and the field and all flags keep their defaults.
            if (temp != null)
            {
                this.checkDefinition(temp);
                this.definition = temp;
            }
        }

        /// <summary>
        /// 数値要素のルール情報を持っているかどうかを知る。
        /// </summary>
        /// <param name="definition">項目のルール情報</param>
        /// <returns>true:あり false:なし</returns>
        public static bool isCheck(Hashtable definition)
        {
            FormeGovLogger.writeStartMessage(typeof(NumericalDefinition).Name, MethodBase.GetCurrentMethod().Name);
            try
            {
                // Presence alone decides the result; a second numerical entry is an error because
                // the constructor would read only the first.
                bool exist = definition.ContainsKey(ELEMENT_NUMERICAL);

                if (exist && ((ArrayList)definition[ELEMENT_NUMERICAL]).Count > 1)
                {
                    FormeGovException ex = new FormeGovException(1, "単項目チェックの内容に誤りがあります。", 138, "isCheck");
                    throw ex;
                }
                return exist;
            }
            finally
            {
                FormeGovLogger.writeEndMessage(typeof(NumericalDefinition).Name, MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 数値ルール情報が整合しているかどうかチェックします。
        /// </summary>
        /// <param name="definition">数値要素のルール情報</param>
        /// <exception cref="FormeGovException">定義情報の誤りを検出した場合</exception>
        private void checkDefinition(Hashtable definition)
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            try
            {
                // Each probe also writes the matching instance field, so these locals shadow
                // fields that are already set. The intDigit and decimalDigit probes throw when
                // their element has more than one entry.
                bool existIntDigit = this.hasIntDigit(definition);
                bool existDecimalDigit = this.hasDecimalDigit(definition);
                // The point probe imposes no count limit, because several point rules are allowed
                // and are checked together in checkPointDefinition.
                bool existPoint = this.hasPoint(definition);

                // 整数の桁数のチェック
                if (existIntDigit) { this.checkIntDigitDefinition(definition); }
                // 小数の桁数のチェック
                if (existDecimalDigit) { this.checkDecimalDigitDefinition(definition); }
                // 特殊値のチェック
                if (existPoint) { this.checkPointDefinition(definition); }
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 整数のルール情報を持っているかどうかを知る。
        /// </summary>
        /// <returns>true:あり false:なし</returns>
        internal virtual bool hasIntDigit()
        {
            // Returns the value cached by hasIntDigit(Hashtable) during construction; it stays
            // false if construction skipped validation.
            return this.existIntDigit;
        }

        /// <summary>
        /// 整数のルール情報を持っているかどうかを知る。
        /// </summary>
        /// <param name="definition">数値要素のルール情報</param>
        /// <returns>true:あり false:なし</returns>
        /// <exception cref="FormeGovException">定義情報の誤りを検出した場合</exception>
        private bool hasIntDigit(Hashtable definition)
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            try
            {
                // The field is assigned before the count check, so it is already true when the
                // exception for a duplicated intDigit entry is thrown.
                this.existIntDigit = definition.ContainsKey(ELEMENT_INTDIGIT);

                if (existIntDigit && ((ArrayList)definition[ELEMENT_INTDIGIT]).Count > 1)
                {
                    FormeGovException ex = new FormeGovException(1, "単項目チェックの内容に誤りがあります。", 226, "hasIntDigit");
                    throw ex;
                }
                return existIntDigit;
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 小数のルール情報を持っているかどうかを知る。
        /// </summary>
        /// <returns>true:あり false:なし</returns>
        internal virtual bool hasDecimalDigit()
        {
            // Returns the value cached by hasDecimalDigit(Hashtable) during construction.
            return this.existDecimalDigit;
        }

        /// <summary>
        /// 小数のルール情報を持っているかどうかを知る。
        /// </summary>
        /// <param name="definition">数値要素のルール情報</param>
        /// <returns>true:あり false:なし</returns>
        /// <exception cref="FormeGovException">定義情報の誤りを検出した場合</exception>
        private bool hasDecimalDigit(Hashtable definition)
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            try
            {
                // Same pattern as hasIntDigit: record presence, then reject a decimalDigit list
                // with more than one entry.
                this.existDecimalDigit = definition.ContainsKey(ELEMENT_DECIMALDIGIT);

                if (existDecimalDigit && ((ArrayList)definition[ELEMENT_DECIMALDIGIT]).Count > 1)
                {
                    FormeGovException ex = new FormeGovException(1, "単項目チェックの内容に誤りがあります。", 273, "hasDecimalDigit");
                    throw ex;
                }
                return existDecimalDigit;
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 特殊値のルール情報を持っているかどうかを知る。
        /// </summary>
        /// <returns>true:あり false:なし</returns>
        internal virtual bool hasPoint()
        {
            // Returns the value cached by hasPoint(Hashtable) during construction.
            return this.existPoint;
        }

        /// <summary>
        /// 特殊値のルール情報を持っているかどうかを知る。
        /// </summary>
        /// <param name="definition">数値要素のルール情報</param>
        /// <returns>true:あり false:なし</returns>
        private bool hasPoint(Hashtable definition)
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            try
            {
                // Unlike the digit probes, any number of point entries is accepted here.
                this.existPoint = definition.ContainsKey(ELEMENT_POINT);
                return existPoint;
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 整数のルール情報が整合しているかどうかチェックします。
        /// </summary>
        /// <param name="definition">数値要素のルール情報</param>
        /// <exception cref="FormeGovException">定義情報の誤りを検出した場合</exception>
        private void checkIntDigitDefinition(Hashtable definition)
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            try
            {
                // Only the first intDigit entry is validated; hasIntDigit has already rejected
                // lists with more than one entry.
                System.Collections.ArrayList list = (ArrayList)definition[ELEMENT_INTDIGIT];
                Hashtable temp = null;
                try
                {
                    // A non-Hashtable entry raises InvalidCastException, which is turned into the
                    // expected-element-missing FormeGovException.
                    temp = (Hashtable)list[0];
                }
                catch (InvalidCastException)
                {
                    FormeGovException ex = new FormeGovException(2, "単項目チェックの内容に期待した要素が存在しません。", 358, "checkIntDigitDefinition");
                    throw ex;
                }
                // The number element is required and must hold a single entry.
                if (temp.ContainsKey(ELEMENT_NUMBER) == false)
                {
                    FormeGovException ex = new FormeGovException(2, "単項目チェックの内容に期待した要素が存在しません。", 363, "checkIntDigitDefinition");
                    throw ex;
                }
                if (((ArrayList)temp[ELEMENT_NUMBER]).Count > 1)
                {
                    FormeGovException ex = new FormeGovException(1, "単項目チェックの内容に誤りがあります。", 369, "checkIntDigitDefinition");
                    throw ex;
                }
                bool emptyEqual = InputCheck.hasEmptyElement(temp, ELEMENT_EQUAL);
                bool emptyWithin = InputCheck.hasEmptyElement(temp, ELEMENT_WITHIN);

                // Exactly one of equal and within must be flagged by InputCheck.hasEmptyElement.
                // Both flagged and neither flagged each throw, with different messages.
                if (emptyEqual & emptyWithin)
                {
                    FormeGovException ex = new FormeGovException(1, "単項目チェックの内容に誤りがあります。", 376, "checkIntDigitDefinition");
                    throw ex;
                }
                else if (emptyEqual == false && emptyWithin == false)
                {
                    FormeGovException ex = new FormeGovException(2, "単項目チェックの内容に期待した要素が存在しません。", 380, "checkIntDigitDefinition");
                    throw ex;
                }
                // The digit count must pass InputCheck.isNumber; getIntDigitNumber later parses
                // the same text with int.Parse.
                if (InputCheck.isNumber(InputCheck.getDefinitionValue(temp, ELEMENT_NUMBER)) == false)
                {
                    FormeGovException ex = new FormeGovException(1, "単項目チェックの内容に誤りがあります。", 385, "checkIntDigitDefinition");
                    throw ex;
                }
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            }

        }

        /// <summary>
        /// 小数のルール情報が整合しているかどうかチェックします。
        /// </summary>
        /// <param name="definition">数値要素のルール情報</param>
        /// <exception cref="FormeGovException">定義情報の誤りを検出した場合</exception>
        private void checkDecimalDigitDefinition(Hashtable definition)
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            try
            {
                // Same rules as checkIntDigitDefinition, applied to the first decimalDigit entry:
                // a Hashtable, a single number entry, exactly one of equal and within flagged, and
                // a number that passes InputCheck.isNumber.
                System.Collections.ArrayList list = (ArrayList)definition[ELEMENT_DECIMALDIGIT];
                Hashtable temp = null;
                try
                {
                    temp = (Hashtable)list[0];
                }
                catch (InvalidCastException)
                {
                    FormeGovException ex = new FormeGovException(2, "単項目チェックの内容に期待した要素が存在しません。", 441, "checkDecimalDigitDefinition");
                    throw ex;
                }
                if (temp.ContainsKey(ELEMENT_NUMBER) == false)
                {
                    FormeGovException ex = new FormeGovException(2, "単項目チェックの内容に期待した要素が存在しません。", 446, "checkDecimalDigitDefinition");
                    throw ex;
                }
                if (((ArrayList)temp[ELEMENT_NUMBER]).Count > 1)
                {
                    FormeGovException ex = new FormeGovException(1, "単項目チェックの内容に誤りがあります。", 452, "checkDecimalDigitDefinition");
                    throw ex;
                }
                bool emptyEqual = InputCheck.hasEmptyElement(temp, ELEMENT_EQUAL);
                bool emptyWithin = InputCheck.hasEmptyElement(temp, ELEMENT_WITHIN);

                // As for intDigit, both equal and within flagged, or neither, is rejected.
                if (emptyEqual & emptyWithin)
                {
                    FormeGovException ex = new FormeGovException(1, "単項目チェックの内容に誤りがあります。", 459, "checkDecimalDigitDefinition");
                    throw ex;
                }
                else if (emptyEqual == false && emptyWithin == false)
                {
                    FormeGovException ex = new FormeGovException(2, "単項目チェックの内容に期待した要素が存在しません。", 463, "checkDecimalDigitDefinition");
                    throw ex;
                }
                if (InputCheck.isNumber(InputCheck.getDefinitionValue(temp, ELEMENT_NUMBER)) == false)
                {
                    FormeGovException ex = new FormeGovException(1, "単項目チェックの内容に誤りがあります。", 468, "checkDecimalDigitDefinition");
                    throw ex;
                }
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 特殊値のルール情報が整合しているかどうかチェックします。
        /// </summary>
        /// <param name="definition">数値要素のルール情報</param>
        /// <exception cref="FormeGovException">定義情報の誤りを検出した場合</exception>
        private void checkPointDefinition(Hashtable definition)
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            try
            {
                // Validates every point entry in list order while carrying state from earlier
                // entries, then compares the moreThan and lessThan values once the loop ends.
                System.Collections.ArrayList list = (ArrayList)definition[ELEMENT_POINT];
                int count = list.Count;
                // existEqual marks an earlier rule flagged equal with neither bound, and
                // existEPoint marks any earlier rule flagged equal. emptyMoreThan and
                // emptyLessThan mark an earlier moreThan or lessThan rule.
                bool existEqual = false;
                bool existEPoint = false;
                bool emptyMoreThan = false;
                bool emptyLessThan = false;
                // Hold the value of the moreThan and lessThan rules; the defaults of 0 are
                // compared only when both flags are set.
                double moreThan = 0;
                double lessThan = 0;

                // An empty point list skips the loop and leaves isOutOfRange false.
                for (int i = 0; i < count; i++)
                {
                    Hashtable temp = null;
                    try
                    {
                        temp = (Hashtable)list[i];
                    }
                    catch (InvalidCastException)
                    {
                        FormeGovException ex = new FormeGovException(2, "単項目チェックの内容に期待した要素が存在しません。", 552, "checkPointDefinition");
                        throw ex;
                    }
                    // Each rule needs a value element with a single entry.
                    if (temp.ContainsKey(ELEMENT_VALUE) == false)
                    {
                        FormeGovException ex = new FormeGovException(2, "単項目チェックの内容に期待した要素が存在しません。", 557, "checkPointDefinition");
                        throw ex;
                    }
                    if (((ArrayList)temp[ELEMENT_VALUE]).Count > 1)
                    {
                        FormeGovException ex = new FormeGovException(1, "単項目チェックの内容に誤りがあります。", 563, "checkPointDefinition");
                        throw ex;
                    }
                    bool emptyEqual = InputCheck.hasEmptyElement(temp, ELEMENT_EQUAL);
                    bool emptyIMoreThan = InputCheck.hasEmptyElement(temp, ELEMENT_MORETHAN);
                    bool emptyILessThan = InputCheck.hasEmptyElement(temp, ELEMENT_LESSTHAN);

                    // A rule may not be flagged with both moreThan and lessThan, and must be
                    // flagged with at least one of equal, moreThan and lessThan; equal may
                    // accompany either bound.
                    if (emptyIMoreThan & emptyILessThan)
                    {
                        FormeGovException ex = new FormeGovException(1, "単項目チェックの内容に誤りがあります。", 571, "checkPointDefinition");
                        throw ex;
                    }
                    else if (emptyEqual == false && emptyIMoreThan == false && emptyILessThan == false)
                    {
                        FormeGovException ex = new FormeGovException(2, "単項目チェックの内容に期待した要素が存在しません。", 575, "checkPointDefinition");
                        throw ex;
                    }

                    string indefinValue = InputCheck.getDefinitionValue(temp, ELEMENT_VALUE);

                    if (InputCheck.isDigit(indefinValue) == false)
                    {
                        FormeGovException ex = new FormeGovException(1, "単項目チェックの内容に誤りがあります。", 580, "checkPointDefinition");
                        throw ex;
                    }

                    // 指定チェック
                    if ((existEqual | emptyMoreThan | emptyLessThan) & emptyEqual)
                    {
                        if (emptyIMoreThan == false && emptyILessThan == false)
                        {
                            FormeGovException ex = new FormeGovException(1, "単項目チェックの内容に誤りがあります。", 585, "checkPointDefinition");
                            throw ex;
                        }
                    }
                    // At most one moreThan rule and at most one lessThan rule are allowed across
                    // the list.
                    if (emptyMoreThan & emptyIMoreThan)
                    {
                        FormeGovException ex = new FormeGovException(1, "単項目チェックの内容に誤りがあります。", 589, "checkPointDefinition");
                        throw ex;
                    }
                    // No bounded rule may follow an equal-only rule. Together with the check
                    // above, an equal-only rule must be the only point entry.
                    if (existEqual && (emptyIMoreThan | emptyILessThan))
                    {
                        FormeGovException ex = new FormeGovException(1, "単項目チェックの内容に誤りがあります。", 593, "checkPointDefinition");
                        throw ex;
                    }
                    if (emptyLessThan & emptyILessThan)
                    {
                        FormeGovException ex = new FormeGovException(1, "単項目チェックの内容に誤りがあります。", 597, "checkPointDefinition");
                        throw ex;
                    }
                    // The state is updated only after every check on this entry has passed, so
                    // each check above compares against earlier entries alone.
                    if (emptyEqual && emptyIMoreThan == false && emptyILessThan == false)
                    {
                        existEqual = true;
                    }
                    if (emptyEqual)
                    {
                        existEPoint = true;
                    }
                    if (emptyIMoreThan)
                    {
                        emptyMoreThan = true;
                        // The converted value is kept for the comparison after the loop.
                        moreThan = Convert.ToDouble(indefinValue);
                    }
                    if (emptyILessThan)
                    {
                        emptyLessThan = true;
                        lessThan = Convert.ToDouble(indefinValue);
                    }
                }

                // With both bounds present, equal values are rejected when any rule was flagged
                // equal; otherwise a moreThan value not below the lessThan value sets
                // isOutOfRange.
                if (emptyMoreThan & emptyLessThan)
                {
                    if (moreThan.CompareTo(lessThan) == 0)
                    {
                        if (existEPoint)
                        {
                            FormeGovException ex = new FormeGovException(1, "単項目チェックの内容に誤りがあります。", 620, "checkPointDefinition");
                            throw ex;
                        }
                    }
                    // For example, moreThan 10 with lessThan 5 sets the flag, and 5 with 5 and no
                    // equal flag sets it too; 3 with 8 leaves it false.
                    if (moreThan.CompareTo(lessThan) >= 0)
                    {
                        this.isOutOfRange = true;
                    }
                }
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 整数のルール数値を取得します。
        /// </summary>
        /// <exception cref="FormeGovException">定義情報の誤りを検出した場合</exception>
        /// <returns>整数のルール数値</returns>
        internal virtual int getIntDigitNumber()
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            try
            {
                // Walks intDigit entry 0 to its number list without a presence check, so call it
                // only when hasIntDigit() is true.
                ArrayList arr = ((ArrayList)((Hashtable)((ArrayList)this.definition[ELEMENT_INTDIGIT])[0])[ELEMENT_NUMBER]);
                // int.Parse throws FormatException or OverflowException if the stored text is not
                // a valid Int32.
                int num = int.Parse(InputCheck.getValue(arr));
                return num;
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 整数のルールの型が等号か否かを取得します。
        ///false => 範囲
        /// </summary>
        /// <fvalue>true : equal / false : within</fvalue>
        internal virtual bool isIntDigitTypeEqual()
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            try
            {
                // Decided by ContainsKey on the equal key of intDigit entry 0, not by the
                // InputCheck.hasEmptyElement test used during validation.
                return ((Hashtable)((ArrayList)this.definition[ELEMENT_INTDIGIT])[0]).ContainsKey(ELEMENT_EQUAL);
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 小数のルール数値を取得します。
        /// </summary>
        /// <exception cref="FormeGovException">定義情報の誤りを検出した場合</exception>
        /// <returns>小数のルール数値</returns>
        internal virtual int getDecimalDigitNumber()
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            try
            {
                // Same path as getIntDigitNumber, under decimalDigit; it requires
                // hasDecimalDigit() to be true.
                int num = int.Parse(InputCheck.getValue(((ArrayList)((Hashtable)((ArrayList)this.definition[ELEMENT_DECIMALDIGIT])[0])[ELEMENT_NUMBER])));
                return num;
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 小数のルールの型が等号か否かを取得します。
        /// false => 範囲
        /// </summary>
        /// <fvalue>true : equal / false : within</fvalue>
        internal virtual bool isDecimalDigitTypeEqual()
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            try
            {
                // Uses the same ContainsKey test as isIntDigitTypeEqual, on decimalDigit entry 0.
                return ((Hashtable)((ArrayList)this.definition[ELEMENT_DECIMALDIGIT])[0]).ContainsKey(ELEMENT_EQUAL);
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 特殊値のルールの個数を取得します。
        /// </summary>
        /// <returns>ルール数</returns>
        internal virtual int getPointSize()
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            try
            {
                // Requires hasPoint() to be true; the count covers every point entry that
                // validation accepted.
                return ((ArrayList)this.definition[ELEMENT_POINT]).Count;
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 特殊値のルールの値を取得します。
        /// </summary>
        /// <param name="index">何番目のルールの値を取得するか</param>
        /// <returns>ルールの値</returns>
        internal virtual string getPointValue(int index)
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            try
            {
                // index runs from 0 to getPointSize() - 1; the value's single entry comes back as
                // text from InputCheck.getValue.
                return InputCheck.getValue(((ArrayList)((Hashtable)((ArrayList)this.definition[ELEMENT_POINT])[index])[ELEMENT_VALUE]));
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 特殊値のルールの種類を取得する
        /// </summary>
        /// <returns>モード</returns>
        internal virtual int getPointType(int index)
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            try
            {
                // Classification uses ContainsKey, and moreThan is tested before lessThan. For
                // example, equal with lessThan gives TYPE_LESSTHAN (1), and lessThan alone gives
                // TYPE_SHORT (4).
                Hashtable point = (Hashtable)((ArrayList)this.definition[ELEMENT_POINT])[index];
                bool existEqual = point.ContainsKey(ELEMENT_EQUAL);
                bool existMoreThan = point.ContainsKey(ELEMENT_MORETHAN);
                bool existLessThan = point.ContainsKey(ELEMENT_LESSTHAN);
                // -1 remains when none of the equal, moreThan and lessThan keys is present.
                int type = -1;

                if (existEqual)
                {
                    if (existMoreThan)
                    {
                        type = TYPE_MORETHAN;
                    }
                    else if (existLessThan)
                    {
                        type = TYPE_LESSTHAN;
                    }
                    else
                    {
                        type = TYPE_EQUAL;
                    }
                }
                else if (existMoreThan)
                {
                    type = TYPE_OVER;
                }
                else if (existLessThan)
                {
                    type = TYPE_SHORT;
                }

                return type;
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 範囲外の不正値かを取得する
        /// </summary>
        /// <returns>true:チェック対象</returns>
        internal virtual bool isPointOutOfRange()
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            try
            {
                // False unless checkPointDefinition found both bounds with the moreThan value not
                // below the lessThan value.
                return this.isOutOfRange;
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            }
        }
    }
}
