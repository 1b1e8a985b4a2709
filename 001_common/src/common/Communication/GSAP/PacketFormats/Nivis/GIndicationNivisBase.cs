/*
 * Shared parser for publish and watchdog indications. After the common header it reads a lease id,
 * two time fields, a variable-length payload and a trailing data CRC. Subclasses only fix
 * ServiceType and IsWatchDogPacket.
 */
namespace common.Communication.GSAP.PacketFormats.Nivis
{
    using System.Collections.Generic;
    using System.Linq;
    using Common;
    using Util;
    using Utilities;

    public abstract class GIndicationNivisBase : GsapMessageNivis, IGIndicationNivis
    {
        public GIndicationNivisBase()
        {
        }

        public GIndicationNivisBase(List<byte> bytes)
            : base(bytes)
        {
            var pos = HeaderSize;
            LeaseId = bytes.AsUint32(ref pos, true);
            TxSeconds = bytes.AsUint32(ref pos, true);
            TxuSeconds = bytes.AsUint32(ref pos, true);
            // The payload length is DataSize plus the header, minus what has already been read,
            // minus the 4-byte CRC. Example: with DataSize 40, pos is 30 here, so 40 + 18 − 30 − 4
            // = 24 bytes are taken.
            PData = bytes.Skip(pos).Take((int)(DataSize + HeaderSize - pos - DataCrcLength)).ToList();
            pos += PData.Count;
            DataCrc = bytes.AsUint32(ref pos, true);
        }

        public override eGsap.ServiceType ServiceType { get; }

        public override uint DataSize { get; set; }

        public uint LeaseId { get; set; }

        public uint TxSeconds { get; set; }

        public uint TxuSeconds { get; set; }

        public List<byte> PData { get; set; }

        public uint DataCrc { get; set; }

        public abstract bool IsWatchDogPacket { get; }

        public override string ToString()
        {
            return $"TxSec: {TxSeconds} - {PData.AsHexString()}";
        }
    }
}
