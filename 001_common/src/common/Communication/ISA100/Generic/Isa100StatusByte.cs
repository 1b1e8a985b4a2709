namespace common.Communication.ISA100.Generic
{
    /// <summary>
    /// The ISA100 status octet of a process value: quality in bits 7..6, sub-status in bits 5..2, limits in bits 1..0.
    /// </summary>
    public class Isa100StatusByte
    {
        public enum eQuality : byte
        {
            Bad = 0,
            Uncertain = 1,
            Good = 2,
            GoodCascade = 3,
        }

        private const byte QualityMask = 0xC0;
        private const int QualityShift = 6;

        private byte _value;

        public Isa100StatusByte(byte value)
        {
            _value = value;
        }

        /// <summary>
        /// Gets a new status of bad quality (each caller gets its own, as its quality may be changed).
        /// </summary>
        public static Isa100StatusByte Bad => new Isa100StatusByte(0);

        public eQuality Quality
        {
            // For example, 0xBF & 0xC0 = 0x80, and 0x80 >> 6 = 2, which is Good.
            get { return (eQuality)((_value & QualityMask) >> QualityShift); }
            // Only bits 7..6 change. For example, 0x3F set to Good (2 << 6 = 0x80) gives 0xBF.
            set { _value = (byte)((_value & ~QualityMask) | (((byte)value << QualityShift) & QualityMask)); }
        }

        public bool IsBad => Quality == eQuality.Bad;
        public bool IsUncertain => Quality == eQuality.Uncertain;
        /// <summary>
        /// GoodCascade counts as good.
        /// </summary>
        public bool IsGood => Quality == eQuality.Good || Quality == eQuality.GoodCascade;

        public static explicit operator Isa100StatusByte(byte value) => new Isa100StatusByte(value);

        public static explicit operator byte(Isa100StatusByte status) => status._value;

        /// <summary>
        /// Equality and hashing use the whole byte, so sub-status and limit bits matter too.
        /// </summary>
        public override bool Equals(object obj) => obj is Isa100StatusByte other && other._value == _value;

        public override int GetHashCode() => _value;

        public override string ToString() => $"{Quality}(0x{_value:X2})";
    }
}
