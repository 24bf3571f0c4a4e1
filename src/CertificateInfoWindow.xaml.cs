/*
 * Shows a certificate's subject, issuer, validity, public key, extensions and fingerprints in a
 * popup that yields a bool result. The constructor loads the markup, blocks dismissal by tapping
 * outside, and copies each model value into its named view. The OK button closes the popup with
 * true.
 */
using zentaLio.Models.View;

namespace zentaLio;

public partial class CertificateInfoWindow : CommunityToolkit.Maui.Views.Popup<bool>
{

    public CertificateInfoWindow(CertificateInfoModel certificateInfoModel)
	{
		InitializeComponent();
		// With outside taps ignored, the popup closes through the OK handler.
		CanBeDismissedByTappingOutsideOfPopup = false;
		setDataToView(certificateInfoModel);
	}

	void ResetCertificateInfoPanelForPhone()
	{
		// One chained assignment gives the panel and its grid the same 400-unit width.
		CertificateInfoPanel.WidthRequest = CertificateInfoGrid.WidthRequest = 400D; // 認証書の詳細情報のパネルの幅を設定する
	}

	private void setDataToView(CertificateInfoModel certificateInfoModel)
	{
		this.subjectCountry.Text = certificateInfoModel.SubjectCountry;
		this.subjectOrganization.Text = certificateInfoModel.SubjectOrganization;
		this.subjectOrganizationalUnit.Text = certificateInfoModel.SubjectOrganizationalUnit;
		this.subjectCommonName.Text = certificateInfoModel.SubjectCommonName;
		
		this.issuerCountry.Text = certificateInfoModel.IssuerCountry;
		this.issuerOrganization.Text = certificateInfoModel.IssuerOrganization;
		this.issuerOrganizationalUnit.Text = certificateInfoModel.IssuerOrganizationalUnit;
		
		this.serialNumber.Text = certificateInfoModel.SerialNumber;
		this.version.Text = certificateInfoModel.Version;
		this.signatureAlgorithm.Text = certificateInfoModel.SignatureAlgorithm;
		this.notBefore.Text = certificateInfoModel.NotBefore;
		this.notAfter.Text = certificateInfoModel.NotAfter;
		
		// The warning label is shown and filled only when the model flags the certificate as
		// invalid; otherwise its visibility stays as the markup sets it.
		if(certificateInfoModel.IsInvalid == true) {
			this.invalid.IsVisible = true;
			this.invalid.Text = "有効期限切れ: \"" + certificateInfoModel.SubjectCommonName + "\"証明書は信頼されていません";
		}
		
		this.publicKeyAlgorithm.Text = certificateInfoModel.PublicKeyAlgorithm;
		this.publicKey.Text = certificateInfoModel.PublicKey;
		this.publicKeyExponent.Text = certificateInfoModel.PublicKeyExponent;
		this.publicKeySize.Text = certificateInfoModel.PublicKeySize;
		
		// The extensions list binds straight to the model's collection rather than to a copy.
		extensions.ItemsSource = certificateInfoModel.Extensions;

		fingerPrintSHA256.Text = certificateInfoModel.FingerPrintSHA256;
		fingerPrintSHA1.Text = certificateInfoModel.FingerPrintSHA1;

	}

	async void CertInfoOKButtonClicked(object sender, EventArgs e)
	{
		// True becomes the popup's result for the awaiting caller.
		await CloseAsync(true);
	}
}
