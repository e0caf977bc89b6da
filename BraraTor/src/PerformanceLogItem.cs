/*
 * One timestamped performance entry with its kind and the managed id of its recording thread.
 */
using System;

namespace BraraTor
{
    public class PerformanceLogItem
    {
        public PerformanceLogType Type { get; set; }
        public DateTime TimeOfEvent { get; set; }
        public string Information { get; set; }
        public int ThreadId { get; set; }
    }
}
