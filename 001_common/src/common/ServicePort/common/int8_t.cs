/*
 * Wraps an 8-bit signed value for payload parsing. Single values or arrays are read from a byte
 * list at a running index, with each byte reinterpreted as signed. The value converts implicitly
 * to and from sbyte and to a one-byte array, and AsBytes returns that array. Equality and hashing
 * use Value only.
 */
namespace common.ServicePort.common {
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class int8_t : IEquatable<int8_t>, IByteConvertable {
        public bool Equals(int8_t other) {
            if (other == null) {
                return false;
            }
            if (ReferenceEquals(this, other)) {
                return true;
            }
            return Value == other.Value;
        }

        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj)) {
                return false;
            }
            if (ReferenceEquals(this, obj)) {
                return true;
            }
            if (obj.GetType() != this.GetType()) {
                return false;
            }
            return Equals((int8_t)obj);
        }

        public override int GetHashCode() {
            return Value.GetHashCode();
        }

        public static bool operator ==(int8_t left, int8_t right) {
            return Equals(left, right);
        }

        public static bool operator !=(int8_t left, int8_t right) {
            return !Equals(left, right);
        }

        /// <summary>
        /// The chained constructor stores the cast first. The range check then throws
        /// ArgumentOutOfRangeException for anything outside -128 to 127, e.g. 200.
        /// </summary>
        public int8_t(int value) : this((sbyte)value) {
            if ((value > sbyte.MaxValue) || (value < sbyte.MinValue)) {
                throw new ArgumentOutOfRangeException("value", value, "Cannot convert to 8-bit value");
            }
        }

        public int8_t(sbyte value) {
            Value = value;
        }

        public override string ToString() {
            return string.Format("{0}", Value);
        }
        public int8_t(IReadOnlyList<byte> buffer, ref int payloadIx) {
            // With no buffer or past its end, Value stays 0 and payloadIx does not move.
            if ((buffer == null) || (buffer.Count <= payloadIx)) {
                return;
            }
            // Unchecked reinterprets the byte, so 0xFF becomes -1 and 0x80 becomes -128.
            Value = unchecked((sbyte)buffer[payloadIx]);
            ++payloadIx;
        }

        public sbyte Value { get; set; }

        public static int8_t MinValue {
            get {
                // Converts through the implicit sbyte operator, so each access returns a new
                // instance.
                return sbyte.MinValue;
            }
        }

        public static int8_t MaxValue {
            get {
                return sbyte.MaxValue;
            }
        }

        public static implicit operator int8_t(sbyte value) {
            return new int8_t(value);
        }

        public static implicit operator sbyte(int8_t value) {
            return value.Value;
        }

        public static implicit operator byte[](int8_t value) {
            return new[] { unchecked((byte)value.Value) };
        }

        public static IEnumerable<int8_t> Parse(
            ref int payloadIx,
            IReadOnlyList<byte> data,
            bool isArray,
            int? elementCount) {
            // An array request with no data yields elementCount zeros, or an empty list when no
            // count was given.
            if (isArray) {
                if (data == null) {
                    return elementCount.HasValue ? Enumerable.Range(0, elementCount.Value).Select(i => new int8_t(0)).ToArray() : new List<int8_t>();
                }

                if (!elementCount.HasValue) {
                    // Without a count, the array takes everything left, e.g. 4 bytes from index 1
                    // give 3 elements and leave the index at 4.
                    elementCount = data.Count - payloadIx;
                }

                var retVal = data.Skip(payloadIx).Take(elementCount.Value).Select(b => new int8_t(unchecked((sbyte)b))).ToList();
                // The index advances by the requested count even if Take returned fewer bytes.
                payloadIx += elementCount.Value;
                return retVal;
            }
            // A non-array read returns one element through the buffer constructor, so a missing
            // byte gives a single zero.
            return new[] { new int8_t(data, ref payloadIx) };
        }

        public byte[] AsBytes() {
            // Goes through the implicit byte[] conversion, which gives one byte.
            return this;
        }
    }
}
