/*
 * Names three receipt mail recipient choices, valued 0 to 2 in order.
 */
namespace DorneNia.EnumTypes
{
    public enum ReceiptMailRecipient
    {
        /// <summary>
        /// Value 0, so an unassigned field of this type reads as OriginalFrom.
        /// </summary>
        OriginalFrom,
        From,
        BOTH
    }
}
