namespace zentaLio.application.windsys;

/// <summary>
/// ClientApi の処理結果（状態とメッセージID）の定数
/// </summary>
public static class ApiConst
{
    /// <summary>状態：正常</summary>
    public const int PROC_SUCCESS = 0;

    /// <summary>状態：処理を続けずに抜けた（キャンセル、対象なし）</summary>
    public const int PROC_ERROR_CONTINUE = 1;

    /// <summary>状態：異常</summary>
    public const int PROC_FATAL = -1;

    /// <summary>メッセージID：なし</summary>
    public const int PROC_NORMAL = 0;

    /// <summary>メッセージID：パラメータに有効な値が指定されていない</summary>
    public const int PROCFETAL_FILEIO = FormApplicationException.NOT_EXIST_PARAM;
}
