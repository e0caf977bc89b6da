/*
 * Holds rate-limit values for an NgDP sender, together with when they were last updated and last
 * logged, starting from the defaults in the initializers.
 */
using System;
using DorneNia.Types;

namespace TalriRel.Services
{
    public class NgDpSenderLimitDto
    {
        public int RateLimitRemaining { get; set; } = 30;
        public int RateLimitRequestedTokens { get; set; } = 1;
        public int RateLimitInitialCapacity { get; set; } = 60;
        public int RateLimitReplenishRateInSeconds { get; set; } = 30;

        public DateTime LastUpdated { get; set; }
        /// <summary>
        /// DateTime.MinValue marks that no status has been logged yet.
        /// </summary>
        public DateTime LastStatusLog { get; set; } = DateTime.MinValue;

        public NgDpSenderLimitDto()
        {
            // LastUpdated starts at construction time, taken from the shared Time clock rather
            // than DateTime.Now.
            LastUpdated = Time.Now();
        }


    }
}
