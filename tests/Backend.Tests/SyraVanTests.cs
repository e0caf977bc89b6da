using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Backend;
using BraraTor;
using Castle.MicroKernel.Lifestyle;
using Castle.Windsor;
using Chilkat;
using DorneNia.Exceptions;
using DralaLix;
using DralaLix.WorkTasks;
using MimeKit;
using MimeKit.Cryptography;
using SyraVan.Certificates;
using SyraVan.Crypto;
using SyraVan.Validation;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// SyraVan: crypto, certificates in the user store, classification, revocation by CRL
    /// (served on 127.0.0.1) and OCSP (`openssl ocsp` on 127.0.0.1), the tunnel-mail memory cache.
    /// </summary>
    public class SyraVanTests
    {
        /// <summary>
        /// xUnit creates a new instance of the class for every test case, so logging is set up
        /// before each test runs.
        /// </summary>
        public SyraVanTests() => Program.InitializeLogging();

        /// <summary>
        /// The container as the start sets it up, with the 'default' customer's parameters in the
        /// cache as Program.LoadCache puts them there (CrlSettings reads the CRL update interval),
        /// but not decrypted: other test classes leave parameters in the shared test database under
        /// a root password whose certificate they have removed from the store again.
        /// </summary>
        private static WindsorContainer Start()
        {
            WindsorContainer container = Program.CreateContainer();
            // Databases are set up before the cache is initialized and filled, in the same order
            // as the start.
            Program.InitializeDatabases(container);
            var cache = container.Resolve<IDataAccessCache>();
            // Single throws unless exactly one known customer has the alias 'default', so every
            // test here fails at start-up without one.
            cache.Initialize(Program.KnownCustomers(container).Single(c => c.Alias == "default"), true);
            var parameters = new GetAllSystemParametersWorkTask { Customer = "default", DecryptSecureStrings = false };
            // Parameters are read by running a work task through the work manager, and the cache
            // stores them under the same 'default' alias it was initialized with.
            cache.Update(container.Resolve<IWorkManager>().Execute(parameters).Parameters, "default");
            return container;
        }

        private static string NewMail(string name) => $"{name}.{Guid.NewGuid().ToString("N").Substring(0, 8)}@syravan.test";

        /// <summary>A certificate as the program makes one from DER (as the LDAP look-up does).</summary>
        private static ICertificate Wrap(X509Certificate2 x509)
        {
            var cert = new Cert();
            // RawData is the certificate's DER encoding only, so the wrapped Chilkat certificate
            // never carries a private key, even when the X509Certificate2 has one.
            cert.LoadFromBinary(x509.RawData);
            return new Certificate(cert, null);
        }

        [Fact]
        public void PasswordEncryptionRoundTripsInEachFormatAndHashes()
        {
            using (WindsorContainer container = Start())
            using (container.BeginScope())
            {
                var crypto = container.Resolve<ICryptoService>();
                const string clear = "Hemmelig adgangskode æøå";

                string plain = crypto.Encrypt(clear, "pw", 128, false);
                // The decoded cipher text is a whole number of 16-byte blocks.
                Assert.Equal(0, Convert.FromBase64String(plain).Length % 16);
                // Without the IV flag, the same clear text and password give the same cipher text
                // every time.
                Assert.Equal(plain, crypto.Encrypt(clear, "pw", 128, false));
                Assert.Equal(clear, crypto.Decrypt(plain, "pw"));
                // Assert.Throws<Exception> needs exactly System.Exception, not a subclass, so a
                // wrong password must raise that type.
                Assert.Throws<Exception>(() => crypto.Decrypt(plain, "another pw"));

                string withIv = crypto.Encrypt(clear, "pw", 256, true);
                Assert.Contains("#IV#", withIv);
                // With the IV flag, the result contains the #IV# marker and two encryptions of the
                // same text differ.
                Assert.NotEqual(withIv, crypto.Encrypt(clear, "pw", 256, true));
                Assert.Equal(clear, crypto.Decrypt(withIv, "pw", 256));
                // The marker is accepted in lower case on decryption.
                Assert.Equal(clear, crypto.Decrypt(withIv.Replace("#IV#", "#iv#"), "pw", 256));

                string hex = CryptoService.EncryptAsHexWithPassword(clear, "pw");
                // The hex form is upper case and at least three 32-digit (16-byte) groups long.
                Assert.Matches("^([0-9A-F]{32}){3,}$", hex);
                Assert.Equal(clear, CryptoService.DecryptHexWithPassword(hex, "pw"));
                // 48 hex digits are 24 bytes, one and a half blocks, and decryption must then
                // throw Exception.
                Assert.Throws<Exception>(() => CryptoService.DecryptHexWithPassword(hex.Substring(0, 48), "pw"));
            }
        }

        [Fact]
        public void RootPasswordEnvelopeOpensOnlyWithTheStoreCertificatesPrivateKey()
        {
            var ca = new TestCa();
            string mail = NewMail("adgang");
            X509Certificate2 access = ca.Issue(mail), publicOnly = ca.Issue(NewMail("offentlig"));
            using (var store = new UserStore())
            {
                store.Add(access);
                // Both certificates come from the same CA. The test expects encryption to either
                // one to succeed, but decryption only with the access certificate.
                store.Add(publicOnly, true);
                string envelope;
                using (WindsorContainer container = Start())
                using (container.BeginScope())
                {
                    var crypto = container.Resolve<ICryptoService>();
                    // The envelope is made for a thumbprint and opened again with the same
                    // thumbprint.
                    envelope = crypto.CertEncryptPassword(access.Thumbprint, "root-pw");
                    Assert.Equal("root-pw", crypto.CertDecryptPassword(access.Thumbprint, envelope));
                    string other = crypto.CertEncryptPassword(publicOnly.Thumbprint, "root-pw");
                    Assert.Throws<Exception>(() => crypto.CertDecryptPassword(publicOnly.Thumbprint, other));
                }
                // A second, new container opens the envelope made in the first one. Here the
                // upper-cased mail address stands in place of the thumbprint, so the certificate
                // can also be found by address regardless of case.
                using (WindsorContainer container = Start())
                using (container.BeginScope())
                {
                    Assert.Equal("root-pw", container.Resolve<ICryptoService>().CertDecryptPassword(mail.ToUpperInvariant(), envelope));
                }
            }
        }

        [Fact]
        public void FindsStoreCertificatesByMailThumbprintAndSerial()
        {
            string mail = NewMail("anne");
            X509Certificate2 x509 = new TestCa().Issue(mail);
            using (var store = new UserStore())
            using (WindsorContainer container = Start())
            using (container.BeginScope())
            {
                store.Add(x509);
                var service = container.Resolve<ICertificateService>();
                // The look-up takes a "Name <address>" string and matches the address regardless
                // of case.
                Assert.Equal(x509.Thumbprint, service.SingleCertLookupInOutlookStore($"Anne <{mail.ToUpperInvariant()}>").Thumbprint);
                // With false as the second argument, an address that has no certificate gives
                // null.
                Assert.Null(service.SingleCertLookupInOutlookStore(NewMail("ingen"), false));
                Assert.Equal(x509.Thumbprint, service.FindCertInOutlookStore(mail, false).Thumbprint);
                // The serial is matched regardless of the case of its hex digits, and an unknown
                // serial gives null.
                Assert.Equal(x509.Thumbprint, service.FindThumbprintFromSerial(x509.SerialNumber.ToLowerInvariant()));
                Assert.Null(service.FindThumbprintFromSerial("0123"));
                // A lower-case thumbprint still finds the certificate, and the certificate found
                // has its private key.
                Assert.True(service.FindCertificateFromThumbprint(x509.Thumbprint.ToLowerInvariant(), true, false).HasPrivateKey());
                Assert.Contains(service.LoadCertificatesFromCertificateStore(), c => c.Thumbprint == x509.Thumbprint);
            }
        }

        [Fact]
        public void MailLookupPrefersNewestValidCertificateWithPrivateKeyAndSkipsOces2()
        {
            var ca = new TestCa();
            string mail = NewMail("bo"), oces2Mail = NewMail("oces2");
            // Three certificates share one address, issued with validDays -1, the default, and
            // 730.
            X509Certificate2 expired = ca.Issue(mail, validDays: -1), withKey = ca.Issue(mail), newerWithoutKey = ca.Issue(mail, validDays: 730);
            // The issuer name and the CVR/UID subject serial make this certificate one the address
            // look-up is expected to skip.
            X509Certificate2 oces2 = new TestCa("TRUST2408 Systemtest XIX CA").Issue(oces2Mail, "CVR:12345678-UID:12345678");
            using (var store = new UserStore())
            using (WindsorContainer container = Start())
            using (container.BeginScope())
            {
                store.Add(expired);
                store.Add(withKey);
                // The 730-day certificate is added with the true flag. The look-up below still
                // picks the default-term one, so being newest alone does not win.
                store.Add(newerWithoutKey, true);
                store.Add(oces2);
                var service = container.Resolve<ICertificateService>();
                Assert.Equal(withKey.Thumbprint, service.FindCertInOutlookStore(mail, false).Thumbprint);
                // The cached-invalid look-up for the same address returns the -1-day certificate.
                Assert.Equal(expired.Thumbprint, service.FindCachedInvalidCertificateInOutlookStore(mail).Thumbprint);
                Assert.Null(service.FindCertInOutlookStore(oces2Mail, false));
            }
        }

        /// <summary>
        /// Rows: issuer name, validity in days, whether the body is changed after signing, and
        /// whether the signer is expected in the store. Only the first row, with the test CA name,
        /// 365 days and an untouched body, installs.
        /// </summary>
        [Theory]
        [InlineData("SyraVan Test CA", 365, false, true)]
        [InlineData("TRUST2408 OCES CA II", 365, false, false)]
        [InlineData("SyraVan Test CA", -1, false, false)]
        [InlineData("SyraVan Test CA", 365, true, false)]
        public void InstallsSignerCertificatesOfSignedMailUnlessOcesExpiredOrNotVerified(string issuer, int validDays, bool tampered, bool installed)
        {
            string mail = NewMail("afsender");
            X509Certificate2 signer = new TestCa(issuer).Issue(mail, validDays: validDays);
            var message = new MimeMessage();
            message.From.Add(MailboxAddress.Parse(mail));
            message.To.Add(MailboxAddress.Parse("modtager@syravan.test"));
            message.Subject = "Signed";
            using (var context = new TemporarySecureMimeContext())
            {
                // MimeKit signs with the signer's private key in a temporary context. The signer
                // certificate is never added to the user store by the test.
                message.Body = MultipartSigned.Create(context, new CmsSigner(signer), new TextPart("plain") { Text = "Signed body text" });
            }
            var stream = new MemoryStream();
            message.WriteTo(stream);
            // Latin1 maps each byte 0–255 to one char, so the MIME text keeps every byte when
            // passed to Chilkat.
            string text = System.Text.Encoding.Latin1.GetString(stream.ToArray());
            var mime = new Mime();
            // The body is changed after signing, so the signature no longer matches. The MIME
            // still has to parse.
            Assert.True(mime.LoadMime(tampered ? text.Replace("Signed body text", "Changed body text") : text));

            using (var store = new UserStore())
            using (WindsorContainer container = Start())
            using (container.BeginScope())
            {
                // A hit in the store below can only come from InstallSigningCertificates. The
                // thumbprint is handed to RemoveLater because the test never adds it itself.
                store.RemoveLater(signer.Thumbprint);
                var service = container.Resolve<ICertificateService>();
                service.InstallSigningCertificates(mime);
                Assert.Equal(installed, UserStore.Contains(signer.Thumbprint));
                Assert.Equal(installed, service.FindCertInOutlookStore(mail, false, false)?.Thumbprint == signer.Thumbprint);
            }
        }

        /// <summary>
        /// Each row gives the issuer name, the subject serial, and the expected IsOces2Cert,
        /// IsVocesCert, IsRidCert, IsPidCert and IsOces3EmployeeCertificate in that order. Example:
        /// the test CA name with CVR:12345678-UID:12345678 counts only as VOCES.
        /// </summary>
        [Theory]
        [InlineData("TRUST2408 OCES CA II", "CVR:12345678-UID:12345678", true, true, false, false, false)]
        [InlineData("TRUST2408 OCES CA II", "CVR:12345678-RID:87654321", true, false, true, false, false)]
        [InlineData("TRUST2408 OCES CA II", "PID:9208-2002-2-123456789012", true, false, false, true, false)]
        [InlineData("Den Danske Stat OCES udstedende-CA 1", "UI:DK-O:G:6c0e3a1d-4f5b-4b7a-9d1e-2a3b4c5d6e7f", false, true, false, false, false)]
        [InlineData("Den Danske Stat OCES udstedende-CA 1", "UI:DK-E:G:6c0e3a1d-4f5b-4b7a-9d1e-2a3b4c5d6e7f", false, false, false, false, true)]
        [InlineData("SyraVan Test CA", "CVR:12345678-UID:12345678", false, true, false, false, false)]
        [InlineData("SyraVan Test CA", null, false, false, false, false, false)]
        public void ClassifiesOcesAndVocesCertificates(string issuer, string subjectSerial, bool oces2, bool voces, bool rid, bool pid, bool employee)
        {
            ICertificate certificate = Wrap(new TestCa(issuer).Issue(NewMail("klasse"), subjectSerial));
            // The subject serial is read back exactly as issued, and as null when none is given.
            Assert.Equal(subjectSerial, certificate.GetSubjectSerialNumber());
            Assert.Equal(new[] { oces2, voces, rid, pid, employee },
                new[] { certificate.IsOces2Cert(), certificate.IsVocesCert(), certificate.IsRidCert(), certificate.IsPidCert(), certificate.IsOces3EmployeeCertificate() });
            // Every row expects Cvr "12345678", even those whose serial has no CVR part or is
            // null.
            Assert.Equal("12345678", certificate.Cvr);
        }

        [Fact]
        public void ReportsNewestCertificatePerAddressThatExpiresSoonOrIsRevoked()
        {
            using (var http = new HttpServer())
            using (var store = new UserStore())
            using (WindsorContainer container = Start())
            using (container.BeginScope())
            {
                var ca = new TestCa();
                string crlUrl = http.BaseUrl + "/issues.crl", issuers = http.BaseUrl + "/ca.cer";
                http.Files["/ca.cer"] = ca.Certificate.RawData;
                string soon = NewMail("snart"), fine = NewMail("fin"), revoked = NewMail("spaerret");
                // Two certificates for the same address, valid for 3 and 10 days.
                X509Certificate2 soonOld = ca.Issue(soon, validDays: 3, crlUrl: crlUrl, caIssuersUrl: issuers), soonNew = ca.Issue(soon, validDays: 10, crlUrl: crlUrl, caIssuersUrl: issuers);
                X509Certificate2 fineCert = ca.Issue(fine, validDays: 400, crlUrl: crlUrl, caIssuersUrl: issuers), revokedCert = ca.Issue(revoked, validDays: 400, crlUrl: crlUrl, caIssuersUrl: issuers);
                // The served CRL lists only revokedCert.
                http.Files["/issues.crl"] = ca.Crl(revokedCert);
                foreach (X509Certificate2 certificate in new[] { soonOld, soonNew, fineCert, revokedCert })
                {
                    store.Add(certificate);
                }
                var service = container.Resolve<ICertificateService>();

                List<CertInfo> within30Days = service.FindCachedCertificatedWithIssues(30);
                CertInfo soonInfo = Assert.Single(within30Days, i => i.Name == soon);
                // Only the newest certificate for the address is reported, soonNew.
                // ValidWithinInterval is false because its 10 days fall inside the 30-day
                // interval.
                Assert.Equal((soonNew.Thumbprint, false, false), (soonInfo.Thumbprint, soonInfo.Revoked.Value, soonInfo.ValidWithinInterval));
                Assert.True(Assert.Single(within30Days, i => i.Name == revoked).Revoked);
                Assert.DoesNotContain(within30Days, i => i.Name == fine);
                List<CertInfo> within5Days = service.FindCachedCertificatedWithIssues(5);
                // With 5 days, soonNew's 10 days fall outside the interval, so the address is not
                // reported. This holds although soonOld expires in 3, because only the newest
                // certificate per address counts.
                Assert.DoesNotContain(within5Days, i => i.Name == soon);
                Assert.Contains(within5Days, i => i.Name == revoked);
                // Once the revoked certificate is known, looking it up by thumbprint with true as
                // the second argument gives null.
                Assert.Null(service.FindCertificateFromThumbprint(revokedCert.Thumbprint, true, false));
            }
        }

        [Fact]
        public void CrlServedOverHttpDecidesRevocation()
        {
            using (var http = new HttpServer())
            using (WindsorContainer container = Start())
            using (container.BeginScope())
            {
                var ca = new TestCa();
                string crlUrl = http.BaseUrl + "/ca.crl", issuers = http.BaseUrl + "/ca.cer";
                http.Files["/ca.cer"] = ca.Certificate.RawData;
                X509Certificate2 good = ca.Issue(NewMail("god"), crlUrl: crlUrl, caIssuersUrl: issuers), revoked = ca.Issue(NewMail("spaerret"), crlUrl: crlUrl, caIssuersUrl: issuers);
                http.Files["/ca.crl"] = ca.Crl(revoked);
                var checker = container.Resolve<IRevocationChecker>();
                Assert.False(checker.IsRevoked(Wrap(good), true, false));
                Assert.True(checker.IsRevoked(Wrap(revoked), true, false));
                // Two checks against the same CRL URL cause one request, so the CRL fetched for
                // the first check is kept for the second.
                Assert.Equal(1, http.Requests["/ca.crl"]);
            }
        }

        [Fact]
        public void CrlIsKeptUntilForcedAndAnUnreachableLocationIsBlacklisted()
        {
            using (var http = new HttpServer())
            using (WindsorContainer container = Start())
            using (container.BeginScope())
            {
                var ca = new TestCa();
                string crlUrl = http.BaseUrl + "/ca.crl";
                http.Files["/ca.cer"] = ca.Certificate.RawData;
                X509Certificate2 x509 = ca.Issue(NewMail("cache"), crlUrl: crlUrl, caIssuersUrl: http.BaseUrl + "/ca.cer");
                ICertificate certificate = Wrap(x509);
                var crlCache = container.Resolve<ICrlCache>();
                var checker = container.Resolve<IRevocationChecker>();

                // Nothing is served at the URL yet, so there is no CRL.
                Assert.Null(crlCache.GetCrl(crlUrl, false));
                http.Files["/ca.crl"] = ca.Crl();
                // The CRL is now served, yet a non-forced get still gives null, and the server has
                // seen two requests. Only the forced get below returns the CRL.
                Assert.Null(crlCache.GetCrl(crlUrl, false));
                Assert.Equal(2, http.Requests["/ca.crl"]);
                Assert.False(crlCache.GetCrl(crlUrl, true).Crl.IsRevoked(certificate));

                // The served CRL now lists the certificate. The non-forced check still answers
                // from the CRL already held, and says not revoked.
                http.Files["/ca.crl"] = ca.Crl(x509);
                Assert.False(checker.IsRevoked(certificate, true, false));
                // A forced get loads the new CRL, and after that the non-forced check says
                // revoked.
                Assert.True(crlCache.GetCrl(crlUrl, true).Crl.IsRevoked(certificate));
                Assert.True(checker.IsRevoked(certificate, true, false));
            }
        }

        /// <summary>A CRL of another CA, or of one that has the issuer's name but another key.</summary>
        [Theory]
        [InlineData("Other CA")]
        [InlineData("SyraVan Test CA")]
        public void CrlOfAnotherIssuerLeavesTheStatusUnknown(string crlIssuer)
        {
            using (var http = new HttpServer())
            using (WindsorContainer container = Start())
            using (container.BeginScope())
            {
                var ca = new TestCa();
                http.Files["/ca.cer"] = ca.Certificate.RawData;
                X509Certificate2 x509 = ca.Issue(NewMail("fremmed"), crlUrl: http.BaseUrl + "/ca.crl", caIssuersUrl: http.BaseUrl + "/ca.cer");
                ICertificate certificate = Wrap(x509);
                // The CRL lists x509, but it comes from a different TestCa instance than the one
                // that issued it.
                http.Files["/ca.crl"] = new TestCa(crlIssuer).Crl(x509);
                var checker = container.Resolve<IRevocationChecker>();
                // The unknown status follows the arguments: (false, true) gives false, (false,
                // false) gives true, and (true, true) throws Exception.
                Assert.False(checker.IsRevoked(certificate, false, true));
                Assert.True(checker.IsRevoked(certificate, false, false));
                Assert.Throws<Exception>(() => checker.IsRevoked(certificate, true, true));
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void OcspDecidesRevocationSignedByTheCaOrItsDelegatedResponder(bool delegatedResponder)
        {
            using (var http = new HttpServer())
            using (var ocsp = new OcspResponder())
            using (WindsorContainer container = Start())
            using (container.BeginScope())
            {
                var ca = new TestCa();
                http.Files["/ca.cer"] = ca.Certificate.RawData;
                string issuers = http.BaseUrl + "/ca.cer";
                X509Certificate2 good = ca.Issue(NewMail("god"), ocspUrl: ocsp.Url, caIssuersUrl: issuers);
                X509Certificate2 revoked = ca.Issue(NewMail("spaerret"), ocspUrl: ocsp.Url, caIssuersUrl: issuers);
                // This certificate's CRL URL points to a path the server never serves, so only the
                // OCSP answer can report it as revoked.
                X509Certificate2 revokedNoCrl = ca.Issue(NewMail("ingencrl"), crlUrl: http.BaseUrl + "/missing.crl", ocspUrl: ocsp.Url, caIssuersUrl: issuers);
                // The delegated responder is a certificate issued by the CA with OCSP signing and
                // no mail address. Otherwise the CA certificate signs the answers itself.
                X509Certificate2 signer = delegatedResponder ? ca.Issue(null, ocspSigning: true) : ca.Certificate;
                // The responder answers good for the first list and revoked for the second.
                ocsp.Start(ca, signer, new[] { good }, new[] { revoked, revokedNoCrl });

                var checker = container.Resolve<IRevocationChecker>();
                Assert.False(checker.IsRevoked(Wrap(good), true, false));
                Assert.True(checker.IsRevoked(Wrap(revoked), true, false));
                Assert.True(checker.IsRevoked(Wrap(revokedNoCrl), true, false));
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void OcspAnswerFromAnUnauthorisedResponderOrUnknownStatusLeavesTheStatusUnknown(bool foreignResponder)
        {
            using (var http = new HttpServer())
            using (var ocsp = new OcspResponder())
            using (WindsorContainer container = Start())
            using (container.BeginScope())
            {
                var ca = new TestCa();
                http.Files["/ca.cer"] = ca.Certificate.RawData;
                X509Certificate2 x509 = ca.Issue(NewMail("ukendt"), ocspUrl: ocsp.Url, caIssuersUrl: http.BaseUrl + "/ca.cer");
                // With a foreign responder, answers are signed by an unrelated CA that lists x509
                // as good. Otherwise the CA signs, but x509 is in neither list, so its status is
                // unknown.
                ocsp.Start(ca, foreignResponder ? new TestCa("Foreign responder").Certificate : ca.Certificate, foreignResponder ? new[] { x509 } : new X509Certificate2[0], new X509Certificate2[0]);

                var checker = container.Resolve<IRevocationChecker>();
                ICertificate certificate = Wrap(x509);
                Assert.False(checker.IsRevoked(certificate, false, true));
                Assert.True(checker.IsRevoked(certificate, false, false));
                // The arguments map as for CRLs, except that (true, false) throws
                // IxnebexRetryException.
                Assert.Throws<IxnebexRetryException>(() => checker.IsRevoked(certificate, true, false));
            }
        }

        [Fact]
        public void TunnelmailMemCacheAnswersFindCertificateOnceResolved()
        {
            using (var http = new HttpServer())
            using (WindsorContainer container = Start())
            using (container.BeginScope())
            {
                var ca = new TestCa();
                string crlUrl = http.BaseUrl + "/ca.crl", issuers = http.BaseUrl + "/ca.cer";
                http.Files["/ca.cer"] = ca.Certificate.RawData;
                string mail = NewMail("tunnel"), revokedMail = NewMail("tunnelspaerret");
                X509Certificate2 x509 = ca.Issue(mail, crlUrl: crlUrl, caIssuersUrl: issuers), revoked = ca.Issue(revokedMail, crlUrl: crlUrl, caIssuersUrl: issuers);
                http.Files["/ca.crl"] = ca.Crl(revoked);
                var service = container.Resolve<ICertificateService>();
                // The cast to the concrete type gives access to GetCacheCount and
                // TriggerCacheUpdate.
                var memCache = (TunnelmailCertificateMemCache)container.Resolve<ITunnelmailCertificateMemCache>();
                var noDirectories = new List<string>();
                // Both addresses go into the memory cache directly. Every FindCertificate call
                // below gets an empty directory list.
                memCache.Add(mail, Wrap(x509));
                memCache.Add(revokedMail, Wrap(revoked));

                // The upper-cased address is still found, so cache keys are matched regardless of
                // case.
                Assert.Equal(x509.Thumbprint, service.FindCertificate(mail.ToUpperInvariant(), noDirectories, false, false)?.Thumbprint);
                Assert.Null(service.FindCertificate(revokedMail, noDirectories, false, false));
                // Two entries were added. After the revoked address came back as null, one entry
                // is left.
                Assert.Equal(1, memCache.GetCacheCount());

                // The hourly refresh finds no certificate in no directory, so it drops the entry.
                memCache.TriggerCacheUpdate(new List<string> { mail }, noDirectories);
                // The refresh runs in the background, so the loop polls up to 50 times 100 ms (5
                // seconds) and stops as soon as the count reaches 0. The loop itself never fails
                // the test; the assertion after it does.
                for (int i = 0; i < 50 && memCache.GetCacheCount() > 0; i++)
                {
                    Thread.Sleep(100);
                }
                Assert.Null(service.FindCertificate(mail, noDirectories, false, false));
            }
        }
    }
}
