using System.Reflection;
using Foundation;
using UIKit;
using zentaLio.shim;
using Xunit;
using static zentaLio.Tests.TestProgram;

namespace zentaLio.Tests;

[Collection(nameof(TestProgram))]
public class CertSelectTests
{
    [Fact]
    public void CardAndPinGiveTheCardsCertificateAndItsPkcs11()
    {
        var user = TestCard.UserCert;
        var chosen = Task.Run(ShimMethods.CertSelectUI); // as ClientApi asks for the certificate to sign with
        // a wrong PIN first: the window says so and asks again
        var window = ChooseCertificate(null, "0000", TestCard.Pin);
        OnMain(() =>
        {
            Assert.Equal("パスワードに誤りがあります。", window.FindByName<Label>("CertSelectPassInputErrorMsg").Text);
            Assert.Equal(TestCard.HolderName, window.FindByName<Label>("subjectCommonName").Text);
        });

        Assert.True(chosen.Wait(TimeSpan.FromSeconds(30)));
        var (cert, pkcs11) = chosen.Result;
        Assert.Equal(user.Thumbprint, cert.Thumbprint);
        Assert.IsType<Pkcs11Cert>(pkcs11);
        Assert.NotNull(pkcs11.GetCert("CACERT")); // the card is still open and logged in for signing
        pkcs11.Logout();
        pkcs11.CloseSession();
    }
}
