/*
 * Publish indication: it inherits all parsing from GIndicationNivisBase and differs from the
 * watchdog only in ServiceType and in IsWatchDogPacket returning false.
 */
namespace common.Communication.GSAP.PacketFormats.Nivis
{
    using System.Collections.Generic;

    /// <summary>
    /// GSAP publish indication packet.
    /// </summary>
    [System.Serializable]
    public class GIndicationNivisPublish : GIndicationNivisBase
    {
        /// <inheritdoc />
        public override eGsap.ServiceType ServiceType => eGsap.ServiceType.PublishIndication;
        public override bool IsWatchDogPacket => false;

        public GIndicationNivisPublish()
        {
        }

        public GIndicationNivisPublish(List<byte> bytes)
            : base(bytes)
        { }
    }
}
