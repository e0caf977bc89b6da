/*
 * Supplies the CRL cache update interval by turning the CrlCacheUpdateIntervalInMinutes parameter
 * for the "default" alias into a TimeSpan, re-read on every access; for example, 30 gives thirty
 * minutes.
 */
using System;
using DorneNia.Container;
using DorneNia.EnumTypes;
using SyraVan.Validation;

namespace BraraTor
{
    [Service(typeof(ICrlSettings), Lifestyle = Castle.Core.LifestyleType.Singleton)]
    public class CrlSettings : ICrlSettings
    {
        private readonly IDataAccessCache dataAccessCache;

        public CrlSettings(IDataAccessCache dataAccessCache)
        {
            this.dataAccessCache = dataAccessCache;
        }

        public TimeSpan CrlUpdateInterval => TimeSpan.FromMinutes(dataAccessCache.GetSystemParameterAsInt(SystemParameterType.CrlCacheUpdateIntervalInMinutes, "default"));
    }
}
