/*
 * Parses a subscribe response: a status byte, two time fields, a payload and a trailing data CRC.
 * The payload length is derived from DataSize in the same way as for the indications.
 */
namespace common.Communication.GSAP.PacketFormats.Nivis
{
    using System.Collections.Generic;
    using System.Linq;
    using System;
    using Util;
    using Utilities;

    /// <summary>
    ///     GSAP subscribe response.
    /// </summary>
    [Serializable]
    public class GSubscribeConfirmNivis : GsapMessageNivis
    {
        public GSubscribeConfirmNivis(List<byte> bytes)
            : base(bytes)
        {
            var pos = HeaderSize;
            Status = bytes[pos++];
            TXSeconds = bytes.AsUint32(ref pos, true);
            TXuSeconds = bytes.AsUint32(ref pos, true);
            // Example: with DataSize 40, pos is 27 here, so 40 + 18 − 27 − 4 = 27 payload bytes
            // are taken before the 4-byte CRC.
            PData = bytes.Skip(pos).Take((int) (DataSize + HeaderSize - pos - DataCrcLength)).ToList();
            pos += PData.Count;
            DataCrc = bytes.AsUint32(ref pos, true);
        }

        public override eGsap.ServiceType ServiceType => eGsap.ServiceType.SubscribeResponse;

        public sealed override uint DataSize { get; set; }

        public byte Status { get; set; }

        public uint TXSeconds { get; set; }

        public uint TXuSeconds { get; set; }

        public List<byte> PData { get; set; }

        public uint DataCrc { get; set; }
    }
}
