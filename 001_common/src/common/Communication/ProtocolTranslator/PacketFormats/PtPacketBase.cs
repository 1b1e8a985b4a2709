/*
 * Lays out protocol-translator packets as a three-byte header followed by a PDU, and reads a
 * published response out of a received byte list at a moving index.
 */
using System.Collections.Generic;
using System.Linq;
using common.Communication.DataFormat;
using common.Communication.ProtocolTranslator.Handling;
using common.Utilities;

namespace common.Communication.ProtocolTranslator.PacketFormats
{
    /// <summary>
    /// A protocol-translator packet: message type, PTM id, data length, then the data (a PROFIsafe PDU).
    /// </summary>
    public abstract class PtPacketBase : ZalleNoDataFormat, IPtPacket
    {
        protected const int HeaderSize = 3;

        public abstract EnumProtocolTranslator MessageType { get; }
        public byte PTMID { get; set; }
        public byte[] Data { get; set; } = new byte[0];

        public override int Length => HeaderSize + Data.Length;

        public override List<byte> AsBytes()
        {
            var result = new List<byte> { (byte)MessageType, PTMID, (byte)Data.Length };
            result.AddRange(Data);
            return result;
        }

        public override string ToString() => $"{MessageType}({PTMID}):{Data.AsHexString()}";
    }

    /// <summary>
    /// The PROFIsafe response a device publishes.
    /// </summary>
    public class PtPublishPacketResponse : PtPacketBase
    {
        /// <summary>
        /// index is at the packet's message-type byte: the PTM id is the next byte, the data length
        /// the one after, and the data starts three bytes in. CheckParameters sees Data already
        /// set, then index moves past the packet, e.g. by 3 + 4 = 7 for a 4-byte PDU.
        /// </summary>
        public PtPublishPacketResponse(List<byte> data, ref int index)
        {
            PTMID = data[index + 1];
            Data = data.Skip(index + HeaderSize).Take(data[index + 2]).ToArray();
            CheckParameters(data, index);
            index += Length;
        }

        public override EnumProtocolTranslator MessageType => EnumProtocolTranslator.ResponsePub;
    }
}
