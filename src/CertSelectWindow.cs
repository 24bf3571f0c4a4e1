/*
 * Modal popup that gets a client certificate either from a PKCS#12 file the user picks or from a
 * card reader that reports back through EndCardReader. It closes with OK once a certificate is
 * held. The file flow runs ShowOpenPanel, then shows a password panel inside the popup and awaits
 * a TaskCompletionSource. Only the OK handler completes that task, and only after
 * VerifyCertPassword has opened the file with the typed password. The result is kept in cert for
 * BuildCertificateInfoModel.
 */
using CommunityToolkit.Maui.Views;
using System.Security.Cryptography.X509Certificates;
using zentaLio.application.windsys.common;
using zentaLio.Models.View;
using zentaLio.shim;

namespace zentaLio;

public partial class CertSelectWindow : Popup<UIResult>
{
    /// <summary>
    /// Set by the file flow or by EndCardReader; null until a certificate loads.
    /// </summary>
    public X509Certificate2? cert { get; private set; }
    /// <summary>
    /// Set only by EndCardReader; the file flow leaves it unchanged.
    /// </summary>
    public Pkcs11? pkcs11 { get; private set; }

    /// <summary>
    /// Created anew each time the password panel opens, and completed with a password that opened
    /// the file.
    /// </summary>
    TaskCompletionSource<string?>? _passInputPopupTcs;

    /// <summary>
    /// Kept so the OK handler verifies the password against the file just picked.
    /// </summary>
    private string filePath = string.Empty;

    public CertSelectWindow()
	{
        InitializeComponent();
        // Tapping outside cannot dismiss the popup, so it has to end through a CloseAsync call
        // with an explicit UIResult.
        CanBeDismissedByTappingOutsideOfPopup = false;

        CertSelectPassInputEntry.TextChanged += CustomEntry.OnTextChanged;
    }

    #region レイアウト調整
    /// <summary>
    /// 携帯表示のレイアウト調整
    /// </summary>
    private void ResetLayoutForPhone()
    {
        // 証明書選択パネル
        CertSelectViewPanel.WidthRequest = 400;
        
        // 証明書を開く際のパスワード入力パネル
        CertSelectPassInputPanel.WidthRequest = 400;
        CertSelectPassInputEntry.WidthRequest = 350;
        CertSelectPassCancelButton.WidthRequest = 130;
        CertSelectPassOKButton.Margin = new Thickness(90, 0, 0, 0);
        CertSelectPassOKButton.WidthRequest = 130;
    }
    #endregion

    #region ボタン
    /// <summary>
    /// キャンセルボタン押下時のアクション
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public async void CancelButtonClicked(object sender, EventArgs e)
    {
        await CloseAsync(UIResult.Canceled);
    }

    /// <summary>
    /// ICカードリーダラジオボタン選択時
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public void RadioCardReaderClicked(object sender, EventArgs e)
    {
        BtnSelect.Text = "読込";
    }

    /// <summary>
    /// 証明書ファイルラジオボタン選択時
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public void RadioPfxFileClicked(object sender, EventArgs e)
    {
        BtnSelect.Text = "選択...";
    }

    /// <summary>
    /// 選択ボタン押下時のアクション
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public async void SelectButtonClicked(object sender, EventArgs e)
    {
        // Runs the file flow whichever radio button is selected; card results arrive separately
        // through EndCardReader.
        ExecutePfxFile();
    }

    /// <summary>
    /// ファイル証明書読み込み
    /// </summary>
    private async void ExecutePfxFile()
    {
        string? filePath = await ShowOpenPanel();
        // Stored before the empty check, so a dismissed picker resets the path to empty.
        this.filePath = filePath ?? string.Empty;
        if (string.IsNullOrEmpty(filePath))
        {
            return;
        }
        
        //証明書暗証番号取得状態初期化
        string? certPassword;

        var passMsg = "証明書のパスワードを入力して下さい";
        // When the shared flag equals 2, the prompt asks for a four-digit PIN instead of a file
        // password; verification is the same either way.
        if (ThunkMethods.flgSingAuth == 2)
        {
            passMsg = "利用者証明用の電子証明書のPINコード(4桁)を入力してください";
        }

        CertSelectPassInputOverlay.IsVisible = true;
        CertSelectPassInputPanel.IsVisible = true;
        CertSelectPassInputMsg.Text = passMsg;
        _passInputPopupTcs = new TaskCompletionSource<string?>();

        // Suspends here until the OK handler accepts a password.
        certPassword = await _passInputPopupTcs.Task; // 結果を待つ

        // This repeats a load that VerifyCertPassword already performed with the same path and
        // password.
        if (!string.IsNullOrEmpty(certPassword))
        {
            //証明書生成
            cert = new X509Certificate2(
            filePath,
            certPassword,
            X509KeyStorageFlags.UserKeySet
            );
        }
        CertSelectPassButtonAreaOverlay.IsVisible = true;

        // cert may also still hold a certificate from an earlier run or from EndCardReader, and
        // the popup then closes with OK as well.
        if (cert != null)
        {
           await CloseAsync(UIResult.OK);
        }
    }

    /// <summary>
    /// カード読み取り時に呼び出す
    /// </summary>
    /// <param name="cert"></param>
    /// <param name="p11"></param>
    public async void EndCardReader(X509Certificate2? cert, Pkcs11? p11)
    {
        // A null certificate leaves the popup open and pkcs11 unchanged.
        if (cert != null)
        {
            this.cert = cert; 
            pkcs11 = p11;
            await CloseAsync(UIResult.OK);
        }
    }

    /// <summary>
    /// OpenPanelを表示する
    /// </summary>
    /// <returns>選択したファイルのフルパス</returns>
    private async Task<string?> ShowOpenPanel()
    {
        // Each platform names PKCS#12 its own way: file extensions on Mac Catalyst, type
        // identifiers on iOS, a MIME type on Android.
        var customFileType = new FilePickerFileType(
        new Dictionary<DevicePlatform, IEnumerable<string>>
        {
            { DevicePlatform.MacCatalyst, new[] { "pfx", "p12" } },
	        { DevicePlatform.iOS, new[] { "com.rsa.pkcs-12", "public.x509-certificate" } } ,
            {DevicePlatform.Android, new[]{"application/x-pkcs12"}}
        });

        var result = await FilePicker.PickAsync(new PickOptions
        {
            PickerTitle = "証明書選択",
            FileTypes = customFileType
        });

        // Null when the picker is dismissed, which ExecutePfxFile treats as cancel.
        return result?.FullPath;
    }


    /// <summary>
    /// 選択ホタン押下時
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private async void CertSelectPassOKButtonClicked(object sender, EventArgs e)
    {
        // 入力されたパスワードを取得
        string password = CertSelectPassInputEntry.Text;

        // Empty input only shows a message, and no verification is attempted.
        if (string.IsNullOrEmpty(password))
        {
            CertSelectPassInputErrorMsg.IsVisible = true;
            CertSelectPassInputErrorMsg.Text = "パスワードを入力してください。";
        }
        else if (!string.IsNullOrEmpty(VerifyCertPassword(filePath, password)))
        {
            // Hidden before completing the task, so the panel is already gone when ExecutePfxFile
            // resumes.
            CertSelectPassInputOverlay.IsVisible = false;
            CertSelectPassInputPanel.IsVisible = false;
            _passInputPopupTcs!.SetResult(password);
        }
    }


    /// <summary>
    /// パスワードを検証する
    /// </summary>
    /// <param name="certFilePath"></param>
    /// <param name="certPassword"></param>
    /// <returns>検証済みのパスワード（空文字:検証失敗）</returns>
    private string? VerifyCertPassword(string certFilePath, string certPassword)
    {
        // 証明書のパスワード認証を実施する

        try
        {
            // Opening the file is the check: a wrong password raises CryptographicException, and
            // the created instance is discarded.
            new X509Certificate2(
            certFilePath,
            certPassword,
            X509KeyStorageFlags.UserKeySet
            );
            return certPassword;
        }
        catch (System.Security.Cryptography.CryptographicException)
        {
            // パスワード認証に失敗
            CertSelectPassInputErrorMsg.Text = "パスワードに誤りがあります。";
            CertSelectPassInputErrorMsg.IsVisible = true;
            CertSelectPassInputEntry.Text = string.Empty;
            // An empty result marks failure to the OK handler, after the entry is cleared for a
            // new try.
            return string.Empty;
        }
    }

    private async void CertSelectPassCancelButtonClicked(object sender, EventArgs e)
    {
        CertSelectPassInputOverlay.IsVisible = false;
        CertSelectPassInputPanel.IsVisible = false;
        CertSelectPassInputErrorMsg.IsVisible = false;
        CertSelectPassInputEntry.Text = string.Empty;
    }

    #endregion

    public CertificateInfoModel BuildCertificateInfoModel()
    {
        CertificateInfoModel CertificateInfo = new();

        // Requires cert to be set, so call this only after the popup has closed with OK.
        CertificateInfo.AnalayzeCertificateInfo(cert!);

        return CertificateInfo;
    }
}
