/*
 * Builds a write request from an attribute id, optional indices, a length and the data bytes,
 * written after the shared client/server request fields. The data comes either from a raw byte
 * list or from a generic write request. DataSize is computed from the data length.
 */
using System;
using System.Collections.Generic;
using common.Communication.GSAP.PacketFormats.Common;
using common.Communication.ISA100.Generic;
using common.Properties;
using common.Utilities;

namespace common.Communication.GSAP.PacketFormats.Nivis
{
    public class GClientServerWriteRequestNivis : GClientServerRequestNivis, IGClientServerWriteRequest
    {
        private const uint SizeOfWritePacket = 11;

        /// <inheritdoc />
        public ushort AttributeId { get; set; }

        /// <inheritdoc />
        public ushort? Index1 { get; set; }

        /// <inheritdoc />
        public ushort? Index2 { get; set; }

        /// <inheritdoc />
        public ushort RequestLength => (ushort)RequestData.Count;

        /// <inheritdoc />
        public override aslServiceType Operation { get; set; } = aslServiceType.Write;

        /// <inheritdoc />
        public List<byte> RequestData { get; } = new List<byte>();

        /// <summary>
        /// With no list, or with null, the request starts with empty data; otherwise the bytes are
        /// copied in.
        /// </summary>
        public GClientServerWriteRequestNivis(List<byte> message = null )
        {
            if (message == null) return;
            RequestData.AddRange(message);
        }

        /// <inheritdoc />
        public GClientServerWriteRequestNivis([NotNull] IGClientServerWriteRequest genericMessage)
        {
            // Null is rejected. ObjectId, AttributeId, Index1 and the data bytes are copied from
            // the generic message.
            if (genericMessage == null) throw new System.ArgumentNullException(nameof(genericMessage));
            ObjectId = genericMessage.ObjectId;
            AttributeId = genericMessage.AttributeId;
            Index1 = genericMessage.Index1;
            RequestData.AddRange(genericMessage.RequestData);
        }

        /// <inheritdoc />
        public override List<byte> AsBytes()
        {
            var ret = base.AsBytes();
            ret.AddRangeN(AttributeId);
            // A missing index is written as 0.
            ret.AddRangeN(Index1 ?? 0);
            ret.AddRangeN(Index2 ?? 0);
            ret.AddRangeN(RequestLength);
            ret.AddRange(RequestData);
            return ret;
        }

        /// <inheritdoc />
        public override uint DataSize
        {
            // Example: 3 data bytes give 10 + 11 + 3 = 24. The setter throws, so the size always
            // follows RequestData.
            get { return SizeOfBasePacket + SizeOfWritePacket + RequestLength; }
            set { throw new NotSupportedException(); }
        }
    }
}
