/*
 * Builds a session request by appending the session duration and network id after the common
 * header and header CRC. DataSize is fixed at 10.
 */
using System.Collections.Generic;
using common.Communication.GSAP.PacketFormats.Common;
using common.Utilities;

namespace common.Communication.GSAP.PacketFormats.Nivis
{
    /// <summary>
    /// GSAP session request packet.
    /// </summary>
    [System.Serializable]
    public class GSessionRequestNivis : GsapMessageNivis, IGSessionRequest
    {
        /// <inheritdoc />
        public override eGsap.ServiceType ServiceType => eGsap.ServiceType.SessionRequest;

        /// <inheritdoc />
        public override uint DataSize
        {
            // Any assigned value is discarded, so callers cannot change the reported size.
            get { return SessionLength; }
            // ReSharper disable once ValueParameterNotUsed
            set { }
        }

        private const uint SessionLength = 10u;

        /// <inheritdoc />
        public int SessionDuration { get; set; }

        /// <inheritdoc />
        public ushort NetworkId { get; set; }

        /// <inheritdoc />
        public uint DataCrc { get; set; }

        /// <inheritdoc />
        public override List<byte> AsBytes()
        {
            var ret = base.AsBytes();
            ret.AddRangeN(SessionDuration);
            ret.AddRangeN(NetworkId);
            return ret;
        }
    }
}
