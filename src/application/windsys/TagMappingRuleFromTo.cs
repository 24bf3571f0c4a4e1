/*
 * Wraps one transcription rule node (対応規則1 or 1g). extracts keeps its single 転記元 child and all its
 * 転記先 children, and the other methods read values out of those nodes on demand. getBaseFileName
 * and getBaseXPath read text under a given 転記元 node. getBaseFileReplaceStr concatenates values
 * looked up in a caller's document with literal 仕切り text. getTranscribeList turns each 転記先 into an
 * (XPath, file name) pair checked against an omission flag. Structural problems throw
 * FormIllegalDocumentException, whose message rebuilds a path from /タグマッピング, the rule element's
 * local name and the offending tags, with a distinct number per location.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Text;

namespace zentaLio.application.windsys
{
	/// <summary>
	/// 対応規則（FromTo）クラス
	/// </summary>
	internal class TagMappingRuleFromTo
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
		/// XPath:/taggingMapping/ruleList/from
		/// </summary>
		private const string XPATH_RULE_BASE = "/転記元";

		/// <summary>
		/// XPath:/taggingMapping/ruleList/from/fromFileName
		/// </summary>
		private const string XPATH_RULE_BASE_FILE = "/転記元ファイル名";

		/// <summary>
		/// XPath:/taggingMapping/ruleList/from/fromXPath
		/// </summary>
		private const string XPATH_RULE_BASE_PATH = "/転記元xpath";

		/// <summary>
		/// XPath:/taggingMapping/ruleList/to
		/// </summary>
		private const string XPATH_RULE_TRANSCRIBE = "/転記先";

		/// <summary>
		/// XPath:/taggingMapping/ruleList/to/toFileName
		/// </summary>
		private const string XPATH_RULE_TRANSCRIBE_FILE = "/転記先ファイル名";

		/// <summary>
		/// XPath:/taggingMapping/ruleList/to/toXPath
		/// </summary>
		private const string XPATH_RULE_TRANSCRIBE_PATH = "/転記先xpath";

		/// <summary>
		/// タグ名：転記元xpath
		/// </summary>
		private const string TAG_RULE_BASE_PATH = "転記元xpath";

		/// <summary>
		/// タグ名：仕切り
		/// </summary>
		private const string TAG_RULE_BASE_PARTITION = "仕切り";

		//////////// メンバ変数 ////////////

		/// <summary>
		/// 対応規則元ファイルリスト
		/// </summary>
		private XmlNode ruleBaseFile;

		/// <summary>
		/// 対応規則転記ファイルリスト
		/// </summary>
		private ArrayList ruleTranscribeFileList;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="node">XMLノード</param>
		public TagMappingRuleFromTo(XmlNode node)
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

			//XPath：転記元ファイル
			ArrayList nodes = OperateDocument.getNodesByRelativeXPath(node, XPATH_RULE_BASE);


			//XPath：転記元ファイルの取得
			if (nodes == null || nodes.Count > 1)
			{
				// A null result or more than one 転記元 is rejected with number 86. For a rule
				// element named 対応規則1, the message reads "xPath:/タグマッピング/対応規則1/転記元".
				throw new FormIllegalDocumentException("xPath:" + XPATH_DATAROOT + xPathStr + XPATH_RULE_BASE, 86, "extracts");
			}

			ruleBaseFile = (XmlNode)nodes[0];

			//XPath：転記先ファイル
			nodes = OperateDocument.getNodesByRelativeXPath(node, XPATH_RULE_TRANSCRIBE);

			//XPath：転記先ファイル/XPathの取得
			if (nodes == null)
			{
				// Any number of 転記先 entries is accepted here as long as the lookup is not null.
				// Their contents are checked later, one at a time, in getTranscribeData.
				throw new FormIllegalDocumentException("xPath:" + XPATH_DATAROOT + xPathStr + XPATH_RULE_TRANSCRIBE, 98, "extracts");
			}

			ruleTranscribeFileList = nodes;
		}

		/// <summary>
		/// 転記元ファイルタグを取得する
		/// </summary>
		/// <returns>転記元ファイルタグ</returns>
		public XmlNode getBaseFileTag()
		{
			return ruleBaseFile;
		}

		/// <summary>
		/// 転記元ファイル名を取得する
		/// </summary>
		/// <param name="baseNode">転記元ファイルタグ</param>
		/// <returns>転記元ファイル名</returns>
		public string getBaseFileName(XmlNode baseNode)
		{
			FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
			try
			{
				//XPath作成
				string xPathStr = string.Format(XPATH_RULE, baseNode.ParentNode.LocalName);
	
				//転記元ファイル名を取得
				ArrayList nodes = OperateDocument.getNodesByRelativeXPath(baseNode, XPATH_RULE_BASE_FILE);
				// A missing file name returns null to the caller instead of throwing, while
				// duplicate file names throw with number 135.
				if (nodes == null)
				{
					return null;
				}
	
				if (nodes.Count > 1)
				{
					throw new FormIllegalDocumentException("xPath:" + XPATH_DATAROOT + xPathStr + XPATH_RULE_BASE + XPATH_RULE_BASE_FILE, 135, "getBaseFileName");
				}
	
				//転記元ファイル名を返却
				return ((XmlNode)nodes[0]).InnerText;
			}
			finally
			{
				FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// 転記元XPathを取得する
		/// </summary>
		/// <param name="baseNode">転記元ファイルタグ</param>
		/// <returns>転記元Xpath</returns>
		public string getBaseXPath(XmlNode baseNode)
		{
			FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
			try
			{
				//転記元ファイルのパスを取得
				ArrayList nodes = OperateDocument.getNodesByRelativeXPath(baseNode, XPATH_RULE_BASE_PATH);
				// Returns the text of the first 転記元xpath, or an empty string when none exists.
				// Extra 転記元xpath entries are not rejected here.
				return (nodes != null && nodes.Count > 0) ? ((XmlNode)nodes[0]).InnerText : "";
			}
			finally
			{
				FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// 転記元のファイル名置き換え文字列を取得する
		/// </summary>
		/// <param name="baseNode">転記元ファイルタグ</param>
		/// <returns>置き換え文字列</returns>
		public string getBaseFileReplaceStr(XmlNode baseNode, XmlDocument document)
		{
			FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
			try
			{
				//XPath作成
				string xPathStr = string.Format(XPATH_RULE, baseNode.ParentNode.LocalName);

				//ファイル名を組み立て
				StringBuilder sb = new StringBuilder();
				bool hasPath = false;
				//転記元ファイルタグの子要素を走査
				foreach (XmlNode node in baseNode)
				{
					// Direct children of baseNode are visited in document order, so the output
					// follows the tag order. For example, 転記元xpath resolving to "ABC", then 仕切り
					// "_", then 転記元xpath resolving to "01" gives "ABC_01". Other children such as
					// 転記元ファイル名 add nothing.
					string label = node.LocalName;
					//XPathの場合
					if (label.Equals(TAG_RULE_BASE_PATH))
					{
						//定項目のXPath
						string fixedPath = node.InnerText;
						// The XPath text is evaluated against the document passed in, not against
						// the mapping file, and only the first matching node's InnerText is used.
						ArrayList nodes = OperateDocument.getNodesByOrderXPath(document, fixedPath);

						//置き換え文字列を算出
						if (nodes != null)
						{
							XmlNode childNode = (XmlNode)nodes[0];
							sb.Append(childNode.InnerText);
							hasPath = true;
						}
						else
						{
							string detailInfo = "xPath:" + fixedPath;
							string detailCode = "001";
							// An XPath that matches nothing in the target document is a warning,
							// C_WAR_3013 with detail 001, rather than an illegal-document error.
							throw new FormApplicationWarningException(ErrorDefine.C_WAR_3013, detailInfo, CLASS_NO, detailCode);
						}
					}
					//区切りの場合
					if (label.Equals(TAG_RULE_BASE_PARTITION))
					{
						sb.Append(node.InnerText);
					}
				}
				if (!hasPath)
				{
					// A 転記元 holding only 仕切り children, or no children at all, throws with number
					// 214. An unresolved 転記元xpath has already thrown above, so reaching this point
					// means none was present.
					throw new FormIllegalDocumentException("xPath:" + XPATH_DATAROOT + xPathStr + XPATH_RULE_BASE + XPATH_RULE_BASE_PATH, 214, "getBaseFileReplaceStr");
				}
				return sb.ToString();
			}
			finally
			{
				FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// 転記先のリストを取得する
		/// </summary>
		/// <param name="omissionFlag">省略フラグ</param>
		/// <returns>転記先情報リスト</returns>
		public List<KeyValuePair<string, string>> getTranscribeList(bool omissionFlag)
		{
			FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
			try
			{
				List<KeyValuePair<string, string>> transcribeList = new List<KeyValuePair<string, string>>();
				// One pair per stored 転記先, in document order. The first invalid destination aborts
				// the whole list.
				foreach (XmlNode node in ruleTranscribeFileList)
				{
					KeyValuePair<string, string> data = getTranscribeData(node, omissionFlag);
					transcribeList.Add(data);
				}
				return transcribeList;
			}
			finally
			{
				FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// 転記先情報(転記先PATH、転記先ファイル名)を取得する
		/// </summary>
		/// <param name="baseNode">ルールノード</param>
		/// <param name="omissionFlag">省略フラグ</param>
		/// <returns>転記先情報</returns>
		private KeyValuePair<string, string> getTranscribeData(XmlNode baseNode, bool omissionFlag)
		{
			FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
			try
			{
				//XPath作成
				string xPathStr = string.Format(XPATH_RULE, baseNode.ParentNode.LocalName);
				// fromFile starts empty, so a missing 転記先ファイル名 counts as blank in the
				// omission-flag check below.
				string fromFile = string.Empty;
				string fromPath = string.Empty;
				ArrayList nodes = OperateDocument.getNodesByRelativeXPath(baseNode, XPATH_RULE_TRANSCRIBE_FILE);
				// More than one 転記先ファイル名 throws with number 275. None is allowed here and leaves
				// fromFile empty.
				if (nodes != null && nodes.Count > 1)
				{
					throw new FormIllegalDocumentException("xPath:" + XPATH_DATAROOT + xPathStr + XPATH_RULE_TRANSCRIBE + XPATH_RULE_TRANSCRIBE_FILE, 275, "getTranscribeData");
				}
				if (nodes != null)
				{
					fromFile = ((XmlNode)nodes[0]).InnerText;
				}
				nodes = OperateDocument.getNodesByRelativeXPath(baseNode, XPATH_RULE_TRANSCRIBE_PATH);
				// Exactly one 転記先xpath is required; a missing or duplicated one throws with number
				// 291.
				if (nodes == null || nodes.Count > 1)
				{
					throw new FormIllegalDocumentException("xPath:" + XPATH_DATAROOT + xPathStr + XPATH_RULE_TRANSCRIBE + XPATH_RULE_TRANSCRIBE_PATH, 291, "getTranscribeData");
				}
				fromPath = ((XmlNode)nodes[0]).InnerText;

				//転記先ファイル名と省略フラグの整合性チェック
				if ((omissionFlag && !string.IsNullOrWhiteSpace(fromFile))
					|| !omissionFlag && string.IsNullOrWhiteSpace(fromFile))
				{
					// Reached when the flag and the file name disagree. When omissionFlag is true
					// the file name must be blank, and when it is false the name must be present.
					// For example, true with "b.xml", or false with "  ", both throw number 303.
					throw new FormIllegalDocumentException("xPath:" + XPATH_DATAROOT + xPathStr + XPATH_RULE_TRANSCRIBE + XPATH_RULE_TRANSCRIBE_FILE, 303, "getTranscribeData");
				}

				// The key is the destination XPath and the value the file name, which is empty
				// when omitted. Because the result is a List of pairs, the same XPath may appear
				// more than once.
				return new KeyValuePair<string, string>(fromPath, fromFile);
			}
			finally
			{
				FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
			}
		}
	}
}
