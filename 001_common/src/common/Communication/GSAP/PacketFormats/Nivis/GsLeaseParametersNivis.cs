using System.Collections.Generic;
using common.Utilities;

namespace common.Communication.GSAP.PacketFormats.Nivis
{
    /// <summary>
    /// Lease parameter block written at the end of a lease request.
    /// </summary>
    public class GsLeaseParametersNivis
    {
        public byte TransferMode { get; set; }
        public byte UpdatePolicy { get; set; }
        /// <summary>
        /// Signed, so the negative defaults set by the lease request, -4 and -1, fit.
        /// </summary>
        public short PeriodicOrCommittedBurst { get; set; }
        public short ExcessBurst { get; set; }
        public byte Phase { get; set; }
        /// <summary>
        /// Specifies the number of superframe intervals (one or more) to wait before declaring a lease inactive
        /// because of missing communications.
        /// Must be indentical for the configuration of the proxy and gateway as this may cause
        /// the lease to be terminated.
        /// </summary>
        public byte stalelimit { get; set; }
        public short connectionInfoSize { get; set; }

        public override string ToString()
        {
            return this.GetStringFromProperties();
        }

        public List<byte> AsBytes()
        {
            // Layout: transfer mode, update policy, both bursts, phase, stale limit, then
            // connection info size.
            var ret = new List<byte>()
            {
                TransferMode,
                UpdatePolicy,
            };
            ret.AddRangeN(PeriodicOrCommittedBurst);
            ret.AddRangeN(ExcessBurst);
            ret.Add(Phase);
            ret.Add(stalelimit);
            ret.AddRangeN(connectionInfoSize);
            return ret;
        }
    }
}
