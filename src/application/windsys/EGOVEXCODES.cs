namespace zentaLio.application.windsys;

/// <summary>
/// 例外コード（MessageUtil のメッセージIDと同じ値）
/// </summary>
public static class EGOVEXCODES
{
    /// <summary>パラメータに有効な値が指定されていない</summary>
    public const int INVALID_PARAMETER = 4001;
    /// <summary>ファイル入出力エラー（XMLファイルの読込失敗）</summary>
    public const int DLL_XML_EXCEPTION = 2011;
    /// <summary>ファイル入出力エラー（復号失敗）</summary>
    public const int FILE_DECRYPTO_FAILED = 2011;
    /// <summary>予期しない例外</summary>
    public const int EXPECTED_EXCEPTION = 9999;
}
