/*
 * Collects per-customer timing entries and mail counters in one singleton, guarding every
 * dictionary and timestamp with a lock on the instance. AddInfo stores timestamped entries with
 * the calling thread id while the customer's LogPerformanceInfo parameter is on.
 * LogAndClearInformation turns them into per-thread step gaps and totals, writes these to the data
 * access cache or the console, and empties the list. CountSuccess and CountError keep lifetime
 * totals that LogOverAllPerformanceIfRequired summarises at most once per configured period. The
 * latest mail process count is handed over separately and read once.
 */
using Castle.Core;
using DorneNia;
using DorneNia.Container;
using DorneNia.EnumTypes;
using DorneNia.Extensions;
using DorneNia.Logging;
using DorneNia.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace BraraTor
{
    /// <summary>
    /// Registered as a singleton for IPerformanceLog, so every consumer shares these dictionaries,
    /// which is why each public method locks.
    /// </summary>
    [Service(typeof(IPerformanceLog), Lifestyle = LifestyleType.Singleton)]
    public class PerformanceLog : IPerformanceLog
    {
        private readonly IDataAccessCache dataAccessCache;
        /// <summary>
        /// Entries since the last LogAndClearInformation, keyed by customer alias; lists are
        /// created on first use and later cleared, never removed.
        /// </summary>
        private Dictionary<string, List<PerformanceLogItem>> items = new Dictionary<string, List<PerformanceLogItem>>();
        /// <summary>
        /// Lifetime success and error totals per customer; entries are never removed.
        /// </summary>
        private Dictionary<string, PerformanceStatusItem> statusItems = new Dictionary<string, PerformanceStatusItem>();
        /// <summary>
        /// At most one pending count per customer, removed when read.
        /// </summary>
        private Dictionary<string, int> latestMailProcessCount = new Dictionary<string, int>();
        /// <summary>
        /// Start of the current overall-summary period, moved forward each time a summary is
        /// written.
        /// </summary>
        private DateTime lastOverallPerformanceLog = Time.Now();
        /// <summary>
        /// Fixed at construction and shown as the starting time of every overall summary.
        /// </summary>
        private DateTime performaceLogStart = Time.Now();

        public PerformanceLog(IDataAccessCache dataAccessCache)
        {
            this.dataAccessCache = dataAccessCache;
        }

        public void AddInfo(string info, PerformanceLogType type, string customerAlias)
        {
            lock(this)
            {
                // The parameter is read again on every call, so turning it off stops collection at
                // once; entries already stored stay until the next LogAndClearInformation.
                if (dataAccessCache.GetSystemParameterAsBool(SystemParameterType.LogPerformanceInfo, customerAlias))
                {
                    if (!items.ContainsKey(customerAlias))
                    {
                        items[customerAlias] = new List<PerformanceLogItem>();
                    }

                    items[customerAlias].Add(new PerformanceLogItem()
                    {
                        Information = info,
                        TimeOfEvent = Time.Now(),
                        ThreadId = Thread.CurrentThread.ManagedThreadId,
                        Type = type
                    });
                }
            }
        }

        public void LogAndClearInformation(string customerAlias, bool logToConsoleInstead = false)
        {
            lock(this)
            {
                // With logging off, pending entries are dropped without output, so they are not
                // printed if logging is turned back on.
                if (!dataAccessCache.GetSystemParameterAsBool(SystemParameterType.LogPerformanceInfo, customerAlias))
                {
                    if (items.ContainsKey(customerAlias))
                    {
                        items[customerAlias]?.Clear();
                    }
                    return;
                }
               
                if (!items.ContainsKey(customerAlias))
                {
                   return;
                }

                // One entry yields no interval, so lists with fewer than two entries of any type
                // are cleared without logging.
                if (items[customerAlias].Count < 2)
                {
                    items[customerAlias].Clear();
                    return;
                }

                var log = GetLogForPerformanceLogType(PerformanceLogType.MailProcess, customerAlias);

                // A thread's total is the span from its earliest to its latest MailProcess entry;
                // entries at 10:00:00.000 and 10:00:01.250 on thread 7 give "[7] - Total
                // executionTime 1250 ms".
                var performanceForAllThreads = items[customerAlias]
                    .Where(i => i.Type == PerformanceLogType.MailProcess)
                    .GroupBy(i => i.ThreadId)
                    .Select(g => $"[{g.Key}] - Total executionTime {g.Max(i =>i.TimeOfEvent).Subtract(g.Min(i => i.TimeOfEvent)).TotalMilliseconds} ms")
                    .JoinToString(Environment.NewLine);

                var logForNonMailPart = GetLogForPerformanceLogType(PerformanceLogType.OutsideNormalMailProcess, customerAlias);

                // Clear items to log only info since last entry log
                items[customerAlias].Clear();

                // The entries are already cleared either way, so console output replaces the data
                // access cache log rather than adding to it.
                if (logToConsoleInstead)
                {
                    Console.WriteLine("Detailed performance log:" + Environment.NewLine + log);
                    Console.WriteLine("Total thread time performance log:" + Environment.NewLine + performanceForAllThreads);
                    Console.WriteLine("Detailed performance log for entries not part of normal mail process:" + Environment.NewLine + logForNonMailPart);

                    return;
                }

                dataAccessCache.LogInformation(customerAlias, false, "Detailed performance log:" + Environment.NewLine + log);
                dataAccessCache.LogInformation(customerAlias, false, "Total thread time performance log:" + Environment.NewLine + performanceForAllThreads);
                dataAccessCache.LogInformation(customerAlias, false, "Detailed performance log for entries not part of normal mail process:" + Environment.NewLine + logForNonMailPart);
            }
        }

        /// <summary>
        /// Groups entries of one type by thread in order of first appearance and sorts each group
        /// by time; each line shows the whole-millisecond gap since that thread's previous entry, 0
        /// for the first. Example: entries at 0, 120 and 450 ms print 0, 120 and 330. The caller
        /// must hold the lock, and the key must exist.
        /// </summary>
        private string GetLogForPerformanceLogType(PerformanceLogType type, string customerAlias)
        {
            return items[customerAlias]
                .Where(i => i.Type == type)
                .GroupBy(i => i.ThreadId)
                .Select(g =>
                {
                    var orderedList = g.OrderBy(i => i.TimeOfEvent).ToList();
                    return orderedList
                        .Select((i, index) => $"[{i.ThreadId}] - {i.TimeOfEvent.ToString("u")} : {(index == 0 ? 0 : (int)i.TimeOfEvent.Subtract(orderedList.ToList()[index - 1].TimeOfEvent).TotalMilliseconds)} ms :{i.Information}")
                        .JoinToString(Environment.NewLine);
                })
                .JoinToString(Environment.NewLine);
        }

        public void LogOverAllPerformanceIfRequired()
        {
            lock (this)
            {
                // The period comes from the "default" parameter set, not from a customer's, and a
                // value of zero or less turns the summary off.
                var overAllLogPeriodInMinutes = dataAccessCache.GetSystemParameterAsInt(SystemParameterType.TimeInMinutesBetweenOverallPerformanceInfo, "default");
                if (overAllLogPeriodInMinutes <= 0)
                {
                    return;
                }

                var now = Time.Now();
                // Example: with a 60-minute period and the last summary 45 minutes ago nothing is
                // written; at 60 minutes or more the summary is built and the period restarts.
                if (now.Subtract(lastOverallPerformanceLog).TotalMinutes < overAllLogPeriodInMinutes)
                {
                    return;
                }

                lastOverallPerformanceLog = Time.Now();

                var b = new StringBuilder();
                b.AppendLine(string.Format("Overall performance since {0:u}", performaceLogStart));
                var totalMailSuccessCount = statusItems.Values.Select(i => i.MailSuccessCount).Sum();
                b.AppendLine(string.Format("    Total successful mails since start: {0}", totalMailSuccessCount));
                var totalMailErrorCount = statusItems.Values.Select(i => i.MailErrorCount).Sum();
                b.AppendLine(string.Format("    Total error mails since start: {0}", totalMailErrorCount));
                b.AppendLine("    Note that these values only indicates the IXNEBEX capability for the current configuration and load");

                b.AppendLine("    Detailed customer info:");
                foreach (var statusItem in statusItems)
                {
                    b.AppendLine("        Customer " + statusItem.Value.CustomerAlias);
                    b.AppendLine(string.Format("            First mail at start time {0:u}", statusItem.Value.StartTime));
                    b.AppendLine(string.Format("            Total successful mails since start: {0}", statusItem.Value.MailSuccessCount));
                    b.AppendLine(string.Format("            Total error mails since start: {0}", statusItem.Value.MailErrorCount));
                    // Divides the time since the customer's first counted mail by its successful
                    // mails, so it is elapsed time per success, not measured processing time;
                    // 600000 ms over 300 mails gives 2000.
                    var averageMailProcessingTimeInMilliseconds = now.Subtract(statusItem.Value.StartTime).TotalMilliseconds / statusItem.Value.MailSuccessCount;
                    b.AppendLine(string.Format("            Total successful mail average since start (ms per mail): {0}", averageMailProcessingTimeInMilliseconds));
                }

                // Goes to the local Serilog logger rather than through dataAccessCache, because
                // the summary covers every customer.
                LocalSerilogLogger.Information(null, b.ToString());
            }
        }

        /// <summary>
        /// The first call for a customer creates its entry with a count of 1 and sets StartTime,
        /// the base of the overall average; CountError starts the entry the same way if it comes
        /// first.
        /// </summary>
        public void CountSuccess(string customerAlias)
        {
            lock (this)
            {
                if (!statusItems.ContainsKey(customerAlias))
                {
                    statusItems.Add(customerAlias, new PerformanceStatusItem { CustomerAlias = customerAlias, MailSuccessCount = 1, StartTime = Time.Now() });
                }
                else
                {
                    statusItems[customerAlias].MailSuccessCount++;
                }
            }
        }

        public void CountError(string customerAlias)
        {
            lock (this)
            {
                if (!statusItems.ContainsKey(customerAlias))
                {
                    statusItems.Add(customerAlias, new PerformanceStatusItem { CustomerAlias = customerAlias, MailErrorCount = 1, StartTime = Time.Now() });
                }
                else
                {
                    statusItems[customerAlias].MailErrorCount++;
                }
            }
        }

        /// <summary>
        /// Returns null when no count is pending, so a second read gets null until
        /// SetLatestMailProcessCount stores a new value.
        /// </summary>
        public int? GetAndClearLatestMailProcessCount(string customerAlias)
        {
            lock (this)
            {
                if (latestMailProcessCount.ContainsKey(customerAlias))
                {
                    var count = latestMailProcessCount[customerAlias];
                    latestMailProcessCount.Remove(customerAlias);
                    return count;
                }
                return null;
            }
        }

        /// <summary>
        /// Overwrites any unread count, so only the newest value reaches the next reader.
        /// </summary>
        public void SetLatestMailProcessCount(int count, string customerAlias)
        {
            lock (this)
            {
                latestMailProcessCount[customerAlias] = count;
            }
        }
    }
}
