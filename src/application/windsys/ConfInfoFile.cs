/*
 * Reads and edits the composition-information part of a form XML document held by the FormData
 * base. The applicant, contact and presentation-organisation lists are the nodes under the first
 * composition-information node. The copy methods swap one such node for an imported deep copy of a
 * node from another document, then call extracts. Attachment queries first turn every
 * attached-document node into a map from child element name to value; the file name and type lists
 * are projections of those maps, in the same order.
 */
using System.Collections;
using System.Xml;
using zentaLio.application.windsys.common;

namespace zentaLio.application.windsys;

/// <summary>
/// 構成情報ファイル（DataRoot/構成情報）の操作クラス
/// </summary>
class ConfInfoFile : FormData
{
    /// <summary>
    /// Path from the composition-information node to each attached-document element; it feeds every
    /// attachment query.
    /// </summary>
    private const string XPATH_ATTACHED = Constant.CONF_INFO_NODE + "/" + Constant.ATTSACHED_DOC;

    public ConfInfoFile(XmlDocument document) : base(document) { }

    public ArrayList getApplicantNodeList() => getConfInfoNodes(Constant.APP_INFO);

    public ArrayList getContactNodeList() => getConfInfoNodes(Constant.APP_CONTACT_INFO);

    public ArrayList getPresentationNodeList() => getConfInfoNodes(Constant.PRESENTATION_ORG_INFO);

    public void copyApplicant(XmlNode node) => copyConfInfoNode(Constant.APP_INFO, node);

    public void copyContact(XmlNode node) => copyConfInfoNode(Constant.APP_CONTACT_INFO, node);

    public void copyPresentation(XmlNode node) => copyConfInfoNode(Constant.PRESENTATION_ORG_INFO, node);

    /// <summary>申請書ファイル名称の一覧（申請書属性情報が無い場合は null）</summary>
    public ArrayList getAppliFilenameList() =>
        OperateDocument.getValuesByXPath(document, Constant.CONF_INFO_NODE + "/" + Constant.APPLY_ATTRIBUTE_INFO + "/" + Constant.APPLICATION_DOC_FILE_NAME);

    /// <summary>添付書類ファイル名称の一覧（添付書類属性情報と同じ並び、無い場合は null）</summary>
    public ArrayList getAttachedFilenameList() => getAttachedValueList(Constant.ATTSACHED_DOC_FILE_NAME);

    /// <summary>添付種別の一覧（添付書類属性情報と同じ並び、無い場合は null）</summary>
    public ArrayList getAttachedTypeList() => getAttachedValueList(Constant.ATTACHED_TYPE);

    /// <summary>添付書類属性情報ごとの、子要素名をキーにした値のマップの一覧（無い場合は null）</summary>
    public ArrayList getAttachedAttributeList()
    {
        ArrayList nodes = OperateDocument.getNodesByXPath(document, XPATH_ATTACHED);
        if (nodes == null)
        {
            return null;
        }
        ArrayList attributes = new ArrayList();
        foreach (XmlNode node in nodes)
        {
            Hashtable attribute = new Hashtable();
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element)
                {
                    // If a child name repeats, the later value overwrites the earlier one, so each
                    // map keeps the last value.
                    attribute[child.Name] = OperateDocument.getValueByNode(child);
                }
            }
            attributes.Add(attribute);
        }
        return attributes;
    }

    /// <summary>指定タグ名の全要素の文字列</summary>
    public List<string> getInnerTextByTagName(string tagName) =>
        document.GetElementsByTagName(tagName).Cast<XmlNode>().Select(node => node.InnerText).ToList();

    private ArrayList getAttachedValueList(string tagName)
    {
        ArrayList attributes = getAttachedAttributeList();
        // Positions stay aligned with the attribute list. An attached-document element without the
        // tag yields a null entry, because a Hashtable returns null for a missing key.
        return attributes == null ? null : new ArrayList(attributes.Cast<Hashtable>().Select(attribute => attribute[tagName]).ToList());
    }

    private XmlNode getConfInfoNode()
    {
        ArrayList nodes = OperateDocument.getNodesByXPath(document, Constant.CONF_INFO_NODE);
        if (nodes == null)
        {
            throw new FormIllegalDocumentException("xPath:" + Constant.CONF_INFO_NODE);
        }
        // When the XPath matches several nodes, only the first is used.
        return (XmlNode)nodes[0];
    }

    private ArrayList getConfInfoNodes(string tagName) =>
        OperateDocument.getNodesByRelativeXPath(getConfInfoNode(), tagName) ?? new ArrayList();

    /// <summary>構成情報の指定タグの要素を、渡された要素の複写に置き換える</summary>
    private void copyConfInfoNode(string tagName, XmlNode node)
    {
        // The XmlNode indexer returns the first child element with that name, so only that element
        // is replaced.
        XmlNode old = getConfInfoNode()[tagName];
        if (old == null)
        {
            throw new FormIllegalDocumentException("xPath:" + Constant.CONF_INFO_NODE + "/" + tagName);
        }
        // ImportNode with deep set to true copies the node and its whole subtree into this
        // document. ReplaceChild needs this because a node owned by another document cannot be
        // inserted directly.
        old.ParentNode.ReplaceChild(document.ImportNode(node, true), old);
        // Called only after the document already holds the new node.
        extracts();
    }
}
