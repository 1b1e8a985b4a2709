// Test stand-in for the GS01 wireless gas detector: a simulated device of firmware 3.5.1 on the device end of a serial
// line (in the tests, one end of a socat pty pair). It keeps an attribute table and answers the service-port protocol
// from it: a read acks with the stored bytes, a write stores its payload and acks with it, an attribute it does not hold
// is nacked. Subscriptions are acked and kept; a subscribed attribute is published when its value changes. A
// communication factory default restores the provisioning and publishes 41/02; a reset acks, then the device boots
// again (sensor init status, boot complete). Frames are read and written with common's own ServicePortCodec.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using common.ServicePort;
using common.ServicePort.Messages;
using common.Utilities;

namespace Gs01Device
{
    public partial class Gs01Device : IDisposable
    {
        public const byte ErrorAttributeId = 0xC1;  // SERVICEPORT_INTERFACE_ERR_ATTR_ID
        public const byte ErrorOperation = 0xC2;    // SERVICEPORT_INTERFACE_ERR_OPERATION
        public const byte ErrorPayload = 0xC3;      // SERVICEPORT_INTERFACE_ERR_PAYLOAD

        private static readonly string[] SensorInitStatus = { "SENSOR_ATTRID_SYSTEMP_INIT_STATUS", "SENSOR_ATTRID_US_INIT_STATUS", "SENSOR_ATTRID_OS_INIT_STATUS" };

        private readonly object _sync = new object();
        private readonly Stream _input;
        private readonly Stream _output;
        private readonly ServicePortCodec _codec = new ServicePortCodec();
        private readonly List<byte> _received = new List<byte>();
        private readonly Dictionary<(eModuleId, byte), byte[]> _table = new Dictionary<(eModuleId, byte), byte[]>();
        private readonly Dictionary<(eModuleId, byte), Action<ServicePortMessage>> _handlers = new Dictionary<(eModuleId, byte), Action<ServicePortMessage>>();
        private readonly HashSet<(eModuleId, byte)> _subscribed = new HashSet<(eModuleId, byte)>();
        private readonly List<ServicePortMessage> _requests = new List<ServicePortMessage>();
        private byte[] _factoryProvision;
        private volatile bool _disposed;
        private bool _cut;

        /// <summary>Opens the device end of the line (a pty path) and starts answering.</summary>
        public Gs01Device(string port)
        {
            SetUpFirmware351();
            SetUpSensorAndLogs();
            Handle(ServicePortAttribute.UartSubscribe, OnSubscribe);
            Handle(ServicePortAttribute.CommFactoryDefault, OnCommunicationFactoryDefault);
            Handle(ServicePortAttribute.AppReset, OnReset);

            // one stream each way, so that a write never meets the reader's pending read on a shared stream
            _input = new FileStream(port, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
            _output = new FileStream(port, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
            new Thread(ReadLoop) { IsBackground = true, Name = "Gs01Device " + port }.Start();
        }

        /// <summary>How long the device takes from the ack of a reset to its boot complete.</summary>
        public TimeSpan BootTime { get; set; } = TimeSpan.FromMilliseconds(100);

        /// <summary>Every request received so far, in order.</summary>
        public IReadOnlyList<ServicePortMessage> Requests
        {
            get { lock (_requests) return _requests.ToList(); }
        }

        /// <summary>Stores a value in the table (the device then holds the attribute) and publishes it when subscribed and changed.</summary>
        public void Set(ServicePortAttribute attribute, params byte[] value)
        {
            var key = Key(attribute);
            bool publish;
            lock (_sync)
            {
                publish = _subscribed.Contains(key) && !(_table.TryGetValue(key, out var old) && old.SequenceEqual(value));
                _table[key] = value.ToArray();
            }
            if (publish)
                Publish(attribute, value);
        }

        /// <summary>The stored value, or null when the device does not hold the attribute.</summary>
        public byte[] Get(ServicePortAttribute attribute)
        {
            lock (_sync)
                return _table.TryGetValue(Key(attribute), out var value) ? value.ToArray() : null;
        }

        /// <summary>Answers requests for the attribute with the handler instead of from the table.</summary>
        public void Handle(ServicePortAttribute attribute, Action<ServicePortMessage> handler)
        {
            lock (_sync)
                _handlers[Key(attribute)] = handler;
        }

        /// <summary>Nacks every request for the attribute with the error code.</summary>
        public void Nack(ServicePortAttribute attribute, byte errorCode)
        {
            Handle(attribute, request => Send(request.Attribute, eServicePortOperation.Nack, errorCode));
        }

        /// <summary>Leaves every request for the attribute unanswered.</summary>
        public void Ignore(ServicePortAttribute attribute)
        {
            Handle(attribute, request => { });
        }

        public void Publish(ServicePortAttribute attribute, params byte[] payload)
        {
            Send(attribute, eServicePortOperation.Publish, payload);
        }

        /// <summary>Writes one frame.</summary>
        public void Send(ServicePortAttribute attribute, eServicePortOperation operation, params byte[] payload)
        {
            Write(ServicePortCodec.Encode(new ServicePortMessage(attribute.ObjectId, attribute.AttributeId, operation, payload)));
        }

        /// <summary>Writes plain ASCII text, as the device's log and command line do.</summary>
        public void SendText(string text)
        {
            Write(Encoding.ASCII.GetBytes(text));
        }

        /// <summary>The table's answer to a request: what a request for an attribute without a handler gets.</summary>
        public void Answer(ServicePortMessage request)
        {
            var value = Get(request.Attribute);
            if (value == null)
                Send(request.Attribute, eServicePortOperation.Nack, ErrorAttributeId);
            else if (request.Operation == eServicePortOperation.Read)
                Send(request.Attribute, eServicePortOperation.Ack, value);
            else if (request.Operation != eServicePortOperation.Write)
                Send(request.Attribute, eServicePortOperation.Nack, ErrorOperation);
            else if (request.Data.Count != value.Length)
                Send(request.Attribute, eServicePortOperation.Nack, ErrorPayload);
            else
            {
                Set(request.Attribute, request.Data.ToArray());
                Send(request.Attribute, eServicePortOperation.Ack, request.Data.ToArray());
            }
        }

        /// <summary>Starts again as after power-on: subscriptions are gone, the sensor reports its init status, then boot complete.</summary>
        public void Boot()
        {
            lock (_sync)
                _subscribed.Clear();
            foreach (var name in SensorInitStatus)
            {
                var status = ServicePortAttribute.Get(name);
                var value = Get(status);
                if (value != null)
                    Publish(status, value);
            }
            Publish(ServicePortAttribute.BootComplete, Encoding.ASCII.GetBytes("Boot complete\0"));
        }

        /// <summary>The table of a device of firmware 3.5.1, serial number 4711, not yet provisioned.</summary>
        private void SetUpFirmware351()
        {
            Set(ServicePortAttribute.VersionAttribute, ServicePortVersionMessage.CreateVersionAck351().Data.ToArray());
            Set(ServicePortAttribute.HwId, 0x67, 0x12, 0x02, 0x01);
            Set(ServicePortAttribute.GetMac(new Version(3, 5, 1, 0)), 0x00, 0x1B, 0x1E, 0x00, 0x00, 0x00, 0x12, 0x67);
            var provision = new byte[ServicePortCommProvisionMsg.PROVISIONING_TOTAL_LENGTH];
            provision[1] = 0x01;
            Encoding.ASCII.GetBytes("GS01-SN4711").CopyTo(provision, 18);
            _factoryProvision = provision;
            Set(ServicePortAttribute.CommunicationProvisionInfo, provision);
            Set(ServicePortAttribute.CommJoinStatus, 0x04);
            Set(ServicePortAttribute.CommConfigGatewayType, 0x02);
            Set(ServicePortAttribute.Get("ATTRID_COMM_JOIN_FREQ"), 30);
            Set(ServicePortAttribute.Get("ATTRID_COMM_CONTRACT_FREQ"), 30);
            Set(ServicePortAttribute.Get("ATTRID_COMM_PUBLISH_FACTOR"), 6);
            Set(ServicePortAttribute.Get("ATTRID_COMM_RECONNECT_FACTOR"), 15);
            // ipar0 methane, flag1, flag2, source 1, destination 100, watchdog 24000 ms, iparcrc, fcrc (big-endian)
            Set(ServicePortAttribute.Get("ATTRID_COMM_FPARAM"), 0x01, 0x00, 0x00, 0x00, 0x01, 0x00, 0x64, 0x5D, 0xC0, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00);
            // max_wait_comm_time0 3600 s, max_wait_comm_time 600 s, max_radio_off_time 3600 s (little-endian)
            Set(ServicePortAttribute.Get("ATTRID_COMM_TIMEOUT"), 0x10, 0x0E, 0x58, 0x02, 0x10, 0x0E);
            foreach (var module in new[] { eModuleId.MODULE_ID_COMMUNICATION, eModuleId.MODULE_ID_COMMUNICATION_CONFIG })
                Set(new ServicePortSetLogLevelMessage(module, eLogLevel.None).Attribute, (byte)eLogLevel.None);
            foreach (var name in SensorInitStatus)
                Set(ServicePortAttribute.Get(name), 0x00);
        }

        // Payload: 00 = subscribe or FF = unsubscribe, then object and attribute ids; FF alone unsubscribes all.
        private void OnSubscribe(ServicePortMessage request)
        {
            var data = request.Data;
            lock (_sync)
            {
                if (data.Count == 1 && data[0] == ServicePortSubscribeMessage.SERVICE_PORT_UNSUBSCRIBE)
                    _subscribed.Clear();
                for (var i = 1; i + 1 < data.Count; i += 2)
                {
                    var key = ((eModuleId)data[i], data[i + 1]);
                    if (data[0] == ServicePortSubscribeMessage.SERVICE_PORT_SUBSCRIBE)
                        _subscribed.Add(key);
                    else
                        _subscribed.Remove(key);
                }
            }
            Send(request.Attribute, eServicePortOperation.Ack);
        }

        private void OnCommunicationFactoryDefault(ServicePortMessage request)
        {
            Send(request.Attribute, eServicePortOperation.Ack);
            Set(ServicePortAttribute.CommunicationProvisionInfo, _factoryProvision);
            bool publish;
            lock (_sync)
                publish = _subscribed.Contains(Key(request.Attribute));
            if (publish)
                Publish(request.Attribute);
        }

        private void OnReset(ServicePortMessage request)
        {
            Send(request.Attribute, eServicePortOperation.Ack);
            Task.Delay(BootTime).ContinueWith(_ => Boot());
        }

        private void ReadLoop()
        {
            var buffer = new byte[1024];
            while (!_disposed)
            {
                int count;
                try
                {
                    count = _input.Read(buffer, 0, buffer.Length);
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                {
                    return;
                }
                if (count <= 0)
                    return;
                Receive(buffer.Take(count).ToArray());
            }
        }

        /// <summary>Takes bytes from the line: frames are requests; wake-up bytes (F1 F1 F1) and text are dropped.</summary>
        protected virtual void Receive(byte[] bytes)
        {
            _received.AddRange(bytes);
            while (_received.Count > 0)
            {
                var start = _received.IndexOf(ServicePortMessage.StartByte);
                _received.RemoveRange(0, start < 0 ? _received.Count : start);
                while (_received.Count > 1 && _received[1] == ServicePortMessage.StartByte)
                    _received.RemoveAt(0);
                var before = _received.Count;
                var request = _codec.Parse(_received);
                if (request != null)
                    OnRequest(request);
                else if (_received.Count == before)
                    return;
            }
        }

        protected virtual void OnRequest(ServicePortMessage request)
        {
            lock (_requests)
                _requests.Add(request);
            Action<ServicePortMessage> handler;
            lock (_sync)
                _handlers.TryGetValue(Key(request.Attribute), out handler);
            (handler ?? Answer)(request);
        }

        private void Write(byte[] bytes)
        {
            lock (_output)
            {
                if (_disposed || _cut)
                    return;
                try
                {
                    _output.Write(bytes, 0, bytes.Length);
                    _output.Flush();
                }
                catch (IOException)
                {
                    // the line is cut: the output ends here, as the read loop does
                    _cut = true;
                }
            }
        }

        private static (eModuleId, byte) Key(ServicePortAttribute attribute)
        {
            return (attribute.ObjectId, attribute.AttributeId);
        }

        public void Dispose()
        {
            lock (_output)
            {
                _disposed = true;
                try
                {
                    _output.Dispose();
                }
                catch (IOException) when (_cut)
                {
                    // the failed write's bytes are still buffered; the handle is closed all the same
                }
            }
            _input.Dispose();
        }
    }
}
