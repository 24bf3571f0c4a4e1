using System.Runtime.CompilerServices;
using System.Text;

namespace zentaLio.application.windsys;

//treat moved version error xml document as a warning exception

[Serializable]
public class FormDifferFormVersionException : FormApplicationWarningException
{
    //判定切替XML文書
    private string xmlDoc;
    /// <summary>
    /// These shadow the base private fields of the same names and hold the same values, so they are
    /// serialized once, by the base, and read back from its keys.
    /// </summary>
    private string method;
    private int line;

    /// <summary>
    /// エラーコード、ヒントメッセージ、クラス番号、メッセージ番号リストを引数に持つコンストラクタ
    /// </summary>
    public FormDifferFormVersionException(int errorCode, string[] errorInfo, string classNo, string errorNo, string xmlDoc, [CallerLineNumber] int line = 0, [CallerMemberName] string method = "")
    : base(errorCode, errorInfo, classNo, errorNo, line, method)
    {

        this.xmlDoc = xmlDoc;
        this.method = method;
        this.line = line;
    }

    public virtual string getXMLDoc()
    {
        return xmlDoc;
    }

    protected FormDifferFormVersionException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
    {
        this.xmlDoc = info.GetString("xmlDoc");
        this.method = info.GetString("method");
        this.line = info.GetInt32("line");
    }

    public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    {
        base.GetObjectData(info, context);
        info.AddValue("xmlDoc", xmlDoc);
    }
    
    /// <summary>
    /// The caller location is printed twice, once here and once by the base ToString.
    /// </summary>
    public override string ToString()
    {
        return method + ":" + line + Environment.NewLine + base.ToString();
    }
}
