/*
 * Lists the hash algorithms for ICryptoService.Hash, whose default is Sha1.
 */
namespace SyraVan.Crypto
{
    public enum HashAlgorithm
    {
        Sha1,
        Sha256,
        Sha384,
        Sha512
    }
}
