namespace common.Communication.GSAP.PacketFormats.Nivis
{
    using Common;

    /// <summary>
    /// Confirmation for Lease operations are data-variable in length
    /// </summary>
    public interface IGLeaseConfirm : IGsapMessage
    {
        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        eLeaseResponseStatus Status { get; set; }

        /// <summary>
        /// Gets or sets a value for this GSAP connection.
        /// Lease_Id together with Remote Srvice_Point comprises the unique identifier
        /// for a given client - device - lease session.
        /// There can only be one client for set of Remote Service_Point + Lease_Id.
        /// </summary>
        /// <value>
        /// For Status = 0, 1, 2, ranges from 0x0000_0001 through 0xFFFF_FFFF. For all other statuses, the value shall reflect the value received in
        /// the request.
        /// </value>
        uint LeaseId { get; set; }

        /// <summary>
        /// Gets or sets the duration of the lease in seconds.
        /// </summary>
        /// <value>
        /// For Status = 0, 1, 2, the value shall reflect the value received in the
        /// request. If the request value is 0, then the return value shall be the maximum lease time allocated to the
        /// client by the gateway. For Status >=3, the value shall reflect the value received in the request.
        /// </value>
        /// <remarks>
        /// Note that the behavior is different from previous software versions, e.g. 1.x.x
        /// </remarks>
        uint LeaseDuration { get; set; }
    }
}
