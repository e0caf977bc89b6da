/*
 * Binds a mail address or domain to one custom mail flow type.
 */
using DorneNia.EnumTypes;

namespace DorneNia.Types
{
    public class CustomMailFlow
    {
        public string MailAddressOrDomain { get; set; }
        public CustomMailFlowType MailFlowType { get; set; }
    }
}
