using System;
using common.Utilities;

namespace common.ServicePort
{
    /// <summary>
    /// This class is a wrapper around enums that we unpack from a GS01 - the goal is to make sure we know which type of data to extract
    /// from the device... The problem is that GS01 enums are of 2 byte types, but we don't always know which type to read, and reading
    /// the wrong type will have negative consequences in every direction.  This class wraps this data to cons up the type, and provide
    /// a certain amount of safety when handling the results...
    /// </summary>
    public class GsEnum : IByteConvertable, IEquatable<GsEnum>
    {
        public ushort Value { get; private set; }
        public string Name { get; private set; }

        /// <summary>
        /// If we know the enum this value is from, then we can verify that the value we're casting is a known value
        /// </summary>
        public string EnumName { get; private set; }

        private int DataSize { get; set; }

        /// <summary>
        /// dataSize decides the wire width: 1 gives one byte, any other value gives two. Values
        /// built from a plain ushort default to one byte.
        /// </summary>
        public GsEnum(ushort value, string name = null, string enumName = null, int dataSize = 1)
        {
            Value = value;
            EnumName = enumName;
            Name = name ?? "Unknown";
            DataSize = dataSize;
        }

        public GsEnum(SafeEnum safeEnum, string name = null, string enumName = null) : this((ushort) safeEnum, name, enumName)
        {
            // Values built from a SafeEnum always serialize as two bytes.
            DataSize = 2;
        }

        public byte[] AsBytes()
        {
            return (byte[])this;
        }

        public override string ToString()
        {
            // Values above 0xFF print four hex digits, others two. For example Name "X" with 0x1A
            // gives "X(1A)", and with 0x01A0 gives "X(01A0)".
            return string.Format(Value > 0xFF ? "{0}({1:X04})" : "{0}({1:X02})", Name, Value);
        }

        public static implicit operator GsEnum(ushort value)
        {
            return new GsEnum(value);
        }

        /// <summary>
        /// The enum's own text becomes Name, and the value serializes as two bytes.
        /// </summary>
        public static implicit operator GsEnum(SafeEnum value)
        {
            return new GsEnum(value, value.ToString());
        }

        public static implicit operator ushort(GsEnum value)
        {
            return value.Value;
        }

        public static implicit operator byte(GsEnum value)
        {
            // Throws rather than truncating. For example 0x0100 cannot become a byte.
            if (value.Value > 0xFF) throw new ArgumentOutOfRangeException(nameof(value), value, $"Cannot convert this to a byte...");
            return (byte)value.Value;
        }

        public static implicit operator byte[](GsEnum value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            // Little Endian...
            if (value.DataSize == 1) return new[] { (byte)(ushort)value };
            else return value.Value.AsBytes();
        }

        public static bool operator ==(GsEnum val, SafeEnum other)
        {
            // A null GsEnum never equals a SafeEnum. Only Value is compared.
            return val != null && val.Equals(other);
        }

        public static bool operator != (GsEnum val, SafeEnum other)
        {
            return val == null || !(val.Equals(other));
        }

        private bool Equals(SafeEnum other)
        {
            return Equals((GsEnum)other);
        }

        public bool Equals(GsEnum other)
        {
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Equality uses Value only. Name, EnumName and DataSize are ignored, so a one-byte and
            // a two-byte value with the same number are equal.
            return Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, null)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact runtime type must match, so an instance of a derived type is never equal
            // to a plain GsEnum here.
            if (obj.GetType() != GetType()) return false;
            return Equals((GsEnum) obj);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }
    }
}
