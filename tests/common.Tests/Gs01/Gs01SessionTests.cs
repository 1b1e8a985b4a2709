/*
 * Checks request and reply handling of a GS01 session over a Gs01OnLine pair. It reads identity
 * attributes into the session's info objects and shows that a NACK fails a read at once. An
 * unanswered request is retried before it times out. A reply still reaches its waiting caller when
 * another receiver throws. A port that was missing at the first attempt can be connected later.
 * The device end records every request it gets, so the tests can count attempts.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using common.Communication;
using common.ServicePort;
using common.ServicePort.Messages;
using Xunit;

namespace common.Tests.Gs01
{
    public class Gs01SessionTests
    {
        [Fact]
        public async Task ConnectThenReadVersionHardwareIdProvisioningAndMac()
        {
            using (var line = new Gs01OnLine())
            {
                var gs01 = line.Gs01;

                await gs01.ConnectAsync(false, false);
                foreach (var attribute in new[] { ServicePortAttribute.VersionAttribute, ServicePortAttribute.HwId, ServicePortAttribute.CommunicationProvisionInfo })
                {
                    // Each read is sent with one retry and awaited; the FirmwareInfo, HardwareInfo
                    // and ProvisionInfo checked below are filled from these replies.
                    await gs01.ServicePort.WriteAndWaitForAckAsync(new ServicePortMessage(attribute, eServicePortOperation.Read, null), 1, true);
                }
                var mac = await gs01.ReadMacAsync();

                Assert.Equal(new Version(3, 5, 1, 0), gs01.FirmwareInfo.VersionNumber);
                Assert.Equal(4711, gs01.HardwareInfo.SerialNumber.Value);
                Assert.Equal("GS01-SN4711", gs01.ProvisionInfo.TagAsString);
                // The MAC bytes must equal those the device holds under the attribute the reply
                // came from.
                Assert.Equal(line.Device.Get(mac.Attribute), mac.MAC.Select(b => (byte)b));
                Assert.True(gs01.HardwareInfo.HasMAC);
            }
        }

        [Fact]
        public async Task NackFailsTheReadWithoutRetry()
        {
            using (var line = new Gs01OnLine())
            {
                line.Device.Nack(ServicePortAttribute.HwId, 0x01);
                await line.Gs01.ConnectAsync(false, false);

                var nack = await Assert.ThrowsAsync<NackException>(() => line.Gs01.ReadAttributeAsync(ServicePortAttribute.HwId));

                Assert.Equal(0x01, nack.ServicePortMessage.Data[0]);
                // A NACK ends the read without a retry: the device saw a single request, and the
                // exception carries the NACK's first data byte, 0x01.
                Assert.Single(line.Device.Requests);
            }
        }

        [Fact]
        public async Task UnansweredRequestTimesOutAfterItsRetries()
        {
            using (var line = new Gs01OnLine())
            {
                line.Device.Ignore(ServicePortAttribute.HwId);
                await line.Gs01.ConnectAsync(false, false);

                await Assert.ThrowsAsync<TimeoutException>(() =>
                    line.Gs01.ServicePort.WriteAndWaitForAckAsync(new ServicePortHardwareMessage(), 2, true, TimeSpan.FromMilliseconds(300)));

                // Two retries mean three requests in all, the first try plus one per retry, before
                // the TimeoutException.
                Assert.Equal(3, line.Device.Requests.Count);
            }
        }

        [Fact]
        public async Task ReplyReachesTheWaiterWhenAnotherReceiverFails()
        {
            using (var line = new Gs01OnLine())
            {
                // a bootloader the library does not know makes GS01Base's own receiver throw on the version reply
                var version = line.Device.Get(ServicePortAttribute.VersionAttribute);
                Encoding.ASCII.GetBytes("GS01 Bootloader 4.0.0\0").CopyTo(version, 72);
                line.Device.Set(ServicePortAttribute.VersionAttribute, version);
                await line.Gs01.ConnectAsync(false, false);

                // Zero retries and a five second timeout: the await must return the altered reply
                // bytes unchanged instead of surfacing the other receiver's exception.
                var reply = await line.Gs01.ServicePort.WriteAndWaitForAckAsync(new ServicePortVersionMessage(), 0, true, TimeSpan.FromSeconds(5));

                Assert.Equal(version, reply.Data.ToArray());
            }
        }

        [Fact]
        public async Task ReplyReachesTheWaiterWhenATextReceiverFails()
        {
            using (var line = new Gs01OnLine())
            {
                // The handler always throws; GetFwRevisionAsync below must still return the
                // firmware text.
                line.Gs01.ServicePort.TextReceived += (sender, e) => throw new InvalidOperationException("text receiver fails");
                await line.Gs01.ConnectAsync(false, false);

                Assert.Equal("GS01 SIL2-GS01-3.5.1.0-f5435c7 Build 2017-11-15T08:43", await line.Gs01.GetFwRevisionAsync());
            }
        }

        [Fact]
        public async Task PortThatFailedToOpenCanBeConnectedOnceItExists()
        {
            using (var line = new Gs01OnLine("-later"))
            {
                // Built with "-later", the line's Port does not exist yet, so the first connect
                // throws an IOException.
                await Assert.ThrowsAnyAsync<IOException>(() => line.Gs01.ConnectAsync(false, false));

                // A symbolic link from Port to HostPort makes the port exist; the same session
                // object then connects without being rebuilt, so the failed attempt left it
                // usable.
                Process.Start("ln", $"-s {line.HostPort} {line.Port}").WaitForExit();
                await line.Gs01.ConnectAsync(false, false);

                Assert.Equal("GS01 SIL2-GS01-3.5.1.0-f5435c7 Build 2017-11-15T08:43", await line.Gs01.GetFwRevisionAsync());
            }
        }
    }
}
