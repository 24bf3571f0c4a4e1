/*
 * Wraps one synchronisation rule node (対応規則2 or 2g). extracts stores every 同期対象 child, and
 * getSyncList turns them into a dictionary mapping each 同期対象ファイル名 to its 同期対象xpath. Each 同期対象
 * needs exactly one of each tag, and file names must be unique within the rule. Any breach throws
 * FormIllegalDocumentException with a path-style message and a location number.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace zentaLio.application.windsys
{
	/// <summary>
	/// 対応規則（Sync)クラス
	/// </summary>
	internal class TagMappingRuleSync
	{
		/// <summary>
		/// クラス番号
		/// </summary>
		private const string CLASS_NO = "00";

		/// <summary>
		/// XPath:/taggingMapping
		/// </summary>
		private const string XPATH_DATAROOT = "/タグマッピング";

		/// <summary>
		/// XPath:/taggingMapping/ruleList
		/// </summary>
		private const string XPATH_RULE = "/{0}";

		/// <summary>
		/// XPath:/taggingMapping/ruleList/sync
		/// </summary>
		private const string XPATH_RULE_SYNC = "/同期対象";

		/// <summary>
		/// XPath:/taggingMapping/ruleList/sync/syncFileName
		/// </summary>
		private const string XPATH_RULE_SYNC_FILE = "/同期対象ファイル名";

		/// <summary>
		/// XPath:/taggingMapping/ruleList/sync/syncXPath
		/// </summary>
		private const string XPATH_RULE_SYNC_PATH = "/同期対象xpath";

		/// <summary>
		/// 対応規則同期ファイルリスト
		/// </summary>
		private ArrayList ruleSyncList;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="node">XMLノード</param>
		public TagMappingRuleSync(XmlNode node)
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
			//XPath作成
			string xPathStr = string.Format(XPATH_RULE, node.LocalName);

			// Relative lookup from the rule node. A null result, taken as no 同期対象 at all, throws
			// with number 68, so at least one target is required.
			ArrayList nodes = OperateDocument.getNodesByRelativeXPath(node, XPATH_RULE_SYNC);


			//XPath：同期対象ファイル/XPath取得
			if (nodes == null)
			{
				throw new FormIllegalDocumentException("xPath:" + XPATH_DATAROOT + xPathStr + XPATH_RULE_SYNC, 68, "extracts");
			}

			ruleSyncList = nodes;
		}

		/// <summary>
		/// 同期対象情報(同期対象ファイル名、同期対象XPath)を取得する
		/// </summary>
		/// <returns>同期対象情報</returns>
		public Dictionary<string, string> getSyncList()
		{
			FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
			try
			{
				Dictionary<string, string> syncList = new Dictionary<string, string>();
				// A new dictionary is built on each call. For each target the checks run in this
				// order: file name (95), then XPath (105), then duplicate name (114).
				foreach (XmlNode syncNode in ruleSyncList)
				{
					//XPath作成
					string xPathStr = string.Format(XPATH_RULE, syncNode.ParentNode.LocalName);

					ArrayList nodes = OperateDocument.getNodesByRelativeXPath(syncNode, XPATH_RULE_SYNC_FILE);
					//鍵：同期対象ファイル名
					if (nodes == null || nodes.Count > 1)
					{
						throw new FormIllegalDocumentException("xPath:" + XPATH_DATAROOT + xPathStr + XPATH_RULE_SYNC + XPATH_RULE_SYNC_FILE, 95, "getSyncList");
					}
					string syncFileName = ((XmlNode)nodes[0]).InnerText;
					//値：同期対象XPath
					nodes = OperateDocument.getNodesByRelativeXPath(syncNode, XPATH_RULE_SYNC_PATH);

					if (nodes == null || nodes.Count > 1)
					{
						throw new FormIllegalDocumentException("xPath:" + XPATH_DATAROOT + xPathStr + XPATH_RULE_SYNC + XPATH_RULE_SYNC_PATH, 105, "getSyncList");
					}
					string syncPath = ((XmlNode)nodes[0]).InnerText;

					// Two 同期対象 entries naming the same file, such as "a.xml" twice, throw number
					// 114 on the second entry instead of letting Dictionary.Add throw
					// ArgumentException.
					if (syncList.ContainsKey(syncFileName))
					{
						throw new FormIllegalDocumentException("xPath:" + XPATH_DATAROOT + xPathStr + XPATH_RULE_SYNC + XPATH_RULE_SYNC_FILE, 114, "getSyncList");
					}
					else
					{
						syncList.Add(syncFileName, syncPath);
					}
				}
				return syncList;
			}
			finally
			{
				FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
			}
		}
	}
}
