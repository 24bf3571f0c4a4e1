namespace zentaLio.application.windsys;

/// <summary>
/// Minimum required version info for Windows XP.
/// https://learn.microsoft.com/ja-jp/windows/win32/api/wincred/ns-wincred-credentialw
/// </summary>
public enum CRED_FLAGS : uint {
    /// <summary>
    /// The values are bit flags that can be combined.
    /// </summary>
    PROMPT_NOW = 0x2,
    USERNAME_TARGET = 0x00000004,
}
