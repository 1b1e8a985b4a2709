/*
 * An exception for a NACK reply that keeps the rejected service-port message so callers can
 * inspect it.
 */
using common.ServicePort.Messages;

namespace common.ServicePort
{
    public class NackException : ServicePortException
    {
        public ServicePortMessage ServicePortMessage { get; }

        public NackException(ServicePortMessage message) : base($"Got NACK: {message}")
        {
            ServicePortMessage = message;
        }
    }
}
