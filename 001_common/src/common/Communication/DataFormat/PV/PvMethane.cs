/*
 * A Pv subtype with no behaviour of its own; its constructors hand their arguments straight to the
 * Pv base.
 */
using System.Collections.Generic;
using common.Communication.ISA100.Generic;

namespace common.Communication.DataFormat.PV
{
    public class PvMethane : Pv
    {
        public PvMethane()
        {
        }

        public PvMethane(Isa100StatusByte.eQuality quality, float value) : base(quality, value)
        {
        }

        public PvMethane(List<byte> bytes, ref int index) : base(bytes, ref index)
        {
        }
    }
}
