/*
 * A device list request with no payload fields. It is built on GsapMessageYokogawa, so the
 * parameterless constructor gets Version 1, and DataSize stays at its default of 0 until someone
 * assigns it.
 */
using System;
using common.Communication.GSAP.PacketFormats.Common;

namespace common.Communication.GSAP.PacketFormats.Yokogawa
{
    [Serializable]
    public class GListReportRequestYokogawa : GsapMessageYokogawa, IGListReportRequest
    {
       
        public override eGsap.ServiceType ServiceType {
            get { return eGsap.ServiceType.DeviceListRequest; }
        }
        public override uint DataSize { get; set; }

        public GListReportRequestYokogawa()
        {
        }
    }
}
