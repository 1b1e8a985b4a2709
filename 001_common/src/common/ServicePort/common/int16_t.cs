/*
 * Wraps a 16-bit signed value that can be parsed from a byte sequence at a running index and
 * printed in decimal and hex.
 */
namespace common.ServicePort.common {
    using System.Collections.Generic;
    using global::common.Utilities;

    public class int16_t {
        public int16_t(short value) {
            Value = value;
        }

        public int16_t(IEnumerable<byte> rawBytes, ref int parseIx) {
            // A null sequence leaves Value at 0 and the index unchanged.
            if (rawBytes == null) {
                return;
            }
            Value = rawBytes.AsInt16(ref parseIx);
        }

        public short Value { get; set; }

        public static implicit operator int16_t(short value) { return new int16_t(value); }

        public static implicit operator short(int16_t value) {
            return value.Value;
        }

        public override string ToString() {
            // E.g. 10 prints as 10(0x000A) and -1 as -1(0xFFFF).
            return string.Format("{0}(0x{0:X04})", Value);
        }
    }
}
