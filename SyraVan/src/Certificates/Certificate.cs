/*
 * Wraps a Chilkat Cert to answer identity, validity and revocation questions about it. The OCES2,
 * RID, PID, VOCES and OCES3 employee checks all read the subject serialNumber attribute taken from
 * the certificate's XML export, and the OCES2 check also looks at the issuer. Revocation goes
 * through an injected IRevocationChecker when one is given. Without one, CheckRevoked tries OCSP
 * when the certificate has an OCSP URL and otherwise uses Chilkat's own Revoked flag. Revoked then
 * maps that three-way result to a bool. The two information methods run this revocation check and
 * format the outcome together with the validity dates.
 */
using System;
using System.Text.RegularExpressions;
using Chilkat;
using DorneNia.Exceptions;
using SyraVan.Validation;
using Org.BouncyCastle.X509;

namespace SyraVan.Certificates {
    public class Certificate : ICertificate, IDisposable {
        /// <summary>
        /// Set to null by Dispose; members using ?. then yield null, while the rest dereference it
        /// directly.
        /// </summary>
        private Cert cert;
        /// <summary>
        /// Cached at construction, so HasPrivateKey keeps answering after Dispose.
        /// </summary>
        private readonly bool hasPrivateKey;
        /// <summary>
        /// An extra identity that IsMatch accepts as a third address when it is not blank.
        /// </summary>
        private string loadedById;

        public Certificate(Cert cert, string loadedById) {
            this.loadedById = loadedById;
            this.cert = cert;
            this.cert.VerboseLogging = true;
            hasPrivateKey = cert.HasPrivateKey();
        }

        public Cert Cert => cert;

        public string SerialNumber => cert?.SerialNumber;

        public string Thumbprint => cert?.Sha1Thumbprint;

        public string Dn => cert?.SubjectDN;

        /// <summary>
        /// Extracts the eight digits after "OrganizationID=NTRDK-" in the subject DN, so
        /// "...OrganizationID=NTRDK-12345678,..." yields "12345678". The pattern requires a
        /// trailing comma, so the attribute at the very end of the DN does not match and null is
        /// returned.
        /// </summary>
        public string Cvr {
            get {
                string str = this.Dn;
                if (str == null)
                    return (string) null;
                Match match = new Regex("OrganizationID=NTRDK-(\\d{8}),", RegexOptions.IgnoreCase).Match(str);
                return match.Success ? match.Groups[1].Value : (string) null;
            }
        }

        public bool IsMatch(string certmail) {
            if (string.IsNullOrEmpty(certmail))
                return false;
            certmail = certmail.Trim().Trim('.');
            return certmail.Equals(this.cert.SubjectE, StringComparison.InvariantCultureIgnoreCase) || certmail.Equals(this.cert.Rfc822Name, StringComparison.InvariantCultureIgnoreCase) || !string.IsNullOrWhiteSpace(this.loadedById) && certmail.Equals(this.loadedById, StringComparison.InvariantCultureIgnoreCase);
        }

        public bool HasPrivateKey() => this.hasPrivateKey;

        public bool Expired() => this.cert.Expired;

        /// <returns>
        /// 0 = not revoked<br />
        /// 1 = revoked<br />
        /// -1 = unable to check
        /// </returns>
        public static (int revoked, string message) CheckRevoked(Cert certificate, bool throwOnError = false) {
            // An OCES2 certificate is reported as revoked without any lookup; the temporary
            // wrapper exists only to run IsOces2Cert on the raw Cert.
            if (new Certificate(certificate, (string) null).IsOces2Cert())
                return (revoked: 1, string.Empty);
            // With no OCSP URL, Chilkat's own Revoked flag decides, so this branch yields only 0
            // or 1.
            if (!string.IsNullOrEmpty(certificate.OcspUrl)) {
                try {
                    // Only OCSP failures reach the catch: with throwOnError they are rethrown
                    // wrapped in a retry exception, otherwise the result is -1 with the failure
                    // message.
                    return (revoked: OcspValidationService.ValidateOcsp(certificate), message: (string) null);
                } catch (Exception ex) {
                    if (throwOnError)
                        throw new IxnebexRetryException($"Unable to check if certificate ({(object) certificate}) has been revoked", ex);
                    return (revoked: -1, message: ex.Message);
                }
            } else
                return (revoked: certificate.Revoked ? 1 : 0, string.Empty);
        }

        public bool Revoked(bool throwOnError, bool threadUnableToCheckRevokedAsNotRevoked, IRevocationChecker revocationChecker) {
            // An injected checker replaces the built-in check entirely and receives both flags
            // unchanged.
            if (revocationChecker != null)
                return revocationChecker.IsRevoked(this, throwOnError, threadUnableToCheckRevokedAsNotRevoked);

            var check = CheckRevoked(cert, throwOnError);
            switch (check.revoked) {
                case 0:
                    return false;
                case 1:
                    return true;
                // Unable to check (-1): the treat-as-not-revoked flag wins over throwOnError, and
                // with neither set the certificate counts as revoked.
                default: {
                    if (threadUnableToCheckRevokedAsNotRevoked)
                        return false;
                    if (throwOnError)
                        throw new IxnebexRetryException($"Unable to check if certificate ({this}) has been revoked: " + check.message);
                    return true;
                }
            }
        }

        public DateTime ValidTo() => this.cert.ValidTo;

        public DateTime ValidFrom() => this.cert.ValidFrom;

        /// <summary>
        /// Both bounds are inclusive: a time equal to ValidFrom or ValidTo counts as valid.
        /// </summary>
        public bool ValidDateTime(DateTime time) => time >= this.cert.ValidFrom && time <= this.cert.ValidTo;

        /// <summary>
        /// Falls back to SubjectE only when Rfc822Name is null; an empty Rfc822Name is returned as
        /// is, unlike GetEmailAddress, which also skips blank values.
        /// </summary>
        public string Name() => this.cert.Rfc822Name ?? this.cert.SubjectE;

        /// <summary>
        /// Still usable after Dispose, returning a fixed message instead of the fields; dates use
        /// the "u" sortable format.
        /// </summary>
        public override string ToString() => this.cert == null ? "'Cert assigned to Certificate is null'" : string.Format("Rfc822Name=[{0}], SubjectE=[{1}], OcspUrl=[{2}], ValidFrom=[{3}], ValidTo=[{4}], HasPrivateKey=[{5}], Thumbprint=[{6}]", (object) this.cert.Rfc822Name, (object) this.cert.SubjectE, (object) this.cert.OcspUrl, (object) this.cert.ValidFrom.ToString("u"), (object) this.cert.ValidTo.ToString("u"), (object) this.HasPrivateKey(), (object) this.cert.Sha1Thumbprint);

        public string GetSubjectSerialNumber() {
            Regex regex = new Regex("<sequence><oid>2.5.4.5</oid><[^>]+>([^<]+)</", RegexOptions.IgnoreCase);
            // Newlines, tabs and spaces are stripped so the pattern can match across the export's
            // formatting, which also removes any spaces inside the returned value.
            string input = this.Cert.ExportCertXml().Replace(Environment.NewLine, "").Replace("\t", "").Replace(" ", "");
            // Only the first match is returned; null when the attribute is absent.
            foreach (Match match in regex.Matches(input))
                return match.Groups[1].Value;
            return (string) null;
        }

        /// <summary>
        /// SN= contains RID|PID|UID and the issuer is Trust2408
        /// </summary>
        public bool IsOces2Cert() {
            // The issuer CN must contain "trust2408" in any case; a missing cert or issuer CN
            // counts as not OCES2 before the serial is read.
            if (!(this.cert?.IssuerCN?.ToLowerInvariant() ?? "").Contains("trust2408"))
                return false;
            string str = this.GetSubjectSerialNumber()?.ToLower();
            return !string.IsNullOrWhiteSpace(str) && (str.ToLower().Contains("rid:") || str.ToLower().Contains("pid:") || str.ToLower().Contains("uid:"));
        }

        /// <summary>
        /// Parses the DER export into a new BouncyCastle certificate on each call.
        /// </summary>
        public X509Certificate GetBouncyCertificate() => new X509CertificateParser().ReadCertificate(this.cert.ExportCertDer());
        /// <summary>
        /// SN= contains RID
        /// </summary>
        public bool IsRidCert() => this.GetSubjectSerialNumber()?.ToLower().Contains("rid:") ?? false;

        public bool IsPidCert() {
            string str = this.GetSubjectSerialNumber()?.ToLower();
            return !string.IsNullOrWhiteSpace(str) && str.Contains("pid:");
        }

        public bool IsOces3EmployeeCertificate() {
            string str = this.GetSubjectSerialNumber()?.ToLower();
            // The serial is lowercased first, so "UI:DK-E" in any case qualifies.
            return !string.IsNullOrWhiteSpace(str) && str.Contains("ui:dk-e");
        }

        public bool IsVocesCert() {
            // Lowercased once here, because the private helpers below match lowercase text only.
            string sn = this.GetSubjectSerialNumber()?.ToLower();
            return !string.IsNullOrWhiteSpace(sn) && (this.IsVoces2Cert(sn) || this.IsVoces3Cert(sn));
        }

        /// <summary>
        /// SN= contains UID
        /// </summary>
        private bool IsVoces2Cert(string sn) => sn.Contains("uid:");

        /// <summary>
        /// SN= contains UI:DK-O
        /// </summary>
        private bool IsVoces3Cert(string sn) => sn.Contains("ui:dk-o");

        public string GetEmailAddress() {
            if (this.cert == null)
                return (string) null;
            // Prefers Rfc822Name, then SubjectE, skipping null or whitespace values; returns null
            // when neither holds text.
            string str = this.cert.Rfc822Name;
            if (string.IsNullOrWhiteSpace(str))
                str = this.cert.SubjectE;
            return !string.IsNullOrWhiteSpace(str) ? str : (string) null;
        }

        /// <summary>
        /// Only drops the reference, so the cached private-key flag remains.
        /// </summary>
        public void Dispose() => this.cert = (Cert) null;

        public string GetDetailedInformation(IRevocationChecker revocationChecker) {
            // Both flags are false, so without a checker an unable-to-check result shows as
            // Revoked=[True] instead of throwing.
            bool flag = this.Revoked(false, false, revocationChecker);
            return $"Rfc822Name=[{(object) this.cert.Rfc822Name}], OcspUrl=[{(object) this.cert.OcspUrl}], HasPrivateKey=[{(object) this.HasPrivateKey()}], ValidFrom=[{(object) this.cert.ValidFrom.ToString("u")}], ValidTo=[{(object) this.cert.ValidTo.ToString("u")}], Expired=[{(object) this.Expired()}], Revoked=[{(object) flag}]";
        }

        public string GetValidationInformation(IRevocationChecker revocationChecker) {
            // Same revocation call as GetDetailedInformation, reporting only the dates and status.
            bool flag = this.Revoked(false, false, revocationChecker);
            return $"ValidFrom=[{(object) this.cert.ValidFrom.ToString("u")}], ValidTo=[{(object) this.cert.ValidTo.ToString("u")}], Expired=[{(object) this.Expired()}], Revoked=[{(object) flag}]";
        }
    }
}
