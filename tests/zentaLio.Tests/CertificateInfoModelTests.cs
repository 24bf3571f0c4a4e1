/*
 * Builds certificates in memory and checks what CertificateInfoModel reads from them. Show makes a
 * self-signed CA that is valid a day on either side of the requested span. It then issues a leaf
 * certificate under that CA with a two-byte serial and passes the leaf to AnalayzeCertificateInfo.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using zentaLio.Models.View;
using Xunit;

namespace zentaLio.Tests;

public class CertificateInfoModelTests
{
    static CertificateInfoModel Show(DateTimeOffset notBefore, DateTimeOffset notAfter)
    {
        using var key = RSA.Create(2048);
        var req = new CertificateRequest("CN=Taro Yamada, OU=Sales, O=Example Corp, C=JP", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        using var caKey = RSA.Create(2048);
        var caReq = new CertificateRequest("CN=Example CA, OU=Certs, O=Example Trust, C=US", caKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        // Create requires the issuer to carry CA basic constraints.
        caReq.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        // Create refuses a leaf whose validity lies outside its issuer's, hence the day of slack
        // on each side.
        var ca = caReq.CreateSelfSigned(notBefore.AddDays(-1), notAfter.AddDays(1));
        var model = new CertificateInfoModel();
        model.AnalayzeCertificateInfo(req.Create(ca, notBefore, notAfter, new byte[] { 0x0A, 0x1B }));
        return model;
    }

    [Fact]
    public void ShowsSubjectIssuerAndValidityInGmt()
    {
        var tz = Environment.GetEnvironmentVariable("TZ");
        // With Tokyo's UTC+9 offset, a model that used local time would show both times nine hours
        // off the expected text.
        Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo"); // a local time that is not GMT
        TimeZoneInfo.ClearCachedData();
        try
        {
            var m = Show(new DateTimeOffset(2024, 4, 1, 0, 0, 0, TimeSpan.Zero), new DateTimeOffset(2099, 3, 31, 14, 59, 59, TimeSpan.Zero));
            Assert.Equal(("JP", "Example Corp", "Sales", "Taro Yamada"), (m.SubjectCountry, m.SubjectOrganization, m.SubjectOrganizationalUnit, m.SubjectCommonName));
            Assert.Equal(("US", "Example Trust", "Certs"), (m.IssuerCountry, m.IssuerOrganization, m.IssuerOrganizationalUnit));
            Assert.Equal(("2024/04/01 00:00:00", "2099/03/31 14:59:59"), (m.NotBefore, m.NotAfter));
            Assert.Equal(("0A1B", "3", "2048", "65537"), (m.SerialNumber, m.Version, m.PublicKeySize, m.PublicKeyExponent));
            Assert.False(m.IsInvalid);
        }
        finally
        {
            // A null TZ removes the variable. Clearing the cache again gives later tests the
            // original zone.
            Environment.SetEnvironmentVariable("TZ", tz);
            TimeZoneInfo.ClearCachedData();
        }
    }

    [Fact]
    public void ExpiredCertificateIsMarkedInvalid()
    {
        // Because it ended yesterday, the certificate is expired whatever day the test runs.
        Assert.True(Show(DateTimeOffset.UtcNow.AddYears(-2), DateTimeOffset.UtcNow.AddDays(-1)).IsInvalid);
    }
}
