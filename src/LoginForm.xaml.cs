/*
 * A modal popup collects a user name and password and closes with a UIResult: OK once both entries
 * are non-null, or Canceled after the stored values are cleared. The password is kept in a
 * SecureString and turned back into a string only when it is read. The parameterless constructor
 * leaves UserName unset, while the message constructor also sets both properties to empty and
 * shows the given text. Tapping outside the popup does not close it.
 */
using CommunityToolkit.Maui.Views;
using zentaLio.shim;
using System.Runtime.InteropServices;
using System.Security;

namespace zentaLio;

public partial class LoginForm : Popup<UIResult>
{
    /// <summary>
    /// ユーザ名(details-read専用)
    /// </summary>

    public string UserName { get; private set; }

    /// <summary>
    /// パスワード(details-write専用、履歴が残せないための措置)
    /// </summary>
    public string Password
    {
        get 
        {
            // Copies the secure contents into an unmanaged Unicode buffer, builds a managed string
            // from it, and zeroes and frees the buffer in finally, so the buffer is released even
            // if the conversion throws.
            IntPtr ptr = Marshal.SecureStringToGlobalAllocUnicode(SecureData);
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
            // Replaces the contents one character at a time; enumerating a null value would throw,
            // so callers pass an empty string to clear it.
            SecureData.Clear();
            foreach (char c in value)
            {
                SecureData.AppendChar(c);
            }
        }
    }
    /// <summary>
    /// Field initializers run before constructor bodies, so Password can be used in either
    /// constructor.
    /// </summary>
    SecureString SecureData = new SecureString(); //パスワードが漏洩しないように保護



    public LoginForm()
	{
		InitializeComponent();

        //ユーザ名とパスワードは電子申請サービスを呼ぶまでは必ず入力してもらわないといけないので
        //popupの外側をクリックされても閉じられないように設定している。
        CanBeDismissedByTappingOutsideOfPopup = false;
        username.Loaded += Username_Loaded;
        password.TextChanged += CustomEntry.OnTextChanged;
    }

    /// <summary>
    /// ユーザIDにフォーカス移動を行う
    /// </summary>
    private void Username_Loaded(object sender, EventArgs e)
    {
        username.Focus();
    }

    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="info">メッセージ</param>
    public LoginForm(string info)
    {
        InitializeComponent();

        //ユーザ名とパスワードは電子申請サービスを呼ぶまでは必ず入力してもらわないといけないので
        //popupの外側をクリックされても閉じられないように設定している。
        CanBeDismissedByTappingOutsideOfPopup = false;

        //全てのプロパティを初期化します。
        UserName = string.Empty;
        Password = string.Empty;

        //表示するメッセージを指定します
        label3.Text = info;
        username.Loaded += Username_Loaded;
        password.TextChanged += CustomEntry.OnTextChanged;

    }

    /// <summary>
    /// 各OSでの改修(タブレットに合わせる)
    /// </summary>
    private void ResetLayoutForPhone()
    {
        // Fixed sizes for a narrower layout: popup 400 by 270, frame 400 wide, both entries 280
        // wide.
        this.WidthRequest = 400;
        this.HeightRequest = 270;
        loginFrame.WidthRequest = 400;
        ok.Margin = new Thickness(120, 0, 0, 0);
        username.WidthRequest = 280;
        password.WidthRequest = 280;
    }


    /// <summary>
    /// ログイン用のプロパティを空にします。
    /// </summary>
    public void ClearUserAuthority()
    {
        UserName = string.Empty;
        Password = string.Empty;
    }

    /// <summary>
    /// OKボタン動作
    /// </summary>
    private async void ok_Click(object sender, EventArgs e)
    {
        // Only null is rejected; empty text passes and is stored as the credentials.
        if (this.username.Text == null || this.password.Text == null)
        {
            labelMsg.IsVisible = true;
        }
        else
        {
            //ユーザIDとパスワードの入力が完了している場合には、この画面を閉じます。
            UserName = this.username.Text;
            Password = this.password.Text;
            // The entry boxes are emptied after their values are copied, so they no longer show
            // the typed values once the popup closes.
            this.username.Text = string.Empty;
            this.password.Text = string.Empty;
            await this.CloseAsync(UIResult.OK);
        }
    }

    /// <summary>
    /// Cancelボタン動作
    /// </summary>
    private async void cancel_Click(object sender, EventArgs e)
    {
        //ユーザID、パスワードプロパティを空にします。
        ClearUserAuthority();

        await this.CloseAsync(UIResult.Canceled);

    }

}
