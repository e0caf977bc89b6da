// Stand-in for the Chilkat library's CertStore class (Chilkat is not served), written from the
// project's callers (002 CertificateService): the current user's personal certificate store, which is
// .NET's X509Store(StoreName.My, StoreLocation.CurrentUser). On Linux that store is the folder
// ~/.dotnet/corefx/cryptography/x509stores/my/, one PFX file per certificate named by its thumbprint.
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Chilkat
{
    public class CertStore : IDisposable
    {
        private X509Store store;
        private X509Certificate2Collection certificates = new X509Certificate2Collection();

        public string LastErrorText { get; private set; } = "";

        public bool OpenCurrentUserStore(bool readOnly)
        {
            try
            {
                store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(readOnly ? OpenFlags.ReadOnly : OpenFlags.ReadWrite);
                certificates = store.Certificates;
                LastErrorText = "";
                return true;
            }
            catch (Exception ex)
            {
                LastErrorText = "OpenCurrentUserStore: " + ex.Message;
                return false;
            }
        }

        public int NumCertificates => certificates.Count;

        public bool GetCert(int index, Cert cert)
        {
            if (index < 0 || index >= certificates.Count)
            {
                LastErrorText = $"GetCert: index {index} is out of range (0..{certificates.Count - 1})";
                return false;
            }
            cert.Load(certificates[index]);
            return true;
        }

        /// <summary>
        /// Loads into <paramref name="cert"/> the first certificate of the store that meets every
        /// member of <paramref name="criteria"/>: "email" (an e-mail address of the subject alternative
        /// name, or the subject's E), "thumbprint" (SHA-1, hex) or "serial" (serial number, hex); all
        /// compared without regard to case.
        /// </summary>
        public bool FindCert(JsonObject criteria, Cert cert)
        {
            var unknown = criteria.Members.Keys.FirstOrDefault(k => k != "email" && k != "thumbprint" && k != "serial");
            if (unknown != null)
            {
                LastErrorText = "FindCert: unsupported criterion " + unknown;
                return false;
            }
            foreach (var x509 in certificates)
            {
                var candidate = new Cert().Load(x509);
                if (criteria.Members.All(c => Matches(candidate, c.Key, c.Value)))
                {
                    cert.Load(x509);
                    LastErrorText = "";
                    return true;
                }
            }
            LastErrorText = "FindCert: no certificate in the current user store matches " + string.Join(", ", criteria.Members.Select(c => c.Key + "=" + c.Value));
            return false;
        }

        private static bool Matches(Cert cert, string criterion, string value)
        {
            switch (criterion)
            {
                case "email":
                    return cert.Rfc822Names().Append(cert.SubjectE).Any(m => string.Equals(m, value, StringComparison.OrdinalIgnoreCase));
                case "thumbprint":
                    return string.Equals(cert.Sha1Thumbprint, value, StringComparison.OrdinalIgnoreCase);
                default:
                    return string.Equals(cert.SerialNumber, value, StringComparison.OrdinalIgnoreCase);
            }
        }

        public bool AddCertificate(Cert cert)
        {
            try
            {
                store.Add(cert.X509);
                certificates = store.Certificates;
                return true;
            }
            catch (Exception ex)
            {
                LastErrorText = "AddCertificate: " + ex.Message;
                return false;
            }
        }

        public void CloseCertStore()
        {
            store?.Close();
        }

        public void Dispose()
        {
            store?.Dispose();
            store = null;
        }
    }
}
