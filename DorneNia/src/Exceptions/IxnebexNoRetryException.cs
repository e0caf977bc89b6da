/*
 * An exception that carries a reason string separate from its message. Both constructors set that
 * reason, and one of them also wraps an inner exception.
 */
using System;

namespace DorneNia.Exceptions
{
    public class IxnebexNoRetryException : Exception
    {
        public IxnebexNoRetryException(string noRetryReason, string message) : base(message)
        {
            NoRetryReason = noRetryReason;
        }
        public IxnebexNoRetryException(string noRetryReason, string message, Exception innerException) : base(message, innerException)
        {
            NoRetryReason = noRetryReason;
        }

        /// <summary>
        /// The public setter lets a handler change the reason after the exception is constructed.
        /// </summary>
        public string NoRetryReason { get; set; }
    }
}
