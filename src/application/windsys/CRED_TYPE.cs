namespace zentaLio.application.windsys;

/// <summary>
/// Minimum required version info for Windows XP.
/// https://learn.microsoft.com/ja-jp/windows/win32/api/wincred/ns-wincred-credentialw
/// </summary>
public enum CRED_TYPE : uint {
    /// <summary>
    /// These values are passed to the native API unchanged, so they must not be renumbered.
    /// </summary>
    GENERIC = 1,
    DOMAIN_PASSWORD = 2,
    DOMAIN_CERTIFICATE = 3,
    DOMAIN_VISIBLE_PASSWORD = 4,
    GENERIC_CERTIFICATE = 5,
    DOMAIN_EXTENDED = 6,
    MAXIMUM = 7,
    /// <summary>
    /// Extended maximum, offset by 1000 from MAXIMUM.
    /// </summary>
    MAXIMUM_EX = MAXIMUM + 1000
}
