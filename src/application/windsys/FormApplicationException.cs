/*
 * Concrete error-level exception; all its constructors forward to FormApplicationAbstractException
 * unchanged. The constants name the codes callers pass in. Some values are shared: NOT_EXIST_PARAM
 * and ERR_PARAM_ILLEGAL are both 4001, and NOT_EXIST_KEY and ERR_PARAM_NULL are both 1007. A code
 * therefore cannot be mapped back to a single constant name. The file classes pass 4001 and 2011
 * as literals, and these equal NOT_EXIST_PARAM and ERR_FILE_ACCESS_DENIED. ERR_LEVEL_FATAL is the
 * same "FATAL" text that those classes put into ReturnValues.
 */
using System.Runtime.CompilerServices;

namespace zentaLio.application.windsys;

[Serializable]
public class FormApplicationException : FormApplicationAbstractException
{
    /// <summary>パラメータに有効な値が指定されていない</summary>
    public const int NOT_EXIST_PARAM = 4001;
    /// <summary>ファイル名にフォルダ名などが含まれている</summary>
    public const int ILLEGAL_PARAM = 4006;
    /// <summary>複写元と複写先の名称が同じ</summary>
    public const int OVERLAP_APPLI_NAME = 4003;
    /// <summary>処理識別子が未設定</summary>
    public const int NOT_EXIST_KEY = 1007;
    /// <summary>申請書ファイルがワークフォルダに無い</summary>
    public const int NOT_EXIST_FILE = 2002;
    /// <summary>申請書ファイルの内容（要素）が正しくない</summary>
    public const int NOT_EXIST_ELEMENT = 3004;
    /// <summary>入力チェックファイルの記述に誤りがある</summary>
    public const int ILLEGAL_INPUT_CHECK_FILE = 3014;
    /// <summary>ファイル入出力エラー</summary>
    public const int ERR_FILE_ACCESS_DENIED = 2011;
    /// <summary>予期しない例外</summary>
    public const int ERR_UNEXPECTED = 9999;
    /// <summary>処理識別子が未設定</summary>
    public const int ERR_PARAM_NULL = 1007;
    /// <summary>パラメータに有効な値が指定されていない</summary>
    public const int ERR_PARAM_ILLEGAL = 4001;
    /// <summary>同一の手続名が重複している</summary>
    public const int ERR_RECEIPTNO_DUPLICATION = 4007;
    /// <summary>手続名がバックアップフォルダと同じ</summary>
    public const int ERR_BACKUPFOLDER_ERROR = 4009;
    /// <summary>ログレベル：致命的</summary>
    public const string ERR_LEVEL_FATAL = "FATAL";

    public FormApplicationException(int errorCode, string classNo, string errorNo, [CallerLineNumber] int line = 0, [CallerMemberName] string method = "") : base(errorCode, classNo, errorNo, line, method) { }

    public FormApplicationException(int errorCode, string errorInfo, string classNo, string errorNo, [CallerLineNumber] int line = 0, [CallerMemberName] string method = "") : base(errorCode, errorInfo, classNo, errorNo, line, method) { }

    public FormApplicationException(int errorCode, string[] errorInfo, string classNo, string errorNo, [CallerLineNumber] int line = 0, [CallerMemberName] string method = "") : base(errorCode, errorInfo, classNo, errorNo, line, method) { }

    public FormApplicationException(int errorCode, string errorInfo, string classNo, string errorNo, Exception cause, [CallerLineNumber] int line = 0, [CallerMemberName] string method = "") : base(errorCode, errorInfo, classNo, errorNo, cause, line, method) { }

    /// <summary>
    /// The caller-info parameters here come method first, then line, unlike the other overloads.
    /// They are forwarded in the base order, line then method. Callers that pass them positionally
    /// must follow this order.
    /// </summary>
    public FormApplicationException(int errorCode, string[] errorInfo, string classNo, string errorNo, Exception cause, [CallerMemberName] string method = "", [CallerLineNumber] int line = 0) : base(errorCode, errorInfo, classNo, errorNo, cause, line, method) { }

    /// <summary>
    /// No fields are added, so deserialization relies entirely on the base constructor's keys.
    /// </summary>
    protected FormApplicationException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
    {
        // デシリアライズ時の処理
    }

    /// <summary>
    /// Only the base fields exist, so delegating to the base writes everything that needs to be
    /// restored.
    /// </summary>
    public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    {
        base.GetObjectData(info, context);
    }
}
