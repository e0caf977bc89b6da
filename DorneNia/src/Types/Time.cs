/*
 * Returns DateTime.UtcNow unless SetTime has fixed a value, which Now keeps returning until Clear.
 * The fixed value is static, so every caller and thread shares it.
 */
using System;

namespace DorneNia.Types
{
    public static class Time
    {
        private static DateTime? fixeDateTime;

        public static DateTime Now()
        {
            if (fixeDateTime != null)
            {
                return fixeDateTime.Value;
            }
            
            return DateTime.UtcNow;
            
        }

        public static void SetTime(DateTime dateTime)
        {
            fixeDateTime = dateTime;
        }
        public static void Clear()
        {
            fixeDateTime = null;
        }
    }
}
