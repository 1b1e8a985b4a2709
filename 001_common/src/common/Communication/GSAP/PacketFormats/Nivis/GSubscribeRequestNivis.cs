/*
 * Builds a subscribe request that carries only a lease id after the common header and header CRC.
 * DataSize always reports 8.
 */
using System.Collections.Generic;
using common.Communication.GSAP.Util;
using common.Utilities;

namespace common.Communication.GSAP.PacketFormats.Nivis
{
    [System.Serializable]
    public class GSubscribeRequestNivis : GsapMessageNivis
    {
        private const uint Subscribe = 8;

        public override List<byte> AsBytes()
        {
            var result = base.AsBytes();
            result.AddRangeN(LeaseId);
            return result;
        }

        public override eGsap.ServiceType ServiceType => eGsap.ServiceType.SubscribeRequest;

        public override uint DataSize
        {
            // Assigned values are dropped, so the size cannot change.
            get { return Subscribe; }
            // ReSharper disable once ValueParameterNotUsed
            set { }
        }


        public uint LeaseId { get; set; }

        public uint DataCrc { get; set; }
    }
}
