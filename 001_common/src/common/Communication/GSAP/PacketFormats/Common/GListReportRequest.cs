/*
 * Device list request with no body fields; only the service type is fixed, and the caller sets the
 * data size.
 */
namespace common.Communication.GSAP.PacketFormats.Common
{
    public class GListReportRequest : GsapMessageBase, IGListReportRequest
    {
        public override uint DataSize { get; set; }

        #region Overrides of GsapMessageBase

        public override eGsap.ServiceType ServiceType { get; } = eGsap.ServiceType.DeviceListRequest;
        #endregion
    }
}
