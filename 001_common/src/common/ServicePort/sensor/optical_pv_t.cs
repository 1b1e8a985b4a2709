using System.Linq;
using common.ServicePort.common;
using common.Utilities;

namespace common.ServicePort.sensor {
    /// <summary>
    /// Parsed in wire order: a float ppm value, one range-code byte, then the %LEL value.
    /// </summary>
    public struct optical_pv_t {
        public float gas_c_ppm;
        public uint8_t  range_code;
        public ai_pv_t  gas_c_pclel;

        /// <summary>
        /// Moves ix past every consumed byte so that the caller can parse the next field from
        /// there.
        /// </summary>
        public optical_pv_t(byte[] bytes, ref int ix) {
            this = new optical_pv_t();
            this.gas_c_ppm = bytes.AsFloat(ref ix);
            this.range_code = bytes[ix++];
            this.gas_c_pclel = new ai_pv_t(bytes, ref ix);
        }

        public override string ToString() {
            // The ppm value is printed without decimals and the range code in hex.
            return string.Format("{0:F0}PPM({1}%LEL), RangeCode: {2:X}", this.gas_c_ppm, this.gas_c_pclel, this.range_code.Value);
        }
    }

    /// <summary>
    /// Plain field container with nothing parsed here. The three sensor_output_t snapshots may
    /// differ from one another, as the field notes describe.
    /// </summary>
    public class sensor_internal_data_t {
        public sensor_output_t out_data;               /**< normally same as last_measured_data, except when timeouts occur, in which case, or warm-up data if that is reported*/
        public sensor_output_t last_valid_data;        /**< normally same as last_measured_data, except when timeouts occur, or when measurements are invalidated due to warmup-failure, in which case this would be the oldest data*/
        public sensor_output_t last_measured_data;     /**< during warm-up, would hold warmup data*/

        public uint16_t last_us_meas_status;           /**< UART StatusPacket meas_status captured from last communication*/

        public sensor_operating_t operating_mode;      /**< Mode to operate; refer @ref sensor_operating_t*/
        public sensor_operating_t operating_state;     /**< It refers to the state of operating_mode; refer @ref sensor_operating_t*/

        public sensor_meas_mode_t meas_mode;           /**< Mode of measurement; refer @ref sensor_meas_mode_t*/
        public sensor_meas_state_t meas_state;         /**< State of measurement in meas_mode; refer @ref sensor_meas_state_t*/



        public safe_data_uint8_t min_optical_interval;  /**< Minimum interval between optical measurements[s]*/
        public safe_data_uint16_t max_optical_interval;  /**< Maximum interval between optical measurements[s]*/

        public uint32_t diagnostic_bits;

        public safe_data_uint8_t state_flags;          // future expansion.
    }
}
