using System.Runtime.InteropServices.ComTypes;
using System.Runtime.InteropServices;

namespace zentaLio.application.windsys;

/// <summary>
/// Minimum required version info for Windows XP.
/// https://learn.microsoft.com/ja-jp/windows/win32/api/wincred/ns-wincred-credentialw
/// </summary>
/// <param name="Flags"></param>
/// <param name="Type"></param>
/// <param name="TargetName"></param>
/// <param name="Comment"></param>
/// <param name="LastWritten"></param>
/// <param name="CredentialBlobSize"></param>
/// <param name="CredentialBlob"></param>
/// <param name="Persist"></param>
/// <param name="AttributeCount"></param>
/// <param name="Attributes"></param>
/// <param name="TargetAlias"></param>
/// <param name="UserName"></param>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
internal struct UnmanagedCredential {
    /// <summary>
    /// Field order must match the native credential structure because the layout is sequential.
    /// </summary>
    public UInt32 Flags;
    public UInt32 Type;
    public string? TargetName;
    public string? Comment;
    public FILETIME LastWritten;
    /// <summary>
    /// Gives the byte length of the blob that CredentialBlob points to.
    /// </summary>
    public UInt32 CredentialBlobSize;
    public IntPtr CredentialBlob;
    public UInt32 Persist;
    /// <summary>
    /// Number of entries in the array that Attributes points to.
    /// </summary>
    public UInt32 AttributeCount;
    public IntPtr Attributes;
    public string? TargetAlias;
    public string? UserName;
}
