/*
 * Builds an execute request from a generic one by copying the method id and argument bytes.
 * AsBytes writes them after the shared client/server request fields. DataSize is derived from the
 * argument count, not stored.
 */
namespace common.Communication.GSAP.PacketFormats.Nivis
{
    using System;
    using System.Collections.Generic;
    using Common;
    using ISA100.Generic;
    using Utilities;

    /// <summary>
    ///     Client server request for an execute service.
    /// </summary>
    [Serializable]
    public class GClientServerExecuteRequestNivis : GClientServerRequestNivis, IGClientServerExecuteRequest
    {
        private const uint SizeOfExecutePacket = 7;

        public List<byte> RequestData { get; } = new List<byte>();

        /// <inheritdoc />
        public GClientServerExecuteRequestNivis(IGClientServerExecuteRequest genericMessage)
        {
            // Null is rejected, and the argument bytes are copied into this object's own list.
            if (genericMessage == null) throw new System.ArgumentNullException(nameof(genericMessage));
            MethodId = genericMessage.MethodId;
            RequestData.AddRange(genericMessage.RequestData);
        }

        /// <inheritdoc />
        public ushort MethodId { get; set; }

        /// <inheritdoc />
        public override aslServiceType Operation { get; set; } = aslServiceType.Execute;

        /// <inheritdoc />
        [DataSize]
        public ushort RequestLength => (ushort) (RequestData?.Count ?? 0);

        /// <inheritdoc />
        public override uint DataSize
        {
            // Example: 5 argument bytes give 10 + 7 + 5 = 22. The setter throws, so DataSize
            // cannot be overridden.
            get { return GClientServerRequestNivis.SizeOfBasePacket + SizeOfExecutePacket + RequestLength; }
            set { throw new NotSupportedException(); }
        }

        /// <inheritdoc />
        public override List<byte> AsBytes()
        {
            var ret = base.AsBytes();
            ret.AddRangeN(MethodId);
            // The length is written before the bytes it counts, so a reader knows how many
            // argument bytes follow.
            ret.AddRangeN(RequestLength);
            ret.AddRange(RequestData);
            return ret;
        }
    }
}
