/*
 * Represents a publish indication, either parsed from bytes or copied from a generic indication.
 * The payload is the lease id, the transmit seconds and the sub-second count as 32-bit values, a
 * DataType byte, then the published data. Unless DataSize is assigned, it is derived from the
 * published data as 13 + PData.Count, because the fixed fields take 4 + 4 + 4 + 1 bytes. ToString
 * and ModemTime turn the two time fields into a readable timestamp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using common.Communication.GSAP.PacketFormats.Common;
using common.Communication.GSAP.PacketFormats.Nivis;
using common.Utilities;

namespace common.Communication.GSAP.PacketFormats.Yokogawa
{
    [Serializable]
    public class GPublishRequestYokogawa : GsapMessageYokogawa,
                                           IGIndicationBase
    {
        public GPublishRequestYokogawa()
        {
        }

        public GPublishRequestYokogawa(List<byte> bytes) : base(bytes)
        {
            int pos = HeaderSize;
            LeaseId = bytes.AsUint32(ref pos, true);
            TxSeconds = bytes.AsUint32(ref pos, true);
            TxuSeconds = bytes.AsUint32(ref pos, true);
            DataType = bytes[pos++];
            // Take keeps DataSize − 13 bytes, because pos here is 14 + 13. For example, DataSize
            // 23 keeps 10 bytes of PData, and any bytes after that are ignored.
            PData = bytes.Skip(pos).Take((int) (DataSize + HeaderSize - pos)).ToList();
        }

        /// <summary>
        /// Inits from generic indication
        /// </summary>
        public GPublishRequestYokogawa(IGIndicationBase genericMessage)
        {
            // DataType is not copied and stays 0. _dataSize stays null, so DataSize follows the
            // copied PData.
            LeaseId = genericMessage.LeaseId;
            TxSeconds = genericMessage.TxSeconds;
            TxuSeconds = genericMessage.TxuSeconds;
            PData.AddRange(genericMessage.PData);
        }

        public override eGsap.ServiceType ServiceType { get { return eGsap.ServiceType.PublishRequest; } }

        private uint? _dataSize;

        public sealed override uint DataSize
        {
            // With no explicit value, 5 bytes of PData give a DataSize of 18.
            get { return _dataSize ?? (uint) (13 + PData.Count); }
            set { _dataSize = value; }
        }

        public uint LeaseId { get; set; }
        public uint TxSeconds { get; set; }
        public uint TxuSeconds { get; set; }

        public DateTime ModemTime
        {
            // TxuSeconds / 1000 is integer division, so 123456 becomes 123 before it is passed to
            // AsUnixTime.
            get { return TxSeconds.AsUnixTime(TxuSeconds/1000); }
        }

        public byte DataType { get; set; }

        /// <summary>
        /// Nedded to have three publish instances, IGIndicationBase cah not use events because it can be clones.
        /// </summary>
        public bool IsWatchDogPacket { get { return false;} }

        public List<byte> PData { get; set; } = new List<byte>();


        public override List<byte> AsBytes()
        {
            var b = base.AsBytes();
            b.AddRangeN(LeaseId);
            b.AddRangeN(TxSeconds);
            b.AddRangeN(TxuSeconds);
            b.AddRangeN(DataType);
            b.AddRange(PData);
            return b;
        }

        public override string ToString()
        {
            // A zero TxSeconds is printed as "0" instead of being converted to a time.
            var time = TxSeconds == 0 ? "0" : ModemTime.ToLogFormat();
            return string.Format("LeaseID: {0} - ModemTime: {1} - {2}",
                                 LeaseId, time,
                                 PData.AsHexString("{1}", ""));
        }
    }
}
