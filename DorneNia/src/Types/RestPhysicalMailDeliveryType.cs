/*
 * NotSupported is 0, so it is the default for an unassigned field.
 */
namespace DorneNia.Types
{
    public enum RestPhysicalMailDeliveryType
    {
        NotSupported = 0,
        DeliverAsMailForFurtherProcessing = 1
    }
}
