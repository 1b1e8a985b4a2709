using System.Collections.Generic;
using System.Linq;

namespace common.Communication.GSAP.PacketFormats.Common
{
    /// <summary>
    /// 64 bit long address. Used as Device ID. (i.e. Unique device ID)
    /// </summary>
    public class Address64 : AddressBase
    {
        protected sealed override int NumberOfBytes { get { return 8; } }
        /// <summary>
        /// Reads up to 8 bytes starting at i, then advances i by Count so the caller can carry on
        /// parsing after the address.
        /// </summary>
        public Address64(IEnumerable<byte> bytes, ref int i) 
            : base(bytes.Skip(i).Take(8))
        {
            i += Count;
        }
        public Address64() : base() { }
        public Address64(List<byte> bytes) : base(bytes.Take(8)) { }
    }
}
