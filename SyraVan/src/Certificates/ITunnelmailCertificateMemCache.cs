/*
 * Declares a per-address certificate cache that Get reads and TriggerCacheUpdate refills in the
 * background.
 */
using System.Collections.Generic;

namespace SyraVan.Certificates
{
    public interface ITunnelmailCertificateMemCache
    {
        ICertificate Get(string mailAdd);
        void TriggerCacheUpdate(List<string> mailAddresses, List<string> ldapServers);
        void StopProcess();
    }
}
