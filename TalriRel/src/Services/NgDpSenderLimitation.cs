/*
 * Keeps a token-bucket estimate for each customer alias, shared by every caller of this singleton
 * service. Rate-limit headers from responses feed UpdateLimits, which overwrites or lowers the
 * stored values. ReadyToSend refills the bucket from elapsed time and takes tokens for the next
 * call, or refuses. All reads and writes of the dictionary go through one lock, so concurrent
 * senders see a consistent count.
 */
using TalriRel.Services.Interfaces;
using DorneNia.Container;
using DorneNia.Logging;
using DorneNia.Types;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TalriRel.Services
{
    [Service(typeof(INgDpSenderLimitation), Lifestyle = Castle.Core.LifestyleType.Singleton)]
    public class NgDpSenderLimitation : INgDpSenderLimitation
    {
        /// <summary>
        /// Header names are compared with exact, case-sensitive equality in the header overload of
        /// UpdateLimits.
        /// </summary>
        public const string RatelimitRequestedTokens = "X-RateLimit-Requested-Tokens";
        public const string RatelimitBurstCapacity = "X-RateLimit-Burst-Capacity";
        public const string RatelimitRemaining = "X-RateLimit-Remaining";
        public const string RatelimitReplenishRate = "X-RateLimit-Replenish-Rate";

        object lockobj = new object();

        /// <summary>
        /// Keyed by customer alias. An entry is created on first use by either UpdateLimits or
        /// ReadyToSend, whichever comes first.
        /// </summary>
        private Dictionary<string, NgDpSenderLimitDto> limitations = new Dictionary<string, NgDpSenderLimitDto>();

        public void UpdateLimits(int? rateLimitRemaining, int? rateLimitRequestedTokens, int? rateLimitInitialCapacity, int? rateLimitReplenishRateInSeconds, string customerAlias)
        {
            lock (lockobj)
            {
                if (!limitations.ContainsKey(customerAlias))
                {
                    limitations.Add(customerAlias, new NgDpSenderLimitDto());
                }

                var l = limitations[customerAlias];

                // Remaining is only ever lowered here, never raised. A header reporting 8 while 5
                // are held locally leaves 5, so local deductions made since the request are not
                // undone. Raising the count is left to the time-based refill in ReadyToSend.
                if (rateLimitRemaining.HasValue && rateLimitRemaining.Value < l.RateLimitRemaining)
                {
                    l.RateLimitRemaining = rateLimitRemaining.Value;
                }

                if (rateLimitRequestedTokens.HasValue)
                {
                    l.RateLimitRequestedTokens = rateLimitRequestedTokens.Value;
                }

                if (rateLimitInitialCapacity.HasValue)
                {
                    l.RateLimitInitialCapacity = rateLimitInitialCapacity.Value;
                }

                if (rateLimitReplenishRateInSeconds.HasValue)
                {
                    l.RateLimitReplenishRateInSeconds = rateLimitReplenishRateInSeconds.Value;
                }

                // This is set even when every argument was null, which restarts the refill clock
                // used by ReadyToSend.
                l.LastUpdated = Time.Now();

                LogCurrentStatusIfNeeded(l, customerAlias);
            }
        }

        private void LogCurrentStatusIfNeeded(NgDpSenderLimitDto limit, string customerAlias)
        {
            // Status is logged at most once every 60 minutes per alias, measured between update
            // times.
            if (limit.LastUpdated.Subtract(limit.LastStatusLog).TotalMinutes > 60)
            {
                limit.LastStatusLog = limit.LastUpdated;
                LocalSerilogLogger.Information(customerAlias, $"Current NgDp SenderLimitationStatus: " + JsonConvert.SerializeObject(limit));
            }
        }

        public bool ReadyToSend(string customerAlias)
        {
            lock (lockobj)
            {
                if (!limitations.ContainsKey(customerAlias))
                {
                    limitations.Add(customerAlias, new NgDpSenderLimitDto());
                }
                var l = limitations[customerAlias];
                var nowTime = Time.Now();
                // The cast truncates the elapsed seconds before multiplying. For example, 2.7 s at
                // a rate of 5 gives 2 * 5 = 10 tokens, and under one second gives 0.
                var newlyReturnedTokens = (int)nowTime.Subtract(l.LastUpdated).TotalSeconds * l.RateLimitReplenishRateInSeconds;
                // Under one whole second nothing is returned and LastUpdated stays put, so rapid
                // calls do not keep resetting the clock before a refill can accrue.
                if (newlyReturnedTokens > 0)
                {
                    //There has gone so much time that we are sure a new token can be return
                    l.LastUpdated = nowTime; //set the last updated time to now
                }
                l.RateLimitRemaining += newlyReturnedTokens;
                // The refill is capped at the capacity. With remaining 90, 10 tokens returned and
                // capacity 95, the result is 95.
                if (l.RateLimitRemaining > l.RateLimitInitialCapacity)
                {
                    l.RateLimitRemaining = l.RateLimitInitialCapacity; //Max is always RateLimitInitialCapacity
                }
                //When Remaning == InitialCap it means the limit is not reached
                if (l.RateLimitRemaining == l.RateLimitInitialCapacity)
                {
                    // The full-bucket case is checked first, and it takes the requested tokens
                    // without comparing them against what remains.
                    l.RateLimitRemaining -= l.RateLimitRequestedTokens; //substract the amout we set after we got the response on the last call (if we threw an exception we did not set it)
                                                                        //return that we are ready
                    return true;
                }
                else if (l.RateLimitRemaining < l.RateLimitRequestedTokens)
                {
                    //We have NOT enough tokens
                    LocalSerilogLogger.Warning(customerAlias, "NgDP rate limit is reached (not ready to receive a call). Consider lowering the value for NgDpMaxMassDeliveryThreads: " + JsonConvert.SerializeObject(l, Formatting.Indented));
                    // A refused call takes no tokens, so a later call can succeed once time has
                    // refilled the bucket.
                    return false;
                }
                else
                {
                    //We have enough tokens
                    l.RateLimitRemaining -= l.RateLimitRequestedTokens; //substract the amout we set after we got the response on the last call (if we threw an exception we did not set it)
                    return true; //We are ready to serve the comming request
                }
            }
        }

        public void UpdateLimits(IReadOnlyCollection<HeaderParameter> headers, string customerAlias)
        {
            // The first header with a matching name wins. A null collection yields null for all
            // four values.
            var remainingAsString = headers?.FirstOrDefault(h => h.Name.Equals(RatelimitRemaining))?.Value;
            var requestedTokensAsString = headers?.FirstOrDefault(h => h.Name.Equals(RatelimitRequestedTokens))?.Value;
            var burstCapacityAsString = headers?.FirstOrDefault(h => h.Name.Equals(RatelimitBurstCapacity))?.Value;
            var replenishRateAsString = headers?.FirstOrDefault(h => h.Name.Equals(RatelimitReplenishRate))?.Value;

            // Burst capacity is stored as the initial capacity, which ReadyToSend uses both as the
            // refill cap and as its test for a full bucket.
            UpdateLimits(GetIntValueFromString(remainingAsString), GetIntValueFromString(requestedTokensAsString), GetIntValueFromString(burstCapacityAsString), GetIntValueFromString(replenishRateAsString), customerAlias);
        }

        private int? GetIntValueFromString(string intAsString)
        {
            if (intAsString == null)
            {
                return null;
            }

            if (int.TryParse(intAsString, out var val))
            {
                return val;
            }
            // A missing or unparseable header becomes null, so UpdateLimits leaves that field
            // unchanged.
            return null;
        }
    }
}
