/*
 * Reads a tag-mapping XmlDocument once, at construction, and sorts its rule elements under the
 * /タグマッピング root into three node lists by element name. extracts requires the root to exist and
 * treats every rule kind as optional; each group variant (1g, 2g) is appended after its plain
 * variant. The Get methods wrap each stored node in a new TagMappingRule, TagMappingRuleFromTo or
 * TagMappingRuleSync on every call. As a result, parsing errors inside a rule surface when a list
 * is requested, not when this object is constructed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace zentaLio.application.windsys
{
	/// <summary>
	///タグマッピングファイルの操作クラス
	/// </summary>
	internal class TagMappingFile
	{
		/// <summary>
		/// XPath:/タグマッピング
		/// </summary>
		private const string XPATH_DATAROOT = "/タグマッピング";

		/// <summary>
		/// XPath:対応規則
		/// </summary>
		private const string XPATH_RULE = "/タグマッピング/対応規則";

		/// <summary>
		/// XPath:対応規則1
		/// </summary>
		private const string XPATH_RULE_FROMTO = "/タグマッピング/対応規則1";

		/// <summary>
		/// XPath:対応規則2
		/// </summary>
		private const string XPATH_RULE_SYNC = "/タグマッピング/対応規則2";

		/// <summary>
		/// XPath:対応規則1g
		/// </summary>
		private const string XPATH_GROUP_RULE_FROMTO = "/タグマッピング/対応規則1g";

		/// <summary>
		/// XPath:対応規則2g
		/// </summary>
		private const string XPATH_GROUP_RULE_SYNC = "/タグマッピング/対応規則2g";

		/// <summary>
		/// ドキュメント
		/// </summary>
		private readonly XmlDocument document;

		/// <summary>
		/// 対応規則リスト
		/// </summary>
		private ArrayList ruleList = new ArrayList();

		/// <summary>
		/// 対応規則1リスト
		/// </summary>
		private ArrayList ruleListFromTo = new ArrayList();

		/// <summary>
		/// 対応規則2リスト
		/// </summary>
		private ArrayList ruleListSync = new ArrayList();

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="document">ドキュメント</param>
		public TagMappingFile(XmlDocument document)
		{

			// extracts runs immediately, so a document without the root element fails construction
			// and no instance is created.
			this.document = document;
			//XML情報を読み込む
			extracts();
		}

		/// <summary>
		/// XML情報の読み込み
		/// </summary>
		private void extracts()
		{

			FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
			try
			{
			//ドキュメントデータ取得
			ArrayList nodes = OperateDocument.getNodesByXPath(document, XPATH_DATAROOT);


			//XPath：データの取得
			if (nodes == null)
			{
				// A null lookup result for the root is treated as an illegal document, with
				// location number 88.
				throw new FormIllegalDocumentException("xPath:" + XPATH_DATAROOT, 88, "extracts");
			}

			//対応規則
			 nodes = OperateDocument.getNodesByXPath(document, XPATH_RULE);


			if (nodes != null)
			{
				// The three lists start as empty ArrayLists and are replaced only when matches
				// exist, so none of them is null after extracts.
				ruleList = nodes;
			}

			//対応規則1
			nodes = OperateDocument.getNodesByXPath(document, XPATH_RULE_FROMTO);

			if (nodes != null)
			{
				ruleListFromTo = nodes;
			}
			//対応規則1g
			nodes = OperateDocument.getNodesByXPath(document, XPATH_GROUP_RULE_FROMTO);

			if (nodes != null)
			{
				// Group rules are appended after the plain ones. For example, two 対応規則1 and one
				// 対応規則1g give three entries, with the group rule last. The append goes into
				// whatever list ruleListFromTo holds at this point.
				ruleListFromTo.AddRange(nodes);
			}

			//対応規則2
			nodes = OperateDocument.getNodesByXPath(document, XPATH_RULE_SYNC);

			if (nodes != null)
			{
				ruleListSync = nodes;
			}
			//対応規則2g
			nodes = OperateDocument.getNodesByXPath(document, XPATH_GROUP_RULE_SYNC);

			if (nodes != null)
			{
				// Same merge as for the FromTo rules: 対応規則2g nodes follow the 対応規則2 nodes in
				// ruleListSync.
				ruleListSync.AddRange(nodes);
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
		public List<TagMappingRule> GetRuleList()
		{
			FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
			try
			{
				List<TagMappingRule> ruleSetList = new List<TagMappingRule>();
				// A fresh TagMappingRule is built per node on every call. If any rule's structure
				// is invalid, its constructor throws out of this method and no partial list is
				// returned.
				foreach (XmlNode node in ruleList)
				{
					ruleSetList.Add(new TagMappingRule(node));
				}
				return ruleSetList;
			}
			finally
			{
				FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// 対応規則1情報リストを取得する
		/// </summary>
		/// <returns>対応規則1情報リスト</returns>
		public List<TagMappingRuleFromTo> GetRuleListFromTo()
		{
			FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
			try
			{
				List<TagMappingRuleFromTo> ruleFromToList = new List<TagMappingRuleFromTo>();
				foreach (XmlNode node in ruleListFromTo)
				{
					// TagMappingRuleFromTo's constructor requires exactly one 転記元 and some 転記先 per
					// node, so one malformed rule makes the whole call fail.
					ruleFromToList.Add(new TagMappingRuleFromTo(node));
				}
				return ruleFromToList;
			}
			finally
			{
				FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// 対応規則2情報リストを取得する
		/// </summary>
		/// <returns>対応規則2情報リスト</returns>
		public List<TagMappingRuleSync> GetRuleListSync()
		{
			FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
			try
			{
				List<TagMappingRuleSync> ruleSyncList = new List<TagMappingRuleSync>();
				foreach (XmlNode node in ruleListSync)
				{
					// TagMappingRuleSync's constructor requires at least one 同期対象 per node. The
					// per-entry checks wait until getSyncList is called.
					ruleSyncList.Add(new TagMappingRuleSync(node));
				}
				return ruleSyncList;
			}
			finally
			{
				FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
			}
		}
	}
}
