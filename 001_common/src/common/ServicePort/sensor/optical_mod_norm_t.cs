/*
 * Holds two private floats, m and p, read in that order as eight bytes at a caller-advanced index.
 * They can be read only through ToString, which shows each with three decimals.
 */
using common.Utilities;

namespace common.ServicePort.sensor
{
    public class optical_mod_norm_t
    {
        private float m;

        private float p;

        public optical_mod_norm_t(byte[] bytes, ref int parseIx)
        {
            m = bytes.AsFloat(ref parseIx, false);
            p = bytes.AsFloat(ref parseIx, false);
        }

        public override string ToString()
        {
            return $"m: {m:F3}, p: {p:F3}";
        }
    }
}
