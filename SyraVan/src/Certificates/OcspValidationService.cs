using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Polly;
using X509Certificate2 = System.Security.Cryptography.X509Certificates.X509Certificate2;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;
using X509Extension = Org.BouncyCastle.Asn1.X509.X509Extension;

namespace SyraVan.Certificates
{
    /// <summary>
    /// Checks a certificate's revocation state over OCSP and returns 0 for good, 1 for revoked, 2
    /// for unknown and -1 for any other successful reply it cannot classify.
    /// </summary>
    public class OcspValidationService
    {
        public static int ValidateOcsp(Chilkat.Cert cert)
        {
            // Goes through DER bytes so the Chilkat certificate can be handled by the same
            // X509Certificate2 path.
            return ValidateOcsp(new X509Certificate2(cert.ExportCertDer()));
        }

        public static int ValidateOcsp(X509Certificate2 cert)
        {
            var certBc = DotNetUtilities.FromX509Certificate(cert);
            // GetIssuer returns the certificate itself when subject equals issuer, so a
            // self-signed certificate is checked against its own key.
            var issuer = GetIssuer(cert);
            // If no chain could be built the issuer is null here, and the conversion is reached
            // with a null certificate.
            var issuerBc = DotNetUtilities.FromX509Certificate(issuer);
            return ValidateOcsp(certBc, issuerBc);
        }

        public static int ValidateOcsp(X509Certificate cert, X509Certificate cacert)
        {
            // Only the first OCSP URL in the AIA extension is used; a missing extension and an
            // empty list both end in the exception below.
            var url = GetAuthorityInformationAccessOcspUrl(cert)?.FirstOrDefault();
            if (url == null)
            {
                throw new Exception("No OCSP url found in certificate.");
            }

            // Any exception, including a signature or ID mismatch or a non-successful reply, gets
            // exactly one retry after 200 ms; a second failure propagates to the caller.
            return Policy
                .Handle<Exception>()
                .WaitAndRetry(new[]
                {
                    TimeSpan.FromMilliseconds(200)
                })
                    .Execute(() =>
                    {
                        // create ocsp package
                        var data = CreateOCSPPackage(cert, cacert);

                        // make http post request and return its content
                        var resp = PostRequest(url, data, "application/ocsp-request", "application/ocsp-response");

                        // validate response
                        VerifyResponseOrigin(resp, cert, cacert);
                        // Origin is checked first; VerifyResponse reads the status without
                        // checking the signature itself.
                        return VerifyResponse(resp);
                    });
        }

        /// <summary>
        /// Fixes X509Chain misbehaves with self signed certificates
        /// </summary>
        /// <param name="leafCert"></param>
        /// <returns></returns>
        internal static X509Certificate2 GetIssuer(X509Certificate2 leafCert)
        {
            // Compares the subject and issuer name strings only, without checking any signature.
            if (leafCert.Subject == leafCert.Issuer)
            {
                return leafCert; //trusting self-signed certificates
            }

            X509Chain chain = new X509Chain();
            // Revocation is not checked while building the chain, which keeps it from recursing
            // into the same kind of network lookup.
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            chain.Build(leafCert);
            X509Certificate2 issuer = null;
            // With one element or none, no issuer was found and null is returned.
            if (chain.ChainElements.Count > 1)
            {
                issuer = chain.ChainElements[1].Certificate;
                //chain.ChainElements[0] is leaf/client certificate
            }

            return issuer;
        }

        /// <summary>
        /// Fixes that X509Certificate2 doesn't have an AIA method
        /// </summary>
        /// <param name="cert"></param>
        /// <returns></returns>
        private static List<string> GetAuthorityInformationAccessOcspUrl(Org.BouncyCastle.X509.X509Certificate cert)
        {
            /*
             <SEQUENCE>
            <OBJECT IDENTIFIER 1.3.6.1.5.5.7.48.1 OCSP (Online Certificate Status Protocol)/>
            <[6] 'http://ocsp.nemid.nu/'/>
            </SEQUENCE>
            */
            List<string> ocspUrl = new List<string>();

            // The extension value is an octet string wrapping the DER-encoded AIA sequence, so it
            // is unwrapped before parsing.
            Asn1Object asn1OctString = GetExtensionValue(cert, Org.BouncyCastle.Asn1.X509.X509Extensions.AuthorityInfoAccess.Id); // id-pe-authorityInfoAccess
            if (asn1OctString == null)
            {
                // Returns null rather than an empty list; the caller's ?. handles both cases.
                return null;
            }

            AuthorityInformationAccess authorityInformationAccess = AuthorityInformationAccess.GetInstance(asn1OctString);

            foreach (AccessDescription accessDescription in authorityInformationAccess.GetAccessDescriptions())
            {
                // Other access methods, such as CA issuers, are skipped.
                if (accessDescription.AccessMethod.Equals(X509ObjectIdentifiers.OcspAccessMethod))
                {
                    Asn1TaggedObject tag = (Asn1TaggedObject) accessDescription.AccessLocation.ToAsn1Object();
                    // Only URI general names are kept; any other name form in an OCSP entry is
                    // ignored.
                    if (tag.TagNo == GeneralName.UniformResourceIdentifier)
                    {
                        ocspUrl.Add(((IAsn1String) tag.GetObject()).GetString());
                    }
                }
            }

            return ocspUrl;
        }

        private static Asn1Object GetExtensionValue(X509Certificate cert, String oid)
        {
            if (cert == null)
            {
                return null;
            }

            // Null when the certificate has no extension with this OID.
            byte[] bytes = cert.GetExtensionValue(new DerObjectIdentifier(oid))?.GetOctets();
            if (bytes == null)
            {
                return null;
            }

            Asn1InputStream aIn = new Asn1InputStream(bytes);
            return aIn.ReadObject();
        }

        /// <summary>
        /// Helper method to convert stream to byte array
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        private static byte[] ToByteArray(Stream stream)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Helper method to execute a post request
        /// </summary>
        /// <param name="url"></param>
        /// <param name="data"></param>
        /// <param name="contentType"></param>
        /// <param name="accept"></param>
        /// <returns></returns>
        private static byte[] PostRequest(string url, byte[] data, string contentType, string accept)
        {
            HttpWebRequest req = (HttpWebRequest) WebRequest.Create(url);
            req.Method = "POST";
            req.ContentType = contentType;
            // ContentLength must be set before the request stream is opened.
            req.ContentLength = data.Length;
            req.Accept = accept;

            var stream = req.GetRequestStream();
            stream.Write(data, 0, data.Length);
            stream.Close();

            // Get response stream and map to byte array
            var responseStream = ((HttpWebResponse) req.GetResponse()).GetResponseStream();
            var ms = ToByteArray(responseStream);
            responseStream?.Close();

            return ms;
        }

        /// <summary>
        /// Validates the OCSP response and checks the revocation status
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        private static int VerifyResponse(byte[] response)
        {
            /*
                enum {
                  successful           (0),  --Response has valid confirmations
                  malformedRequest     (1),  --Illegal confirmation request
                  internalError        (2),  --Internal error in issuer
                  tryLater             (3),  --Try again later
                                             --(4) is not used
                  sigRequired          (5),  --Must sign the request
                  unauthorized         (6)   --Request unauthorized
                }
             */
            OcspResp oresp = new OcspResp(response);
            // Any status other than Successful throws, which triggers the retry in ValidateOcsp.
            if (oresp.Status == OcspRespStatus.Successful)
            {
                //Certificate Status Types
                //https://docs.microsoft.com/en-us/windows/win32/seccrypto/certificate-status-types
                //Not revoked and valid: 0
                //Revoked. If the certificate is revoked the RevocationStatus(1) object must contain the following revocation information: revocation reason, time of revocation, and invalidity date (optional): 1
                //Unknown, although this is a valid response: 2 (trusted responders MUST always return the revocation status for the certificate they validate)
                BasicOcspResp brep = (BasicOcspResp)oresp.GetResponseObject();
                // Indexing happens before the length check, so an empty Responses array throws
                // here; VerifyResponseOrigin rejects that case first.
                SingleResp sresp = brep.Responses[0];
                // A reply whose next update time has passed is no longer current.
                if (sresp.NextUpdate != null && sresp.NextUpdate.Value < DateTime.UtcNow)
                {
                    throw new Exception("OCSP response is no longer current.");
                }
                // When more than one single response comes back, the result falls through to -1.
                if (brep.Responses.Length == 1)
                {
                    object certStatus = sresp.GetCertStatus();
                    // BouncyCastle reports a good status as null, so null counts as good.
                    if (certStatus == null || certStatus == CertificateStatus.Good)
                    {
                        return 0; //good status
                    }
                    else if (certStatus is RevokedStatus)
                    {
                        return 1; //revoked status
                    }
                    else if (certStatus is UnknownStatus)
                    {
                        return 2; //unknown status
                    }
                }
            }

            else
            {
                throw new Exception("Unknow status '" + oresp.Status + "'.");
            }

            return -1;
        }

        /// <summary>
        /// Checks that a successful OCSP response is signed by the issuer or a responder it has authorized,
        /// and that it concerns the requested certificate
        /// </summary>
        /// <param name="response"></param>
        /// <param name="cert"></param>
        /// <param name="cacert"></param>
        private static void VerifyResponseOrigin(byte[] response, X509Certificate cert, X509Certificate cacert)
        {
            OcspResp oresp = new OcspResp(response);
            // Unsuccessful replies carry no signed body, so they are passed on to VerifyResponse,
            // which throws for them.
            if (oresp.Status != OcspRespStatus.Successful)
            {
                return;
            }

            BasicOcspResp brep = (BasicOcspResp)oresp.GetResponseObject();
            // Throws instead of returning, so that the retry policy handles a bad signature.
            if (!IsSignedByAuthorizedResponder(brep, cacert))
            {
                throw new Exception("OCSP response signature could not be verified.");
            }

            // Rebuilds the ID the same way CreateOCSPPackage does (SHA-1 OID, issuer and serial),
            // so that Equals compares the issuer name and key hashes together with the serial.
            CertificateID id = new CertificateID("1.3.14.3.2.26", cacert, cert.SerialNumber);
            if (brep.Responses.Length == 0 || !brep.Responses[0].GetCertID().Equals(id))
            {
                throw new Exception("OCSP response does not match the requested certificate.");
            }
        }

        private static bool IsSignedByAuthorizedResponder(BasicOcspResp brep, X509Certificate cacert)
        {
            // First case: the issuer signed the response directly.
            if (brep.Verify(cacert.GetPublicKey()))
            {
                return true;
            }

            // Second case: a delegated responder whose certificate was issued by the issuer, is
            // valid now and carries the OCSP-signing EKU.
            foreach (X509Certificate responder in brep.GetCerts() ?? new X509Certificate[0])
            {
                try
                {
                    // Throws when the responder was not signed by the issuer key; the catch below
                    // moves on to the next one.
                    responder.Verify(cacert.GetPublicKey());
                    var eku = responder.GetExtendedKeyUsage();
                    if (responder.IsValidNow
                        && eku != null
                        && eku.Cast<object>().Any(o => o.ToString() == KeyPurposeID.IdKPOcspSigning.Id)
                        && brep.Verify(responder.GetPublicKey()))
                    {
                        return true;
                    }
                }
                catch (Exception)
                {
                    // responder certificate not issued by the issuer; try the next one
                }
            }

            return false;
        }

        /// <summary>
        /// Creates the X509 Ocsp Package
        /// </summary>
        /// <param name="cert"></param>
        /// <param name="cacert"></param>
        /// <returns></returns>
        private static byte[] CreateOCSPPackage(X509Certificate cert, X509Certificate cacert)
        {
            // setup the ocsp generator
            OcspReqGenerator gen = new OcspReqGenerator();
            // Uses the SHA-1 OID for the issuer name and key hashes; it must match the ID built in
            // VerifyResponseOrigin.
            CertificateID id = new CertificateID("1.3.14.3.2.26", cacert, cert.SerialNumber);
            gen.AddRequest(id);

            // add the extension
            gen.SetRequestExtensions(CreateExtension());

            // generate the end result
            var result = gen.Generate().GetEncoded();
            return result;
        }

        private static Org.BouncyCastle.Asn1.X509.X509Extensions CreateExtension()
        {
            IDictionary<DerObjectIdentifier, X509Extension> extensions = new System.Collections.Generic.Dictionary<DerObjectIdentifier, X509Extension>();
            // The nonce is the current tick count, so it differs between the two attempts. Nothing
            // here compares it with the nonce in the response.
            Org.BouncyCastle.Math.BigInteger nonce_value = BigInteger.ValueOf(DateTime.Now.Ticks);
            X509Extension nonce = new X509Extension(false, new DerOctetString(nonce_value.ToByteArray()));
            extensions.Add(OcspObjectIdentifiers.PkixOcspNonce, nonce);
            Org.BouncyCastle.Asn1.X509.X509Extensions extions = new Org.BouncyCastle.Asn1.X509.X509Extensions(extensions);
            return extions;
        }
    }
}
