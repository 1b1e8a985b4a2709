/*
 * Parses a session response that begins at Position, the offset left by the base constructor.
 * Fields are read in a fixed order: a status byte, a 32-bit SessionDuration, a 16-bit Capacity, a
 * 32-bit ServiceCapability, then ten 16-bit limits. That is 31 bytes in all. The final offset is
 * written back to Position, so code after the constructor can continue from where parsing stopped.
 */
using System;
using System.Collections.Generic;
using common.Communication.GSAP.PacketFormats.Common;
using common.Communication.GSAP.PacketFormats.Nivis;
using common.Utilities;

namespace common.Communication.GSAP.PacketFormats.Yokogawa
{
    [Serializable]
    public class GSessionResponseYokogawa : GsapMessageYokogawa,
                                            IGSessionResponse
    {
        public GSessionResponseYokogawa()
        {
        }

        public GSessionResponseYokogawa(List<byte> bytes)
            : base(bytes)
        {
            // This parse starts from Position, unlike the lease and publish parsers, which start
            // at HeaderSize.
            int p = Position;
            Status = bytes[p++];
            // Every multi-byte read passes the same true flag, so all fields share one byte order.
            // Reordering these lines breaks the parse, because each read advances p.
            SessionDuration = bytes.AsInt32(ref p, true);
            Capacity = bytes.AsInt16(ref p, true);
            ServiceCapability = bytes.AsUint32(ref p, true);
            ConcurrentSessionsSupported = bytes.AsInt16(ref p, true);
            MinDurationOfSessionsSupported = bytes.AsInt16(ref p, true);
            SessionExpirationDueToInactivity = bytes.AsInt16(ref p, true);
            MaxOutstandingCSrequests = bytes.AsInt16(ref p, true);
            MaxPollingFrequencyPerSession = bytes.AsInt16(ref p, true);
            MinLeaseRequestFrequency = bytes.AsInt16(ref p, true);
            MaxCommittedBurstOfCSforAperiodicLeases = bytes.AsInt16(ref p, true);
            MaxExcessBurstOfCSforAperiodicLeases = bytes.AsInt16(ref p, true);
            MaxSizeOfCSrequestApduSupported = bytes.AsInt16(ref p, true);
            MaxNumberOfConcatenatedCSrequestsPerApdu = bytes.AsInt16(ref p, true);
            // Without this write-back, Position would still point at the start of the payload.
            Position = p;
        }

        public override eGsap.ServiceType ServiceType { get { return eGsap.ServiceType.SessionResponse; } }

        public override uint DataSize { get; set; }
        public byte Status { get; set; }

        public int SessionDuration { get; set; }

        public short Capacity { get; set; }
        public uint ServiceCapability { get; set; }

        public short ConcurrentSessionsSupported { get; set; }
        public short MinDurationOfSessionsSupported { get; set; }
        public short SessionExpirationDueToInactivity { get; set; }
        public short MaxOutstandingCSrequests { get; set; }
        public short MaxPollingFrequencyPerSession { get; set; }
        public short MinLeaseRequestFrequency { get; set; }
        public short MaxCommittedBurstOfCSforAperiodicLeases { get; set; }
        public short MaxExcessBurstOfCSforAperiodicLeases { get; set; }
        public short MaxSizeOfCSrequestApduSupported { get; set; }
        public short MaxNumberOfConcatenatedCSrequestsPerApdu { get; set; }
    }
}
