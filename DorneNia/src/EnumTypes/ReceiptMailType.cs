/*
 * Lists four receipt mail modes, numbered 0 to 3 in declaration order.
 */
namespace DorneNia.EnumTypes
{
    public enum ReceiptMailType
    {
        /// <summary>
        /// Value 0, so unassigned fields default to SuccessAndError rather than None.
        /// </summary>
        SuccessAndError,
        None,
        ErrorOnly,
        SuccessOnly
    }
}
