namespace common.Communication.GSAP.PacketFormats.Nivis
{
    using Common;

    public interface IGsapMessageNivis : IGsapMessage
    {
        /// <summary>
        /// Gets the CRC calculated over the GSAP Header
        /// </summary>
        uint HeaderCrc { get; }
    }

    /// <summary>
    /// 0 and 1 both mean success, 1 with a reduced period, so read LeaseDuration back; 2 to 7 are
    /// failures and 8 to 255 reserved.
    /// </summary>
    public enum eLeaseResponseStatus : byte
    {
        SuccessNewleaseCreatedRenewedOrDeleted = 0,
        SuccessNewleasecreatedorrenewedwithreducedperiod = 1,
        FailureLeasedoesnotexisttorenewordelete = 2,
        FailureNoadditionalleasesavailable = 3,
        FailureNodeviceexistsatnetworkaddress = 4,
        FailureInvalidleasetype = 5,
        FailureInvalidleasetypeinformation = 6,

        /// <summary>
        /// Other Failures
        /// </summary>
        FailureOther = 7
        /* all other values 8-255 reserved */
    }
}
