// Stand-in for an ISA100 gateway's GSAP server, on 127.0.0.1 at the port the gateway classes use (4901 Yokogawa and
// Honeywell, 4900 Nivis). It answers session, device list, lease and client/server read and write requests from its
// table of devices (GsapDevice), checks that each client/server request holds a client lease it granted, takes data a
// client publishes through a publisher lease, and publishes a device's data to the clients holding a subscriber lease.
// Frames: header Version(1) ServiceType(1) SessionId(4) TransactionId(4) DataSize(4), all big-endian like the body;
// the Nivis header adds a CRC-32C of those 14 bytes, and a Nivis body ends with the CRC-32C of the body (both CRCs
// least significant byte first, DataSize counting the body CRC). Replies echo the request's transaction id.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace GsapGatewayStandIn
{
    public enum GsapHeader
    {
        /// <summary>14-byte header (Yokogawa, Honeywell).</summary>
        Yokogawa,

        /// <summary>18-byte header with CRC-32C, CRC-32C after the body.</summary>
        Nivis
    }

    public sealed class GsapGateway : IDisposable
    {
        public const int PortNivis = 4900;
        public const int PortYokogawa = 4901;

        private const byte SessionRequest = 0x01;
        private const byte LeaseRequest = 0x02;
        private const byte DeviceListRequest = 0x03;
        private const byte ClientServerRequest = 0x0A;
        private const byte PublishRequest = 0x0B;
        private const byte NivisPublishIndication = 0x4B;
        private const byte Response = 0x80;

        private const byte ClientLease = 0;
        private const byte PublisherLease = 2;
        private const byte SubscriberLease = 3;

        private const byte InvalidLease = 0x0D;
        private const byte NivisLeaseExpired = 3;
        private const byte NoDeviceAtNetworkAddress = 4;

        private const byte Read = 3;
        private const byte Write = 4;
        private const byte SfcInvalidObjectId = 4;
        private const byte SfcInvalidService = 5;
        private const byte SfcInvalidAttribute = 6;

        private readonly TcpListener _listener;
        private readonly List<GsapDevice> _devices = new List<GsapDevice>();
        private readonly List<Connection> _connections = new List<Connection>();
        private readonly ConcurrentDictionary<uint, Lease> _leases = new ConcurrentDictionary<uint, Lease>();
        private int _nextId = 0x100;

        public GsapGateway(GsapHeader header, int? port = null)
        {
            Header = header;
            _listener = new TcpListener(IPAddress.Loopback, port ?? (header == GsapHeader.Nivis ? PortNivis : PortYokogawa));
            _listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _listener.Start();
            new Thread(AcceptLoop) { IsBackground = true, Name = "GsapGateway" }.Start();
        }

        public GsapHeader Header { get; }

        /// <summary>
        /// The leases granted so far, by lease type (0 client, 2 publisher, 3 subscriber).
        /// </summary>
        public ConcurrentDictionary<byte, int> LeasesGranted { get; } = new ConcurrentDictionary<byte, int>();

        private int HeaderSize => Header == GsapHeader.Nivis ? 18 : 14;

        public GsapDevice Add(GsapDevice device)
        {
            lock (_devices)
            {
                _devices.Add(device);
            }
            return device;
        }

        /// <summary>
        /// Ends every lease, as a gateway does when they expire: requests on them get "invalid lease".
        /// </summary>
        public void ExpireLeases()
        {
            _leases.Clear();
        }

        /// <summary>
        /// Sends one publication of the device to every client that holds a subscriber lease on it; returns how many.
        /// </summary>
        public int Publish(GsapDevice device)
        {
            // Publications go out only when Publish is called, not on each device's own publishing
            // period as they do from a gateway.
            var leases = _leases.Values.Where(l => l.Device == device && l.Type == SubscriberLease).ToList();
            foreach (var lease in leases)
            {
                var body = Wire.U32(lease.Id).Concat(Now()).ToList();
                if (Header == GsapHeader.Yokogawa)
                {
                    body.Add(0); // data type
                }
                body.AddRange(device.PublishedData());
                lease.Connection.Send(Header == GsapHeader.Nivis ? NivisPublishIndication : PublishRequest, lease.Connection.NextPublishId(), body);
            }
            return leases.Count;
        }

        public void Dispose()
        {
            _listener.Stop();
            lock (_connections)
            {
                _connections.ForEach(c => c.Client.Close());
            }
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    var connection = new Connection(this, _listener.AcceptTcpClient());
                    lock (_connections)
                    {
                        _connections.Add(connection);
                    }
                    new Thread(connection.Serve) { IsBackground = true, Name = "GsapGateway connection" }.Start();
                }
            }
            catch (SocketException)
            {
                // the listener was stopped
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private uint NewId()
        {
            return (uint)Interlocked.Increment(ref _nextId);
        }

        private static IEnumerable<byte> Now()
        {
            var ticks = (DateTime.UtcNow - new DateTime(1970, 1, 1)).Ticks;
            return Wire.U32((uint)(ticks / TimeSpan.TicksPerSecond)).Concat(Wire.U32((uint)(ticks % TimeSpan.TicksPerSecond / 10)));
        }

        private GsapDevice DeviceAt(byte[] address)
        {
            lock (_devices)
            {
                return _devices.FirstOrDefault(d => d.NetworkAddress.SequenceEqual(address));
            }
        }

        private List<byte> Answer(Connection connection, byte service, byte[] body)
        {
            switch (service)
            {
                case SessionRequest:
                    return AnswerSession(connection, body);
                case DeviceListRequest:
                    return AnswerDeviceList();
                case LeaseRequest:
                    return AnswerLease(connection, body);
                case ClientServerRequest:
                    return AnswerClientServer(connection, body);
                case PublishRequest:
                    if (_leases.TryGetValue(Wire.ReadU32(body, 0), out var lease) && lease.Type == PublisherLease)
                    {
                        lease.Device.OnPublish?.Invoke(body.Skip(13).ToArray());
                    }
                    return null;
                default:
                    throw new InvalidDataException($"service type 0x{service:X2} is not served");
            }
        }

        private List<byte> AnswerSession(Connection connection, byte[] body)
        {
            // A session never ends here: the duration asked for is echoed back but not kept. A
            // gateway ends a session once that duration has passed.
            connection.SessionId = NewId();
            var answer = new List<byte> { 0 };
            answer.AddRange(body.Take(4)); // the session duration asked for
            if (Header == GsapHeader.Yokogawa)
            {
                // Capacity, service capabilities and all ten session limits are fixed values here,
                // where a gateway reports its own.
                answer.AddRange(Wire.U16(16)); // capacity
                answer.AddRange(Wire.U32(0)); // service capability
                answer.AddRange(new byte[20]); // ten session limits
            }
            return answer;
        }

        private List<byte> AnswerDeviceList()
        {
            var answer = new List<byte> { 0 };
            lock (_devices)
            {
                if (Header == GsapHeader.Nivis)
                {
                    answer.AddRange(Wire.U16((ushort)_devices.Count));
                }
                foreach (var device in _devices)
                {
                    answer.AddRange(device.NetworkAddress);
                    // Device role, power supply status and, for Yokogawa, the vendor, model and
                    // revision ids are fixed values here, not values read from the device.
                    answer.AddRange(Wire.U16(1)); // device role: field device
                    answer.AddRange(device.Eui64);
                    answer.Add(1); // power supply status
                    answer.Add(device.Joined ? (byte)(Header == GsapHeader.Nivis ? 20 : 2) : (byte)0);
                    foreach (var text in new[] { device.Manufacturer, device.Model, device.Revision, device.Tag, device.SerialNo })
                    {
                        answer.Add((byte)text.Length);
                        answer.AddRange(text.Select(c => (byte)c));
                    }
                    if (Header == GsapHeader.Yokogawa)
                    {
                        answer.AddRange(new byte[8]); // vendor id, model id, device revision
                    }
                }
            }
            return answer;
        }

        private List<byte> AnswerLease(Connection connection, byte[] body)
        {
            var yokogawa = Header == GsapHeader.Yokogawa;
            var duration = Wire.ReadU32(body, yokogawa ? 8 : 4);
            var type = body[yokogawa ? 12 : 8];
            var device = DeviceAt(body.Skip(yokogawa ? 14 : 11).Take(16).ToArray());
            if (device == null)
            {
                return new[] { NoDeviceAtNetworkAddress }.Concat(new byte[8]).ToList();
            }
            // A lease lasts here until ExpireLeases is called, whatever duration was asked for,
            // and the duration is only echoed in the answer. A gateway ends each lease when its
            // duration runs out.
            var lease = new Lease { Id = NewId(), Type = type, Device = device, Connection = connection };
            _leases[lease.Id] = lease;
            LeasesGranted.AddOrUpdate(type, 1, (_, n) => n + 1);
            return new byte[] { 0 }.Concat(Wire.U32(lease.Id)).Concat(Wire.U32(duration)).ToList();
        }

        private List<byte> AnswerClientServer(Connection connection, byte[] body)
        {
            if (!_leases.TryGetValue(Wire.ReadU32(body, 0), out var lease) || lease.Type != ClientLease || lease.Connection != connection)
            {
                return new List<byte> { Header == GsapHeader.Nivis ? NivisLeaseExpired : InvalidLease };
            }
            if (lease.Device.GatewayStatus != 0)
            {
                return new List<byte> { lease.Device.GatewayStatus };
            }
            return Header == GsapHeader.Nivis ? AnswerNivisClientServer(lease.Device, body) : AnswerApdu(lease.Device, body.Skip(6).ToArray());
        }

        /// <summary>
        /// Nivis request: LeaseId(4) Buffer(1) TransferMode(1) Operation(1) ObjectId(2), then for a read Attribute(2)
        /// Index1(2) Index2(2), for a write also Length(2) Data. Answer: Status(1) TxSeconds(4) TxuSeconds(4)
        /// RequestType(1) ObjectId(2) ServiceFeedbackCode(1), then for a read Length(2) Data.
        /// </summary>
        private static List<byte> AnswerNivisClientServer(GsapDevice device, byte[] body)
        {
            var operation = body[6];
            var obj = Wire.ReadU16(body, 7);
            var attr = Wire.ReadU16(body, 9);
            var index1 = Wire.ReadU16(body, 11);
            var index2 = Wire.ReadU16(body, 13);
            var answer = new List<byte> { 0 };
            answer.AddRange(Now());
            answer.Add((byte)(Response | operation));
            answer.AddRange(Wire.U16(obj));
            if (operation == Read)
            {
                var value = device.Get(obj, attr, index1, index2);
                answer.Add(value != null ? (byte)0 : device.HasObject(obj) ? SfcInvalidAttribute : SfcInvalidObjectId);
                answer.AddRange(Wire.U16((ushort)(value?.Length ?? 0)));
                answer.AddRange(value ?? new byte[0]);
            }
            else if (operation == Write)
            {
                answer.Add(device.Write(obj, attr, index1, index2, body.Skip(17).Take(Wire.ReadU16(body, 15)).ToArray()));
            }
            else
            {
                answer.Add(SfcInvalidService);
                answer.AddRange(Wire.U16(0));
            }
            return answer;
        }

        /// <summary>
        /// Answers the ISA100.11a ASL read or write request APDU a Yokogawa C/S request carries: Status(1), then the
        /// response APDU (header octet, object ids swapped, request id, FECCE, service feedback code, for a read the value).
        /// </summary>
        private static List<byte> AnswerApdu(GsapDevice device, byte[] apdu)
        {
            var mode = (apdu[0] >> 5) & 0x03;
            var service = (byte)(apdu[0] & 0x1F);
            var i = 1;
            ushort src = 0, dst = 0;
            var ids = new List<byte>();
            switch (mode)
            {
                case 0:
                    src = (ushort)(apdu[i] >> 4);
                    dst = (ushort)(apdu[i++] & 0x0F);
                    ids.Add((byte)(dst << 4 | src));
                    break;
                case 1:
                    src = apdu[i++];
                    dst = apdu[i++];
                    ids.AddRange(new[] { (byte)dst, (byte)src });
                    break;
                case 2:
                    src = Wire.ReadU16(apdu, i);
                    dst = Wire.ReadU16(apdu, i + 2);
                    i += 4;
                    ids.AddRange(Wire.U16(dst).Concat(Wire.U16(src)));
                    break;
            }
            var requestId = apdu[i++];
            int form = apdu[i] >> 6, indices;
            ushort attr;
            if (form == 3)
            {
                indices = (apdu[i] >> 4) & 0x03;
                attr = (ushort)((apdu[i] & 0x0F) << 8 | apdu[i + 1]);
                i += 2;
            }
            else
            {
                indices = form;
                attr = (ushort)(apdu[i++] & 0x3F);
            }
            var index1 = indices > 0 ? Wire.ReadSize(apdu, ref i) : (ushort)0;
            var index2 = indices > 1 ? Wire.ReadSize(apdu, ref i) : (ushort)0;

            var answer = new List<byte> { 0, (byte)(Response | mode << 5 | service) };
            answer.AddRange(ids);
            answer.Add(requestId);
            answer.Add(0); // FECCE
            if (service == Read)
            {
                var value = device.Get(dst, attr, index1, index2);
                answer.Add(value != null ? (byte)0 : device.HasObject(dst) ? SfcInvalidAttribute : SfcInvalidObjectId);
                answer.AddRange(Wire.Size(value?.Length ?? 0));
                answer.AddRange(value ?? new byte[0]);
            }
            else if (service == Write)
            {
                var size = Wire.ReadSize(apdu, ref i);
                answer.Add(device.Write(dst, attr, index1, index2, apdu.Skip(i).Take(size).ToArray()));
            }
            else
            {
                answer.Add(SfcInvalidService);
            }
            return answer;
        }

        private sealed class Lease
        {
            public uint Id;
            public byte Type;
            public GsapDevice Device;
            public Connection Connection;
        }

        private sealed class Connection
        {
            private readonly GsapGateway _gateway;
            private readonly object _sendLock = new object();
            private int _publishId;

            public Connection(GsapGateway gateway, TcpClient client)
            {
                _gateway = gateway;
                Client = client;
            }

            public TcpClient Client { get; }
            public uint SessionId { get; set; }

            public uint NextPublishId()
            {
                return (uint)Interlocked.Increment(ref _publishId) | 0x80000000;
            }

            public void Serve()
            {
                var stream = Client.GetStream();
                var nivis = _gateway.Header == GsapHeader.Nivis;
                try
                {
                    while (true)
                    {
                        var header = Wire.ReadExactly(stream, _gateway.HeaderSize);
                        if (nivis && Wire.Crc(header, 14) != Wire.ReadCrc(header, 14))
                        {
                            throw new InvalidDataException($"bad header CRC: {BitConverter.ToString(header)}");
                        }
                        var data = Wire.ReadExactly(stream, (int)Wire.ReadU32(header, 10));
                        if (nivis && data.Length > 0 && Wire.Crc(data, data.Length - 4) != Wire.ReadCrc(data, data.Length - 4))
                        {
                            throw new InvalidDataException($"bad data CRC: {BitConverter.ToString(header.Concat(data).ToArray())}");
                        }
                        var body = nivis && data.Length > 0 ? data.Take(data.Length - 4).ToArray() : data;
                        var answer = _gateway.Answer(this, header[1], body);
                        if (answer != null)
                        {
                            Send((byte)(header[1] | Response), Wire.ReadU32(header, 6), answer, header[0]);
                        }
                    }
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException)
                {
                    // the client closed the connection
                }
                catch (Exception)
                {
                    // a protocol error, or an exception of plugged-in device behaviour: the connection is closed
                }
                Client.Close();
            }

            public void Send(byte service, uint transactionId, List<byte> body, byte? version = null)
            {
                var nivis = _gateway.Header == GsapHeader.Nivis;
                var frame = new List<byte> { version ?? (byte)(nivis ? 3 : 1), service };
                frame.AddRange(Wire.U32(SessionId));
                frame.AddRange(Wire.U32(transactionId));
                frame.AddRange(Wire.U32((uint)(body.Count + (nivis && body.Count > 0 ? 4 : 0))));
                if (nivis)
                {
                    frame.AddRange(Wire.CrcBytes(frame.ToArray(), 14));
                }
                frame.AddRange(body);
                if (nivis && body.Count > 0)
                {
                    frame.AddRange(Wire.CrcBytes(body.ToArray(), body.Count));
                }
                lock (_sendLock)
                {
                    Client.GetStream().Write(frame.ToArray(), 0, frame.Count);
                }
            }
        }
    }

    /// <summary>
    /// Big-endian integers, ISA100 sizes (7 bits in one octet, else 15 bits in two with the top bit set) and CRC-32C.
    /// </summary>
    internal static class Wire
    {
        public static byte[] U16(ushort value)
        {
            return new[] { (byte)(value >> 8), (byte)value };
        }

        public static byte[] U32(uint value)
        {
            return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        public static ushort ReadU16(byte[] bytes, int i)
        {
            return (ushort)(bytes[i] << 8 | bytes[i + 1]);
        }

        public static uint ReadU32(byte[] bytes, int i)
        {
            return (uint)(bytes[i] << 24 | bytes[i + 1] << 16 | bytes[i + 2] << 8 | bytes[i + 3]);
        }

        public static byte[] Size(int value)
        {
            return value < 0x80 ? new[] { (byte)value } : U16((ushort)(value | 0x8000));
        }

        public static ushort ReadSize(byte[] bytes, ref int i)
        {
            if ((bytes[i] & 0x80) == 0)
            {
                return bytes[i++];
            }
            i += 2;
            return (ushort)(ReadU16(bytes, i - 2) & 0x7FFF);
        }

        public static uint Crc(byte[] bytes, int length)
        {
            return Force.Crc32.Crc32CAlgorithm.Compute(bytes, 0, length);
        }

        public static byte[] CrcBytes(byte[] bytes, int length)
        {
            var crc = Crc(bytes, length);
            return new[] { (byte)crc, (byte)(crc >> 8), (byte)(crc >> 16), (byte)(crc >> 24) };
        }

        public static uint ReadCrc(byte[] bytes, int i)
        {
            return (uint)(bytes[i] | bytes[i + 1] << 8 | bytes[i + 2] << 16 | bytes[i + 3] << 24);
        }

        public static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            for (var read = 0; read < count;)
            {
                var n = stream.Read(buffer, read, count - read);
                if (n == 0)
                {
                    throw new IOException("connection closed");
                }
                read += n;
            }
            return buffer;
        }
    }
}
