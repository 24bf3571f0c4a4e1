/*
 * Checks signed procedure folders before submission. First, every signed attachment must be among
 * the copied attachments. Then every XML signature in each kousei*.xml under each signed procedure
 * folder is verified. The result carries the list of checked files. A bad signature stops at once
 * with status 1, and I/O, XML, crypto or access errors give -1.
 */
using System.Collections;
using System.Security.Cryptography.Xml;
using System.Xml;
using zentaLio.application.common;

namespace zentaLio.application.windsys;

/// <summary>
/// 申請ファイルの処理
/// </summary>
public class ApplyFileService : IApplyFileService
{
    /// <summary>
    /// 署名した手続のフォルダの構成情報ファイル（kousei*.xml）にあるすべての署名を検証し（参照する申請書・添付ファイルを含む）、
    /// 署名した添付書類がコピー元の構成情報に記載された添付書類であることを確かめる（others[0]：検証した構成情報ファイルのパス）。
    /// 署名が正しくなければ状態 1、検証できなければ -1。
    /// </summary>
    public ReturnValues EvidenceVerify(string identifier, List<string> signProcIdList, List<string> signAttachedFileList, List<string> copyAttachedFileList)
    {
        // For example, signed ["a","b"] against copied ["a"] fails on "b" before any file is
        // opened.
        string notCopied = signAttachedFileList.FirstOrDefault(x => !copyAttachedFileList.Contains(x));
        if (notCopied != null)
        {
            return new ReturnValues(1, 4001, "FATAL", "signAttachedFile:" + notCopied, null, null);
        }
        var verified = new ArrayList();
        try
        {
            foreach (string procId in signProcIdList)
            {
                foreach (string confInfoPath in Directory.GetFiles(AppliCommonUtility.getProcFolderPath(identifier, procId), "kousei*.xml"))
                {
                    // Whitespace is preserved because any change to the signed text would break
                    // the digests.
                    XmlDocument document = new XmlDocument { PreserveWhitespace = true };
                    document.Load(confInfoPath);
                    foreach (XmlElement signature in document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl))
                    {
                        // The URL resolver lets signature references to other files, such as the
                        // application and attachment files, be loaded and checked.
                        var signedXml = new SignatureClass.MySignedXml(document) { Resolver = new XmlUrlResolver() };
                        signedXml.LoadXml(signature);
                        if (!signedXml.CheckSignature())
                        {
                            return new ReturnValues(1, 0, "FATAL", "署名検証でエラーが発生しました。" + confInfoPath, null, null);
                        }
                    }
                    // A file with no Signature element is still added to the list of checked
                    // files.
                    verified.Add(confInfoPath);
                }
            }
        }
        catch (Exception e) when (e is IOException || e is XmlException || e is System.Security.Cryptography.CryptographicException || e is UnauthorizedAccessException)
        {
            return new ReturnValues(-1, 9999, "FATAL", e.Message, e, null);
        }
        return new ReturnValues(0, 0, string.Empty, string.Empty, null, verified);
    }
}
