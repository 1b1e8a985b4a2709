/*
 * Abstract base for the read, write and execute requests. AsBytes emits the common header and
 * header CRC, then the lease id, buffer, transfer mode, operation and object id that every request
 * carries. Each subclass supplies Operation and DataSize and appends its own fields after these.
 */
using System;
using System.Collections.Generic;
using common.Communication.GSAP.PacketFormats.Common;
using common.Communication.ISA100.Generic;
using common.Utilities;

namespace common.Communication.GSAP.PacketFormats.Nivis
{
    [Serializable]
    public abstract class GClientServerRequestNivis : GsapMessageNivis, IGClientServerRequest
    {
        /// <summary>
        /// Subclasses use this as the base term in their DataSize sums.
        /// </summary>
        protected const uint SizeOfBasePacket = 10;

        /// <inheritdoc />
        public uint LeaseId { get; set; }

        /// <inheritdoc />
        public byte Buffer { get; set; }

        /// <inheritdoc />
        public byte TransferMode { get; set; }

        /// <inheritdoc />
        public ushort ObjectId { get; set; }

        /// <summary>
        /// It has no setter and nothing here assigns it, so it keeps the enum default.
        /// </summary>
        public eGsap.EnumGLeaseRequest.LeaseType LeaseType { get; }

        public IDevice Device { get; set; }

        public override eGsap.ServiceType ServiceType => eGsap.ServiceType.ClientServerRequest;

        /// <inheritdoc />
        public abstract aslServiceType Operation { get; set; }

        public GClientServerRequestNivis()
            : base()
        {
        }

        /// <inheritdoc />
        public override List<byte> AsBytes()
        {
            var ret = base.AsBytes();

            ret.AddRangeN(LeaseId);
            ret.Add(Buffer);
            ret.Add(TransferMode);
            ret.Add((byte) Operation);
            ret.AddRangeN(ObjectId);
            return ret;
        }
    }
}
