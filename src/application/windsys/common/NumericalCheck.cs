/*
 * Validates one numeric input string against rules parsed by NumericalDefinition and reports input
 * problems as error code strings. check first requires InputCheck.isDigit to accept the value, and
 * stops there if it does not. Otherwise it runs, in order, whichever integer-digit, decimal-digit
 * and range checks the definition enables, and gathers their codes. Range checking has two modes:
 * within-range applies each configured bound on its own, while out-of-range combines the first two
 * bounds and rejects only values caught between them. A null result means every enabled check
 * passed.
 */
using System;
using System.Collections;

namespace zentaLio.application.windsys.common
{
    /// <summary>
    /// 数値チェックの機能を表現するクラス
    /// </summary>
    internal class NumericalCheck
    {
        /// <summary>
        /// エラーコード：半角数字でないエラー
        /// </summary>
        private const String NOT_HARFNUMBER = "0280";

        /// <summary>
        /// エラーコード：整数桁数が満たないエラー
        /// </summary>
        private const String UNEQUAL_INTDIGIT = "0400";

        /// <summary>
        /// エラーコード：整数桁数を超えるエラー
        /// </summary>
        private const String OVER_INTDIGIT = "0401";

        /// <summary>
        /// エラーコード：小数桁数が満たないエラー
        /// </summary>
        private const String UNEQUAL_DECIMALDIGIT = "0410";

        /// <summary>
        /// エラーコード：小数桁数を超えるエラー
        /// </summary>
        private const String OVER_DECIMALDIGIT = "0411";

        /// <summary>
        /// エラーコード：範囲チェック１が下限の指定エラー
        /// </summary>
        private const String OVER_POINT = "0420";

        /// <summary>
        /// エラーコード：範囲チェック１が上限の指定エラー
        /// </summary>
        private const String SHORT_POINT = "0421";

        /// <summary>
        /// エラーコード：指定した値の不一致エラー
        /// </summary>
        private const String UNEQUAL_POINT = "0422";

        /// <summary>
        /// エラーコード：M円以上の大きさであるエラー
        /// </summary>
        private const String MORE_POINT = "0423";

        /// <summary>
        /// エラーコード：N円以下の大きさであるエラー
        /// </summary>
        private const String LESS_POINT = "0424";

        /// <summary>
        /// 数値チェック情報
        /// </summary>
        private readonly NumericalDefinition definition;

        /// <summary>
        /// 数値チェック定義ファイルの定義情報から、<see cref="NumericalCheck"/>クラスのインスタンスを
        /// 初期化する。
        /// </summary>
        /// <param name="definition">数値チェック定義ファイルの定義情報</param>
        /// <exception cref="FormeGovException">数値チェック定義ファイルの定義に誤りがある場合</exception>
        public NumericalCheck(Hashtable definition)
        {
            // All parsing and validation of the rule table happens in NumericalDefinition; this
            // class only keeps the result and reads it inside check.
            this.definition = new NumericalDefinition(definition);
        }

        /// <summary>
        /// 数値チェックを利用して入力値が正当であるかチェックする。数値チェックを満たさないとき、
        /// 満たさない条件を文字列の配列で返す。すべての条件を満たすとき、nullを返す。
        /// </summary>
        /// <param name="target">入力値</param>
        /// <returns>数値チェックを満たす場合、<c>null</c>；それ以外、要求整数桁数、小数桁数、
        ///  大小から外れた値かどうかを表す文字列配列。</returns>
        /// <exception cref="FormeGovException">数値チェック定義ファイルの定義に誤りがあった場合</exception>
        public virtual String[] check(String target)
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            try
            {
                String[] result = null;
                // The digit test short-circuits. When InputCheck.isDigit rejects the value, the
                // result is NOT_HARFNUMBER alone, and no digit-count or range check runs.
                String error = checkDigit(target);
                // 入力値に、半角数字以外の文字が存在するとき、それだけを返す
                if (error != null)
                {
                    result = new String[1];
                    result[0] = error;
                }
                else
                {
                    // Codes are collected in a fixed order: integer digits, then decimal digits,
                    // then range codes. One value can produce several codes, for example
                    // OVER_INTDIGIT followed by OVER_DECIMALDIGIT.
                    ArrayList resultArrayList = new ArrayList();
                    if (definition.hasIntDigit()) // 整数桁数の要素が存在するとき
                    {
                        error = checkIntDigit(target);
                        if (error != null)
                        {
                            resultArrayList.Add(error);
                        }
                    }
                    if (definition.hasDecimalDigit()) // 小数桁数の要素が存在するとき
                    {
                        error = checkDecimalDigit(target);
                        if (error != null)
                        {
                            resultArrayList.Add(error);
                        }
                    }
                    if (definition.hasPoint()) // 範囲チェック１の要素が存在するとき
                    {
                        String[] pointErrors = checkPoint(target);
                        if (pointErrors != null)
                        {
                            for (int i = 0; i < pointErrors.Length; i++)
                            {
                                resultArrayList.Add(pointErrors[i]);
                            }
                        }
                    }
                    if (resultArrayList.Count != 0) // エラーが発生しているとき
                    {
                        // A null result, rather than an empty array, signals success. The same
                        // holds when no check is configured at all.
                        result = new String[resultArrayList.Count];
                        resultArrayList.CopyTo(result, 0);
                    }
                }
                return result;
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 入力値に、半角数字以外の文字が含まれているか否かを判定する
        /// </summary>
        /// <param name="value">入力値</param>
        /// <returns>入力値に、半角数字以外の文字が含まれている場合、<see cref="NOT_HARFNUMBER"/>；
        /// それ以外、<c>null</c>。</returns>
        private String checkDigit(String value)
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            try
            {
                String result = null;
                if (!InputCheck.isDigit(value))
                {
                    result = NOT_HARFNUMBER;
                }
                return result;
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 入力値に、整数桁数が要求値と一致しているか否かを判定する
        /// </summary>
        /// <param name="value">入力値</param>
        /// <returns>入力値に、整数桁数が要求値と一致していない場合、
        ///<see cref="UNEQUAL_INTDIGIT"/>または<see cref="OVER_INTDIGIT"/>；それ以外、<c>null</c>。</returns>
        private String checkIntDigit(String value)
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            try
            {
                String result = null;
                int num = definition.getIntDigitNumber();
                decimal numValue;

                // A value that does not parse as a decimal under the current culture gives
                // UNEQUAL_INTDIGIT, in both equal and upper-bound modes.
                if (!decimal.TryParse(value, out numValue))
                {
                    return UNEQUAL_INTDIGIT;
                }

                // 数値データの場合、整数桁のみを抽出し処理を行う
                String valueStr = Math.Abs(numValue).
                    ToString(System.Globalization.CultureInfo.InvariantCulture);
                // The integer digit count is the separator's position in the invariant-culture
                // text of the absolute value, so the sign and leading zeros are not counted.
                // Example: "00123.45" parses to 123.45 and becomes "123.45", giving a count of 3;
                // "0.5" gives 1.
                int labelPos = valueStr.IndexOf(
                    System.Globalization.CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator);
                // With no separator, the whole text is integer digits, so "4500" gives 4.
                if (labelPos == -1)
                {
                    labelPos = valueStr.Length;
                }
                if (definition.isIntDigitTypeEqual()) // 整数桁数型が等しいチェック型であるとき
                {
                    // Equal mode: the count must match exactly. With 3 required, "12" (2) and
                    // "1234" (4) both give UNEQUAL_INTDIGIT.
                    if (num != labelPos)
                    {
                        result = UNEQUAL_INTDIGIT;
                    }
                }
                else // 整数桁数型が上限チェック型であるとき
                {
                    // Upper-bound mode: fewer digits are fine. With 3 allowed, "1234" gives 4 > 3
                    // and OVER_INTDIGIT, while "12" passes.
                    if (num < labelPos)
                    {
                        result = OVER_INTDIGIT;
                    }
                }
                return result;
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 入力値に、小数桁数が要求値と一致しているか否かを判定する
        /// </summary>
        /// <param name="value">入力値</param>
        /// <returns>入力値に、小数桁数が要求値と一致していない場合、
        ///<see cref="UNEQUAL_DECIMALDIGIT"/>または<see cref="OVER_DECIMALDIGIT"/>；
        /// それ以外、<c>null</c>。</returns>
        private String checkDecimalDigit(String value)
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            try
            {
                String result = null;
                int num = definition.getDecimalDigitNumber();
                // Decimal places are counted on the raw input text, not on a parsed number, so
                // trailing zeros count: "1.50" gives 2. Everything after the first '.' is counted,
                // and a value with no '.' gives 0.
                int point = value.IndexOf('.');
                int kenzen = 0;
                if (point != -1)
                {
                    kenzen = value.Substring(point + 1).Length;
                }
                if (definition.isDecimalDigitTypeEqual()) // 小数桁数型が等しいチェック型であるとき
                {
                    // Equal mode with 2 required: "3.1" (1) and "3" (0) both give
                    // UNEQUAL_DECIMALDIGIT.
                    if (num != kenzen)
                    {
                        result = UNEQUAL_DECIMALDIGIT;
                    }
                }
                else // 小数桁数型が上限チェック型であるとき
                {
                    // Upper-bound mode with 2 allowed: "3.125" (3) gives OVER_DECIMALDIGIT, and
                    // "3" passes.
                    if (num < kenzen)
                    {
                        result = OVER_DECIMALDIGIT;
                    }
                }
                return result;
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 入力値に、値が指定した範囲を満たさない值が存在するか否かを判定する
        /// </summary>
        /// <param name="value">入力値</param>
        /// <returns>入力値に、値が指定した範囲を満たさない值の文字列を格納した配列；
        /// それ以外、<c>null</c>。</returns>
        private String[] checkPoint(String value)
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            try
            {
                ArrayList result = null;
                // The definition chooses the mode. Out-of-range rejects values lying between the
                // first two bounds; within-range tests each bound separately.
                if (definition.isPointOutOfRange())
                {
                    result = checkPointOutOfRange(value);
                }
                else
                {
                    result = checkPointWithinRange(value);
                }
                String[] resultStr = null;
                // An empty list becomes null, matching the null-means-success rule used by check.
                if (result.Count != 0)
                {
                    resultStr = new String[result.Count];
                    result.CopyTo(resultStr, 0);
                }
                return resultStr;
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 値が指定した範囲内になっているかを確認するチェック。
        /// </summary>
        /// <param name="target">入力値</param>
        /// <returns>範囲内で値が不一致であった場合、入力値が範囲外の値になっているエラー内容を格納したリスト；
        /// それ以外、空のリスト</returns>
        private ArrayList checkPointWithinRange(String target)
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            try
            {
                ArrayList errors = new ArrayList();
                int n;
                // 数値以外はここでエラー
                if (!decimal.TryParse(target, out decimal check))
                {
                    // A value that is not a decimal number gets UNEQUAL_POINT alone, and no bound
                    // is evaluated.
                    errors.Add(UNEQUAL_POINT);
                    return errors;
                }

                int pointSize = definition.getPointSize();
                for (n = 0; n < pointSize; n++)
                {
                    int type = definition.getPointType(n);
                    // Bound values arrive from the definition as text and are parsed with
                    // decimal.Parse. That call throws on unparseable text instead of adding an
                    // error code.
                    decimal pointDecimal = decimal.Parse(definition.getPointValue(n));
                    // Type 0 is a lower bound the value may equal: 9 against 10 gives SHORT_POINT,
                    // and 10 passes.
                    if (type == 0)
                    {
                        if (check.CompareTo(pointDecimal) < 0)
                        {
                            errors.Add(SHORT_POINT);
                        }
                    }
                    else if (type == 1)
                    {
                        // Type 1 is an inclusive upper bound: 21 against 20 gives OVER_POINT.
                        if (check.CompareTo(pointDecimal) > 0)
                        {
                            errors.Add(OVER_POINT);
                        }
                    }
                    else if (type == 2)
                    {
                        // Type 2 demands equality. Decimal comparison ignores scale, so 10.0
                        // equals 10.
                        if (check.CompareTo(pointDecimal) != 0)
                        {
                            errors.Add(UNEQUAL_POINT);
                        }
                    }
                    else if (type == 3)
                    {
                        // Type 3 is an exclusive lower bound: the value must be greater, so 10
                        // against 10 gives LESS_POINT.
                        if (check.CompareTo(pointDecimal) <= 0)
                        {
                            errors.Add(LESS_POINT);
                        }
                    }
                    else if (type == 4)
                    {
                        // Type 4 is an exclusive upper bound: 20 against 20 gives MORE_POINT.
                        // Other type numbers add nothing, and since each bound is tested
                        // separately, one value can collect several codes.
                        if (check.CompareTo(pointDecimal) >= 0)
                        {
                            errors.Add(MORE_POINT);
                        }
                    }
                }
                return errors;
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 値が指定した範囲外になっていないかを確認するチェック。
        /// </summary>
        /// <param name="target">入力値</param>
        /// <returns>範囲内で値が不一致であった場合、入力値が範囲外の値になっているエラー内容を格納したリスト；
        /// それ以外、空のリスト</returns>
        private ArrayList checkPointOutOfRange(String target)
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            try
            {
                ArrayList errors = new ArrayList();
                int type1, type2;
                // 数値以外はここでエラー
                if (!decimal.TryParse(target, out decimal check))
                {
                    // As in within-range mode, a value that is not a decimal number gets
                    // UNEQUAL_POINT and the bounds are skipped.
                    errors.Add(UNEQUAL_POINT);
                    return errors;
                }

                // Only the first two bounds are read, and they are treated as a pair.
                type1 = definition.getPointType(0);
                type2 = definition.getPointType(1);
                String point1 = definition.getPointValue(0);
                String point2 = definition.getPointValue(1);
                decimal pointDecimal1 = decimal.Parse(point1);
                decimal pointDecimal2 = decimal.Parse(point2);
                // 下限 over 上限
                if (type1 == 0)
                {
                    // Type 0 then type 1 describes two allowed regions: at or above the first
                    // value, or at or below the second. UNEQUAL_POINT is added only when both
                    // comparisons hold. Example with 100 and 10: 50 is below 100 and above 10, so
                    // it fails, while 5 and 150 pass.
                    if (type2 == 1)
                    {
                        if ((check.CompareTo(pointDecimal1) < 0) && (check.CompareTo(pointDecimal2) > 0))
                        {
                            errors.Add(UNEQUAL_POINT);
                        }
                    }
                    else if (type2 == 4)
                    {
                        // Type 4 as the second bound makes the lower region exclusive. With 100
                        // and 10, the value 10 itself now fails.
                        if ((check.CompareTo(pointDecimal1) < 0) && (check.CompareTo(pointDecimal2) >= 0))
                        {
                            errors.Add(UNEQUAL_POINT);
                        }
                    }
                }
                // 下限以下 上限のとき
                else if (type1 == 3)
                {
                    if (type2 == 1)
                    {
                        // Type 3 first makes the upper region exclusive. With 100 and 10, exactly
                        // 100 now fails.
                        if ((check.CompareTo(pointDecimal1) <= 0) && (check.CompareTo(pointDecimal2) > 0))
                        {
                            errors.Add(UNEQUAL_POINT);
                        }
                    }
                    else if (type2 == 4)
                    {
                        if ((check.CompareTo(pointDecimal1) <= 0) && (check.CompareTo(pointDecimal2) >= 0))
                        {
                            errors.Add(UNEQUAL_POINT);
                        }
                    }
                }
                else if (type1 == 1)
                {
                    // Type 1 first and type 0 second reverses the roles. With 10 and 100, 50 is
                    // above 10 and below 100, so it fails, while 5 and 150 pass.
                    if (type2 == 0)
                    {
                        if ((check.CompareTo(pointDecimal1) > 0) && (check.CompareTo(pointDecimal2) < 0))
                        {
                            errors.Add(UNEQUAL_POINT);
                        }
                    }
                    else if (type2 == 3)
                    {
                        // Type 3 second excludes the second value from its region. With 10 and
                        // 100, exactly 100 fails.
                        if ((check.CompareTo(pointDecimal1) > 0) && (check.CompareTo(pointDecimal2) <= 0))
                        {
                            errors.Add(UNEQUAL_POINT);
                        }
                    }
                }
                // 上限以上 上限
                else if (type1 == 4)
                {
                    if (type2 == 0)
                    {
                        // Type 4 first excludes the first value. With 10 and 100, exactly 10 fails
                        // because it is at or above 10 and below 100.
                        if ((check.CompareTo(pointDecimal1) >= 0) && (check.CompareTo(pointDecimal2) < 0))
                        {
                            errors.Add(UNEQUAL_POINT);
                        }
                    }
                    else if (type2 == 3)
                    {
                        // With types 4 and 3, both end values fail. With 10 and 100, every value
                        // from 10 through 100 gets UNEQUAL_POINT.
                        if ((check.CompareTo(pointDecimal1) >= 0) && (check.CompareTo(pointDecimal2) <= 0))
                        {
                            errors.Add(UNEQUAL_POINT);
                        }
                    }
                }
                // Type pairs not handled above, such as one using type 2, produce no error in this
                // mode.
                return errors;
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }
    }
}
