/*
 * Reads and replaces the applicant-name and withdrawal-reason elements of a withdrawal document
 * held by FormData. A lookup takes the first element with that tag anywhere in the document and
 * throws FormIllegalDocumentException when none exists. A copy swaps a deep import of the given
 * node in for the old element, then calls extracts.
 */
using System.Xml;
using zentaLio.application.windsys.common;

namespace zentaLio.application.windsys;

/// <summary>
/// 申請の取り下げの XML 文書の操作クラス
/// </summary>
class WithdrawalFile : FormData
{
    /// <summary>取り下げ理由のタグ名</summary>
    private const string TAG_REASON = "取下げ理由";

    public WithdrawalFile(XmlDocument document) : base(document) { }

    public XmlNode getApplicantNameNode() => getNode(Constant.NAME);

    public XmlNode getReasonNode() => getNode(TAG_REASON);

    public void copyApplicantName(XmlNode node) => copyNode(Constant.NAME, node);

    public void copyReason(XmlNode node) => copyNode(TAG_REASON, node);

    /// <summary>指定タグ名の最初の要素（無い場合は書類に必要な情報が無い）</summary>
    private XmlNode getNode(string tagName)
    {
        XmlNode node = document.GetElementsByTagName(tagName).Item(0);
        if (node == null)
        {
            throw new FormIllegalDocumentException("tagName:" + tagName);
        }
        return node;
    }

    private void copyNode(string tagName, XmlNode node)
    {
        XmlNode old = getNode(tagName);
        // ImportNode lets node come from another XmlDocument, and ReplaceChild keeps the element
        // at its old position among its siblings.
        old.ParentNode.ReplaceChild(document.ImportNode(node, true), old);
        extracts();
    }
}
