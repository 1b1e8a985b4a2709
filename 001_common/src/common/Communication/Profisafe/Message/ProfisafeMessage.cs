/*
 * Builds and parses PROFIsafe frames laid out as payload, then one control or status byte, then
 * CRC bytes, and turns scripted test lines into such frames. Subclasses supply the control or
 * status byte, and the CRC is derived from the F-parameter CRC, the monitoring number, the payload
 * and that byte. The text path matches a line against three regexes, sets control or status bits
 * from the captured digits, parses the monitoring number and then calls the same private packet
 * builder as AsBytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using common.Communication.Profisafe.Auxiliary;
using common.Communication.Profisafe.DataFormat;
using common.Properties;
using common.Utilities;

namespace common.Communication.Profisafe.Message
{
    public abstract class ProfisafeMessage : IProfisafeMessage
    {
        /// <summary>
        /// Null until first read or assignment; the Crc getter then computes it once and keeps it,
        /// so later changes to Payload or VirtualNumber do not refresh it.
        /// </summary>
        private uint? _crc;

        public abstract byte ControlOrStatusByte { get; }

        public byte[] Payload { get; set; }

        public uint Crc
        {
            get
            {
                if (!_crc.HasValue)
                {
                    // Reading VirtualNumber.Counter clears that number's IsUpdated flag as a side
                    // effect.
                    _crc = (uint)ProfIsafeCrc.psd_OutputDataCRC(FPar.FParCrc, VirtualNumber.Counter, Payload, ControlOrStatusByte);
                }
                return _crc.Value;
            }
            set
            {
                _crc = value;
            }
        }

        public FPar FPar { get; set; }

        public MonitoringNumber VirtualNumber { get; set; }

        protected ProfisafeMessage()
        {
        }

        protected ProfisafeMessage([NotNull] FPar fPar, [NotNull] MonitoringNumber vnr, [NotNull] byte[] payload)
        {
            FPar = fPar;
            VirtualNumber = vnr;
            Payload = payload;
        }

        /// <summary>
        /// Splits a received frame: the last four bytes are the CRC and all bytes before them
        /// become Payload, so a 4-byte input gives an empty payload.
        /// </summary>
        protected ProfisafeMessage(byte[] pduBytes)
        {
            CheckArguments(pduBytes);
            var crcBytes = pduBytes.Skip(pduBytes.Length - 4).Take(4).ToList();
            Payload = pduBytes.Take(pduBytes.Length - 4).ToArray();
            // The first of the four CRC bytes is zeroed before conversion, so that byte never
            // affects the stored Crc.
            crcBytes[0] = 0;
            Crc = crcBytes.ToArray().AsUint32(0, true);
        }

        public List<byte> AsBytes()
        {
            return CreatePacket(FPar, ControlOrStatusByte, VirtualNumber, Payload);
        }

        private static void CheckArguments(byte[] pduBytes)
        {
            if (pduBytes == null)
                throw new ArgumentNullException(nameof(pduBytes), "Input is null. Must be more than 4 bytes");
            if (pduBytes.Length < 4)
                throw new ArgumentException($"Input is too short. Must be more than 4 bytes. Input is: {pduBytes.AsHexString("{1}", "")}", nameof(pduBytes));
        }

        /// <summary>
        /// Rejects null arguments before delegating; reading vnr.Counter also clears vnr's
        /// IsUpdated flag.
        /// </summary>
        public static List<byte> CreatePacket([NotNull] FPar fPar, byte controlOrStatusByte, [NotNull] MonitoringNumber vnr, [NotNull] byte[] payload)
        {
            if (fPar == null) throw new ArgumentNullException(nameof(fPar));
            if (vnr == null) throw new ArgumentNullException(nameof(vnr));
            if (payload == null) throw new ArgumentNullException(nameof(payload));

            return CreatePacket(fPar, controlOrStatusByte, vnr.Counter, payload);
        }

        private static List<byte> CreatePacket(FPar fPar, byte controlOrStatusByte, uint vnr, byte[] payload)
        {
            var packet = new List<byte>();
            if (payload != null)
                packet.AddRange(payload);
            packet.Add(controlOrStatusByte);
            // Uses the same CRC routine as the Crc getter but returns the CRC as bytes to append
            // after the control byte.
            var crc = ProfIsafeCrc.psd_OutputDataCRC_AsList(fPar.FParCrc, vnr, payload, controlOrStatusByte);
            packet.AddRange(crc);
            return packet;
        }

        public static byte[] CreatePacketFromText(FPar fpar, string s, out uint mnr)
        {
            var lineType = GetLineType(s);
            switch (lineType)
            {
                case PsTestLineType.SlaveReceive:
                    return CreateReceivePacket(fpar, s, out mnr);
                case PsTestLineType.SlaveSend:
                    return CreateSendPacket(fpar, s, out mnr).ToArray();
                default:
                    // SlaveTimeout and unmatched lines reach this branch.
                    throw new NotImplementedException(ExtensionMethods.SafeStringFormat("Type: {0} not supported", new object[] { lineType }));
            }
        }

        public static PsTestLineType GetLineType(string s)
        {
            // Receive is tested first, so a line matching several patterns is classed by the first
            // match.
            if (RegExSlaveReceive.IsMatch(s))
                return PsTestLineType.SlaveReceive;
            if (RegExSlaveSend.IsMatch(s))
                return PsTestLineType.SlaveSend;
            if (RegExSlaveTimeout.IsMatch(s))
                return PsTestLineType.SlaveTimeout;
            return PsTestLineType.None;
        }

        private static byte[] CreateReceivePacket(FPar fpar, string s, out uint mnr)
        {
            var match = RegExSlaveReceive.Match(s);
            // Groups 1, 2 and 4 set the control bits and group 3 is the monitoring number; for
            // example "SLAVE_rcv[pv][1][0][42][1][nok]" sets activate_FV and Toggle_H, clears
            // R_cons_nr and gives mnr 42.
            var controlByte = new ControlByte(0)
            {
                activate_FV = match.Groups[1].ToString() == "1",
                R_cons_nr = match.Groups[2].ToString() == "1",
                Toggle_H = match.Groups[4].ToString() == "1"
            };
            if (!uint.TryParse(match.Groups[3].ToString(), out mnr))
                throw new Exception("Parse of mnr not ok");

            var packet = CreatePacket(fpar, controlByte.B, mnr, new byte[0]);
            // "nok" subtracts one from the final CRC byte so the frame carries a wrong CRC; a
            // final byte of 0 wraps to 255.
            if (match.Groups[5].ToString() == "nok")
            {
                packet[packet.Count - 1] = (byte)(packet[packet.Count - 1] - 1);
            }
            return packet.ToArray();
        }

        private static List<byte> CreateSendPacket(FPar fpar, string s, out uint mnr)
        {
            var match = RegExSlaveSend.Match(s);
            // Here the monitoring number is group 5 and Toggle_d is group 6, unlike the receive
            // pattern.
            var statusByte = new StatusByte(0)
            {
                cons_nr_R = match.Groups[1].ToString() == "1",
                FV_activated = match.Groups[2].ToString() == "1",
                WD_timeout = match.Groups[3].ToString() == "1",
                CE_CRC = match.Groups[4].ToString() == "1",
                Toggle_d = match.Groups[6].ToString() == "1"
            };
            // Every scripted send frame carries this same fixed 5-byte payload.
            var payload = new byte[] { 128, 0, 0, 0, 0 };
            if (!uint.TryParse(match.Groups[5].ToString(), out mnr))
                throw new Exception("Parse of mnr not ok");

            return CreatePacket(fpar, statusByte.B, mnr, payload);
        }

        private static readonly Regex RegExSlaveReceive = new Regex(@"SLAVE_rcv\[pv\]\[(\d)\]\[(\d)\]\[(\d*)\]\[(\d)]\[(\w*)\]");
        private static readonly Regex RegExSlaveSend = new Regex(@"SLAVE_send\[(\d)\]\[(\d)\]\[(\d)\]\[(\d)\]\[(\d*)\]\[(\d)\]");
        private static readonly Regex RegExSlaveTimeout = new Regex("SLAVE_timeout");
    }
}
