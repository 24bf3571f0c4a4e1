/*
 * Base for the application's coded exceptions. It carries an error code, an array of detail
 * strings, a class number and an error number. The calling method name and line are filled in by
 * the compiler through CallerMemberName and CallerLineNumber. Constructor overloads set different
 * subsets of these fields. A single errorInfo string is wrapped in a one-element array, and the
 * overloads that take a cause pass cause.Message and cause to Exception. GetObjectData and the
 * protected serialization constructor use the same key names, so the two must change together.
 * ToString renders every field ahead of the base exception text.
 */
using System.Runtime.CompilerServices;
using System.Text;

namespace zentaLio.application.windsys;

[Serializable]
public abstract class FormApplicationAbstractException : Exception
{
    private int errorCode;
    private string[] errorInfo;
    private string classNo;
    private string errorNo;
    private string method;
    private int line;

    /// <summary>
    /// errorInfo stays null here, and ToString then prints "ErrorInfo=NULL".
    /// </summary>
    protected FormApplicationAbstractException(int errorCode, string classNo, string errorNo, [CallerLineNumber] int line = 0, [CallerMemberName] string method = "")
    {
        this.errorCode = errorCode;
        this.classNo = classNo;
        this.errorNo = errorNo;
        this.method = method;
        this.line = line;
    }

    protected FormApplicationAbstractException(int errorCode, string errorInfo, string classNo, string errorNo, [CallerLineNumber] int line = 0,
                                                 [CallerMemberName] string method = "")
    {
        this.errorCode = errorCode;
        this.errorInfo = new string[1];
        this.errorInfo[0] = errorInfo;
        this.classNo = classNo;
        this.errorNo = errorNo;
        this.method = method;
        this.line = line;

    }

    protected FormApplicationAbstractException(int errorCode, string[] errorInfo, string classNo, string errorNo, [CallerLineNumber] int line = 0,
                                                 [CallerMemberName] string method = "")
    {
        this.errorCode = errorCode;
        this.errorInfo = errorInfo;
        this.classNo = classNo;
        this.errorNo = errorNo;
        this.method = method;
        this.line = line;
    }

    /// <summary>
    /// cause.Message is read in the base call, so a null cause throws NullReferenceException before
    /// the body runs.
    /// </summary>
    protected FormApplicationAbstractException(int errorCode, string errorInfo, string classNo, string errorNo, Exception cause, [CallerLineNumber] int line = 0,
                                                 [CallerMemberName] string method = "") : base(cause.Message, cause)
    {

        this.errorCode = errorCode;
        this.errorInfo = new string[1];
        this.errorInfo[0] = errorInfo;
        this.classNo = classNo;
        this.errorNo = errorNo;
        this.method = method;
        this.line = line;
    }

    protected FormApplicationAbstractException(int errorCode, string[] errorInfo, string classNo, string errorNo, Exception cause, [CallerLineNumber] int line = 0,
                                                 [CallerMemberName] string method = "") : base(cause.Message, cause)
    {
        this.errorCode = errorCode;
        this.errorInfo = errorInfo;
        this.classNo = classNo;
        this.errorNo = errorNo;
        this.method = method;
        this.line = line;
    }

    /// <summary>
    /// Only the code and caller data are set. classNo and errorNo stay null and print as empty text
    /// in ToString.
    /// </summary>
    protected FormApplicationAbstractException(int errorCode, [CallerLineNumber] int line = 0, [CallerMemberName] string method = "")
    {
        this.errorCode = errorCode;
        this.method = method;
        this.line = line;
    }

    public virtual void setErrorCode(int errorCode)
    {
        this.errorCode = errorCode;
    }

    public virtual int getErrorCode()
    {
        return errorCode;

    }

    public virtual void setErrorInfo(string[] errorInfo)
    {
        this.errorInfo = errorInfo;
    }


    public virtual string[] getErrorInfo()
    {
        return errorInfo;
    }

    public virtual void setClassNo(string classNo)
    {
        this.classNo = classNo;
    }

    public virtual string getClassNo()
    {
        return classNo;
    }

    public virtual void setErrorNo(string errorNo)
    {
        this.errorNo = errorNo;
    }


    public virtual string getErrorNo()
    {
        return errorNo;
    }

    protected FormApplicationAbstractException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
    {
        // デシリアライズ時の処理
        this.errorCode = info.GetInt32("errorCode");
        // Reads the array stored under "errorInfo" as string[]. A null stored value leaves the
        // field null, matching a constructor that never set it.
        var v = info.GetValue("errorInfo", new string[0].GetType());
        if (v != null)
            this.errorInfo = (string[])v;
        var cNoV = info.GetString("classNo");
        if (cNoV != null)
            this.classNo = cNoV;
        var eNoV = info.GetString("errorNo");
        if (eNoV != null)
            this.errorNo = eNoV;
        var methodV = info.GetString("method");
        if (methodV != null)
            this.method = methodV;
        this.line = info.GetInt32("line");
    }

    public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
        base.GetObjectData(info, context);
        info.AddValue("errorCode", errorCode);
        info.AddValue("errorInfo", errorInfo);
        info.AddValue("classNo", classNo);
        info.AddValue("errorNo", errorNo);
        info.AddValue("method", method);
        info.AddValue("line", line);
    }
    
    public override string ToString()
    {
        // For example, code 4001, class "0" and number "001" give "CODE=4001::CLASS=0::NO=001".
        var str = "CODE=" + this.errorCode + "::CLASS=" + this.classNo + "::NO=" + this.errorNo + Environment.NewLine;

        string strErrInfo;
        if(this.errorInfo != null)
        {
            strErrInfo = string.Join(",", this.errorInfo) + Environment.NewLine;
        }
        else
        {
            strErrInfo = "NULL" + Environment.NewLine;
        }

        var str2 = method + ":" + line + Environment.NewLine;

        // The output order is the "method:line" line, then the code line, then "ErrorInfo=" with
        // the comma-joined details, and finally Exception.ToString().
        return str2 + str + "ErrorInfo=" + strErrInfo + base.ToString();
    }

}
