/*
 * Decodes a timing record of three 32-bit values (system time in, system time out and a TAI
 * offset) read through a shared cursor. It tags the record with the parent collection's sequence
 * number and modem time. Decode only: AsBytes throws. ToString gives one CSV row in the column
 * order of GetCsvHeader.
 */
using System;
using System.Collections.Generic;
using common.Utilities;


namespace common.Communication.DataFormat
{
    /// <summary>
    /// Format according to the data model
    /// </summary>
    public class TimingPacket : ZalleNoDataFormat
    {
        public uint SystemTimeIn { get; }
        public uint SystemTimeOut { get; }
        public uint Taioffset { get; }
        public uint SystemClockInTaiIn => Taioffset + SystemTimeIn;
        public uint SystemClockInTaiOut => Taioffset + SystemTimeOut;
        /// <summary>
        /// These are uint sums and differences, so in the default unchecked context they wrap
        /// modulo 2^32. For example, In=10 and Out=5 gives 4294967291, not -5.
        /// </summary>
        public uint SystemClockDiffOutIn => SystemTimeOut - SystemTimeIn;
        public DateTime ModemTime { get; private set; }
        public override int Length { get; } = 14;
        

        /// <summary>
        /// The three values are read in the fixed order In, Out, Taioffset, each advancing the
        /// shared ind. The parent's SequenceNumber and ModemTimestamp must already be set when this
        /// runs.
        /// </summary>
        public TimingPacket(List<byte> bytes, ref int ind, ZalleNoDataFormatCollection parent)
        {
            PacketCount = parent.SequenceNumber;
            SystemTimeIn = bytes.AsUint32(ref ind);
            SystemTimeOut = bytes.AsUint32(ref ind);
            Taioffset = bytes.AsUint32(ref ind);
            ModemTime = parent.ModemTimestamp;
        }

        public byte PacketCount { get; set; }

        /// <summary>
        /// Timing records are only ever decoded from received data; encoding them is not supported.
        /// </summary>
        public override List<byte> AsBytes()
        {
            throw new NotSupportedException();
        }

        public static string GetCsvHeader()
        {
            return "PacketCount,SystemTimeIn,SystemTimeInTai, SystemTimeOut,SystemTimeOutTai, SystemClockDiffOutIn, Taioffset";
        }

        public static string GetHelp()
        {
            return "PacketCount - Publish packet counter \n" +
                    "SystemTimeIn - Sys clk time stamp when publish message downlink is received \n" +
                    "SystemTimeInTai - SystemTimeIn + Taioffset \n" +
                    "SystemTimeOut - Timestamp when packet sent to modem \n" +
                    "SystemTimeOutTai - SystemTimeOut + Taioffset \n" +
                    "SystemClockDiffOutIn - SystemTimeOut - SystemTimeIn \n" +
                    "Taioffset - Offset between Sys clk and TAI reported from modem \n";

        }

        public override string ToString()
        {
            // The fields match GetCsvHeader one for one, including the spaces after some commas.
            return $"{PacketCount},{SystemTimeIn},{SystemClockInTaiIn}, {SystemTimeOut},{SystemClockInTaiOut}, {SystemClockDiffOutIn}, {Taioffset}";
        }
    }
}
