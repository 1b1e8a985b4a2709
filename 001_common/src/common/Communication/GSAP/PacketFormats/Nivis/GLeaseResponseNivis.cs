using System;
using common.Communication.GSAP.PacketFormats.Common;
using common.Utilities;
using System.Collections.Generic;

namespace common.Communication.GSAP.PacketFormats.Nivis
{
    /// <summary>
    /// WARNING: THIS IS NOT A REAL LEASE ANYMORE, BUT CONTAINS ONLY A FEW FIELDS OF THE REAL LEASE
    /// WARNING: So far, it is only used by the GSToLocalModelSystemAgent to get the leaseId and duration
    /// WARNING: If you need any other fields, please create real class for Lease, and another for the GSLeaseResponse (the latter might even just re-direct all needed fields)
    /// </summary>
    [Serializable]
    public class GLeaseResponseNivis : GsapMessageNivis , IGLeaseConfirm
    {
        /// <summary>
        /// Reads status, lease id and duration right after the GSAP header; any further bytes are
        /// ignored.
        /// </summary>
        public GLeaseResponseNivis(List<byte> bytes)
            : base(bytes)
        {
            var pos = HeaderSize;
            // Status is one byte; lease id and duration are four bytes each, read in that order.
            Status = (eLeaseResponseStatus)bytes[pos++];
            LeaseId = bytes.AsUint32(ref pos, true);
            LeaseDuration = bytes.AsUint32(ref pos, true);
        }

        public override eGsap.ServiceType ServiceType => eGsap.ServiceType.LeaseResponse;

        /// <summary>
        /// The parsing constructor never sets this.
        /// </summary>
        public override uint DataSize { get; set; }
        public eLeaseResponseStatus Status { get; set; }
        public uint LeaseId { get; set; }
        public uint LeaseDuration { get; set; }
    }
}
