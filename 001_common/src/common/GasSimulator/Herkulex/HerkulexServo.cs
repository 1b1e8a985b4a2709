/*
 * Talks to Herkulex servos over a serial port by building command packets, writing them and
 * reading a fixed number of reply bytes. Every command goes through ExecuteCommand, which frames
 * the bytes with CreateCmd and reads back exactly the count its caller expects. Readers then hand
 * the reply to CheckResponse, which checks its length and the status error byte. The IServo
 * methods work in degrees and convert to raw position units through DegreesPrPosition.
 * MoveToPosition sends an I_JOG packet and then polls the position until it settles. Init opens
 * the port, reboots a servo that reports an error and turns torque on.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using common.Utilities;

namespace common.GasSimulator.Herkulex
{
    public class HerkulexServo : IServo, IDisposable
    {
        /// <summary>
        /// Sent as the ID byte of every packet, so only the servo with this address acts on it.
        /// </summary>
        private byte ServoId { get; }
        private readonly SerialPort _port;
        readonly Logger _logger = new Logger("Servo");
        public const byte OpticalServoId = 1;
        public const byte UltraSonicServoId = 2;
        const byte FactoryResetServoId = 0xFD;
        const byte AllServos = 0xFE;

        /// <summary>
        /// The port may be shared with other instances and is not opened here.
        /// </summary>
        public HerkulexServo(SerialPort port, byte servoId)
        {
            if (port == null) throw new ArgumentNullException("port");
            ServoId = servoId;
            _port = port;
        }

        public HerkulexServo(string servoComPort, byte servoId)
            : this(CreateSerialPort(servoComPort), servoId)
        {
        }

        /// <summary>
        /// The 1000 ms ReadTimeout bounds each ReadByte in ExecuteCommand, so a silent servo raises
        /// TimeoutException instead of blocking forever.
        /// </summary>
        internal static SerialPort CreateSerialPort(string servoComPort)
        {
            return new SerialPort(servoComPort, 115200, Parity.None, 8, StopBits.One)
            {
                Handshake = Handshake.None,
                ReadTimeout = 1000
            };
        }

        #region Functions

        /// <summary>
        /// Each ACK code is its command code with bit 0x40 set.
        /// </summary>
        internal enum HerkulexCmds : byte
        {
            EEP_WRITE = 0x01,
            EEP_READ = 0x02,
            RAM_WRITE = 0x03,
            RAM_READ = 0x04,
            I_JOG = 0x05,
            S_JOG = 0x06,
            STAT = 0x07,
            ROLLBACK = 0x08,
            REBOOT = 0x09,

            ACK_EEP_WRITE = 0x41,
            ACK_EEP_READ = 0x42,
            ACK_RAM_WRITE = 0x43,
            ACK_RAM_READ = 0x44,
            ACK_I_JOG = 0x45,
            ACK_S_JOG = 0x46,
            ACK_STAT = 0x47,
            ACK_ROLLBACK = 0x48,
            ACK_REBOOT = 0x49
        }

        public enum eRamAddr : byte
        {
            ID = 0x00,
            MinVoltage = 0x06,
            MaxPWM = 0x10,
            LedBlinkPeriod = 0x26,
            StatusError = 0x30,
            StatusDetail = 0x31,
            TorqueControl = 0x34,
            LedControl = 0x35,
            Tick = 0x39,
            CalibratedPosition = 0x3A,
            AbsolutePosition = 0x3C
        };

        public enum eEepromAddr : byte
        {
            Unknown = 0x00,
            ID = 0x06,
            LedBlinkPeriod = 0x2C
        };

        #region Response flags

        /// <summary>
        /// Bits of the second-to-last reply byte; CheckResponse casts to this only to name the set
        /// bits in its error message.
        /// </summary>
        [Flags]
        enum eStatusError
        {
            ExceedInputVoltageLimit = 0x01,
            ExceedAllowedPotLimit = 0x02,
            ExceedTemperatureLimit = 0x04,
            InvalidPacket = 0x08,
            OverloadDetected = 0x10,
            DriverFaultDetected = 0x20,
            EepRegDistorted = 0x40,
            Reserved = 0x80
        }

        [Flags]
        enum eStatusDetail
        {
            MovingFlag = 0x01,
            InpositionFlag = 0x02,
            ChecksumError = 0x04,
            UnknownCommand = 0x08,
            ExceedRegRange = 0x10,
            GarbageDetected = 0x20,
            MotorOnFlag = 0x40,
            Reserved = 0x80
        }

        [Flags]
        public enum eLED
        {
            Off = 0x00,
            Green = 0x01,
            Blue = 0x02,
            Red = 0x04,
        }

        public enum eMode
        {
            PositionControl,
            VelocityControl
        }
        #endregion

        /// <summary>
        /// A 13-byte reply is 7 framing bytes, the address and length echo, 2 data bytes and 2
        /// status bytes. The data sits little-endian at indexes 9 and 10, e.g. 0x3D, 0x00 gives 61.
        /// </summary>
        public ushort CurrentPosition()
        {
            var response = ExecuteCommand(HerkulexCmds.RAM_READ, 13, new byte[] { (byte)eRamAddr.AbsolutePosition, 2 });
            CheckResponse(response, 13);
            return (ushort)(response[9] | (response[10] << 8));
        }

        private ushort ReadUint16(eRamAddr ramAddr)
        {
            var response = ExecuteCommand(HerkulexCmds.RAM_READ, 13, new byte[] { (byte)ramAddr, 2 });
            CheckResponse(response, 13);
            return (ushort)(response[9] | (response[10] << 8));
        }

        /// <summary>
        /// One data byte shortens the reply to 12 bytes, and the value is at index 9.
        /// </summary>
        public byte ReadByte(eRamAddr ramAddr)
        {
            var response = ExecuteCommand(HerkulexCmds.RAM_READ, 12, new byte[] { (byte)ramAddr, 1 });
            CheckResponse(response, 12);
            return response[9];
        }

        private void Write(eRamAddr ramAddr, ushort value)
        {
            // Low byte goes first, matching the little-endian order that ReadUint16 decodes.
            Write(ramAddr, new [] { value.LowByte(), value.HighByte() });
        }

        /// <summary>
        /// Data is [address, count, values...]. No reply is read or checked, so callers that need
        /// certainty read the value back, as SetMaxPower and SetMinVoltage do.
        /// </summary>
        public void Write(eRamAddr ramAddr, params byte[] values)
        {
            List<byte> data = new List<byte> { (byte)ramAddr, (byte)values.Length };
            data.AddRange(values);

            ExecuteCommand(HerkulexCmds.RAM_WRITE, 0, data.ToArray());
        }

        // Writing to EEPROM should be restorted to a minimum due to limited flash endurance
        public void WriteEeprom(eEepromAddr addrToWrite, params byte[] values)
        {
            List<byte> data = new List<byte> { (byte)addrToWrite, (byte)values.Length };
            data.AddRange(values);

            ExecuteCommand(HerkulexCmds.EEP_WRITE, 0, data.ToArray());
        }

        /// <summary>
        /// Same 12-byte reply layout as ReadByte, but from EEPROM.
        /// </summary>
        public byte ReadEeprom(eEepromAddr addrToRead)
        {
            var response = ExecuteCommand(HerkulexCmds.EEP_READ, 12, new byte[] { (byte)addrToRead, 1 });
            CheckResponse(response, 12);
            return response[9];
        }

        /// <summary>
        /// If the first status check fails, the servo is rebooted and given 300 ms before a second
        /// check. A second failure propagates and torque is not enabled.
        /// </summary>
        public void Init()
        {
            LogDebug("Opening servo connection on {0}", ComPort);
            if (!_port.IsOpen)
                _port.Open();

            try
            {
                CheckStatus();
            }
            catch (Exception ex)
            {
                _logger.LogWarning("Herkulex error at start of test - rebooting Herkulex. Error was {0}", ex.Message);

                Reboot();
                Thread.Sleep(300);
                CheckStatus();
            }
            EnableTorque();
        }

        public void MoveToPosition(ushort position, eLED led = eLED.Off, double timeMs = 500)
        {
            // JogTime is in ticks, e.g. 500 ms / 11.2 gives 44.
            var cmdData = new IJogData() { ID = ServoId, JogData = position, Mode = eMode.PositionControl, LED = led, JogTime = (char)(timeMs / TICK_LENGTH_MS) };
            ExecuteCommand(HerkulexCmds.I_JOG, 0, cmdData.ToBytes());

            // The full move time is slept before polling starts, so even a fast arrival takes at
            // least timeMs.
            Thread.Sleep((int)timeMs);
            var startWaiting = DateTime.Now;      // Wait for the servo to catch up
            // A tolerance of 10 units is about 3.25 degrees.
            while (Math.Abs(CurrentPosition() - position) > 10)
            {
                Thread.Sleep(100);

                // The one-second deadline starts after the sleep, so the call can block for about
                // timeMs plus 1100 ms before it throws.
                if ((DateTime.Now - startWaiting) > TimeSpan.FromMilliseconds(1000))
                {
                    throw new TimeoutException("Servo did not reach target position! Requested position {0}, actual position {1}".SafeStringFormat(position, CurrentPosition()));
                }
            }
        }

        /// <summary>
        /// No reply is read, and the next command should wait for the servo to restart, as Init
        /// does with 300 ms.
        /// </summary>
        public void Reboot()
        {
            ExecuteCommand(HerkulexCmds.REBOOT, 0);
        }

        /// <summary>
        /// A status-only reply is 9 bytes: 7 framing bytes plus the error and detail bytes.
        /// </summary>
        public void CheckStatus()
        {
            var response = ExecuteCommand(HerkulexCmds.STAT, 9);
            CheckResponse(response, 9);
        }
        #endregion

        #region Properties

        internal class IJogData
        {
            public ushort JogData;
            public bool Stop;
            public eMode Mode;
            public eLED LED;
            public bool JogInvalid;
            public byte ID;
            public char JogTime;

            public byte[] ToBytes()
            {
                byte stop = (byte)(Stop ? 0x01 : 0);
                // Bit 0 is stop, bit 1 is mode, bits 2 to 4 are the LED colours (Green becomes
                // 0x04) and bit 5 is jog-invalid.
                byte setting1 = (byte)(stop | ((byte)Mode << 1) | ((byte)LED << 2) | (byte)(JogInvalid ? 0x20 : 0));
                // The high byte is masked to 7 bits, so only positions up to 0x7FFF are sent
                // intact.
                var bytes = new List<byte> { (byte)(JogData & 0xFF), (byte)((JogData >> 8) & 0x7F), setting1, ID, (byte)JogTime };
                return bytes.ToArray();
            }
        }

        /// <summary>
        /// The port is closed before renaming because SerialPort rejects a PortName change while
        /// open. The port is not reopened, and with a shared port both servos move to the new name.
        /// </summary>
        public string ComPort
        {
            get { return _port.PortName; }
            set
            {
                if (_port.PortName == value) 
                    return;

                if (_port.IsOpen)
                    _port.Close();
                _port.PortName = value;
            }
        }

        #endregion

        const double DegreesPrPosition = 0.325;
        const double TICK_LENGTH_MS = 11.2;
        /// <summary>
        /// Convert ADC to voltage
        /// </summary>
        const double ADC_TO_VOLTAGE = 0.074;

        #region Interface IServo

        /// <summary>
        /// Returns the position measured after the move, not the request. For example, 20 degrees
        /// becomes 61 units and reads back as 61 * 0.325 = 19.825.
        /// </summary>
        public double SetPosition(double requestedPosition, TimeSpan? timeToUse = null)
        {
            ushort position = (ushort) (requestedPosition / DegreesPrPosition);
            MoveToPosition(position, eLED.Off, timeToUse?.TotalMilliseconds ?? 500);
            return GetPosition();
        }

        /// <summary>
        /// The limit is 10 bits. Reading back confirms that the servo accepted the value, because
        /// RAM writes are not acknowledged.
        /// </summary>
        public void SetMaxPower(uint power)
        {
            if (power > 0x3FF)
                throw new ArgumentOutOfRangeException("power", power, "Max power is 0x3FF (1023)");

            Write(eRamAddr.MaxPWM, (ushort)power);
            ushort currentPower = ReadUint16(eRamAddr.MaxPWM);
            if (currentPower != power)
                throw new Exception("Failed to set MaxPWM. Current value is " + currentPower);

        }

        public void SetMinVoltage(double minVoltage)
        {
            // For example, 6.0 V / 0.074 = 81.08 truncates to 81 (0x51).
            byte VoltageADC = (byte)(minVoltage / ADC_TO_VOLTAGE);
            LogDebug("Setting min voltage to {0:F1}V (ADC value 0x{1:X2})", minVoltage, VoltageADC);
            Write(eRamAddr.MinVoltage, VoltageADC);

            var setValue = ReadByte(eRamAddr.MinVoltage);
            if (setValue != VoltageADC)
                throw new Exception($"Failed to set voltage to {minVoltage:F1}V. Expected {VoltageADC}, actual={setValue}");
        }

        public double GetPosition()
        {
            return CurrentPosition() * DegreesPrPosition;
        }

        public void Disconnect()
        {
            LogDebug("Disconnect(), IsOpen:" + _port.IsOpen);
            if (_port.IsOpen)
                _port.Close();
        }

        public void Connect()
        {
            LogDebug("Connect(), IsOpen:" + _port.IsOpen);
            if (!_port.IsOpen)
                _port.Open();
        }
        #endregion

        /// <summary>
        /// The STAT that follows confirms the servo reports no error after the torque write.
        /// </summary>
        public void EnableTorque()
        {
            ExecuteCommand(HerkulexCmds.RAM_WRITE, 0, new byte[] { (byte)eRamAddr.TorqueControl, 1, 0x60 });
            CheckStatus();
        }

        public void SetLed(eLED led)
        {
            ExecuteCommand(HerkulexCmds.RAM_WRITE, 0, new byte[] { (byte)eRamAddr.LedControl, 1, (byte)led });
        }

        /// <summary>
        /// Only a non-zero status error byte fails the check; detail bits are reported in the
        /// message but never cause a failure on their own.
        /// </summary>
        private static void CheckResponse(IReadOnlyList<byte> response, int expectedCount)
        {
            if (response.Count != expectedCount)
                throw new Exception($"Incorrect number of bytes returned from Herkulex Servo. Expected {expectedCount} bytes, got {response.Count}");

            eStatusError statusError = (eStatusError)response[expectedCount-2];
            eStatusDetail statusDetail = (eStatusDetail)response[expectedCount-1];
            if (statusError != 0)
                throw new Exception(string.Format("Herkulex status error: {0}(0x{1:X2}) - detail:{2}(0x{3:X2})", statusError, (byte)statusError, statusDetail, (byte)statusDetail));
        }

        /// <summary>
        /// The packet is FF FF, size, id, command, checksum1, checksum2, then data. For example,
        /// REBOOT to servo 1 has size 7, and 7^1^0x09 = 0x0F masked to 0x0E, so checksum2 is ~0x0E
        /// &amp; 0xFE = 0xF0.
        /// </summary>
        List<byte> CreateCmd(byte id, HerkulexCmds cmd, IReadOnlyCollection<byte> cmdData)
        {
            byte[] header = { 0xFF, 0xFF };

            // Construct a command 
            List<byte> cmdList = new List<byte>();
            cmdList.AddRange(header);
            // The size covers the whole packet, the 7 framing bytes plus the data.
            byte cmdPacketSize = (byte)(7 + (cmdData == null ? 0 : cmdData.Count));
            cmdList.Add(cmdPacketSize);
            cmdList.Add(id);
            cmdList.Add((byte)cmd);
            byte cmdChksum = (byte)(cmdPacketSize ^ id ^ (byte)cmd);
            if (cmdData != null) cmdChksum = cmdData.Aggregate(cmdChksum, (current, data) => (byte)(current ^ data));
            // Clearing bit 0 is part of the checksum rule.
            cmdChksum &= 0xFE;
            cmdList.Add(cmdChksum);
            byte cmdChksum2 = (byte)(~cmdChksum & 0xFE);
            cmdList.Add(cmdChksum2);
            if (cmdData != null) cmdList.AddRange(cmdData);
            return cmdList;
        }

        /// <summary>
        /// Reads exactly expectedResponseCount bytes. A short or missing reply ends with
        /// TimeoutException from ReadByte rather than a short list, and zero skips reading
        /// entirely.
        /// </summary>
        internal List<byte> ExecuteCommand(HerkulexCmds cmdId, int expectedResponseCount, params byte[] cmdData)
        {
            var cmdList = CreateCmd(ServoId, cmdId, cmdData);
            
            _port.Write(cmdList.ToArray(), 0, cmdList.Count);
            
            var responseList = new List<byte>();
            try
            {
                for (int i = 0; i < expectedResponseCount; i++)
                    responseList.Add((byte)_port.ReadByte());
            }
            finally
            {
                // The finally block logs even when the read threw, and the exception still
                // propagates to the caller.
                if (!responseList.Any() && expectedResponseCount > 0)
                    LogWarning($"No response from servo - expected {expectedResponseCount} bytes");
            }
            return responseList;
        }

        #region Logging
        private void LogWarning(string msgFormat, params object[] args)
        {
            _logger.LogWarning(msgFormat, args);
        }

        private void LogDebug(string msgFormat, params object[] args)
        {
            _logger.LogDebug(msgFormat, args);
        }
        #endregion

        /// <summary>
        /// Closes the port, which may be shared with another servo; the port object itself is not
        /// disposed here.
        /// </summary>
        public void Dispose()
        {
            LogDebug("Disposing()");
            Disconnect();
            LogDebug("Disposed()");
        }
    }
}
