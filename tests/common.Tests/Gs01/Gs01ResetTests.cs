/*
 * Checks that a reset that waits for the boot returns only after the simulated device's boot time
 * has passed. It also checks that the reset fails when the device reports a panic or a sensor
 * initialisation error during that boot. Each test sets up the device end of its own Gs01OnLine
 * before connecting, then connects and resets.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using common.ServicePort;
using common.ServicePort.Messages;
using Xunit;

namespace common.Tests.Gs01
{
    public class Gs01ResetTests
    {
        [Fact]
        public async Task ResetWaitsForBootComplete()
        {
            using (var line = new Gs01OnLine())
            {
                line.Device.BootTime = TimeSpan.FromMilliseconds(500);
                await line.Gs01.ConnectAsync(false, false);
                // The stopwatch starts after connecting, so only the reset and its wait are timed;
                // with a 500 ms boot time the reset must take at least 500 ms.
                var clock = Stopwatch.StartNew();

                await line.Gs01.ResetAsync(true);

                Assert.True(clock.Elapsed >= line.Device.BootTime);
            }
        }

        [Fact]
        public async Task PanicWhileBootingFailsTheReset()
        {
            using (var line = new Gs01OnLine())
            {
                // Replaces the device's reaction to an app reset: it acknowledges the request,
                // then at once publishes a panic from the sensor module, so the panic lands inside
                // the boot that the reset waits for.
                line.Device.Handle(ServicePortAttribute.AppReset, request =>
                {
                    line.Device.Send(request.Attribute, eServicePortOperation.Ack);
                    line.Device.Publish(ServicePortAttribute.Panic, (byte)eModuleId.MODULE_ID_SENSOR, 0x2A, 0x00);
                });
                await line.Gs01.ConnectAsync(false, false);

                await Assert.ThrowsAsync<Gs01PanicException>(() => line.Gs01.ResetAsync(true));
            }
        }

        [Fact]
        public async Task SensorInitErrorWhileBootingFailsTheReset()
        {
            using (var line = new Gs01OnLine())
            {
                // The status is placed on the device before connecting, so it is already in place
                // when the reset waits for the boot.
                line.Device.Set(ServicePortAttribute.Get("SENSOR_ATTRID_US_INIT_STATUS"), 0x03);
                await line.Gs01.ConnectAsync(false, false);

                await Assert.ThrowsAsync<SensorInitException>(() => line.Gs01.ResetAsync(true));
            }
        }
    }
}
