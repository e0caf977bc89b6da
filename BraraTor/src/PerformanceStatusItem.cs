/*
 * Running success and error mail totals for one customer since its first counted mail.
 */
using System;

namespace BraraTor
{
    public class PerformanceStatusItem
    {
        public string CustomerAlias { get; set; }
        public DateTime StartTime { get; set; }
        public long MailSuccessCount { get; set; }
        public long MailErrorCount { get; set; }
    }
}
