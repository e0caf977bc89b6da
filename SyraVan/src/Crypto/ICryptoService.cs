using SyraVan.Certificates;

namespace SyraVan.Crypto
{
    public interface ICryptoService
    {
        /// <summary>
        /// Encrypt and Decrypt must be called with the same keyLength for a round trip to work.
        /// </summary>
        string Encrypt(string clearData, string password, int keyLength = 128, bool useIv = true);
        string Decrypt(string encryptedData, string password, int keyLength = 128);
        /// <summary>
        /// Compute hash over data. Supports hashing of strings and files. Default is SHA1.
        /// </summary>
        /// <param name="dataToHash">Stream or filename</param>
        /// <param name="hashAlgorithm"></param>
        /// <returns>Base64 encoded string of the hash.</returns>
        string Hash(string dataToHash, HashAlgorithm hashAlgorithm = HashAlgorithm.Sha1);
        /// <summary>
        /// Takes either an e-mail address or a thumbprint to pick the certificate.
        /// </summary>
        string CertEncryptPassword(string rfc822nameOrThumbprint, string password);
        string CertDecryptPassword(string rfc822nameOrThumbprint, string encPassword);
        string CertEncryptPassword(ICertificate certificate, string password);
        string CertDecryptPassword(ICertificate certificate, string encPassword);
    }
}
