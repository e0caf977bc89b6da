/*
 * An exception that carries a retry count. Constructors that take no count default MaxRetries to
 * 3; the others store the given value unchecked, including zero or negative.
 */
using System;

namespace DorneNia.Exceptions
{
    public class IxnebexRetryException : Exception
    {
        public IxnebexRetryException(string message) : base(message)
        {
            // The default here must match the one in the inner-exception constructor.
            MaxRetries = 3;
        }
        public IxnebexRetryException(string message, Exception innerException) : base(message, innerException)
        {
            MaxRetries = 3;
        }

        public IxnebexRetryException(string message, int maxRetries) : base(message)
        {
            MaxRetries = maxRetries;
        }
        public IxnebexRetryException(string message, int maxRetries, Exception innerException) : base(message, innerException)
        {
            MaxRetries = maxRetries;
        }

        /// <summary>
        /// Catchers can read or overwrite this count.
        /// </summary>
        public int MaxRetries { get; set; }
    }

}
