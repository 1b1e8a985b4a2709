using System.Collections.Generic;
using common.Communication.GSAP.PacketFormats.Common;
using common.Communication.GSAP.Util;
using common.Utilities;

namespace common.Communication.GSAP.PacketFormats.Nivis
{
    /// <summary>
    /// Abstract common parent packet for all the GSAP packets used in the common.srap tool
    /// </summary>
    [System.Serializable]
    public abstract class GsapMessageNivis : GsapMessageBase, IGsapMessageNivis
    {
        /// <summary>
        /// AL protocol version, 3 by default
        /// </summary>
        public override byte Version { get; set; } = 3;

        /// <summary>
        /// HeaderSize is the 14 header bytes plus the 4-byte header CRC: 14 + 4 = 18.
        /// </summary>
        public const int HeaderSize = 18;
        public const int HeaderWithoutCrc = 14;
        public const int DataCrcLength = 4;

        /// <summary>
        /// Offsets inside the header. The factory reads the service type at offset 1 before
        /// choosing the packet class.
        /// </summary>
        public const int ServiceTypePosition = 1;
        public const int DataSizePosition = 10;

        protected static Logger Log = new Logger("GsapNivisPacket");

        /// <summary>
        /// Parsing a byte array as Gsap Packet
        /// </summary>
        /// <param name="bytes">A list of bytes from which the Gsap packet will be created.</param>
        protected GsapMessageNivis(List<byte> bytes): base(bytes)
        {
            // The header CRC sits at bytes 14 to 17, right after the fields it covers.
            HeaderCrc = bytes.AsUint32(HeaderWithoutCrc, true);
        }

        /// <summary>
        /// Creates an empty Gsaap Packet
        /// </summary>
        protected GsapMessageNivis(): base()
        {
        }

        public override string ToString()
        {
            return this.GetStringFromProperties();
        }

        /// <summary>
        /// The header CRC is computed over the bytes written so far and appended last. This matches
        /// the offset the parsing constructor reads it from.
        /// </summary>
        public override List<byte> AsBytes()
        {
            var result = base.AsBytes();
            result.AddRangeN(Crc32cGS.ComputeHeader(this, result));
            return result;
        }
    }
}
