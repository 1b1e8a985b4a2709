/*
 * DataFormatExtended decodes a fixed-layout frame into a process value, timestamp, reserved word,
 * CRC, diagnostic status and temperature. CheckCrc validates it by recomputing a CRC-16 over the
 * tag, the config byte and the first ten frame bytes. WciDiagStatus holds a 32-bit diagnostic
 * word, readable as hex or as eWciDiagPlain flags, with static helpers to set, clear and test
 * flags. Tag and Config must be set before CheckCrc is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using common.Communication.ISA100.Generic;
using common.Utilities;

namespace common.Communication.DataFormat
{
    public class DataFormatExtended : ZalleNoDataFormat
    {
        private string _tag;

        public ushort Timestamp { get; private set; }
        public ushort Reserved { get; private set; }
        public ushort Crc { get; private set; }
        public ushort TemperatureStatusByte { get; private set; }

        public float Temperature { get; private set; }
        public DataFormat.PV.PvGeneric Pv { get; private set; }
        public WciDiagStatus DiagStatus { get; private set; }
        public List<byte> Data { get; set; }
        public Communication.Profisafe.DataFormat.IPar.eConfig Config { get; set; }

        public override int Length => 11;

        public override List<byte> AsBytes()
        {
            // Frames of this type are only decoded, never serialized.
            throw new NotSupportedException();
        }

        public string Tag
        {
            get
            {
                // An unset or empty tag throws, so CheckCrc throws rather than returning false
                // when Tag was not assigned.
                if (string.IsNullOrEmpty(_tag))
                {
                    throw new NotSupportedException("Tag value is not set");
                }
                return _tag;
            }
            set => _tag = value;
        }

        public DataFormatExtended(List<byte> data, ref int index)
        {
            CheckParameters(data, index);

            Data = data;

            // Fields are read from offset 1 of data; byte 0 is not decoded here but is still part
            // of the CRC data.
            int i = 1;
            Pv      = new DataFormat.PV.PvGeneric(data, ref i);
            Timestamp       = data.AsUint16(ref i, true);
            Reserved        = data.AsUint16(ref i, true);
            Crc             = data.AsUint16(ref i, true);
            DiagStatus      = new WciDiagStatus(data, ref i);

            // A 21-byte frame carries a one-byte temperature status; a frame of any other length
            // is read with a two-byte status before the float.
            if (data.Count == 21)
            {
                TemperatureStatusByte = data[i++];
                Temperature           = data.AsFloat(ref i, true);
            }
            else
            {
                TemperatureStatusByte = data.AsUint16(ref i, true);
                Temperature           = data.AsFloat(ref i, true);
            }
        }

        public bool CheckCrc()
        {
            var crcDatastream = ConstructCrcData(Data);
            if (crcDatastream.Count == 0)
            {
                // Insufficient data
                return false;
            }

            var crc = new Utilities.Crc16Ccitt(Utilities.InitialCrcValue.Zeros);
            // The checksum uses Crc16Ccitt seeded with Zeros and is compared with the Crc field
            // read from the frame.
            var calculatedCrc = crc.ComputeChecksum(crcDatastream.ToArray());
            return Crc == calculatedCrc;
        }

        private List<byte> ConstructCrcData(List<byte> data)
        {
            var tagBytes = System.Text.Encoding.ASCII.GetBytes(Tag);

            var crcData = new List<byte>();
            crcData.AddRange(tagBytes);
            crcData.Add((byte) Config);
            crcData.AddRange(data.Take(10)); // Up to CRC but excluding itself
            return crcData;
        }
    }

    public class WciDiagStatus : ZalleNoDataFormat
    {
        private uint _value = 0;

        /// This property gives the HEX string of the Diag value
        public string RawAsText { get => _value.ToString("X08"); }

        /// This property gives the diagnostics value as flags
        public eWciDiagPlain Diag { get => (eWciDiagPlain)_value; }

        public override string ToString()
        {
            return string.Format("{0}:{1}({2})", GetType().Name, Diag, RawAsText);
        }

        /// Parameterless constructor
        public WciDiagStatus()
        {
        }

        /// Constructor that takes a Diag uint as argument
        public WciDiagStatus(uint diag)
        {
            _value = diag;
        }

        /// Constructor that takes a  list of bytes as argument
        public WciDiagStatus(List<byte> data)
        {

            var index = 0;
            CheckParameters(data, index);
            // Reads from position 0; no position is reported back to the caller.
            _value = data.AsUint32(index, true);
        }

        /// Constructor that takes a  list of bytes and index as arguments
        public WciDiagStatus(List<byte> data, ref int index)
        {
            CheckParameters(data, index);
            _value = data.AsUint32(index, true);

            // Advancing by Length lets the caller read the next field from the same buffer.
            index += Length;
        }

        /// return the length of the byte array
        public sealed override int Length => IsaConst.SizeOfDiagStatus;


        /// return the value of the bytecount
        public static int ByteCount => IsaConst.SizeOfDiagStatus;

        /// convert the bytes into list
        public override List<byte> AsBytes()
        {
            return _value.AsBytes(true).ToList();
        }

        /// set or clear the flag when its value changes
        public static bool SetFlag(ref eWciDiagPlain value, eWciDiagPlain flag, bool newValue, bool oldValue)
        {
            // Returns true only on a change. The flag is added or subtracted arithmetically, so
            // oldValue must say whether flag is currently in value. Example: value 0x4, flag 0x1,
            // newValue true and oldValue false give 0x5 and return true; equal newValue and
            // oldValue leave value untouched and return false.
            if (newValue && !oldValue)
            {
                value = (eWciDiagPlain)((uint)value + (uint)flag);
                return true;
            }
            if (!newValue && oldValue)
            {
                value -= flag;
                return true;
            }
            return false;
        }

        /// check whether the flag is set
        public static bool GetFlag(eWciDiagPlain value, eWciDiagPlain flag)
        {
            // True only when every bit of flag is set in value; a zero flag is always reported as
            // set.
            return (flag & value) == flag;
        }
    }
}
