namespace zentaLio.application.windsys;

/// <summary>
/// 処理結果の状態とエラー種別の定数
/// </summary>
public static class FormStatus
{
    /// <summary>予期しない例外（メッセージID 9999）</summary>
    public const int EXCEPTION_UNKNOWN = 9999;

    /// <summary>処理結果：正常</summary>
    public const int RETURN_STATUS_SUCCESS = 0;

    /// <summary>処理結果：異常</summary>
    public const int RETURN_STATUS_ERROR = -1;

    /// <summary>入力チェック：項目の出現数が繰り返し回数を超えた（他のチェック種別 01xx～04xx と重ならない番号）</summary>
    public const string INPUT_CHECK_COUNT_OVER_REPEAT = "0500";
}
