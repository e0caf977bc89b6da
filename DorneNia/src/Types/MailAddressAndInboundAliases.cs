/*
 * A mail address together with the list of its inbound mail aliases.
 */
namespace DorneNia.Types
{
    using System.Collections.Generic;

    public class MailAddressAndInboundAliases
    {
        public string MailAddress { get; set; }
        public List<string> InboundMailAliases { get; set; }
    }
}
