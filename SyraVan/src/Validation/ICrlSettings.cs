/*
 * Exposes a single setting, CrlUpdateInterval, as a TimeSpan.
 */
using System;

namespace SyraVan.Validation
{
    public interface ICrlSettings
    {
        TimeSpan CrlUpdateInterval { get; }
    }
}
