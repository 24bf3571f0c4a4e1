namespace zentaLio.application.windsys.common;

/// <summary>
/// Log codes are used by name; members must not be reordered because that changes their numeric
/// values.
/// </summary>
public enum MessageLogCode {
    EL0001,//クライアントの初期化に失敗しました。
    EL0002,//zipファイルのサイズが大きいため添付できません。
    /// <summary>
    /// No message text is given for this code here.
    /// </summary>
    EL0003,
    EL0004,////JSON出力失敗
    EL0005, //CreateProcess失敗
    EL0006,//戻り値エラー
    EL0007,//戻り値失敗
    EL0008,//サーバー起動失敗
    EL0009,//実行アプリケーション指定失敗
    EL0010,//承認情報署名の為のエラー
    EL0011,//新規で書き込むファイル領域が存在しないかもしくは内容が空
    EL0012,//出力基本ファイル情報ファイルが存在しないかもしくは内容が空
    EL0013,//登録用データファイルが書込対象として見つかりません。
    EL0014,//添付ファイルの登録用データファイルが見つかりません
    EL0015,//A010に戻して出力し直してください。
    EL0016,//ダウンロードしたデータにエラーファイルが見つかりませんでした。
    EL0017, //ダウンロードファイルの削除に失敗しました。
    EL0018, //L-tax送信データ作成用の引数情報の指定に不正が発生したため
            //CreateProcessによる外部exe起動に失敗しました。
}
