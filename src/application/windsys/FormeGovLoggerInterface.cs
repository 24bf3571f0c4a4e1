namespace zentaLio.application.windsys;

/// <summary>
/// ロギングサポートインターフェース
/// </summary>
public interface FormeGovLoggerInterface {
    /// <summary>
    /// デバッグモード確認。
    /// </summary>
    /// <returns>true：デバッグモード、false：リリースモード</returns>
    bool isDebug();

    /// <summary>
    /// MethodのStart地点で出力
    /// </summary>
    void writeStartMessage(string className, string methodName);

    /// <summary>
    /// MethodのEnd地点で出力
    /// </summary>
    void writeEndMessage(string className, string methodName);

    /// <summary>
    /// デバックメッセージ
    /// </summary>
    void writeDebugMessage(params string[] message);

    /// <summary>
    /// インフォメッセージ
    /// </summary>
    void writeInfoMessage(params string[] message);

    /// <summary>
    /// Exceptionメッセージ
    /// </summary>
    void writeExceptionMessage(string className, string methodName, Exception cause);

    /// <summary>
    /// イベントメッセージ(メッセージ情報)
    /// </summary>
    /// <param name="code">メッセージコード</param>
    /// <param name="words">メッセージ挿入文字列</param>
    void writeEventMessage(
            string className,
            string methodName,
            int code,
            string[] words);

    /// <summary>
    /// イベントメッセージ(メッセージ情報)
    /// </summary>
    /// <param name="code">メッセージコード</param>
    /// <param name="words">メッセージ挿入文字列</param>
    /// <param name="detailMessage">詳細メッセージ</param>
    /// <param name="cause">例外クラス</param>
    void writeEventMessage(
            string className,
            string methodName,
            int code,
            string[] words,
            string detailMessage,
            Exception cause);

    /// <summary>
    /// イベントメッセージ(メッセージ情報)
    /// </summary>
    /// <param name="code">メッセージコード</param>
    /// <param name="words">メッセージ挿入文字列</param>
    /// <param name="cause">例外クラス</param>
    void writeEventMessage(
            string className,
            string methodName,
            int code,
            string[] words,
            Exception cause);

    /// <summary>
    /// イベントメッセージ(メッセージ情報)
    /// </summary>
    /// <param name="code">メッセージコード</param>
    /// <param name="words">メッセージ挿入文字列</param>
    /// <param name="detailMessage">詳細メッセージ</param>
    void writeEventMessage(
            string className,
            string methodName,
            int code,
            string[] words,
            string detailMessage);

    /// <summary>
    /// イベントメッセージ(メッセージ情報)
    /// </summary>
    /// <param name="detail">イベント情報</param>
    void writeEventMessage(
            string className,
            string methodName,
            string detail);
}
