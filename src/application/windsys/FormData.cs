/*
 * Indexes an XmlDocument's leaf elements under position-numbered path keys and offers edits on the
 * tree. The constructor calls extracts, which walks the tree recursively. Keys start below the
 * top-level element, so in <root><a>x</a><b><c>y</c></b></root> the keys would be "a[1]" and
 * "b[1]/c[1]". createTagNameOrder assigns the 1-based numbers among siblings that share a name.
 * hasElement and getElement read the index. replaceElement updates both the node text and the
 * cached value. appendElement and removeElement change only the tree, so extracts must be run
 * again before their results can be looked up.
 */
using System.Collections;
using System.Reflection;
using System.Xml;
using System.Text;

namespace zentaLio.application.windsys;

class FormData
{
    protected internal XmlDocument document;
    /// <summary>
    /// Maps each path key string to its FormDataElement. extracts replaces the whole map.
    /// </summary>
    private Hashtable elementMap;
    private const string XML_DECLARE_HEADER = @"<?xml ";
    private const string XML_DECLARE_HEADER_END = @"?>";

    public FormData(XmlDocument document)
    {
        this.document = document;
        this.extracts();
    }

    protected internal void extracts()
    {

        FormeGovLogger.writeStartMessage(GetType().FullName!, MethodBase.GetCurrentMethod()!.Name);
        try
        {
            this.elementMap = new Hashtable();
            // Each top-level node is passed with an empty path. The private overload ignores nodes
            // that are not elements, such as the declaration or comments. The top-level element's
            // own name never appears in a key.
            for (var i = 0; i < this.document.ChildNodes.Count; i++)
            {
                this.extracts(this.elementMap, string.Empty, this.document.ChildNodes[i]!);
            }
        }
        finally
        {
            FormeGovLogger.writeEndMessage(GetType().FullName!, MethodBase.GetCurrentMethod()!.Name);
        }
    }

    private void extracts(Hashtable elementMap, string xPath, XmlNode node)
    {

        if (node.NodeType == XmlNodeType.Element)
        {
            var nodes = node.ChildNodes;
            // The numbering covers all child nodes, but text nodes get "#text" names, so element
            // numbers count only same-named elements.
            var tmXpathHash = this.createTagNameOrder(nodes);
            for (var i = 0; i < nodes.Count; i++)
            {
                var childNode = nodes[i]!;
                if (childNode.NodeType == XmlNodeType.Element)
                {
                    var appendStr = string.Empty;
                    if (xPath.Equals(string.Empty))
                    {
                        appendStr = (string)tmXpathHash[childNode]!;
                    }
                    else
                    {
                        appendStr = new StringBuilder().Append(xPath).Append("/").Append((string)tmXpathHash[childNode]!).ToString();
                    }

                    // Only leaf elements are stored. Recursion still continues into every element
                    // child, so deeper leaves receive keys that extend this one.
                    if (OperateDocument.isLeafElement(childNode))
                    {
                        var fde = new FormDataElement(childNode);
                        fde.setXPath(appendStr);
                        elementMap[appendStr] = fde;
                    }

                    this.extracts(elementMap, appendStr, childNode);
                }
            }
        }
    }

    /// <summary>
    /// Numbers siblings in document order per name, keyed by node reference. For children a, b, a
    /// the result is a→"a[1]", b→"b[1]", and the second a→"a[2]".
    /// </summary>
    private Hashtable createTagNameOrder(XmlNodeList nodes)
    {
        var tagList = new Hashtable();
        for (var i = 0; i < nodes.Count; i++)
        {
            var node = nodes[i]!;
            var tagNm = node.Name;
            if (tagList.Contains(tagNm))
            {
                ((ArrayList)tagList[tagNm]!).Add(node);
            }
            else
            {
                var oneNodeList = new ArrayList();
                oneNodeList.Add(node);
                tagList[tagNm] = oneNodeList;
            }
        }

        var nodeXpathHash = new Hashtable();
        foreach (var key in tagList.Keys)
        {
            var tmXpathList = (ArrayList)tagList[key]!;
            for (var i = 0; i < tmXpathList.Count; i++)
            {
                var sameTagNode = (XmlNode)tmXpathList[i]!;
                var xpath = (string)key;
                xpath = new StringBuilder().Append(xpath).Append("[").Append(i + 1).Append("]").ToString();
                nodeXpathHash[sameTagNode] = xpath;
            }
        }
        return nodeXpathHash;
    }

    public virtual ArrayList getItemXPathList()
    {
        var it = this.elementMap.Keys.GetEnumerator();
        ArrayList xList = new();
        while (it.MoveNext())
        {
            xList.Add((string)it.Current!);
        }
        // Returns null, not an empty list, when no leaf elements were indexed, so callers must
        // check for null.
        return xList.Count == 0 ? null! : xList;
    }

    public virtual bool hasElement(string xPath)
    {
        if (this.elementMap is null)
        {
            return false;
        }

        return this.elementMap.Contains(xPath);
    }

    public virtual FormDataElement getElement(string xPath)
    {
        if (this.hasElement(xPath))
        {
            return (FormDataElement)this.elementMap[xPath]!;
        }

        return null!;
    }

    /// <summary>
    /// Appends a copy of the element after the last sibling of the same name (at the end when there
    /// is none); call extracts afterwards to index it.
    /// </summary>
    public virtual void appendElement(XmlNode parent, FormDataElement formDataElement)
    {
        // ImportNode with deep=true makes a full copy owned by this document. This lets nodes from
        // another document be inserted and leaves the source element untouched.
        var copy = this.document.ImportNode(formDataElement.getNode(), true);
        var last = parent.ChildNodes.Cast<XmlNode>().LastOrDefault(child => child.Name == copy.Name);
        // When the parent has no children, both candidates are null. InsertAfter with a null
        // reference inserts at the start, which is also the end in that case.
        parent.InsertAfter(copy, last ?? parent.LastChild);
    }

    public virtual void replaceElement(FormDataElement formDataElement)
    {

        FormeGovLogger.writeStartMessage(GetType().FullName!, MethodBase.GetCurrentMethod()!.Name);
        try
        {
            var element = formDataElement.getValue();
            var xPath = formDataElement.getXPath();

            // The target is found by the argument's stored key. If that key is not indexed, the
            // method does nothing and reports nothing.
            var old = this.getElement(xPath);

            if (old is not null)
            {
                var oldNode = old.getNode();
                // Only the first child is replaced, whatever its node type; any later children
                // stay. For example, <a>old</a> becomes <a>new</a>.
                var chldNode = oldNode.FirstChild;
                var textNode = this.document.CreateTextNode(element);
                if (chldNode is null)
                {
                    oldNode.AppendChild(textNode);
                }
                else
                {
                    oldNode.ReplaceChild(textNode, chldNode);
                }
                // Keeps the cached value consistent with the rewritten node text.
                old.setValue(element);
            }
        }
        finally
        {
            FormeGovLogger.writeEndMessage(GetType().FullName!, MethodBase.GetCurrentMethod()!.Name);
        }
    }

    public virtual void removeElement(XmlNode node)
    {
        // Throws if the node has no parent. The index is not updated, so the removed node's key
        // stays in elementMap until extracts runs again.
        node.ParentNode!.RemoveChild(node);
    }

    public virtual ArrayList getNodesByXPath(string xPath)
    {
        return OperateDocument.getNodesByRelativeXPath(this.document, xPath);
    }

    public virtual ArrayList getNodesByOrderXPath(string xpath)
    {
        return OperateDocument.getNodesByRelativeOrderXPath(this.document, xpath);
    }

    public virtual string getString()
    {
        var sb = OperateDocument.getXMLString(this.document);

        // Drops everything up to and including the first "?>" once an XML declaration is present.
        // For example, <?xml version="1.0"?><r/> becomes <r/>.
        if (sb.IndexOf(XML_DECLARE_HEADER) != -1)
        {
            sb = sb.Substring(sb.IndexOf(XML_DECLARE_HEADER_END) + 2);
        }

        return sb;
    }
}
