// Stand-in for the Chilkat library's Crypt2 class (Chilkat is not served), written from the
// project's callers (002 CryptoService): password AES, hashes, and encryption of a string to a
// certificate (CMS enveloped data), over System.Security.Cryptography(.Pkcs).
// No values written by an installation of the real library exist here: the key derivation and the
// default IV below only have to agree with themselves.
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Chilkat
{
    public class Crypt2
    {
        private byte[] iv = new byte[16];
        private X509Certificate2 encryptCert;
        private X509Certificate2 decryptCert;

        public string LastErrorText { get; private set; } = "";

        /// <summary>"aes" (password AES) or "pki" (enveloped to the certificates of SetEncryptCert / SetDecryptCert).</summary>
        public string CryptAlgorithm { get; set; } = "aes";

        /// <summary>"cbc" is the one mode used.</summary>
        public string CipherMode { get; set; } = "cbc";

        /// <summary>0 = PKCS#7 padding, the one scheme used.</summary>
        public int PaddingScheme { get; set; }

        /// <summary>AES key length in bits (128, 192 or 256).</summary>
        public int KeyLength { get; set; } = 256;

        /// <summary>How binary output is written and input read: "base64" or "hex".</summary>
        public string EncodingMode { get; set; } = "base64";

        /// <summary>Character set of the strings that are encrypted, decrypted and hashed.</summary>
        public string Charset { get; set; } = "utf-8";

        /// <summary>"sha1", "sha256", "sha384" or "sha512".</summary>
        public string HashAlgorithm { get; set; } = "sha1";

        public byte[] SecretKey { get; set; }

        /// <summary>A key of KeyLength bits from the password: the leading bytes of its SHA-256 hash (Charset bytes).</summary>
        public byte[] GenerateSecretKey(string password)
        {
            var hash = SHA256.HashData(Encoding.GetEncoding(Charset).GetBytes(password ?? ""));
            return hash.AsSpan(0, Math.Min(hash.Length, KeyLength / 8)).ToArray();
        }

        /// <summary>A random IV; until one is set, the IV is 16 zero bytes.</summary>
        public void RandomizeIV() => iv = RandomNumberGenerator.GetBytes(16);

        public string GetEncodedIV(string encoding) => Encode(iv, encoding);

        public void SetEncodedIV(string encodedIv, string encoding) => iv = Decode(encodedIv, encoding);

        public bool SetEncryptCert(Cert cert)
        {
            encryptCert = cert?.X509;
            LastErrorText = encryptCert == null ? "SetEncryptCert: no certificate" : "";
            return encryptCert != null;
        }

        /// <summary>The certificate whose private key decrypts; the key is needed only when decrypting.</summary>
        public bool SetDecryptCert(Cert cert)
        {
            decryptCert = cert?.X509;
            LastErrorText = decryptCert == null ? "SetDecryptCert: no certificate" : "";
            return decryptCert != null;
        }

        /// <summary>Encrypts the string's Charset bytes; returns them encoded by EncodingMode, or null on failure.</summary>
        public string EncryptStringENC(string text)
        {
            try
            {
                var data = Encoding.GetEncoding(Charset).GetBytes(text);
                if (IsPki)
                {
                    var envelope = new EnvelopedCms(new ContentInfo(data));
                    envelope.Encrypt(new CmsRecipient(SubjectIdentifierType.IssuerAndSerialNumber, encryptCert ?? throw new CryptographicException("no encryption certificate is set")));
                    return Encode(envelope.Encode(), EncodingMode);
                }
                using (var aes = CreateAes())
                {
                    return Encode(aes.EncryptCbc(data, iv, PaddingMode.PKCS7), EncodingMode);
                }
            }
            catch (Exception ex)
            {
                LastErrorText = "EncryptStringENC: " + ex.Message;
                return null;
            }
        }

        /// <summary>Decrypts data encoded by EncodingMode into a string (Charset); null on failure.</summary>
        public string DecryptStringENC(string encoded)
        {
            try
            {
                var data = Decode(encoded, EncodingMode);
                byte[] clear;
                if (IsPki)
                {
                    var envelope = new EnvelopedCms();
                    envelope.Decode(data);
                    envelope.Decrypt(new X509Certificate2Collection(decryptCert ?? throw new CryptographicException("no decryption certificate is set")));
                    clear = envelope.ContentInfo.Content;
                }
                else
                {
                    using (var aes = CreateAes())
                    {
                        clear = aes.DecryptCbc(data, iv, PaddingMode.PKCS7);
                    }
                }
                return Encoding.GetEncoding(Charset).GetString(clear);
            }
            catch (Exception ex)
            {
                LastErrorText = "DecryptStringENC: " + ex.Message;
                return null;
            }
        }

        /// <summary>The HashAlgorithm hash of the string's Charset bytes, encoded by EncodingMode; null on failure.</summary>
        public string HashStringENC(string text)
        {
            try
            {
                var data = Encoding.GetEncoding(Charset).GetBytes(text);
                byte[] hash;
                switch (HashAlgorithm.ToLowerInvariant())
                {
                    case "sha1": hash = SHA1.HashData(data); break;
                    case "sha256": hash = SHA256.HashData(data); break;
                    case "sha384": hash = SHA384.HashData(data); break;
                    case "sha512": hash = SHA512.HashData(data); break;
                    default: throw new CryptographicException("unsupported hash algorithm " + HashAlgorithm);
                }
                return Encode(hash, EncodingMode);
            }
            catch (Exception ex)
            {
                LastErrorText = "HashStringENC: " + ex.Message;
                return null;
            }
        }

        private bool IsPki => string.Equals(CryptAlgorithm, "pki", StringComparison.OrdinalIgnoreCase);

        private Aes CreateAes()
        {
            if (!string.Equals(CryptAlgorithm, "aes", StringComparison.OrdinalIgnoreCase) || !string.Equals(CipherMode, "cbc", StringComparison.OrdinalIgnoreCase) || PaddingScheme != 0)
            {
                throw new CryptographicException($"unsupported algorithm {CryptAlgorithm}/{CipherMode}/padding {PaddingScheme}");
            }
            if (SecretKey == null || SecretKey.Length * 8 != KeyLength)
            {
                throw new CryptographicException($"the secret key must have KeyLength ({KeyLength}) bits");
            }
            var aes = Aes.Create();
            aes.Key = SecretKey;
            return aes;
        }

        private static string Encode(byte[] data, string encoding) =>
            string.Equals(encoding, "hex", StringComparison.OrdinalIgnoreCase) ? Convert.ToHexString(data) : Convert.ToBase64String(data);

        private static byte[] Decode(string data, string encoding) =>
            string.Equals(encoding, "hex", StringComparison.OrdinalIgnoreCase) ? Convert.FromHexString(data) : Convert.FromBase64String(data);
    }
}
