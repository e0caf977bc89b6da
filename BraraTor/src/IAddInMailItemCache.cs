/*
 * Cache contract for add-in mail items kept per customer alias. Items are added, looked up by link
 * id and headers, and deleted. The whole cache can be saved to disk.
 */
using System.Collections.Generic;

namespace BraraTor
{
    public interface IAddInMailItemCache
    {
        void AddMailItemData(AddInMailCacheItem item, string customerAlias);
        /// <summary>
        /// The lookup key combines the link id, subject, sender and the To and Cc lists for one
        /// alias.
        /// </summary>
        AddInMailCacheItem GetInfo(string linkId, string subject, string from, List<string> toAdd, List<string> ccAdd, string customerAlias);
        void DeleteCacheItem(AddInMailCacheItem item, string customerAlias);
        /// <summary>
        /// Takes no alias, so saving covers the whole cache rather than one customer.
        /// </summary>
        void SaveCacheToDisk();
    }
}
