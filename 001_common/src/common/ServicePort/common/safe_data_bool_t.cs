/*
 * Boolean stored in a 2-byte safe-data field from the base class. It parses from a byte sequence
 * at a running index and reads as true when the first stored byte is nonzero.
 */
namespace common.ServicePort.common {
    using System.Collections.Generic;

    public class safe_data_bool_t : safe_data_base<bool> {
        public const int ByteCount = 2;

        public safe_data_bool_t() : base(ByteCount) {}
        public safe_data_bool_t(IEnumerable<byte> bytes, ref int ix) : base(ByteCount, bytes, ref ix) {}

        public override bool Value {
            get {
                return data[0] != 0;
            }
        }

        public override string ToString() {
            return string.Format("{0}", Value);
        }
    }
}
