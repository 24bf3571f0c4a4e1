/*
 * Describes a system error by four read-only values, fixed once by the constructor: class number,
 * message ID, error information and the method it arose in.
 */
namespace zentaLio.application.windsys;

/// <summary>
/// システムエラー（引数の誤りなど、利用者の操作によらない異常）
/// </summary>
[Serializable]
public class SystemFormeGovException : Exception
{
    public string ClassNo { get; }
    public int ErrorCode { get; }
    public string ErrorInfo { get; }
    public string Method { get; }

    /// <param name="classNo">クラス番号</param>
    /// <param name="errorCode">メッセージID</param>
    /// <param name="errorInfo">エラー情報</param>
    /// <param name="method">発生したメソッド</param>
    /// <param name="detail">詳細（例外のメッセージになる）</param>
    public SystemFormeGovException(string classNo, int errorCode, string errorInfo, string method, string detail) : base(detail)
    {
        // Only detail becomes the exception message; the other four arguments are stored
        // unchanged.
        ClassNo = classNo;
        ErrorCode = errorCode;
        ErrorInfo = errorInfo;
        Method = method;
    }
}
