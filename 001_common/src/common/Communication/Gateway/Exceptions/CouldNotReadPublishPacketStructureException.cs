/*
 * Communication error raised when a publish packet's structure cannot be read.
 */
namespace common.Communication.Gateway
{
    public class CouldNotReadPublishPacketStructureException : CommunicationException
    {
        public CouldNotReadPublishPacketStructureException(string message) : base(message)
        {
        }
    }
}
