/*
 * Reads and wipes the event log of the Gs01Device on a pty pair. The reader must turn the device's
 * 16-bit record indices into ever-growing ids. A wipe removes the oldest records. A nacked wipe is
 * retried a bounded number of times and then fails with NackException.
 */
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using common.ServicePort;
using common.ServicePort.Messages;
using Xunit;

namespace common.Tests.Gs01
{
    public class Gs01EventLogTests
    {
        private static readonly ServicePortAttribute Wipe = ServicePortAttribute.Get("EVENTLOG_ATTRID_WIPE");

        [Fact]
        public async Task ReadTheLatestRecords()
        {
            using (var line = new Gs01OnLine())
            {
                // more events than the 16-bit record index counts: the latest indices run 65533..65535, 0..1
                for (var i = 0; i < 65537; i++)
                {
                    line.Device.LogEvent(4, eModuleId.MODULE_ID_SENSOR, 0x01);
                }
                line.Device.LogEvent(3, eModuleId.MODULE_ID_HAL, 0x21, Encoding.ASCII.GetBytes("battery low"));
                await line.Gs01.ConnectAsync(false, false);

                var records = await line.Gs01.ReadEventlogRecordsAsync(5);

                // There are 65538 events in all with ids starting at 1, so the five latest are
                // 65534 through 65538.
                Assert.Equal(new uint[] { 65534, 65535, 65536, 65537, 65538 }, records.Select(r => r.Id));
                var latest = records.Last();
                // Level 3 is reported as the warning level, and the ASCII data comes back as text.
                Assert.Equal(("EVENTLOG_LL_WARNING", eModuleId.MODULE_ID_HAL, 0x21, "battery low"), (latest.LevelText, latest.ModuleId, latest.Code, latest.DataAsText));
            }
        }

        [Fact]
        public async Task WipeTheOldestRecords()
        {
            using (var line = new Gs01OnLine())
            {
                for (var i = 0; i < 5; i++)
                {
                    line.Device.LogEvent(4, eModuleId.MODULE_ID_SENSOR, 0x01);
                }
                await line.Gs01.ConnectAsync(false, false);

                // Wiping three of five records leaves ids 4 and 5, so the remaining records keep
                // their numbers.
                await line.Gs01.EventLogWipeAsync(3);

                Assert.Equal(new uint[] { 4, 5 }, (await line.Gs01.ReadEventlogRecordsAsync(10)).Select(r => r.Id));
            }
        }

        [Fact]
        public async Task WipeIsRetriedOnNackUpToFiveTimes()
        {
            using (var line = new Gs01OnLine())
            {
                var nacks = 2;
                // The device nacks while nacks is still positive and acks after that.
                line.Device.Handle(Wipe, request => line.Device.Send(Wipe, nacks-- > 0 ? eServicePortOperation.Nack : eServicePortOperation.Ack, 0x05));
                await line.Gs01.ConnectAsync(false, false);

                await line.Gs01.EventLogWipeAsync(1);
                // Two nacks and then one ack make three requests.
                Assert.Equal(3, line.Device.Requests.Count(r => r.Attribute == Wipe));

                nacks = int.MaxValue;
                await Assert.ThrowsAsync<NackException>(() => line.Gs01.EventLogWipeAsync(1));
                // When no ack ever comes, the first try plus five retries add six requests before
                // NackException.
                Assert.Equal(3 + 6, line.Device.Requests.Count(r => r.Attribute == Wipe));
            }
        }
    }
}
