/*
 * Error-number strings and numeric recording-location codes used when errors are reported.
 */
namespace zentaLio.application.windsys;

/// <summary>
/// エラー情報の番号（ERR_INFO_：エラー番号、METHOD_NO_：記録する箇所の番号）
/// </summary>
public static class ErrInfoConst
{
    /// <summary>展開先のフォルダが既にある</summary>
    public const string ERR_INFO_004 = "004";

    /// <summary>フォルダの作成に失敗した</summary>
    public const string ERR_INFO_027 = "027";

    public const int METHOD_NO_6156 = 6156;
    public const int METHOD_NO_6165 = 6165;
}
