using System;
using System.Security.Cryptography.X509Certificates;
using Chilkat;
using DorneNia.Container;
using DorneNia.Extensions;
using SyraVan.ChilkatUtil;
using SyraVan.Certificates;

namespace SyraVan.Crypto
{
    /// <summary>
    /// Security tools with Chilkat vrapper
    /// </summary>
    [Service(typeof(ICryptoService))]
    public class CryptoService : ICryptoService
    {
        private readonly ICertificateService certificateService;

        public CryptoService(ICertificateService certificateService)
        {
            this.certificateService = certificateService;
        }

        /// <summary>
        /// Encrypt with AES CBC
        /// </summary>
        /// <param name="clearData"></param>
        /// <param name="password"></param>
        /// <param name="keyLength"></param>
        /// <param name="useIv"></param>
        /// <returns></returns>
        public string Encrypt(string clearData, string password, int keyLength = 128, bool useIv = true)
        {
            return EncryptWithPassword(clearData, password, keyLength, useIv);
        }

        /// <summary>
        /// Encrypt with AES CBC as base 64 string
        /// </summary>
        /// <param name="clearData"></param>
        /// <param name="password"></param>
        /// <param name="keyLength"></param>
        /// <param name="useIv"></param>
        /// <returns></returns>
        public static string EncryptWithPassword(string clearData, string password, int keyLength = 128, bool useIv = true)
        {
            var crypt = CreateCryptoModelWithAesKey(password, keyLength);
            string initVector = null;
            if (useIv)
            {
                crypt.RandomizeIV();
                initVector = crypt.GetEncodedIV("base64");
            }

            // encrypted data
            var encodedAndEncryptedData = crypt.EncryptStringENC(clearData);
            if (encodedAndEncryptedData == null)
            {
                throw new Exception("Encrypt failed: " + crypt.LastErrorText);
            }

            return useIv ? initVector + "#IV#" + encodedAndEncryptedData : encodedAndEncryptedData;
        }

        /// <summary>
        /// Encrypt with AES CBC as hex string (IV|encrypted data)
        /// </summary>
        /// <param name="clearData"></param>
        /// <param name="password"></param>
        /// <param name="keyLength"></param>
        /// <returns></returns>
        public static string EncryptAsHexWithPassword(string clearData, string password, int keyLength = 256)
        {
            var crypt = CreateCryptoModelWithAesKey(password, keyLength, "hex");

            crypt.RandomizeIV();
            var initVector = crypt.GetEncodedIV("hex");

            // encrypted data
            var encryptedData = crypt.EncryptStringENC(clearData);
            if (encryptedData == null)
            {
                throw new Exception("Encrypt failed: " + crypt.LastErrorText);
            }

            return initVector + encryptedData;
        }

        /// <summary>
        /// Decrypt with AES CBC as base 64
        /// </summary>
        /// <param name="encryptedData"></param>
        /// <param name="password"></param>
        /// <param name="keyLength"></param>
        /// <returns></returns>
        public string Decrypt(string encryptedData, string password, int keyLength = 128)
        {
            return DecryptWithPassword(encryptedData, password, keyLength);
        }

        /// <summary>
        /// Decrypt with AES CBC as base 64
        /// </summary>
        /// <param name="encryptedData"></param>
        /// <param name="password"></param>
        /// <param name="keyLength"></param>
        /// <returns></returns>
        public static string DecryptWithPassword(string encryptedData, string password, int keyLength = 128)
        {
            // Use iv if prefixed with IV
            var encodedAndEncryptedData = encryptedData;
            var crypt = CreateCryptoModelWithAesKey(password, keyLength);
            if (encryptedData.IsAesEncryptedWithIv())
            {
                var splittedData = encryptedData.Split(new[] { "#IV#", "#IV#".ToLower() }, StringSplitOptions.RemoveEmptyEntries);
                if (splittedData.Length != 2)
                {
                    throw new Exception("Unable to decrypt decrypt as it was not possible to split to IV and encrypted data ");
                }

                encodedAndEncryptedData = splittedData[1];
                crypt.SetEncodedIV(splittedData[0], "base64");
            }

            // decrypted data
            var clearData = crypt.DecryptStringENC(encodedAndEncryptedData);
            if (clearData == null)
            {
                throw new Exception("Decrypt failed: " + crypt.LastErrorText);
            }

            return clearData;
        }

        /// <summary>
        /// Decrypt with AES CBC as hex string with prepended IV
        /// </summary>
        /// <param name="encryptedData"></param>
        /// <param name="password"></param>
        /// <param name="keyLength"></param>
        /// <returns></returns>
        public static string DecryptHexWithPassword(string encryptedData, string password, int keyLength = 256)
        {
            var crypt = CreateCryptoModelWithAesKey(password, keyLength, "hex");
            if (encryptedData.Length < 64)
            {
                throw new Exception("The encrypted Hex string is to small to contain an IV and and encrypted string: " + encryptedData.Length);
            }

            var encryptedDataTrimmed = encryptedData.TrimmSpecialCharacters();
            var encodedAndEncryptedData = encryptedDataTrimmed.Substring(32);
            crypt.SetEncodedIV(encryptedDataTrimmed.Substring(0, 32), "hex");

            // decrypted data
            var clearData = crypt.DecryptStringENC(encodedAndEncryptedData);
            if (clearData == null)
            {
                throw new Exception("Decrypt failed: " + crypt.LastErrorText);
            }

            return clearData;
        }

        /// <summary>
        /// Create SHA1 Hash
        /// </summary>
        /// <param name="dataToHash"></param>
        /// <param name="hashAlgorithm"></param>
        /// <returns></returns>
        public string Hash(string dataToHash, HashAlgorithm hashAlgorithm = HashAlgorithm.Sha1)
        {
            var crypt = CreateCryptoModel();
            crypt.HashAlgorithm = hashAlgorithm.ToString().ToLower();
            var hashValue = crypt.HashStringENC(dataToHash);

            if (hashValue == null)
            {
                throw new Exception("Hash data failed: " + crypt.LastErrorText);
            }

            return hashValue;
        }

        public static string HashForBasicAuth(string dataToHash)
        {
            return new CryptoService(null).Hash(dataToHash, HashAlgorithm.Sha256);
        }

        /// <summary>
        /// Encrypt using an envelope using the public key of a valid certificate.
        ///
        /// This method is used to encrypt the password for websitecrawler, so it is
        /// impossible to retrieve the password using simple methods. In order to
        /// retrieve the encrypted password again the same method will be used with
        /// the private key.
        /// </summary>
        /// <param name="cert"> </param>
        /// <param name="password"></param>
        /// <returns></returns>
        public string CertEncryptPassword(ICertificate cert, string password)
        {
            var crypt = CreateCryptoModelWithCertificate(cert);
            var encText = crypt.EncryptStringENC(password);
            if (encText == null)
            {
                throw new Exception("Cert encryption failed: " + crypt.LastErrorText);
            }

            return encText;
        }

        /// <summary>
        /// Encrypt using an envelope using the public key of a valid certificate.
        ///
        /// This method is used to encrypt the password for websitecrawler, so it is
        /// impossible to retrieve the password using simple methods. In order to
        /// retrieve the encrypted password again the same method will be used with
        /// the private key.
        /// </summary>
        /// <param name="rfc822nameOrThumbprint"> </param>
        /// <param name="password"></param>
        /// <returns></returns>
        public string CertEncryptPassword(string rfc822nameOrThumbprint, string password)
        {
            var crypt = CreateCryptoModelWithCertificate(rfc822nameOrThumbprint);
            var encText = crypt.EncryptStringENC(password);
            if (encText == null)
            {
                throw new Exception("Cert encryption failed: " + crypt.LastErrorText);
            }

            return encText;
        }

        /// <summary>
        /// Decrypt using an envelope using the private key of a valid certificate.
        /// </summary>
        /// <param name="cert"> </param>
        /// <param name="encPassword"></param>
        /// <returns></returns>
        public string CertDecryptPassword(ICertificate cert, string encPassword)
        {
            var crypt = CreateCryptoModelWithCertificate(cert);
            var clearText = crypt.DecryptStringENC(encPassword);
            if (clearText == null)
            {
                throw new Exception("Cert decryption failed: " + crypt.LastErrorText);
            }

            return clearText;
        }

        /// <summary>
        /// Decrypt using an envelope using the private key of a valid certificate.
        /// </summary>
        /// <param name="rfc822nameOrThumbprint"> </param>
        /// <param name="encPassword"></param>
        /// <returns></returns>
        public string CertDecryptPassword(string rfc822nameOrThumbprint, string encPassword)
        {
            var crypt = CreateCryptoModelWithCertificate(rfc822nameOrThumbprint);
            var clearText = crypt.DecryptStringENC(encPassword);
            if (clearText == null)
            {
                throw new Exception("Cert decryption failed: " + crypt.LastErrorText);
            }

            return clearText;
        }

        /// <summary>
        /// Creates a crypto context for and AES based encryption
        /// </summary>
        /// <param name="password"></param>
        /// <param name="keyLength"></param>
        /// <param name="encodingMode"></param>
        /// <returns></returns>
        private static Crypt2 CreateCryptoModelWithAesKey(string password, int keyLength = 128, string encodingMode = "base64")
        {
            var crypt = CreateCryptoModel();
            crypt.CryptAlgorithm = "aes";
            crypt.EncodingMode = encodingMode;
            crypt.CipherMode = "cbc";
            crypt.PaddingScheme = 0;
            crypt.KeyLength = keyLength;
            crypt.SecretKey = crypt.GenerateSecretKey(password);

            return crypt;
        }

        /// <summary>
        /// Creates a crypto context for PKI (RSA) based encryption
        /// </summary>
        /// <param name="rfc822nameOrThumbprint"></param>
        /// <returns></returns>
        private Crypt2 CreateCryptoModelWithCertificate(string rfc822nameOrThumbprint)
        {
            var certificate = rfc822nameOrThumbprint.Contains("@")
                ? certificateService.SingleCertLookupInOutlookStore(rfc822nameOrThumbprint, true)
                : certificateService.FindCertificateFromThumbprint(rfc822nameOrThumbprint, true, false, true);
            return CreateCryptoModelWithCertificate(certificate);
        }

        /// <summary>
        /// Creates a crypto context for PKI (RSA) based encryption
        /// </summary>
        /// <param name="cert"></param>
        /// <returns></returns>
        private Crypt2 CreateCryptoModelWithCertificate(ICertificate cert)
        {
            var crypt = CreateCryptoModel();
            crypt.CryptAlgorithm = "PKI";
            crypt.EncodingMode = "base64";
            crypt.Charset = "iso-8859-1";

            var ok = crypt.SetEncryptCert(cert.Cert);
            if (!ok)
            {
                throw new Exception("Unable to use the certificate for encryption in Chilkat: " + crypt.LastErrorText);
            }

            ok = crypt.SetDecryptCert(cert.Cert);
            if (!ok)
            {
                throw new Exception("Unable to use the certificate for decryption in Chilkat: " + crypt.LastErrorText);
            }

            return crypt;
        }

        /// <summary>
        /// Creates a crypt model
        /// </summary>
        /// <returns></returns>
        private static Crypt2 CreateCryptoModel()
        {
            ChilkatUtility.UnlockChilkat();
            return new Crypt2();
        }

        /// <summary>
        /// Create hex string
        /// </summary>
        /// <param name="ba"></param>
        /// <returns></returns>
        private static string ByteArrayToHexString(byte[] ba)
        {
            return BitConverter.ToString(ba).Replace("-", "");
        }

        /// <summary>
        /// Hex string to byte
        /// </summary>
        /// <param name="hex"></param>
        /// <returns></returns>
        private static byte[] HexStringToByteArray(string hex)
        {
            var numberChars = hex.Length;
            var bytes = new byte[numberChars / 2];
            for (var i = 0; i < numberChars; i += 2)
            {
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            }

            return bytes;
        }
    }
}
