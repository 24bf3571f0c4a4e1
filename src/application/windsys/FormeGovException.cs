/*
 * Exception type separate from the FormApplication hierarchy. It carries a short type chosen from
 * the FORM_* constants, a message, and the caller method and line filled in by the compiler. It
 * serializes type, method and line under its own keys. ToString puts "method:line" ahead of the
 * standard exception text.
 */
using System.Runtime.CompilerServices;

namespace zentaLio.application.windsys;

[Serializable]
public class FormeGovException : Exception
{

    /// <summary>
    /// These values 0–5 are meant for setType. The constructor stores any short without checking it
    /// against them.
    /// </summary>
    public const short FORM_IO_ERR = 0;    // 入出力エラー
    public const short FORM_CONTENTS_ERR = 1;    // 帳票情報内容不正エラー
    public const short FORM_ELEMENT_ERR = 2;    // 項目不正エラー
    public const short FORM_TL_ERR = 3;    // compuleta Text-like不正エラー
    public const short FORM_GENERATE_ERR = 4;    // 入力帳票生成不正エラー
    public const short FORM_VERIFY_ERR = 5;    // 入力帳票検証不正エラー


    private short type;
    private string method;
    private int line;

    public FormeGovException(short setType, string setMessage, [CallerLineNumber] int line = 0, [CallerMemberName] string method = "") : base(setMessage)
    {
        type = setType;
        this.method = method;
        this.line = line;
    }

    public virtual short getType()
    {
        return type;
    }
    protected FormeGovException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
    {
        // The keys must match the ones written in GetObjectData, or deserialization throws.
        this.type = info.GetInt16("type");
        this.method = info.GetString("method");
        this.line = info.GetInt32("line");
    }

    public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    {
        base.GetObjectData(info, context);
        info.AddValue("type", type);
        info.AddValue("method", method);
        info.AddValue("line", line);
    }
    
    public override string ToString()
    {
        return method + ":" + line + Environment.NewLine + base.ToString();
    }
}
