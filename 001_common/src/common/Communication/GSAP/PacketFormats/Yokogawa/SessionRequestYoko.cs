/*
 * Holds two internal types. GsapMessageHeaderYoko parses just a header; its getter-only
 * ServiceType is never assigned here, so it keeps its default value. SessionRequestYoko extends
 * SessionRequest with a signed 32-bit session duration, appended after the base bytes and read
 * back from HeaderSize.
 */
using System.Collections.Generic;
using System.Linq;
using common.Communication.GSAP.PacketFormats.Common;
using common.Utilities;

namespace common.Communication.GSAP.PacketFormats.Yokogawa
{
    internal class GsapMessageHeaderYoko : GsapMessageYokogawa
    {
        public override eGsap.ServiceType ServiceType { get; }
        public override uint DataSize { get; set; }

        public GsapMessageHeaderYoko(List<byte> bytes) : base(bytes) { }
    }

    class SessionRequestYoko : SessionRequest
    {

        public SessionRequestYoko(IEnumerable<byte> data)
            : base(data)
        {
            int pos = GsapMessageYokogawa.HeaderSize;
            // The data is copied to an array unless it already is one, so the enumerable is walked
            // at most once.
            var bytes = data as byte[] ?? data.ToArray();
            SessionDuration = bytes.AsInt32(ref pos, true);
        }

        public SessionRequestYoko()
        {
        }

        public int SessionDuration { get; set; } = -1;  // in seconds Fwork needs a value of 60 or greater (or -1 to never expire) 

        /// <summary>
        /// The default of 4 matches the single 32-bit duration that AsBytes appends.
        /// </summary>
        public override uint DataSize { get; set; } = 4; 

        public override List<byte> AsBytes()
        {
            var l = base.AsBytes();
            // It passes the same true flag as the AsInt32 call in the parsing constructor, so a
            // value written here is read back unchanged.
            l.AddRange(SessionDuration.AsBytes(true));
            return l;
        }


    }
}
