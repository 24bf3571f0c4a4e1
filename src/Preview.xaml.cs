/*
 * Shows the given HTML string in a popup web view, and the close button dismisses it with
 * UIResult.None.
 */
using CommunityToolkit.Maui.Views;
using zentaLio.shim;

namespace zentaLio;

public partial class Preview : Popup<UIResult>
{
    public Preview(string htmlSource)
    {
        InitializeComponent();
        htmlView.Source = new HtmlWebViewSource
        {
            Html = htmlSource
        };
    }
    private async void btnClose_Clicked(object sender, EventArgs e)
    {
        await CloseAsync(UIResult.None);
    }
}
