/*
 * A device list request with no payload fields. It derives from GsapMessageBase directly, so it
 * does not run the GsapMessageYokogawa constructor that sets Version to 1.
 */
using common.Communication.GSAP.PacketFormats.Common;
using common.Utilities;

namespace common.Communication.GSAP.PacketFormats.Yokogawa
{
    public class GListReportRequestYoko : GsapMessageBase,
                                          IGListReportRequest
    {
        public override eGsap.ServiceType ServiceType { get { return eGsap.ServiceType.DeviceListRequest; } }

        public override uint DataSize { get; set; }

        public override string ToString()
        {
            return Utility.GetStringFromProperties(this);
        }
    }
}
