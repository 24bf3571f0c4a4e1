namespace zentaLio.application.windsys;

/// <summary>
/// 申請ファイルの処理
/// </summary>
public interface IApplyFileService
{
    /// <summary>
    /// 署名した手続の構成情報ファイルの署名と、署名した添付書類を検証する。
    /// </summary>
    ReturnValues EvidenceVerify(string identifier, List<string> signProcIdList, List<string> signAttachedFileList, List<string> copyAttachedFileList);
}
