/*
 * Wraps a 32-bit signed value with value equality, ordering, byte conversion and implicit
 * conversions to and from int. Instances parse from a byte sequence at a running index. Two
 * instances compare, order and hash by Value alone.
 */
namespace common.ServicePort.common 
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using global::common.Utilities;

    public class int32_t : IEquatable<int32_t>, IComparable<int32_t>, IByteConvertable {
        public bool Equals(int32_t other) {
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
            return Equals((int32_t)obj);
        }

        public override int GetHashCode() {
            // The int itself serves as the hash, matching Equals, which compares Value only.
            return Value;
        }

        public byte[] AsBytes() {
            return Value.AsBytes();
        }

        public static bool operator ==(int32_t left, int32_t right) {
            return Equals(left, right);
        }

        public static bool operator !=(int32_t left, int32_t right) {
            return !Equals(left, right);
        }

        public int32_t(int value) {
            Value = value;
        }

        public int32_t(IEnumerable<byte> value, ref int payloadIx) {
            // A null or empty sequence leaves Value at 0 and payloadIx unchanged, so the next
            // field is read from the same position.
            if ((value == null) || !value.Any()) {
                return;
            }
            Value = value.AsInt32(ref payloadIx);
        }

        public int Value { get; set; }

        public static implicit operator int32_t(int value) {
            return new int32_t(value);
        }

        public static implicit operator int(int32_t value) {
            return value.Value;
        }

        public int CompareTo(int32_t other) {
            return Value.CompareTo(other.Value);
        }

        public override string ToString() {
            // E.g. 255 prints as 255(0x000000FF) and -1 as -1(0xFFFFFFFF).
            return string.Format("{0}(0x{0:X08})", Value);
        }
    }
}
