namespace zentaLio.application.windsys;

/// <summary>
/// エラーのメッセージID（名称の番号がメッセージID）
/// </summary>
public static class ErrorCode
{
    /// <summary>識別子が指定されていない</summary>
    public const int ERROR_E1007_LEVEL = 1007;

    /// <summary>パラメータに有効な値が指定されていない</summary>
    public const int ERROR_E4001_LEVEL = 4001;

    /// <summary>予期しない例外</summary>
    public const int ERROR_E9020_LEVEL = 9020;
}
