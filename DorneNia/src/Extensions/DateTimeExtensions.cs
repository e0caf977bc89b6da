/*
 * Rounds a DateTime down or up to a whole multiple of an interval, counted in ticks from
 * DateTime.MinValue, and keeps the original Kind. Example with 1 hour: 10:37 floors to 10:00 and
 * ceils to 11:00, while 10:00 stays 10:00.
 */
using System;

namespace DorneNia.Extensions
{
    public static class DateTimeExtensions
    {
        public static System.DateTime Floor(this System.DateTime dateTime, System.TimeSpan interval)
        {
            // Intervals under 1 ms, including zero and negative ones, return the input unchanged;
            // this also avoids a modulo by zero.
            if (interval < TimeSpan.FromMilliseconds(1))
            {
                return dateTime;
            }
            long ticks = dateTime.Ticks;
            long num = interval.Ticks;
            long num2 = ticks % num;
            return new System.DateTime(ticks - num2, dateTime.Kind);
        }

        public static System.DateTime Ceiling(this System.DateTime dateTime, System.TimeSpan interval)
        {

            // Values already on a boundary, and all sub-millisecond intervals, come back
            // unchanged.
            if (dateTime == dateTime.Floor(interval))
            {
                return dateTime;
            }
            System.DateTime start = dateTime.Floor(interval);
            return start.Add(interval);
        }
    }
}
