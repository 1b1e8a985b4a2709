/*
 * Holds one measurement sequence of five floats, read in field order as 20 bytes at a
 * caller-advanced index. It is parsed twice inside optical_meas_raw_data_t, once for the dark
 * measurement and once for the IR measurement.
 */
using common.ServicePort.common;
using common.Utilities;

namespace common.ServicePort.sensor
{
    /// <summary>
    ///     Meas sequence output (optical c version)
    /// </summary>
    public class meas_sequence_t
    {
        public float level_au;
        public float level_preamp_au;
        public float mod_pp_au;
        public float slope_au_ms;
        public float variance_au2;

        public meas_sequence_t(byte[] data, ref int parseIx)
        {
            level_au = data.AsFloat(ref parseIx, false);
            level_preamp_au = data.AsFloat(ref parseIx, false);
            mod_pp_au = data.AsFloat(ref parseIx, false);
            slope_au_ms = data.AsFloat(ref parseIx, false);
            variance_au2 = data.AsFloat(ref parseIx, false);
        }

        public override string ToString()
        {
            // Uses the current culture's default float formatting.
            return
                $"LevelAu: {level_au}, LevelPreampAu: {level_preamp_au}, ModPpAu: {mod_pp_au}, SlopeAuMs: {slope_au_ms}, VarianceAu2: {variance_au2}";
        }
    }
}
