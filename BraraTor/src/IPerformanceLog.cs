/*
 * Per-customer performance log. It gathers info tagged with a PerformanceLogType and counts
 * successes and errors. It logs and clears the gathered info, optionally to the console, and holds
 * a latest mail process count that a read also clears.
 */
namespace BraraTor
{
    public interface IPerformanceLog
    {
        void AddInfo(string info, PerformanceLogType type, string customerAlias);
        void LogAndClearInformation(string customerAlias, bool logToConsoleInstead = false);
        void LogOverAllPerformanceIfRequired();
        void CountSuccess(string customerAlias);
        void CountError(string customerAlias);
        /// <summary>
        /// Reading clears the stored count. The nullable return lets a read with nothing stored
        /// yield no value.
        /// </summary>
        int? GetAndClearLatestMailProcessCount(string customerAlias);
        void SetLatestMailProcessCount(int count, string customerAlias);
    }
}
