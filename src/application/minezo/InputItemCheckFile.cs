/*
 * Reads an input-check definition document. On construction it collects every checkItem element
 * under the checkRoot root, and callers pass each of those nodes back into the getters to read its
 * child values. Most getters ask OperateDocument for one named child relative to the given
 * checkItem node and throw FormIllegalDocumentException when more than one match comes back. A
 * child counts as required or optional only by whether a null result from the helper throws or
 * yields a default. Every reading method writes start and end log messages, with the end message
 * in finally so it appears even when an exception escapes.
 */
using System.Collections;
using System.Xml;
using zentaLio.application.windsys;


namespace zentaLio.application.minezo
{
	/// <summary>
	/// 入力チェック定義ファイルからの値取得を行うクラス
	/// </summary>
	internal class InputItemCheckFile
	{
		//チェック定義要素のXPath
		private const string XPATH_ROOT = "/checkRoot";
		/// <summary>
		/// This is the only absolute path. The names below are relative to a single checkItem node
		/// and are used only with the node passed to each getter.
		/// </summary>
		private const string XPATH_CHECKITEM = XPATH_ROOT + "/checkItem";
		private const string XPATH_XPATH = "xpath";
		private const string XPATH_ERRTAG = "errtag";
		private const string XPATH_REPEAT = "repeat";
		private const string XPATH_COLOR = "errorChangeBackColor";
		private const string XPATH_INPUTCHECK = "inputCheck";
		private const string XPATH_CORRELATIONCHECKITEM = "correlationCheckItem";

		/// <summary>
		/// チェック定義ファイルのドキュメント
		/// </summary>
		private readonly XmlDocument document;

		/// <summary>
		/// XML文書のチェック定義要素
		/// </summary>
		private ArrayList checkItemNodeList;

		public InputItemCheckFile(XmlDocument document)
		{
			this.document = document;

			// Extraction runs during construction, so getCheckItemNodeList has its result as soon
			// as the object exists. The document must already be loaded before it is passed in.
			extracts();
		}

		/// <summary>
		/// 情報抽出処理<br>
		/// 処理対象のFormXMLドキュメント<br>
		/// から情報を抽出する<br>
		/// </summary>
		private void extracts()
		{
			FormeGovLogger.writeStartMessage(GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);

			try
			{

				// The helper's result is stored as returned, with no null or emptiness check.
				// Callers of getCheckItemNodeList therefore see whatever it yields for a file with
				// no checkItem elements.
				checkItemNodeList = OperateDocument.getNodesByXPath(document, XPATH_CHECKITEM);

			}
			finally
			{
				FormeGovLogger.writeEndMessage(GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// チェック定義要素のNodeListを返す<br>
		/// </summary>
		/// <returns></returns>
		public virtual ArrayList getCheckItemNodeList()
		{
			return checkItemNodeList;
		}

		/// <summary>
		/// チェック定義要素から対象の項目要素のXPATH値<br>
		/// </summary>
		/// <param name="checkItemNode"></param>
		/// <returns></returns>
		public virtual string getItemXPath(XmlNode checkItemNode)
		{
			FormeGovLogger.writeStartMessage(GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);

			try
			{

				// A null list means the xpath child is treated as missing, and that is an error:
				// each checkItem must name its target item.
				ArrayList valueList = OperateDocument.getValuesByRelativeXPath(checkItemNode, XPATH_XPATH);
				if (valueList == null)
				{
					throw new FormIllegalDocumentException("XPATH:" + XPATH_XPATH, 112, "getItemXPath");
				}
				if (valueList.Count > 1)
				{
					//１つの項目要素には、対象のXPathは「１つ」だけなので
					throw new FormIllegalDocumentException("XPATH:" + XPATH_XPATH, 120, "getItemXPath");
				}

				// Only a single value gets past the checks above. A null entry is reported with
				// FormNotExpectedElementException, a different type from the one used for a
				// missing or duplicated child.
				string val = (string)valueList[0];
				if (val == null)
				{
					throw new FormNotExpectedElementException("XPATH:" + XPATH_XPATH, 128, "getItemXPath");
				}
				return val;
			}
			finally
			{
				FormeGovLogger.writeEndMessage(GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// チェック定義要素から対象の項目要素のタグ値のテキスト値<br>
		/// </summary>
		/// <param name="checkItemNode"></param>
		/// <returns></returns>
		public virtual string getItemTag(XmlNode checkItemNode)
		{
			FormeGovLogger.writeStartMessage(GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);

			try
			{

				ArrayList valueList = OperateDocument.getValuesByRelativeXPath(checkItemNode, XPATH_ERRTAG);
				if (valueList == null)
				{
					throw new FormIllegalDocumentException("XPATH:" + XPATH_ERRTAG, 158, "getItemTag");
				}
				if (valueList.Count > 1)
				{
					//１つの項目要素には、対象のタグは「１つ」だけなので
					throw new FormIllegalDocumentException("XPATH:" + XPATH_ERRTAG, 166, "getItemTag");
				}

				// Unlike getItemXPath, a null entry is returned to the caller as is and raises no
				// exception.
				return (string)valueList[0];
			}
			finally
			{
				FormeGovLogger.writeEndMessage(GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// チェック定義要素から対象の項目要素の繰り返し値<br>
		/// 要素が存在しない場合には、nullを返す<br>
		/// </summary>
		/// <returns></returns>
		public virtual string getRepeat(XmlNode checkItemNode)
		{
			FormeGovLogger.writeStartMessage(GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);

			try
			{

				ArrayList valueList = OperateDocument.getValuesByRelativeXPath(checkItemNode, XPATH_REPEAT);
				if (valueList == null)
				{
					//繰り返し要素は、任意なので
					return null;
				}
				if (valueList.Count > 1)
				{
					//繰り返し要素は、「１つ」だけなので
					throw new FormIllegalDocumentException("XPATH:" + XPATH_REPEAT, 202, "getRepeat");
				}
				// Only the absence of the repeat child is allowed. When it is present its value
				// must be non-null, so a caller that receives null knows the child was missing.
				string val = (string)valueList[0];
				if (val == null)
				{
					throw new FormNotExpectedElementException("XPATH:" + XPATH_REPEAT, 210, "getRepeat");
				}

				return val;
			}
			finally
			{
				FormeGovLogger.writeEndMessage(GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// チェック定義要素から対象の項目要素の入力チェック要素のNodeを返す<br>
		/// </summary>
		/// <returns></returns>
		public virtual XmlNode getInputCheckNode(XmlNode checkItemNode)
		{
			FormeGovLogger.writeStartMessage(GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);

			try
			{

				// The node itself is returned rather than its text, so the caller can navigate the
				// structure below inputCheck.
				ArrayList itemNodeList = OperateDocument.getNodesByRelativeXPath(checkItemNode, XPATH_INPUTCHECK);
				if (itemNodeList == null)
				{
					throw new FormIllegalDocumentException("XPATH:" + XPATH_INPUTCHECK, 236, "getInputCheckNode");
				}
				if (itemNodeList.Count > 1)
				{
					//入力チェック要素は、「１つ」だけなので
					throw new FormIllegalDocumentException("XPATH:" + XPATH_INPUTCHECK, 243, "getInputCheckNode");
				}
				return (XmlNode)itemNodeList[0];
			}
			finally
			{
				FormeGovLogger.writeEndMessage(GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// チェック定義要素に対象の項目要素の相関チェック要素があるかを返す<br>
		/// </summary>
		/// <returns></returns>
		public virtual bool hasCorrelationCheckItem(XmlNode checkItemNode)
		{
			FormeGovLogger.writeStartMessage(GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);

			try
			{

				bool result = false;

				ArrayList itemNodeList = OperateDocument.getNodesByRelativeXPath(checkItemNode, XPATH_CORRELATIONCHECKITEM);
				// Any non-null list counts as present. The number of correlationCheckItem children
				// is never checked, so several are accepted here.
				if (itemNodeList != null)
				{
					result = true;
				}
				return result;
			}
			finally
			{
				FormeGovLogger.writeEndMessage(GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// 入力項目が必須項目エラーの際に、W3Closeに赤色を設定するかを返す<br>
		/// 返す値は以下<br>
		/// true:あり<br>
		/// false:なし<br>
		/// </summary>
		/// <param name="checkItemNode"></param>
		/// <returns></returns>
		public virtual bool getItemCheckColor(XmlNode checkItemNode)
		{
			FormeGovLogger.writeStartMessage(GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);

			try
			{

				ArrayList valueList = OperateDocument.getValuesByRelativeXPath(checkItemNode, XPATH_COLOR);
				if (valueList == null)
				{
					//記載がない場合には、赤色制御は実施しない
					return false;
				}
				if (valueList.Count > 1)
				{
					//１つの項目要素で、チェック色は「１つ」だけ
					throw new FormIllegalDocumentException("XPATH:" + XPATH_COLOR, 295, "getItemCheckColor");
				}
				// Only presence is tested and the element's value is never read. Even a child
				// whose text is false yields true.
				return true;
			}
			finally
			{
				FormeGovLogger.writeEndMessage(GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);
			}
		}
	}

}
