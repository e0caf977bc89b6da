/*
 * Classification values for IMail.MailClassType. They also serve as keys of its
 * MultiPartOutboundMailClassTypes map.
 */
namespace BraraTor
{
    public enum MailClassType
    {
        Unspecified,
        TunnelMail,
        SecureMail,
        DigitalPost,
        UnsecureMail,
        Ndr,
        DigitalPostSignature,
        SecuredByTls,
        Ome,
        Internal,
        OutboundMultiPart,
        UnsecureCalendarInvite,
        TlsCalendarInvite,
        InternalCalendarInvite,
        DigitalPostVerification,
        NgDp,
        Mitdk,
        MitdkSignature
    }
}
