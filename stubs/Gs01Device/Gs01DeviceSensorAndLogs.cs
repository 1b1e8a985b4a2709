// Test stand-in for the GS01 wireless gas detector (continued): its event log, sensor, EEPROM and diagnostics log.
// The event log keeps its latest records under running 16-bit indices and answers its count, a record by index and a
// wipe of its oldest records. The sensor measures the methane it is given once per MeasureInterval while its operating
// mode is normal (it starts off, as with a host on the service port) and publishes the subscribed sensor and optical
// outputs between a tick begin and a tick end. EEPROM pages of 32 bytes are read from an offset and written; a
// calibration init acks, then the device boots again. Diagnostics entries are put together from attributes of the
// table and read in chunks.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using common.Communication.ISA100.Generic;
using common.Diagnostics;
using common.ServicePort;
using common.ServicePort.common;
using common.ServicePort.Messages;
using common.ServicePort.sensor;
using common.Utilities;

namespace Gs01Device
{
    public partial class Gs01Device
    {
        public const int EventLogCapacity = 100;
        public const int EepromPageSize = 32;
        public const int DiagnosticsChunkSize = 32;

        private const byte TickBegin = (byte)ServicePortTickMessage.PublishState.publish_begin;
        private const byte TickEnd = (byte)ServicePortTickMessage.PublishState.publish_end;

        private readonly List<(ushort Index, byte[] Record)> _eventLog = new List<(ushort, byte[])>();
        private readonly Dictionary<byte, byte[]> _eeprom = new Dictionary<byte, byte[]>();
        private readonly Dictionary<eDiag, List<byte[]>> _diagnostics = new Dictionary<eDiag, List<byte[]>>();
        private readonly Stopwatch _uptime = Stopwatch.StartNew();
        private uint _eventsLogged;
        private uint _diagnosticsEntries;
        private uint _sensorTime;

        /// <summary>The methane the sensor sees, in %LEL.</summary>
        public float MethaneLel { get; set; }

        /// <summary>How often the sensor measures (and the device publishes a tick).</summary>
        public TimeSpan MeasureInterval { get; set; } = TimeSpan.FromMilliseconds(100);

        /// <summary>Adds a record to the event log; the oldest goes when the log is full.</summary>
        public void LogEvent(byte level, eModuleId source, byte code, params byte[] data)
        {
            lock (_eventLog)
            {
                _eventsLogged++;
                var record = new List<byte>();
                record.AddRange(_eventsLogged.AsBytes());
                record.AddRange(((uint)_uptime.Elapsed.TotalSeconds).AsBytes());
                record.AddRange(new[] { level, (byte)source, code });
                record.AddRange(data.Concat(new byte[eventlog_record_t.EVENTLOG_DATA_SIZE]).Take(eventlog_record_t.EVENTLOG_DATA_SIZE));
                record.Add((byte)record.Sum(b => b));
                _eventLog.Add(((ushort)(_eventsLogged - 1), record.ToArray()));
                if (_eventLog.Count > EventLogCapacity)
                    _eventLog.RemoveAt(0);
            }
        }

        /// <summary>Stores a diagnostics entry of the type, read by its place among the entries of that type: a header
        /// (entry id, TAI, byte count, item count: 11 bytes), then each attribute with the size of its value in the table and the value.</summary>
        public void AppendDiagnosticsEntry(eDiag type, uint tai, params ServicePortAttribute[] items)
        {
            var data = new List<byte>();
            foreach (var item in items)
            {
                var value = Get(item);
                data.AddRange(new[] { (byte)item.ObjectId, item.AttributeId });
                data.AddRange(((ushort)value.Length).AsBytes());
                data.AddRange(value);
            }
            lock (_diagnostics)
            {
                var entry = new List<byte>();
                entry.AddRange((++_diagnosticsEntries).AsBytes());
                entry.AddRange(tai.AsBytes());
                entry.AddRange(((ushort)(11 + data.Count)).AsBytes());
                entry.Add((byte)items.Length);
                entry.AddRange(data);
                if (!_diagnostics.ContainsKey(type))
                    _diagnostics[type] = new List<byte[]>();
                _diagnostics[type].Add(entry.ToArray());
            }
        }

        private void SetUpSensorAndLogs()
        {
            // serviceport_connect_status_t Connected, sensor_operating_t off (safe enums, little-endian)
            Set(ServicePortAttribute.OverrideServiceportConnectState, 0x02, 0xFD);
            Set(ServicePortAttribute.SensorOpMode, ((ushort)sensor_operating_t.SENSOR_OPERATING_OFF).AsBytes());
            // caldata_info_t: id 1, source caldata_source_autoconverted, log and processing software versions
            Set(ServicePortAttribute.Get("SP_ATTRID_CALDATA_INFO"), 0x01, 0x00, 0x03, 0xFC, 3, 5, 1, 0, 3, 5, 1, 0);
            Set(ServicePortAttribute.Get("ATTRID_COMM_BLINDSPOT_SETTINGS"), 0x00, 0x00);
            Handle(ServicePortAttribute.EventLogCount, OnEventLogCount);
            Handle(ServicePortAttribute.EventLogEntry, OnEventLogEntry);
            Handle(ServicePortAttribute.Get("EVENTLOG_ATTRID_WIPE"), OnEventLogWipe);
            Handle(ServicePortAttribute.Get("SERVICEPORT_ATTRID_EEPROM_ACCESS"), OnEepromAccess);
            Handle(ServicePortAttribute.Get("DIAGNOSTICS_ATTRID_READ"), OnDiagnosticsRead);
            Handle(ServicePortAttribute.CalReset, OnReset);
            new Thread(MeasureLoop) { IsBackground = true, Name = "Gs01Device sensor" }.Start();
        }

        // Payload: count, oldest_index, latest_index (uint16 little-endian).
        private void OnEventLogCount(ServicePortMessage request)
        {
            if (!Expect(request, eServicePortOperation.Read))
                return;
            ushort count, latest;
            lock (_eventLog)
            {
                count = (ushort)_eventLog.Count;
                latest = (ushort)(_eventsLogged - 1);
            }
            var oldest = (ushort)(latest - count + 1);
            Send(request.Attribute, eServicePortOperation.Ack, count.AsBytes().Concat(oldest.AsBytes()).Concat(latest.AsBytes()).ToArray());
        }

        // Request: the record's index (uint16); reply: eventlog_record_t.
        private void OnEventLogEntry(ServicePortMessage request)
        {
            if (!Expect(request, eServicePortOperation.Read))
                return;
            byte[] record = null;
            if (request.Data.Count == 2)
                lock (_eventLog)
                    record = _eventLog.FirstOrDefault(r => r.Index == request.Data.AsUint16()).Record;
            if (record == null)
                Send(request.Attribute, eServicePortOperation.Nack, ErrorPayload);
            else
                Send(request.Attribute, eServicePortOperation.Ack, record);
        }

        // Request: the number of records to wipe (uint16), the oldest first.
        private void OnEventLogWipe(ServicePortMessage request)
        {
            if (!Expect(request, eServicePortOperation.Write))
                return;
            if (request.Data.Count != 2)
            {
                Send(request.Attribute, eServicePortOperation.Nack, ErrorPayload);
                return;
            }
            lock (_eventLog)
                _eventLog.RemoveRange(0, Math.Min(request.Data.AsUint16(), _eventLog.Count));
            Send(request.Attribute, eServicePortOperation.Ack, request.Data.ToArray());
        }

        // Read: page, offset; the reply holds the page from the offset. Write: page, offset, length, data; the reply echoes it.
        private void OnEepromAccess(ServicePortMessage request)
        {
            var data = request.Data;
            var isRead = request.Operation == eServicePortOperation.Read && data.Count == 2;
            var isWrite = request.Operation == eServicePortOperation.Write && data.Count >= 3 && data[2] == data.Count - 3;
            if (!isRead && !isWrite || data[1] + (isWrite ? data[2] : 1) > EepromPageSize)
            {
                Send(request.Attribute, eServicePortOperation.Nack, ErrorPayload);
                return;
            }
            byte[] page;
            lock (_eeprom)
            {
                if (!_eeprom.TryGetValue(data[0], out page))
                    _eeprom[data[0]] = page = Enumerable.Repeat((byte)0xFF, EepromPageSize).ToArray();
                if (isWrite)
                    data.CopyTo(3, page, data[1], data[2]);
                page = page.ToArray();
            }
            Send(request.Attribute, eServicePortOperation.Ack, isWrite ? data.ToArray() : page.Skip(data[1]).ToArray());
        }

        // Request: entry type (uint8), index, offset (uint16); the reply holds the entry's bytes from the offset, a chunk at most.
        private void OnDiagnosticsRead(ServicePortMessage request)
        {
            if (!Expect(request, eServicePortOperation.Read))
                return;
            byte[] entry = null;
            if (request.Data.Count == 5)
                lock (_diagnostics)
                    if (_diagnostics.TryGetValue((eDiag)request.Data[0], out var entries) && request.Data.AsUint16(1) < entries.Count)
                        entry = entries[request.Data.AsUint16(1)];
            if (entry == null)
                Send(request.Attribute, eServicePortOperation.Nack, ErrorPayload);
            else
                Send(request.Attribute, eServicePortOperation.Ack, entry.Skip(request.Data.AsUint16(3)).Take(DiagnosticsChunkSize).ToArray());
        }

        private bool Expect(ServicePortMessage request, eServicePortOperation operation)
        {
            if (request.Operation == operation)
                return true;
            Send(request.Attribute, eServicePortOperation.Nack, ErrorOperation);
            return false;
        }

        private void MeasureLoop()
        {
            while (!_disposed)
            {
                Thread.Sleep(MeasureInterval);
                Measure();
            }
        }

        /// <summary>One measurement: the outputs are stored, and the subscribed ones published within a tick.</summary>
        private void Measure()
        {
            var on = Get(ServicePortAttribute.SensorOpMode).AsUint16() == (ushort)sensor_operating_t.SENSOR_OPERATING_NORMAL;
            _sensorTime = on ? _sensorTime + 1 : 0;
            var sensor = SensorOutput(_sensorTime, on ? MethaneLel : 0f, on);
            var gascal = new List<byte> { on ? (byte)1 : (byte)0 };
            gascal.AddRange(GasConcentration(on ? MethaneLel : 0f, on));
            gascal.AddRange(GasConcentration(0f, on));
            gascal.AddRange(new byte[8]);
            gascal.AddRange(100f.AsBytes().Concat(20f.AsBytes()));
            gascal.AddRange((on ? gascal_output_data_t.GASCAL_DIAG_ALL_CLEAR : gascal_output_data_t.GASCAL_DIAG_NO_MEASUREMENT).AsBytes());
            gascal.AddRange(_sensorTime.AsBytes());
            var outputs = new Dictionary<ServicePortAttribute, byte[]>
            {
                { ServicePortAttribute.SensorOutput, sensor },
                { ServicePortAttribute.OpticalOut, sensor.Concat(sensor).Concat(gascal).ToArray() },
            };
            List<ServicePortAttribute> subscribed;
            lock (_sync)
            {
                foreach (var output in outputs)
                    _table[Key(output.Key)] = output.Value;
                subscribed = outputs.Keys.Where(attribute => _subscribed.Contains(Key(attribute))).ToList();
            }
            if (!subscribed.Any())
                return;
            Publish(ServicePortAttribute.ServicePortTick, TickBegin);
            foreach (var attribute in subscribed)
                Publish(attribute, outputs[attribute]);
            Publish(ServicePortAttribute.ServicePortTick, TickEnd);
        }

        // sensor_output_t: timestamp, methane and propane (safe: each value, then its bit inverse), diag status, temperature.
        private static byte[] SensorOutput(uint timestamp, float methaneLel, bool valid)
        {
            var bytes = new List<byte>(new safe_data_uint32_t(timestamp).data);
            foreach (var lel in new[] { methaneLel, 0f })
            {
                var pv = new ai_pv_t(lel, (Isa100StatusByte)(valid ? (byte)0x80 : (byte)0x00)).AsBytes();
                bytes.AddRange(pv.Concat(pv.Select(b => (byte)~b)));
            }
            bytes.AddRange(0u.AsBytes());
            bytes.AddRange(20f.AsBytes());
            return bytes.ToArray();
        }

        // gascal_pv_t: ppm (methane: 100 %LEL = 50000 ppm), range code, %LEL with status.
        private static IEnumerable<byte> GasConcentration(float lel, bool valid)
        {
            return (lel * 500f).AsBytes().Concat(new byte[] { 0 })
                .Concat(new ai_pv_t(lel, (Isa100StatusByte)(valid ? (byte)0x80 : (byte)0x00)).AsBytes());
        }
    }
}
