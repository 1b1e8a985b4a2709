/*
 * A concrete subclass with no fields of its own, so a byte list can be parsed for the common
 * header alone. ServiceType has no setter and stays the enum default.
 */
using System.Collections.Generic;
using common.Communication.GSAP.PacketFormats.Common;
using common.Communication.GSAP.Util;
using common.Utilities;

namespace common.Communication.GSAP.PacketFormats.Nivis
{
    internal class GsapMessageHeaderNivis : GsapMessageNivis
    {
        /// <inheritdoc />
        public override eGsap.ServiceType ServiceType { get; }

        /// <inheritdoc />
        public override uint DataSize { get; set; }

        public GsapMessageHeaderNivis(List<byte> bytes) : base(bytes)
        {
        }
    }
}
