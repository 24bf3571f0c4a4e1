/*
 * Outputs a work XML document as text that starts with an XML declaration and an optional
 * xml-stylesheet processing instruction.
 */
using System.Xml;

namespace zentaLio.application.windsys;

/// <summary>
/// 作業用 XML ファイルの文書（XML 宣言とスタイルシート指定を先頭に付けて出力する）
/// </summary>
class WorkXMLFile : FormData
{
    private const string XML_HEADER = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n";

    private string styleSheetHeader = string.Empty;

    public WorkXMLFile(XmlDocument document) : base(document) { }

    /// <summary>xml-stylesheet の処理命令を設定する</summary>
    public void setStyleSheetHeader(string styleSheetFileName)
    {
        styleSheetHeader = "<?xml-stylesheet type=\"text/xsl\" href=\"" + styleSheetFileName + "\"?>\n";
    }

    public override string getString()
    {
        // Leading CR and LF characters of the base text are trimmed so the body follows the
        // headers directly. Until setStyleSheetHeader is called, only the declaration precedes the
        // body.
        return XML_HEADER + styleSheetHeader + base.getString().TrimStart('\r', '\n');
    }
}
