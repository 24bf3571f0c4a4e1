/*
 * Numeric location codes used when errors are recorded.
 */
namespace zentaLio.application.windsys;

/// <summary>
/// エラーを記録する箇所の番号（名称の番号が箇所の番号）
/// </summary>
public static class ReturnValueNo
{
    public const int N10004 = 10004;
    public const int N10392 = 10392;
    public const int N10511 = 10511;
}
