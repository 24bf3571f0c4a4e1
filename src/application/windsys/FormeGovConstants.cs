namespace zentaLio.application.windsys;

/// <summary>
/// 処理結果の定数
/// </summary>
public static class FormeGovConstants
{
    /// <summary>正常終了</summary>
    public const int NORMAL_END = 0;
}
