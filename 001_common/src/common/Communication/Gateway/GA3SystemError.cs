using common.Communication.GSAP;

namespace common.Communication.Gateway
{
    /// <summary>
    /// Status codes a Yokogawa gateway answers GSAP requests with, beyond the GSAP response status codes.
    /// </summary>
    public static class GA3SystemError
    {
        /// <summary>
        /// The client lease of the request has expired: the client must renew it.
        /// </summary>
        public const byte SessionLeaseTimeExpiration = (byte)eGsap.eResponseStatusCode.INVALID_LEASE;
    }
}
