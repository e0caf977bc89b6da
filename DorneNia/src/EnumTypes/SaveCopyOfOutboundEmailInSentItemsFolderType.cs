/*
 * Three choices for saving outbound email copies to sent items, valued 0 to 2.
 */
namespace DorneNia.EnumTypes
{
    public enum SaveCopyOfOutboundEmailInSentItemsFolderType
    {
        /// <summary>
        /// Value 0, the default for any unassigned field of this type.
        /// </summary>
        Default,
        Save,
        DoNotSave
    }
}
