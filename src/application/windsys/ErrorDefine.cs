namespace zentaLio.application.windsys;

/// <summary>
/// エラーコード定義（名称の末尾がメッセージID）
/// </summary>
public static class ErrorDefine
{
    /// <summary>パラメータに有効な値が指定されていない</summary>
    public const int C_ERR_1_4001 = 4001;

    /// <summary>申請書ファイルのタグ構成がスキーマに合わない</summary>
    public const int C_ERR_1_2014 = 2014;

    /// <summary>タグマッピングファイルの記述に誤りがある（警告）</summary>
    public const int C_WAR_3013 = 3013;
}
