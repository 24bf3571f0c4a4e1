namespace zentaLio;

/// <summary>
/// ClientApi の共通部分（ClientApi*.cs の各部が利用する状態）
/// </summary>
public partial class ClientApi
{
    /// <summary>
    /// 並行期間対応（ClientApi.6.cs がビルドに入るまでここで保持する）
    /// </summary>
    internal static string eraParallelPeriodFlag { get; private set; } = string.Empty;
}
