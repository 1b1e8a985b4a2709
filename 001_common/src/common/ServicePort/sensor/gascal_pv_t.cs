/*
 * Parses one gas reading, made of a ppm float, a one-byte range code and an ai_pv_t value, and
 * advances the caller's index past it.
 */
using common.ServicePort.common;
using common.Utilities;

namespace common.ServicePort.sensor
{
    public class gascal_pv_t
    {
        public float gas_c_ppm { get; }
        public uint8_t range_code { get; }
        public ai_pv_t gas_c_pclel { get; }

        public gascal_pv_t(byte[] bytes, ref int parseIx)
        {
            gas_c_ppm = bytes.AsFloat(ref parseIx, false);
            range_code = bytes[parseIx++];
            gas_c_pclel = new ai_pv_t(bytes, ref parseIx);
        }

        public override string ToString()
        {
            // The range code is shown through the private gas_scale enum, e.g. 1 prints as
            // propane_100; a code above 5 prints as its number.
            return $"{gas_c_ppm:F0}ppm,{gas_c_pclel}%LEL,{(gas_scale) (byte) range_code}";
        }

        private enum gas_scale
        {
            methane_100,
            propane_100,
            methane_100_US,
            propane_100_US,
            propane_80,
            propane_80_US,
        }
    }
}
