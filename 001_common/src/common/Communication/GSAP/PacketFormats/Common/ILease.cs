/*
 * Lease data used by requests; LeaseType is read-only here, unlike IGLeaseRequest.
 */
namespace common.Communication.GSAP.PacketFormats.Common
{
    public interface ILease
    {
        uint LeaseId { get; set; }

        eGsap.EnumGLeaseRequest.LeaseType LeaseType { get; }

        IDevice Device { get; set; }
    }
}
