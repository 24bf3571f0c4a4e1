/*
 * Writes a small identity XML file that holds the name and birth information under the
 * composition-information element, then signs that file through SignatureClass. The file is saved
 * before signing starts. If writing fails, signing is skipped and error 2011 is returned.
 */
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using zentaLio.application.common;
using zentaLio.application.windsys.common;

namespace zentaLio.application.windsys;

/// <summary>
/// 本人確認情報（氏名・生年月日）のXMLを作り、証明書で署名する
/// </summary>
public class IdentificationSignatureClass
{
    /// <summary>
    /// フォルダに本人確認情報のファイルを書き（構成情報に氏名と生年月日）、申請書と同じ方法（SignatureClass）で署名する。
    /// </summary>
    public ReturnValues identificationSignature(string folderPath, string fileName, X509Certificate2 cert, string fullName, string birthInfo, Pkcs11 pkcs11)
    {
        try
        {
            // The ID attribute on the composition-information element carries the same text as the
            // element name.
            XDocument document = new XDocument(new XElement(Constant.DATA_ROOT,
                new XElement(Constant.CONF_INFO, new XAttribute("ID", Constant.CONF_INFO),
                    new XElement("本人確認情報",
                        new XElement(Constant.NAME, fullName),
                        new XElement("生年月日", birthInfo)))));
            AppliCommonUtility.SaveXml(document, Path.Combine(folderPath, fileName));
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
        {
            return new ReturnValues(-1, 2011, "FATAL", e.Message, e, null);
        }
        // Reached only after the file has been saved; the signing result is passed back unchanged.
        return new SignatureClass().signature(folderPath, cert, fileName, pkcs11, false, null, null);
    }
}
