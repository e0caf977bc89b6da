/*
 * Mitdk message kinds; unlike NgDpMessageType it adds SIGNATURE.
 */
namespace BraraTor
{
    public enum MitdkMessageType
    {
        DIGITALPOST,
        NEMSMS,
        SIGNATURE
    }
}
