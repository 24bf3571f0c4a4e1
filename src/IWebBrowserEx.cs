using System.Diagnostics.CodeAnalysis;
using System.Net;
using zentaLio.shim;

namespace zentaLio;

/// <summary>
/// ブラウザ以降に依存する拡張機能メソッドを具体的に分離するためのインターフェース
/// </summary>
public interface IWebBrowserEx {
    #region フィールド定義
    /// <summary>
    /// Returns the token used for CSRF protection on portal requests.
    /// </summary>
    string getCsrfToken();

    /// <summary>
    /// 認証情報を取得します。
    /// </summary>
    System.Net.NetworkCredential basicCredentials { get; set; }

    /// <summary>
    /// 認証レルム
    /// </summary>
    string basicRealm { get; set; }

    /// <summary>
    /// 中継サーバーの認証情報を取得します。
    /// </summary>
    System.Net.NetworkCredential proxyCredentials { get; set; }

    /// <summary>
    /// ClientApi情報
    /// </summary>
    ClientApi clientApi { get; }

    /// <summary>
    /// csrfトークン情報
    /// </summary>
    string csrfToken { get; }

    /// <summary>
    /// Name under which the proxy credential is stored.
    /// </summary>
    string proxyCredName { get; set; }

    /// <summary>
    /// Cookieを返す
    /// </summary>
    System.Net.CookieCollection sessionCookie { get; }
    #endregion

    #region メソッド定義
    string GetCurrentUserAgent();
    /// <summary>
    /// These return null when there is no result, so callers must check before using it.
    /// </summary>
    object? InvokeScript(string scriptName);
    object? InvokeScript(string scriptName, params object[] args);
    object? InvokeScriptV2(string scriptName, object[] args);
    object? InvokeScriptEval(string javaScriptCode);
    /// <summary>
    /// Packs the result together with the error state instead of throwing.
    /// </summary>
    ReturnValues InvokeScriptWithErrorHandling(string scriptName, params object[] args);

    /// <summary>
    /// Process-control context shared through the platform abstraction layer.
    /// </summary>
    PlatformAbstractionLayer.ProcessControlAdapter.InitializationContext context { get; set; }

    /// <summary>
    /// 指定したファイルパスにアクセス権限を設ける設定を有効化処理を作成。
    /// </summary>
    /// <param name="filePath">ファイルパス</param>
    void GetAccessPermission(string filePath);
    /// <summary>
    /// 指定したファイルパスにアクセス権限を設ける設定を解除処理を作成。
    /// </summary>
    void ReleaseAccessPermission();

    /// <summary>
    /// 現在のポップアップを管理するフィールド
    /// </summary>
    CommunityToolkit.Maui.Views.Popup? CurrentPopup { get; set; }

    /// <summary>
    /// ダイアログを表示する
    /// </summary>
    /// <param name="window">表示するウィンドウ</param>
    /// <returns>ダイアログの結果</returns>
    UIResult ShowDialog(object window);
    #endregion
}
