/*
 * Keeps proxy login credentials per id in the keychain through the shim's keystore methods.
 */
using zentaLio.shim;

namespace zentaLio
{
    /// <summary>
    /// 認証情報の保存先（キーチェーン）
    /// </summary>
    public static class ProxyPasswordStore
    {
        /// <summary>
        /// 保存された認証情報を取得する。無い場合は false。
        /// </summary>
        public static bool QueryPassword(string id, out string username, out string password)
        {
            ShimMethods.OSX_KeyStoreReadAccount(id, out username, out password);
            // A saved entry counts as found only if both the user name and the password are
            // non-empty.
            return !string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password);
        }

        /// <summary>
        /// 認証情報を保存する。label は保存先での表示名。
        /// </summary>
        public static void SavePassword(string id, string label, string username, string password)
        {
            // Saving replaces any entry already stored under the same id.
            ShimMethods.OSX_KeyStoreSaveAccount(id, username, password);
        }

        /// <summary>
        /// 保存された認証情報を削除する。
        /// </summary>
        public static void RemovePassword(string id)
        {
            ShimMethods.OSX_KeyStoreDeleteAccount(id);
        }
    }
}
