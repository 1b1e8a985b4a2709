using System.Collections.Generic;

namespace common.Communication.GSAP.PacketFormats.Common
{
    /// <summary>
    /// The GSAP request that opens a session with the gateway; the vendor formats add the session's parameters.
    /// </summary>
    public abstract class SessionRequest : GsapMessageBase
    {
        protected SessionRequest()
        {
        }

        protected SessionRequest(IGSessionRequest genericMessage)
        {
            SessionId = genericMessage.SessionId;
            TransactionId = genericMessage.TransactionId;
        }

        protected SessionRequest(IEnumerable<byte> data) : base(data)
        {
        }

        public override eGsap.ServiceType ServiceType => eGsap.ServiceType.SessionRequest;
    }
}
