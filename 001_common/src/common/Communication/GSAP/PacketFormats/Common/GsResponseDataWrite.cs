using System.Collections.Generic;
using System.Linq;

namespace common.Communication.GSAP.PacketFormats.Common
{
    /// <summary>
    /// Holds data from device write response
    /// </summary>
    [System.Serializable]
    public class GsResponseDataWrite : GsResponseDataBase
    {
        /// <summary>
        /// A write response holds only the 4-byte head, so i ends just past it.
        /// </summary>
        public GsResponseDataWrite(List<byte> bytes, ref int i)
            : base(bytes, ref i)
        {
        }
    }
}
