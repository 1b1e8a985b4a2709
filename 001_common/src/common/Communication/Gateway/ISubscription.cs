namespace common.Communication.Gateway
{
    using GSAP.PacketFormats.Common;
    using System;

    /// <summary>
    /// Per IGateway.SubscribeAsync, dispose a subscription before disposing the gateway.
    /// </summary>
    public interface ISubscription : IPubSubBase, IDisposable
    {
        /// <summary>
        /// The function to be called when a new indication from the Device arrives via the gw.
        /// </summary>
        Action<IGIndicationBase> CallBack { get;  }
    }
}
