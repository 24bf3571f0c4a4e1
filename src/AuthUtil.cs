/*
 * Converts between a user's typed proxy login and a NetworkCredential, and reads the realm from an
 * authentication header.
 */
using System.Net;
using System.Text.RegularExpressions;

namespace zentaLio
{
    /// <summary>
    /// 認証情報のユーティリティ
    /// </summary>
    public static class AuthUtil
    {
        /// <summary>
        /// 入力されたユーザー名（「ドメイン\ユーザー」も可）とパスワードから中継サーバーの認証情報を作成する。
        /// </summary>
        public static NetworkCredential CreateProxyCredential(string username, string password)
        {
            var sep = username.IndexOf('\\');
            return sep < 0
                ? new NetworkCredential(username, password)
                : new NetworkCredential(username.Substring(sep + 1), password, username.Substring(0, sep));
        }

        /// <summary>
        /// ドメイン付きのユーザー名（「ドメイン\ユーザー」）を返す。
        /// </summary>
        public static string GetQualifiedUserName(NetworkCredential credential)
        {
            return string.IsNullOrEmpty(credential.Domain) ? credential.UserName : credential.Domain + "\\" + credential.UserName;
        }

        /// <summary>
        /// WWW-Authenticate ヘッダーから認証レルムを取り出す。無い場合は空文字。
        /// </summary>
        public static string GetRealm(string wwwAuthenticate)
        {
            // Only the first quoted realm is taken, matched case-insensitively, so 'Basic
            // REALM="x"' gives "x"; a null header is matched as empty and yields "".
            var m = Regex.Match(wwwAuthenticate ?? string.Empty, "realm=\"([^\"]*)\"", RegexOptions.IgnoreCase);
            return m.Success ? m.Groups[1].Value : string.Empty;
        }
    }
}
