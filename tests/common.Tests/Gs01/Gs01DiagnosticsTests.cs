/*
 * Reads a daily diagnostics entry from the Gs01Device on a pty pair. It checks that the entry's
 * header, its item attributes and its decoded counter values all come back intact. The entry is
 * longer than one reply from the device.
 */
using System.Linq;
using System.Threading.Tasks;
using common.Diagnostics;
using common.ServicePort;
using common.ServicePort.common;
using Xunit;

namespace common.Tests.Gs01
{
    public class Gs01DiagnosticsTests
    {
        [Fact]
        public async Task ReadADiagnosticsEntryAndDecodeIt()
        {
            using (var line = new Gs01OnLine())
            {
                var counters = ServicePortAttribute.Get("SENSOR_ATTRID_DIAG_COUNTERS");
                var battery = ServicePortAttribute.Get("SERVICEPORT_ATTRID_BATTERY_INFO");
                // Twelve bytes that decode as the three counters 1000, 2 and 3, as the final
                // checks assert.
                line.Device.Set(counters, 0xE8, 0x03, 0, 0, 2, 0, 0, 0, 3, 0, 0, 0);
                line.Device.Set(battery, 1, 2, 0x10, 0, 0x20, 0, 0x30, 0, 0x40, 0, 0x50, 0);
                line.Device.AppendDiagnosticsEntry(eDiag.HOURLY_ENTRY, 1, counters);
                // 43 bytes: more than the device sends in one reply
                line.Device.AppendDiagnosticsEntry(eDiag.DAILY_ENTRY, 600000000, counters, battery);
                await line.Gs01.ConnectAsync(false, false);

                // Index 0 of the daily entries; the full read joins as many replies as the 43
                // bytes need.
                var entry = await line.Gs01.ReadDiagnosticsEntryFullAsync(eDiag.DAILY_ENTRY, 0);

                // EntryId is 2 because the daily entry was appended after the hourly one.
                Assert.Equal((2u, 600000000u, 43), (entry.EntryId, entry.TAI, (int)entry.ByteCount));
                Assert.Equal(new[] { counters, battery }, entry.Items.Select(item => item.Attribute));
                var decoded = entry.Items[0].DecodedData;
                Assert.Equal(new uint[] { 1000, 2, 3 }, new[] { "ultrasonic_triggers", "transitions_to_normal_state", "power_failures" }.Select(key => (uint)(uint32_t)decoded[key]));
                // The battery item is compared as raw bytes against what the device holds.
                Assert.Equal(line.Device.Get(battery), entry.Items[1].Data);
            }
        }
    }
}
