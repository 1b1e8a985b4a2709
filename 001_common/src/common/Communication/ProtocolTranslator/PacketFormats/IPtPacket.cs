using System.Collections.Generic;
using common.Communication.ProtocolTranslator.Handling;

namespace common.Communication.ProtocolTranslator.PacketFormats
{
    /// <summary>
    /// A protocol translator packet, typed by MessageType and carrying raw Data bytes.
    /// </summary>
    public interface IPtPacket
    {
        EnumProtocolTranslator MessageType { get; }

        /* PTM ID is only used for PublishDO Packet */
        byte PTMID { get; set; }
        byte[] Data { get; set; }
        List<byte> AsBytes();
    }
}
