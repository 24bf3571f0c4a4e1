// Stand-in for Apple's AVFoundation framework, for building and running the Mac Catalyst code on Linux.
// The code imports the namespace (FileDownloadDialog.cs) and uses none of its types; this one type only
// makes the namespace exist.
namespace AVFoundation
{
    internal static class AVFoundationNamespace
    {
    }
}
