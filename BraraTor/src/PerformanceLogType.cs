/*
 * Tags each IPerformanceLog.AddInfo entry as inside or outside normal mail processing.
 */
namespace BraraTor
{
    public enum PerformanceLogType
    {
        MailProcess,
        OutsideNormalMailProcess
    }
}
