/*
 * Writes values into elements of an application XML document, addressed either by an indexed XPath
 * or by the last occurrence of a tag.
 */
using System.Collections;
using System.Xml;

namespace zentaLio.application.windsys;

/// <summary>
/// 申請書ファイルの操作クラス（タグマッピングによる転記先）
/// </summary>
class AppliFile : FormData
{
    private const string CLASS_NO = "02";

    public AppliFile(XmlDocument document) : base(document) { }

    /// <summary>XPath（添字指定可）で指定した要素の値を置き換える（要素の無いファイルはそのまま）</summary>
    public void replaceTagValue(string xpath, string value)
    {
        // When nothing matches, null is returned and the document is left unchanged. Otherwise
        // every matched node is overwritten.
        ArrayList nodes = OperateDocument.getNodesByOrderXPath(document, xpath);
        if (nodes == null)
        {
            return;
        }
        foreach (XmlNode node in nodes)
        {
            node.InnerText = value;
        }
    }

    /// <summary>指定タグ名の最後の要素の値を置き換える</summary>
    public void replaceLastTagValue(string tagName, string value)
    {
        XmlNodeList nodes = document.GetElementsByTagName(tagName);
        // The search covers the whole document. A missing tag is reported as a warning exception,
        // and if there are several, only the one last in document order is changed.
        if (nodes.Count == 0)
        {
            throw new FormApplicationWarningException(ErrorDefine.C_WAR_3013, "tagName:" + tagName, CLASS_NO, "002");
        }
        nodes[nodes.Count - 1].InnerText = value;
    }
}
