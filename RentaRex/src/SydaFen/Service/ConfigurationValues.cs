/*
 * Turns the IxnebexServiceTimeoutInSeconds app setting into a TimeSpan. A missing or non-integer
 * value gives 60 seconds, and values below 10 are raised to 10.
 */
using System;
using System.Configuration;

namespace SydaFen.Service
{
    public static class ConfigurationValues
    {
        public static TimeSpan GetTimeout()
        {
            if (!int.TryParse(ConfigurationManager.AppSettings["IxnebexServiceTimeoutInSeconds"], out int seconds))
            {
                return TimeSpan.FromSeconds(60);
            }

            // For example, a setting of 5 yields 10 seconds and 45 stays 45.
            if (seconds < 10)
            {
                return TimeSpan.FromSeconds(10);
            }

            return TimeSpan.FromSeconds(seconds);
        }
    }
}
