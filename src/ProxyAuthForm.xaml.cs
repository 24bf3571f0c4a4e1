/*
 * Collects proxy credentials in a popup that tapping outside cannot dismiss. OK returns
 * UIResult.OK with the entered user name, password and checkbox state, and cancel clears the
 * credentials and returns UIResult.Canceled. The password is kept in a SecureString and rebuilt as
 * a plain string on each read. Callers read UserName, Password and credChecked after the popup
 * closes.
 */
using CommunityToolkit.Maui.Views;
using zentaLio.shim;
using System.Runtime.InteropServices;
using System.Security;

namespace zentaLio;

public partial class ProxyAuthForm : Popup<UIResult>
{
    public string UserName { get; private set; }

    public bool credChecked { get; private set; }

    private SecureString SecureData = new SecureString();
    public string Password
    {
        get
        {
            // Copies the secure contents into unmanaged memory to build the string, and the
            // finally block zeroes and frees that buffer even if the read throws.
            var ptr = Marshal.SecureStringToGlobalAllocUnicode(SecureData);
            try
            {
                return Marshal.PtrToStringUni(ptr);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(ptr);
            }
        }
        set
        {
            // Clearing first makes each assignment replace the stored password rather than append
            // to it, so an empty string leaves it empty.
            SecureData.Clear();
            foreach (var c in value)
            {
                SecureData.AppendChar(c);
            }
        }
    }
    private void ResetLayoutForPhone()
    {
        proxyFrame.WidthRequest = 400;
        this.WidthRequest = 400;
        this.HeightRequest = 270;
        OkBtn.Margin = new Thickness(15, 0, 0, 0);
        UsernameEntry.WidthRequest = 280;
        PasswordEntry.WidthRequest = 280;
        OkBtn.WidthRequest = 50;
        CancleBtn.WidthRequest = 100;
    }
    public ProxyAuthForm()
    {
        InitializeComponent();
        // プロキシーの認証ページではキャンセルボタンを押して処理中止までダイアログを閉じて欲しくない
        CanBeDismissedByTappingOutsideOfPopup = false;
        UsernameEntry.Loaded += Username_Loaded;
        PasswordEntry.TextChanged += CustomEntry.OnTextChanged;
    }
    /// <summary>
    /// Starts from empty credentials with credChecked false, and shows info in label3.
    /// </summary>
    public ProxyAuthForm(string info)
    {
        InitializeComponent();
        CanBeDismissedByTappingOutsideOfPopup = false;
        UserName = string.Empty;
        Password = string.Empty;
        credChecked = false;
        label3.Text = info;
        UsernameEntry.Loaded += Username_Loaded;
        PasswordEntry.TextChanged += CustomEntry.OnTextChanged;
    }
    void Username_Loaded(object sender, EventArgs e)
    {

        UsernameEntry.Focus();
    }
    public void ClearUserAuthority()
	{
		UserName = string.Empty;
		Password = string.Empty;
	}

    private async void ok_Click(object sender, EventArgs e)
    {
        // Only null text shows the message, so empty entries still pass and close with empty
        // credentials.
        if (UsernameEntry.Text == null || PasswordEntry.Text == null)
        {
            labelMsg.IsVisible = true;
        }
        else
        {
            UserName = UsernameEntry.Text;
            Password = PasswordEntry.Text;
            credChecked = CheckBox.IsChecked;
            // The entries are emptied only after their values are copied above.
            UsernameEntry.Text = string.Empty;
            PasswordEntry.Text = string.Empty;
            await CloseAsync(UIResult.OK);
        }
    }

    async void cancel_Click(object sender, EventArgs e)
    {
        // キャンセルで終了する場合
        ClearUserAuthority();
        await CloseAsync(UIResult.Canceled);
    }
}
