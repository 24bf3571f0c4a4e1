using zentaLio.PlatformAbstractionLayer;

namespace zentaLio;

/// <summary>
/// ClientApi の共通部分（ClientApi*.cs の各部が利用する状態）
/// </summary>
public partial class ClientApi
{
    /// <summary>
    /// ポータルのアドレス（スキームとホスト）。未設定の場合は起動時のサーブレットURL。
    /// </summary>
    public static string codeBase { get; private set; }

    /// <summary>
    /// 並行期間対応（ClientApi.6.cs がビルドに入るまでここで保持する）
    /// </summary>
    internal static string eraParallelPeriodFlag { get; private set; } = string.Empty;

    /// <summary>
    /// このAPIを公開しているブラウザ
    /// </summary>
    protected IWebBrowserEx webBrowser;

    public ClientApi(IWebBrowserEx webBrowser)
    {
        this.webBrowser = webBrowser;
    }

    /// <summary>
    /// ポータルのアドレスを設定する。空の場合は起動時のサーブレットURLに戻す。
    /// </summary>
    public void SetCodeBase(string url)
    {
        codeBase = string.IsNullOrEmpty(url) ? ProcessControlAdapter.context?.servletUrl : url.TrimEnd('/');
    }
}
