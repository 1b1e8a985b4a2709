using System.Collections.Generic;
using System.Linq;
using common.Communication.GSAP.PacketFormats.Common;
using common.Communication.GSAP.Util;
using common.Utilities;

namespace common.Communication.GSAP.PacketFormats.Nivis
{
    /// <summary>
    /// A message sent from the gateway to the device, that will establish a new session
    //  CommonPacket is proposed to be communicating nodes with a session.
    //  A node disconnect is defined as intentional to terminate any existing session.
    //  The first CommonPacket shall be transmitted by the CommonPacket server rather than the client.
    //  The SessionHandler in the peer user agent shall, after sending the SessionResponseMessage,
    //  generate a SessionIndicationMessage to notify the user application that a session has been activated.
    /// </summary>
    internal class SessionRequestNivis : SessionRequest, IGsapMessageNivis, IGSessionRequest
    {

        /// <summary>
        /// The maximal time in milli seconds where no data exchange is taking place on a session.
        /// Shall be set to OS with a value proportional to the expected speed with which data is being exchanged.
        /// Value of -1 means an imfinite session.
        /// </summary>
        public int SessionDuration { get; set; } = -1;

        /// <summary>
        /// the network id of the network specified in the preceeding Network ID Length field.
        /// </summary>
        public ushort NetworkId { get; set; }

        /// <summary>
        /// Counts the 4-byte duration, the 2-byte network id and the 4-byte data CRC that Serialize
        /// appends: 4 + 2 + 4 = 10.
        /// </summary>
        public override uint DataSize { get; set; } = 10;

        public SessionRequestNivis()
        {
        }

        public SessionRequestNivis(IGSessionRequest genericMessage) : base(genericMessage)
        {
            SessionDuration = genericMessage.SessionDuration;
            NetworkId = genericMessage.NetworkId;
        }

        public SessionRequestNivis(IEnumerable<byte> data) : base(data)
        {
            // Parsing starts at the header CRC at offset 14. It then reads duration and network id
            // in the same order AsBytes writes them.
            int pos = GsapMessageNivis.HeaderWithoutCrc;
            var bytes = data as byte[] ?? data.ToArray();
            HeaderCrc = bytes.AsUint32(ref pos, true);
            SessionDuration = bytes.AsInt32(ref pos, true);
            NetworkId = bytes.AsUint16(ref pos, true);
        }

        public override List<byte> AsBytes()
        {
            // The header CRC must be computed before the body is added, since it covers only the
            // header. The data CRC is added later by the factory, because DataSize is nonzero.
            var result = base.AsBytes();
            result.AddRangeN(Crc32cGS.ComputeHeader(this, result));
            result.AddRange(SessionDuration.AsBytes(true));
            result.AddRange(NetworkId.AsBytes(true));
            return result;
        }
        public override string ToString()
        {
            return this.GetStringFromProperties();
        }
    }
}
