/*
 * Describes the expected layout of a publish packet as an ordered list of object/attribute/size
 * entries, and turns a received indication into decoded items by walking that layout. Decode puts
 * the first two payload bytes into the collection header and hands the rest to
 * ZalleNoDataFormat.Create once per entry, in list order. A single cursor is passed by reference,
 * so each call can carry on where the previous one stopped. The entry order must therefore match
 * the byte order on the wire. AsBytes joins each entry's bytes in that same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using common.Communication.DataFormat.PV;
using common.Communication.GSAP.PacketFormats.Common;
using static common.Communication.Profisafe.DataFormat.IPar;
using common.Properties;
using common.Utilities;

namespace common.Communication.DataFormat
{
    /// <summary>
    /// This class will decode regular and proprietory packets.
    /// </summary>
    public class PublishPacketStructure : List<ObjectAttributeIndexAndSize>
    {
        public static Logger Logger = new Logger("PublishPacketStructure");

        /// <summary>
        /// Private, so instances come only from the Create overloads or Default.
        /// </summary>
        private PublishPacketStructure(IEnumerable<ObjectAttributeIndexAndSize> listOfObjAttrIndSize) : base(listOfObjAttrIndSize) { }

        public static PublishPacketStructure Create(params ObjectAttributeIndexAndSize[] listOfObjAttrIndSize)
        {
            return new PublishPacketStructure(listOfObjAttrIndSize.ToList());
        }

        public static PublishPacketStructure Create(List<ObjectAttributeIndexAndSize> listOfObjAttrIndSize)
        {
            return new PublishPacketStructure(listOfObjAttrIndSize.ToArray());
        }

        /// <summary>
        /// The default layout is diagnostic status, methane PV, propane PV, then safe uplink, in
        /// that order. valueFormat is passed only to the safe uplink entry.
        /// </summary>
        public static PublishPacketStructure Default(eGasValueFormat valueFormat = eGasValueFormat.FLOAT)
        {
            return Create(new DiagstatusPacketStructure(), new PvMethanePacketStructure(),
                new PvPropanePacketStructure(), new SafeUplinkPacketStructure(valueFormat));
        }

        /// <summary>
        /// Create a list of data from the packet based on the packetstructure
        /// </summary>
        /// <param name="packet"></param>
        /// <returns></returns>
        public ZalleNoDataFormatCollection Decode([NotNull] IGIndicationBase packet)
        {
            if (packet == null)
            {
                throw new ArgumentNullException(nameof(packet));
            }

            var dataList = packet.PData;

            if (dataList == null)
            {
                throw new ArgumentNullException(nameof(packet.PData));
            }

            // Two bytes is the minimum because bytes 0 and 1 go to the collection header. A packet
            // of exactly two bytes gives an empty payload, but every entry's Create still runs on
            // it.
            if (dataList.Count < 2)
            {
                throw new ArgumentOutOfRangeException(nameof(packet.PData), $"There is not enough data. Expecting at least 2 bytes, but got {dataList.Count}");
            }

            // This is the payload after the header. For example, 10 bytes in gives 8 bytes here,
            // indexed 0..7 by currentInd rather than by positions in the raw packet.
            var listToClone = dataList.Skip(2).Take(dataList.Count - 2).ToList();
            

            // ModemTimestamp is set in the initializer, before the loop, because the collection is
            // handed to each item as its parent. TxuSeconds is divided by 1000 in integer
            // arithmetic, so the remainder is dropped.
            var res = new ZalleNoDataFormatCollection(dataList[0], dataList[1])
            {
                ModemTimestamp = packet.TxSeconds.AsUnixTime(packet.TxuSeconds/1000)
            };
            var currentInd = 0;
            foreach (var structDefinition in this)
            {
                // res is passed as the parent so items can read the header values set above.
                // TimingPacket, for example, copies SequenceNumber and ModemTimestamp from it.
                var data = ZalleNoDataFormat.Create(listToClone, ref currentInd, structDefinition, res);
                res.Add(data);
            }

            return res;
        }

        public List<byte> AsBytes()
        {
            var res = new List<byte>();
            foreach (var item in this)
            {
                res.AddRange(item.AsBytes());
            }
            return res;
        }


        public override string ToString()
        {
            return $"{nameof(PublishPacketStructure)}:{Count} items: {string.Join(",", this)}";
        }
    }
}
