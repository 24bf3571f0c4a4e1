using System.Security.Cryptography.X509Certificates;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls.Xaml;

namespace zentaLio;

public partial class CertificateInfoWindow : Popup<bool>
{    
}
