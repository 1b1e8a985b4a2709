/*
 * A sealed Pv that, besides the base constructors, can be built from a raw status byte and a
 * 16-bit integer reading.
 */
using System.Collections.Generic;
using common.Communication.ISA100.Generic;

namespace common.Communication.DataFormat.PV
{
    public sealed class PvGeneric : Pv
    {
        const short FailsafeInteger = -21846;

        public PvGeneric()
        {
        }

        public PvGeneric(IEnumerable<byte> data, ref int index) : base(data, ref index)
        {
        }

        public PvGeneric(Isa100StatusByte status, float value) : base(status, value)
        {
        }

        public PvGeneric(byte status, short gasValue)
        {
            Status = new Isa100StatusByte(status);

            // The integer FailsafeInteger becomes NaN; any other value converts exactly to a
            // float.
            Value = gasValue == FailsafeInteger
                ? float.NaN
                : gasValue;
        }

        public PvGeneric(Isa100StatusByte.eQuality quality, float value) : base(quality, value)
        {
        }
    }
}
