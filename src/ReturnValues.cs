using System.Collections;

namespace zentaLio;

/// <summary>
/// A value type: assigning a copy shares the same Exception and ArrayList references.
/// </summary>
public struct ReturnValues(int procStatus, int msgId, string logLevel, string errorInfo, Exception cause, ArrayList others)
{
    public int procStatus { get; set; } = procStatus;
    public int msgId { get; set; } = msgId;
    public string logLevel { get; set; } = logLevel;
    public string errorInfo { get; set; } = errorInfo;
    public Exception cause { get; set; } = cause;
    public ArrayList others { get; set; } = others;
}
