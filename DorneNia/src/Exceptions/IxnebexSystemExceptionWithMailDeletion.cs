using System;

namespace DorneNia.Exceptions {
    /// <summary>
    /// Adds no state; catch blocks can tell it apart from IxnebexSystemException by type alone.
    /// </summary>
    public class IxnebexSystemExceptionWithMailDeletion : IxnebexSystemException {
        public IxnebexSystemExceptionWithMailDeletion(string message, string mailMessage, Exception inneException):base(message, mailMessage, inneException) { }

        public IxnebexSystemExceptionWithMailDeletion(string message, string mailMessage) : base(message, mailMessage) { }
    }
}
