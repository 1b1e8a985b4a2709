using common.Communication.GSAP.PacketFormats.Common;

namespace common.Communication.GSAP.PacketFormats.Yokogawa
{
    /// <summary>
    /// A GSAP message with the Yokogawa header (no header CRC).
    /// </summary>
    public interface IGsapMessageYokogawa : IGsapMessage
    {
    }
}
