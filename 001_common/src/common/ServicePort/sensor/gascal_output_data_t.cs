/*
 * Parses a gas-calibration output record and decodes its 32-bit diagnostic word. The constructor
 * starts at a caller-supplied index, which it advances, and reads in order: a validity byte,
 * methane and propane gascal_pv_t readings, a gascal_mod_norm_t, the source level, the system
 * temperature, the diag word and a timestamp. The diag constants put group bits in the top byte
 * and specific conditions in the low 24 bits.
 */
using System.Collections.Generic;
using common.ServicePort.common;
using common.Utilities;

namespace common.ServicePort.sensor
{
    public class gascal_output_data_t
    {
        public const uint GASCAL_DIAG_ALL_CLEAR = 0;
        public const uint GASCAL_DIAG_INVALID = 0x80000000;
        public const uint GASCAL_DIAG_UNCERTAIN = 0x40000000;
        /// <summary>
        /// Each condition constant from here to STARTING_UP, except DIRTY_OPTICS, is one group bit
        /// ORed with one specific bit, e.g. 0x80000002 is INVALID plus bit 1.
        /// </summary>
        public const uint GASCAL_DIAG_NO_MEASUREMENT = 0x80000001;
        public const uint GASCAL_DIAG_BEAM_BLOCK = 0x80000002;
        public const uint GASCAL_DIAG_OOR_TEMP = 0x40000008;
        public const uint GASCAL_DIAG_MEAS_UNCERTAIN = 0x40000010;
        public const uint GASCAL_DIAG_MEAS_BAD = 0x80000020;
        public const uint GASCAL_DIAG_NEGATIVE_GAS = 0x80000200;
        public const uint GASCAL_DIAG_SRC_OOR = 0x80001000;
        public const uint GASCAL_DIAG_DIRTY_OPTICS = 0x00004000;
        public const uint GASCAL_DIAG_BEAM_UNSTABLE = 0x80008000;
        public const uint GASCAL_DIAG_TEMP_ERROR = 0x80010000;
        public const uint GASCAL_DIAG_STARTING_UP = 0x80040000;
        public const uint GASCAL_DIAG_GROUPING_MASK = 0xff000000;
        public const uint GASCAL_DIAG_SPECIFIC_MASK = 0x00ffffff;

        public bool is_valid { get; }
        public gascal_pv_t methane_concentration { get; }
        public gascal_pv_t propane_concentration { get; }
        public gascal_mod_norm_t v { get; }
        public float src_level_pct { get; }
        public float systemp_C { get; }
        public uint32_t diag { get; }
        public uint timestamp { get; }

        /// <summary>
        /// Both bits of the composite must be set. Diag 0x80000002 gives true, but 0x00000002 alone
        /// gives false because the INVALID bit is missing. The result is never null here.
        /// </summary>
        public bool? IsBeamBlock => (diag.Value & GASCAL_DIAG_BEAM_BLOCK) == GASCAL_DIAG_BEAM_BLOCK;

        public bool? IsUnstable => (diag.Value & GASCAL_DIAG_BEAM_UNSTABLE) == GASCAL_DIAG_BEAM_UNSTABLE;

        public gascal_output_data_t(byte[] bytes, ref int parseIx)
        {
            // Any nonzero byte counts as valid.
            is_valid = bytes[parseIx++] != 0;
            methane_concentration = new gascal_pv_t(bytes, ref parseIx);
            propane_concentration = new gascal_pv_t(bytes, ref parseIx);
            v = new gascal_mod_norm_t(bytes, ref parseIx);
            src_level_pct = bytes.AsFloat(ref parseIx, false);
            systemp_C = bytes.AsFloat(ref parseIx, false);
            diag = bytes.AsUint32(ref parseIx, false);
            timestamp = bytes.AsUint32(ref parseIx, false);
        }

        public override string ToString()
        {
            // The text covers validity, diag, timestamp, the methane reading, the source level
            // rounded to a whole percent and the temperature to one decimal; propane and v are
            // left out.
            var validity = @is_valid ? "Valid" : "NOT Valid";
            return $"{validity} {DiagAsText}@{@timestamp}, methane: {@methane_concentration}, " +
                $"srv_level: {@src_level_pct:F0}%, temp: {@systemp_C:F1}C";
        }

        public string DiagAsText
        {
            get
            {
                // Zero returns ALL_CLEAR at once, without the hex value.
                if (diag == (uint32_t)GASCAL_DIAG_ALL_CLEAR)
                    return "ALL_CLEAR";
                var diagList = new List<string>();
                if ((diag.Value & GASCAL_DIAG_INVALID) != 0)
                    diagList.Add("INVALID");
                if ((diag.Value & GASCAL_DIAG_UNCERTAIN) != 0)
                    diagList.Add("UNCERTAIN");
                // From here on the specific bits are tested alone, not through the composite
                // constants, so a condition is named even when its group bit is clear.
                if ((diag.Value & (1u << 0)) != 0)
                    diagList.Add("NO_MEASUREMENT");
                if ((diag.Value & (1u << 1)) != 0)
                    diagList.Add("BEAM_BLOCK");
                if ((diag.Value & (1u << 3)) != 0)
                    diagList.Add("OOR_TEMP");
                if ((diag.Value & (1u << 4)) != 0)
                    diagList.Add("MEAS_UNCERTAIN");
                if ((diag.Value & (1u << 5)) != 0)
                    diagList.Add("MEAS_BAD");
                if ((diag.Value & (1u << 9)) != 0)
                    diagList.Add("NEGATIVE_GAS");
                if ((diag.Value & (1u << 12)) != 0)
                    diagList.Add("SRC_OOR");
                // DIRTY_OPTICS is bit 14 and has no group bit, so its constant works as a plain
                // single-bit mask.
                if ((diag.Value & GASCAL_DIAG_DIRTY_OPTICS) != 0)
                    diagList.Add("DIRTY_OPTICS");
                if ((diag.Value & (1u << 15)) != 0)
                    diagList.Add("BEAM_UNSTABLE");
                if ((diag.Value & (1u << 16)) != 0)
                    diagList.Add("TEMP_ERROR");
                if ((diag.Value & (1u << 18)) != 0)
                    diagList.Add("STARTING_UP");
                // Bits with no name still show in the eight-digit uppercase hex, e.g. 0x80000002
                // prints as 0x80000002(INVALID|BEAM_BLOCK) and 0x00000004 as 0x00000004().
                return $"0x{diag.Value:X08}({string.Join("|", diagList)})";
            }
        }
    }
}
