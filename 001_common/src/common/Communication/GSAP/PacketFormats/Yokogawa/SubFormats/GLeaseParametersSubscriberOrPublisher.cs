/*
 * The parameters of a subscriber or publisher lease: Period as a 16-bit value, then Phase and
 * StaleLimit as single bytes, 4 bytes in all. The defaults are 8, 0 and 30. The lease request sets
 * Period to 2 for subscribers.
 */
using System.Collections.Generic;
using common.Utilities;

namespace common.Communication.GSAP.PacketFormats.Yokogawa.SubFormats
{
    public class GLeaseParametersSubscriberOrPublisher : IGLeaseParameters
    {
        public byte Phase { get; set; }

        public override string ToString()
        {
            return Utility.GetStringFromProperties(this);
        }

        public List<byte> AsBytes()
        {
            var list = new List<byte>();
            // Period takes two bytes through AddRangeN, while Phase and StaleLimit take one byte
            // each through Add.
            list.AddRangeN(Period);
            list.Add(Phase);
            list.Add(StaleLimit);
            return list;
        }

        public short Period { get; set; } = 8;
        public byte StaleLimit { get; set; } = 30;
    }
}
