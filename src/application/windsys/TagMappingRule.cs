/*
 * Parses one 対応規則 element into an ordered list of XMLElement wrappers and enforces the order its
 * child tags may appear in. extracts walks the element children in document order and keeps in
 * state the type number of the last accepted tag, 0 before any. Each check method compares that
 * state against the tags allowed before the next one. The accepted shape is one or more 申請書タグ名 or
 * one or more 子申請書タグ名, then a 構成管理情報タグ名, then further 構成管理情報タグ名 or 仕切り, ending on 構成管理情報タグ名.
 * Violations throw FormApplicationWarningException C_WAR_3013 with a detail code per check.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Linq;

namespace zentaLio.application.windsys
{
	/// <summary>
	/// 対応規則クラス
	/// </summary>
	internal class TagMappingRule
	{
		/// <summary>
		/// クラス番号
		/// </summary>
		private const string CLASS_NO = "37";

		/// <summary>
		/// タグ名：申請書タグ名
		/// </summary>
		private const string TAG_APPLI = "申請書タグ名";

		/// <summary>
		/// タグ名：子申請書タグ名
		/// </summary>
		private const string TAG_CHILD_APPLI = "子申請書タグ名";

		/// <summary>
		/// タグ名：構成管理情報タグ名
		/// </summary>
		private const string TAG_CONFINFO = "構成管理情報タグ名";

		/// <summary>
		/// タグ名：仕切り
		/// </summary>
		private const string TAG_SEPARATOR = "仕切り";

		//////////// メンバ変数 ////////////

		/// <summary>
		/// エレメント情報リスト
		/// </summary>
		private ArrayList ruleElementList;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="node">XMLノード</param>
		public TagMappingRule(XmlNode node)
		{
			//XML情報を読み込む
			extracts(node);
		}

		/// <summary>
		/// XML情報の読み込み
		/// </summary>
		/// <param name="node">XMLノード</param>
		private void extracts(XmlNode node)
		{

			FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
			try
			{
			// state holds the type number of the last accepted child: 0 at the start, then 1 for
			// 申請書タグ名, 2 for 子申請書タグ名, 3 for 構成管理情報タグ名 and 4 for 仕切り.
			int state = 0;

			if (node.HasChildNodes)
			{
				XmlNodeList childNodes = node.ChildNodes;

				int childNodeNum = childNodes.Count;

				// The list is created only when the node has children. A childless node leaves
				// state at 0 and fails the final check, so a successfully built rule always has a
				// non-null list.
				if (ruleElementList == null)
				{
					ruleElementList = new ArrayList();
				}

				for (int j = 0; j < childNodeNum; j++)
				{

					//子ノード取得
					XmlNode childNode = childNodes.Item(j);

					//Elementノードの場合
					if (childNode.NodeType == XmlNodeType.Element)
					{
						// Elements with any other name are skipped without changing state, and
						// non-element children such as text or comments are never examined.
						string tagName = childNode.Name;
						//申請書タグ名
						if (tagName.Equals(TAG_APPLI))
						{
							// Each branch checks order first, then builds the wrapper, then
							// updates state. The wrapper constructors can also throw, for example
							// when the tag's value is null or its XPath fails checkCorrectXPath.
							checkAppliTag(state);
							ruleElementList.Add(new TagMappingAppliTag(childNode));
							state = TagMappingAppliTag.TYPE_TAG_MAPPING_APPLI_TAGNAME;
						}
						//子申請書タグ名
						else if (tagName.Equals(TAG_CHILD_APPLI))
						{
							checkChildAppliTag(state);
							ruleElementList.Add(new TagMappingChildAppliTag(childNode));
							state = TagMappingChildAppliTag.TYPE_TAG_MAPPING_CHILD_APPLI_TAGNAME;
						}
						//構成管理情報タグ名
						else if (tagName.Equals(TAG_CONFINFO))
						{
							checkConfInfoTag(state);
							ruleElementList.Add(new TagMappingConfInfoTag(childNode));
							state = TagMappingConfInfoTag.TYPE_TAG_MAPPING_CONFINFO_TAGNAME;
						}
						//区切り
						else if (tagName.Equals(TAG_SEPARATOR))
						{
							checkSeparate(state);
							ruleElementList.Add(new TagMappingSeparate(childNode));
							state = TagMappingSeparate.TYPE_TAG_MAPPING_SEPARATE;
						}
					}
				}
			}
			// The rule must end on a 構成管理情報タグ名. For example, 申請書タグ名, 構成管理情報タグ名, 仕切り leaves state 4
			// and throws "state:4" with detail 001, and a rule with no recognised tags throws
			// "state:0".
			if (state != TagMappingConfInfoTag.TYPE_TAG_MAPPING_CONFINFO_TAGNAME)
			{
				string msg = "state:" + state.ToString();
				string detailCode = "001";
				throw new FormApplicationWarningException(ErrorDefine.C_WAR_3013, msg, CLASS_NO, detailCode);
			}
		}
		finally
		{
			FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
		}
	}

		/// <summary>
		/// 対応規則情報リストを取得する
		/// </summary>
		/// <returns>対応規則情報リスト</returns>
		public List<XMLElement> GetRuleElementList()
		{
			FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
			try
			{
				// Each call returns a new List, but the element objects are the same ones stored
				// in ruleElementList.
				return ruleElementList.Cast<XMLElement>().ToList();
			}
			finally
			{
				FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// 申請書タグ名のタグ構造チェック
		/// </summary>
		/// <param name="state">直前の状態</param>
		private void checkAppliTag(int state)
		{
			//直前の状態が
			//②共通（初期状態）
			//④申請書タグ名
			if (state != 0 && state != TagMappingAppliTag.TYPE_TAG_MAPPING_APPLI_TAGNAME)
			{
				// Only a start (0) or another 申請書タグ名 (1) may precede this tag, so it can neither
				// follow 子申請書タグ名 nor appear after a 構成管理情報タグ名.
				string msg = "state:" + state.ToString();
				string detailCode = "002";
				throw new FormApplicationWarningException(ErrorDefine.C_WAR_3013, msg, CLASS_NO, detailCode);
			}
		}

		/// <summary>
		/// 子申請書タグ名のタグ構造チェック
		/// </summary>
		/// <param name="state">直前の状態</param>
		private void checkChildAppliTag(int state)
		{
			//直前の状態が
			//②共通（初期状態）
			//⑤子申請書タグ名
			if (state != 0 && state != TagMappingChildAppliTag.TYPE_TAG_MAPPING_CHILD_APPLI_TAGNAME)
			{
				// Only a start (0) or another 子申請書タグ名 (2) may precede this tag, so 申請書タグ名 and
				// 子申請書タグ名 never mix within one rule.
				string msg = "state:" + state.ToString();
				string detailCode = "003";
				throw new FormApplicationWarningException(ErrorDefine.C_WAR_3013, msg, CLASS_NO, detailCode);
			}
		}

		/// <summary>
		/// 構成管理情報タグ名のタグ構造チェック
		/// </summary>
		/// <param name="state">直前の状態</param>
		private void checkConfInfoTag(int state)
		{
			//直前の状態が
			//④申請書タグ名
			//⑤子申請書タグ名
			//⑦構成管理情報タグ名
			//⑧区切り
			//以外ならエラー

			if (state == 0)
			{
				// The only rejected predecessor is the start (0). Any of states 1 to 4 may come
				// before this tag, which is why the check tests state == 0 alone.
				string msg = "state:" + state.ToString();
				string detailCode = "004";
				throw new FormApplicationWarningException(ErrorDefine.C_WAR_3013, msg, CLASS_NO, detailCode);
			}
		}

		/// <summary>
		/// 仕切りのタグ構造チェック
		/// </summary>
		/// <param name="state">直前の状態</param>
		private void checkSeparate(int state)
		{
			//直前の状態が
			//⑦構成管理情報タグ名
			//⑧区切り
			if (state != TagMappingConfInfoTag.TYPE_TAG_MAPPING_CONFINFO_TAGNAME && state != TagMappingSeparate.TYPE_TAG_MAPPING_SEPARATE)
			{
				// A separator is accepted only after a 構成管理情報タグ名 (3) or another separator (4). A
				// separator right after a 申請書タグ名 throws "state:1" with detail 005.
				string msg = "state:" + state.ToString();
				string detailCode = "005";
				throw new FormApplicationWarningException(ErrorDefine.C_WAR_3013, msg, CLASS_NO, detailCode);
			}
		}
	}
}
