/*
 * Carries only a message, handed straight to the IsaException base.
 */
using common.Communication.Gateway;

namespace common.Communication.GSAP.PacketFormats.Common
{
    public class ClientServerResponseException : IsaException
    {
        public ClientServerResponseException(string message) : base(message) { }
    }
}
