using SyraVan.Crypto;
using LorveTix.Entities;

namespace LorveTix.Services
{
    /// <summary>
    /// Keeps the mail-account password of a stored mailbox in its AuthorizationData, encrypted
    /// with the root password (AES 256 with IV, as the secure system parameters).
    /// </summary>
    public static class MailBoxAuthorizationData
    {
        /// <summary>
        /// A null or empty password clears the stored one (a mailbox cloned from the template gets
        /// no password of its own).
        /// </summary>
        public static void UpdateAuthorizationData(ICryptoService crypto, string rootPassword, string plainPassword, MailBox mailBox)
        {
            mailBox.AuthorizationData = string.IsNullOrEmpty(plainPassword) ? null : crypto.Encrypt(plainPassword, rootPassword, 256, true);
        }

        /// <summary>
        /// Returns the plain mail-account password, or null when none is stored.
        /// </summary>
        public static string GetAuthorizationData(ICryptoService crypto, string rootPassword, MailBox mailBox)
        {
            return string.IsNullOrEmpty(mailBox.AuthorizationData) ? null : crypto.Decrypt(mailBox.AuthorizationData, rootPassword, 256);
        }
    }
}
