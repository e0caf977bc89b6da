/*
 * Three mail folders a caller can name: inbox, sent items and deleted items.
 */
namespace BraraTor
{
    public enum FolderType
    {
        Inbox,
        SendItems,
        DeletedItems
    }
}
