using System.Reflection;
using CommunityToolkit.Maui.Views;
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
        var window = WaitFor(() => Popup.Current as PersonalCertSelectWindow);
        T Find<T>(string name) where T : Element => window.FindByName<T>(name);

        OnMain(() =>
        {
            Find<RadioButton>("_radioCardReader").IsChecked = true;
            Click(Find<Button>("BtnSelect"));
        });
        WaitFor(() => Find<VisualElement>("CertSelectPassInputPanel").IsVisible);
        OnMain(() =>
        {
            Find<Entry>("CertSelectPassInputEntry").Text = "0000";
            Click(Find<Button>("CertSelectPassOKButton"));
        });
        WaitFor(() => Find<Label>("CertSelectPassInputErrorMsg").IsVisible);
        OnMain(() =>
        {
            Assert.Equal("パスワードに誤りがあります。", Find<Label>("CertSelectPassInputErrorMsg").Text);
            Find<Entry>("CertSelectPassInputEntry").Text = TestCard.Pin;
            Click(Find<Button>("CertSelectPassOKButton"));
        });
        var info = WaitFor(() => Find<VisualElement>("CertificateInfoPanel") is { IsVisible: true } panel ? panel : null);
        OnMain(() =>
        {
            Assert.Equal(TestCard.HolderName, Find<Label>("subjectCommonName").Text);
            var buttons = info.GetVisualTreeDescendants().OfType<Button>().ToList();
            Click(buttons.Count == 1 ? buttons[0] : buttons.Single(b => b.Text == "OK"));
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
