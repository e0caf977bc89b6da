/*
 * Enumerates per-day, per-week and per-month periods, numbered 0 to 2.
 */
namespace DorneNia.Types
{
    public enum TriggerType
    {
        PerDay,
        PerWeek,
        PerMonth
    }
}
