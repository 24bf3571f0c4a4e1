/*
 * Pairs an indexed XML leaf node with the path key that FormData.extracts assigned to it, and
 * reports type 5.
 */
using System.Xml;

namespace zentaLio.application.windsys;

class FormDataElement : XMLElement
{

    //--------------
    // 静的定数
    //--------------
    //************** 定数定義 *****************
    //CLASS_NO
    private const string CLASS_NO = "14";

    /// <summary>
    /// getType returns this value, 5, for every instance of this class.
    /// </summary>
    public new const short TYPE_FORM_DATA_ELEMENT = 5;

    //XPath
    private string xPath;


    /// <summary>
    /// FormDataElementコンストラクタ（引数：Node）
    /// </summary>
    public FormDataElement(XmlNode node) : base(node) { }


    /// <summary>
    /// タイプ取得メソッド
    /// </summary>
    public override short getType()
    {
        return TYPE_FORM_DATA_ELEMENT;
    }


    /// <summary>
    /// パス保持メソッド
    /// </summary>
    public virtual void setXPath(string xPath)
    {
        // FormData.extracts sets this to the element's index key. replaceElement later reads it to
        // find the matching node.
        this.xPath = xPath;
    }


    /// <summary>
    /// パス取得メソッド
    /// </summary>
    public virtual string getXPath()
    {
        return this.xPath;
    }
}
