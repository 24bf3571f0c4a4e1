using System.Collections;
using System.Security.Cryptography.X509Certificates;
using zentaLio.application.windsys.common;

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
        using X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadOnly);
        X509Certificate2 cert = store.Certificates.Cast<X509Certificate2>()
            .Where(x => x.HasPrivateKey && x.NotBefore <= DateTime.Now && DateTime.Now <= x.NotAfter)
            .Where(x => isAuth != x.Extensions.OfType<X509KeyUsageExtension>().Any(k => k.KeyUsages.HasFlag(X509KeyUsageFlags.NonRepudiation)))
            .OrderByDescending(x => x.NotAfter)
            .FirstOrDefault();
        if (cert == null)
        {
            var cause = new SignatureException(MessageCode.E0015);
            return new ReturnValues(-1, 0, "FATAL", cause.Message, cause, null);
        }
        return new ReturnValues(0, 0, string.Empty, string.Empty, null, new ArrayList { cert, null });
    }
}
