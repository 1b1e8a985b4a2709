/*
 * Parses an optical sensor output whose layout is chosen by how many bytes remain after parseIx:
 * 132 bytes mean version 34, 117 bytes mean version 35, and any other count throws
 * ArgumentException. Version 34 fills the gas array, the raw data and the scalar fields directly.
 * Version 35 parses the last valid and last measured sensor_output_t records plus a
 * gascal_output_data_t, then copies the shared scalars from that gascal record. The status
 * properties prefer the gascal record and fall back to the version-34 diag word.
 */
using System;
using System.Linq;
using common.ServicePort.common;
using common.Utilities;

namespace common.ServicePort.sensor
{
    /// <summary>
    ///     Norm OPTICAL_ATTRID_OUT output
    /// </summary>
    public class optical_output_t
    {
        /// <summary>
        ///     Optical_Meas_Output_m2_t v34 or v35 versions
        /// </summary>
        public readonly optical_pv_t[] gas;
        public readonly optical_mod_norm_t v;
        public readonly float src_level_pct;
        public readonly optical_meas_raw_data_t raw_34;
        public readonly float systemp_C;
        public readonly uint32_t diag;

        public readonly uint32_t timestamp;
        public readonly sensor_output_t last_valid_data;
        public readonly sensor_output_t last_measured_data;
        public readonly gascal_output_data_t gascal_out;
        private readonly byte[] _rawBytes;
        public eVersion Version { get; }

        [Obsolete]
        public eOpticalStatus DiagStatus => (eOpticalStatus) diag.Value;

        /// <summary>
        /// gascal_out is null only for version 34, so only that version reaches the DiagStatus
        /// check.
        /// </summary>
        public bool? IsBeamBlock => gascal_out?.IsBeamBlock ?? DiagStatus.HasFlagSet(eOpticalStatus.OPTICAL_DIAG_BEAM_BLOCK);

        public bool? IsUnstable => gascal_out?.IsUnstable ?? DiagStatus.HasFlagSet(eOpticalStatus.OPTICAL_DIAG_BEAM_UNSTABLE);

        /// <summary>
        ///     null if unknown
        /// </summary>
        public bool? IsPowerCritical => last_measured_data?.DiagStatus.HasFlagSet(eWciDiag.WCI_DIAG_POWER_CRITICAL);

        public optical_output_t(byte[] bytes, ref int parseIx)
        {
            // The record must run to the end of the array, because the count is measured from
            // parseIx to the array's end.
            var rxCount = bytes.Length - parseIx;
            switch (rxCount)
            {
                case 132:
                    Version = eVersion.v34;
                    break;
                case 117:
                    Version = eVersion.v35;
                    break;
                default:
                    throw new ArgumentException($"Expected 73 or ?? bytes, got {rxCount} bytes");
            }

            // A copy of the whole record is kept for the hex dump in the version-35 ToString.
            _rawBytes = bytes.Skip(parseIx).Take(rxCount).ToArray();

            if (Version == eVersion.v34)
            {
                gas = new optical_pv_t[(int)gas_scale_t.gas_scale_number];
                for (var i = 0; i < (int)gas_scale_t.gas_scale_number; i++)
                {
                    gas[i] = new optical_pv_t(bytes, ref parseIx);
                }
                v = new optical_mod_norm_t(bytes, ref parseIx);
                src_level_pct = bytes.AsFloat(ref parseIx, false);
                raw_34 = new optical_meas_raw_data_t(bytes, ref parseIx);
                systemp_C = bytes.AsFloat(ref parseIx, false);
                diag = bytes.AsUint32(ref parseIx, false);
                timestamp = bytes.AsUint32(ref parseIx, false);
                // Version 34 carries no sensor_output_t or gascal records, so IsPowerCritical
                // returns null and the status checks fall back to DiagStatus.
                last_valid_data = null;
                last_measured_data = null;
                gascal_out = null;
            }
            else
            {
                // raw_34 stays default, so its nested reference fields are null for version 35.
                raw_34 = default(optical_meas_raw_data_t);
                last_valid_data = new sensor_output_t(bytes, ref parseIx);
                last_measured_data = new sensor_output_t(bytes, ref parseIx);
                gascal_out = new gascal_output_data_t(bytes, ref parseIx);
                gas = null;
                // Copying these from gascal_out means v, src_level_pct, systemp_C, diag and
                // timestamp can be read the same way for either version.
                v = gascal_out.v;
                src_level_pct = gascal_out.src_level_pct;
                systemp_C = gascal_out.systemp_C;
                diag = gascal_out.diag;
                timestamp = gascal_out.timestamp;
            }
        }

        public override string ToString()
        {
            if (Version == eVersion.v35)
            {
                return "OpticalOut:[" +
                       $"last_valid:{last_valid_data}, " +
                       $"last_meas :{last_measured_data}, " +
                       $"gascal:{gascal_out}" +
                       $"]\n\tOPTICAL_ATTRID_OUT:{_rawBytes.AsHexString("{1}", "")}";
            }

            if (gas == null) return base.ToString();
            // Only the first two gas entries are printed, labelled methane100 and propane100.
            var v34 = "methane100:{0}".SafeStringFormat(gas[0]);
            v34 += ",propane100:{0}".SafeStringFormat(gas[1]);
            return $"{DiagStatus}:{v34}, v: {v}, src_level_pct: {src_level_pct}, systemp_C: {systemp_C}";
        }

        public enum eVersion
        {
            /// <summary>
            /// The constructor never leaves Version at Unknown, because it throws on any other
            /// length.
            /// </summary>
            Unknown = 0,
            v34 = 34,
            v35 = 35
        }
    }
}
