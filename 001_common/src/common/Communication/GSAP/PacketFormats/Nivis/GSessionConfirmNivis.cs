/*
 * Parses a session response: a status byte after the header, then the session duration as a signed
 * 32-bit value.
 */
using System;
using System.Collections.Generic;
using common.Communication.GSAP.PacketFormats.Common;
using common.Communication.GSAP.Util;
using common.Utilities;

namespace common.Communication.GSAP.PacketFormats.Nivis
{
    [Serializable]
    public class GSessionConfirmNivis : GsapMessageNivis, IGSessionResponse
    {
        /// <inheritdoc />
        public GSessionConfirmNivis(List<byte> bytes) : base(bytes)
        {
            int pos = HeaderSize;
            Status = bytes[pos++];
            SessionDuration = bytes.AsInt32(ref pos, true);
            // Records where parsing stopped: offset 23, from the 18-byte header plus 1 status byte
            // plus 4 duration bytes.
            Position = pos;
        }
        
        public override eGsap.ServiceType ServiceType => eGsap.ServiceType.SessionResponse;
        
        public override uint DataSize { get; set; }

        public byte Status { get; set; }

        public int SessionDuration { get; set; }
    }
}
