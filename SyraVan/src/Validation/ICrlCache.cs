/*
 * Declares fetching a CrlCacheItem by location, with a per-call forceUpdate flag.
 */
namespace SyraVan.Validation
{
    public interface ICrlCache
    {
        CrlCacheItem GetCrl(string location, bool forceUpdate);
    }
}
