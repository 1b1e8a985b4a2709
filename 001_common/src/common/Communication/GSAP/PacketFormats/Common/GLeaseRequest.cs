/*
 * Lease request message whose fields are plain settable properties with a fixed lease service
 * type.
 */
namespace common.Communication.GSAP.PacketFormats.Common
{
    /// <summary>
    /// Generic Implementation of GSAP Lease request.
    /// </summary>
    public class GLeaseRequest : GsapMessageBase, IGLeaseRequest
    {
        public GLeaseRequest()
        {}

        /// <summary>
        /// leaseId defaults to 0 when omitted; duration, protocol type and lease operation keep
        /// their defaults until assigned.
        /// </summary>
        public GLeaseRequest(IDevice device, eGsap.EnumGLeaseRequest.LeaseType leaseType, uint leaseId = 0)
        {
            Device = device;
            LeaseType = leaseType;
            LeaseId = leaseId;
        }

        #region Overrides of GsapMessageBase
        public override eGsap.ServiceType ServiceType { get; } = eGsap.ServiceType.LeaseRequest;

        public override uint DataSize { get; set; }
        public uint LeaseId { get; set; }

        public uint LeaseDuration { get; set; }
        public eGsap.EnumGLeaseRequest.LeaseType LeaseType { get; set; }
        public byte ProtocolType { get; set; }
        public IDevice Device { get; set; }
        public eLeaseOperation LeaseOp { get; set; }
        #endregion
    }
}
