/*
 * Runs the client made by GatewayFactory against an in-process GsapGateway on loopback, covering
 * both Yokogawa and Nivis headers where a test is a theory. ConnectAsync returns the device as the
 * GsapGateway holds it together with the client's view of that device. Tests can therefore set
 * attributes on one side and read them through the other. Subscription tests start a wait before
 * calling Publish, then Stop the handler. Dispose releases the client, then the GsapGateway, then
 * deletes the temporary folder that CSV logs go to.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using common.Communication.DataFormat;
using common.Communication.DataFormat.PV;
using common.Communication.Gateway;
using common.Communication.GSAP.MessageFactories;
using common.Communication.GSAP.PacketFormats.Common;
using common.Communication.GSAP.PacketFormats.Nivis;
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
        /// <summary>
        /// The tag of the one device each connect creates; lookups by this tag must find it.
        /// </summary>
        private const string Tag = "GS01-0001";
        /// <summary>
        /// Unique for each test because xUnit builds a new instance of the class per test, so CSV
        /// logs from different tests never mix.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "gateway-" + Guid.NewGuid().ToString("N"));
        private GsapGateway _standIn;
        private IGateway _gw;

        private async Task<(GsapDevice, IDevice)> ConnectAsync(eGatewayType type)
        {
            // The registrations must be in place before the factory and the GsapGateway are built.
            Registrations.EnsureRegistered();
            _standIn = new GsapGateway(type == eGatewayType.NIVIS ? GsapHeader.Nivis : GsapHeader.Yokogawa);
            var device = _standIn.Add(new GsapDevice(Tag, 1));
            _gw = GatewayFactory.Create(type);
            _gw.IpAddress = "127.0.0.1";
            // The GsapGateway is built first so that it is listening when the client connects.
            await _gw.ConnectAsync();
            return (device, await _gw.GetDeviceAsync(Tag));
        }

        public void Dispose()
        {
            // Both are null-conditional because a test can fail before ConnectAsync assigned them.
            _gw?.Dispose();
            _standIn?.Dispose();
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }

        /// <summary>
        /// A fresh token that cancels after ten seconds, so a lost update fails the test instead of
        /// hanging it.
        /// </summary>
        private static CancellationToken Soon => new CancellationTokenSource(TimeSpan.FromSeconds(10)).Token;

        /// <summary>
        /// A process-value payload: one leading byte followed by the float's bytes, as AsBytes
        /// returns them with its flag set.
        /// </summary>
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

            // This device is added after connecting, so the client sees it only once
            // GetDeviceListAsync fetches the list again.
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

            // Writes three bytes to object 5, attribute 1; the check after it reads the value back
            // from the GsapGateway's device.
            var written = await _gw.WriteAttributeToDeviceAsync(found, 5, 1, new List<byte> { 1, 2, 3 });
            Assert.Equal(0, written.Status);
            Assert.Equal(eServiceFeedbackcode.SfcSuccess, written.GsResponseData.ServiceFeedbackCode);
            Assert.Equal(new byte[] { 1, 2, 3 }, device.Get(5, 1));

            var read = await _gw.IsaReadAsync(found, eIsaZalleNoObjectIds.Custom, 1);
            Assert.Equal(new byte[] { 1, 2, 3 }, read.Data);
            // Attribute 2 was never set, so the read returns a response carrying
            // SfcInvalidAttribute instead of throwing.
            Assert.Equal(eServiceFeedbackcode.SfcInvalidAttribute, (await _gw.IsaReadAsync(found, eIsaZalleNoObjectIds.Custom, 2)).ServiceFeedbackCode);
            // A single client lease across the write and both reads shows that the lease is
            // obtained once and then reused.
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

            // The handler writes its CSV log under the temporary folder.
            var handler = new SubscriptionHandler(_gw, found, 30, 40, GsFolder.Create(_folder));
            await _gw.ReadStructureAndSubscribeAsync(found, 30, 40, handler);
            // The wait starts before Publish so that the update it waits for cannot be missed.
            var update = handler.WaitForUpdateDecodedAsync(Soon);
            Assert.Equal(1, _standIn.Publish(device));
            var decoded = await update;
            handler.Stop();

            // Two decoded items, the diag status and the methane; propane is listed but not
            // published, so PvPropane stays null.
            Assert.Equal(2, decoded.Count);
            Assert.Equal(12.5f, handler.PvMethane.Value);
            Assert.True(handler.PvMethane.Status.IsGood);
            Assert.Null(handler.PvPropane);
            // The four bytes set on attribute 67 come back as eight hex digits.
            Assert.Equal("00000020", ((WciDiagStatus)decoded.PickSpecificType(eIsaZalleNoObjectIds.UAPMO, 67)).RawAsText);
            // Exactly one CSV file is written, under PublishData in a folder named after the
            // gateway address. Its first line is the header and its second line is the decoded
            // publication.
            var csv = File.ReadAllLines(Directory.GetFiles(Path.Combine(_folder, "PublishData", "127.0.0.1")).Single());
            Assert.Equal(ZalleNoDataFormatCollection.CsvStringHeader(), csv[0]);
            Assert.Equal(decoded.ToCsvString(), csv[1]);
            Assert.Contains(",1,0,Good", csv[1]);
            Assert.Contains(",12.5,", csv[1]);
        }

        /// <summary>
        /// Connects, and subscribes a handler with the default alarm levels to a device that publishes its methane.
        /// </summary>
        private async Task<(GsapDevice, SubscriptionHandler)> SubscribeToMethaneAsync(float ppm)
        {
            var (device, found) = await ConnectAsync(eGatewayType.YOKOGAWA);
            device.Publishes((6, 1, 5));
            device.Set(6, 1, Pv(ppm));
            // Only the folder is given, so the handler uses its default alarm levels.
            var handler = new SubscriptionHandler(_gw, found, folder: GsFolder.Create(_folder));
            await _gw.ReadStructureAndSubscribeAsync(found, subscriptionHandler: handler);
            return (device, handler);
        }

        [Fact]
        public async Task ASubscriptionStoppedAndStartedAgainTakesThePublications()
        {
            var (device, handler) = await SubscribeToMethaneAsync(12.5f);
            // After Stop, calling SubscribeAsync with the stored PublishPacketStructure must
            // resume delivery of publications.
            handler.Stop();

            await handler.SubscribeAsync(handler.PublishPacketStructure);
            var update = handler.WaitForUpdateDecodedAsync(Soon);
            _standIn.Publish(device);
            await update;
            handler.Stop();
            Assert.Equal(12.5f, handler.PvMethane.Value);
        }

        [Fact]
        public async Task AWaitForAnUpdateEndsAtItsOwnTimeAndLeavesALaterWaitRunning()
        {
            var (device, handler) = await SubscribeToMethaneAsync(12.5f);

            // This wait's token expires after 300 ms, well before the publish one second later;
            // the second wait keeps a ten-second token.
            var first = handler.WaitForUpdateAsync(new CancellationTokenSource(TimeSpan.FromMilliseconds(300)).Token);
            var second = handler.WaitForUpdateAsync(Soon);
            await Task.Delay(1000);
            _standIn.Publish(device);
            Assert.NotNull(await second);
            handler.Stop();
            // The expired wait ends with a TimeoutException, and its ending did not cancel the
            // other wait.
            await Assert.ThrowsAsync<TimeoutException>(() => first);
        }

        [Fact]
        public async Task APublishedValueBetweenTheDefaultLevelsRaisesTheHighAlarm()
        {
            var (device, handler) = await SubscribeToMethaneAsync(35f);

            var update = handler.WaitForUpdateAsync(Soon);
            _standIn.Publish(device);
            await update;
            handler.Stop();
            // 35 ppm lies between the default levels, so the handler raises the high alarm, not
            // the high-high one.
            Assert.Equal(eAlarmState.High_Alarm, handler.AlarmState);
        }

        [Theory]
        [InlineData(25f, eAlarmState.None)]
        [InlineData(35f, eAlarmState.High_Alarm)]
        public void TheDefaultAlarmLevelsPutTheHighAlarmBelowTheHighHighAlarm(float ppm, eAlarmState expected)
        {
            // AlarmHandler is given only a compensated methane value. 25 ppm raises nothing and 35
            // ppm raises the high alarm, so the default high level lies between the two.
            Assert.Equal(expected, new AlarmHandler(new Reading(ppm)).CheckForAlarm());
        }

        /// <summary>
        /// An alarm input where only the compensated methane is set; elapsed time and propane are
        /// zero and the rest are null.
        /// </summary>
        private sealed class Reading : IAlarmRelevantDetails
        {
            public Reading(float ppm)
            {
                PvMethaneCompensated = ppm;
            }

            public int TimeSinceLastUpdateInt => 0;
            public float PvPropaneCompensated => 0;
            public float PvMethaneCompensated { get; }
            public string BatteryLeft => null;
            public PvMethane PvMethane => null;
            public PvPropane PvPropane => null;
        }

        [Theory]
        [InlineData(5f, 0.9303f)]
        [InlineData(-50f, 1f)]
        public void ThePressureCompensationAppliesInsideTheTransmittersBandOnly(float kPa, float factor)
        {
            // 5 kPa gives a factor of 0.9303 to four decimals, while -50 kPa lies outside the band
            // and leaves the factor at 1.
            Assert.Equal(factor, PressureTransmitter.CalculateCompensationFactor(kPa), 4);
        }

        [Fact]
        public async Task APublishedValueOverTheHighHighLevelRaisesAnAlarm()
        {
            var (device, _) = await ConnectAsync(eGatewayType.YOKOGAWA);
            device.Publishes((6, 1, 5));
            device.Set(6, 1, Pv(45f));
            var handlers = new ObservableUICollection<ISubscriptionHandlerView>();

            // Subscribes the connected device and adds its handler to the collection, which then
            // holds exactly one handler.
            await _gw.SubscribeAllAsync(handlers, GsFolder.Create(_folder), 30, 40);
            var handler = (SubscriptionHandler)handlers.Single();
            // There is no alarm before the first publication arrives.
            Assert.Equal(eAlarmState.None, handler.AlarmState);
            var update = handler.WaitForUpdateAsync(Soon);
            _standIn.Publish(device);
            await update;
            handler.Stop();
            // 45 ppm is over the high-high level, so the state becomes the high-high alarm.
            Assert.Equal(eAlarmState.HighHigh_Alarm, handler.AlarmState);
        }

        [Fact]
        public async Task AClientPublicationReachesTheDevice()
        {
            var (device, found) = await ConnectAsync(eGatewayType.YOKOGAWA);
            var received = new TaskCompletionSource<byte[]>();
            // The GsapGateway hands the client's publication to this callback; TrySetResult keeps
            // a repeated call from throwing.
            device.OnPublish = data => received.TrySetResult(data);

            await _gw.PublishAsync(found, new GPublishRequestYokogawa { PData = { 1, 7, 0x80, 0x41 } });
            // WhenAny with a ten-second delay turns a publication that never arrives into a
            // failure instead of a hang.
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

            // The callback signals the update, and using disposes the handler even when an
            // assertion fails.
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
            // Builds one 80-byte diagnostics entry: 4 + 4 + 2 + 1 header bytes plus 69 bytes of
            // item data, matching the byte count it carries.
            var entry = new List<byte>();
            entry.AddRange(BitConverter.GetBytes(7u)); // entry id
            entry.AddRange(BitConverter.GetBytes(0u)); // TAI
            entry.AddRange(BitConverter.GetBytes((ushort)80)); // byte count
            entry.Add(0); // items
            entry.AddRange(new byte[69]);
            var hourly = (ushort)eUapmoAttr.GS01DiagHourly;
            // The first 74 bytes sit at buffer offset 0 and the last 6 at offset 74, so the full
            // read needs two chunks joined in order.
            device.Set(1, hourly, entry.Take(74).ToArray());
            device.Set(1, hourly, 74 << 6, 0, entry.Skip(74).ToArray()); // the device takes the buffer offset from bits 15..6 of index 1
            device.Set(1, (ushort)eUapmoAttr.GS01DiagCount, 3, 2, 1);

            // The count attribute holds one byte each for the hourly, daily and monthly counts, in
            // that order.
            var count = await _gw.IsaReadDiagnosticsCountAsync(found);
            Assert.Equal(new[] { 3, 2, 1 }, new[] { count.HourlyCnt, count.DailyCnt, count.MonthlyCnt }.Select(c => (int)c));
            var info = await _gw.IsaReadDiagnosticsItemFullAsync(found, eUapmoAttr.GS01DiagHourly);
            Assert.Equal(7u, info.EntryId);
            // The joined raw data must equal the whole 80-byte entry.
            Assert.Equal(entry, info.RawData);
        }

        [Fact]
        public async Task ABadResponseStatusFailsTheRead()
        {
            var (device, found) = await ConnectAsync(eGatewayType.YOKOGAWA);
            // Makes the GsapGateway report COMM_FAILED for this device.
            device.GatewayStatus = (byte)eResponseStatusCode.COMM_FAILED;

            // With ignoreBypassedEx set to false, the bad status surfaces as an IsaException.
            await Assert.ThrowsAsync<IsaException>(() => _gw.IsaReadAsync(found, 1, 1, ignoreBypassedEx: false));
        }

        [Theory]
        [InlineData(eGatewayType.YOKOGAWA)]
        [InlineData(eGatewayType.NIVIS)]
        public async Task AnExpiredLeaseIsRenewedAndTheReadRepeated(eGatewayType type)
        {
            var (device, found) = await ConnectAsync(type);
            device.Set(1, 1, 9);
            // This first read takes the first client lease.
            await _gw.IsaReadAsync(found, 1, 1);

            // After the leases expire, the client must renew its lease and repeat the read, which
            // the count of two grants confirms.
            _standIn.ExpireLeases();
            Assert.Equal(new byte[] { 9 }, (await _gw.IsaReadAsync(found, 1, 1)).Data);
            Assert.Equal(2, _standIn.LeasesGranted[(byte)EnumGLeaseRequest.LeaseType.Client]);
        }

        [Fact]
        public async Task TwoReadsAtOnceOfADeviceWithoutALeaseBothSucceed()
        {
            var (device, found) = await ConnectAsync(eGatewayType.YOKOGAWA);
            device.Set(1, 1, 9);

            // No lease exists yet after connecting, so the first read has to request one.
            var first = _gw.IsaReadAsync(found, 1, 1);
            await Task.Delay(50); // while the first read waits for its lease
            // Both reads must return the 9 set above.
            var reads = await Task.WhenAll(first, _gw.IsaReadAsync(found, 1, 1));
            Assert.All(reads, read => Assert.Equal(new byte[] { 9 }, read.Data));
        }

        [Fact]
        public async Task AResponseOfAnotherTypeIsPassedOverUntilTheWaitTimesOut()
        {
            await ConnectAsync(eGatewayType.YOKOGAWA);
            var shortly = new CancellationTokenSource(TimeSpan.FromSeconds(1)).Token;

            // The list report request gets a reply that is not a lease confirm; the wait skips it
            // and ends with a TimeoutException after one second.
            await Assert.ThrowsAsync<TimeoutException>(() => _gw.WriteAndWaitForResponseAsync<IGLeaseConfirm>(null, new GListReportRequest(), shortly));
        }

        [Fact]
        public async Task AMessageThatFillsTheReceiveBufferIsRead()
        {
            // Port 0 lets the system pick a free port, which is then read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                using (var client = new RealTcpClient { Factory = new GsapMessageFactoryYokogawa(), ReceiveBufferSize = 8192 })
                {
                    // Accepting starts before connecting, so the incoming connection is picked up.
                    var accepted = listener.AcceptTcpClientAsync();
                    await client.ConnectAsync("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
                    using (var server = await accepted)
                    {
                        var size = client.ReceiveBufferSize - 14; // a client/server response: header, status, data
                        // The 14 bytes before the body plus size body bytes make the frame exactly
                        // ReceiveBufferSize long, that is 8192 bytes. The last four of those 14
                        // bytes carry size, most significant byte first.
                        var frame = new byte[] { 1, 0x8A, 0, 0, 0, 1, 0, 0, 0, 7, (byte)(size >> 24), (byte)(size >> 16), (byte)(size >> 8), (byte)size }.Concat(new byte[size]).ToArray();
                        server.GetStream().Write(frame, 0, frame.Length);

                        var response = (GClientServerResponseYokogawa)await client.ReadAsync(Soon);
                        Assert.Equal(7u, response.TransactionId);
                        // The body minus one byte comes back as RawData, and the transaction id 7
                        // matches the one in the frame.
                        Assert.Equal(size - 1, response.RawData.Count);
                    }
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public async Task ADeviceThatIsNotThereIsNotFound()
        {
            await ConnectAsync(eGatewayType.YOKOGAWA);

            // With tries set to 1, the lookup gives up after a single attempt and throws
            // DeviceNotFoundException.
            await Assert.ThrowsAsync<DeviceNotFoundException>(() => _gw.GetDeviceAsync("GS01-0009", tries: 1));
        }
    }
}
