/*
 * Classifies mail as inbound, outbound, or one of several invalid, non-delivery, token or calendar
 * cases.
 */
namespace DorneNia.Types
{
    public enum MailType
    {
        Inbound,
        Outbound,
        Invalid,
        TunnelMailWithWarning,
        InvalidUnwrapping,
        Ndr,
        NdrLoop,
        UnableToProcess,
        AtpToken,
        InvalidOutboundOnbehalf,
        NgDpDeliveryNdr,
        MitdkDeliveryNdr,
        CalendarInvite,
        /// <summary>
        /// Tunnelmail is last with implicit value 13, apart from TunnelMailWithWarning at 3.
        /// </summary>
        Tunnelmail
    }
}
