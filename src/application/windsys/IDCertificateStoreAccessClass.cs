/*
 * Chooses a certificate for identification by passing a key-usage filter to
 * CertificateStoreAccessClass.selectLatest.
 */
using System.Security.Cryptography.X509Certificates;

namespace zentaLio.application.windsys;

/// <summary>
/// Windows の証明書ストア（現在のユーザーの個人ストア）から本人確認に使う証明書を選ぶ
/// </summary>
public class IDCertificateStoreAccessClass
{
    /// <summary>
    /// 秘密鍵を持ち有効期間内の証明書のうち、利用者証明用（isAuth：否認防止の用途がない）または署名用（否認防止の用途がある）で、
    /// 有効期限の最も遅いものを選ぶ（others[0]：証明書、others[1]：null（ICカードを使わない））。無ければ SignatureException。
    /// </summary>
    public ReturnValues idCertificateStoreAccess(bool isAuth)
    {
        // A certificate passes when having the non-repudiation flag is the opposite of isAuth. A
        // certificate without a key usage extension counts as lacking the flag.
        return CertificateStoreAccessClass.selectLatest(
            x => isAuth != x.Extensions.OfType<X509KeyUsageExtension>().Any(k => k.KeyUsages.HasFlag(X509KeyUsageFlags.NonRepudiation)));
    }
}
