/*
 * Picks a signing certificate from the current user's personal store by issuer name.
 */
using System.Collections;
using System.Security.Cryptography.X509Certificates;
using zentaLio.application.windsys.common;

namespace zentaLio.application.windsys;

/// <summary>
/// Windows の証明書ストア（現在のユーザーの個人ストア）から署名に使う証明書を選ぶ
/// </summary>
public class CertificateStoreAccessClass
{
    /// <summary>
    /// 秘密鍵を持ち有効期間内で、発行者が issuer か issuerOfTest（指定がなければ caName）を含む証明書のうち、
    /// 有効期限の最も遅いものを選ぶ（others[0]：証明書、others[1]：null（ICカードを使わない））。無ければ SignatureException。
    /// </summary>
    public ReturnValues certificateStoreAccess(string caName, string issuer, string issuerOfTest)
    {
        // Empty entries are dropped, and caName is used only when both are empty. For example,
        // ("C","X","") gives ["X"], and ("C","","") gives ["C"].
        string[] issuers = new[] { issuer, issuerOfTest }.Where(x => !string.IsNullOrEmpty(x)).DefaultIfEmpty(caName).ToArray();
        // If the only issuer left is null or empty, every certificate passes the issuer test.
        return selectLatest(x => issuers.Any(name => string.IsNullOrEmpty(name) || x.Issuer.Contains(name)));
    }

    /// <summary>
    /// 秘密鍵を持ち有効期間内で match に合う証明書のうち、有効期限の最も遅いものを選ぶ（others[0]：証明書、others[1]：null）。無ければ SignatureException。
    /// </summary>
    internal static ReturnValues selectLatest(Func<X509Certificate2, bool> match)
    {
        using X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadOnly);
        // Validity is compared against local time. Among the certificates that qualify, the one
        // with the latest NotAfter wins. The using statement closes the store when the method
        // returns.
        X509Certificate2 cert = store.Certificates.Cast<X509Certificate2>()
            .Where(x => x.HasPrivateKey && x.NotBefore <= DateTime.Now && DateTime.Now <= x.NotAfter)
            .Where(match)
            .OrderByDescending(x => x.NotAfter)
            .FirstOrDefault();
        if (cert == null)
        {
            // The failure comes back as a -1 result carrying the exception, not as a thrown
            // exception.
            var cause = new SignatureException(MessageCode.E0015);
            return new ReturnValues(-1, 0, "FATAL", cause.Message, cause, null);
        }
        return new ReturnValues(0, 0, string.Empty, string.Empty, null, new ArrayList { cert, null });
    }
}
