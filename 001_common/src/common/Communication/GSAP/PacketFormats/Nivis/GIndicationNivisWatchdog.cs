/*
 * Watchdog indication: GIndicationNivisBase parses it exactly like the publish indication, but it
 * has its own ServiceType and IsWatchDogPacket returns true.
 */
namespace common.Communication.GSAP.PacketFormats.Nivis
{
    using System.Collections.Generic;

    /// <summary>
    /// GSAP watchdog indication packet.
    /// </summary>
    [System.Serializable]
    public class GIndicationNivisWatchdog : GIndicationNivisBase
    {
        /// <inheritdoc />
        public override eGsap.ServiceType ServiceType => eGsap.ServiceType.WatchdogIndication;
        public override bool IsWatchDogPacket => true;

        /// <inheritdoc />
        public GIndicationNivisWatchdog()
        {
        }

        public GIndicationNivisWatchdog(List<byte> bytes)
            : base(bytes)
        { }
    }
}
