/*
 * The parameters of a client lease: two signed 16-bit burst values, CommittedBurst then
 * ExcessBurst, both defaulting to −8.
 */
using System.Collections.Generic;
using common.Utilities;

namespace common.Communication.GSAP.PacketFormats.Yokogawa.SubFormats
{
    public class GLeaseParametersClient : IGLeaseParameters
    {
      
        public override string ToString()
        {
            return Utility.GetStringFromProperties(this);
        }

        public List<byte> AsBytes()
        {
            var list = new List<byte>();
            // The order is fixed: CommittedBurst first, then ExcessBurst.
            list.AddRangeN(CommittedBurst);
            list.AddRangeN(ExcessBurst);
            return list;
        }

        public short CommittedBurst { get; set; } = -8;
        public short ExcessBurst { get; set; } = -8;
    }
}
