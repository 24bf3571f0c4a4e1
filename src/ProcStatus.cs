namespace zentaLio;

/// <summary>
/// 処理状態（ReturnValues.procStatus の値）
/// </summary>
public static class ProcStatus
{
    public const int OK = ReturnValues.RET_OK;
}

/// <summary>
/// 状態区分（正常時の ReturnValues.msgId の値）
/// </summary>
public static class StatusType
{
    public const int TRUE = ReturnValues.STATUSCODE_OK;
}
