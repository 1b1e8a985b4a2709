using common.Communication.ProtocolTranslator.Handling;

namespace common.Communication.ProtocolTranslator.PacketFormats
{
    /// <summary>
    /// The PROFIsafe message a host writes to a device, to be answered in the device's publications. The PTM id numbers
    /// the messages: a repeated message keeps its id.
    /// </summary>
    public class PtPublishPacketRequest : PtPacketBase
    {
        public PtPublishPacketRequest(byte ptmId, byte[] pdu)
        {
            PTMID = ptmId;
            Data = pdu;
        }

        public override EnumProtocolTranslator MessageType => EnumProtocolTranslator.RequestPub;
    }
}
