/*
 * A Pv subtype that adds nothing: each constructor passes straight to the Pv base for parsing and
 * formatting.
 */
using System.Collections.Generic;
using common.Communication.ISA100.Generic;

namespace common.Communication.DataFormat.PV
{
    public class PvPropane : Pv
    {
        public PvPropane(List<byte> bytes, ref int index) : base(bytes, ref index) { }

        public PvPropane(Isa100StatusByte.eQuality quality, float value) : base(quality, value) { }

        public PvPropane() { }
    }
}
