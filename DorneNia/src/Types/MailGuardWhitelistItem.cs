/*
 * Holds one entry string, a mail address or a domain, with no behavior.
 */
namespace DorneNia.Types
{
    public class MailGuardWhitelistItem
    {
        public string MailAddressOrDomain { get;  set; }
    }
}
