/*
 * An exception with an optional MailMessage text next to its message. The single-argument
 * constructor leaves MailMessage null.
 */
using System;

namespace DorneNia.Exceptions
{
    public class IxnebexSystemException : Exception
    {
        public IxnebexSystemException(string message, string mailMessage, Exception inneException) : base(message, inneException)
        {
            MailMessage = mailMessage;
        }

        public IxnebexSystemException(string message) : base(message)
        {
        }

        public IxnebexSystemException(string message, string mailMessage) : base(message)
        {
            MailMessage = mailMessage;
        }

        /// <summary>
        /// The private setter means only the constructors set this value.
        /// </summary>
        public string MailMessage { get; private set; }
    }
}
