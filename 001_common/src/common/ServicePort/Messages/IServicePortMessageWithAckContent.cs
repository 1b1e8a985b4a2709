/*
 * Exposes a ByteCount for service port messages with ack content.
 */
namespace common.ServicePort.Messages
{
    public interface IServicePortMessageWithAckContent 
    {
        int ByteCount { get; }
    }
}
