/*
 * Common indication shape: a lease id, two uint time fields TxSeconds and TxuSeconds, payload
 * bytes, and a read-only watchdog flag.
 */
namespace common.Communication.GSAP.PacketFormats.Common
{
    using System.Collections.Generic;

    public interface IGIndicationBase : IGsapMessage
    {
        uint LeaseId { get; set; }

        uint TxSeconds { get; set; }

        uint TxuSeconds { get; set; }

        List<byte> PData { get; set; }

        bool IsWatchDogPacket { get; }
    }
}
