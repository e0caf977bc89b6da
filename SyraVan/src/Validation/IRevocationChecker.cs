/*
 * Declares revocation checks for ICertificate. TunnelmailCertificateMemCache.Get calls IsRevoked
 * with both flags false.
 */
using SyraVan.Certificates;

namespace SyraVan.Validation
{
    public interface IRevocationChecker
    {
        bool IsRevoked(ICertificate certificate, bool throwOnError, bool threadUnableToCheckRevokedAsNotRevoked);
        CrlCacheItem GetCrlCacheItem(ICertificate certificate);
    }
}
