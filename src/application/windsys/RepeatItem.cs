/*
 * Turns a repeat-group definition document into two lookup tables of Group objects, one keyed by
 * group name and one keyed by group XPath, and answers queries against them. The constructor must
 * find at least one repeatItem/group node or it throws. It registers every node in both tables,
 * and a later group with the same name or XPath replaces the earlier one. isRepeatItem matches a
 * caller's XPath against stored XPaths with their bracketed indexes removed, while the two
 * getGroup methods do exact lookups and throw when nothing matches.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Xml;


namespace zentaLio.application.windsys
{
	/// <summary>
	/// 繰返グループに設定されている情報を管理するクラスです。
	/// </summary>
	class RepeatItem
	{
		/// <summary>
		/// クラス番号
		/// </summary>
		private const string CLASS_NO = "29";

		/// <summary>
		/// グループ情報のXPath
		/// </summary>
		private const string XPATH_GROUP = "repeatItem/group";

		/// <summary>
		/// グループ名をキーにしたマップ
		/// </summary>
		private readonly Hashtable groupNameMap = new Hashtable();

		/// <summary>
		/// グループのXPathをキーにしたマップ
		/// </summary>
		private readonly Hashtable groupXPathMap = new Hashtable();

		/// <summary>
		/// コンストラクタ<br/>
		/// XMLドキュメントから繰り返しデータ設定定義を取得する
		/// </summary>
		/// <param name="document">繰り返しデータ設定定義のXML情報</param>
		public RepeatItem(XmlDocument document)
		{
			FormeGovLogger.writeStartMessage(GetType().Name, MethodInfo.GetCurrentMethod().Name);
			try
			{
				// グループノードリストを取得 
				ArrayList groupList = OperateDocument.getNodesByXPath(document, XPATH_GROUP);
				// A null or empty node list throws detail 001, and the finally block still writes
				// the end log.
				if (groupList == null || groupList.Count == 0) // グループノードの個数が0以下である場合
				{
					string message = "message:グループ情報なし";
					string detailNo = "001";
					throw new FormApplicationException(9999, message, CLASS_NO,
							detailNo);
				}

				// グループ定義ノードを走査
				for (int i = 0; i < groupList.Count; i++)
				{
					// The Hashtable indexer overwrites, so duplicate names or XPaths keep the last
					// group found.
					Group group = new Group((XmlNode)groupList[i]);

					// グループ名をキーとしたマップにGroupを設定する
					groupNameMap[group.getName()] = group;

					// グループXPathをキーとしたマップにGroupを設定する
					groupXPathMap[group.getXPath()] = group;
				}
			}
			finally
			{
				FormeGovLogger.writeEndMessage(GetType().Name, MethodInfo.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// 指定されたXPath情報が繰り返しグループに設定されているかを調べる<br/>
		/// 情報が設定されている場合はtrueを返し、情報が設定されていない場合はfalseを返す
		/// </summary>
		/// <returns>
		/// 実行結果<br/>
		/// 繰り返しグループに設定されている場合はtrue
		/// </returns>
		/// <param name="xpath">XPath情報</param>
		public virtual bool isRepeatItem(String xpath)
		{

			// Every stored XPath is scanned in turn. The Hashtable's iteration order does not
			// matter, because the result depends only on whether any key matches.
			System.Collections.IEnumerator iterator = groupXPathMap.Keys.GetEnumerator();
			while (iterator.MoveNext())
			{
				//  グループのXPathを取得する
				String checkXPath = (String)iterator.Current;

				//  XPathから連番を削除する
				String tmpCheckXPath = createXPath(checkXPath);

				// 同一のXPathの場合、繰り返しグループ
				if (xpath.Equals(tmpCheckXPath))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// XPathから連番を削除する
		/// </summary>
		/// <param name="xpath">XPath</param>
		/// <returns>XPathから連番を削除したXPath</returns>
		private String createXPath(String xpath)
		{

			// This pattern removes a bracketed index such as [1], so /a/b[1]/c[2] becomes /a/b/c
			// before the comparison.
			String regex = "\\[[0-9]\\]";

			return System.Text.RegularExpressions.Regex.Replace(xpath, regex, string.Empty);
		}

		/// <summary>
		/// XPathを元にグループを取得する
		/// </summary>
		/// <returns>
		/// 実行結果<br/>
		/// 該当するグループ
		/// </returns>
		/// <param name="xpath">XPath情報</param>
		public virtual Group getGroupFromXPath(string xpath)
		{

			// The lookup uses the XPath exactly as stored, brackets included, unlike isRepeatItem.
			// A miss throws detail 001, the same detail number as an empty definition in the
			// constructor.
			Group group = (Group)groupXPathMap[xpath];
			if (group == null)
			{
				string message = "message:グループ情報なし XPATH:" + xpath;
				string detailNo = "001";
				throw new FormApplicationException(9999, message, CLASS_NO,
						detailNo);
			}

			return group;
		}

		/// <summary>
		/// 名称を元にグループを取得する
		/// </summary>
		/// <returns>
		/// 実行結果<br/>
		///	・完全一致のみ対応
		/// </returns>
		/// <param name="name">名称情報</param>
		public virtual Group getGroupFromName(string name)
		{

			// Only an exact name match is found; a miss throws detail 002.
			Group group = (Group)groupNameMap[name];
			if (group == null)
			{
				string message = "message:グループ情報なし groupName:" + name;
				string detailNo = "002";
				throw new FormApplicationException(9999, message, CLASS_NO,
						detailNo);
			}

			return group;
		}

		/// <summary>
		/// グループのXPath情報をキーにしたマップを返す
		/// </summary>
		/// <returns>
		/// 実行結果<br/>
		///	グループのXPath情報をキーにしたマップ
		/// </returns>
		public virtual Hashtable getGroupXPathMap()
		{

			// The internal table itself is returned, so callers that change it also change what
			// isRepeatItem and getGroupFromXPath see.
			return groupXPathMap;
		}
	}
}
