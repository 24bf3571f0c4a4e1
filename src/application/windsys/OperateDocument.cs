/*
 * Parses form XML text into an XmlDocument, reads element values and node lists by walking
 * slash-separated paths over child elements, and writes documents back out as indented UTF-8 text.
 * parse strips the declaration and the first xml-stylesheet instruction before loading, and it
 * marks childless elements as empty; getXMLString adds a declaration when one is missing. Every
 * path lookup goes through the two private getNodesByTagName overloads, and getValuesByXPath,
 * getFormID, getFormVersion and getStyleSheet are built on getValuesByRelativeXPath. Seventeen of
 * the nineteen public methods write FormeGovLogger start and end messages, with the end message in
 * a finally block so it is written even when an exception escapes; extracts and isLeafElement do
 * not log. decimalToHex and hexToDecimal convert between plain text and hexadecimal character
 * references.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Linq;

namespace zentaLio.application.windsys;

/// <summary>
/// XMLの操作の為の関数を特化させて定義するユーティリティクラスです。
/// </summary>
internal static class OperateDocument
{

      // 共通－クラス識別番号
      private const string CLASS_NO = "23";

    // XMLヘッダの前半
    private const string XML_DECLARE_HEADER = "<?xml ";
    // XMLヘッダの後半
    private const string XML_DECLARE_HEADER_END = "?>";
    // XMLのスタイルシート処理命令の前半
    private const string XML_PROCESSING_INSTRUCTION_STYLESHEET = "<?xml-stylesheet";
    // XMLの処理命令の後半
    private const string XML_PROCESSING_INSTRUCTION_END = "?>";
    // Xmlの処理命令のstyle指定の名前
    private const string TAG_XML_STYLESHEET_HEADER = "xml-stylesheet";
    // XPath：ルート要素
    private const string XPATH_DATAROOT = "DataRoot";
    // XPath：様式ID
    private const string XPATH_FORM_ID = XPATH_DATAROOT + "/様式ID";
    // XPath：様式バージョン
    private const string XPATH_FORM_VERSION = XPATH_DATAROOT + "/様式バージョン";
    // XPath：スタイルシート
    private const string XPATH_STYLESHEET = XPATH_DATAROOT + "/STYLESHEET";

      /// <summary>
      /// (様式ロジック-393) xmlDocで渡されるxml文字列が適正な書式であるかチェックし、適正な書式であれば、<br />
      /// XmlDocument操作可能なオブジェクトを返却する。<br />
      /// 不正な形式である場合は、エラーメッセージを返却する。<br />
      /// </summary>
      /// <param name="xmlDoc">xmlドキュメント文字列</param>
      /// <returns>生成されたDocumentオブジェクト</returns>
      /// <exception cref="FormApplicationException">エンコードに失敗した場合に発生。</exception>
      public static XmlDocument parse(string xmlDoc)
      {
            FormeGovLogger.writeStartMessage(nameof(OperateDocument), MethodBase.GetCurrentMethod().Name);
            MemoryStream bais = null;
            try
            {
                  // XMLヘッダーが指定されているかチェック
                  string body = xmlDoc;
                  // The search string ends in a space, so "<?xml-stylesheet" does not match it and
                  // only a declaration triggers the cut. The declaration is found anywhere in the
                  // text, and everything up to and including the first "?>" is dropped: "<?xml
                  // version=\"1.0\"?>\r\n<DataRoot>" becomes "\r\n<DataRoot>". The body is later
                  // encoded as UTF-8, so dropping the declaration also keeps an encoding named in
                  // it from being applied to those bytes.
                  if (body.IndexOf(XML_DECLARE_HEADER) != -1)
                  {
                        body = body.Substring(body.IndexOf(XML_DECLARE_HEADER_END) + 2);
                  }
                  // xml-stylesheetの処理命令を除去
                  int pos = body.IndexOf(XML_PROCESSING_INSTRUCTION_STYLESHEET);
                  // Only the first xml-stylesheet instruction is removed, from its "<?" through
                  // the next "?>" after it, and the text on either side is joined directly.
                  // Leading CR and LF are then trimmed, because whitespace is preserved and a
                  // leading line break would otherwise load as a whitespace node ahead of the root
                  // element.
                  if (pos != -1)
                  {
                        int tagEnd = body.IndexOf(XML_PROCESSING_INSTRUCTION_END, pos);
                        body = body.Substring(0, pos) + body.Substring(tagEnd + 2);
                  }
                  // 先頭の CR/LF を除去する．
                  body = body.TrimStart('\r', '\n');
                  // メモリ上でバイト列Streamを構成
                  bais = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(body));
                  // 戻りオブジェクト生成
                  XmlDocument document = new XmlDocument();
                  // 行間を保持します
                  document.PreserveWhitespace = true;
                  // Documentの解析
                  document.Load(bais);
                  // Element要素を取得して、値が無い場合は、Element自体を空のタグにします。
                  var enumerator = document.GetElementsByTagName("*").GetEnumerator();
                  // GetElementsByTagName("*") yields every element in document order. An element
                  // whose InnerXml is empty, whether it was written <a></a> or <a/>, is marked
                  // IsEmpty. An element that holds only whitespace keeps that text as a child node
                  // and is left alone.
                  while (enumerator.MoveNext())
                  {
                        XmlElement element = (XmlElement)enumerator.Current;
                        if (string.IsNullOrEmpty(element.InnerXml))
                        {
                              // The element has no children, so this changes only how it is
                              // written: getXMLString then emits <a/> rather than <a></a>.
                              element.IsEmpty = true;
                        }
                  }
                  return document;
            }
            catch (EncoderFallbackException e)
            {
                  // Only EncoderFallbackException is wrapped, with CLASS_NO and sequence "003",
                  // and the other arguments are passed through as given. Other exceptions are not
                  // caught here, such as the XmlException that Load raises for a malformed body.
                  string errorInfo = "message:" + e.Message;
                  string sequenceNo = "003";
                  throw new FormApplicationException(2011, errorInfo, CLASS_NO, sequenceNo, (Exception)e, 130, "parse");
            }
            finally
            {
                  FormeGovLogger.writeEndMessage(nameof(OperateDocument), MethodBase.GetCurrentMethod().Name);
            }
      }

      /// <summary>
      /// (様式ロジック-394) 指定されたノードの値を取得する。
      ///
      /// 要素ノード（Element）で処理を呼び出した場合は、その要素のテキストノードの値を
      /// 取得する。
      /// テキストノードで処理を呼び出した場合は、自分自身のノードの値を取得する。
      /// </summary>
      /// <param name="node">ノードインスタンス</param>
      /// <returns>ノードの値</returns>
      public static string getValueByNode(XmlNode node)
      {
            // Only the first child is examined. For <a>x<b/>y</a> the result is "x", and for
            // <a><b/>x</a> it is null because the first child is an element. An element emptied by
            // parse has no children and also yields null, and so does a text node passed in
            // directly, since it has no children either.
            FormeGovLogger.writeStartMessage(nameof(OperateDocument), MethodBase.GetCurrentMethod().Name);
            try
            {
                  // ノードに子ノードが無い場合(空要素の場合)は、nullを返す。
                  if (!node.HasChildNodes)
                  {
                        return null;
                  }
                  XmlNode valueNode = node.FirstChild;
                  // ノードタイプ：TEXT_NODE, CDATA_SECTION_NODE または ENTITY_REFERENCE_NODEの位置にノードが無い場合は
                  // "値無し"を返す。
                  if (XmlNodeType.Text != valueNode.NodeType &&
                      XmlNodeType.CDATA != valueNode.NodeType &&
                      XmlNodeType.EntityReference != valueNode.NodeType)
                  {
                        // A whitespace-only first child, as in <a>\n<b/></a> or <a> </a> with
                        // whitespace preserved, is a Whitespace node rather than Text, so it also
                        // gives null.
                        return null;
                  }
                  // For a CDATA first child, the section's content is returned without the CDATA
                  // markup.
                  return valueNode.Value;
            }
            finally
            {
                  FormeGovLogger.writeEndMessage(nameof(OperateDocument), MethodBase.GetCurrentMethod().Name);
            }
      }

      /// <summary>
      /// (様式ロジック-395) 渡された指定ノードより、指定されたXPath式に該当する値(タグ間の文字列値)を取得する。<br />
      /// 値は文字列ArrayListにて返す。該当する値が無い場合は"null"を返す。<br />
      ///
      /// XPath構文は相対指定専用<br />
      /// （nodeで指定したノードが取得のスタートポイント）
      /// </summary>
      /// <param name="node">Nodeインスタンス</param>
      /// <param name="xPath">XPath式</param>
      /// <returns>値配列</returns>
      public static ArrayList getValuesByRelativeXPath(XmlNode node, string xPath)
      {
            FormeGovLogger.writeStartMessage(nameof(OperateDocument), MethodBase.GetCurrentMethod().Name);
            try
            {
                  // The list is created lazily inside the loop. The node lookup returns either
                  // null or a non-empty list, so the result is null only when no node matched;
                  // otherwise it holds one entry per matched node, in match order.
                  ArrayList valueList = null;
                  // 取得対象ノードを取得
                  ArrayList targetList = getNodesByRelativeXPath(node, xPath);
                  // 対象ノードが無い場合(指定ノードが存在しない場合)
                  if (targetList == null)
                  {
                        return null;
                  }
                  // 対象ノード分繰り返して値(タグ間の文字列値)を取得
                  int targetListSize = targetList.Count;
                  for (int i = 0; i < targetListSize; i++)
                  {
                        valueList ??= new ArrayList();
                        // ノードより値を取得
                        string tmpStr = getValueByNode((XmlNode)targetList[i]);
                        valueList.Add(tmpStr);
                  }
                  return valueList;
            }
            finally
            {
                  FormeGovLogger.writeEndMessage(nameof(OperateDocument), MethodBase.GetCurrentMethod().Name);
            }
      }

      /// <summary>
      /// (様式ロジック-396) 渡されたノードからxpath指定に該当したノード群を渡す。<br />
      /// 条件を満たすノードが無い場合はnullが返される<br />
      /// 指定ノードが取得のスタートポイント。<br />
      /// </summary>
      /// <param name="node">Nodeインスタンス</param>
      /// <param name="xPath">xPath文字列</param>
      /// <returns>ノード群</returns>
      public static ArrayList getNodesByRelativeXPath(XmlNode node, string xPath)
      {
            FormeGovLogger.writeStartMessage(nameof(OperateDocument), MethodBase.GetCurrentMethod().Name);
            try
            {
                  const string slash = "/";
                  // Empty segments are dropped, so "/DataRoot//様式ID/" is walked as DataRoot and
                  // then 様式ID. Predicates, attributes and axes are not interpreted: a segment such
                  // as "a[1]" is compared literally with tag names. A path that is empty or
                  // contains only slashes has no segments and yields null.
                  string[] tagNames = xPath.Split(slash, StringSplitOptions.RemoveEmptyEntries);
                  int tagNameLength = tagNames.Length;
                  if (tagNameLength == 0)
                  {
                        return null;
                  }
                  // The walk starts from a list holding only the start node, and each segment
                  // replaces the list with the matching element children of all current nodes.
                  // Starting from an XmlDocument, the first segment is compared with the root
                  // element's name, so "DataRoot/様式ID" first collects DataRoot and then its 様式ID
                  // children.
                  ArrayList nodeList = new ArrayList { node };
                  foreach (string tagName in tagNames)
                  {
                        // The list overload returns an empty list rather than null when nothing
                        // matches, so the count check is what stops the walk. A list returned from
                        // here is therefore never empty.
                        nodeList = getNodesByTagName(nodeList, tagName);
                        // 取得されたノード群が無い場合、nullに設定し、処理終了
                        if (nodeList == null || nodeList.Count == 0)
                        {
                              return null;
                        }
                  }
                  return nodeList;
            }
            finally
            {
                  FormeGovLogger.writeEndMessage(nameof(OperateDocument), MethodBase.GetCurrentMethod().Name);
            }
      }

      /// <summary>
      /// (様式ロジック-397) タグ出力による添字指定が可能 <br/>
      /// 渡されたノードからxpath指定に該当したノード群を渡す。<br />
      /// 条件を満たすノードが無い場合はnullが返される<br />
      /// 指定ノードが取得のスタートポイント。<br />
      /// </summary>
      /// <param name="node">Nodeインスタンス</param>
      /// <param name="xpath">xPath文字列</param>
      /// <returns>ノード群</returns>
      public static ArrayList getNodesByRelativeOrderXPath(XmlNode node, string xpath)
      {
            FormeGovLogger.writeStartMessage(nameof(OperateDocument), MethodBase.GetCurrentMethod().Name);
            try
            {
                  string[] array = null;
                  const string regex = @"[\[\]]";
                  ArrayList tmpList = new ArrayList();
                  tmpList.Add(node);
                  const string slash = "/";
                  // Each segment is split on both square brackets, and empty pieces are dropped.
                  // "項目" gives one piece, "項目[2]" gives "項目" and "2", and "a[1][2]" gives three
                  // pieces.
                  foreach (string xpathArray in xpath.Split(slash, StringSplitOptions.RemoveEmptyEntries))
                  {
                        array = Regex.Split(xpathArray, regex);
                        List<string> tmpListStr = array.ToList();
                        tmpListStr.RemoveAll(c => c.Equals(string.Empty));
                        array = tmpListStr.ToArray();
                        // 要素数で分岐
                        switch (array.Length)
                        {
                              // A segment without an index collects every matching child of every
                              // current node, the same way getNodesByRelativeXPath does.
                              case 1:
                                    tmpList = getNodesByTagName(tmpList, xpathArray);
                                    // 対象ノードが無い場合、nullを返し、処理終了
                                    if (tmpList == null || tmpList.Count == 0)
                                    {
                                          return null;
                                    }
                                    continue;
                              case 2:
                                    // The index counts from 1 and is applied to each current node
                                    // separately. Parents with fewer matches are skipped: for
                                    // "行[2]" over two parents holding three and one 行 children,
                                    // only the first parent's second 行 is kept. Int32.Parse throws
                                    // FormatException for a non-numeric index such as "a[x]", and
                                    // that exception is not caught here.
                                    int index = Int32.Parse(array[1]);
                                    ArrayList tExistNodes = new ArrayList();
                                    for (int i = 0; i < tmpList.Count; i++)
                                    {
                                          // The single-node overload returns null for a parent
                                          // with no children at all, and the null check covers
                                          // that case.
                                          ArrayList tmpParentList = getNodesByTagName((XmlNode)tmpList[i], array[0]);
                                          if (tmpParentList != null && tmpParentList.Count >= index)
                                          {
                                                tExistNodes.Add(tmpParentList[index - 1]);
                                          }
                                    }
                                    if (tExistNodes.Count == 0)
                                    {
                                          return null;
                                    }
                                    tmpList = tExistNodes;
                                    continue;
                              // A segment that splits into zero, or into three or more, pieces
                              // leaves the current list unchanged, and the walk moves on to the
                              // next segment.
                              default:
                                    continue;
                        }
                  }
                  // Every step that finds nothing returns early, so the list is not empty at this
                  // point. When the path has no segments, the list still holds just the start node
                  // and that list is returned, whereas getNodesByRelativeXPath returns null for
                  // such a path.
                  if (tmpList.Count == 0)
                  {
                        tmpList = null;
                  }
                  return tmpList;
            }
            finally
            {
                  FormeGovLogger.writeEndMessage(nameof(OperateDocument), MethodBase.GetCurrentMethod().Name);
            }
      }

      /// <summary>
      /// (様式ロジック-398) ノードから指定されたタグ名のついた子ノードを取得する。<br />
      /// 子ノードが存在しない場合及び指定されたタグ名(name)を持つ子ノードが存在しない場合は<br />
      /// "null"を返す。
      /// </summary>
      /// <param name="node">Nodeインスタンス</param>
      /// <param name="name">タグ名</param>
      /// <returns>指定タグ名のノード配列</returns>
      private static ArrayList getNodesByTagName(XmlNode node, string name)
      {
            // Null is returned only when the node has no children at all. When it has children but
            // none is an element with exactly this name, the result is an empty list. Name
            // includes any namespace prefix, and the comparison is case-sensitive.
            ArrayList arrayList = null;
            XmlNodeList child_nodes = node.ChildNodes;
            int child_count = child_nodes.Count;

            // 子ノードが存在する場合
            if (child_count > 0)
            {
                  arrayList = new ArrayList();
                  for (int index = 0; index < child_count; index++)
                  {
                        XmlNode child = child_nodes.Item(index);
                        // 子ノードのタグ名が指定されたタグ名と一致することを確認
                        if (XmlNodeType.Element == child.NodeType && name.Equals(child.Name))
                        {
                              arrayList.Add(child);
                        }
                  }
            }
            return arrayList;
      }

      /// <summary>
      /// (様式ロジック-399) ノードリストから指定されたタグ名のついた子ノードを取得する。<br />
      /// 子ノードが存在しない場合及び指定されたタグ名(name)を持つ子ノードが存在しない場合は、"null"を返す。
      /// </summary>
      /// <param name="nodeList">Nodeリスト</param>
      /// <param name="tagName">tag名</param>
      /// <returns>取得ノード配列</returns>
      private static ArrayList getNodesByTagName(ArrayList nodeList, string tagName)
      {
            // 指定されたタグ名のつくノードの検索を行う
            if (nodeList == null || nodeList.Count == 0)
            {
                  // Null is returned only for null or empty input. Otherwise the result is a
                  // possibly empty list of matching element children, gathered parent by parent
                  // and in child order within each parent.
                  return null;
            }
            ArrayList tmpList = new ArrayList();
            int nodeListSize = nodeList.Count;
            for (int i = 0; i < nodeListSize; i++)
            {
                  XmlNodeList childList = ((XmlNode)nodeList[i]).ChildNodes;
                  int childListSize = childList.Count;
                  for (int j = 0; j < childListSize; j++)
                  {
                        XmlNode child = childList.Item(j);
                        // Text, comment, whitespace and processing-instruction children never
                        // match, because only element nodes are compared.
                        if (child.NodeType == XmlNodeType.Element && child.Name.Equals(tagName))
                        {
                              tmpList.Add(child);
                        }
                  }
            }
            return tmpList;
      }

      /// <summary>
      /// (様式ロジック-400) 指定したノードが持つすべての子孫ノードを再帰的に探索する
      /// 各ノードのタグ階層構造とその階層のノードリストの関連付けを行ってXMLドキュメントの特定の
      /// 階層をXPathのように指定して取り出す。
      /// </summary>
      /// <param name="map">タグ階層構造とその階層のノードリストを関連付けるマップオブジェクト</param>
      /// <param name="xpath">XPath形式のタグ階層</param>
      /// <param name="node">探索開始ノード</param>
      public static void extracts(Hashtable map, string xpath, XmlNode node)
      {
            // A node that is not an element is ignored together with everything beneath it. If the
            // XmlDocument itself is passed instead of its root element, nothing is recorded,
            // because the document node is not an element.
            if (node.NodeType == XmlNodeType.Element)
            {
                  StringBuilder xpathBuilder = new StringBuilder();
                  // The key is the parent's key, a slash and this element's name. Called with ""
                  // on the root, the root gets "/DataRoot" and its 様式ID child gets
                  // "/DataRoot/様式ID".
                  xpathBuilder.Append(xpath).Append("/").Append(node.Name);
                  string key = xpathBuilder.ToString();
                  // The caller owns map, and it is filled in place, so repeated calls append to
                  // the same lists. Elements that share a tag path, such as repeated siblings or
                  // children of same-named parents, collect in one list in depth-first document
                  // order.
                  ArrayList nodeList = (ArrayList)map[key];

                  // マップのキーが存在しない場合
                  if (nodeList == null)
                  {
                        // ノードリストを新規に作成する
                        ArrayList newList = new ArrayList();
                        newList.Add(node);
                        // 新規ノードリストをマップオブジェクトに登録する
                        map[key] = newList;
                  }
                  else
                  {
                        // キーのリストに新規ノードを追加する
                        nodeList.Add(node);
                  }

                  // 子ノードをもっている場合は、子ノードも巡回する
                  if (node.HasChildNodes)
                  {
                        XmlNodeList childNodeList = node.ChildNodes;
                        int childNodeCount = childNodeList.Count;

                        for (int i = 0; i < childNodeCount; i++)
                        {
                              // Each child is visited with this element's key as its prefix, so a
                              // key has one segment per level of nesting.
                              extracts(map, key, childNodeList.Item(i));
                        }
                  }
            }

      }

      /// <summary>
      /// (様式ロジック-401) Documentインスタンスに整形されたXMLを返す。<br />
      /// XML宣言が無い場合は宣言を出力する。また、XML宣言は最初の行に出力する。<br />
      /// 
      /// 通常、XMLは同一行の開始および終了タグと子のタグ群は改行を入れてフォーマットされる<br />
      /// </summary>
      /// <param name="document">XMLDocumentインスタンス</param>
      /// <returns>XMLドキュメント書式</returns>
      public static string getXMLString(XmlDocument document)
      {
            FormeGovLogger.writeStartMessage(nameof(OperateDocument), MethodBase.GetCurrentMethod().Name);
            try
            {
                  // The text is built in memory. The writer indents with "\n" line breaks, and the
                  // stream is read back as a string at the end.
                  MemoryStream baos = new MemoryStream();
                  XmlWriterSettings settings = new XmlWriterSettings();
                  settings.Indent = true;
                  settings.NewLineChars = "\n";
                  settings.OmitXmlDeclaration = false;
                  XmlWriter utf8Writer = XmlWriter.Create(baos, settings);
                  // Only the document's first child is checked, and a document from parse has no
                  // declaration. When the declaration is missing, a version 1.0, UTF-8 declaration
                  // is prepended and the whole document is re-parsed through InnerXml. The
                  // caller's document is changed by this and keeps the declaration afterwards.
                  if (document.FirstChild.NodeType != XmlNodeType.XmlDeclaration)
                  {
                        XmlDeclaration decl = document.CreateXmlDeclaration("1.0", "UTF-8", null);
                        document.InnerXml = decl.OuterXml + document.InnerXml;
                  }
                  // WriteContentTo writes every child of the document, including the declaration,
                  // which stays at the top. Flushing the writer pushes buffered output into the
                  // stream before the stream is rewound to position 0 and read.
                  document.WriteContentTo(utf8Writer);
                  utf8Writer.Flush();
                  baos.Flush();
                  baos.Position = 0;

                  // XmlWriter writes an empty element as "<a />", and the replace turns every
                  // occurrence of " />" anywhere in the text into "/>", giving "<a/>".
                  return new StreamReader(baos).ReadToEnd().Replace(" />", "/>");
            }
            catch (IOException e)
            {
                  // An IOException during writing is wrapped with CLASS_NO and sequence "002".
                  string errorInfo = "message:" + e.Message;
                  string sequenceNo = "002";
                  throw new FormApplicationException(9999, errorInfo, CLASS_NO, sequenceNo, (Exception)e, 510, "getXMLString");
            }
            finally
            {
                  FormeGovLogger.writeEndMessage(nameof(OperateDocument), MethodBase.GetCurrentMethod().Name);
            }
      }

      /// <summary>
      /// (様式ロジック-402) Documentオブジェクトから指定したタグ名称を持つ値(タグ間の文字列値)を返す。<br />
      /// 尚且つ、テキストノード要素が空の場合は、空白が返される。<br />
      ///
      /// 渡されたタグ名に一致した値が無い場合は、"null"を返す。<br />
      /// </summary>
      /// <param name="document">XMLDocumentインスタンス</param>
      /// <param name="tagName">指定タグ名</param>
      /// <returns>値配列</returns>
      public static ArrayList getValuesByTagName(XmlDocument document, string tagName)
      {
            FormeGovLogger.writeStartMessage(nameof(OperateDocument), MethodBase.GetCurrentMethod().Name);
            try
            {
                  // 該当するタグ名のノードをドキュメントから取得
                  XmlNodeList nodeList = document.GetElementsByTagName(tagName);
                  // 取得値が格納される配列
                  ArrayList valueList = null;
                  int nodeListSize = nodeList.Count;

                  for (int i = 0; i < nodeListSize; i++)
                  {

                        // 取得値
                        string tmpStr = null;

                        // 該当するタグのノードを取得
                        XmlNode node = nodeList.Item(i);

                        // テキストノード要素が無い場合は、空のタグとして保持する
                        if (node.HasChildNodes == false)
                        {
                              // Unlike getValueByNode, an element with no children yields ""
                              // rather than null. So <a/> gives "", while <a><b/></a> and a
                              // whitespace-only <a> </a> still give null, because their first
                              // child is not Text, CDATA or an entity reference.
                              tmpStr = string.Empty;
                        }

                        else
                        {
                              // テキストノード要素を取得
                              XmlNode tmp = node.FirstChild;

                              // タイプチェック
                              if (XmlNodeType.Text == tmp.NodeType || XmlNodeType.CDATA == tmp.NodeType || XmlNodeType.EntityReference == tmp.NodeType)
                              {
                                    tmpStr = tmp.Value;
                              }
                        }

                        // 値配列を初期化
                        valueList ??= new ArrayList();
                        // 追記
                        valueList.Add(tmpStr);
                  }

                  // Null is returned when no element has the name; otherwise the list has one
                  // entry per element.
                  return valueList;
            }
            finally
            {
                  FormeGovLogger.writeEndMessage(nameof(OperateDocument), MethodBase.GetCurrentMethod().Name);
            }
      }

      /// <summary>
      /// (様式ロジック-403) Documentオブジェクトから指定したXPathに該当する値(タグ間の文字列値)を返す。<br />
      ///
      /// 読み出したインスタンス自体がルート要素から始まる(DataRootから始まる)。<br />
      /// よって、XPathの式は「DataRoot/様式ID」のようにルート要素(DataRoot)から先を記述する。<br />
      /// なお値がない場合も同様に"null"値を返す。
      /// </summary>
      /// <param name="document">XMLDocumentインスタンス</param>
      /// <param name="xPath">XPath</param>
      /// <returns>値配列</returns>
      public static ArrayList getValuesByXPath(XmlDocument document, string xPath)
      {
            // The document itself is the start node, so the path must begin with the root
            // element's name, as in "DataRoot/様式ID". A path that omits it matches nothing and
            // yields null.
            FormeGovLogger.writeStartMessage(nameof(OperateDocument), MethodBase.GetCurrentMethod().Name);
            try
            {
                  // 指定されたXPathに該当した値を全て取得
                  return getValuesByRelativeXPath(document, xPath);
            }
            finally
            {
                  FormeGovLogger.writeEndMessage(nameof(OperateDocument), MethodBase.GetCurrentMethod().Name);
            }
      }

      /// <summary>
      /// 	(様式ロジック-404) XPathより該当するノード群の取得
      /// </summary>
      /// <param name="document">XMLDocumentインスタンス</param>
      /// <param name="xPath">XPath文字列</param>
      /// <returns>ノード群</returns>
      public static ArrayList getNodesByXPath(XmlDocument document, string xPath)
      {
            // The start rule is the same, but nodes are returned instead of values. The result is
            // null when any step finds nothing or when the path has no segments.
            FormeGovLogger.writeStartMessage(nameof(OperateDocument), MethodBase.GetCurrentMethod().Name);
            try
            {
                  // 渡されたxpath指定に該当したノード群を渡す。
                  // 条件を満たすノードが無い場合はnullが返される
                  return getNodesByRelativeXPath(document, xPath);
            }
            finally
            {
                  FormeGovLogger.writeEndMessage(nameof(OperateDocument), MethodBase.GetCurrentMethod().Name);
            }
      }

      /// <summary>
      /// (様式ロジック-405) 渡されたxpath指定に該当したノード群を渡す。<br />
      /// 条件を満たすノードが無い場合はnullが返される
      /// </summary>
      /// <param name="document">XMLDocumentインスタンス</param>
      /// <param name="xpath">形式：XPath指定 　例DataRoot/テキスト領域/</param>
      /// <returns>ノード群</returns>
      public static ArrayList getNodesByOrderXPath(XmlDocument document, string xpath)
      {
            // Segments may carry a one-based "[n]" index. A path with no segments returns a list
            // holding only the document.
            FormeGovLogger.writeStartMessage(nameof(OperateDocument), MethodBase.GetCurrentMethod().Name);
            try
            {
                  // 渡されたxpath指定に該当したノード群を渡す。
                  // 条件を満たすノードが無い場合はnullが返される
                  return getNodesByRelativeOrderXPath(document, xpath);
            }
            finally
            {
                  FormeGovLogger.writeEndMessage(nameof(OperateDocument), MethodBase.GetCurrentMethod().Name);
            }
      }

      /// <summary>
      /// (様式ロジック-406) 渡されたノードが末端のタグかどうかを検査する。
      /// </summary>
      /// <param name="node">タグノード</param>
      /// <returns>末端ならtrue/末端以外ならfalse</returns>
      public static bool isLeafElement(XmlNode node)
      {
            // Nodes that are not elements, including the document, are never leaves.
            if (node.NodeType != XmlNodeType.Element)
            {
                  return false;
            }
            XmlNodeList nodeList = node.ChildNodes;
            int listSize = nodeList.Count;
            // An element is a leaf when none of its children is an element, so <a/>, <a>text</a>
            // and <a><!--c--></a> all give true.
            for (int index = 0; index < listSize; index++)
            {
                  if (nodeList.Item(index).NodeType == XmlNodeType.Element)
                  {
                        return false;
                  }
            }
            return true;
      }

      /// <summary>
      /// (様式ロジック-407) XMLDocumentに格納されている様式IDを取得する
      /// </summary>
      /// <param name="document">Document</param>
      /// <returns>様式ID</returns>
      public static string getFormID(XmlDocument document)
      {
            FormeGovLogger.writeStartMessage(nameof(OperateDocument), MethodBase.GetCurrentMethod().Name);
            try
            {
                  // 様式IDを取得
                  ArrayList valueList = getValuesByXPath(document, XPATH_FORM_ID);
                  // 取得値チェック
                  if (valueList is null)
                  {
                        // The DataRoot/様式ID path found nothing. This includes a root element with
                        // any name other than DataRoot.
                        StringBuilder xPathBuilder = new StringBuilder();
                        xPathBuilder.Append("xPath:").Append(XPATH_FORM_ID);
                        throw new FormIllegalDocumentException(xPathBuilder.ToString(), 676, "getFormID");
                  }
                  // More than one 様式ID directly under DataRoot is also treated as an illegal
                  // document.
                  if (valueList.Count > 1)
                  {
                        StringBuilder xPathBuilder = new StringBuilder();
                        xPathBuilder.Append("xPath:").Append(XPATH_FORM_ID);
                        throw new FormIllegalDocumentException(xPathBuilder.ToString(), 683, "getFormID");
                  }
                  // A single element that is empty, whitespace-only or starts with a child element
                  // yields null here. It raises FormNotExpectedElementException instead, so the
                  // exception type separates an absent element from an element without a value.
                  if (valueList[0] is null)
                  {
                        StringBuilder xPathBuilder = new StringBuilder();
                        xPathBuilder.Append("xPath:").Append(XPATH_FORM_ID);
                        throw new FormNotExpectedElementException(xPathBuilder.ToString(), 690, "getFormID");
                  }
                  // The value is returned exactly as the first text child holds it, without
                  // trimming.
                  return (string)valueList[0];
            }
            finally
            {
                  FormeGovLogger.writeEndMessage(nameof(OperateDocument), MethodBase.GetCurrentMethod().Name);
            }
      }

      /// <summary>
      /// Documenrオブジェクトに保持されている様式バージョンを取得する。<br />
      /// 
      /// 条件：値があること、エレメントが無い場合はFormIllegalDocumentExceptionを返す 値が無い場合はFormNotExpectedElementExceptionを返す
      /// </summary>
      /// <param name="document">Documentインスタンス</param>
      /// <returns>様式バージョン</returns>
      public static string getFormVersion(XmlDocument document)
      {
            // Applies the same three checks as getFormID to DataRoot/様式バージョン: a missing or
            // repeated element raises FormIllegalDocumentException, and a single element without a
            // text value raises FormNotExpectedElementException.
            FormeGovLogger.writeStartMessage(nameof(OperateDocument), MethodBase.GetCurrentMethod().Name);
            try
            {
                  // 様式バージョンを取得
                  ArrayList valueList = getValuesByXPath(document, XPATH_FORM_VERSION);
                  // 取得値チェック
                  if (valueList is null)
                  {
                        StringBuilder xPathBuilder = new StringBuilder();
                        xPathBuilder.Append("xPath:").Append(XPATH_FORM_VERSION);
                        throw new FormIllegalDocumentException(xPathBuilder.ToString(), 718, "getFormVersion");
                  }
                  if (valueList.Count > 1)
                  {
                        StringBuilder xPathBuilder = new StringBuilder();
                        xPathBuilder.Append("xPath:").Append(XPATH_FORM_VERSION);
                        throw new FormIllegalDocumentException(xPathBuilder.ToString(), 725, "getFormVersion");
                  }
                  if (valueList[0] is null)
                  {
                        StringBuilder xPathBuilder = new StringBuilder();
                        xPathBuilder.Append("xPath:").Append(XPATH_FORM_VERSION);
                        throw new FormNotExpectedElementException(xPathBuilder.ToString(), 732, "getFormVersion");
                  }
                  return (string)valueList[0];
            }
            finally
            {
                  FormeGovLogger.writeEndMessage(nameof(OperateDocument), MethodBase.GetCurrentMethod().Name);
            }
      }

      /// <summary>
      /// (様式ロジック-408) Documentオブジェクトに保持されている"stylesheet".を取得する
      /// </summary>
      /// <param name="document">Documentインスタンス</param>
      /// <returns>StyleSheetName</returns>
      public static string getStyleSheet(XmlDocument document)
      {
            // Reads the STYLESHEET element under DataRoot, not the xml-stylesheet processing
            // instruction, and applies the same three checks as getFormID.
            FormeGovLogger.writeStartMessage(nameof(OperateDocument), MethodBase.GetCurrentMethod().Name);
            try
            {
                  // StyleSheetを取得
                  ArrayList valueList = getValuesByXPath(document, XPATH_STYLESHEET);
                  if (valueList is null)
                  {
                        StringBuilder xPathBuilder = new StringBuilder();
                        xPathBuilder.Append("xPath:").Append(XPATH_STYLESHEET);
                        throw new FormIllegalDocumentException(xPathBuilder.ToString(), 761, "getStyleSheet");
                  }
                  if (valueList.Count > 1)
                  {
                        StringBuilder xPathBuilder = new StringBuilder();
                        xPathBuilder.Append("xPath:").Append(XPATH_STYLESHEET);
                        throw new FormIllegalDocumentException(xPathBuilder.ToString(), 768, "getStyleSheet");
                  }
                  if (valueList[0] is null)
                  {
                        StringBuilder xPathBuilder = new StringBuilder();
                        xPathBuilder.Append("xPath:").Append(XPATH_STYLESHEET);
                        throw new FormNotExpectedElementException(xPathBuilder.ToString(), 775, "getStyleSheet");
                  }
                  return (string)valueList[0];
            }
            finally
            {
                  FormeGovLogger.writeEndMessage(nameof(OperateDocument), MethodBase.GetCurrentMethod().Name);
            }
      }

      /// <summary>
      /// (様式ロジック-409) 渡されたxmlstringにXMLヘッダ<?xml version="1.1" encoding="UTF-8"?>が存在するかチェック
      /// </summary>
      /// <param name="xmlstring">XML文字列</param>
      /// <returns>ヘッダがあればtrue/無ければflase</returns>
      public static bool hasXMLHeader(string xmlstring)
      {
            FormeGovLogger.writeStartMessage(nameof(OperateDocument), MethodBase.GetCurrentMethod().Name);
            try
            {
                  // Null input and strings shorter than six characters return false before
                  // Substring is reached.
                  if (xmlstring is null || xmlstring.Length < XML_DECLARE_HEADER.Length)
                  {
                        return false;
                  }
                  // The first six characters are compared with "<?xml " exactly and
                  // case-sensitively. Leading whitespace gives false, and so does a string that
                  // starts with "<?xml-stylesheet", because its sixth character is '-' rather than
                  // a space.
                  string tedaChk = xmlstring.Substring(0, 6);

                  if (XML_DECLARE_HEADER != tedaChk)
                  {
                        return false;
                  }
                  return true;
            }
            finally
            {
                  FormeGovLogger.writeEndMessage(nameof(OperateDocument), MethodBase.GetCurrentMethod().Name);
            }
      }

      /// <summary>
      /// (様式ロジック-410) 渡されたDocumentにスタイルシートのXMLヘッダが存在するかチェック
      /// </summary>
      /// <param name="document">XMLDocumentインスタンス</param>
      /// <returns>スタイルシートならtrue/それ以外ならfalse</returns>
      public static bool hasStyleSheetHeader(XmlDocument document)
      {
            FormeGovLogger.writeStartMessage(nameof(OperateDocument), MethodBase.GetCurrentMethod().Name);
            try
            {
                  if (!document.HasChildNodes)
                  {
                        return false;
                  }
                  XmlNodeList nodeList = document.ChildNodes;
                  int listSize = nodeList.Count;
                  for (int i = 0; i < listSize; i++)
                  {
                        // Only the document's top-level children are checked, which is where
                        // processing instructions outside the root element sit. The name is
                        // compared ignoring case. A document loaded through parse has already lost
                        // its first xml-stylesheet instruction.
                        if (nodeList.Item(i).NodeType == XmlNodeType.ProcessingInstruction)
                        {
                              string tagName = nodeList.Item(i).Name;
                              if (String.Compare(TAG_XML_STYLESHEET_HEADER, tagName, true) == 0)
                              {
                                    return true;
                              }
                        }
                  }
                  return false;
            }
            finally
            {
                  FormeGovLogger.writeEndMessage(nameof(OperateDocument), MethodBase.GetCurrentMethod().Name);
            }
      }

      /// <summary>
      /// (様式ロジック-411) 指定された文字列に対して、10進数文字参照16進数表記(xml-stylesheetの処理命令の文字列をバイトコードで取り出すための形式)への変換処理
      /// </summary>
      /// <param name="str">文字列</param>
      /// <returns>変換文字列</returns>
      public static string decimalToHex(string str)
      {
            FormeGovLogger.writeStartMessage(nameof(OperateDocument), MethodBase.GetCurrentMethod().Name);
            try
            {
                  StringBuilder strBuilder = new StringBuilder();
                  // Each UTF-16 code unit becomes one reference in uppercase hex with no padding,
                  // so "A<" becomes "&#x41;&#x3C;". A character outside the Basic Multilingual
                  // Plane is written as two references, one per surrogate, and an empty string
                  // gives "".
                  foreach (char c in str.ToCharArray())
                  {
                        // 文字からcodePointを取得
                        Int32 codePoint = (Int32)c;
                        // 10進数表記の文字列から16進数表記の文字列へ変換
                        strBuilder.Append("&#x").Append(String.Format("{0:X}", codePoint)).Append(";");
                  }
                  return strBuilder.ToString();
            }
            finally
            {
                  FormeGovLogger.writeEndMessage(nameof(OperateDocument), MethodBase.GetCurrentMethod().Name);
            }
      }

      /// <summary>
      /// (様式ロジック-412) 指定された文字列に対して、16進数表記(xml-stylesheetの処理命令の文字列をバイトコードで取り出すための形式)から"文字"への変換処理
      /// </summary>
      /// <param name="hexString">変換文字列(16進数文字列)</param>
      /// <returns>変換文字列(10進数)</returns>
      /// <exception cref="FormApplicationException">16進数の文字としてパースできなかった場合に発生。</exception>
      public static string hexToDecimal(string hexString)
      {
            FormeGovLogger.writeStartMessage(nameof(OperateDocument), MethodBase.GetCurrentMethod().Name);
            try
            {
                  StringBuilder strBuilder = new StringBuilder();
                  // "&#x41;&#x42;" splits into "&#x41", "&#x42" and a trailing empty string. The
                  // empty string is skipped.
                  foreach (string str in hexString.Split(';'))
                  {
                        // The first three characters of each piece are dropped without being
                        // checked, and the rest is parsed as hex: "&#x3C" becomes 0x3C, which is
                        // 60, and then "<".
                        if (str.Length == 0) continue;
                        // 16進数表記の文字列から数値へ変換
                        var codePoint = Convert.ToInt32(str.Substring("&#x".Length), 16);
                        // コードポイントから文字へ変換
                        strBuilder.Append(char.ConvertFromUtf32(codePoint));
                  }
                  return strBuilder.ToString();
            }
            catch (ArgumentOutOfRangeException e)
            {
                  // ConvertFromUtf32 rejects surrogate values and values above 0x10FFFF with
                  // ArgumentOutOfRangeException, and Substring raises the same exception for a
                  // piece shorter than three characters; both cases are wrapped as sequence "004".
                  string errorInfo = "message:" + e.Message;
                  string sequenceNo = "004";
                  throw new FormApplicationException(9999, errorInfo, CLASS_NO, sequenceNo, (Exception)e, 896, "hexToDecimal");
            }
            catch (FormatException e)
            {
                  // Non-hex characters after the prefix, as in "&#xZZ", raise FormatException,
                  // which is wrapped as sequence "005".
                  string errorInfo = "message:" + e.Message;
                  string sequenceNo = "005";
                  throw new FormApplicationException(9999, errorInfo, CLASS_NO, sequenceNo, (Exception)e, 900, "hexToDecimal");
            }
            finally
            {
                  FormeGovLogger.writeEndMessage(nameof(OperateDocument), MethodBase.GetCurrentMethod().Name);
            }
      }
}
