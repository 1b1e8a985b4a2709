/*
 * A 16-byte address on the shared byte-list base. It can be zero-filled, taken whole from a
 * buffer, or cut from a buffer at a running index.
 */
using System.Collections.Generic;
using System.Linq;

namespace common.Communication.GSAP.PacketFormats.Common
{
    /// <summary>
    /// 128 bits Long address
    /// </summary>
    public class Address128 : AddressBase
    {
        protected sealed override int NumberOfBytes { get { return 16; } }
        public Address128() : base() { }
        public Address128(IEnumerable<byte> buffer) : base(buffer) { }
        public Address128(IEnumerable<byte> buffer, ref int ind)
            : base(buffer.Skip(ind).Take(16))
        {
            // The base check has already forced Count to 16, so ind moves past the consumed bytes,
            // e.g. 4 becomes 20.
            ind += Count;
        }
    }
}
