/*
 * Base for process values: a status byte followed by a float, read from a byte stream at an index
 * and written back by AsBytes in the same order.
 */
using System.Collections.Generic;
using System.Linq;
using common.Communication.ISA100.Generic;
using common.Utilities;

namespace common.Communication.DataFormat.PV
{
    public abstract class Pv : ZalleNoDataFormat
    {
        public const byte MaxLel = 100;
        public const byte MinLel = 0;

        internal const int DataLength = IsaConst.SizeOfProcessValue;

        public Isa100StatusByte Status { get; set; } = Isa100StatusByte.Bad;

        protected Pv()
        {
        }

        protected Pv(Isa100StatusByte status, float value)
        {
            Status = status;
            Value = value;
        }

        protected Pv(Isa100StatusByte.eQuality status, float value)
        {
            Status.Quality = status;
            Value = value;
        }

        /// <summary>
        /// Reads DataLength bytes starting at index. The first byte is the status; the rest are
        /// reversed before BitConverter.ToSingle, so bytes stored most significant first decode
        /// correctly on a little-endian host. index is advanced past the value so the caller can
        /// read the next field.
        /// </summary>
        protected Pv(IEnumerable<byte> data, ref int index)
        {
            CheckParameters(data, index);

            var values = data.Skip(index).Take(DataLength).ToList();

            Status = new Isa100StatusByte(values[0]);
            values.RemoveAt(0);
            values.Reverse();
            Value = System.BitConverter.ToSingle(values.ToArray(), 0);
            index += DataLength;
        }

        public float Value { get; set; }

        public override int Length => DataLength;

        public override string ToString()
        {
            return $"{GetType().Name}:{Status}-{Value.ToString("F1")} %LEL";
        }

        public string ToStringPlain()
        {
            return $"{Status.Quality}-{Value.ToString("F1")} %LEL";
        }

        public override List<byte> AsBytes()
        {
            var result = new List<byte> {(byte) Status};
            result.AddRangeN(Value);
            return result;
        }
    }
}
