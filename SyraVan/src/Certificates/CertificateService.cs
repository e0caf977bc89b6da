/*
 * Finds, validates and caches user certificates from the current user's certificate store, from
 * LDAP directories and from an optional in-memory cache, using Chilkat for store access and
 * System.DirectoryServices for LDAP. Most public methods take a lock on the instance, so the
 * shared lists and dictionaries are only touched by one caller at a time, and the lock is
 * reentrant, so nested calls to other locked methods do not deadlock. The store-wide lists are
 * filled lazily by Initialize from LoadCertificatesFromCertificateStore and emptied again by
 * Reset. Lookups made later move certificates found expired or revoked from the valid list to the
 * invalid list. FindCertificate chains the sources in order: the local store first if asked, then
 * the in-memory cache, then each LDAP server in turn.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Castle.Core;
using Chilkat;
using DorneNia.Container;
using DorneNia.Exceptions;
using DorneNia.Extensions;
using DorneNia.Logging;
using DorneNia.Types;
using SyraVan.Extensions;
using SyraVan.Validation;
using Polly;
using Exception = System.Exception;
using StringBuilder = System.Text.StringBuilder;

namespace SyraVan.Certificates {
    /// <summary>
    /// Registered as a singleton, so every consumer shares the same caches and the same lock for
    /// the life of the container.
    /// </summary>
    [Service(typeof(ICertificateService), Lifestyle = LifestyleType.Singleton)]
    public class CertificateService : ICertificateService {
        /// <summary>
        /// Stays null until ApplyTunnelmailCertificateMemCache is called; FindCertificate skips
        /// this source while it is null.
        /// </summary>
        private ITunnelmailCertificateMemCache tunnelmailCertificateMemCache;
        private IRevocationChecker revocationChecker;

        /// <summary>
        /// Keyed by the trimmed thumbprint. Only certificates that passed the expiry and revocation
        /// checks, or were looked up with those checks switched off, are stored here, and Reset
        /// does not clear this dictionary.
        /// </summary>
        private readonly Dictionary<string, ICertificate> CertificatesFromThumbprint = new Dictionary<string, ICertificate>();

        /// <summary>
        /// Keyed by the trimmed input string, which may be either a mail address or a thumbprint,
        /// so the same certificate can sit here under both keys; failed lookups are never stored.
        /// </summary>
        private readonly Dictionary<string, X509Certificate2> x509Certificates = new Dictionary<string, X509Certificate2>();

        /// <summary>
        /// Null means the store has not been loaded yet and the next Initialize call reloads it.
        /// Once loaded, it holds the store's certificates other than those IsOces2Cert flags, minus
        /// any later moved to invalidCertificates.
        /// </summary>
        private List<ICertificate> certificates;
        /// <summary>
        /// Receives certificates that lookups found expired or revoked; Initialize replaces it with
        /// a fresh list each time it reloads.
        /// </summary>
        private List<ICertificate> invalidCertificates;

        public CertificateService(IRevocationChecker revocationChecker) {
            this.revocationChecker = revocationChecker;
        }

        /// <summary>
        /// Does a direct store search by mail address, with no cache and no expiry or revocation
        /// check. A blank address returns null. A miss returns null only when throwOnError is
        /// false, and failing to open the store always throws.
        /// </summary>
        public virtual ICertificate SingleCertLookupInOutlookStore(string mailAdd, bool throwOnError = true) {
            if (string.IsNullOrWhiteSpace(mailAdd)) {
                return null;
            }
            mailAdd = mailAdd.TrimMailAddress();
            lock (this) {
                using (var store = new CertStore()) {
                    if (store.OpenCurrentUserStore(true)) {
                        var json = new JsonObject();
                        json.UpdateString("email", mailAdd);

                        var cert = new Cert();
                        if (store.FindCert(json, cert) == false) {
                            if (throwOnError) {
                                throw new Exception("Unable to load certificate from RFc822name or SubjectE:" + mailAdd + Environment.NewLine + store.LastErrorText);
                            }
                            return null;
                        }

                        store.CloseCertStore();
                        return new Certificate(cert, mailAdd);
                    }
                    throw new Exception("Unable to open CertStore:" + mailAdd + Environment.NewLine + store.LastErrorText);
                }
            }
        }

        /// <summary>
        /// A cache hit returns at once without checking expiry again. On a miss, an expired
        /// certificate throws whatever throwOnError says, and a revoked one returns null and is not
        /// cached. With ignoreRevokedAndExpired set, both checks are skipped and the certificate is
        /// cached as found.
        /// </summary>
        public ICertificate FindCertificateFromThumbprint(string thumbprint, bool throwOnError, bool threadUnableToCheckRevokedAsNotRevoked, bool ignoreRevokedAndExpired = false) {
            lock (this) {
                thumbprint = thumbprint.TrimmSpecialCharacters();
                if (CertificatesFromThumbprint.ContainsKey(thumbprint)) {
                    return CertificatesFromThumbprint[thumbprint];
                }
                using (var store = new CertStore()) {
                    if (store.OpenCurrentUserStore(true)) {
                        var json = new JsonObject();
                        json.UpdateString("thumbprint", thumbprint);

                        var cert = new Cert();
                        if (store.FindCert(json, cert) == false) {
                            if (throwOnError) {
                                throw new Exception("Unable to load certificate from thumbprint:" + thumbprint + Environment.NewLine + store.LastErrorText);
                            }
                            return null;
                        }

                        var c = new Certificate(cert, thumbprint);

                        if (!ignoreRevokedAndExpired) {
                            if (c.Expired()) {
                                throw new Exception($"Certificate with thumbprint expired:{thumbprint}{Environment.NewLine}{c.Cert.LastErrorText}");
                            }
                            if (IsRevoked(c, throwOnError, threadUnableToCheckRevokedAsNotRevoked)) {
                                return null;
                            }
                        }
                        CertificatesFromThumbprint[thumbprint] = c;
                        store.CloseCertStore();
                        return CertificatesFromThumbprint[thumbprint];
                    }
                    throw new Exception($"Unable to open Certificate store:{thumbprint}{Environment.NewLine}{store.LastErrorText}");
                }
            }
        }

        /// <summary>
        /// Delegates to the certificate's own revocation check with the injected checker.
        /// throwOnError lets that check throw, and the other flag decides how a failed check is
        /// treated.
        /// </summary>
        private bool IsRevoked(ICertificate certificate, bool throwOnError, bool threadUnableToCheckRevokedAsNotRevoked) {
            return certificate.Revoked(throwOnError, threadUnableToCheckRevokedAsNotRevoked, revocationChecker);
        }

        /// <summary>
        /// An input without "@" is used as the thumbprint. An input with "@" goes through
        /// FindCertInOutlookStore, so the chosen certificate must be valid and not revoked, and its
        /// SHA1 thumbprint is then looked up in the .NET current-user store.
        /// </summary>
        public X509Certificate2 FindX509Certificate(string mailAddOrThumbprint, bool threadUnableToCheckRevokedAsNotRevoked) {
            lock (this) {
                mailAddOrThumbprint = mailAddOrThumbprint.TrimmSpecialCharacters();
                if (x509Certificates.ContainsKey(mailAddOrThumbprint)) {
                    return x509Certificates[mailAddOrThumbprint];
                }
                string thumbprint;
                if (!mailAddOrThumbprint.Contains("@")) {
                    thumbprint = mailAddOrThumbprint.TrimMailAddress();

                } else {
                    var certificate = FindCertInOutlookStore(mailAddOrThumbprint, threadUnableToCheckRevokedAsNotRevoked);
                    if (certificate == null) {
                        return null;
                    }
                    thumbprint = certificate.Cert.Sha1Thumbprint;
                }
                var store = new X509Store(StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadOnly);
                // The final true asks X509Certificate2Collection.Find to return only certificates
                // that pass chain validation, so a certificate present in the store can still give
                // null here.
                var result = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, true);
                if (result.Count == 0) {
                    return null;
                }
                x509Certificates[mailAddOrThumbprint] = result[0];
                return x509Certificates[mailAddOrThumbprint];
            }
        }
        /// <summary>
        /// Returns the SHA1 thumbprint of the first certificate whose serial matches, or null when
        /// none does. Results are not cached, so each call opens the store again.
        /// </summary>
        public string FindThumbprintFromSerial(string serial) {
            lock (this) {

                using (var store = new CertStore()) {
                    if (store.OpenCurrentUserStore(true)) {
                        var json = new JsonObject();
                        json.UpdateString("serial", serial);

                        var cert = new Cert();
                        if (store.FindCert(json, cert) == false) {
                            store.CloseCertStore();
                            return null;
                        }

                        store.CloseCertStore();
                        return cert?.Sha1Thumbprint;
                    }
                    throw new Exception($"Unable to open Certificate store:{serial}{Environment.NewLine}{store.LastErrorText}");
                }
            }
        }


        /// <summary>
        /// Picks the best usable certificate for an address from the cached list. Candidates must
        /// match the address, be unexpired and valid now, and are tried newest ValidTo first.
        /// Revoked ones are moved to invalidCertificates.
        /// </summary>
        public ICertificate FindCertInOutlookStore(string mailAdd, bool threadUnableToCheckRevokedAsNotRevoked, bool lookForNewCertificatesInCertificateStore = true) {
            lock (this) {
                mailAdd = mailAdd.TrimMailAddress();
                Initialize();
                var now = Time.Now();
                var validCerts = certificates
                    .Where(c => c.IsMatch(mailAdd))
                    .Where(c => c.Expired() == false)
                    .Where(c => c.ValidDateTime(now))
                    .OrderByDescending(c => c.ValidTo())
                    .ToList();

                ICertificate validCert = null;
                ICertificate validCertWithoutPrivateKey = null;

                // The first non-revoked candidate is kept as a fallback, and the loop stops at the
                // first non-revoked one that has a private key. For example, with a newer
                // certificate A that has no key and an older B that has one, B is returned; if
                // neither had a key, A would be.
                foreach (var cert in validCerts) {
                    // Passing true lets a failed revocation check throw out of this method, and
                    // any certificates already moved to invalidCertificates stay there.
                    if (!IsRevoked(cert, true, threadUnableToCheckRevokedAsNotRevoked)) {
                        validCert = validCert ?? cert;
                        if (cert.HasPrivateKey() == false) {
                            continue;
                        } else {
                            validCertWithoutPrivateKey = cert;
                            break;
                        }
                    } else {
                        certificates.Remove(cert);
                        invalidCertificates.Add(cert);
                    }
                }
                validCertWithoutPrivateKey = validCertWithoutPrivateKey ?? validCert;

                if (validCertWithoutPrivateKey == null && lookForNewCertificatesInCertificateStore) {
                    //Sometimes certificate store isnt updated info list of valid certificates, so try with a clean search before failing
                    var newCert = SingleCertLookupInOutlookStore(mailAdd, false);
                    // A fresh find that returns a thumbprint already in the cached list is
                    // ignored, so the result stays null in that case.
                    if (newCert != null && !certificates.Exists(c => c.Cert.Sha1Thumbprint.Equals(newCert.Cert.Sha1Thumbprint, StringComparison.InvariantCultureIgnoreCase))) {
                        // The fresh certificate goes through the same expiry, date and revocation
                        // checks as the cached ones before it is added to the cache; a failure is
                        // only logged.
                        if (!newCert.Expired() && newCert.ValidDateTime(now) && !IsRevoked(newCert, true, threadUnableToCheckRevokedAsNotRevoked)) {
                            certificates.Add(newCert);
                            validCertWithoutPrivateKey = newCert;
                        } else {
                            LocalSerilogLogger.Error(null, $"A certificate was found in the local keystore for {mailAdd}, but it was not valid: {newCert.GetValidationInformation(this.revocationChecker)}");
                        }
                    }
                }

                return validCertWithoutPrivateKey;
            }
        }

        /// <summary>
        /// Before searching, sweeps the matching cached certificates and moves any that are expired
        /// or revoked into invalidCertificates. Revocation is checked without throwing, and a check
        /// that cannot be completed counts as not revoked.
        /// </summary>
        public ICertificate FindCachedInvalidCertificateInOutlookStore(string mailAdd) {
            lock (this) {
                mailAdd = mailAdd.TrimMailAddress();
                Initialize();

                foreach (var c in certificates.Where(c => c.IsMatch(mailAdd)).ToList()) {
                    if (c.Expired()) {
                        certificates.Remove(c);
                        invalidCertificates.Add(c);
                    } else if (IsRevoked(c, false, true)) {
                        certificates.Remove(c);
                        invalidCertificates.Add(c);
                    }
                }

                // Sorted oldest to newest ValidTo, so Last gives the newest match. The newest one
                // with a private key wins, and otherwise the newest match at all; with no match
                // the result is null.
                var matches = invalidCertificates
                    .Where(c => c.IsMatch(mailAdd))
                    .OrderBy(c => c.ValidTo())
                    .ToList();
                return matches.Any(c => c.HasPrivateKey())
                    ? matches.Last(c => c.HasPrivateKey())
                    : matches.LastOrDefault();
            }
        }


        /// <summary>
        /// Reports, per certificate name, only the newest certificate (highest ValidTo), and only
        /// when it is revoked or would not be valid at the moment that many days from now. For
        /// example, passing 30 flags a certificate whose validity ends 20 days from now. Unnamed
        /// certificates are left out.
        /// </summary>
        public List<CertInfo> FindCachedCertificatedWithIssues(int includeCertificatesThatExpiresWithinDays) {
            lock (this) {
                Initialize();

                return (from c in
                        (from c in certificates
                         where !string.IsNullOrWhiteSpace(c.Name())
                         group c by c.Name() into c
                         select c.OrderBy(ct => ct.ValidTo()).Last())
                        select new CertInfo {
                            Name=c.Name(),
                            Thumbprint = c.Thumbprint,
                            Revoked = IsRevoked(c, false, true),
                            ValidWithinInterval = c.ValidDateTime(Time.Now().AddDays(includeCertificatesThatExpiresWithinDays)),
                            ValidTo= c.ValidTo(),
                            ValidFrom=c.ValidFrom()

                        } into c
                        where c.Revoked == true || !c.ValidWithinInterval
                        select c)
                        .ToList();
            }
        }

        /// <summary>
        /// This method takes no lock itself; each source it calls locks on its own. The cached
        /// in-memory source is consulted only when useTunnelMailCertMemCache is true, and each LDAP
        /// server is tried in list order until one returns a certificate. An exception from any
        /// server stops the loop and reaches the caller.
        /// </summary>
        public ICertificate FindCertificate(string mailAdd, List<string> ldapServers, bool lookInOutlookStoreFirst, bool threadUnableToCheckRevokedAsNotRevoked, bool discartRevoked = true, bool useTunnelMailCertMemCache = true) {
            mailAdd = mailAdd.TrimMailAddress();
            ICertificate cert = null;
            if (lookInOutlookStoreFirst) {
                cert = FindCertInOutlookStore(mailAdd, threadUnableToCheckRevokedAsNotRevoked, true);
            }
            if (cert == null && tunnelmailCertificateMemCache != null && useTunnelMailCertMemCache) {
                cert = tunnelmailCertificateMemCache.Get(mailAdd);
            }
            if (cert == null) {
                foreach (string ldapServerName in ldapServers) {
                    var trace = new StringBuilder();
                    // Each server gets a fresh trace that is not kept afterwards.
                    cert = GetCertificateUsingLdapLookup(ldapServerName, mailAdd, discartRevoked, threadUnableToCheckRevokedAsNotRevoked, trace);
                    if (cert != null) {
                        break;
                    }
                }
            }
            return cert;
        }

        /// <summary>
        /// Searches one LDAP server for certificates published under the address, keeps those
        /// unexpired and valid now, and returns the first one that passes the revocation step. Any
        /// failure, including a timeout, is rethrown as IxnebexRetryException with the original
        /// exception inside.
        /// </summary>
        public ICertificate GetCertificateUsingLdapLookup(string ldapServerName, string mailAdd, bool discartRevoked, bool threadUnableToCheckRevokedAsNotRevoked, StringBuilder trace) {
            lock (this) {
                mailAdd = mailAdd.TrimMailAddress();
                Trace(2, $"Looking for certificate for {mailAdd} in {ldapServerName} ", trace); ;

                if (string.IsNullOrEmpty(mailAdd)) {
                    return null;
                }
                try {
                    // Any exception, including a timeout, gets exactly one retry after a 200 ms
                    // wait; a second failure reaches the outer catch and becomes a
                    // IxnebexRetryException.
                    var certificatesInLdap = Policy
                        .Handle<Exception>()
                        .WaitAndRetry(new[]
                        {
                          TimeSpan.FromMilliseconds(200)
                        })
                        .Execute(() => {
                            // The search runs on a separate task so that the wait below can cap
                            // it; the task reports its result, any exception and its own trace as
                            // a tuple instead of throwing.
                            var tf = new TaskFactory<(List<ICertificate> valid, Exception exception, StringBuilder trace)>();
                            var task = tf.StartNew(() => {
                                var localtrace = new StringBuilder();
                                Trace(4, "Starting lookup thread", localtrace);
                                var certs = new List<ICertificate>();
                                try {
                                    // Binds to the c=DK base of the named server with FastBind;
                                    // RefreshCache forces the bind here, so connection errors
                                    // surface inside the task's catch.
                                    using (var de = new DirectoryEntry($"LDAP://{ldapServerName}/c=DK", "", "", AuthenticationTypes.FastBind)) {
                                        de.RefreshCache();
                                        using (var ds = new DirectorySearcher(de)) {
                                            // The address is escaped before it goes into the
                                            // filter, so characters such as * or ( are matched
                                            // literally instead of changing the query.
                                            ds.Filter = $"(&(objectclass=*)(mail={EscapeLdapFilterValue(mailAdd)}))";
                                            ds.PropertiesToLoad.Add("cn");
                                            ds.PropertiesToLoad.Add("userCertificate;binary");

                                            using (var mySearchResultColl = ds.FindAll()) {
                                                foreach (SearchResult san in mySearchResultColl) {
                                                    if (san.Properties.Contains("userCertificate;binary")) { //We have at least one cert
                                                        foreach (var ds2 in san.Properties["userCertificate;binary"]) { //For each cert
                                                            var binaryOfCert = (byte[])ds2;
                                                            var chilkatCert = new Cert();
                                                            // Every value of the binary attribute is parsed as
                                                            // one certificate, so one directory entry can yield
                                                            // several candidates.
                                                            chilkatCert.LoadFromBinary(binaryOfCert);
                                                            var candidate = new Certificate(chilkatCert, mailAdd);
                                                            Trace(4, candidate, localtrace);
                                                            if (!candidate.Expired() && candidate.ValidDateTime(Time.Now())) {
                                                                Trace(6, $"The certificate is valid (revoked not checked yet)", localtrace);

                                                                certs.Add(candidate);
                                                            } else {
                                                                Trace(6, $"The certificate is not valid", localtrace);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    return (certs, null, localtrace);
                                } catch (Exception ex) {
                                    return (null, ex, localtrace);
                                }
                            });

                            // Waits at most 10 seconds. After a timeout the task is not awaited
                            // again, and the exception thrown here is what the retry policy above
                            // sees.
                            if (!task.Wait(10000)) {
                                throw new Exception($"Timeout: unable to lookup {mailAdd} on LdapServer {ldapServerName}");
                            }
                            // The task's trace is appended only once the task has finished in
                            // time, so a timed-out attempt adds nothing to the caller's trace.
                            if (trace != null && task.Result.trace != null) {
                                trace.AppendLine(task.Result.trace.ToString());
                            }
                            if (task.Result.exception != null) {
                                throw new Exception($"Lookup and validation process for {mailAdd} failed", task.Result.exception);
                            }
                            return task.Result.valid;
                        });
                    // Candidates for which IsVocesCert is true come first, and within each group
                    // the newest ValidTo comes first. With discartRevoked false the first
                    // candidate is returned unchecked; otherwise the first one not revoked wins,
                    // and if all are revoked the result is null.
                    foreach (var candidate in certificatesInLdap.OrderBy(c => c.IsVocesCert() ? 0 : 1).ThenByDescending(c => c.Cert.ValidTo)) {
                        if (!discartRevoked) {
                            Trace(2, $"Discard revoked => newest cert is selected", trace);
                            return candidate;
                        }
                        // Passing true lets a failed revocation check throw; that exception is
                        // caught below and wrapped like the LDAP errors.
                        if (!IsRevoked(candidate, true, threadUnableToCheckRevokedAsNotRevoked)) { // Return the first certificate that is NOT revoked
                            Trace(2, $"First certificate found in ordered list that is not revoked is chosen (" + candidate.Thumbprint + ")", trace);
                            return candidate;
                        }
                    }
                    return null;
                } catch (Exception ex) {
                    Trace(2, "Unexpected error: " + ex, trace);
                    throw new IxnebexRetryException($"Unable to find valid certificate for {mailAdd} (LDAPServer {ldapServerName}). See inner exceptions for details.", 3, ex);
                }
            }
        }

        /// <summary>
        /// Replaces the backslash, asterisk, both parentheses and NUL with a backslash and their
        /// two-digit hex code, and copies every other character unchanged. For example, a*b(c)
        /// becomes a\2ab\28c\29.
        /// </summary>
        private static string EscapeLdapFilterValue(string value) {
            var escaped = new StringBuilder();
            foreach (var ch in value) {
                switch (ch) {
                    case '\\': escaped.Append("\\5c"); break;
                    case '*': escaped.Append("\\2a"); break;
                    case '(': escaped.Append("\\28"); break;
                    case ')': escaped.Append("\\29"); break;
                    case '\0': escaped.Append("\\00"); break;
                    default: escaped.Append(ch); break;
                }
            }
            return escaped.ToString();
        }

        /// <summary>
        /// Prefixes the line with one space per indent level, so indent 4 gives four leading
        /// spaces. A null trace makes every call a no-op.
        /// </summary>
        private void Trace(int indent, string line, StringBuilder trace) {
            if (trace != null) {
                trace.AppendLine(Enumerable.Repeat(" ", indent).JoinToString("") + line);
            }
        }
        private void Trace(int indent, Certificate cert, StringBuilder trace) {
            if (trace != null) {
                Trace(indent, "Found certificate: " + cert, trace);
            }
        }

        /// <summary>
        /// Copies each usable signer certificate of a signed message into the current user's store
        /// and into the cached list. A certificate is skipped if its issuer CN contains oces in any
        /// letter case, if it is expired, or if its signature was not verified.
        /// </summary>
        public void InstallSigningCertificates(Mime mime) {
            lock (this) {
                // Initialize must run first because new certificates are added to the cached list,
                // which would otherwise still be null.
                Initialize();
                for (int i = 0; i <= mime.NumSignerCerts - 1; i++) {
                    var cert = mime.GetSignerCert(i);
                    //We do not want to store invalid or oces certificates in the store
                    if (!cert.IssuerCN.ToLower().Contains("oces")) {
                        if (cert.Expired == false) {
                            if (cert.SignatureVerified == false) { continue; }
                            using (var store = new CertStore()) {
                                // False opens the store writable, which AddCertificate needs.
                                if (store.OpenCurrentUserStore(false)) {
                                    var json = new JsonObject();
                                    json.UpdateString("thumbprint", cert.Sha1Thumbprint);

                                    var cert2 = new Cert();
                                    // A thumbprint already present in the store is neither added
                                    // again nor put into the cache.
                                    if (store.FindCert(json, cert2) == false) {
                                        store.AddCertificate(cert);
                                        certificates.Add(new Certificate(cert, null));
                                    }
                                    store.CloseCertStore();
                                    continue;
                                }
                                // Reached only when the store cannot be opened, which aborts the
                                // remaining signer certificates.
                                throw new Exception("Unable to open CertStore to install cert:" + cert.Sha1Thumbprint + Environment.NewLine + store.LastErrorText);
                            };
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The next lookup reloads the store, and the invalid list is rebuilt with it. The
        /// thumbprint and X509 dictionaries keep their entries.
        /// </summary>
        public void Reset() {
            lock (this) {
                LocalSerilogLogger.Information(null, $"Certificate cache is cleared");
                certificates = null; //Force a Initialize if any certifates are loaded.
            }
        }

        /// <summary>
        /// Passing null turns the cache source off again, since FindCertificate checks for null.
        /// This assignment takes no lock.
        /// </summary>
        public void ApplyTunnelmailCertificateMemCache(ITunnelmailCertificateMemCache cache) {
            this.tunnelmailCertificateMemCache = cache;
        }

        /// <summary>
        /// Reads every certificate in the current user's store, read-only, by index. Entries that
        /// GetCert cannot load are dropped. Any failure, including an unopenable store, is wrapped
        /// in a SystemException carrying the store's last error text.
        /// </summary>
        public virtual List<ICertificate> LoadCertificatesFromCertificateStore() {
            lock (this) {
                using (var certStore = new CertStore()) {
                    try {
                        if (certStore.OpenCurrentUserStore(true)) {
                            var certificates = Enumerable.Range(0, certStore.NumCertificates)
                                .Select(i => {
                                    var chilkatCert = new Cert();
                                    if (!certStore.GetCert(i, chilkatCert)) {
                                        return null;
                                    }
                                    return new Certificate(chilkatCert, null);
                                }).Where(c => c != null)
                                .ToList<ICertificate>();

                            certStore.CloseCertStore();
                            return certificates;
                        } else {
                            throw new Exception("Failed to open the certificate store");
                        }
                    } catch (Exception ex) {
                        throw new SystemException($"Unexpected error: {certStore.LastErrorText}", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Callers must already hold the lock, as every caller does. This does nothing while the
        /// cache is loaded. Otherwise it loads the store, drops certificates for which IsOces2Cert
        /// is true, and starts a new empty invalid list.
        /// </summary>
        private void Initialize() {
            if (certificates == null) {
                LocalSerilogLogger.Information(null, "Start initializing certificate cache");
                var allCertificates = LoadCertificatesFromCertificateStore();

                LocalSerilogLogger.Information(null, "Initializing certificate cache finished. Found " + allCertificates.Count + " Email certificates");
                certificates = allCertificates.Where(c => c.IsOces2Cert() == false).ToList();
                invalidCertificates = new List<ICertificate>();
                if (allCertificates.Count != certificates.Count) {
                    LocalSerilogLogger.Information(null, $"Initializing certificate cache finished. Found {allCertificates.Count} Email certificates but removed {allCertificates.Count - certificates.Count} OCES2 certificates from the list");
                } else {
                    LocalSerilogLogger.Information(null, "Initializing certificate cache finished. Found " + allCertificates.Count + " Email certificates");
                }
            }
        }
    }
}
