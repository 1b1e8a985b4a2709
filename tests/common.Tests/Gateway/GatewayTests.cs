using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using common.Communication.DataFormat;
using common.Communication.Gateway;
using common.Communication.GSAP.PacketFormats.Common;
using common.Communication.GSAP.PacketFormats.Yokogawa;
using common.Communication.ISA100.Generic;
using common.Tests.Support;
using common.Utilities;
using GsapGatewayStandIn;
using Xunit;
using static common.Communication.GSAP.eGsap;

namespace common.Tests.Gateway
{
    /// <summary>
    /// The gateway client against the GSAP gateway stand-in. The stand-in listens on the gateway's fixed port, so every
    /// test that starts one belongs to the collection <see cref="GatewayCollection.Name"/>.
    /// </summary>
    [Collection(GatewayCollection.Name)]
    public sealed class GatewayTests : IDisposable
    {
        private const string Tag = "GS01-0001";
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "gateway-" + Guid.NewGuid().ToString("N"));
        private GsapGateway _standIn;
        private IGateway _gw;

        private async Task<(GsapDevice, IDevice)> ConnectAsync(eGatewayType type)
        {
            Registrations.EnsureRegistered();
            _standIn = new GsapGateway(type == eGatewayType.NIVIS ? GsapHeader.Nivis : GsapHeader.Yokogawa);
            var device = _standIn.Add(new GsapDevice(Tag, 1));
            _gw = GatewayFactory.Create(type);
            _gw.IpAddress = "127.0.0.1";
            await _gw.ConnectAsync();
            return (device, await _gw.GetDeviceAsync(Tag));
        }

        public void Dispose()
        {
            _gw?.Dispose();
            _standIn?.Dispose();
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }

        private static CancellationToken Soon => new CancellationTokenSource(TimeSpan.FromSeconds(10)).Token;

        private static byte[] Pv(float value) => new byte[] { 0x80 }.Concat(value.AsBytes(true)).ToArray();

        [Theory]
        [InlineData(eGatewayType.YOKOGAWA)]
        [InlineData(eGatewayType.NIVIS)]
        public async Task ConnectOpensASessionAndListsTheDevices(eGatewayType type)
        {
            var (device, found) = await ConnectAsync(type);
            Assert.True(_gw.IsConnected);
            Assert.True(found.IsJoined && _gw.IsJoined(found) && found.IsZalleNoDevice);
            Assert.Equal(device.Eui64, found.UniqueDeviceId);
            Assert.Equal(device.SerialNo, found.SerialNo.ToString());

            _standIn.Add(new GsapDevice("GS01-0002", 2) { Joined = false });
            await _gw.GetDeviceListAsync();
            Assert.Equal(2, _gw.Devices.Count);
            Assert.False(await _gw.IsJoinedAsync("GS01-0002"));
        }

        [Theory]
        [InlineData(eGatewayType.YOKOGAWA)]
        [InlineData(eGatewayType.NIVIS)]
        public async Task ALeaseThenAWriteAndAReadOfADeviceAttribute(eGatewayType type)
        {
            var (device, found) = await ConnectAsync(type);

            var written = await _gw.WriteAttributeToDeviceAsync(found, 5, 1, new List<byte> { 1, 2, 3 });
            Assert.Equal(0, written.Status);
            Assert.Equal(eServiceFeedbackcode.SfcSuccess, written.GsResponseData.ServiceFeedbackCode);
            Assert.Equal(new byte[] { 1, 2, 3 }, device.Get(5, 1));

            var read = await _gw.IsaReadAsync(found, eIsaZalleNoObjectIds.Custom, 1);
            Assert.Equal(new byte[] { 1, 2, 3 }, read.Data);
            Assert.Equal(eServiceFeedbackcode.SfcInvalidAttribute, (await _gw.IsaReadAsync(found, eIsaZalleNoObjectIds.Custom, 2)).ServiceFeedbackCode);
            Assert.Equal(1, _standIn.LeasesGranted[(byte)EnumGLeaseRequest.LeaseType.Client]);
        }

        [Theory]
        [InlineData(eGatewayType.YOKOGAWA)]
        [InlineData(eGatewayType.NIVIS)]
        public async Task SubscribeDecodesAPublicationAndLogsItToCsv(eGatewayType type)
        {
            var (device, found) = await ConnectAsync(type);
            device.Publishes((1, 67, 4), (6, 1, 5), (7, 1, 5));
            device.Set(1, 67, 0, 0, 0, 0x20); // the diag status
            device.Set(6, 1, Pv(12.5f));
            device.Set(3, 5, 2); // of the three listed, only the diag status and the methane are published

            var handler = new SubscriptionHandler(_gw, found, 30, 40, GsFolder.Create(_folder));
            await _gw.ReadStructureAndSubscribeAsync(found, 30, 40, handler);
            var update = handler.WaitForUpdateDecodedAsync(Soon);
            Assert.Equal(1, _standIn.Publish(device));
            var decoded = await update;
            handler.Stop();

            Assert.Equal(2, decoded.Count);
            Assert.Equal(12.5f, handler.PvMethane.Value);
            Assert.True(handler.PvMethane.Status.IsGood);
            Assert.Null(handler.PvPropane);
            Assert.Equal("00000020", ((WciDiagStatus)decoded.PickSpecificType(eIsaZalleNoObjectIds.UAPMO, 67)).RawAsText);
            var csv = File.ReadAllLines(Directory.GetFiles(Path.Combine(_folder, "PublishData", "127.0.0.1")).Single());
            Assert.Equal(ZalleNoDataFormatCollection.CsvStringHeader(), csv[0]);
            Assert.Equal(decoded.ToCsvString(), csv[1]);
            Assert.Contains(",1,0,Good", csv[1]);
            Assert.Contains(",12.5,", csv[1]);
        }

        [Fact]
        public async Task APublishedValueOverTheHighHighLevelRaisesAnAlarm()
        {
            var (device, _) = await ConnectAsync(eGatewayType.YOKOGAWA);
            device.Publishes((6, 1, 5));
            device.Set(6, 1, Pv(45f));
            var handlers = new ObservableUICollection<ISubscriptionHandlerView>();

            await _gw.SubscribeAllAsync(handlers, GsFolder.Create(_folder), 30, 40);
            var handler = (SubscriptionHandler)handlers.Single();
            Assert.Equal(eAlarmState.None, handler.AlarmState);
            var update = handler.WaitForUpdateAsync(Soon);
            _standIn.Publish(device);
            await update;
            handler.Stop();
            Assert.Equal(eAlarmState.HighHigh_Alarm, handler.AlarmState);
        }

        [Fact]
        public async Task AClientPublicationReachesTheDevice()
        {
            var (device, found) = await ConnectAsync(eGatewayType.YOKOGAWA);
            var received = new TaskCompletionSource<byte[]>();
            device.OnPublish = data => received.TrySetResult(data);

            await _gw.PublishAsync(found, new GPublishRequestYokogawa { PData = { 1, 7, 0x80, 0x41 } });
            Assert.Same(received.Task, await Task.WhenAny(received.Task, Task.Delay(10000)));
            Assert.Equal(new byte[] { 1, 7, 0x80, 0x41 }, await received.Task);
        }

        [Theory]
        [InlineData(eGatewayType.YOKOGAWA)]
        [InlineData(eGatewayType.NIVIS)]
        public async Task TheBatteryIsRead(eGatewayType type)
        {
            var (device, found) = await ConnectAsync(type);
            device.Set(1, (ushort)eUapmoAttr.EnergyLeftMirror, 0x01, 0x6D); // 365 days left
            var updated = new TaskCompletionSource<bool>();

            using (var battery = new BatteryHandler(_gw, found, () => updated.TrySetResult(true)))
            {
                battery.Run();
                Assert.Same(updated.Task, await Task.WhenAny(updated.Task, Task.Delay(10000)));
                Assert.Equal("6", battery.BatteryLeft);
            }
        }

        [Fact]
        public async Task DiagnosticsAreReadInChunks()
        {
            var (device, found) = await ConnectAsync(eGatewayType.YOKOGAWA);
            var entry = new List<byte>();
            entry.AddRange(BitConverter.GetBytes(7u)); // entry id
            entry.AddRange(BitConverter.GetBytes(0u)); // TAI
            entry.AddRange(BitConverter.GetBytes((ushort)80)); // byte count
            entry.Add(0); // items
            entry.AddRange(new byte[69]);
            var hourly = (ushort)eUapmoAttr.GS01DiagHourly;
            device.Set(1, hourly, entry.Take(74).ToArray());
            device.Set(1, hourly, 74 << 6, 0, entry.Skip(74).ToArray()); // the device takes the buffer offset from bits 15..6 of index 1
            device.Set(1, (ushort)eUapmoAttr.GS01DiagCount, 3, 2, 1);

            var count = await _gw.IsaReadDiagnosticsCountAsync(found);
            Assert.Equal(new[] { 3, 2, 1 }, new[] { count.HourlyCnt, count.DailyCnt, count.MonthlyCnt }.Select(c => (int)c));
            var info = await _gw.IsaReadDiagnosticsItemFullAsync(found, eUapmoAttr.GS01DiagHourly);
            Assert.Equal(7u, info.EntryId);
            Assert.Equal(entry, info.RawData);
        }

        [Fact]
        public async Task ABadResponseStatusFailsTheRead()
        {
            var (device, found) = await ConnectAsync(eGatewayType.YOKOGAWA);
            device.GatewayStatus = (byte)eResponseStatusCode.COMM_FAILED;

            await Assert.ThrowsAsync<IsaException>(() => _gw.IsaReadAsync(found, 1, 1, ignoreBypassedEx: false));
        }

        [Theory]
        [InlineData(eGatewayType.YOKOGAWA)]
        [InlineData(eGatewayType.NIVIS)]
        public async Task AnExpiredLeaseIsRenewedAndTheReadRepeated(eGatewayType type)
        {
            var (device, found) = await ConnectAsync(type);
            device.Set(1, 1, 9);
            await _gw.IsaReadAsync(found, 1, 1);

            _standIn.ExpireLeases();
            Assert.Equal(new byte[] { 9 }, (await _gw.IsaReadAsync(found, 1, 1)).Data);
            Assert.Equal(2, _standIn.LeasesGranted[(byte)EnumGLeaseRequest.LeaseType.Client]);
        }

        [Fact]
        public async Task ADeviceThatIsNotThereIsNotFound()
        {
            await ConnectAsync(eGatewayType.YOKOGAWA);

            await Assert.ThrowsAsync<DeviceNotFoundException>(() => _gw.GetDeviceAsync("GS01-0009", tries: 1));
        }
    }
}
