/*
 * Builds the fixtures that certificate tests run against: an in-memory RSA certificate authority
 * that issues end-entity certificates and signed CRLs, a helper for the current user's personal
 * store, a loopback HTTP server that serves registered bytes by path, and an OCSP responder run as
 * an openssl child process. A test creates a TestCa and issues certificates whose CRL and AIA URLs
 * point at an HttpServer or OcspResponder. It publishes CRLs or the CA certificate into
 * HttpServer.Files and installs certificates through UserStore. UserStore, HttpServer and
 * OcspResponder release what they set up in Dispose.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Formats.Asn1;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace Backend.Tests
{
    /// <summary>
    /// A test CA that issues OCES/VOCES-like certificates and CRLs (System.Security.Cryptography).
    /// </summary>
    internal sealed class TestCa
    {
        /// <summary>
        /// The number passed to the next CRL; it starts at 1 and goes up by one per Crl call, so
        /// later CRLs from the same instance carry higher numbers.
        /// </summary>
        private int crlNumber = 1;

        public TestCa(string commonName = "SyraVan Test CA")
        {
            // Each instance gets a fresh 2048-bit key, so certificates issued by one TestCa do not
            // chain to another.
            var request = new CertificateRequest($"CN={commonName}, O=SyraVan Test, C=DK", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            // Critical basic constraints with CA set and no path length limit; the 0 is ignored
            // because the second argument is false.
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign | X509KeyUsageFlags.DigitalSignature, true));
            // The subject key identifier is what Issue copies into each issued certificate's
            // authority key identifier.
            request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));
            // The CA is valid five years back and forward, a window that encloses the 30-day
            // back-dating that Issue applies.
            Certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddYears(-5), DateTimeOffset.UtcNow.AddYears(5));
        }

        public X509Certificate2 Certificate { get; }

        /// <summary>
        /// A certificate with private key: subject C=DK, O, OrganizationID=NTRDK-12345678, the
        /// subject serialNumber (2.5.4.5) when given, CN; the mail as RFC 822 name; CDP and AIA
        /// (OCSP, CA issuers) when given; valid from 30 days ago for validDays.
        /// </summary>
        public X509Certificate2 Issue(string mail, string subjectSerial = null, int validDays = 365, string crlUrl = null, string ocspUrl = null, string caIssuersUrl = null, bool ocspSigning = false)
        {
            // Building attribute by attribute lets organizationIdentifier and serialNumber, which
            // have no dedicated helpers, be added by OID with their string types.
            var name = new X500DistinguishedNameBuilder();
            name.AddCountryOrRegion("DK");
            name.AddOrganizationName("SyraVan Test");
            name.Add("2.5.4.97", "NTRDK-12345678", UniversalTagNumber.UTF8String);
            if (subjectSerial != null)
            {
                name.Add("2.5.4.5", subjectSerial, UniversalTagNumber.PrintableString);
            }
            // The common name falls back from mail to subjectSerial to the word responder, e.g.
            // Issue(null, ocspSigning: true) gives CN=Test responder.
            name.AddCommonName("Test " + (mail ?? subjectSerial ?? "responder"));
            var key = RSA.Create(2048);
            var request = new CertificateRequest(name.Build(), key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            // The authority key identifier carries the CA's key identifier but not its issuer name
            // and serial.
            request.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(Certificate, true, false));
            if (mail != null)
            {
                var san = new SubjectAlternativeNameBuilder();
                san.AddEmailAddress(mail);
                request.CertificateExtensions.Add(san.Build());
            }
            if (crlUrl != null)
            {
                request.CertificateExtensions.Add(CertificateRevocationListBuilder.BuildCrlDistributionPointExtension(new[] { crlUrl }));
            }
            // One AIA extension holds either or both access methods; a null URL leaves that method
            // out.
            if (ocspUrl != null || caIssuersUrl != null)
            {
                request.CertificateExtensions.Add(new X509AuthorityInformationAccessExtension(ocspUrl == null ? null : new[] { ocspUrl }, caIssuersUrl == null ? null : new[] { caIssuersUrl }));
            }
            if (ocspSigning)
            {
                // The OCSP signing extended key usage is what a delegated responder certificate
                // needs, such as the signer passed to OcspResponder.Start.
                request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.9") }, false));
            }
            byte[] serial = RandomNumberGenerator.GetBytes(16);
            // serial[0] % 0x60 is 0 to 95, so the first byte lands in 0x10..0x6F; e.g. a random
            // 200 gives 200 % 96 = 8, so 0x18.
            serial[0] = (byte)(0x10 + serial[0] % 0x60); // positive, no leading zero: the same hex for .NET, BouncyCastle and openssl
            // A negative validDays gives an already expired certificate, e.g. -1 yields notAfter a
            // day ago, still after notBefore.
            DateTimeOffset notBefore = DateTimeOffset.UtcNow.AddDays(-30);
            using (X509Certificate2 certificate = request.Create(Certificate, notBefore, DateTimeOffset.UtcNow.AddDays(validDays), serial))
            {
                // request.Create returns a certificate without a private key; CopyWithPrivateKey
                // attaches it, and the PFX round trip with Exportable gives a certificate whose
                // key can be exported again, as OcspResponder.Start does.
                return X509CertificateLoader.LoadPkcs12(certificate.CopyWithPrivateKey(key).Export(X509ContentType.Pfx), null, X509KeyStorageFlags.Exportable);
            }
        }

        /// <summary>A CRL of this CA, valid for a day, revoking the given certificates.</summary>
        public byte[] Crl(params X509Certificate2[] revoked)
        {
            var builder = new CertificateRevocationListBuilder();
            // Each entry uses the certificate's serial, a revocation time one hour ago and the
            // reason key compromise; no arguments yield a CRL without entries.
            foreach (X509Certificate2 certificate in revoked)
            {
                builder.AddEntry(certificate, DateTimeOffset.UtcNow.AddHours(-1), X509RevocationReason.KeyCompromise);
            }
            // The post-increment passes the current number, so the first CRL is number 1 and the
            // second 2; nextUpdate is one day ahead.
            return builder.Build(Certificate, crlNumber++, DateTimeOffset.UtcNow.AddDays(1), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }
    }

    /// <summary>
    /// The current user's personal store (where the program looks): adds certificates and removes
    /// them, and any other thumbprints named, again on Dispose.
    /// </summary>
    internal sealed class UserStore : IDisposable
    {
        /// <summary>
        /// Thumbprints to delete on Dispose; duplicates do no harm because Dispose only tests
        /// membership.
        /// </summary>
        private readonly List<string> thumbprints = new List<string>();

        /// <summary>Adds the certificate, with its private key unless publicOnly.</summary>
        public X509Certificate2 Add(X509Certificate2 certificate, bool publicOnly = false)
        {
            // With publicOnly a new certificate is loaded from the raw DER bytes, so the store
            // gets no key, while the caller still gets back the certificate with its key.
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Add(publicOnly ? X509CertificateLoader.LoadCertificate(certificate.RawData) : certificate);
            }
            // Registered only after store.Add returns, so a failed add schedules nothing.
            RemoveLater(certificate.Thumbprint);
            return certificate;
        }

        /// <summary>
        /// List.Contains compares exactly, so the thumbprint must be in the form
        /// X509Certificate2.Thumbprint returns, upper-case hex.
        /// </summary>
        public void RemoveLater(string thumbprint) => thumbprints.Add(thumbprint);

        public static bool Contains(string thumbprint)
        {
            // The store is opened anew on each call, so changes made by other code are seen.
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadOnly);
                return store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false).Count > 0;
            }
        }

        public void Dispose()
        {
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                // Registered thumbprints no longer in the store are simply not matched.
                foreach (X509Certificate2 certificate in store.Certificates.Where(c => thumbprints.Contains(c.Thumbprint)))
                {
                    store.Remove(certificate);
                }
            }
        }
    }

    /// <summary>
    /// An HTTP server on 127.0.0.1 serving the bytes put into Files (CRLs, CA certificates) by
    /// path, 404 for others; counts the requests per path.
    /// </summary>
    internal sealed class HttpServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public HttpServer()
        {
            // The port comes from FreePort before the listener binds it.
            BaseUrl = $"http://127.0.0.1:{FreePort()}";
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            // The accept loop runs on the thread pool, so the constructor returns once the
            // listener is started.
            Task.Run(Serve);
        }

        public string BaseUrl { get; }

        /// <summary>
        /// Keys are absolute URL paths with a leading slash, e.g. "/ca.crl" for BaseUrl +
        /// "/ca.crl".
        /// </summary>
        public ConcurrentDictionary<string, byte[]> Files { get; } = new ConcurrentDictionary<string, byte[]>();

        public ConcurrentDictionary<string, int> Requests { get; } = new ConcurrentDictionary<string, int>();

        /// <summary>
        /// Requests are handled one at a time; GetContextAsync throws once Dispose closes the
        /// listener, which ends the loop.
        /// </summary>
        private async Task Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                string path = context.Request.Url.AbsolutePath;
                // Counted before the lookup, so requests answered 404 are counted too; the path
                // excludes any query string.
                Requests.AddOrUpdate(path, 1, (_, n) => n + 1);
                if (Files.TryGetValue(path, out byte[] data))
                {
                    // Sent with the default status 200 and the bytes in Files at the time of the
                    // request.
                    context.Response.OutputStream.Write(data);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                // Closing sends the response; without it the client would keep waiting.
                context.Response.Close();
            }
        }

        public static int FreePort()
        {
            // Port 0 lets the operating system pick an unused loopback port; the probe stops at
            // once so the caller can bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose() => listener.Close();
    }

    /// <summary>
    /// An OCSP responder on 127.0.0.1: `openssl ocsp` run as a child process over an index of the
    /// CA's good and revoked certificates, signing with the given responder certificate.
    /// </summary>
    internal sealed class OcspResponder : IDisposable
    {
        /// <summary>
        /// Chosen at construction so Url is known before Start.
        /// </summary>
        private readonly int port = HttpServer.FreePort();
        private readonly string folder = Directory.CreateTempSubdirectory("ocsp").FullName;
        private Process process;

        public string Url => $"http://127.0.0.1:{port}/";

        public void Start(TestCa ca, X509Certificate2 signer, X509Certificate2[] good, X509Certificate2[] revoked)
        {
            // One openssl index.txt record, tab separated: status V or R, expiry in UTC as
            // yyMMddHHmmss plus Z, revocation time (empty for good), hex serial, file name and
            // subject.
            string Line(X509Certificate2 c, string status, string revokedAt) => $"{status}\t{c.NotAfter.ToUniversalTime():yyMMddHHmmss}Z\t{revokedAt}\t{c.SerialNumber}\tunknown\t/CN=test";
            string revokedAt = DateTime.UtcNow.AddHours(-1).ToString("yyMMddHHmmss") + "Z";
            File.WriteAllLines(Path.Combine(folder, "index.txt"), good.Select(c => Line(c, "V", "")).Concat(revoked.Select(c => Line(c, "R", revokedAt))));
            File.WriteAllText(Path.Combine(folder, "ca.pem"), ca.Certificate.ExportCertificatePem());
            File.WriteAllText(Path.Combine(folder, "signer.pem"), signer.ExportCertificatePem());
            // The key must be exportable, as it is for certificates from TestCa.Issue.
            File.WriteAllText(Path.Combine(folder, "signer.key"), signer.GetRSAPrivateKey().ExportPkcs8PrivateKeyPem());
            // The bare file names resolve because WorkingDirectory is the temp folder.
            var start = new ProcessStartInfo("openssl", $"ocsp -index index.txt -port {port} -CA ca.pem -rsigner signer.pem -rkey signer.key -ignore_err")
            {
                WorkingDirectory = folder,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            process = Process.Start(start);
            // A connection without a request sends openssl 3.0 with -ignore_err into a busy loop, so
            // readiness is read from its log, not probed.
            var ready = new ManualResetEventSlim();
            // Both streams are read asynchronously so a full pipe cannot stall the child; stdout
            // is discarded.
            process.OutputDataReceived += (_, _) => { };
            process.ErrorDataReceived += (_, e) => { if (e.Data?.Contains("waiting for OCSP client connections") == true) ready.Set(); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // If the ready line does not appear within ten seconds, Start throws and the running
            // process is left for Dispose to kill.
            if (!ready.Wait(TimeSpan.FromSeconds(10)))
            {
                throw new InvalidOperationException("openssl ocsp did not start");
            }
        }

        public void Dispose()
        {
            // process is null when Start was never called, and then only the folder is removed.
            if (process != null && !process.HasExited)
            {
                process.Kill();
                process.WaitForExit();
            }
            Directory.Delete(folder, true);
        }
    }
}
