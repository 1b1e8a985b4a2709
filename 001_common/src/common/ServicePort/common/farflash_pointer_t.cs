/*
 * Names a 32-bit far-flash address as a uint32_t subtype, with implicit conversions to and from
 * uint, so it can be parsed from payload bytes or used where a plain uint is expected.
 */
namespace common.ServicePort.common {
    using System.Collections.Generic;

    public class farflash_pointer_t : uint32_t {
        public farflash_pointer_t(uint value) : base(value) {}

        public farflash_pointer_t(IEnumerable<byte> value, ref int payloadIx) : base(value, ref payloadIx) {}

        public static implicit operator farflash_pointer_t(uint value) {
            return new farflash_pointer_t(value);
        }

        public static implicit operator uint(farflash_pointer_t value) {
            return value.Value;
        }
    }
}
