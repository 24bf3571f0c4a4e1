using zentaLio.bean;
using System.Collections.Generic;

namespace zentaLio.shim;

/// <summary>
/// UIメソッドを視覚化層から呼び出すためのインターフェース
/// </summary>
public interface IUICaller {
    /// <summary>
    /// 証明書選択ウィンドウのインスタンスを取得す
    /// </summary>
    /// <returns>周明書選択ウィンドウのインスタンス</returns>
    object? CertSelectWindow();

    /// <summary>
    /// 個人番号カード用の証明書選択ウィンドウのインスタンスを取得
    /// </summary>
    object? PersonalCertSelectWindow();
    /// <summary>
    /// アプリケーション読込ダイアログのインスタンスを取得
    /// </summary>
    /// <param name="web">ブラウザコントロール</param>
    /// <returns>アプリケーション読込ダイアログのインスタンス</returns>
    object? LoadApplicationWindow(object web);

    /// <summary>
    /// アプリケーション保存ダイアログのインスタンスを取得
    /// </summary>
    /// <param name="identifierName">識別子</param>
    /// <param name="applicationFileBeanList">保存データ</param>
    /// <param name="myPageFlag">マイページフラグ</param>
    /// <param name="web">ブラウザコントロール</param>
    /// <param name="sendDataFlag">送信データフラグ</param>
    /// <returns>アプリケーション保存ダイアログのインスタンス</returns>
    object? SaveDataWindow(
        string identifierName,
        List<ApplicationFileBean> applicationFileBeanList,
        bool myPageFlag,
        object web,
        bool sendDataFlag = false);

    /// <summary>
    /// 保存データ選択ウィンドウのインスタンスを取得
    /// </summary>
    /// <param name="applicationFileBeanList">保存データ</param>
    /// <param name="isPassword">パスワードの有無</param>
    /// <param name="savePath">保存先</param>
    /// <param name="saveFile">保存ファイル名</param>
    /// <param name="myPageFlag">マイページへの保存有無</param>
    /// <returns>保存データ選択ウィンドウのインスタンス</returns>
    object? SaveDataDoneWindow(
        List<ApplicationFileBean> applicationFileBeanList,
        bool isPassword,
        string savePath,
        string saveFile,
        bool myPageFlag);

    /// <summary>
    /// PIN入力ダイアログを表示
    /// </summary>
    /// <param name="info">表示メッセージ</param>
    /// <param name="pinCode">入力されたPIN</param>
    /// <returns>処理結果</returns>
    UIResult InputPinBox(
        string info,
        out string pinCode);

    /// <summary>
    /// 認証情報入力ダイアログ
    /// </summary>
    UIResult InputAuthBox(
        string info,
        bool showSaveInfo,
        out string username,
        out string password,
        out bool saveInfo);

    /// <summary>
    /// showDialogメソッド
    /// </summary>
    /// <param name="window">メッセージ</param>
    /// <returns>処理結果</returns>
    UIResult ShowDialog(object window);

    /// <summary>
    /// 処理中ダイアログを表示
    /// </summary>
    void ShowProgressForm();

    /// <summary>
    /// 処理中ダイアログを閉じる
    /// </summary>
    void CloseProgressForm();
}

/// <summary>
/// 処理結果区分
/// </summary>
public enum UIResult {
    /// <summary>
    /// Default value of the enum, so an unset result reads as None.
    /// </summary>
    None,       // 未設定(処理が無かった場合に用いられる)
    OK,         // 正常終了
    Canceled,   // 処理中断あるいはユーザの選択によるキャンセル
    /// <summary>
    /// Separate from Canceled, so callers can tell a user cancel from a failure.
    /// </summary>
    Error,      // システムエラー(復旧不可能)
}
