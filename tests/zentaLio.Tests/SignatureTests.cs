using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using zentaLio.application.windsys;
using zentaLio.application.windsys.common;
using Xunit;

namespace zentaLio.Tests;

public class SignatureTests : IDisposable
{
    readonly string dir = Directory.CreateTempSubdirectory("sign").FullName;

    public void Dispose() => Directory.Delete(dir, true);

    /// <summary>
    /// Signs a form (its filing XML and the application file it names) with the card and checks the signature. The page-level
    /// signing tests check the signature over the filing XML only: this one also catches a wrong digest of the application
    /// file and a missing CA certificate.
    /// </summary>
    [Fact]
    public void FormSignedWithTheCardVerifies()
    {
        var user = TestCard.UserCert;
        var card = new Pkcs11Cert();
        card.OpenSession();
        try
        {
            card.Login(TestCard.Pin);
            var cert = card.GetCert("USERCERT");
            Assert.Equal(user.Thumbprint, cert.Thumbprint);
            SignAndVerify(cert, card);
            card.Logout();
        }
        finally
        {
            card.CloseSession();
        }
    }

    void SignAndVerify(X509Certificate2 cert, Pkcs11 pkcs11)
    {
        File.WriteAllText(Path.Combine(dir, "apply.xml"), "<申請書><氏名>山田</氏名></申請書>");
        File.WriteAllText(Path.Combine(dir, "kousei.xml"),
            "<DataRoot><構成情報 ID=\"構成情報\"><申請書ファイル名称>apply.xml</申請書ファイル名称></構成情報></DataRoot>");

        var r = new SignatureClass().signature(dir, cert, "kousei.xml", pkcs11, false, "1", null);
        Assert.True(r.procStatus == 0, r.errorInfo + r.cause);

        var doc = new XmlDocument { PreserveWhitespace = true };
        doc.Load(Path.Combine(dir, "kousei.xml"));
        var signed = new SignatureClass.MySignedXml(doc) { Resolver = new XmlUrlResolver() };
        var signature = (XmlElement)doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0];
        Assert.Equal("署名情報", signature.ParentNode.Name);
        signed.LoadXml(signature);
        // SignedXml here resolves no file references: the file's digest is checked here, the rest by SignedXml
        var file = signed.SignedInfo.References.Cast<Reference>().Single(r => r.Uri == "apply.xml");
        Assert.Equal(SHA256.HashData(File.ReadAllBytes(Path.Combine(dir, "apply.xml"))), file.DigestValue);
        signed.SignedInfo.References.Remove(file);
        Assert.Equal("#" + Uri.EscapeDataString("構成情報"), ((Reference)signed.SignedInfo.References[0]).Uri, true);
        Assert.True(signed.CheckSignature(cert, true));
        Assert.Equal(2, doc.GetElementsByTagName("X509Certificate", SignedXml.XmlDsigNamespaceUrl).Count); // the holder's and the CA's
    }
}
