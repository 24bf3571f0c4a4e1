using System.Collections;

namespace zentaLio;

/// <summary>
/// A reference type: callers start from null, and a copy shares the same Exception and ArrayList references.
/// Omitted arguments leave the status and message id at 0 (normal), the texts empty, and cause and others null.
/// </summary>
public class ReturnValues(int procStatus = 0, int msgId = 0, string logLevel = "", string errorInfo = "", Exception cause = null, ArrayList others = null)
{
    public const int RET_SUCCESS = 0;
    public const int RET_OK = 0;
    public const int RET_BAD = -1;
    public const int RET_FATAL = -1;
    public const int EXCEPTION_RESULT_CODE = -1;
    public const int STATUSCODE_OK = 0;
    public const int STATUSCODE_NG = 9999;
    public const string LEVEL_FATAL = "FATAL";
    public const string LOG_LEVEL_FATAL = "FATAL";

    public int procStatus { get; set; } = procStatus;
    public int msgId { get; set; } = msgId;
    public string logLevel { get; set; } = logLevel;
    public string errorInfo { get; set; } = errorInfo;
    public Exception cause { get; set; } = cause;
    public ArrayList others { get; set; } = others;
    public object returnValue { get; set; }

    /// <summary>
    /// 状態
    /// </summary>
    public enum S
    {
        NORMAL = RET_SUCCESS,
        FATAL = RET_FATAL,
    }

    /// <summary>
    /// メッセージID（名称の番号）
    /// </summary>
    public enum S1
    {
        E0 = 0,
        E1007 = 1007,
        E4001 = 4001,
    }

    /// <summary>
    /// ログレベル
    /// </summary>
    public static class F
    {
        public const string FATAL = LOG_LEVEL_FATAL;
    }
}
