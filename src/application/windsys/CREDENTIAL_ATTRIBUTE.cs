using System.Runtime.InteropServices;

namespace zentaLio.application.windsys;

/// <summary>
/// Minimum required version info for Windows XP.
/// https://learn.microsoft.com/ja-jp/windows/win32/api/wincred/ns-wincred-credential_attributew
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
public struct CREDENTIAL_ATTRIBUTE {
    /// <summary>
    /// Fields stay private and in native order, since the layout must match the native structure
    /// exactly.
    /// </summary>
    private string Keyword;
    private uint Flags;
    private uint ValueSize;
    private IntPtr Value;
}
