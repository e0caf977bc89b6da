/*
 * Answers whether a certificate is revoked, preferring a downloaded CRL and falling back to an
 * OCSP check on the certificate itself. RevocationChecker reads the CRL URL from the certificate,
 * asks the singleton CrlCache for that CRL, and lets Crl check that the list belongs to the
 * certificate's issuer before looking it up. CrlCache keeps downloaded CRLs and a list of failing
 * locations per lowercased URL, guarded by a lock on the cache. When no CRL can be had, the OCSP
 * path is used instead.
 */
using System;
using BouncyCastle = Org.BouncyCastle.X509;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using DorneNia.Container;
using SyraVan.Certificates;
using DorneNia.Logging;
using DorneNia.Types;
using Org.BouncyCastle.Security;
using Polly;

namespace SyraVan.Validation
{
    public class CertificateObjectIdentifiers
    {
        /// <summary>
        /// Object identifier of the X.509 CRL distribution points extension, passed to the
        /// certificate to get that extension as XML.
        /// </summary>
        public const string CrlDistributionPointsExtension = "2.5.29.31";
    }

    /// <summary>
    /// Wraps a CRL that BouncyCastle parses from the downloaded bytes in the constructor, so bytes
    /// that do not parse fail there rather than later.
    /// </summary>
    public class Crl
    {
        private readonly BouncyCastle.X509Crl _crl;

        public Crl(byte[] crlBytes)
        {
            _crl = (new BouncyCastle.X509CrlParser()).ReadCrl(crlBytes);
        }

        /// <summary>
        /// The issuer check runs before the lookup, so a CRL from another issuer, or one not signed
        /// by that issuer's key, throws instead of reporting "not revoked".
        /// </summary>
        public bool IsRevoked(ICertificate certificate)
        {
            var bc = certificate.GetBouncyCertificate();
            AssertCrlIssuedByCertificateIssuer(bc);
            return _crl.IsRevoked(bc);
        }

        public DateTime NextUpdate
        {
            // Reading Value throws InvalidOperationException when the CRL has no next-update time.
            get { return _crl.NextUpdate.Value; }
        }

        private void AssertCrlIssuedByCertificateIssuer(BouncyCastle.X509Certificate certificate)
        {
            var certificateIssuer = certificate.IssuerDN;
            if (!_crl.IssuerDN.Equivalent(certificateIssuer))
            {
                throw new Exception(string.Format("Unexpected error. Crl issued by {0} is not intended for certificate issued by {1}", _crl.IssuerDN, certificate.IssuerDN));
            }

            // The name alone proves nothing: the Crl must be signed with the key of the certificate's issuer
            var issuer = OcspValidationService.GetIssuer(new X509Certificate2(certificate.GetEncoded()));
            if (issuer == null || !_crl.IsSignatureValid(DotNetUtilities.FromX509Certificate(issuer).GetPublicKey()))
            {
                throw new Exception(string.Format("Unexpected error. The signature of the Crl issued by {0} is not verified with the key of the certificate issuer", _crl.IssuerDN));
            }
        }
    }

    /// <summary>
    /// Singleton, so every caller shares one cache and one list of failing locations.
    /// </summary>
    [Service(typeof(ICrlCache), Lifestyle = Castle.Core.LifestyleType.Singleton)]
    public class CrlCache : ICrlCache
    {
        private readonly ICrlSettings crlSettings;
        
        private Dictionary<string, CrlCacheItem> _cacheItems = new Dictionary<string, CrlCacheItem>(); //drastic operations always lock this before use!!!
        private Dictionary<string, DateTime> _locationBlackList = new Dictionary<string, DateTime>(); // always lock "this" when using this

        public CrlCache(ICrlSettings crlSettings)
        {
            this.crlSettings = crlSettings;
        }

        /// <summary>
        /// Returns null for a blank location, for a location that failed less than 60 minutes ago
        /// (unless forced), or when download fails and no usable cached CRL exists.
        /// </summary>
        public CrlCacheItem  GetCrl(string location, bool forceUpdate)
        {
            if (string.IsNullOrWhiteSpace(location))
            {
                return null;
            }

            location = location.ToLowerInvariant(); // normalize to ensure we don't use keys which are case sensitive when doing lookup

            // The whole lookup, download included, runs under this lock, so concurrent callers
            // wait for one another.
            lock (this)
            {
                // A cached CRL is reused while its adjusted next update lies in the future;
                // forceUpdate skips this and always downloads.
                if (!forceUpdate && _cacheItems.ContainsKey(location) && _cacheItems[location].NextUpdateAdjusted > Time.Now())
                {
                    return _cacheItems[location];
                }

                try
                {
                    // check if we try to access a location which is not available already
                    if (_locationBlackList.ContainsKey(location))
                    {
                        // if updates are forced the blacklisted location is tried anyway
                        if (Time.Now().Subtract(_locationBlackList[location]).TotalMinutes < 60 && !forceUpdate)
                        {
                            return null;
                        }
                    }
                    // Clearing the entry here lets the Add on the failure path succeed without a
                    // duplicate-key exception.
                    _locationBlackList.Remove(location);

                    // One retry after 100 ms, so at most two download attempts are made per call.
                    var retryPolicy = Policy.Handle<Exception>().WaitAndRetry(new[] {
                        TimeSpan.FromMilliseconds(100),
                    });

                    var item = retryPolicy.Execute(() =>
                    {
                        var itm = new CrlCacheItem
                        {
                            CacheTime = Time.Now(),
                            Crl = new Crl((new WebClient()).DownloadData(location))
                        };
                        return itm;
                    });
                    // With a positive update interval, for example 30 minutes, a CRL cached at
                    // 10:00 is refreshed after 10:30; with a zero interval the CRL's own next
                    // update is used.
                    item.NextUpdateAdjusted = (crlSettings.CrlUpdateInterval > TimeSpan.Zero ? item.CacheTime.Add(crlSettings.CrlUpdateInterval) : item.Crl.NextUpdate);
                    // If the computed time is already behind the cache time, say a stale CRL whose
                    // next update has passed, the entry is kept for 15 minutes instead of being
                    // downloaded again on every call.
                    if (item.NextUpdateAdjusted < item.CacheTime)
                    {
                        item.NextUpdateAdjusted = item.CacheTime.AddMinutes(15);
                    }
                    _cacheItems[location] = item;

                    LocalSerilogLogger.Information(null, string.Format("Retrieved CRL for {0} (Crl.NextUpdate={1:u}, nextUpdateAdjusted={2:u})", location, item.Crl.NextUpdate, item.NextUpdateAdjusted));
                    return _cacheItems[location];
                }
                catch (Exception e)
                {
                    LocalSerilogLogger.Error(e, null, "Failed to load CRL from location " + location);
                }
                
                //the service is down and is tired to access the location, but failed. We use the last CRL if NextUpdate is not expired
                if (!forceUpdate && _cacheItems.ContainsKey(location) && _cacheItems[location].Crl.NextUpdate > Time.Now())
                {
                    // slide the NextUpdateAdjusted periode with 15 min more and return last cached value :-)
                    var cachedItem = _cacheItems[location]; //do this to avoid threadlock issue returning a null value
                    cachedItem.NextUpdateAdjusted = Time.Now().AddMinutes(15);

                    LocalSerilogLogger.Warning(null, string.Format("Existing cached CRL {0} used as NextUpdate is not expired (Crl.NextUpdate={1:u}, nextUpdateAdjusted={2:u})", location, cachedItem.Crl.NextUpdate, cachedItem.NextUpdateAdjusted));
                    return cachedItem;
                }

                LocalSerilogLogger.Warning(null, "unable to retrieve CRL from " + location + ". The location is blacked listed for 60 minutes before we try again!");

                // Recording the failure time starts the 60-minute window checked above.
                _locationBlackList.Add(location, Time.Now());
                return null;
            }
        }

    }

    /// <summary>
    /// CacheTime is when the CRL was downloaded; NextUpdateAdjusted is when the cache will next try
    /// to replace it.
    /// </summary>
    public class CrlCacheItem
    {
        public DateTime CacheTime { get; set; }
        public DateTime NextUpdateAdjusted { get; set; }
        public Crl Crl { get; set; }
    }

    [Service(typeof(IRevocationChecker), Lifestyle = Castle.Core.LifestyleType.Singleton)]
    public class RevocationChecker : IRevocationChecker
    {
        private readonly ICrlCache crlCache;

        public RevocationChecker(ICrlCache crlCache)
        {
            this.crlCache = crlCache;
        }

        /// <summary>
        /// When the check fails and throwOnError is false, the result is the negation of the last
        /// flag: passing true yields false (not revoked), passing false yields true (revoked).
        /// </summary>
        public bool IsRevoked(ICertificate certificate, bool throwOnError, bool threadUnableToCheckRevokedAsNotRevoked)
        {
            var logError = true;
            try
            {
                // Certificates of this kind are reported as revoked without any CRL or OCSP
                // lookup.
                if (certificate.IsOces2Cert())
                {
                    return true;
                }

                var crlDistributionPoint = GetCrlDistributionPoint(certificate);

                if (crlDistributionPoint == null)
                {
                    // Errors from the OCSP path are not logged here; errors from the CRL path are.
                    logError = false;
                    return CheckIfCertificateIsRevokedUsingOcsp(certificate, throwOnError, threadUnableToCheckRevokedAsNotRevoked);
                }

                // A null cache item (no CRL reachable or the location blacklisted) sends the check
                // to OCSP.
                var crlCacheItem = crlCache.GetCrl(crlDistributionPoint, false);
                return crlCacheItem != null ? crlCacheItem.Crl.IsRevoked(certificate) : CheckIfCertificateIsRevokedUsingOcsp(certificate, throwOnError, threadUnableToCheckRevokedAsNotRevoked);
            }
            catch (Exception ex)
            {
                if (logError)
                {
                    LocalSerilogLogger.Error(ex, null, string.Format("Failed to check if certificate ({0}) is revoked", certificate));   
                }

                if (throwOnError)
                {
                    throw;
                }
                return !threadUnableToCheckRevokedAsNotRevoked;
            }
        }

        private bool CheckIfCertificateIsRevokedUsingOcsp(ICertificate certificate, bool throwOnError, bool threadUnableToCheckRevokedAsNotRevoked)
        {
            // Locking serializes all OCSP checks of this checker, so the pause below also spaces
            // out requests from parallel callers.
            lock (this)
            {
                // hack because of missing distribution point information
                // WARNING if more OCES1 certificate poviders are added to the system this hack must be remove or extended
                if (certificate.Cert.IssuerCN.ToLower().Contains("oces"))
                {
                    //the OCES1 CA's are not able to handle many OCSP requests per second!
                    System.Threading.Thread.Sleep(300);
                }

                return certificate.Revoked(throwOnError, threadUnableToCheckRevokedAsNotRevoked, null);
            }
        }

        public CrlCacheItem GetCrlCacheItem(ICertificate certificate)
        {
            // A certificate without a usable CRL URL gives a null location, for which the cache
            // returns null.
            return crlCache.GetCrl(GetCrlDistributionPoint(certificate),false);
        }

        // Retrieves the CDP URI if present in the cert
        private string GetCrlDistributionPoint(ICertificate certificate)
        {
            try
            {
                string crlDistributionPointsAsXml = certificate.Cert.GetExtensionAsXml(CertificateObjectIdentifiers.CrlDistributionPointsExtension);
                var doc = System.Xml.Linq.XDocument.Load(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(crlDistributionPointsAsXml)));

                // the url is stored base64 encoded in <contextSpecific tag="6">...</contextSpecific>
                const string urlBase64Tag = "6";

                // In X.509, tag 6 of a GeneralName is a URI; other name forms in the extension are
                // skipped.
                var xmlDescendants = doc.Descendants(System.Xml.Linq.XName.Get("contextSpecific"));

                foreach (var xElement in xmlDescendants)
                {
                    if (xElement.Attribute(System.Xml.Linq.XName.Get("tag"))?.Value == urlBase64Tag)
                    {
                        var byte64Buffer = Convert.FromBase64String(xElement.Value);
                        var decodedToString = System.Text.Encoding.UTF8.GetString(byte64Buffer);
                        decodedToString = decodedToString.Trim();
                        // Only absolute http or https URLs are accepted, so LDAP or malformed
                        // entries are passed over and the first valid one wins.
                        if (decodedToString.StartsWith("http", StringComparison.CurrentCultureIgnoreCase) && Uri.IsWellFormedUriString(decodedToString, UriKind.Absolute))
                        {
                            return decodedToString;
                        }
                    }
                }
                return null;
            }
            catch (Exception e)
            {
                // Any failure, such as an absent extension or bad base64 or XML, is wrapped with
                // the certificate's text.
                throw new Exception("Failed to handle distribution point for certificate: " + certificate.ToString(), e);
            }
        }
    }

    public class SimpleCrlSettings : ICrlSettings
    {
        /// <summary>
        /// A zero interval makes the cache follow each CRL's own next-update time.
        /// </summary>
        public TimeSpan CrlUpdateInterval => TimeSpan.Zero;
    }
}
