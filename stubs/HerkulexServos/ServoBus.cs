// Test stand-in for the Herkulex DRS servos of the gas simulator: the servos on one serial bus, at the device end of a
// pty pair. Packets are FF FF size id cmd cs1 cs2 data; a servo executes a packet for its id only if both checksums
// are right, and answers only STAT and RAM_READ (a servo's default ACK policy). RAM_WRITE stores into its RAM, I_JOG
// sets a new target that the servo moves to over the play time (with torque on), REBOOT clears its RAM (torque off,
// no errors). A bad packet or command is not executed: it sets the status error and detail that the next answer carries.
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace HerkulexServos
{
    public sealed class ServoBus : IDisposable
    {
        const byte RamRead = 0x04, RamWrite = 0x03, IJog = 0x05, Stat = 0x07, Reboot = 0x09, Ack = 0x40;
        const byte StatusError = 0x30, StatusDetail = 0x31, TorqueControl = 0x34, AbsolutePosition = 0x3C;
        const byte InvalidPacket = 0x08, OverloadDetected = 0x10;
        const byte Moving = 0x01, InPosition = 0x02, ChecksumError = 0x04, UnknownCommand = 0x08, ExceedRegRange = 0x10, MotorOn = 0x40;
        const byte TorqueOn = 0x60;
        const double TickMs = 11.2;

        readonly SerialPort _port;
        readonly Dictionary<byte, Servo> _servos;
        readonly Thread _reader;
        volatile bool _stop;

        /// <summary>Servos with the given ids on the bus at <paramref name="devicePort"/>; other ids stay silent.</summary>
        public ServoBus(string devicePort, params byte[] servoIds)
        {
            _servos = servoIds.ToDictionary(id => id, id => new Servo());
            _port = new SerialPort(devicePort, 115200, Parity.None, 8, StopBits.One) { ReadTimeout = 100 };
            _port.Open();
            _reader = new Thread(Run) { IsBackground = true };
            _reader.Start();
        }

        /// <summary>The position the servo holds now.</summary>
        public int Position(byte id)
        {
            lock (_servos)
                return _servos[id].PositionAt(DateTime.UtcNow);
        }

        /// <summary>The servo detects an overload: it reports the status error and lets go of its torque where it is.</summary>
        public void Overload(byte id)
        {
            lock (_servos)
            {
                var servo = _servos[id];
                servo.Hold(DateTime.UtcNow);
                servo.Ram[TorqueControl] = 0;
                servo.Ram[StatusError] |= OverloadDetected;
            }
        }

        void Run()
        {
            var packet = new List<byte>();
            while (!_stop)
            {
                int b;
                try
                {
                    b = _port.ReadByte();
                }
                catch (TimeoutException)
                {
                    packet.Clear();            // a servo drops a packet that stops half way
                    continue;
                }
                packet.Add((byte)b);
                if ((packet.Count <= 2 && b != 0xFF) || (packet.Count == 3 && b < 7))
                    packet.Clear();
                else if (packet.Count > 2 && packet.Count == packet[2])
                {
                    Handle(packet.ToArray());
                    packet.Clear();
                }
            }
        }

        void Handle(byte[] p)
        {
            byte id = p[3], cmd = p[4];
            var data = p.Skip(7).ToArray();
            var now = DateTime.UtcNow;
            lock (_servos)
            {
                if (!_servos.TryGetValue(id, out var servo))
                    return;
                var cs1 = Checksum1(p[2], id, cmd, data);
                if (p[5] != cs1 || p[6] != (byte)(~cs1 & 0xFE))
                {
                    servo.Fail(ChecksumError);
                    return;
                }
                switch (cmd)
                {
                    case Stat:
                        Reply(id, cmd, servo.Status(now));
                        break;
                    case RamRead:
                        if (data.Length != 2 || data[0] + data[1] > servo.Ram.Length)
                        {
                            servo.Fail(ExceedRegRange);
                            break;
                        }
                        var status = servo.Status(now);
                        Reply(id, cmd, data.Concat(servo.Ram.Skip(data[0]).Take(data[1])).Concat(status).ToArray());
                        break;
                    case RamWrite:
                        if (data.Length < 2 || data.Length != 2 + data[1] || data[0] + data[1] > servo.Ram.Length)
                        {
                            servo.Fail(ExceedRegRange);
                            break;
                        }
                        Array.Copy(data, 2, servo.Ram, data[0], data[1]);
                        break;
                    case IJog:                 // per servo: position low, position high, set, id, play time
                        for (var i = 0; i + 5 <= data.Length; i += 5)
                            if (_servos.TryGetValue(data[i + 3], out var target))
                                target.Jog(now, data[i] | ((data[i + 1] & 0x7F) << 8), data[i + 4] * TickMs);
                        break;
                    case Reboot:
                        servo.Hold(now);
                        Array.Clear(servo.Ram, 0, servo.Ram.Length);
                        break;
                    default:
                        servo.Fail(UnknownCommand);
                        break;
                }
            }
        }

        void Reply(byte id, byte cmd, byte[] data)
        {
            var size = (byte)(7 + data.Length);
            var ack = (byte)(cmd | Ack);
            var cs1 = Checksum1(size, id, ack, data);
            var reply = new byte[] { 0xFF, 0xFF, size, id, ack, cs1, (byte)(~cs1 & 0xFE) }.Concat(data).ToArray();
            _port.Write(reply, 0, reply.Length);
        }

        static byte Checksum1(byte size, byte id, byte cmd, IEnumerable<byte> data)
        {
            return (byte)(data.Aggregate((byte)(size ^ id ^ cmd), (cs, d) => (byte)(cs ^ d)) & 0xFE);
        }

        public void Dispose()
        {
            _stop = true;
            _reader.Join();
            _port.Close();
        }

        sealed class Servo
        {
            public readonly byte[] Ram = new byte[0x4A];
            int _from = 512, _to = 512;
            DateTime _start;
            double _playMs;

            public int PositionAt(DateTime now)
            {
                var done = _playMs <= 0 ? 1 : Math.Min(1, (now - _start).TotalMilliseconds / _playMs);
                return (int)Math.Round(_from + (_to - _from) * done);
            }

            public void Jog(DateTime now, int position, double playMs)
            {
                if (Ram[TorqueControl] != TorqueOn)
                    return;
                _from = PositionAt(now);
                _to = position;
                _start = now;
                _playMs = playMs;
            }

            public void Hold(DateTime now)
            {
                _from = _to = PositionAt(now);
            }

            public void Fail(byte detail)
            {
                Ram[StatusError] |= InvalidPacket;
                Ram[StatusDetail] |= detail;
            }

            /// <summary>Status error and detail, with the moving, in-position and motor flags and the position register brought up to date.</summary>
            public byte[] Status(DateTime now)
            {
                var position = PositionAt(now);
                Ram[AbsolutePosition] = (byte)position;
                Ram[AbsolutePosition + 1] = (byte)(position >> 8);
                var flags = (position == _to ? InPosition : Moving) | (Ram[TorqueControl] == TorqueOn ? MotorOn : 0);
                Ram[StatusDetail] = (byte)((Ram[StatusDetail] & ~(Moving | InPosition | MotorOn)) | flags);
                return new[] { Ram[StatusError], Ram[StatusDetail] };
            }
        }
    }
}
