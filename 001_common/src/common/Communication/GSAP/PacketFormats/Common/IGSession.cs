/*
 * Session contracts; both carry an int SessionDuration, the request adds NetworkId and the
 * response a Status byte.
 */
namespace common.Communication.GSAP.PacketFormats.Common
{
    public interface IGSessionRequest : IGsapMessage
    {
        int SessionDuration { get; set; }

        ushort NetworkId { get; set; }
    }

    public interface IGSessionResponse : IGsapMessage
    {
        byte Status { get; set; }

        int SessionDuration { get; set; }
    }
}
