// Stand-in for the Chilkat library's Mime class (Chilkat is not served), written from the project's
// callers (002 ChilkatExtensions/CertificateService, 006 Mail/RawMime): one MIME entity (a whole
// message or one of its parts) over MimeKit's MimeEntity, with the signer certificates of S/MIME
// signatures and the known recipient certificates of S/MIME encryption found in it; an encrypted
// part is decrypted with the key of such a certificate and the signatures inside it are read too.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using MimeKit;
using MimeKit.Cryptography;

namespace Chilkat
{
    public class Mime : IDisposable
    {
        private MimeEntity entity;
        private List<Cert> signerCerts;
        private List<Cert> encryptCerts;

        public string LastErrorText { get; private set; } = "";

        public bool LoadMime(string mimeText)
        {
            try
            {
                using (var stream = new MemoryStream(TextToBytes(mimeText)))
                {
                    entity = MimeEntity.Load(stream);
                }
                signerCerts = encryptCerts = null;
                LastErrorText = "";
                return true;
            }
            catch (Exception ex)
            {
                LastErrorText = "LoadMime: " + ex.Message;
                return false;
            }
        }

        public byte[] GetMimeBytes()
        {
            using (var stream = new MemoryStream())
            {
                entity.WriteTo(stream);
                return stream.ToArray();
            }
        }

        public string GetMime() => BytesToText(GetMimeBytes());

        /// <summary>The value of the first header of that name, or null when there is none.</summary>
        public string GetHeaderField(string name) => entity.Headers[name];

        /// <summary>Replaces the first header of that name, or adds it.</summary>
        public bool SetHeaderField(string name, string value)
        {
            entity.Headers[name] = value;
            return true;
        }

        public bool AddHeaderField(string name, string value)
        {
            entity.Headers.Add(name, value);
            return true;
        }

        /// <summary>Removes the first header of that name, or every one when <paramref name="all"/>.</summary>
        public void RemoveHeaderField(string name, bool all)
        {
            if (all)
            {
                entity.Headers.RemoveAll(name);
            }
            else
            {
                entity.Headers.Remove(name);
            }
        }

        /// <summary>The media type, e.g. "text/calendar".</summary>
        public string ContentType => entity.ContentType.MimeType;

        public int NumParts => (entity as Multipart)?.Count ?? 0;

        /// <summary>The part at that index of a multipart entity (the same part, not a copy).</summary>
        public Mime GetPart(int index) => new Mime { entity = ((Multipart)entity)[index] };

        public int NumSignerCerts => ReadSecurity().signers.Count;

        public Cert GetSignerCert(int index) => ReadSecurity().signers[index];

        public int NumEncryptCerts => ReadSecurity().recipients.Count;

        public Cert GetEncryptCert(int index) => ReadSecurity().recipients[index];

        public void ClearEncryptCerts()
        {
            ReadSecurity();
            encryptCerts.Clear();
        }

        public void Dispose()
        {
            signerCerts = encryptCerts = null;
            entity = null;
        }

        /// <summary>
        /// Signers: the certificate of every signature of a multipart/signed or pkcs7-mime signed-data
        /// entity in this one, with SignatureVerified telling whether the signature over the content
        /// verified (MimeKit S/MIME). Recipients: for a pkcs7-mime enveloped-data entity, the
        /// certificate in the current user's store that its recipient infos name and whose key
        /// decrypts it; the decrypted content is read the same way. An enveloped-data entity that no
        /// certificate in the store decrypts leaves its reason in LastErrorText.
        /// </summary>
        private (List<Cert> signers, List<Cert> recipients) ReadSecurity()
        {
            if (signerCerts == null)
            {
                signerCerts = new List<Cert>();
                encryptCerts = new List<Cert>();
                try
                {
                    using (var context = new TemporarySecureMimeContext())
                    {
                        ReadSecurity(entity, context);
                    }
                }
                catch (Exception ex)
                {
                    LastErrorText = "S/MIME: " + ex.Message;
                }
            }
            return (signerCerts, encryptCerts);
        }

        private void ReadSecurity(MimeEntity root, SecureMimeContext context)
        {
            foreach (var part in Entities(root))
            {
                DigitalSignatureCollection signatures = null;
                if (part is MultipartSigned signed)
                {
                    signatures = signed.Verify(context);
                }
                else if (part is ApplicationPkcs7Mime pkcs7 && pkcs7.SecureMimeType == SecureMimeType.SignedData)
                {
                    signatures = pkcs7.Verify(context, out _);
                }
                else if (part is ApplicationPkcs7Mime enveloped && enveloped.SecureMimeType == SecureMimeType.EnvelopedData)
                {
                    ReadSecurity(Decrypt(enveloped), context);
                }
                foreach (var signature in signatures ?? Enumerable.Empty<IDigitalSignature>())
                {
                    if (signature.SignerCertificate is SecureMimeDigitalCertificate signer)
                    {
                        var cert = new Cert();
                        cert.LoadFromBinary(signer.Certificate.GetEncoded());
                        cert.SignatureVerified = Verified(signature);
                        signerCerts.Add(cert);
                    }
                }
            }
        }

        private static bool Verified(IDigitalSignature signature)
        {
            try
            {
                return signature is SecureMimeDigitalSignature smime ? smime.Verify(true) : signature.Verify();
            }
            catch (DigitalSignatureVerifyException)
            {
                return false;
            }
        }

        /// <summary>
        /// The content of the enveloped-data entity, decrypted with the key of the first certificate
        /// in the store that its recipient infos name and that can decrypt it; that certificate is
        /// added to the recipients.
        /// </summary>
        private MimeEntity Decrypt(ApplicationPkcs7Mime enveloped)
        {
            var envelope = new EnvelopedCms();
            using (var content = new MemoryStream())
            {
                enveloped.Content.DecodeTo(content);
                envelope.Decode(content.ToArray());
            }
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadOnly);
                foreach (var recipient in envelope.RecipientInfos)
                {
                    var id = recipient.RecipientIdentifier;
                    var found = id.Value is X509IssuerSerial issuerSerial
                        ? store.Certificates.Find(X509FindType.FindBySerialNumber, issuerSerial.SerialNumber, false).Where(c => c.Issuer == issuerSerial.IssuerName)
                        : id.Value is string keyId ? store.Certificates.Find(X509FindType.FindBySubjectKeyIdentifier, keyId, false) : Enumerable.Empty<X509Certificate2>();
                    foreach (var x509 in found.Where(c => c.HasPrivateKey))
                    {
                        try
                        {
                            envelope.Decrypt(recipient, new X509Certificate2Collection(x509));
                        }
                        catch (CryptographicException)
                        {
                            continue;
                        }
                        encryptCerts.Add(new Cert().Load(x509));
                        return MimeEntity.Load(new MemoryStream(envelope.ContentInfo.Content));
                    }
                }
            }
            throw new CryptographicException("The encrypted part can't be decrypted: no certificate in the store with its private key is one of its recipients");
        }

        private static IEnumerable<MimeEntity> Entities(MimeEntity root)
        {
            yield return root;
            if (root is Multipart multipart)
            {
                foreach (var child in multipart.SelectMany(Entities))
                {
                    yield return child;
                }
            }
        }

        /// <summary>
        /// MIME text as a string holds one byte per character (ISO-8859-1), so that bytes read from a
        /// string written by GetMime are the same bytes. A string with characters beyond that range
        /// (text typed, not written by GetMime) is taken as UTF-8.
        /// </summary>
        internal static byte[] TextToBytes(string text) =>
            text.Any(c => c > '\u00ff') ? Encoding.UTF8.GetBytes(text) : Encoding.Latin1.GetBytes(text);

        internal static string BytesToText(byte[] bytes) => Encoding.Latin1.GetString(bytes);
    }
}
