/*
 * A Pv subtype that can only be built by parsing bytes through the base constructor.
 */
using System.Collections.Generic;

namespace common.Communication.DataFormat.PV
{
    public class PvTemp : Pv
    {
        public PvTemp(List<byte> bytes, ref int index) : base(bytes, ref index) { }
    }
}
