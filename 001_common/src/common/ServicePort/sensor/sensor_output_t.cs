/*
 * Parses one sensor output record from a byte array: timestamp, methane and propane readings, a
 * 32-bit diagnostic status and a float system temperature, read in that order. Parsed instances
 * also expose these values through a Properties dictionary, while instances built from explicit
 * values leave Properties null. Equality and hashing use only the timestamp, the methane reading
 * and the diagnostic status. sensor_safe_ai_pv_t reads a normal and an inverted reading back to
 * back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using common.ServicePort.common;
using common.Utilities;

namespace common.ServicePort.sensor {
    public class sensor_output_t : IEquatable<sensor_output_t> {
        public safe_data_uint32_t timestamp { get; private set; }     /**< [Sec]*/
        public safe_ai_pv_t methane_100 { get; private set; }          /**< [uint: 0.1 %LEL, float: %LEL] */
        public safe_ai_pv_t propane_100 { get; private set; }          /**< [uint: 0.1 %LEL, float: %LEL] */
        public uint32_t diag_status { get; private set; }                 /**status: @ref eWciDiag*/
        public float systemp_C { get; private set; }

        /// <summary>
        /// Writes the advanced index back so the caller can parse whatever follows in the same
        /// buffer.
        /// </summary>
        public sensor_output_t(byte[] bytes, ref int parseIx) {
            parseIx = this.ParseBytes(bytes, parseIx);
        }

        /// <summary>
        /// Properties stays null on this path.
        /// </summary>
        public sensor_output_t(uint timestamp, ai_pv_t methane100, ai_pv_t propane100, eWciDiag diagStatus = eWciDiag.WCI_DIAG_NULL, float systemp = 20f) {
            this.timestamp = new safe_data_uint32_t(timestamp);
            this.methane_100 = new safe_ai_pv_t(methane100);
            this.propane_100 = new safe_ai_pv_t(propane100);
            this.diag_status = (uint)diagStatus;
            this.systemp_C = systemp;
        }

        /// <summary>
        /// Each reader advances parseIx past the bytes it consumed, so the field order here is the
        /// wire order; the returned index points just past the temperature.
        /// </summary>
        private int ParseBytes(byte[] bytes, int parseIx) {
            timestamp = new safe_data_uint32_t(bytes, ref parseIx);
            methane_100 = new safe_ai_pv_t(bytes, ref parseIx);
            propane_100 = new safe_ai_pv_t(bytes, ref parseIx);
            diag_status = new uint32_t(bytes, ref parseIx);
            systemp_C = bytes.AsFloat(ref parseIx);

            this.Properties = new ObservableDictionary<string, object>
            {
                { "timestamp", timestamp },
                { "methane_100", methane_100 },
                { "propane_100", propane_100 },
                { "diag_status", this.DiagStatus.AsHexString() },
                { "systemp_C", systemp_C },
            };

            return parseIx;
        }

        public sensor_output_t(IEnumerable<byte> bytes) {
            // Always starts at index 0 and discards the end index.
            this.ParseBytes(bytes.ToArray(), 0);
        }

        public override string ToString() {
            // Only methane is shown; propane is left out.
            return $"[{this.methane_100:F1}@{this.timestamp?.Value.Value},Diag:{this.DiagStatus.AsHexString()},Systemp:{this.systemp_C:F0}]";
        }

        public eWciDiag DiagStatus => (eWciDiag)this.diag_status.Value;
        public ObservableDictionary<string, object> Properties { get; private set; }

        /// <summary>
        /// Off means a zero timestamp with both gas readings flagged bad.
        /// </summary>
        public bool SensorIsOff => (uint)this.timestamp == 0 && this.methane_100.Status.IsBad && propane_100.Status.IsBad;
        /// <summary>
        /// Stopped needs both readings bad plus any of the listed electronics, sensor or power
        /// flags, whatever the timestamp.
        /// </summary>
        public bool SensorIsStopped => this.methane_100.Status.IsBad && propane_100.Status.IsBad && DiagStatus.HasAnyFlagSet(eWciDiag.WCI_DIAG_FAULTS_ELECTRONICS | eWciDiag.WCI_DIAG_FAULTS_SENSOR | eWciDiag.WCI_DIAG_POWER_CRITICAL | eWciDiag.WCI_DIAG_POWER_LOW);

        #region IEquatable<sensor_output_t> Members
        public bool Equals(sensor_output_t other) {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;

            // propane_100 and systemp_C are ignored, so two records that differ only there are
            // equal.
            return Equals(this.timestamp, other.timestamp) && Equals(this.methane_100, other.methane_100) && Equals(this.diag_status, other.diag_status);
        }

        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((sensor_output_t)obj);
        }

        public override int GetHashCode() {
            unchecked {
                int hashCode = (this.timestamp != null ? this.timestamp.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (this.methane_100 != null ? this.methane_100.GetHashCode() : 0);
                // Uses the same three fields as Equals, so equal records hash alike.
                hashCode = (hashCode * 397) ^ (this.diag_status != null ? this.diag_status.GetHashCode() : 0);
                return hashCode;
            }
        }

        public static bool operator ==(sensor_output_t left, sensor_output_t right) {
            return Equals(left, right);
        }

        public static bool operator !=(sensor_output_t left, sensor_output_t right) {
            return !Equals(left, right);
        }
        #endregion
    }

    public class sensor_safe_ai_pv_t {
        public ai_pv_t normal;
        public ai_pv_t inverted;

        public sensor_safe_ai_pv_t(byte[] rawBytes, ref int parseIx) {
            this.normal = new ai_pv_t(rawBytes, ref parseIx);
            // The inverted copy is read right after the normal one; ToString shows only the normal
            // one.
            this.inverted = new ai_pv_t(rawBytes, ref parseIx);
        }

        public override string ToString() {
            return string.Format("{0}", normal);
        }
    }
}
