/*
 * Parses a lease response. The payload starts right after the 14-byte header and holds one status
 * byte, then the lease id and lease duration as 32-bit values.
 */
using System;
using System.Collections.Generic;
using common.Communication.GSAP.PacketFormats.Nivis;
using common.Utilities;

namespace common.Communication.GSAP.PacketFormats.Yokogawa
{
    [Serializable]
    public class GLeaseResponseYokogawa : GsapMessageYokogawa,
                                          IGLeaseConfirm
    {
        public GLeaseResponseYokogawa(List<byte> bytes)
            : base(bytes)
        {
            // Reading starts at HeaderSize, so the list needs at least HeaderSize + 9 bytes for
            // the status and both 32-bit values.
            int pos = HeaderSize;
            Status = (eLeaseResponseStatus) bytes[pos++];
            LeaseId = bytes.AsUint32(ref pos, true);
            LeaseDuration = bytes.AsUint32(ref pos, true);
        }

        /// <summary>
        /// ServiceType is fixed for this class, so a response built from bytes reports
        /// LeaseResponse whatever those bytes contain.
        /// </summary>
        public override eGsap.ServiceType ServiceType { get { return eGsap.ServiceType.LeaseResponse; } }
        public override uint DataSize { get; set; }

        public eLeaseResponseStatus Status { get; set; }
        public uint LeaseId { get; set; }
        public uint LeaseDuration { get; set; }
    }
}
