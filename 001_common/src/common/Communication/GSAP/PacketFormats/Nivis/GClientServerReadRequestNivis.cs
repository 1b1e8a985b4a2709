/*
 * Builds a read request from a generic one by copying the object id, attribute and two optional
 * indices. AsBytes writes them after the shared client/server request fields. DataSize defaults to
 * a fixed 19 but, unlike the write and execute requests, it can be assigned.
 */
using System.Collections.Generic;
using common.Communication.GSAP.PacketFormats.Common;
using common.Communication.ISA100.Generic;
using common.Properties;
using common.Utilities;

namespace common.Communication.GSAP.PacketFormats.Nivis
{
    /// <summary>
    ///  Client server read for a read service.
    /// </summary>
    internal class GClientServerReadRequestNivis : GClientServerRequestNivis, IGClientServerReadRequest
    {
        /// <inheritdoc />
        public override uint DataSize { get; set; } = 19;

        /// <inheritdoc />
        public override aslServiceType Operation { get; set; } = aslServiceType.Read;

        /// <inheritdoc />
        public GClientServerReadRequestNivis([NotNull] IGClientServerReadRequest genericMessage)
        {
            // Null is rejected before any property is copied.
            if (genericMessage == null) throw new System.ArgumentNullException(nameof(genericMessage));
            ObjectId = genericMessage.ObjectId;
            AttributeId = genericMessage.AttributeId;
            Index1 = genericMessage.Index1;
            Index2 = genericMessage.Index2;
        }

        /// <inheritdoc />
        public ushort AttributeId { get; set; }

        /// <inheritdoc />
        public ushort? Index1 { get; set; }

        /// <inheritdoc />
        public ushort? Index2 { get; set; }

        /// <inheritdoc />
        public override List<byte> AsBytes()
        {
            var ret = base.AsBytes();
            ret.AddRangeN(AttributeId);
            // A missing index is written as 0, so null and 0 produce the same bytes.
            ret.AddRangeN(Index1 ?? 0);
            ret.AddRangeN(Index2 ?? 0);
            return ret;
        }

        public override string ToString()
        {
            return this.GetStringFromProperties();
        }
    }
}
