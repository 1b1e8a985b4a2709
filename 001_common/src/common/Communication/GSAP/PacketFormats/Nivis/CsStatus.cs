namespace common.Communication.GSAP.PacketFormats.Nivis
{
    /// <summary>
    /// Only Success is 0 and every nonzero value is a failure; 5 to 255 are reserved, so compare
    /// against Success rather than listing failures.
    /// </summary>
    public enum CsStatus : byte
    {
        Success = 0,

        /// <summary>
        /// Failure – response buffer not used. See Table 123.
        /// </summary>
        FailureUnbuffered = 1,

        /// <summary>
        /// Failure – Fault response delivered in indication message.
        /// </summary>
        FailureBuffered = 2,

        /// <summary>
        /// Failure due to natural lease expiration.
        /// </summary>
        FailureLeaseExpired = 3,

        /// <summary>
        /// Other operation failures such as requesting an invalid method.
        /// </summary>
        FailureOther = 4,

        /// <summary>
        /// Values 5-255  are Reserved
        /// </summary>
    }
}
