/*
 * Reads a diagnostic entry from a byte list: an 11-byte header holding entry id, TAI time, byte
 * count and item count, followed by items that each carry a module id, an attribute id, a 16-bit
 * size and a payload. Each item looks up its attribute in the default service-port registry and
 * decodes its payload through it. One index is passed by reference from the entry to each item, so
 * each read starts where the previous one stopped. AsBytes rebuilds that layout, or falls back to
 * the stored raw bytes when not every item was decoded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using common.ServicePort;
using common.Utilities;

namespace common.Diagnostics
{
    /// <summary>
    /// Parses diagnostic info from raw data stream
    /// </summary>
    public class DiagnosticInfo : IByteConvertable
    {
        private static readonly Logger _logger = new Logger(nameof(DiagnosticInfo));

        private List<DiagnosticItem> _items;

        public DiagnosticInfo(List<byte> data, bool acceptPartialData = false, bool decode = true)
        {

            // Eleven bytes are a uint, a uint, a ushort and the one count byte read below.
            const int HeaderSize = 11;

            if (data.Count < HeaderSize)
            {
                throw new ArgumentException($"Data must have at least {HeaderSize} bytes, only contained {data.Count} bytes");
            }
            var ix = 0;

            // A copy, so later changes to the caller's list do not reach RawData.
            RawData = new List<byte>(data);
            EntryId = data.AsUint32(ref ix);
            TAI = data.AsUint32(ref ix);
            ByteCount = data.AsUint16(ref ix);
            _items = new List<DiagnosticItem>();
            // The count byte is read without advancing ix; ix moves past it only when items are
            // decoded.
            TotalItems = data[ix];

            if (!decode)
            {
                _logger.LogWarning($"Decode is {decode}. Will return without decoding the Diagnostic Info data");
                // Items stays empty here, so AsBytes returns RawData for this entry.
                return;
            }

            ix++;
            try
            {
                // The exception is thrown before an item is added, so a truncated item never
                // appears. Without acceptPartialData it propagates out of the constructor.
                // ByteCount is not checked against the data.
                for (int i = 0; i < TotalItems; i++)
                {
                    _items.Add(new DiagnosticItem(data, ref ix));
                }
            }
            catch (ArgumentOutOfRangeException) when (acceptPartialData)
            {
                // Ignore this error and just return the parsed items so far.
            }
        }

        public uint EntryId { get; }
        public uint TAI { get; }
        public DateTime TaiAsDatetime => TAI.AsTaiTime();
        public byte TotalItems { get; }
        public ushort ByteCount { get; }
        public IReadOnlyList<DiagnosticItem> Items => _items;
        public IReadOnlyList<byte> RawData { get; }

        public override string ToString()
        {
            return $"DiagnosticEntry:Id:{EntryId}, TAI:{TAI}, TotalItems:{TotalItems}, Items: [{string.Join(",", Items)}]";
        }

        public byte[] AsBytes()
        {
            // Example: TotalItems 3 with only 2 parsed returns the raw bytes, so the undecoded
            // bytes are kept.
            if (_items.Count < TotalItems)
            {
                // items not decoded, or only partly: their data is only in the raw data
                return RawData.ToArray();
            }
            // Rebuilt from the parsed fields, so any bytes in RawData after the last item are not
            // included.
            var outList = new List<byte>();
            outList.AddRange(EntryId.AsBytes());
            outList.AddRange(TAI.AsBytes());
            outList.AddRange(ByteCount.AsBytes());
            outList.Add(TotalItems);
            foreach (var item in _items)
            {
                outList.AddRange(item.AsBytes());
            }

            return outList.ToArray();
        }

        /// <summary>
        /// Get entiry as comma seperate values. Used for log output.
        /// </summary>
        /// <returns>loastring with comma seperatet values</returns>
        public string ToStringPlain()
        {
            // Each item adds a trailing comma, so the list ends with a comma before the next
            // separator.
            var dataitems = Items.Aggregate("", (current, item) => current + $@"{item.Data.AsHexString()},");
            return $@"{EntryId}, {TAI},{TaiAsDatetime}, {TotalItems}, {dataitems}, {RawData.AsHexString()}";
        }

        /// <summary>
        /// Gets the header used to map the columns in the output file. Items are on the format ObbjId:AttributeId;...;RawData  
        /// </summary>
        public string ToStringPlainHeader()
        {
            // Both plain-text methods walk Items in the same order, so the header columns line up
            // with the data columns.
            var headers = Items.Aggregate("", (current, item) => current + $@"{item.ModuleId}:{item.AttributeId},");
            return $@"{"EntryId"},{"TAI"},{"TaiAsDatetime"},{"TotalItems"}, {headers}, RawData";
        }

        /// <summary>
        /// Represents a data-item in a diagnostic entry
        /// </summary>
        public class DiagnosticItem : IByteConvertable
        {
            /// <summary>
            /// Module id byte, attribute id byte and the 16-bit size.
            /// </summary>
            private const int HeaderSize = 4;

            public DiagnosticItem(List<byte> data, ref int ix)
            {
                if (data.Count < (ix + HeaderSize))
                {
                    throw new ArgumentOutOfRangeException(nameof(data), "Not enough data");
                }

                ModuleId = (eModuleId)data[ix];
                ix += 1;
                AttributeId = data[ix];
                ix += 1;

                // The lookup runs before the size check, so a short payload still needs a known
                // attribute.
                Attribute = ServicePortAttributeRegistry.GetAttribute(ServicePortAttributeRegistry.GetDefaultRegistry(), ModuleId, AttributeId);
                Size = data.AsUint16(ref ix);
                // Example: 20 bytes of data, with an item header that ends at ix 15 and a Size of
                // 6, gives 15 + 6 = 21 > 20, so this throws.
                if (data.Count < (ix + Size))
                {
                    throw new ArgumentOutOfRangeException(nameof(data), "Not enough data");
                }

                Data = new List<byte>(data.Skip(ix).Take(Size));

                ix += Size;

                // The payload is decoded by the attribute once, here, and kept in DecodedData.
                DecodedData = Attribute.Parse(Data);
            }

            public eModuleId ModuleId { get; }
            public byte AttributeId { get; }
            public ServicePortAttribute Attribute { get; }
            public ObservableDictionary<string, object> DecodedData { get; }
            public ushort Size { get; }

            public IReadOnlyList<byte> Data { get; }

            public override string ToString()
            {
                var dataString = Attribute.DataAsText(Data);
                return $"DiagItem[{Attribute}:[{dataString}]]";
            }

            public byte[] AsBytes()
            {
                // Writes the fields back in the order the constructor read them.
                var bytes = new List<byte>() { (byte)ModuleId, AttributeId };
                bytes.AddRange(Size.AsBytes());
                bytes.AddRange(Data);
                return bytes.ToArray();
            }
        }
    }
}
