/*
 * Enumerates outbound mail kinds, including unsecure, secure, TLS, digital post, signature and
 * calendar invite variants.
 */
namespace DorneNia.Types
{
    public enum OutboundMailType
    {
        Unsecure,
        Secure,
        TunnelMail,
        DigitalPost,
        Ndr,
        DigitalPostSignature,
        SecuredByTls,
        Ome,
        Internal,
        UnsecureCalendarInvite,
        TlsCalendarInvite,
        InternalCalendarInvite,
        DigitalPostVerification,
        NgDp,
        Mitdk,
        /// <summary>
        /// Values count up from zero, so MitdkSignature is 15.
        /// </summary>
        MitdkSignature,
    }
}
