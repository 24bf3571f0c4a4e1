// Stand-in for the CommunityToolkit.Maui package: namespaces that the program names only in `using`
// lines (PasswordForm.xaml.cs, LoadApplication.xaml.cs, LoadApplicationForMac.xaml.cs,
// FileDownloadDialog.cs) and from which it uses no type (no Toast, no Snackbar). A namespace exists in
// an assembly only through a type declared in it, so each gets one internal, empty marker.

namespace CommunityToolkit.Maui.Alerts
{
    /// <summary>Makes the namespace exist; nothing from it is used.</summary>
    internal static class NamespaceMarker { }
}

namespace CommunityToolkit.Maui.Core.Extensions
{
    /// <summary>Makes the namespace exist; nothing from it is used.</summary>
    internal static class NamespaceMarker { }
}

namespace CommunityToolkit.Maui.Core.Primitives
{
    /// <summary>Makes the namespace exist; nothing from it is used.</summary>
    internal static class NamespaceMarker { }
}
