/*
 * Exception type carrying a message and, optionally, the inner exception that caused it.
 */
using System;

namespace DorneNia.Exceptions {
    public class IxnebexPollyException : Exception {
        public IxnebexPollyException(string msg) : base(msg) { }

        public IxnebexPollyException(string msg, Exception innerException) : base(msg, innerException) { }
    }
}
