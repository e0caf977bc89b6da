/*
 * Keeps an in-memory map from lower-cased mail address to certificate, which is read through Get
 * and filled by a background task. TriggerCacheUpdate runs under updateLock and starts at most one
 * Run task at a time, and at most once every 60 minutes. Run looks up each address with
 * certificateService.FindCertificate and stores the result through Add. Get, Add and the count and
 * list readers all share lock(this). StopProcess sets a flag that blocks new updates and makes a
 * running Run return before its next address.
 */
using DorneNia.Container;
using DorneNia.Logging;
using DorneNia.Types;
using SyraVan.Validation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SyraVan.Certificates
{
    /// <summary>
    /// Registered as a singleton, so all callers share one map and one update task.
    /// </summary>
    [Service(typeof(ITunnelmailCertificateMemCache), Lifestyle = Castle.Core.LifestyleType.Singleton)]
    public class TunnelmailCertificateMemCache : ITunnelmailCertificateMemCache
    {
        /// <summary>
        /// Every access lower-cases the key with ToLowerInvariant, and all reads and writes are
        /// guarded by lock(this), not by updateLock.
        /// </summary>
        private Dictionary<string, ICertificate> memCache = new Dictionary<string, ICertificate>();

        private readonly ICertificateService certificateService;
        private readonly IRevocationChecker revocationChecker;

        /// <summary>
        /// updateInProgress and task are changed only under updateLock. A finished task is noticed
        /// only on a later TriggerCacheUpdate call, which then clears both.
        /// </summary>
        private bool updateInProgress = false;
        private Task task;
        /// <summary>
        /// Starts one day in the past so the first TriggerCacheUpdate passes the 60-minute check.
        /// </summary>
        private DateTime lastUpdated = Time.Now().Subtract(TimeSpan.FromDays(1));
        private object updateLock = new object();

        /// <summary>
        /// Nothing sets this back to false, so after StopProcess the cache is never refilled again.
        /// </summary>
        private bool stopProcess = false;

        public TunnelmailCertificateMemCache(ICertificateService certificateService, IRevocationChecker revocationChecker)
        {
            this.certificateService = certificateService;
            this.revocationChecker = revocationChecker;
            certificateService.ApplyTunnelmailCertificateMemCache(this);
        }

        public ICertificate Get(string mailAdd)
        {
            lock (this)
            {
                // Callers may pass any casing because the address is lower-cased; a null mailAdd
                // throws NullReferenceException.
                if (memCache.ContainsKey(mailAdd.ToLowerInvariant()))
                {
                    ICertificate cert = memCache[mailAdd.ToLowerInvariant()];
                    // A blank Thumbprint is treated as a disposed certificate, so the entry is
                    // removed and null is returned.
                    if (string.IsNullOrWhiteSpace(cert.Thumbprint))
                    {
                        // this has happened a few times, but the reason is not known
                        LocalSerilogLogger.Warning(null, $"TunnelmailCertificateMemCache: certificate for {mailAdd} seems to have been disposed (will be removed from cache and is not used)");
                        memCache.Remove(mailAdd.ToLowerInvariant());
                    }
                    else if (revocationChecker.IsRevoked(cert, false, false))
                    {
                        // IsRevoked is called with both flags false, and a true result removes the
                        // entry so that Get returns null.
                        LocalSerilogLogger.Information(null, $"TunnelmailCertificateMemCache: certificate for {mailAdd} found in cache but is revoked or unable to check (will be removed and is not used)");
                        memCache.Remove(mailAdd.ToLowerInvariant());
                    }
                    else if(cert.ValidDateTime(Time.Now()))
                    {
                        // A certificate outside its validity dates stays in the map but is not
                        // returned, and it keeps its key until Add replaces or removes it.
                        return cert;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Attemps to add or replace the certificate in the memory cache for a given address, or removes it if the cert is null
        /// </summary>
        /// <param name="mailAdd"></param>
        /// <param name="cert"></param>
        /// <returns>
        /// True if added or replaced certificate in memory cache, else false
        /// </returns>
        public bool Add(string mailAdd, ICertificate cert)
        {
            lock (this)
            {
                // When Run's lookup yields null, any existing entry is removed. Both null branches
                // return false.
                if (cert == null && memCache.ContainsKey(mailAdd.ToLowerInvariant()))
                {
                    LocalSerilogLogger.Information(null, $"TunnelmailCertificateMemCache: Remove certificate for {mailAdd} ({memCache[mailAdd.ToLowerInvariant()].Thumbprint})");
                    memCache.Remove(mailAdd.ToLowerInvariant());
                }
                else if (cert == null)
                {
                    LocalSerilogLogger.Warning(null, $"TunnelmailCertificateMemCache: Unable to locate a valid certificate for {mailAdd}");
                }
                else
                {
                    // Assigning through the indexer inserts or overwrites, so a repeated address
                    // replaces the older certificate without disposing it.
                    memCache[mailAdd.ToLowerInvariant()] = cert;
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Returns a snapshot taken under the lock, so Run can work through it while Add changes
        /// the map.
        /// </summary>
        public List<string> GetCurrentAddressList()
        {
            lock (this)
            {
                return memCache.Keys.ToList();
            }
        }

        public int GetCacheCount()
        {
            lock (this)
            {
                return memCache.Keys.Count;
            }
        }

        public void StopProcess()
        {
            lock (updateLock)
            {
                // Taking updateLock keeps this from interleaving with TriggerCacheUpdate's flag
                // check. A Run that is already going sees the flag before its next address.
                stopProcess = true;
            }
        }

        public void TriggerCacheUpdate(List<string> mailAddresses, List<string> ldapServers)
        {
            lock (updateLock)
            {
                if(stopProcess)
                {
                    return;
                }
                // While the task runs, every call returns here. A completed or faulted task is
                // logged and cleared, and the 60-minute check below still applies afterwards.
                if (updateInProgress)
                {
                    // check if task is completed. users will have to wait for OutlookStoreChanged to trigger this method

                    // to be sure the task is not forgotten and kept forever - this surely should never happen
                    if (task != null && (task.IsCompleted || task.IsFaulted))
                    {
                        // Set when Run threw, for example after its tenth failed lookup.
                        if (task.Exception != null)
                        {
                            LocalSerilogLogger.Error(null, $"TunnelmailCertificateMemCache: {task.Exception?.ToString()}");
                        }

                        task = null;
                        updateInProgress = false;
                        LocalSerilogLogger.Information(null, "TunnelmailCertificateMemCache: done!");
                    }
                    else
                    {
                        return;
                    }
                }

                // Measured from the start of the previous run, not its end. For example, a run
                // started at 10:00 blocks new runs until 11:00 even if it ended at 10:05.
                if (Time.Now().Subtract(lastUpdated) < TimeSpan.FromMinutes(60))
                {
                    return;
                }

                LocalSerilogLogger.Information(null, "TunnelmailCertificateMemCache: start process!");
                updateInProgress = true;
                // Recorded before the task starts, so that concurrent triggers are throttled at
                // once.
                lastUpdated = Time.Now();
                TaskFactory taskFactory = new TaskFactory();
                // The task keeps using the caller's two lists after this call returns.
                task = taskFactory.StartNew(() => Run(mailAddresses, ldapServers, certificateService, this));
            }
        }

        private static void Run(List<string> mailAddresses, List<string> ldapServers, ICertificateService certificateService, TunnelmailCertificateMemCache tunnelmailCertificateMemCache)
        {
            var currentList = tunnelmailCertificateMemCache.GetCurrentAddressList();
            // Puts addresses that are not yet cached (GroupId 0) before cached ones (GroupId 1),
            // and OrderBy keeps input order within each group. For example, [B, a, C] with a
            // already cached becomes [b, c, a]. Duplicate addresses are looked up twice.
            var query = mailAddresses
                .Select(a => a.ToLowerInvariant())
                .Select(a => new { Add = a, GroupId = currentList.Any(c => c == a) ? 1 : 0 })
                .OrderBy(g => g.GroupId)
                .Select(g => g.Add).ToList();

            int numErrors = 0;
            foreach (var mailAdd in query)
            {
                if(tunnelmailCertificateMemCache.stopProcess)
                {
                    LocalSerilogLogger.Information(null, $"TunnelmailCertificateMemCache: process was stopped (currently {tunnelmailCertificateMemCache.GetCacheCount()} cached certificates)");
                    return;
                }

                try
                {
                    var cert = certificateService.FindCertificate(mailAdd, ldapServers, false, false, true, false);
                    tunnelmailCertificateMemCache.Add(mailAdd, cert);
                }
                catch (Exception ex)
                {
                    LocalSerilogLogger.Error(ex, null, $"TunnelmailCertificateMemCache: failed to lookup {mailAdd} (currently {tunnelmailCertificateMemCache.GetCacheCount()} cached certificates)");
                    // numErrors counts every failure in the run, not only consecutive ones.
                    // Failures one to nine pause for 20 seconds and then continue with the next
                    // address. The tenth throws, which ends Run as a faulted task that
                    // TriggerCacheUpdate logs later.
                    numErrors++;
                    if (numErrors < 10)
                    {
                        LocalSerilogLogger.Information(null, $"TunnelmailCertificateMemCache: starting process again in 20 seconds (currently {tunnelmailCertificateMemCache.GetCacheCount()} cached certificates)");
                        Thread.Sleep(TimeSpan.FromSeconds(20));
                    }
                    else
                    {
                        throw new Exception("TunnelmailCertificateMemCache: to many errors have occured. The process is stopped for now");
                    }
                }
            }

            LocalSerilogLogger.Information(null, $"TunnelmailCertificateMemCache: all mail addresses have been processed (currently {tunnelmailCertificateMemCache.GetCacheCount()} cached certificates)");

        }
    }
}
