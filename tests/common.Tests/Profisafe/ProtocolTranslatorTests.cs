/*
 * Runs the PROFIsafe host across the local gateway. Host messages reach the gateway device as
 * writes to custom object 5. A SimuDevice on a BlackChannel answers them, and the answer is
 * published back so the host receives it. The class belongs to the shared gateway collection.
 * Dispose stops the publish loop, disposes the simulation, the gateway and the local server, and
 * deletes the CSV logs the subscription wrote for this tag.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using common.Communication.DataFormat;
using common.Communication.DataFormat.PV;
using common.Communication.Gateway;
using common.Communication.ISA100.Generic;
using common.Communication.Profisafe.Auxiliary;
using common.Communication.Profisafe.DataFormat;
using common.Communication.Profisafe.Message;
using common.Communication.Profisafe.PS_Drivers.Implementations;
using common.Communication.ProtocolTranslator;
using common.Tests.Gateway;
using common.Tests.Support;
using GsapGatewayStandIn;
using Xunit;
using static common.Communication.GSAP.eGsap;

namespace common.Tests.Profisafe
{
    /// <summary>
    /// The PROFIsafe host driver over the gateway stand-in: the device end takes the host's message written to custom
    /// object 5, attribute 1, has a <see cref="SimuDevice"/> answer it, and publishes the answer in its safety item.
    /// </summary>
    [Collection(GatewayCollection.Name)]
    public sealed class ProtocolTranslatorTests : IDisposable
    {
        private const string Tag = "GS01-0010";
        private const ushort Destination = 0x2222;
        /// <summary>
        /// Cancelled in Dispose to end the publish loop and any answer still pending on the
        /// BlackChannel.
        /// </summary>
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();
        private readonly GsapGateway _standIn = new GsapGateway(GsapHeader.Yokogawa);
        private readonly BlackChannel _black = new BlackChannel(isConnected: true);
        private SimuDevice _simu;
        /// <summary>
        /// Starts as a completed task, so Dispose can wait on it even if publishing never began.
        /// </summary>
        private Task _publishing = Task.CompletedTask;
        private IGateway _gw;

        public void Dispose()
        {
            _stop.Cancel();
            // Waits for the publish loop to end before the device and gateway it uses are
            // disposed.
            Task.WaitAny(_publishing);
            _simu?.Dispose();
            _gw?.Dispose();
            _standIn.Dispose();
            // the channel's subscription logs the publications to the user's folder, as the program does
            var log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "PublishData", "127.0.0.1");
            foreach (var csv in Directory.Exists(log) ? Directory.GetFiles(log, "*_" + Tag + ".csv") : new string[0])
            {
                File.Delete(csv);
            }
        }

        private static CancellationToken Soon() => new CancellationTokenSource(TimeSpan.FromSeconds(10)).Token;

        [Fact]
        public async Task HostReachesOkOverTheGatewayAndReceivesTheDevicesPv()
        {
            Registrations.EnsureRegistered();
            // A GS01 publishing the default structure every 20 ms; its safety item holds the answer to the latest request.
            var device = _standIn.Add(new GsapDevice(Tag, 10));
            device.Publishes(PublishPacketStructure.Default().Select(s => ((ushort)s.Obj, s.Attr, s.Size)).ToArray());
            _simu = new SimuDevice(new FPar(Destination), _black) { SimulatePvChangeTimeoutSeconds = 0.3 };
            device.OnWrite = (obj, attr, data) =>
            {
                // Skips the first three bytes of the written data to get the host message. Stores
                // the answer in object 5, attribute 2 after a 0x61 byte, the second written byte
                // and the answer's length, so the next publication carries it.
                var request = new ProfisafeHostMessage(data.Skip(3).ToArray());
                // Blocks on Result inside the write callback, so each write returns only after the
                // simulated device has answered.
                var answer = _black.SendAndWaitForResponseAsync(request, _stop.Token).Result.AsBytes();
                device.Set(5, 2, new byte[] { 0x61, data[1], (byte)answer.Count }.Concat(answer).ToArray());
                return 0;
            };
            _publishing = Task.Run(async () =>
            {
                while (!_stop.IsCancellationRequested)
                {
                    _standIn.Publish(device);
                    await Task.Delay(20);
                }
            });
            _gw = GatewayFactory.Create(eGatewayType.YOKOGAWA);
            _gw.IpAddress = "127.0.0.1";
            await _gw.ConnectAsync();

            var channel = new ProtocolTranslatorPublishSubscribe();
            // The translator channel subscribes to the device found by its tag; HostDriver then
            // uses it where the other tests use a BlackChannel.
            await channel.ConnectAsync(_gw, await _gw.GetDeviceAsync(Tag), Soon());
            using (var host = new HostDriver(new FPar(Destination), channel))
            {
                // Waits for a good PV of 1 from the device, bounded by the ten second token and a
                // max of 100.
                await host.WaitForSpecificValueAsync(new PvGeneric(Isa100StatusByte.eQuality.Good, 1), Soon(), max: 100);

                Assert.True(host.ProfisafeOk());
            }
        }
    }
}
