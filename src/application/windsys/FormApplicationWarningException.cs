/*
 * Warning-level counterpart of FormApplicationException that shares the same base fields. Because
 * it is a separate type, catch clauses can tell warnings from errors. It has no constructors that
 * take a cause.
 */
using System.Runtime.CompilerServices;

namespace zentaLio.application.windsys;

[Serializable]
public class FormApplicationWarningException : FormApplicationAbstractException
{

    /// <summary>
    /// Sets only the code and caller data, so errorInfo, classNo and errorNo stay null.
    /// </summary>
    public FormApplicationWarningException(int errorCode, [CallerLineNumber] int line = 0, [CallerMemberName] string method = "") : base(errorCode, line, method) { }

    public FormApplicationWarningException(int errorCode, string errorInfo, string classNo, string errorNo, [CallerLineNumber] int line = 0, [CallerMemberName] string method = "") : base(errorCode, errorInfo, classNo, errorNo, line, method) { }

    public FormApplicationWarningException(int errorCode, string[] errorInfo, string classNo, string errorNo, [CallerLineNumber] int line = 0, [CallerMemberName] string method = "") : base(errorCode, errorInfo, classNo, errorNo, line, method) { }

    protected FormApplicationWarningException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
    {
        // デシリアライズ時の処理
    }

    /// <summary>
    /// There is no extra state, so the base serialization covers everything.
    /// </summary>
    public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    {
        base.GetObjectData(info, context);
    }
}
