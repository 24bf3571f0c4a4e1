/*
 * Validates the date part of one input item given as an XmlNode and returns null when it is
 * acceptable, or an error-code string when it is not. check collects the recognized child elements
 * into a Hashtable through getMap, applies the omission rule, then dispatches on the definition's
 * integer type. Types 0 through 6 go through checkDate(Hashtable...), which tests the element
 * combination and calls one per-type checker; type 7 takes the whole value as a yyyy/M/d string.
 * The era checkers turn 元 into 1, limit digit counts, compare the era-relative year, month and day
 * against per-era start and end triples, and finish with DateTime.TryParseExact under the
 * invariant culture. The era-parallel flag captured in the constructor decides how far 平成 may run
 * and whether 令和 is accepted at all.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
namespace zentaLio.application.windsys.common
{
		/**
         * <p>Title: 申請書作成項目チェッククラス.</p>
         * <p>Description: date属性の項目チェックを行う。</p>
         *
         * @see infodeveloper.dtd
         */
		internal class DateCheck
		{
				/** 要素名 : era */
				private const string ELEMENT_ERA = "era";

				/** 要素名 : year */
				private const string ELEMENT_YEAR = "year";

				/** 要素名 : month */
				private const string ELEMENT_MONTH = "month";

				/** 要素名 : day */
				private const string ELEMENT_DAY = "day";

				/** 要素名 : nendo */
				private const string ELEMENT_FISCAL_YEAR = "nendo";

				/** 要素名 : 年号 */
				private const string ELEMENT_NENGO = "年号";

				/** 要素名 : 年 */
				private const string ELEMENT_NEN = "年";

				/** 要素名 : 月 */
				private const string ELEMENT_TSUKI = "月";

				/** 要素名 : 日 */
				private const string ELEMENT_NICHI = "日";

				/** 要素名 : 年度 */
				private const string ELEMENT_NENDO = "年度";

				/** 年号 : 明治 */
				private const string MEIJI = "明治";

				/** 年号 : 大正 */
				private const string TAISHO = "大正";

				/** 年号 : 昭和 */
				private const string SHOWA = "昭和";

				/** 年号 : 平成 */
				private const string HEISEI = "平成";

				/** 年号 : 令和 */
				private const string REIWA = "令和";

				/** 年号 : 元 */
				private const string GANNEN = "元";

				/** 計算用の年号の元年が変わる年 */
				private const int YEAR_MEIJI = 1867;
				/// <summary>
				/// Like YEAR_MEIJI, each offset is added to an era year by convertEraToAd to get
				/// the western year; for example 大正15 + 1911 = 1926 and 昭和64 + 1925 = 1989.
				/// </summary>
				private const int YEAR_TAISHO = 1911;
				private const int YEAR_SHOWA = 1925;
				private const int YEAR_HEISEI = 1988;
				/// <summary>
				/// 令和1 + 2018 = 2019; convertEraToAd applies this offset only when the flag is not
				/// "2".
				/// </summary>
				private const int YEAR_REIWA = 2018;

				// 明治
				private static readonly int[] START_MEIJI = { 1, 9, 8 };
				/// <summary>
				/// Each START_/END_ triple is {era year, month, day} and both ends are inclusive in
				/// isCorrectLimit; 明治 runs from year 1 month 9 day 8 through year 45 month 7 day
				/// 30.
				/// </summary>
				private static readonly int[] END_MEIJI = { 45, 7, 30 };
				// 大正
				private static readonly int[] START_TAISHO = { 1, 7, 30 };
				private static readonly int[] END_TAISHO = { 15, 12, 25 };
				// 昭和
				private static readonly int[] START_SHOWA = { 1, 12, 25 };
				/// <summary>
				/// 昭和 ends at year 64 month 1 day 7, so 昭和64 month 1 day 8 compares as 1 against
				/// this triple and is rejected.
				/// </summary>
				private static readonly int[] END_SHOWA = { 64, 1, 7 };
				// 平成
				private static readonly int[] START_HEISEI = { 1, 1, 8 };
				/// <summary>
				/// Used for 平成 only when the flag is "0"; with any other flag END_HEISEI_HEIKOU
				/// below lets 平成 continue up to year 99.
				/// </summary>
				private static readonly int[] END_HEISEI = { 31, 4, 30 };
				private static readonly int[] END_HEISEI_HEIKOU = { 99, 12, 31 };
				// 令和
				private static readonly int[] START_REIWA = { 1, 5, 1 };
				/// <summary>
				/// 令和 has no fixed end here; year 99 is also the largest value the two-character
				/// year check lets through.
				/// </summary>
				private static readonly int[] END_REIWA = { 99, 12, 31 };

				/// <summary>
				/// isCorrectLimitNendo reads these fiscal-year tables only at index 0, so a fiscal
				/// year is bounded by its year number alone; 明治 fiscal years 2 through 45 pass and
				/// 明治1 does not.
				/// </summary>
				private static readonly int[] START_MEIJI_NENDO = { 2, 4, 1 };
				private static readonly int[] END_MEIJI_NENDO = { 45, 3, 31 };
				private static readonly int[] START_TAISHO_NENDO = { 2, 4, 1 };
				private static readonly int[] END_TAISHO_NENDO = { 15, 3, 31 };
				private static readonly int[] START_SHOWA_NENDO = { 2, 4, 1 };
				/// <summary>
				/// 昭和 fiscal years stop at 63, so 昭和64 is rejected as a fiscal year even though it
				/// passes as a calendar year.
				/// </summary>
				private static readonly int[] END_SHOWA_NENDO = { 63, 3, 31 };
				private static readonly int[] START_HEISEI_NENDO = { 1, 4, 1 };
				private static readonly int[] END_HEISEI_NENDO = { 31, 3, 31 };
				/// <summary>
				/// Upper fiscal year for 平成 when the flag is not "0".
				/// </summary>
				private static readonly int[] END_HEISEI_NENDO_HEIKOU = { 99, 3, 31 };
				private static readonly int[] START_REIWA_NENDO = { 1, 4, 1 };
				private static readonly int[] END_REIWA_NENDO = { 99, 3, 31 };

				/** 明治5年12月3日から明治5年12月31日は無効日 */
				private static readonly int[] START_INVALID_MEIJI = { 5, 12, 3 };
				/// <summary>
				/// isCorrectLimit accepts a 明治 date only when it is strictly before
				/// START_INVALID_MEIJI or strictly after this triple.
				/// </summary>
				private static readonly int[] END_INVALID_MEIJI = { 5, 12, 31 };
				/** エラーコード : 不正な日付のAN0021 */
				private const string UNJUST_DATE = "0220";
				/** エラーコード : 数値以外のAN0022 */
				private const string NOT_NUMERICAL_VALUE = "0221";
				/** yyyy/M/dの正規表現 */
				private const string REGEX_YYYYMMDD = "^([0-9]{4}/[0-9]{1,2}/[0-9]{1,2})$";
				/** チェック用の西暦 */
				private const string JULIAN_CALENDAR_LEAPYEAR = "1900/2/29";
				/** DateTime.TryParseExactで使用する形式の1つ。月でチェックする場合に使用する。 */
				private const string MM = "%M";
				/** DateTime.TryParseExactで使用する形式の1つ。年と月でチェックする場合に使用する。 */
				private const string YYYYMM = "yyyy/M";
				/** DateTime.TryParseExactで使用する形式の1つ。年月日でチェックする場合に使用する。 */
				private const string YYYYMMDD = "yyyy/M/d";
				/// <summary>
				/// Built from the Hashtable given to the constructor; in the code shown only its
				/// getType() result is read, to choose the check.
				/// </summary>
				private readonly DateDefinition definition;
				//infodeveloper.datで定義される和暦元号のフラグ(0:令和のみ 1:平成と令和が平行している期間 2:平成)
				private readonly string eraParallelPeriodFlag = string.Empty;
				/** ERAPARALLELPERIODFLAG_TYPE に対するGov定義ファイルの設定値:令和のみ */
				private const string ERAPARALLELPERIODFLAG_REIWA = "0";
				/** ERAPARALLELPERIODFLAG_TYPE に対するGov定義ファイルの設定値:平行 */
				private const string ERAPARALLELPERIODFLAG_PARALLEL = "1";
				/** ERAPARALLELPERIODFLAG_TYPE に対するGov定義ファイルの設定値:平成のみ */
				private const string ERAPARALLELPERIODFLAG_HEISEI = "2";
				/**
                 * <p>date属性チェッククラスのコンストラクタ.</p>
                 * <p>項目定義のinfodeveloperにあるdefinitionブロックを使用する。引数が無い場合、及びnullが渡された場合は正しくチェックを行う事はできない。</p>
                 *
                 * @param definition 項目定義のinfodeveloperにあるdefinitionブロック
                 */
				public DateCheck(Hashtable definition)
				{
						// The raw Hashtable is not kept; later checks reach the definition only
						// through this wrapper.
						this.definition = new DateDefinition(definition);
						//infodeveloper.dat で定義された値
						//ClientApi.eraParallelPeriodFlag はstaticで環境変数を一度取得したら再取得しない
						//infodeveloperを入力した後に、環境変数を設定した場合、マッピング処理時に正しく取得できない
						//前提：実行時、infodeveloperは同じファイルを使用し、値が変更することはない
						if ((ClientApi.eraParallelPeriodFlag == null) || (ClientApi.eraParallelPeriodFlag.Equals(string.Empty)))
						{
								// A null or empty global flag falls back to "0", which caps 平成 at
								// END_HEISEI and accepts 令和.
								eraParallelPeriodFlag = ERAPARALLELPERIODFLAG_REIWA;
						}
						else
						{
								// The flag is read once here, so a change to
								// ClientApi.eraParallelPeriodFlag after construction does not
								// reach this instance.
								eraParallelPeriodFlag = ClientApi.eraParallelPeriodFlag;
						}
				}
				/**
                 * <p>項目チェックを行う。</p>
                 * <p>date属性の項目チェックを行う。</p>
                 * <p>mstファイルの入力項目がxmlとして渡される。</p>
                 *
                 * @param target 申請書作成項目ファイル(mst)の項目
                 * @param isOmitDisabled true：省略不可、false：省略可
                 * @return エラーコード
                 */
				public virtual string check(XmlNode target, bool isOmitDisabled)
				{
						// Each logged method pairs writeStartMessage with writeEndMessage in a
						// finally block, so the end message is written on every return and on an
						// exception.
						FormeGovLogger.writeStartMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
						try
						{
								// タグで指定されている値の取得
								Hashtable map = getMap(target);
								// getMap returns null for a repeated recognized element or for one
								// that contains child elements; both are reported as an invalid
								// date before any omission rule runs.
								if (map == null)
								{
										return UNJUST_DATE;
								}

								// value is what InputCheck.getValue reports for the whole node; it
								// decides the empty case here and is the date text itself for type
								// 7.
								string value = InputCheck.getValue(target);
								// [入力可否チェック]
								if ((isOmitDisabled))
								{
										// 省略を禁止する場合
										if ((map.Count == 0) && (value == null))
										{
												// No recognized child elements and a null value
												// count as not entered, so a required item returns
												// "0101".
												return "0101";
										}
								}
								else
								{
										// 省略を許可する場合
										if ((map.Count == 0) && (value == null))
										{
												// Optional and not entered: no error.
												return null;
										}
								}

								string errorCode = null;
								// 送信文書の型の値をint型に変換
								int type = definition.getType();

								// [値整合性チェック]
								// 和暦チェック
								// 西暦チェックを含む
								if (type != 7)
								{
										// Types other than 7 read child elements; if there are
										// none but value is set, isCorrectCombination fails inside
										// checkDate and the result is UNJUST_DATE.
										errorCode = checkDate(map, isOmitDisabled, type);
								}
								else
								{
										// 送信文書の型が西暦年月日(yyyy/M/d)の形式の場合
										if (map.Count == 0)
										{
												// Type 7 reads the date only from value, as one
												// yyyy/M/d string.
												errorCode = checkYYYYMMDD(value);
										}
										else
										{
												// Any recognized child element under a type-7 item
												// makes it an invalid date.
												errorCode = UNJUST_DATE;
										}
								}

								return errorCode;
						}
						finally
						{
								FormeGovLogger.writeEndMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
						}
				}
				/**
                 * <p>引数のXmlNodeにある要素を取得する</p>
                 *
                 * @param target 要素を持ったXmlNode
                 * @return 要素毎のキーバリューを持ったHashtable
                 */
				private Hashtable getMap(XmlNode target)
				{
						FormeGovLogger.writeStartMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
						try
						{
								// タグで指定されている値の取得
								Hashtable map = new Hashtable();
								// Only direct children are scanned; text and other non-element
								// nodes are skipped, and element names outside the ten recognized
								// ones are ignored.
								if (target.HasChildNodes)
								{
										XmlNodeList childNodes = target.ChildNodes;
										int childCount = childNodes.Count;
										for (int cnt = 0; cnt < childCount; cnt++)
										{
												XmlNode node = childNodes.Item(cnt);
												// 子要素が要素ノードの場合
												if (XmlNodeType.Element == node.NodeType)
												{
														string nodeName = node.Name;
														if (nodeName.Equals(ELEMENT_ERA) || nodeName.Equals(ELEMENT_YEAR) ||
															nodeName.Equals(ELEMENT_MONTH) || nodeName.Equals(ELEMENT_DAY) ||
															nodeName.Equals(ELEMENT_FISCAL_YEAR) || nodeName.Equals(ELEMENT_NENGO) ||
															nodeName.Equals(ELEMENT_NEN) || nodeName.Equals(ELEMENT_TSUKI) ||
															nodeName.Equals(ELEMENT_NICHI) || nodeName.Equals(ELEMENT_NENDO))
														{
																// A second element with the same recognized name
																// invalidates the whole item instead of overwriting
																// the first.
																if (map.Contains(nodeName))
																{
																		return null;
																}
																// 子要素に要素ノードがある場合
																if (hasChildElement(node))
																{
																		return null;
																}
																// The stored value may be null; the key still counts
																// in isCorrectCombination because Hashtable.Contains
																// tests keys, not values.
																map[nodeName] = InputCheck.getValue(node);
														}
												}
										}
								}
								return map;
						}
						finally
						{
								FormeGovLogger.writeEndMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
						}
				}
				/**
                 * <p>子要素に要素があればtrue、無ければfalseを返す</p>
                 *
                 * @param node 要素
                 * @return 子要素があればtrue、無ければfalse
                 */
				private bool hasChildElement(XmlNode node)
				{
						bool hasChildElement = false;
						// Stops at the first element child; text, comment and other node types do
						// not count.
						if (node.HasChildNodes)
						{
								XmlNodeList childNodes = node.ChildNodes;
								int childCount = childNodes.Count;
								for (int cnt = 0; cnt < childCount; cnt++)
								{
										XmlNode subNode = childNodes.Item(cnt);
										// 子要素が要素ノードの場合
										if (XmlNodeType.Element == subNode.NodeType)
										{
												hasChildElement = true;
												break;
										}
								}
						}
						return hasChildElement;
				}
				/**
                 * <p>和暦・西暦チェックを行う</p>
                 *
                 * @param target 要素毎の値を持ったHashtable
                 * @param isOmitDisabled true：省略不可、false：省略可
                 * @param type 定義ファイルに記述された日付の型
                 * @return エラーコード
                 */
				private string checkDate(Hashtable target, bool isOmitDisabled, int type)
				{
						FormeGovLogger.writeStartMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
						try
						{
								// 入力可能な要素の組合せチェック
								if (!isCorrectCombination(target, type))
								{
										// Fails when romaji and kanji element names are mixed, or
										// when a key the type requires is missing.
										return UNJUST_DATE;
								}

								// 要素の入力省略チェック
								// [入力可否チェック]
								string errorCode = checkOmitDisabled(target);
								// checkOmitDisabled reports an error only when every collected
								// value is null or empty; a partly filled item goes on, and its
								// null parts are turned down by the per-type checker.
								if (errorCode != null)
								{
										// 省略を禁止する場合
										if (isOmitDisabled)
										{
												return errorCode;
										}
										// 省略を許可する場合
										return null;
								}

								string era = null;
								string year = null;
								string month = null;
								string day = null;
								string nendo = null;
								// Romaji keys take priority: if era or year is present, the kanji
								// keys are not read. Types 5 and 6 have no era, so a romaji year
								// key alone selects this branch for them.
								if (target.Contains(ELEMENT_ERA) || target.Contains(ELEMENT_YEAR))
								{
										// 和暦
										era = (string)target[ELEMENT_ERA];
										year = (string)target[ELEMENT_YEAR];
										month = (string)target[ELEMENT_MONTH];
										day = (string)target[ELEMENT_DAY];
										nendo = (string)target[ELEMENT_FISCAL_YEAR];
								}
								// 和暦(漢字指定)
								else if (target.Contains(ELEMENT_NENGO) || target.Contains(ELEMENT_NEN))
								{
										// Reached only when no romaji era or year key exists;
										// isCorrectCombination has already ruled out any romaji
										// key at this point.
										era = (string)target[ELEMENT_NENGO];
										year = (string)target[ELEMENT_NEN];
										month = (string)target[ELEMENT_TSUKI];
										day = (string)target[ELEMENT_NICHI];
										nendo = (string)target[ELEMENT_NENDO];
								}
								// [値整合性チェック]
								string returnCode = null;
								// Types 0 to 2 are era with year, year-month and year-month-day; 3
								// and 4 are era with fiscal year, 4 adding a month; 5 and 6 are
								// western year-month and year-month-day.
								switch (type)
								{
								case 0:
										returnCode = checkEraYear(era, year);
										break;
								case 1:
										returnCode = checkEraYearMonth(era, year, month);
										break;
								case 2:
										returnCode = checkEraYearMonthDay(era, year, month, day);
										break;
								case 3:
										returnCode = checkEraNendo(era, nendo);
										break;
								case 4:
										returnCode = checkEraNendoMonth(era, month, nendo);
										break;
								case 5:
										returnCode = checkYearMonth(year, month);
										break;
								case 6:
										returnCode = checkYearMonthDay(year, month, day);
										break;
								default:
										returnCode = UNJUST_DATE;
										break;
								}
								return returnCode;
						}
						finally
						{
								FormeGovLogger.writeEndMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
						}
				}
				/**
                 * <p>mstファイルの入力項目の要素の組合せを確認する。</p>
                 * <p>和暦の要素は、年号・年・月・日(年月日の場合)もしくは、元号・年度・月(月度の場合</p>
                 * <p>西暦の要素は、年・月・日(年月日の場合)もしくは、年・月(年月の場合</p>
                 * <p>mstファイルの入力項目で上記以外の要素が入力されていないかチェックする。</p>
                 * <p>mstファイルの入力項目には、一つの項目で和暦・西暦の入力はできない。</p>
                 *
                 * @param target 要素毎の値を持ったHashtable
                 * @param type 定義ファイルに記述された日付の型
                 * @return 入力項目の要素の組合せがただしい場合はtrue、正しくない場合はfalseを返す
                 */
				private bool isCorrectCombination(Hashtable target, int type)
				{
						FormeGovLogger.writeStartMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
						try
						{
								bool value = false;

								// Each flag records key presence only; values, including null
								// ones, are not looked at here.
								bool era_YY_MM_DD = target.Contains(ELEMENT_ERA);
								bool year_YY_MM_DD = target.Contains(ELEMENT_YEAR);
								bool month_YY_MM_DD = target.Contains(ELEMENT_MONTH);
								bool day_YY_MM_DD = target.Contains(ELEMENT_DAY);
								bool nendo = target.Contains(ELEMENT_FISCAL_YEAR);
								bool era_KANJI = target.Contains(ELEMENT_NENGO);
								bool year_KANJI = target.Contains(ELEMENT_NEN);
								bool month_KANJI = target.Contains(ELEMENT_TSUKI);
								bool day_KANJI = target.Contains(ELEMENT_NICHI);
								bool nendo_KANJI = target.Contains(ELEMENT_NENDO);
								// Any romaji key together with any kanji key is rejected for every
								// type.
								if ((era_YY_MM_DD | year_YY_MM_DD | month_YY_MM_DD | day_YY_MM_DD | nendo) && (era_KANJI | year_KANJI | month_KANJI | day_KANJI | nendo_KANJI))
								{
										return value;
								}

								// Only the keys a type requires are tested; further keys of the
								// same family, such as a day under type 0, do not cause a failure.
								switch (type)
								{
								case 0:
										if ((era_YY_MM_DD && year_YY_MM_DD) || (era_KANJI && year_KANJI))
										{
												value = true;
										}
										break;
								case 1:
										if ((era_YY_MM_DD && year_YY_MM_DD && month_YY_MM_DD) || (era_KANJI && year_KANJI && month_KANJI))
										{
												value = true;
										}
										break;
								case 2:
										if ((era_YY_MM_DD && year_YY_MM_DD && month_YY_MM_DD && day_YY_MM_DD) || (era_KANJI && year_KANJI && month_KANJI && day_KANJI))
										{
												value = true;
										}
										break;
								// Fiscal-year types need era plus nendo, or 年号 plus 年度; no year
								// key is required.
								case 3:
										if ((era_YY_MM_DD && nendo) || (era_KANJI && nendo_KANJI))
										{
												value = true;
										}
										break;
								case 4:
										if ((era_YY_MM_DD && month_YY_MM_DD && nendo) || (era_KANJI && month_KANJI && nendo_KANJI))
										{
												value = true;
										}
										break;
								// Western types need no era key.
								case 5:
										if ((year_YY_MM_DD && month_YY_MM_DD) || (year_KANJI && month_KANJI))
										{
												value = true;
										}
										break;
								case 6:
										if ((year_YY_MM_DD && month_YY_MM_DD && day_YY_MM_DD) || (year_KANJI && month_KANJI && day_KANJI))
										{
												value = true;
										}
										break;
								}
								return value;
						}
						finally
						{
								FormeGovLogger.writeEndMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
						}
				}
				/**
                 * <p>省略のチェックを行う。</p>
                 * <p>入力されていない要素がないかチェックする。</p>
                 *
                 * @param target 要素毎の値を持ったHashtable
                 * @return 入力されていない要素があればエラー、無ければnull
                 */
				private string checkOmitDisabled(Hashtable target)
				{
						FormeGovLogger.writeStartMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
						try
						{
								// Returns null as soon as one value is non-empty, so the
								// Hashtable's key order does not change the result.
								for (IEnumerator it = target.Keys.GetEnumerator(); it.MoveNext();)
								{
										if (!string.IsNullOrEmpty((string)target[it.Current]))
										{
												return null;
										}
								}
								// Reached when the map is empty or every value is null or empty.
								return "0101";
						}
						finally
						{
								FormeGovLogger.writeEndMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
						}
				}
				/**
                 * <p>和暦(年号・年)の値整合性チェックを行う。</p>
                 *
                 * @param era 年号
                 * @param year 年
                 * @return エラーコード
                 */
				private string checkEraYear(string era, string year)
				{
						FormeGovLogger.writeStartMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
						try
						{

								// [入力可否チェック]
								if (((era == null)) || ((year == null)))
								{
										// A key can be present with a null value, so passing
										// isCorrectCombination does not guarantee these strings
										// are set.
										return UNJUST_DATE;
								}

								// [値整合性チェック]
								string num = getYear(year);
								// 数値であるかをチェックする
								if (!InputCheck.isNumber(num))
								{
										// The numeric check runs on the year after getYear, so 元
										// is tested as "1".
										return NOT_NUMERICAL_VALUE;
								}

								// 和暦チェック
								if (!(isCorrectFigure(num, 2)))
								{
										// The era year may have one or two characters; "123" fails
										// here before the range check.
										return UNJUST_DATE;
								}

								int iyear = Convert.ToInt32(num);
								// With month and day 0, compareDate compares only the year: under
								// flag "0", 平成31 equals END_HEISEI's year and passes, while 平成32
								// is above it and fails.
								if (!isCorrectLimit(era, iyear, 0, 0))
								{
										return UNJUST_DATE;
								}

								return null;
						}
						finally
						{
								FormeGovLogger.writeEndMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
						}
				}
				/**
                 * <p>和暦(年号・年・月)の値整合性チェックを行う。</p>
                 *
                 * @param era 年号
                 * @param year 年
                 * @param month 月
                 * @return エラーコード
                 */
				private string checkEraYearMonth(string era, string year, string month)
				{
						FormeGovLogger.writeStartMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
						try
						{
								// [入力可否チェック]
								if (((era == null)) || ((year == null)) || ((month == null)))
								{
										return UNJUST_DATE;
								}

								// [値整合性チェック]
								string num = getYear(year);
								// 数値であるかをチェックする
								if ((!(InputCheck.isNumber(num)) || !(InputCheck.isNumber(month))))
								{
										return NOT_NUMERICAL_VALUE;
								}

								// 和暦チェック
								if (!(isCorrectFigure(num, 2)) || !(isCorrectFigure(month, 2)))
								{
										return UNJUST_DATE;
								}

								// After the era range check, the last step parses the month alone
								// with "%M"; 平成5 with month 13 passes the range (year 5 is inside
								// 1 to 31) but fails that parse.
								int iyear = Convert.ToInt32(num);
								int imonth = Convert.ToInt32(month);
								// Day 0 limits the comparison to year and month: under flag "0",
								// 平成31 month 5 is after END_HEISEI's month 4 and fails.
								if (!isCorrectLimit(era, iyear, imonth, 0))
								{
										return UNJUST_DATE;
								}

								// [文書定型有効性チェック]
								return checkDate(month, MM);
						}
						finally
						{
								FormeGovLogger.writeEndMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
						}
				}
				/**
                 * <p>和暦(年号・年・月・日)の値整合性チェックを行う。</p>
                 *
                 * @param era 年号
                 * @param year 年
                 * @param month 月
                 * @param day 日
                 * @return エラーコード
                 */
				private string checkEraYearMonthDay(string era, string year, string month, string day)
				{
						FormeGovLogger.writeStartMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
						try
						{
								// [入力可否チェック]
								if (((era == null)) || ((year == null)) || ((month == null)) || ((day == null)))
								{
										return UNJUST_DATE;
								}

								// [値整合性チェック]
								string num = getYear(year);
								// 数値であるかをチェックする
								if ((!(InputCheck.isNumber(num)) || !(InputCheck.isNumber(month)) || !(InputCheck.isNumber(day))))
								{
										return NOT_NUMERICAL_VALUE;
								}

								// 和暦チェック
								if ((!(isCorrectFigure(num, 2)) || !(isCorrectFigure(month, 2)) || !(isCorrectFigure(day, 2))))
								{
										// Month and day also take one or two characters each,
										// before any range or calendar check.
										return UNJUST_DATE;
								}

								int iyear = Convert.ToInt32(num);
								int imonth = Convert.ToInt32(month);
								int iday = Convert.ToInt32(day);
								// All three parts are compared; for 明治, the 5/12/3 to 5/12/31
								// exclusion also applies here.
								if (!isCorrectLimit(era, iyear, imonth, iday))
								{
										return UNJUST_DATE;
								}

								// 和暦を西暦に変更して、日付の正しさをチェックする。
								// ※西暦のチェックの時に、うるう年を判定する為。
								int iAdYear = convertEraToAd(era, iyear);
								// Month and day are appended as entered, and "yyyy/M/d" then
								// catches days past the month's end and 29 February of non-leap
								// years.
								string value = new StringBuilder().Append(iAdYear).Append("/").Append(month).Append("/").Append(day).ToString();
								// [文書定型有効性チェック] 
								// チェック用の西暦が「1900/2/29」（明治33年2月29日が該当）の場合は「西暦」チェックをパスする
								if (JULIAN_CALENDAR_LEAPYEAR.Equals(value))
								{
										return null;
								}
								else
								{
										return checkDate(value, YYYYMMDD);
								}
						}
						finally
						{
								FormeGovLogger.writeEndMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
						}
				}
				/**
                 * <p>和暦(年号・年度)の値整合性チェックを行う。</p>
                 *
                 * @param era 年号
                 * @param nendo 年度
                 * @return エラーコード
                 */
				private string checkEraNendo(string era, string nendo)
				{
						FormeGovLogger.writeStartMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
						try
						{
								// [入力可否チェック]
								if (((era == null)) || ((nendo == null)))
								{
										return UNJUST_DATE;
								}

								// [値整合性チェック]
								string num = getYear(nendo);
								// 数値であるかをチェックする
								if (!InputCheck.isNumber(num))
								{
										return NOT_NUMERICAL_VALUE;
								}

								// 和暦チェック
								if (!(isCorrectFigure(num, 2)))
								{
										return UNJUST_DATE;
								}

								int iyear = Convert.ToInt32(num);
								// Only the fiscal year number is bounded per era; there is no
								// month or day here.
								if (!isCorrectLimitNendo(era, iyear))
								{
										return UNJUST_DATE;
								}

								return null;
						}
						finally
						{
								FormeGovLogger.writeEndMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
						}
				}
				/**
                 * <p>和暦(年号・月・年度)の値整合性チェックを行う。</p>
                 *
                 * @param era 年号
                 * @param month 月
                 * @param nendo 年度
                 * @return エラーコード
                 */
				private string checkEraNendoMonth(string era, string month, string nendo)
				{
						FormeGovLogger.writeStartMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
						try
						{
								// [入力可否チェック]
								if (((era == null)) || ((month == null)) || ((nendo == null)))
								{
										return UNJUST_DATE;
								}

								// [値整合性チェック]
								string num = getYear(nendo);
								// 数値であるかをチェックする
								if ((!(InputCheck.isNumber(num)) || !(InputCheck.isNumber(month))))
								{
										return NOT_NUMERICAL_VALUE;
								}

								// 和暦チェック
								if (!(isCorrectFigure(num, 2)) || !(isCorrectFigure(month, 2)))
								{
										return UNJUST_DATE;
								}

								// The month takes no part in the era range check; it is only
								// parsed with "%M" in the final step.
								int iyear = Convert.ToInt32(num);
								if (!isCorrectLimitNendo(era, iyear))
								{
										return UNJUST_DATE;
								}

								// [文書定型有効性チェック]
								return checkDate(month, MM);
						}
						finally
						{
								FormeGovLogger.writeEndMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
						}
				}
				/**
                 * <p>西暦(年月)の値整合性チェックを行う。</p>
                 *
                 * @param year 年
                 * @param month 月
                 * @return エラーコード
                 */
				private string checkYearMonth(string year, string month)
				{
						FormeGovLogger.writeStartMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
						try
						{
								// [入力可否チェック]
								if (((year == null)) || ((month == null)))
								{
										return UNJUST_DATE;
								}

								// [値整合性チェック]
								// 数値であるかをチェックする
								if (!(InputCheck.isNumber(year)) || !(InputCheck.isNumber(month)))
								{
										return NOT_NUMERICAL_VALUE;
								}

								// 西暦チェック
								if ((year.Length != 4) || !(isCorrectFigure(month, 2)))
								{
										return UNJUST_DATE;
								}

								// The year must be exactly four characters and the month one or
								// two before they are joined as yyyy/M and parsed; a year "123" or
								// a month "13" yields UNJUST_DATE.
								string value = new StringBuilder().Append(year).Append("/").Append(month).ToString();
								// [文書定型有効性チェック]
								return checkDate(value, YYYYMM);
						}
						finally
						{
								FormeGovLogger.writeEndMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
						}
				}
				/**
                 * <p>西暦(年月日)の値整合性チェックを行う。</p>
                 *
                 * @param year 年
                 * @param month 月
                 * @param day 日
                 * @return エラーコード
                 */
				private string checkYearMonthDay(string year, string month, string day)
				{
						FormeGovLogger.writeStartMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
						try
						{
								// [入力可否チェック]
								if (((year == null)) || ((month == null)) || ((day == null)))
								{
										return UNJUST_DATE;
								}

								// [値整合性チェック]
								// 数値であるかをチェックする
								if ((!(InputCheck.isNumber(year)) || !(InputCheck.isNumber(month)) || !(InputCheck.isNumber(day))))
								{
										return NOT_NUMERICAL_VALUE;
								}

								// 西暦チェック
								if ((year.Length != 4) || !(isCorrectFigure(month, 2)) || !(isCorrectFigure(day, 2)))
								{
										return UNJUST_DATE;
								}

								// The day is also limited to two characters; no era conversion
								// takes place, so the parse applies the plain leap-year rule to
								// the entered year.
								string value = new StringBuilder().Append(year).Append("/").Append(month).Append("/").Append(day).ToString();
								// [文書定型有効性チェック]
								return checkDate(value, YYYYMMDD);
						}
						finally
						{
								FormeGovLogger.writeEndMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
						}
				}
				/**
                 * <p>西暦(年月日)の値整合性チェックを行う。</p>
                 *
                 * @param target 年月日
                 * @return エラーコード
                 */
				private string checkYYYYMMDD(string target)
				{
						// The regex fixes the shape of four-digit year, one- or two-digit month
						// and day, and slashes over the whole string; the parse then checks the
						// calendar, so "12/1/1" fails the regex and a month 13 fails the parse.
						string errorCode = null;

						// [サイズ]・・・入力値 [値整合性チェック]・・・桁（年月日の桁でないとき） 
						if (Regex.IsMatch(target, REGEX_YYYYMMDD))
						{
								// [文書定型有効性チェック]
								errorCode = checkDate(target, YYYYMMDD);
						}
						else
						{
								errorCode = UNJUST_DATE;
						}

						return errorCode;
				}
				/**
                 * <p>正しい日付かチェックを行う。</p>
                 *
                 * @param value チェック対象の値
                 * @param pattern DateTime.TryParseExactで利用する形式
                 * @return エラーコード
                 */
				private string checkDate(string value, string pattern)
				{
						FormeGovLogger.writeStartMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
						try
						{
								string errorCode = null;

								// Parsing uses the invariant culture and DateTimeStyles.None, so
								// leading or trailing whitespace makes the value invalid.
								try
								{
										// [値整合性チェック]
										DateTime result;
										if (!DateTime.TryParseExact(value, pattern, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
										{
												// 日付整合性のエラー
												errorCode = UNJUST_DATE;
										}
								}
								catch (System.ArgumentException /* invalid value */)
								{

										// 日付整合性のエラー
										errorCode = UNJUST_DATE;
								}
								// null when the text parsed; the parsed DateTime itself is
								// discarded.
								return errorCode;
						}
						finally
						{
								FormeGovLogger.writeEndMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
						}
				}
				/**
                 * <p>和暦 → 西暦に変更する処理を行う</p>
                 *
                 * @param era 年号
                 * @param year 年
                 * @return AD年
                 */
				private int convertEraToAd(string era, int year)
				{
						FormeGovLogger.writeStartMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
						try
						{
								// An era that matches no branch returns 0; with flag "2", 令和 would
								// return 0, but isCorrectLimit has rejected that case before this
								// method is called.
								int iAdYear = 0;

								if (era.Equals(MEIJI))
								{
										iAdYear = year + YEAR_MEIJI;
								}
								else if (era.Equals(TAISHO))
								{
										iAdYear = year + YEAR_TAISHO;
								}
								else if (era.Equals(SHOWA))
								{
										iAdYear = year + YEAR_SHOWA;
								}
								else if (era.Equals(HEISEI))
								{
										iAdYear = year + YEAR_HEISEI;
								}
								else if ((era.Equals(REIWA)) && (!(eraParallelPeriodFlag.Equals(ERAPARALLELPERIODFLAG_HEISEI))))
								{
										iAdYear = year + YEAR_REIWA;
								}
								return iAdYear;
						}
						finally
						{
								FormeGovLogger.writeEndMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
						}
				}
				/**
                 * <p>和暦 → 西暦テーブルを使用して、元号毎の開始値・終了値と比較し処理を行う</p>
                 *
                 * @param era 年号
                 * @param year 年
                 * @param month 月
                 * @param day 日
                 * @return 範囲内の場合はtrue、範囲外の場合はfalse
                 */
				private bool isCorrectLimit(string era, int year, int month, int day)
				{
						FormeGovLogger.writeStartMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
						try
						{
								// An era passes when the value is not below its START triple and
								// not above its END triple; an unrecognized era string stays
								// false.
								bool isOk = false;

								if (era.Equals(MEIJI))
								{

										// 明治5 month 12 day 10 compares 1 with START_INVALID_MEIJI
										// and -1 with END_INVALID_MEIJI, so neither side of the
										// exclusion holds and it is rejected; month 11 day 30
										// compares -1 with the start and passes.
										if ((compareDate(year, month, day, START_MEIJI[0], START_MEIJI[1], START_MEIJI[2]) != -1) && (compareDate(year, month, day, END_MEIJI[0], END_MEIJI[1], END_MEIJI[2]) != 1) && ((compareDate(year, month, day, START_INVALID_MEIJI[0], START_INVALID_MEIJI[1], START_INVALID_MEIJI[2]) == -1) || (compareDate(year, month, day, END_INVALID_MEIJI[0], END_INVALID_MEIJI[1], END_INVALID_MEIJI[2]) == 1)))
										{
												isOk = true;
										}
								}
								else if (era.Equals(TAISHO))
								{
										if ((compareDate(year, month, day, START_TAISHO[0], START_TAISHO[1], START_TAISHO[2]) != -1) && (compareDate(year, month, day, END_TAISHO[0], END_TAISHO[1], END_TAISHO[2]) != 1))
										{
												isOk = true;
										}
								}
								else if (era.Equals(SHOWA))
								{
										if ((compareDate(year, month, day, START_SHOWA[0], START_SHOWA[1], START_SHOWA[2]) != -1) && (compareDate(year, month, day, END_SHOWA[0], END_SHOWA[1], END_SHOWA[2]) != 1))
										{
												isOk = true;
										}
								}
								else if ((era.Equals(HEISEI)) && (eraParallelPeriodFlag.Equals(ERAPARALLELPERIODFLAG_REIWA)))
								{
										// Flag "0": 平成 stops at year 31 month 4 day 30.
										if ((compareDate(year, month, day, START_HEISEI[0], START_HEISEI[1], START_HEISEI[2]) != -1) && (compareDate(year, month, day, END_HEISEI[0], END_HEISEI[1], END_HEISEI[2]) != 1))
										{
												isOk = true;
										}
								}
								//平行制度
								else if ((era.Equals(HEISEI)) && (!(eraParallelPeriodFlag.Equals(ERAPARALLELPERIODFLAG_REIWA))))
								{
										// Flags "1" and "2": 平成 may run on to year 99.
										if ((compareDate(year, month, day, START_HEISEI[0], START_HEISEI[1], START_HEISEI[2]) != -1) && (compareDate(year, month, day, END_HEISEI_HEIKOU[0], END_HEISEI_HEIKOU[1], END_HEISEI_HEIKOU[2]) != 1))
										{
												isOk = true;
										}
								}
								else if ((era.Equals(REIWA)) && (!(eraParallelPeriodFlag.Equals(ERAPARALLELPERIODFLAG_HEISEI))))
								{
										// 令和 is checked only when the flag is not "2"; under "2"
										// no branch matches and it is rejected.
										if ((compareDate(year, month, day, START_REIWA[0], START_REIWA[1], START_REIWA[2]) != -1) && (compareDate(year, month, day, END_REIWA[0], END_REIWA[1], END_REIWA[2]) != 1))
										{
												isOk = true;
										}
								}

								return isOk;
						}
						finally
						{
								FormeGovLogger.writeEndMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
						}
				}
				/**
                 * <p>和暦 → 西暦テーブルを使用して、元号毎の開始値・終了値と比較し処理を行う</p>
                 *
                 * @param era 年号
                 * @param nendo 年度
                 * @return 範囲内の場合はtrue、範囲外の場合はfalse
                 */
				private bool isCorrectLimitNendo(string era, int nendo)
				{
						FormeGovLogger.writeStartMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
						try
						{
								// Same era and flag selection as isCorrectLimit, but only the
								// fiscal year number is compared.
								bool isOk = false;

								if (era.Equals(MEIJI))
								{

										// Only index 0 of each table is read; 大正, for example,
										// accepts fiscal years 2 through 15.
										if ((nendo >= START_MEIJI_NENDO[0]) && (nendo <= END_MEIJI_NENDO[0]))
										{
												isOk = true;
										}
								}
								else if (era.Equals(TAISHO))
								{
										if ((nendo >= START_TAISHO_NENDO[0]) && (nendo <= END_TAISHO_NENDO[0]))
										{
												isOk = true;
										}
								}
								else if (era.Equals(SHOWA))
								{
										if ((nendo >= START_SHOWA_NENDO[0]) && (nendo <= END_SHOWA_NENDO[0]))
										{
												isOk = true;
										}
								}
								else if ((era.Equals(HEISEI)) && (eraParallelPeriodFlag.Equals(ERAPARALLELPERIODFLAG_REIWA)))
								{
										// Flag "0": 平成 fiscal years 1 through 31.
										if ((nendo >= START_HEISEI_NENDO[0]) && (nendo <= END_HEISEI_NENDO[0]))
										{
												isOk = true;
										}
								}
								//平行
								else if ((era.Equals(HEISEI)) && (!(eraParallelPeriodFlag.Equals(ERAPARALLELPERIODFLAG_REIWA))))
								{
										// Other flags: 平成 fiscal years up to 99.
										if ((nendo >= START_HEISEI_NENDO[0]) && (nendo <= END_HEISEI_NENDO_HEIKOU[0]))
										{
												isOk = true;
										}
								}
								else if ((era.Equals(REIWA)) && (!(eraParallelPeriodFlag.Equals(ERAPARALLELPERIODFLAG_HEISEI))))
								{
										// Under flag "2", 令和 falls through and the fiscal year is
										// rejected.
										if ((nendo >= START_REIWA_NENDO[0]) && (nendo <= END_REIWA_NENDO[0]))
										{
												isOk = true;
										}
								}
								return isOk;
						}
						finally
						{
								FormeGovLogger.writeEndMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
						}
				}
				/**
                 * <p>引数にyear, month, dayが未指定の場合を考慮して比較を行う。</p>
                 *
                 * @param year 年
                 * @param month 月
                 * @param day 日
                 * @param limitYear 開始年または終了年
                 * @param limitMonth 開始月または終了月
                 * @param limitDay 開始日または終了日
                 * @return 比較結果(値と指定範囲が等しければ0、値の方が小さければ-1、値の方が大きければ1)
                 */
				private int compareDate(int year, int month, int day, int limitYear, int limitMonth, int limitDay)
				{
						FormeGovLogger.writeStartMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
						try
						{
								// A month or day of 0 means "not given": with equal years and
								// month 0, or equal years and months and day 0, the result stays
								// 0, so a partial value counts as equal to the limit and passes
								// both inclusive bounds.
								int compareResult = 0;

								if (year < limitYear)
								{
										compareResult = -1;
								}
								else if (year == limitYear)
								{
										// Month 0 skips the month and day comparison entirely.
										if (month != 0)
										{
												if (month < limitMonth)
												{
														compareResult = -1;
												}
												else if (month == limitMonth)
												{
														// Day 0 with equal year and month leaves the result
														// at 0.
														if (day != 0)
														{
																if (day < limitDay)
																{
																		compareResult = -1;
																}
																else if (day == limitDay)
																{
																		compareResult = 0;
																}
																else
																{
																		compareResult = 1;
																}
														}
												}
												else
												{
														// Same year, but a later month than the limit.
														compareResult = 1;
												}
										}
								}
								else
								{
										compareResult = 1;
								}
								return compareResult;
						}
						finally
						{
								FormeGovLogger.writeEndMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
						}
				}
				/**
                 * <p>Excelから送られてきた"元"を"1"に変換する。</p>
                 *
                 * @param value 元号の年
                 * @return 年の値が"元"だった場合は"1"に変換して返す。
                 */
				private string getYear(string value)
				{
						FormeGovLogger.writeStartMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
						try
						{
								string yearValue = null;
								// value must not be null; every caller has already returned for a
								// null year or nendo.
								if (value.Equals(GANNEN))
								{
										// Only the exact string 元 is converted; any other text is
										// returned unchanged.
										yearValue = "1";
								}
								else
								{
										yearValue = value;
								}
								return yearValue;
						}
						finally
						{
								FormeGovLogger.writeEndMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
						}
				}
				/**
                 * <p>正しい桁数かのチェックを行う。</p>
                 *
                 * @param value チェック対象の値
                 * @param figure 桁数
                 * @return エラーがない場合はtrue、エラーがある場合はfalse
                 */
				private bool isCorrectFigure(string value, int figure)
				{
						FormeGovLogger.writeStartMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
						try
						{
								bool ret = false;

								// null gives false; only the character count is measured, and the
								// callers judge the digits through InputCheck.isNumber.
								if (value != null)
								{
										// Accepts a length from 1 to figure inclusive, so an empty
										// string fails.
										int size = value.Length;

										// 桁チェック（0 ＜ サイズ ≦ 桁数）
										if ((0 < size) && (size <= figure))
										{
												ret = true;
										}
								}

								return ret;
						}
						finally
						{
								FormeGovLogger.writeEndMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
						}
				}
		}
}
