namespace zentaLio.application.windsys;

/// <summary>
/// 様式処理のメッセージID（名称の番号がメッセージID）
/// </summary>
public static class DalraRenErrorCode
{
    /// <summary>識別子が指定されていない</summary>
    public const int FORM_ERROR_DIC1007 = 1007;

    /// <summary>パラメータに有効な値が指定されていない</summary>
    public const int FORM_ERROR_DIC4001 = 4001;
}
