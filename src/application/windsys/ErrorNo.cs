namespace zentaLio.application.windsys;

/// <summary>
/// メッセージID（名称の番号がメッセージID）
/// </summary>
public static class ErrorNo
{
    /// <summary>正常</summary>
    public const int OK = 0;

    /// <summary>識別子が指定されていない</summary>
    public const int _1007 = 1007;

    /// <summary>申請データの保存に失敗した</summary>
    public const int _3019 = 3019;

    /// <summary>パラメータに有効な値が指定されていない</summary>
    public const int _4001 = 4001;

    /// <summary>予期しない例外</summary>
    public const int _9999 = 9999;
}
