// Stand-in for the CommunityToolkit.Maui package: the toolkit's XAML namespace.
// The program's XAML writes xmlns:toolkit="http://schemas.microsoft.com/dotnet/2022/maui/toolkit"
// and uses only toolkit:Popup (and toolkit:Popup.Resources) from it.
using Microsoft.Maui.Controls;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views", AssemblyName = "CommunityToolkit.Maui")]
