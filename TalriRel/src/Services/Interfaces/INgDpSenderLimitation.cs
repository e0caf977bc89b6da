using System.Collections.Generic;
using RestSharp;

namespace TalriRel.Services.Interfaces
{
    public interface INgDpSenderLimitation
    {
        /// <summary>
        /// Parameters are nullable so a response that lacks a given rate limit header leaves that
        /// value unset.
        /// </summary>
        void UpdateLimits(int? rateLimitRemaining, int? rateLimitRequestedTokens, int? rateLimitInitialCapacity, int? rateLimitReplenishRateInSeconds, string customerAlias);

        /// <summary>
        /// Reads the rate limit values from the response headers of a call.
        /// </summary>
        void UpdateLimits(IReadOnlyCollection<HeaderParameter> headers, string customerAlias);

        // if it is outside of limitation -> put a message/email in the queue and retry later
        bool ReadyToSend(string customerAlias);
    }
}
