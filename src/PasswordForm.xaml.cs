/*
 * Popup that asks for a PIN and closes with UIResult.OK or Canceled. OK moves the entered text
 * into a SecureString, clears the entry and closes, and the caller reads it back through PinCode.
 * The parameterised constructor sets prompt, maximum length and width, and blocks dismissal by
 * tapping outside.
 */
using System;

using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;

using zentaLio.shim;


namespace zentaLio;

public partial class PasswordForm : Popup<UIResult>
{
	System.Security.SecureString SecureData = new();

	public string PinCode
	{
		get
		{
			// The secure contents are copied into an unmanaged Unicode buffer, turned into a
			// normal string, and the buffer is zeroed in finally even if the copy throws.
			IntPtr ptr = System.Runtime.InteropServices.Marshal.SecureStringToGlobalAllocUnicode(SecureData);
			try
			{
				return System.Runtime.InteropServices.Marshal.PtrToStringUni(ptr);
			}
			finally
			{
				System.Runtime.InteropServices.Marshal.ZeroFreeGlobalAllocUnicode(ptr);
			}
		}
		set
		{
			// Clearing first means each assignment replaces the previous PIN rather than appending
			// to it.
			SecureData.Clear();
			foreach (char c in value)
			{
				SecureData.AppendChar(c);
			}
		}
	}

	public PasswordForm()
	{
		InitializeComponent();
		this.pinBox.Loaded += this.PinBox_Loaded;
		this.pinBox.TextChanged += CustomEntry.OnTextChanged;
	}

	public PasswordForm(string pinCodeMsg, int pinCodeMaxLength = 64, int PasswordFormWidth = 330)
	{
		InitializeComponent();
		this.CanBeDismissedByTappingOutsideOfPopup = false;
		this.label1.Text = pinCodeMsg;
		this.pinBox.MaxLength = pinCodeMaxLength;
		this.pinBox.WidthRequest = PasswordFormWidth;
		this.pinBox.Loaded += this.PinBox_Loaded;
		this.pinBox.TextChanged += CustomEntry.OnTextChanged;
	}

	void ResetLayoutForPhone()
	{
		this.WidthRequest = 400;
		this.HeightRequest = 270;
	}

	void PinBox_Loaded(object sender, EventArgs e)
	{
		this.pinBox.Focus();
	}

	async void cancel_Click(object sender, EventArgs e)
	{
		await CloseAsync(UIResult.Canceled);
	}

	async void ok_Click(object sender, EventArgs e)
    {
        // Only a null Text shows the message; an empty string passes and is stored as an empty
        // PIN.
        if (this.pinBox.Text == null)
        {
			this.labelMsg.IsVisible = true;
        }
        else
		{
			this.PinCode = this.pinBox.Text;
			this.pinBox.Text = string.Empty;
            await CloseAsync(UIResult.OK);
        }
    }
}
