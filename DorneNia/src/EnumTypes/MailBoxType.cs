/*
 * Names ten mailbox kinds; as no values are given, they are numbered 0 to 9 in the order listed.
 */
namespace DorneNia.EnumTypes
{
    public enum MailBoxType
    {
        SystemMailBox,
        SecuredDefaultTunnelMailBox,
        SecuredMailBox,
        RedistributionMailBox,
        AutoReplyMailBox,
        AutoReplyDomainMailBox,
        DefaultRelay,
        Relay,
        SecuredTemplate,
        SystemMailBoxAlternative
    }
}
