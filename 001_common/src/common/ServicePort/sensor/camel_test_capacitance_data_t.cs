/*
 * Holds two capacitance floats, idle and difference, read in that order as eight bytes at a
 * caller-advanced index. ToString prints them with the current culture's default float format.
 */
using common.ServicePort.common;
using common.Utilities;

namespace common.ServicePort.sensor
{
    /// <summary>
    ///     Norm camel_test_capacitance_data_t (8 bytes)
    /// </summary>
    public struct camel_test_capacitance_data_t
    {
        public float cap_idle;

        public float cap_diff;

        public camel_test_capacitance_data_t(byte[] data, ref int parseIx)
        {
            cap_idle = data.AsFloat(ref parseIx, false);
            cap_diff = data.AsFloat(ref parseIx, false);
        }

        public override string ToString()
        {
            return $"CapIdle: {cap_idle}, CapDiff: {cap_diff}";
        }
    }
}
