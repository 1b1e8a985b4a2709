/*
 * Exception types for communication errors, with a lease-specific subtype for errors that callers
 * can catch separately.
 */
using System;

namespace common.Communication
{
    public class CommunicationException : Exception
    {
        public CommunicationException(string message) : base(message) { }

        public CommunicationException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class LeaseException : CommunicationException
    {
        public LeaseException(string message) : base(message) { }
    }
}
