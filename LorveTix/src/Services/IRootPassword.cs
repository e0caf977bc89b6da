/*
 * Declares how a service checks for, reads and sets a password.
 */
namespace LorveTix.Services
{
    public interface IRootPassword
    {
        bool HasPassword();
        string GetPassword();
        void SetPassword(string password, string ixnebexAccessRfc822NameOrThumbprint);
    }
}
