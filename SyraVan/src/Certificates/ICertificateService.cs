/*
 * Declares certificate lookup by mail address, thumbprint or serial across the Outlook store, LDAP
 * servers and a tunnel mail memory cache. TunnelmailCertificateMemCache registers itself through
 * ApplyTunnelmailCertificateMemCache when it is constructed. It then refills itself by calling
 * FindCertificate.
 */
using Chilkat;
using SyraVan.Crypto;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace SyraVan.Certificates
{
    public interface ICertificateService
    {
        ICertificate SingleCertLookupInOutlookStore(string mailAdd, bool throwOnError = true);
        ICertificate FindCertInOutlookStore(string mailAdd, bool threadUnableToCheckRevokedAsNotRevoked, bool lookForNewCertificatesInCertificateStore = true);
        /// <summary>
        /// The cache's refill calls this with lookInOutlookStoreFirst false,
        /// threadUnableToCheckRevokedAsNotRevoked false, discartRevoked true and
        /// useTunnelMailCertMemCache false.
        /// </summary>
        ICertificate FindCertificate(string mailAdd, List<string> ldapServers, bool lookInOutlookStoreFirst, bool threadUnableToCheckRevokedAsNotRevoked,
            bool discartRevoked = true, bool useTunnelMailCertMemCache = true);
        ICertificate FindCachedInvalidCertificateInOutlookStore(string mailAdd);
        List<CertInfo> FindCachedCertificatedWithIssues(int includeCertificatesThatExpiresWithinDays);
        List<ICertificate> LoadCertificatesFromCertificateStore();
        X509Certificate2 FindX509Certificate(string mailAddOrThumbprint, bool threadUnableToCheckRevokedAsNotRevoked);
        ICertificate FindCertificateFromThumbprint(string thumbprint, bool throwOnError, bool threadUnableToCheckRevokedAsNotRevoked,
            bool ignoreRevokedAndExpired = false);
        string FindThumbprintFromSerial(string serial);
        void InstallSigningCertificates(Mime mime);

        void Reset();
        /// <summary>
        /// TunnelmailCertificateMemCache passes itself here from its constructor, so the service
        /// and the singleton cache hold references to each other.
        /// </summary>
        void ApplyTunnelmailCertificateMemCache(ITunnelmailCertificateMemCache cache);
    }
}
