/*
 * Checks that the Yokogawa device, BBR and gateway status decoders turn raw status bytes into
 * their display text.
 */
using System.Collections.Generic;
using common.Communication.DataFormat;
using Xunit;

namespace common.Tests.Diagnostics
{
    public class YokogawaStatusDecoderTests
    {
        [Fact]
        public void DeviceBbrAndGatewayStatusesAreDecoded()
        {
            // The last two bytes are read big-endian: 0x02 × 256 + 0xDA = 512 + 218 = 730 days.
            Assert.Equal("Device is connected, Expected battery Life: 730 days",
                         YokogawaDeviceStatus.DecodeBytes(new List<byte> { 0, 0, 0, 0, 0x02, 0xDA }));
            Assert.Equal("BBR is Not Connected", YokogawaBbrStatus.DecodeBytes(new List<byte> { 0, 0, 0, 1 }));
            Assert.Equal("GW1-OK,GW1-Active,GW2-Error,GW2-Standby,WD - Not All devices Joined",
                         YokogawaGwStatus.DecodeBytes(new List<byte> { 0, 0, 0, 0, 0, 1, 0, 1, 0, 2, 0, 1 }));
        }
    }
}
