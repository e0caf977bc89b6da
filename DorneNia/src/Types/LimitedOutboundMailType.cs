/*
 * Numbers differ from OutboundMailType: Secure is 0 here but 1 there.
 */
namespace DorneNia.Types
{
    public enum LimitedOutboundMailType
    {
        Secure,
        Tunnel,
        DigitalPost,
        Tls,
        Ome,
        Internal,
    }
}
