using System.Collections.Generic;
using common.Communication.ISA100.Generic;
using common.Utilities;

namespace common.Communication.GSAP.PacketFormats.Common
{
    /// <summary>
    /// One entry of a concentrator's ObjectAttributeIndexAndSize list: the object, attribute, index and size of an
    /// item the device publishes; on the wire four 16-bit big-endian values.
    /// </summary>
    public class ObjectAttributeIndexAndSize : IObjectAttributeIndexAndSize
    {
        private const int EntrySize = 8;

        public ObjectAttributeIndexAndSize(eIsaZalleNoObjectIds obj, ushort attr, ushort index, ushort size)
        {
            Obj = obj;
            Attr = attr;
            Index = index;
            Size = size;
        }

        public eIsaZalleNoObjectIds Obj { get; }
        public ushort Attr { get; }
        public ushort Index { get; }
        public ushort Size { get; }

        /// <summary>
        /// Gets whether the item is a PROFIsafe response (safety data) of the custom object.
        /// </summary>
        public bool IsSafety => Obj == eIsaZalleNoObjectIds.Custom &&
                                (Attr == (ushort)eCustomAttr.PsResponseFloat || Attr == (ushort)eCustomAttr.PsResponseInteger);

        public static List<ObjectAttributeIndexAndSize> Decode(List<byte> data)
        {
            var result = new List<ObjectAttributeIndexAndSize>();
            for (var i = 0; i + EntrySize <= data.Count;)
            {
                var obj = (eIsaZalleNoObjectIds)data.AsUint16(ref i, true);
                result.Add(new ObjectAttributeIndexAndSize(obj, data.AsUint16(ref i, true), data.AsUint16(ref i, true), data.AsUint16(ref i, true)));
            }
            return result;
        }

        public List<byte> AsBytes()
        {
            var result = new List<byte>();
            result.AddRangeN((ushort)Obj);
            result.AddRangeN(Attr);
            result.AddRangeN(Index);
            result.AddRangeN(Size);
            return result;
        }

        public override bool Equals(object obj) =>
            obj is ObjectAttributeIndexAndSize other && other.Obj == Obj && other.Attr == Attr && other.Index == Index && other.Size == Size;

        public override int GetHashCode() => ((int)Obj << 24) ^ (Attr << 16) ^ (Index << 8) ^ Size;

        public override string ToString() => $"{Obj}/{Attr}/{Index}/{Size}";
    }
}
