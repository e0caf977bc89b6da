/*
 * NgDp message kinds, limited to digital post and SMS.
 */
namespace BraraTor
{
    public enum NgDpMessageType
    {
        DIGITALPOST,
        NEMSMS
    }
}
