/*
 * Classifies the date part of a single-item check definition into one of eight layout types.
 * isCheck is a static probe: it looks inside the first inputData entry for a date element and
 * rejects more than one. The constructor takes the map that holds the date element and passes its
 * first entry to checkDefinition. checkDefinition records which of era, year, month, day, nendo
 * and yyyymmdd are present as empty elements and stores the matching TYPE_ constant, which getType
 * then returns. Any other combination ends in a FormeGovException.
 */
namespace zentaLio.application.windsys.common {
    /// <summary> 単項目チェック拡張項目定義情報の年月日型定義情報クラスです。 </summary>
    internal class DateDefinition {
        #region 定数
        /// <summary> 日付要素 </summary>
        internal const string ELEMENT_DATE = "date";
        /// <summary> 元号要素 </summary>
        private const string ELEMENT_ERA = "era";
        /// <summary> 年要素 </summary>
        private const string ELEMENT_YEAR = "year";
        /// <summary> 月要素 </summary>
        private const string ELEMENT_MONTH = "month";
        /// <summary> 日要素 </summary>
        private const string ELEMENT_DAY = "day";
        /// <summary> 年度要素 </summary>
        private const string ELEMENT_NENDO = "nendo";
        /// <summary> 年月日要素 </summary>
        private const string ELEMENT_YYYYMMDD = "yyyymmdd";
        /// <summary> 型：元号＋年 </summary>
        internal const int TYPE_ERA_YEAR = 0;
        /// <summary> 型：元号＋年＋月 </summary>
        internal const int TYPE_ERA_YEAR_MONTH = 1;
        /// <summary> 型：元号＋年＋月＋日 </summary>
        internal const int TYPE_ERA_YEAR_MONTH_DAY = 2;
        /// <summary> 型：元号＋年度 </summary>
        internal const int TYPE_ERA_FISCALYEAR = 3;
        /// <summary> 型：元号＋年度＋月 </summary>
        internal const int TYPE_ERA_FISCALYEAR_MONTH = 4;
        /// <summary> 型：年＋月 </summary>
        internal const int TYPE_YEAR_MONTH = 5;
        /// <summary> 型：年＋月＋日 </summary>
        internal const int TYPE_YEAR_MONTH_DAY = 6;
        /// <summary> 型：年月日 </summary>
        internal const int TYPE_YYYYMMDD = 7;
        #endregion
        
        #region 変数
        /// <summary> 型 </summary>
        private int type = -1;  // default value
        #endregion
        
        #region public メソッド
        /// <summary>
        /// インスタンスを初期化します。
        /// </summary>
        /// <param name="definition">単項目チェック拡張項目定義情報</param>
        /// <exception cref="FormeGovException">
        ///    単項目チェック拡張項目定義情報が規定外の場合。
        /// </exception>
        public DateDefinition(System.Collections.Hashtable definition) {
            // The date entry is a list as built by InputCheck.getMap; its first item is a
            // Hashtable only when the date element itself had child elements, such as
            // <date><era/><year/></date>.
            System.Collections.ArrayList date = (System.Collections.ArrayList)definition[ELEMENT_DATE];
            System.Collections.Hashtable map = null;
            
            try{
                // An empty <date/> or a date holding only text is stored as an XmlNode rather than
                // a Hashtable, so this cast fails and is reported as a missing-elements error.
                map = (System.Collections.Hashtable)date[0];
            } catch (System.InvalidCastException){
                throw new FormeGovException(2, InputCheck.FAULT_CHECK_ELEMENTS, 100, ".ctor");
            }
            
            // チェック開始
            this.checkDefinition(map);
        }
        
        /// <summary>
        /// 年月日項目であるか判定します。
        /// </summary>
        /// <param name="definition">単項目チェック拡張項目定義情報</param>
        /// <returns>
        ///    true：年月日型項目
        ///    false：年月日型以外項目
        /// </returns>
        /// <exception cref="FormeGovException">
        ///    単項目チェック拡張項目定義情報が規定外の場合。
        /// </exception>
        public static bool isCheck(System.Collections.Hashtable definition) {
            FormeGovLogger.writeStartMessage(typeof(DateDefinition).Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            try{
                bool retVal = false;
                // Only a definition that carries input-data settings can hold a date; otherwise
                // the result stays false without looking further.
                if (InputDataDefinition.isCheck(definition)) {
                    // Only the first inputData entry is searched for the date element.
                    System.Collections.Hashtable map = (System.Collections.Hashtable)((System.Collections.ArrayList)definition["inputData"])[0];
                    retVal = map.Contains(ELEMENT_DATE);
                    // A map entry holds one list item per same-named element, so a count above one
                    // means the date element was repeated; this is rejected rather than resolved
                    // by using the first one.
                    if (retVal && ((System.Collections.ArrayList)map[ELEMENT_DATE]).Count > 1) {
                        throw new FormeGovException(1, InputCheck.FAULT_CHECK_CONTENTS, 129, "isCheck");
                    }
                }
                return retVal;
            } finally {
                FormeGovLogger.writeEndMessage(typeof(DateDefinition).Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }
        #endregion

        #region private メソッド
        /// <summary>
        /// 単項目チェック拡張項目定義を検査します。
        /// </summary>
        /// <param name="definition">単項目チェック拡張項目定義情報</param>
        /// <exception cref="FormeGovException">
        ///    単項目チェック拡張項目定義情報が規定外の場合。
        /// </exception>
        private void checkDefinition(System.Collections.Hashtable definition){
            FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            try{
                // hasEmptyElement returns true only for an element that appears once and has no
                // content; a repeated element, or one with text or children, throws instead of
                // returning false.
                bool hasEra = InputCheck.hasEmptyElement(definition, ELEMENT_ERA);
                bool hasYear = InputCheck.hasEmptyElement(definition, ELEMENT_YEAR);
                bool hasMonth = InputCheck.hasEmptyElement(definition, ELEMENT_MONTH);
                bool hasDay = InputCheck.hasEmptyElement(definition, ELEMENT_DAY);
                bool hasNendo = InputCheck.hasEmptyElement(definition, ELEMENT_NENDO);
                bool hasYyyymmdd = InputCheck.hasEmptyElement(definition, ELEMENT_YYYYMMDD);
                
                // Each branch requires an exact set, with every unlisted element absent. For
                // example, era, year and month give TYPE_ERA_YEAR_MONTH (1), and adding day gives
                // TYPE_ERA_YEAR_MONTH_DAY (2). Era with nendo and day matches no branch and
                // throws.
                if(hasEra && hasYear && !hasMonth && !hasDay && !hasNendo && !hasYyyymmdd) {
                    this.type = TYPE_ERA_YEAR;
                } else if(hasEra && hasYear && hasMonth && !hasDay && !hasNendo && !hasYyyymmdd) {
                    this.type = TYPE_ERA_YEAR_MONTH;
                } else if(hasEra && hasYear && hasMonth && hasDay && !hasNendo && !hasYyyymmdd) {
                    this.type = TYPE_ERA_YEAR_MONTH_DAY;
                } else if(hasEra && hasNendo && !hasYear && !hasMonth && !hasDay && !hasYyyymmdd) {
                    this.type = TYPE_ERA_FISCALYEAR;
                } else if(hasEra && hasNendo && hasMonth && !hasYear && !hasDay && !hasYyyymmdd) {
                    this.type = TYPE_ERA_FISCALYEAR_MONTH;
                } else if(hasYear && hasMonth && !hasEra && !hasDay && !hasNendo && !hasYyyymmdd) {
                    this.type = TYPE_YEAR_MONTH;
                } else if(hasYear && hasMonth && hasDay && !hasEra && !hasNendo && !hasYyyymmdd) {
                    this.type = TYPE_YEAR_MONTH_DAY;
                } else if(hasYyyymmdd && !hasEra && !hasYear && !hasMonth && !hasDay && !hasNendo) {
                    this.type = TYPE_YYYYMMDD;
                } else {
                    throw new FormeGovException(1, InputCheck.FAULT_CHECK_CONTENTS, 240, "checkDefinition");
                }
            } finally {
                FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }
        
        /// <summary>
        /// 日付類の型情報を返します。
        /// </summary>
        /// <returns>日付類の型情報</returns>
        internal virtual int getType() {
            // After the constructor returns, this is one of the TYPE_ constants from 0 to 7,
            // because checkDefinition either assigns one or throws.
            return this.type;
        }
        #endregion
    }
}
