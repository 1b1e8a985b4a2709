/*
 * Provisions the Gs01Device on a pty pair and checks both what the device stores and what the
 * library reads back. It also writes the gateway type by attribute name. It drives the
 * communication factory default, which completes only once the device publishes that attribute.
 * The device's Handle callbacks replace its normal replies, so a test can delay, drop or repeat
 * answers.
 */
using System.Linq;
using System.Threading.Tasks;
using common.Communication;
using common.Communication.GSAP;
using common.ServicePort;
using common.ServicePort.common;
using common.ServicePort.Messages;
using common.Utilities;
using Xunit;

namespace common.Tests.Gs01
{
    public class Gs01ProvisioningTests
    {
        private static readonly ServicePortAttribute FactoryDefault = ServicePortAttribute.CommFactoryDefault;

        [Fact]
        public async Task ProvisionThenReadBackWhatTheDeviceHolds()
        {
            using (var line = new Gs01OnLine())
            {
                var gs01 = line.Gs01;
                // The sixteen join key bytes 0xA0 through 0xAF.
                var joinKey = Enumerable.Range(0xA0, 16).Select(b => (uint8_t)(byte)b).ToArray();
                await gs01.ConnectAsync(false, false);

                await gs01.ProvisionAsync("TANK-7", (ushort)1897, joinKey, eGsap.eGatewayType.NIVIS);
                // Reading the provision info back fills gs01.ProvisionInfo, which the checks below
                // inspect.
                await gs01.ServicePort.WriteAndWaitForAckAsync(new ServicePortMessage(ServicePortAttribute.CommunicationProvisionInfo, eServicePortOperation.Read, null), 1, true);

                // The network id is stored in the first two bytes, most significant first: 0x07 *
                // 256 + 0x69 = 1897.
                Assert.Equal(new byte[] { 0x07, 0x69 }, line.Device.Get(ServicePortAttribute.CommunicationProvisionInfo).Take(2));
                Assert.Equal((ushort)1897, gs01.ProvisionInfo.NetworkIdDecimal);
                Assert.Equal("TANK-7", gs01.ProvisionInfo.TagAsString);
                Assert.Equal(joinKey.AsHexString(), gs01.ProvisionInfo.JoinKeyAsHexString);
                Assert.Equal(ServicePortCommGatewayTypeMessage.eGatewayType.Nivis, await gs01.GetGatewayTypeAsync());
            }
        }

        [Fact]
        public async Task WriteGatewayType()
        {
            using (var line = new Gs01OnLine())
            {
                await line.Gs01.ConnectAsync(false, false);

                // The attribute is named as a string, and the device stores the single type byte.
                await line.Gs01.ServicePort.WriteAndWaitForAckAsync(new ServicePortMessage("ATTRID_COMM_GATEWAY", eServicePortOperation.Write, new[] { (byte)ServicePortCommGatewayTypeMessage.eGatewayType.Nivis }), 1);

                Assert.Equal(new byte[] { 0x01 }, line.Device.Get(ServicePortAttribute.CommConfigGatewayType));
            }
        }

        [Fact]
        public async Task CommunicationFactoryDefaultWaitsForItsPublish()
        {
            using (var line = new Gs01OnLine())
            {
                var published = false;
                // The device acks at once but publishes only 300 ms later.
                line.Device.Handle(FactoryDefault, request =>
                {
                    line.Device.Send(FactoryDefault, eServicePortOperation.Ack);
                    Task.Delay(300).ContinueWith(_ =>
                    {
                        published = true;
                        line.Device.Publish(FactoryDefault);
                    });
                });
                await line.Gs01.ConnectAsync(false, false);

                await line.Gs01.CommunicationFactoryDefaultAsync(0);

                // published is true only if the call waited past the ack for the publish.
                Assert.True(published);
            }
        }

        [Fact]
        public async Task CommunicationFactoryDefaultIsRetriedUntilPublished()
        {
            using (var line = new Gs01OnLine())
            {
                var writes = 0;
                line.Device.Handle(FactoryDefault, request =>
                {
                    // The first write gets no answer at all; only the second is acked and
                    // published.
                    if (++writes > 1)
                    {
                        line.Device.Send(FactoryDefault, eServicePortOperation.Ack);
                        line.Device.Publish(FactoryDefault);
                    }
                });
                await line.Gs01.ConnectAsync(false, false);

                await line.Gs01.CommunicationFactoryDefaultAsync(0);

                // Exactly two writes: one retry after the unanswered first.
                Assert.Equal(2, writes);
            }
        }
    }
}
