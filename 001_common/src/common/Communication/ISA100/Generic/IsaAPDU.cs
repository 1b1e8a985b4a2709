using System;
using System.Collections.Generic;
using System.Linq;
using common.Communication.GSAP.PacketFormats.Common;
using common.Utilities;

namespace common.Communication.ISA100.Generic
{
    /// <summary>
    /// An ISA100.11a ASL APDU as a gateway carries it in a client/server request or response: the header octet, the
    /// source and destination object ids (in the header's addressing mode), the request id, then the service's fields.
    /// Integers are big-endian; sizes and indices are one octet below 128, else two octets with the top bit set.
    /// </summary>
    [Serializable]
    public abstract class IsaAPDU
    {
        protected IsaAPDU(IsaHeaderobjAddress header, ushort srcObjId, ushort dstObjId)
        {
            // A null header becomes a default one with 8-bit object ids, so Adr is never null
            // after construction.
            Adr = header ?? new IsaHeaderobjAddress();
            SrcObjId = srcObjId;
            DstObjId = dstObjId;
        }

        public IsaHeaderobjAddress Adr { get; set; }
        public ushort SrcObjId { get; set; }
        public ushort DstObjId { get; set; }
        /// <summary>
        /// The constructor does not set this, so it stays 0 until it is assigned or decoded.
        /// </summary>
        public byte RequestId { get; set; }

        public abstract List<byte> AsBytes();

        /// <summary>
        /// Decodes the APDU of a client/server response (read and write responses).
        /// </summary>
        public static IsaAPDU Decode(List<byte> bytes)
        {
            // Only the first octet is read here; the response type decodes everything after it.
            var header = new IsaHeaderobjAddress(bytes);
            if (header.Direction == MessageDirection.Response &&
                (header.ServiceType == aslServiceType.Read || header.ServiceType == aslServiceType.Write))
            {
                return new IsaApduReadOrWriteResponse(header, bytes);
            }
            // Every other service, and every request, ends up here.
            throw new NotSupportedException($"Cannot decode a {header} APDU: {bytes.AsHexString()}");
        }

        public override string ToString()
        {
            return $"{Adr} {SrcObjId}->{DstObjId}";
        }

        protected List<byte> HeaderAsBytes()
        {
            var bytes = new List<byte> { Adr.AsByte() };
            // A mode not listed here writes no object ids, so the request id follows the header
            // octet directly.
            switch (Adr.AddressingMode)
            {
                case ObjIdAddressingMode._4_bit_mode:
                    // Both ids share one octet: the source in the high nibble and the destination
                    // in the low nibble. Source 3 and destination 5 give 0x35. Both ids must be
                    // below 16, because higher source bits are lost in the byte cast.
                    bytes.Add((byte)(SrcObjId << 4 | DstObjId & 0x0F));
                    break;
                case ObjIdAddressingMode._8_bit_mode:
                    // Only the low octet of each id is written.
                    bytes.Add((byte)SrcObjId);
                    bytes.Add((byte)DstObjId);
                    break;
                case ObjIdAddressingMode._16_bit_mode:
                    bytes.AddRangeN(SrcObjId);
                    bytes.AddRangeN(DstObjId);
                    break;
            }
            bytes.Add(RequestId);
            return bytes;
        }

        /// <summary>
        /// Reads the object ids and the request id that follow the header octet; returns the index after them.
        /// </summary>
        protected int DecodeHeader(List<byte> bytes)
        {
            // Index 0 is the header octet, which the IsaHeaderobjAddress constructor has already
            // decoded.
            var i = 1;
            switch (Adr.AddressingMode)
            {
                case ObjIdAddressingMode._4_bit_mode:
                    // Both ids come from the same octet, so i advances only once, on the second
                    // read.
                    SrcObjId = (ushort)(bytes[i] >> 4);
                    DstObjId = (ushort)(bytes[i++] & 0x0F);
                    break;
                case ObjIdAddressingMode._8_bit_mode:
                    SrcObjId = bytes[i++];
                    DstObjId = bytes[i++];
                    break;
                case ObjIdAddressingMode._16_bit_mode:
                    SrcObjId = bytes.AsUint16(ref i, true);
                    DstObjId = bytes.AsUint16(ref i, true);
                    break;
            }
            RequestId = bytes[i++];
            return i;
        }

        /// <summary>
        /// Adds the attribute id: a 6-bit attribute in one octet with the number of indices in bits 7..6, or a 12-bit
        /// attribute in two octets marked 11 in bits 7..6 with the number of indices in bits 5..4; then the indices.
        /// </summary>
        protected static void AddAttribute(List<byte> bytes, ushort attribute, ushort? index1, ushort? index2)
        {
            // Index2 without Index1 still counts as two indices. In that case Index1 is written as
            // 0.
            var indices = index2.HasValue ? 2 : index1.HasValue ? 1 : 0;
            // Attributes 0..63 fit the six-bit form. For example, attribute 5 with one index gives
            // 0x45.
            if (attribute < 64)
            {
                bytes.Add((byte)(indices << 6 | attribute));
            }
            else
            {
                // Only 12 attribute bits are kept. Attribute 300 (0x12C) puts 0x1 in the low
                // nibble of this octet and 0x2C in the next one.
                bytes.Add((byte)((byte)eAttributeForm.twelveBit << 6 | indices << 4 | (attribute >> 8) & 0x0F));
                bytes.Add((byte)attribute);
            }
            if (indices > 0)
            {
                AddSize(bytes, index1 ?? 0);
            }
            if (indices > 1)
            {
                AddSize(bytes, index2.Value);
            }
        }

        /// <summary>
        /// Values 0..127 take one octet. Larger values take two octets with the top bit set, so 200
        /// becomes 0x80C8, and values above 32767 lose their top bit.
        /// </summary>
        protected static void AddSize(List<byte> bytes, ushort value)
        {
            if (value < 0x80)
            {
                bytes.Add((byte)value);
            }
            else
            {
                bytes.AddRangeN((ushort)(value | 0x8000));
            }
        }

        protected static ushort ReadSize(List<byte> bytes, ref int i)
        {
            // This is the inverse of AddSize: with the top bit clear the size is one octet;
            // otherwise it is two octets with the top bit masked off, so 0x80 0xC8 reads as 200.
            return (bytes[i] & 0x80) == 0 ? bytes[i++] : (ushort)(bytes.AsUint16(ref i, true) & 0x7FFF);
        }
    }

    /// <summary>
    /// ASL read request: header, object ids, request id, attribute id with its indices.
    /// </summary>
    [Serializable]
    public class IsaApduReadRequest : IsaAPDU
    {
        /// <summary>
        /// A null index is not sent. The properties below report 0 for an unset index, so they
        /// cannot tell an unset index from index 0.
        /// </summary>
        private ushort? _index1;
        private ushort? _index2;

        /// <summary>
        /// The ids are taken as bytes here, so only ids 0..255 can be set through this constructor.
        /// </summary>
        public IsaApduReadRequest(IsaHeaderobjAddress header, byte srcObjId, byte dstObjId) : base(header, srcObjId, dstObjId)
        {
        }

        public byte Attribute { get; set; }

        public ushort Index1
        {
            get { return _index1 ?? 0; }
            set { _index1 = value; }
        }

        public ushort Index2
        {
            get { return _index2 ?? 0; }
            set { _index2 = value; }
        }

        public override List<byte> AsBytes()
        {
            var bytes = HeaderAsBytes();
            AddAttribute(bytes, Attribute, _index1, _index2);
            return bytes;
        }
    }

    /// <summary>
    /// ASL write request: header, object ids, request id, attribute id with its indices, value size and value.
    /// </summary>
    [Serializable]
    public class IsaApduWriteRequest : IsaAPDU
    {
        public IsaApduWriteRequest(IsaHeaderobjAddress header, byte srcObjId, byte dstObjId, List<byte> requestData) : base(header, srcObjId, dstObjId)
        {
            RequestData = requestData ?? new List<byte>();
        }

        public List<byte> RequestData { get; }

        public byte Attribute { get; set; }
        public byte? Index1 { get; set; }
        public byte? Index2 { get; set; }

        /// <summary>
        /// The form of the attribute id, given by the attribute and its indices; setting a form with fewer indices drops the others.
        /// </summary>
        public eAttributeForm AttributeForm
        {
            get
            {
                if (Attribute > 63)
                {
                    return eAttributeForm.twelveBit;
                }
                return Index2.HasValue ? eAttributeForm.sixBit2Index : Index1.HasValue ? eAttributeForm.sixBit1Index : eAttributeForm.sixBitNoIndex;
            }
            // The getter derives the form from Attribute and the indices. The setter only clears
            // indices, so setting twelveBit, or a form with more indices than are set, changes
            // nothing.
            set
            {
                if (value == eAttributeForm.sixBitNoIndex || value == eAttributeForm.sixBit1Index)
                {
                    Index2 = null;
                }
                if (value == eAttributeForm.sixBitNoIndex)
                {
                    Index1 = null;
                }
            }
        }

        public override List<byte> AsBytes()
        {
            var bytes = HeaderAsBytes();
            AddAttribute(bytes, Attribute, Index1, Index2);
            // Sizes above 32767 do not survive AddSize.
            AddSize(bytes, (ushort)RequestData.Count);
            bytes.AddRange(RequestData);
            return bytes;
        }
    }

    /// <summary>
    /// ASL read or write response: header, object ids, request id, the FECCE octet, the service feedback code, then for a
    /// read the value size and value.
    /// </summary>
    [Serializable]
    public class IsaApduReadOrWriteResponse : IsaAPDU, IGsResponseDataExecuteOrRead
    {
        public IsaApduReadOrWriteResponse(IsaHeaderobjAddress header, List<byte> bytes) : base(header, 0, 0)
        {
            // DecodeHeader starts after the header octet and returns the index of the FECCE octet.
            var i = DecodeHeader(bytes);
            Fecce = bytes[i++];
            ServiceFeedbackCode = (eServiceFeedbackcode)bytes[i++];
            // A write response ends at the feedback code. A size and value are read only if more
            // octets follow. A truncated value yields fewer bytes than the size, without an error.
            if (i < bytes.Count)
            {
                var size = ReadSize(bytes, ref i);
                Data.AddRange(bytes.Skip(i).Take(size));
            }
            // This is the header octet without the addressing-mode bits.
            RequestType = (byte)((byte)Adr.Direction << 7 | (byte)Adr.ServiceType);
        }

        /// <summary>
        /// Forward explicit congestion notification echo (bit 7) and reserved bits.
        /// </summary>
        public byte Fecce { get; set; }

        public byte RequestType { get; set; }
        public eServiceFeedbackcode ServiceFeedbackCode { get; set; }
        public List<byte> Data { get; } = new List<byte>();

        public override List<byte> AsBytes()
        {
            var bytes = HeaderAsBytes();
            bytes.Add(Fecce);
            bytes.Add((byte)ServiceFeedbackCode);
            // Only a read response carries a size and value, so Data is not sent for a write.
            if (Adr.ServiceType == aslServiceType.Read)
            {
                AddSize(bytes, (ushort)Data.Count);
                bytes.AddRange(Data);
            }
            return bytes;
        }

        public override string ToString()
        {
            return $"{base.ToString()} {ServiceFeedbackCode} {Data.AsHexString()}";
        }
    }
}
