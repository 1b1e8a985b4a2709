/*
 * A Pv subtype that adds nothing: each constructor passes straight to the Pv base, which does all
 * parsing and formatting.
 */
using System.Collections.Generic;
using common.Communication.ISA100.Generic;


namespace common.Communication.DataFormat.PV
{
    public class PvGasPpm : Pv
    {
        public PvGasPpm(List<byte> bytes, ref int index) : base(bytes, ref index) { }

        public PvGasPpm(Isa100StatusByte.eQuality quality, float value) : base(quality, value) { }

        public PvGasPpm() { }
    }
}
