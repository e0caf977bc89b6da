using DorneNia.Container;
using SyraVan.Crypto;
using LorveTix.Entities;
using LorveTix.Repositories;
using DorneNia.EnumTypes;

namespace LorveTix.Services
{
    /// <summary>
    /// Registered through the Service attribute, so the container hands this class out wherever
    /// IRootPassword is requested.
    /// </summary>
    [Service(typeof (IRootPassword))]
    public class RootPassword : IRootPassword
    {
        /// <summary>
        /// Static, so the cached plain password is shared by every instance and lives for the whole
        /// process. It is only filled by GetPassword or SetPassword and never cleared here.
        /// </summary>
        private static string rootPassword;
        private readonly ICryptoService crypto;
        private readonly ISystemParameterRepository systemParameterRepository;

        public RootPassword(ICryptoService crypto, ISystemParameterRepository systemParameterRepository)
        {
            this.crypto = crypto;
            this.systemParameterRepository = systemParameterRepository;
        }
        /// <summary>
        /// Returns true if root password has been defined - otherwise false. 
        /// </summary>
        /// <returns>Returns true if root password has been defined - otherwise false</returns>
        public bool HasPassword()
        {
            var cryptedPassword = systemParameterRepository.GetById(SystemParameterType.RootPassword, "default");
            var certId = systemParameterRepository.GetById(SystemParameterType.IxnebexAccessRfc822NameOrThumbprint, "default");
            // Both the encrypted password and the certificate identifier must exist and be
            // non-empty; either one alone cannot yield a usable password.
            return cryptedPassword != null && certId != null && !string.IsNullOrEmpty(cryptedPassword.Value) && !string.IsNullOrEmpty(certId.Value);
        }
        /// <summary>
        /// Returns the decrypted value of the parameter with type SystemParameterType.RootPassword
        /// </summary>
        public string GetPassword()
        {
            // We cache the root password in memory. This is done because encryption or decryption of root password is a slow operation.
            if (!string.IsNullOrEmpty(rootPassword))
            {
                // This is locally cached.
                return rootPassword;
            }
            // Here we fetch the encrypted root password from the database.
            var cryptedPassword = systemParameterRepository.GetById(SystemParameterType.RootPassword, "default").Value;
            // Both lookups read Value directly, so a missing parameter throws instead of returning
            // null. Call HasPassword first.
            var certId = systemParameterRepository.GetById(SystemParameterType.IxnebexAccessRfc822NameOrThumbprint, "default").Value;
            // Then the certificate id is used to decrypt the root password. The crypted password from the database is the second parameter.
            rootPassword = crypto.CertDecryptPassword(certId, cryptedPassword);
            // Later calls return this cached value without reading the database again, so changes
            // made to the stored parameters elsewhere are not seen.
            return rootPassword;
        }
        /// <summary>
        /// Saves the password in the SystemParameterRepostory
        /// </summary>
        /// <param name="password"></param>
        /// <param name="ixnebexAccessRfc822NameOrThumbprint"></param>
        public void SetPassword(string password, string ixnebexAccessRfc822NameOrThumbprint)
        {
            // Saves the password with parameter type SystemParameterType.RootPassword
            // The password is encrypted with the certificate that is specified.
            var rootPasswordParameter = systemParameterRepository.GetById(SystemParameterType.RootPassword, "default");
            // On the first save the row does not exist yet. It is created under the "default"
            // customer and then filled in below.
            if (rootPasswordParameter == null)
            {
                rootPasswordParameter = new SystemParameter
                {
                    ParameterType = SystemParameterType.RootPassword,
                    Customer = "default",
                };
                systemParameterRepository.Insert(rootPasswordParameter);
            }
            // The value is encrypted with the certificate given to this call, not with the one
            // already stored. The certificate parameter is then updated to match.
            rootPasswordParameter.Value = crypto.CertEncryptPassword(ixnebexAccessRfc822NameOrThumbprint, password);
            var ixnebexAccessRfc822NameOrThumbprintParameters = systemParameterRepository.GetById(SystemParameterType.IxnebexAccessRfc822NameOrThumbprint, "default");
            if (ixnebexAccessRfc822NameOrThumbprintParameters == null)
            {
                ixnebexAccessRfc822NameOrThumbprintParameters = new SystemParameter
                {
                    ParameterType = SystemParameterType.IxnebexAccessRfc822NameOrThumbprint,
                    Customer = "default",
                };
                systemParameterRepository.Insert(ixnebexAccessRfc822NameOrThumbprintParameters);
            }

            // Nothing is saved here. The new or changed rows reach the database only when the
            // caller saves the context.
            ixnebexAccessRfc822NameOrThumbprintParameters.Value = ixnebexAccessRfc822NameOrThumbprint;

            // Cached values are set. So we do not need to decrypt the root password.
            rootPassword = password;
        }
    }
}
