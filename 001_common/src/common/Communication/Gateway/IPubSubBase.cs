namespace common.Communication.Gateway
{
    using GSAP.PacketFormats.Common;
    using System;

    /// <summary>
    /// Ties a subscription or publication to one device and one gateway lease id.
    /// </summary>
    public interface IPubSubBase : IDisposable
    {
        /// <summary>
        /// Gateway Device Lease Id associated with a <see cref="SubscriptionHandler"/>
        /// </summary>
        /// <value>
        /// The lease identifier.
        /// </value>
        uint LeaseId { get; }

        /// <summary>
        /// The Device the lease belongs to
        /// </summary>
        IDevice Device { get; }
    }
}
