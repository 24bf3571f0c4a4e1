/*
 * Reads item mapping entries from a form document. The constructor gathers every map element in
 * document order and refuses a document with none. The other methods address an entry by its
 * zero-based index into that list, so valid indexes run from 0 to getItemCount() - 1. getItemName
 * and getItemXPath scan an entry's direct children for the first child with the matching name and
 * take the Value of that child's first node. getItemXPath consults isRepeatItem to decide whether
 * a missing XPath is acceptable.
 */
using System;
using System.Xml;
using zentaLio.application.windsys;


namespace zentaLio.application.minezo
{
	/// <summary>
	/// マッピング情報抽出クラス<br>
	/// </summary>
	internal class ItemXMLMapping
	{
		//ClassNo
		private const string CLASS_NO = "19";
		//mapタグ
		private const string ELEMENT_MAP = "map";
		//repeatタグ
		private const string ELEMENT_REPEAT = "repeat";
		//項目名タグ
		private const string ELEMENT_ITEMNAME = "itemName";
		//XPathタグ
		private const string ELEMENT_XPATH = "xpath";

		//マッピング情報
		private readonly XmlNodeList XmlNodeList;

		/// <summary>
		/// コンストラクタ<br>
		/// </summary>
		/// <param name="document"> 現在処理中のeLTAXFormのドキュメント </param>
		public ItemXMLMapping(XmlDocument document)
		{
			FormeGovLogger.writeStartMessage(GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);

			try
			{
				// GetElementsByTagName matches map elements at any depth, not only under the root.
				// The returned XmlNodeList is live, so it follows later edits to the document.
				XmlNodeList = document.GetElementsByTagName(ELEMENT_MAP);

				if (XmlNodeList.Count == 0)
				{
					//message:マッピング情報なし
					string message = "message:マッピング情報なし";
					string no = "001";
					// An empty mapping is fatal at construction, so every later call can assume at
					// least one entry exists.
					throw new FormApplicationException(9999, message, CLASS_NO, no, 57, ".ctor");
				}
			}
			finally
			{
				FormeGovLogger.writeEndMessage(GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// マッピング情報の要素数を返す<br>
		/// </summary>
		/// <returns> マッピング情報の要素数 </returns>
		public virtual int getItemCount()
		{
			return XmlNodeList.Count;
		}
		/// <summary>
		/// 指定インデックスの要素が、繰り返し定義されているかを返す<br>
		/// true:繰り返しあり<br>
		/// false:繰り返しなし<br>
		/// </summary>
		/// <param name="index">判断したい要素位置</param>
		/// <returns>繰り返し定義有無</returns>
		public virtual bool isRepeatItem(int index)
		{
			FormeGovLogger.writeStartMessage(GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);

			try
			{

				// Item returns null for an index outside 0..Count-1, and the HasChildNodes access
				// below would then throw NullReferenceException. Callers must stay in range.
				XmlNode node = XmlNodeList.Item(index);

				//指定インデックスの項目マッピング情報にrepeatタグがあるかを判定する
				if (node.HasChildNodes)
				{
					XmlNodeList nodeList = node.ChildNodes;
					int childLength = nodeList.Count;
					for (int i = 0; i < childLength; i++)
					{
						// Only direct children are examined, by exact, case-sensitive Name
						// including any prefix. A repeat element nested deeper is not found.
						if (nodeList.Item(i).Name.Equals(ELEMENT_REPEAT))
						{
							return true;
						}
					}
				}
				return false;
			}
			finally
			{
				FormeGovLogger.writeEndMessage(GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// 指定インデックスの要素から、項目名を返す<br>
		/// </summary>
		/// <param name="index"> 取得したい項目マッピング情報要素のインデックス </param>
		/// <returns> 指定した項目マッピング情報要素の項目名 </returns>
		public virtual string getItemName(int index)
		{
			FormeGovLogger.writeStartMessage(GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);

			try
			{

				string itemName = null;         //戻り値用文字列

				XmlNode itemMappingNode = XmlNodeList.Item(index);
				//指定されたindexからitemNameの値を取得する
				if (itemMappingNode.HasChildNodes)
				{
					XmlNodeList nodelist = itemMappingNode.ChildNodes;
					int childlength = nodelist.Count;
					for (int i = 0; i < childlength; i++)
					{
						XmlNode cnode = nodelist.Item(i);
						if (cnode.Name.Equals(ELEMENT_ITEMNAME))
						{
							// For an entry holding itemName with the text Name, the first child is
							// that text node and its Value is "Name". An empty element has no
							// child and ends the search with itemName still null. A first child
							// that is an element has a null Value. Only the first itemName child
							// is used.
							XmlNode itemNode = cnode.FirstChild;
							if (itemNode == null)
							{
								break;
							}
							itemName = itemNode.Value;
							break;
						}
					}
				}

				//もし、getした項目名がnullだったら、なんか変や! みたいな
				if (itemName == null)
				{
					//message:マッピング情報の項目名なし
					string message = "message:マッピング情報の項目名なし";
					string no = "002";
					// A missing, empty or non-text itemName all end here, so this method never
					// returns null.
					throw new FormApplicationException(9999, message, CLASS_NO, no, 128, "getItemName");
				}

				return itemName;
			}
			finally
			{
				FormeGovLogger.writeEndMessage(GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// 指定インデックスの要素から、XPathを返す<br>
		/// </summary>
		/// <param name="index"> 取得したい項目マッピング情報要素のインデックス </param>
		/// <returns>  指定した項目マッピング情報要素のXPath </returns>
		public virtual string getItemXPath(int index)
		{
			FormeGovLogger.writeStartMessage(GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);

			try
			{

				string itemXPath = null;        //対象項目のXPath

				XmlNode itemMappingNode = XmlNodeList.Item(index);
				//指定されたindexからXpathの値を取得する
				if (itemMappingNode.HasChildNodes)
				{
					XmlNodeList nodelist = itemMappingNode.ChildNodes;
					int childlength = nodelist.Count;
					for (int i = 0; i < childlength; i++)
					{
						XmlNode cnode = nodelist.Item(i);
						if (cnode.Name.Equals(ELEMENT_XPATH))
						{
							XmlNode itemNode = cnode.FirstChild;
							if (itemNode == null)
							{
								break;
							}
							itemXPath = itemNode.Value;
							break;
						}
					}
				}

				//もし、項目のXPathがnullだったら、繰り返しかチェック
				if (itemXPath == null && !isRepeatItem(index))
				{
					//message:マッピング情報の項目名のXPathなし
					string message = "message:マッピング情報の項目名のXPathなし";
					string no = "003";

					throw new FormApplicationException(9999, message, CLASS_NO, no, 168, "getItemXPath");
				}

				// For a repeat entry with no usable xpath child this returns null, so callers must
				// handle null for repeat items. For example, an entry with only itemName and
				// repeat children yields null, while the same entry without repeat throws. The
				// isRepeatItem call writes its own nested log messages.
				return itemXPath;
			}
			finally
			{
				FormeGovLogger.writeEndMessage(GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);
			}
		}
	}
}
