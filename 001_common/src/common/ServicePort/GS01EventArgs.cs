/*
 * Carries either a received service-port message with its counter, or a failure, as the arguments
 * of GS01 events.
 */
using System;
using common.ServicePort.Messages;

namespace common.ServicePort
{
    public class GS01EventArgs : EventArgs
    {
        public GS01EventArgs(ServicePortMessage message, int messageCounter = 0)
        {
            Message = message;
            MessageCounter = messageCounter;
        }

        public ServicePortMessage Message { get; private set; }

        public int MessageCounter { get; private set; }

        public override string ToString()
        {
            // Gives e.g. "#3: " followed by the message text; the counter is 0 when none was
            // given.
            return $"#{MessageCounter}: {Message}";
        }
    }

    public class GS01ErrorEventArgs : EventArgs
    {
        public GS01ErrorEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }

        public override string ToString()
        {
            // An event without an exception prints as an empty string.
            return Exception?.ToString() ?? "";
        }
    }
}
