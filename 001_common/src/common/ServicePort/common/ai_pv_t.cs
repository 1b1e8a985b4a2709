/*
 * Represents an analog process value as a status byte plus a float, packed as 5 bytes with the
 * status first. It parses either from a buffer at a running index or from a byte sequence starting
 * at offset 0, and AsBytes writes it back. Two values are equal when their status matches and
 * their floats are equal or within a small tolerance.
 */
namespace common.ServicePort.common {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;

    using global::common.Communication.ISA100.Generic;
    using global::common.Utilities;

    [SuppressMessage("ReSharper", "PossibleNullReferenceException")]
    public class ai_pv_t : IByteConvertable, IEquatable<ai_pv_t> {
        public static int ByteCount {
            get {
                return 5;
            }
        }

        public Isa100StatusByte status { get; set; }
        public float value { get; set; }

        /// <summary>
        /// Reads the status at parseIx and then the float right after it; parseIx ends past both,
        /// so the caller can go on to the next field.
        /// </summary>
        public ai_pv_t(byte[] rawBytes, ref int parseIx) {
            status = (Isa100StatusByte)rawBytes[parseIx++];
            value = rawBytes.AsFloat(ref parseIx);
        }

        public ai_pv_t() {}

        public ai_pv_t(float value, Isa100StatusByte status = null) {
            this.value = value;
            // A null status defaults to 0x80.
            this.status = status ?? (Isa100StatusByte)(byte)0x80;
        }

        public ai_pv_t(IEnumerable<byte> rawBytes) {
            // Reuses the input when it is already a list, otherwise copies it once, so the two
            // reads below don't enumerate it twice.
            var bytes = (rawBytes as IList<byte>) ?? rawBytes.ToList();
            status = (Isa100StatusByte)bytes.First();
            value = bytes.AsFloat(1);
        }

        public override string ToString() {
            return string.Format(CultureInfo.InvariantCulture, "[{0:F1},{1}]", value, status);
        }

        public byte[] AsBytes() {
            var retVal = new byte[ByteCount];
            retVal[0] = (byte)status;
            // The float's bytes go at offsets 1 to 4, after the status at offset 0, matching the
            // parse order.
            value.AsBytes().CopyTo(retVal, 1);

            return retVal;
        }

        /// <summary>
        /// NaN gets the Bad status; every other float gets the same 0x80 default as the
        /// constructor.
        /// </summary>
        public static implicit operator ai_pv_t(float value) { return new ai_pv_t(value, Double.IsNaN(value) ? Isa100StatusByte.Bad : (Isa100StatusByte)(byte)0x80); }

        public bool Equals(ai_pv_t other) {
            if (other == null) {
                return false;
            }
            if (ReferenceEquals(this, other)) {
                return true;
            }
            // The exact check covers NaN, since float.Equals treats two NaNs as equal. Otherwise
            // values closer than 1e-6 match, e.g. 1.0f and the next float up, about 1.0000001.
            return
                Equals(status, other.status) &&
                (
                    value.Equals(other.value) ||
                    (Math.Abs(value - other.value) < 0.000001)
                );
        }

        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj)) {
                return false;
            }
            if (ReferenceEquals(this, obj)) {
                return true;
            }
            if (obj.GetType() != GetType()) {
                return false;
            }
            return Equals((ai_pv_t)obj);
        }

        public override int GetHashCode() {
            // values within the tolerance of Equals are equal, so the value is not hashed
            return status != null ? status.GetHashCode() : 0;
        }

        public static bool operator ==(ai_pv_t left, ai_pv_t right) {
            return Equals(left, right);
        }

        public static bool operator !=(ai_pv_t left, ai_pv_t right) {
            return !Equals(left, right);
        }
    }
}
