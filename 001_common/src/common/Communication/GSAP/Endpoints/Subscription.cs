/*
 * Immutable record of one subscription: lease id, the callback for incoming indications, and the
 * device. Dispose does nothing, so disposing releases nothing.
 */
using System;
using common.Communication.GSAP.PacketFormats.Common;

namespace common.Communication.Gateway
{
    public class Subscription : ISubscription
    {
        public Subscription(uint leaseId, Action<IGIndicationBase> callBack, IDevice device)
        {
            LeaseId = leaseId;
            CallBack = callBack;
            Device = device;
        }

        public IDevice Device { get; }

        public void Dispose() { }
        
        public uint LeaseId { get;}

        public Action<IGIndicationBase> CallBack { get; }
    }
}
