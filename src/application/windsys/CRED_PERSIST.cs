namespace zentaLio.application.windsys;

/// <summary>
/// Minimum required version info for Windows XP.
/// https://learn.microsoft.com/ja-jp/windows/win32/api/wincred/ns-wincred-credentialw
/// </summary>
public enum CRED_PERSIST : uint {
    /// <summary>
    /// The credential lasts only for the current logon session.
    /// </summary>
    SESSION = 1,
    /// <summary>
    /// The credentials are persisted for this user on this computer; they do not travel within a roaming user profile.
    /// </summary>
    LOCAL_MACHINE = 2,
    /// <summary>
    /// The credentials are persisted for all the user's logon sessions, and they can potentially be sent to other computers when using a roaming profile.
    /// </summary>
    ENTERPRISE = 3,
}
