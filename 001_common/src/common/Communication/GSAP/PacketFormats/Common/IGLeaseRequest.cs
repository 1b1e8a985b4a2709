/*
 * Lease request contract; LeaseOp chooses between creating and deleting a lease.
 */
namespace common.Communication.GSAP.PacketFormats.Common
{
    public interface IGLeaseRequest : IGsapMessage
    {
        uint LeaseId { get; set; }

        uint LeaseDuration { get; set; }

        eGsap.EnumGLeaseRequest.LeaseType LeaseType { get; set; }

        byte ProtocolType { get; set; }

        IDevice Device { get; set; }

        eLeaseOperation LeaseOp { get; set; }
    }

    /// <summary>
    /// Backed by uint; only the values 0 and 2 have names.
    /// </summary>
    public enum eLeaseOperation : uint
    {
        Create = 0,
        Delete = 2
    }
}
