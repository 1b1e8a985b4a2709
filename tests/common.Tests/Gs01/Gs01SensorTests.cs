using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using common.ServicePort;
using common.ServicePort.Messages;
using common.Utilities;
using Xunit;

namespace common.Tests.Gs01
{
    public class Gs01SensorTests
    {
        /// <summary>
        /// Looked up by name once; the calibration tests filter the device's recorded requests by
        /// this attribute to find EEPROM writes.
        /// </summary>
        private static readonly ServicePortAttribute Eeprom = ServicePortAttribute.Get("SERVICEPORT_ATTRID_EEPROM_ACCESS");

        [Fact]
        public async Task ForceTheSensorOnThenReadItsOpticalOutput()
        {
            using (var line = new Gs01OnLine())
            {
                line.Device.MethaneLel = 12.5f;
                await line.Gs01.ConnectAsync(false, false);

                // Subscribing the optical output gives WaitForNextOpticalMeasureAsync updates to
                // look at; its predicate passes over measures not yet valid, and the token ends
                // the wait after five seconds.
                await line.Gs01.ForceSensorOnAsync(subscribeAttributes: new[] { ServicePortAttribute.OpticalOut });
                var optical = await line.Gs01.WaitForNextOpticalMeasureAsync(o => o.gascal_out.is_valid, "a valid measurement", TimeSpan.FromSeconds(5).AsCancellationToken());

                Assert.Equal(12.5f, optical.gascal_out.methane_concentration.gas_c_pclel.value);
                Assert.True(optical.last_measured_data.methane_100.Status.IsGood);
            }
        }

        [Fact]
        public async Task WaitForAMeasureThatMeetsACondition()
        {
            using (var line = new Gs01OnLine())
            {
                await line.Gs01.ConnectAsync(false, false);
                await line.Gs01.ForceSensorOnAsync();

                // The change is not awaited, so for the first half second measures still fail the
                // condition and the wait must pass them over until the 20 %LEL arrives, well
                // inside its five seconds.
                _ = Task.Delay(500).ContinueWith(_ => line.Device.MethaneLel = 20f);
                var measure = await line.Gs01.WaitForNextMeasureAsync(m => m.methane_100.Value >= 10f, "methane >= 10 %LEL", TimeSpan.FromSeconds(5));

                Assert.Equal(20f, measure.methane_100.Value);
            }
        }

        [Fact]
        public async Task MeasureThatNeverMeetsItsConditionTimesOut()
        {
            using (var line = new Gs01OnLine())
            {
                await line.Gs01.ConnectAsync(false, false);
                await line.Gs01.ForceSensorOnAsync();

                await Assert.ThrowsAsync<TimeoutException>(() =>
                    line.Gs01.WaitForNextMeasureAsync(m => m.methane_100.Value >= 10f, "methane >= 10 %LEL", TimeSpan.FromMilliseconds(300)));
                // Measures kept arriving during the failed wait and the last one was stored with
                // good status, so the timeout comes from the condition and not from missing data.
                Assert.True(line.Gs01.LastSensorOutput.methane_100.Status.IsGood);
            }
        }

        [Fact]
        public void ASensorOutputReadRequestHasNoOutputToShow()
        {
            // A request built with no reply data has nothing parsed and no diagnostic status.
            var request = new ServicePortSensorOutputMessage();

            Assert.Empty(request.ParsedPayload);
            Assert.Null(request.DiagStatus);
        }

        [Fact]
        public async Task EnsureDefaultCalibrationWritesItWhenItDiffersAndLeavesItWhenEqual()
        {
            using (var line = UnitOfKnownCalibration())
            {
                await line.Gs01.ConnectAsync(true, false);

                // The first call returns false and the second true. The test's name reads this as
                // a write when the stored data differ and no write once they are equal.
                Assert.False(await line.Gs01.EnsureDefaultCalibrationDataAsync());
                Assert.True(await line.Gs01.EnsureDefaultCalibrationDataAsync());

                // Over both calls the device must have recorded exactly two EEPROM writes, told
                // apart by their first data byte, and one calibration reset.
                var writes = line.Device.Requests.Where(r => r.Attribute == Eeprom && r.Operation == eServicePortOperation.Write).ToList();
                Assert.Equal(new byte[] { 0x0F, 0x10 }, writes.Select(w => w.Data[0]));
                Assert.Single(line.Device.Requests, r => r.Attribute == ServicePortAttribute.CalReset);
            }
        }

        [Fact]
        public async Task CalibrationOfAnUnknownUnitIsNotWritten()
        {
            using (var line = UnitOfKnownCalibration())
            {
                // Replaces the MAC set by UnitOfKnownCalibration with one that differs in its last
                // two bytes; the call must then throw before any EEPROM write reaches the device.
                line.Device.Set(ServicePortAttribute.GetMac(new Version(3, 5, 1, 0)), 0x00, 0x22, 0xFF, 0x00, 0x00, 0x02, 0x99, 0x99);
                await line.Gs01.ConnectAsync(true, false);

                await Assert.ThrowsAsync<CalibrationException>(() => line.Gs01.EnsureDefaultCalibrationDataAsync());

                Assert.DoesNotContain(line.Device.Requests, r => r.Attribute == Eeprom && r.Operation == eServicePortOperation.Write);
            }
        }

        /// <summary>A unit of full-diagnostics firmware whose default calibration data the library knows by its MAC.</summary>
        private static Gs01OnLine UnitOfKnownCalibration()
        {
            var line = new Gs01OnLine();
            var version = line.Device.Get(ServicePortAttribute.VersionAttribute);
            // Clears the first 64 bytes of the version reply and writes the ASCII version string
            // there, keeping the rest of the reply as the device had it.
            Array.Clear(version, 0, 64);
            Encoding.ASCII.GetBytes("GS01 GS01-3.5.1.0-f5435c7 Build 2017-11-15T08:43").CopyTo(version, 0);
            line.Device.Set(ServicePortAttribute.VersionAttribute, version);
            line.Device.Set(ServicePortAttribute.GetMac(new Version(3, 5, 1, 0)), 0x00, 0x22, 0xFF, 0x00, 0x00, 0x02, 0x32, 0x8C);
            return line;
        }
    }
}
