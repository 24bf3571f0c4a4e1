/*
 * Lets the user pick a personal certificate, either from an IC card through Pkcs11 or from a
 * PKCS#12 file chosen with the platform file picker. Both paths show an in-popup password panel
 * and wait on a TaskCompletionSource that the OK handler completes only after VerifyCertPassword
 * accepts the input. ShowCertificate then fills the info panel and waits on a second completion
 * source, released by the info OK button, before the popup closes with OK and exposes cert.
 * ThunkMethods.flgSingAuth sets the prompt text, the Pkcs11 factory and whether the file option is
 * enabled.
 */
using System.Security.Cryptography.X509Certificates;
using zentaLio.application.windsys.common;
using zentaLio.Models.View;
using Microsoft.Maui.Storage;

namespace zentaLio;
// 個人認証の証明書選択画面のコードビハインド
public partial class PersonalCertSelectWindow : CommunityToolkit.Maui.Views.Popup<shim.UIResult>
{
	/// <summary>
	/// Completed with the verified password by CertSelectPassOKButtonClicked and awaited by
	/// ExecutePfxFile and Worker; a fresh instance is created each time the password panel is
	/// shown.
	/// </summary>
	private TaskCompletionSource<string>? _passInputPopupTcs = null;

	/// <summary>
	/// Completed by CertInfoOKButtonClicked; ShowCertificate awaits it, so closing waits until the
	/// user acknowledges the details.
	/// </summary>
	private TaskCompletionSource<bool>? _certInfoPopupTcs = null;

	/// <summary>
	/// Read by the caller after the popup closes with OK; it stays unset until one of the two paths
	/// assigns it.
	/// </summary>
	public X509Certificate2 cert { get; private set; } = null!;
	/// <summary>
	/// Assigned only by EndCardReader, so it stays unset after the file path.
	/// </summary>
	public Pkcs11 pkcs11 { get; private set; } = null!;
	/// <summary>
	/// Set by ExecutePfxFile and read by VerifyCertPassword through the OK handler when the file
	/// option is used.
	/// </summary>
	private string filePath = System.String.Empty;

	// コンストラクタ
	public PersonalCertSelectWindow()
	{
		InitializeComponent();

		// ポップアップの外側クリック時の閉じる動作を無効に
		CanBeDismissedByTappingOutsideOfPopup = false; 

		// パスワード入力欄にプレースホルダの初期化を適用
		CertSelectPassInputEntry.TextChanged += CustomEntry.OnTextChanged;

		// 署名・認証の場合は「ICカード」のみ選択
		if (ThunkMethods.flgSingAuth != 0)
		{
			// Any nonzero flag leaves the card reader as the only selectable source.
			_radioPfxFile.IsEnabled = false;
		}
	}

	// iPhone用レイアウトリセット
	private void ResetLayoutForPhone()
	{
		// パネルの幅を調整
		CertSelectViewPanel.WidthRequest = 400;
		CertSelectPassInputPanel.WidthRequest = 400;

		// 各コントロールの幅を調整
		CertSelectPassInputEntry.WidthRequest = 350;
		CertSelectPassCancelButton.WidthRequest = 130;
		CertSelectPassOKButton.Margin = new Thickness(90, 0, 0, 0);
		CertSelectPassOKButton.WidthRequest = 130;
	}

	public async void CancelButtonClicked(object sender, EventArgs e)
	{
		await CloseAsync(shim.UIResult.Canceled);
	}

	public void RadioCardReaderClicked(object sender, EventArgs e)
	{
		// Label only; SelectButtonClicked decides the path from the radio states.
		BtnSelect.Text = "読込";
	}

	public void RadioPfxFileClicked(object sender, EventArgs e)
	{
		BtnSelect.Text = "選択...";
	}

	public async void SelectButtonClicked(object sender, EventArgs e)
	{
		// If neither radio is checked, nothing happens; both flows are started without awaiting
		// and continue independently of this handler.
		if (_radioCardReader.IsChecked == true)
		{
			RunCardReader();
		}
		else if (_radioPfxFile.IsChecked == true)
		{
			ExecutePfxFile();
		}
	}

	private async void ExecutePfxFile()
	{
		// ファイル選択ダイアログを開く
		string filePath = await ShowOpenPanel();
		// Stored before the empty check, so the OK handler verifies against the current pick; a
		// cancelled pick leaves it null or empty.
		this.filePath = filePath;
		if (String.IsNullOrEmpty(filePath))
		{
			// ファイル選択がキャンセルされた場合
			return;
		}

		// パスワード入力欄の表示
		String message = "証明書のパスワードを入力して下さい";
		// Value 2 switches to the 4-digit PIN prompt; any other value keeps the generic password
		// text.
		if (ThunkMethods.flgSingAuth == 2)
		{
			message = "利用者証明用の電子証明書のPINコード(4桁)を入力してください";
		}
		CertSelectPassInputOverlay.IsVisible = true;
		CertSelectPassInputPanel.IsVisible = true;
		CertSelectPassInputMsg.Text = message;

		_passInputPopupTcs = new TaskCompletionSource<string>();
		// Resumes only when the OK handler passes verification; the cancel handler hides the panel
		// without completing this task.
		var inputPassword = await _passInputPopupTcs.Task;
		if (!String.IsNullOrEmpty(inputPassword))
		{
			// Loads the file again with the already verified password; UserKeySet places the
			// private key in the current user's key store.
			cert = new X509Certificate2(filePath, inputPassword, X509KeyStorageFlags.UserKeySet);
		}

		// Suspends here until the user presses OK on the certificate details.
		await ShowCertificate();

		// 入力欄エリアの非表示
		CertSelectPassButtonAreaOverlay.IsVisible = true;

		// 証明書が取得できた場合にのみ、画面を閉じる
		if (cert != null)
		{
			// クローズ処理
			await CloseAsync(shim.UIResult.OK);
		}
	}

	private void RunCardReader()
	{
		// プログレスバー表示
		CertSelectProgressBar.IsVisible = true;
		CertSelectProgressText.IsVisible = true;
		CertSelectProgressText.Text = "処理開始...";

		// 処理実行
		Worker(this);
	}

	/// <summary>
	/// Called from Worker's finally with whatever certificate was read; with null the popup stays
	/// open so another attempt can be made.
	/// </summary>
	public async void EndCardReader(X509Certificate2 cert, Pkcs11 p11)
	{
		if (cert != null)
		{
			this.cert = cert;
			this.pkcs11 = p11;

			await ShowCertificate();

			// クローズ処理
			CloseAsync(shim.UIResult.OK);
		}
	}

	private async void Worker(object param)
	{
		// Same factory choice as VerifyCertPassword: value 2 uses the Auth instance.
		Pkcs11 pkcs11 = (ThunkMethods.flgSingAuth == 2) ? ThunkMethods.CreatePkcs11InstanceAuth() : ThunkMethods.CreatePkcs11Instance();
		X509Certificate2 cert = null;
		// Set once OpenSession returns, letting the catch tell a card read failure from a later
		// error.
		bool pkcs11SessionOpened = false;

		try
		{
			// 10%
			await CertSelectProgressBar.ProgressTo(0.1, 500, Easing.Linear);
			CertSelectProgressText.Text = "環境確認中...";

			pkcs11.OpenSession();
			pkcs11SessionOpened = true;

			// 50%
			await CertSelectProgressBar.ProgressTo(0.5, 500, Easing.Linear);
			CertSelectProgressText.Text = "認証中...";

			// パスワード入力欄の表示
			String message = "証明書のパスワードを入力して下さい";
			if (ThunkMethods.flgSingAuth == 2)
			{
				message = "利用者証明用の電子証明書のPINコード(4桁)を入力してください";
			}
			CertSelectPassInputOverlay.IsVisible = true;
			CertSelectPassInputPanel.IsVisible = true;
			CertSelectPassInputMsg.Text = message;

			// OKボタンでのパスワード入力を待つ
			_passInputPopupTcs = new TaskCompletionSource<string>();
			// Verification in the OK handler logs in and out on its own instance; this Login
			// repeats it on the session kept open to read the certificate.
			var inputPassword = await _passInputPopupTcs.Task;
			if (!String.IsNullOrEmpty(inputPassword))
			{
				pkcs11.Login(inputPassword);
			}
			// 入力欄エリアの非表示
			CertSelectPassButtonAreaOverlay.IsVisible = true;

			// 80%
			await CertSelectProgressBar.ProgressTo(0.8, 500, Easing.Linear);
			CertSelectProgressText.Text = "証明書読込中...";

			// Its result reaches EndCardReader through the finally block.
			cert = pkcs11.GetCert("USERCERT");
		}
		catch (SignatureException e)
		{
			// エラー処理
			String message = e.Message;
			// Pkcs11 初期化前のエラーはカードの読取エラー
			if (!pkcs11SessionOpened)
			{
				// Errors raised before the session opened have their message replaced with a card
				// insertion hint.
				message = "ICカード読込に失敗しました。\nカードが差し込まれているか等、ご確認ください。";
			}

			// The alert is skipped when there is no main page.
			var mainPage = MauiCompat.MainPage;
			if (mainPage is not null)
				await mainPage.DisplayAlertAsync("エラー", message, "OK");

			// プログレスバー非表示、進捗を0%にリセット
			CertSelectProgressBar.Progress = 0;
			CertSelectProgressBar.IsVisible = false;
			CertSelectProgressText.IsVisible = false;
			pkcs11?.Logout();
			pkcs11.CloseSession();
		}
		finally
		{
			// 100%
			await CertSelectProgressBar.ProgressTo(1, 500, Easing.Linear);

			((PersonalCertSelectWindow)param).EndCardReader(cert, pkcs11);
		}
	}

	/// <summary>
	/// Returns the picked file's full path, or null when the picker is dismissed; filters are
	/// extensions on MacCatalyst, UTIs on iOS and a MIME type on Android.
	/// </summary>
	private async Task<string> ShowOpenPanel()
	{
		// ファイル種別を指定
		// 	※  使えない拡張子		
		//   Android  ... .pfx .pks
		//   iOS...  	... .pfx .pks .p12 .cer
		//   macCatalyst ... .cer .p7b
		var customFileType = new FilePickerFileType(
		new Dictionary<DevicePlatform, IEnumerable<string>>
		{
			{ DevicePlatform.MacCatalyst, new[] { "pfx", "p12"} },
			{ DevicePlatform.iOS,   new [] {"com.rsa.pkcs-12", "public.x509-certificate"} },
			{ DevicePlatform.Android, new [] {"application/x-pkcs12"} }
		});

		// ファイル選択ダイアログを開く
		var result = await FilePicker.PickAsync(new PickOptions
		{
			PickerTitle = "証明書選択",
			FileTypes = customFileType
		});
		return result?.FullPath;
	}

	private async void CertSelectPassOKButtonClicked(object sender, EventArgs e)
	{

		// パスワードが未入力の場合、エラーメッセージを表示する
		string certPassword = CertSelectPassInputEntry.Text;
		// Empty input is rejected here, before any card or file access.
		if (String.IsNullOrEmpty(certPassword))
		{
			CertSelectPassInputErrorMsg.IsVisible = true;
			CertSelectPassInputErrorMsg.Text = "パスワードを入力してください。";
			return;
		}

		// パスワードの検証
		if (String.IsNullOrEmpty(VerifyCertPassword(filePath, certPassword)))
		{
			// VerifyCertPassword has already shown the error and cleared the entry, so the panel
			// stays open for another try.
			return;
		}

		// 入力欄とオーバーレイを非表示にする
		CertSelectPassInputOverlay.IsVisible = false;
		CertSelectPassInputPanel.IsVisible = false;

		// Releases whichever flow is awaiting the password.
		_passInputPopupTcs?.SetResult(certPassword);
	}

	//証明書のパスワードを検証
	private string VerifyCertPassword(string certFilePath, string certPassword)
	{
		// Card path: a separate session is opened only to try Login, then closed in finally;
		// returns the password on success and an empty string on SignatureException.
		if (_radioCardReader.IsChecked == true)
		{
			Pkcs11 pkcs11 = (ThunkMethods.flgSingAuth == 2) ? ThunkMethods.CreatePkcs11InstanceAuth() : ThunkMethods.CreatePkcs11Instance();
			try
			{
				// PIN検証(エラーの場合は６回間違うとカードがロックされるのでログイン/ログアウトで検証を行う
				pkcs11.OpenSession();
				pkcs11.Login(certPassword);
				return certPassword; // 検証成功
			}
			catch (SignatureException e)
			{
                // エラー処理
                if (e.MessageCode.Equals(MessageCode.E0007))
				{
					// Only code E0007 shows this message; other SignatureException codes return
					// empty with no message shown.
					CertSelectPassInputErrorMsg.Text = "パスワードに誤りがあります。";
					CertSelectPassInputErrorMsg.IsVisible = true;

					// パスワード欄をクリア
					CertSelectPassInputEntry.Text = String.Empty;
				}
				return String.Empty; // 検証結果
			}
			finally
			{
				// PINエラーでも要求はlogoutを要求する
				if (pkcs11 != null)
				{
					// Runs on both success and failure, so this check session never outlives the
					// call.
					pkcs11.Logout();
					pkcs11.CloseSession();
				}
			}
		}
		else
		{
			// 証明書パスワード検証
			try
			{

				// Constructing the certificate is the test: a wrong password throws
				// CryptographicException. The object is discarded and ExecutePfxFile loads the
				// file again.
				X509Certificate2 clientCert = new X509Certificate2(certFilePath, certPassword, X509KeyStorageFlags.UserKeySet);

				return certPassword; // 検証成功
			}
			catch (System.Security.Cryptography.CryptographicException ex)
			{
				CertSelectPassInputErrorMsg.Text = "パスワードに誤りがあります。";
                CertSelectPassInputErrorMsg.IsVisible = true;

				// パスワード欄をクリア
				CertSelectPassInputEntry.Text = String.Empty;
				return String.Empty; // 検証結果
			}
		}
	}

	private async void CertSelectPassCancelButtonClicked(object sender, EventArgs e)
	{
		// Progress is reset only for the card path, the one that shows the bar.
		if (_radioCardReader.IsChecked == true)
		{
			// プログレスバー非表示、進捗を0%にリセット
			CertSelectProgressBar.Progress = 0;
			CertSelectProgressBar.IsVisible = false;
			CertSelectProgressText.IsVisible = false;
		}

		// 入力欄とオーバーレイを非表示にする
		CertSelectPassInputOverlay.IsVisible = false;
		CertSelectPassInputPanel.IsVisible = false;
		CertSelectPassInputErrorMsg.IsVisible = false;
		CertSelectPassInputEntry.Text = String.Empty;
	}

	/// <summary>
	/// Returns true once the info OK button is pressed.
	/// </summary>
	private async Task<bool> ShowCertificate()
	{
		// 証明書情報モデルを作成
		CertificateInfoModel certificateInfoModel = new CertificateInfoModel();
		// Reads this.cert, so callers assign it before calling.
		certificateInfoModel.AnalayzeCertificateInfo(cert);

		// 画面を写す
		CertSelectPassInputPanel.IsVisible = false;
		CertificateInfoPanel.IsVisible = true;

		// 証明書情報ページが用意され次第、パネルのサイズを拡張
		this.WidthRequest = 670;
		// Enlarged from the password panel size to fit the details grid.
		this.HeightRequest = 650;

		// データを画面に流し込む
		setDataToView(certificateInfoModel);

		_certInfoPopupTcs = new TaskCompletionSource<bool>();
		return await _certInfoPopupTcs.Task;
	}

	// iPhone用証明書情報画面のレイアウトリセット
	private void ResetCertificateInfoPanelForPhone()
	{
		CertificateInfoPanel.WidthRequest = 400;
		CertificateInfoGrid.WidthRequest = 400;
	}

	// 証明書情報画面に値をセットする
	private void setDataToView(CertificateInfoModel certificateInfoModel)
	{
		subjectCountry.Text = certificateInfoModel.SubjectCountry;
		subjectOrganization.Text = certificateInfoModel.SubjectOrganization;
		subjectOrganizationalUnit.Text = certificateInfoModel.SubjectOrganizationalUnit;
		subjectCommonName.Text = certificateInfoModel.SubjectCommonName;
		issuerCountry.Text = certificateInfoModel.IssuerCountry;
		issuerOrganization.Text = certificateInfoModel.IssuerOrganization;
		issuerOrganizationalUnit.Text = certificateInfoModel.IssuerOrganizationalUnit;
		serialNumber.Text = certificateInfoModel.SerialNumber;
		version.Text = certificateInfoModel.Version;
		signatureAlgorithm.Text = certificateInfoModel.SignatureAlgorithm;
		notBefore.Text = certificateInfoModel.NotBefore;
		notAfter.Text = certificateInfoModel.NotAfter;
		// The warning is only ever made visible here, never hidden again.
		if (certificateInfoModel.IsInvalid)
		{
			invalid.IsVisible = true;
			invalid.Text = $"有効期限切れ: \"{certificateInfoModel.SubjectCommonName}\"" + "証明書は信頼されていません";
		}
		publicKeyAlgorithm.Text = certificateInfoModel.PublicKeyAlgorithm;
		publicKey.Text = certificateInfoModel.PublicKey;
		publicKeyExponent.Text = certificateInfoModel.PublicKeyExponent;
		publicKeySize.Text = certificateInfoModel.PublicKeySize;

		extensions.ItemsSource = certificateInfoModel.Extensions;

		fingerPrintSHA256.Text = certificateInfoModel.FingerPrintSHA256;
		fingerPrintSHA1.Text = certificateInfoModel.FingerPrintSHA1;
	}
	private async void CertInfoOKButtonClicked(object sender, EventArgs e)
	{
		// OKクリック時の処理
		_certInfoPopupTcs?.TrySetResult(true);
	}
}
