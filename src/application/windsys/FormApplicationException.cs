using System.Runtime.CompilerServices;

namespace zentaLio.application.windsys;

/// <summary>
/// Concrete error type; all constructors only forward to the base.
/// </summary>
[Serializable]
public class FormApplicationException : FormApplicationAbstractException
{
    public FormApplicationException(int errorCode, string classNo, string errorNo, [CallerLineNumber] int line = 0, [CallerMemberName] string method = "") : base(errorCode, classNo, errorNo, line, method) { }

    public FormApplicationException(int errorCode, string errorInfo, string classNo, string errorNo, [CallerLineNumber] int line = 0, [CallerMemberName] string method = "") : base(errorCode, errorInfo, classNo, errorNo, line, method) { }

    public FormApplicationException(int errorCode, string[] errorInfo, string classNo, string errorNo, [CallerLineNumber] int line = 0, [CallerMemberName] string method = "") : base(errorCode, errorInfo, classNo, errorNo, line, method) { }

    public FormApplicationException(int errorCode, string errorInfo, string classNo, string errorNo, Exception cause, [CallerLineNumber] int line = 0, [CallerMemberName] string method = "") : base(errorCode, errorInfo, classNo, errorNo, cause, line, method) { }

    /// <summary>
    /// Unlike the other overloads, method precedes line here, so positional callers must pass them
    /// in this order.
    /// </summary>
    public FormApplicationException(int errorCode, string[] errorInfo, string classNo, string errorNo, Exception cause, [CallerMemberName] string method = "", [CallerLineNumber] int line = 0) : base(errorCode, errorInfo, classNo, errorNo, cause, line, method) { }

    protected FormApplicationException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
    {
        // デシリアライズ時の処理
    }

    public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    {
        base.GetObjectData(info, context);
    }
}
