/*
 * Holds an ultrasonic measurement of four floats (air temperature, filtered propagation time and
 * two methane values) plus a 16-bit status, and converts it to and from bytes. The parameterless
 * constructor lets a caller fill the properties before calling AsBytes. The other constructor
 * parses the fields in declaration order from the start of the data, and AsBytes writes them back
 * in that same order.
 */
using System.Collections.Generic;
using System.Linq;
using common.ServicePort.common;
using common.Utilities;

namespace common.ServicePort.sensor
{
    public class ultrasonic_output_t : IByteConvertable
    {
        public float air_temperature_K { get; set; }
        public float propagation_time_filt_us { get; set; }
        public float m_ppmch4 { get; set; }
        public float m_filt_ppmch4 { get; set; }

        public uint16_t meas_status { get; set; } = 0;

        public ultrasonic_output_t()
        {
        }

        public ultrasonic_output_t(IEnumerable<byte> data)
        {
            var parseIx = 0;
            // A byte array is used as is; any other sequence is copied once, and null data throws
            // from ToArray.
            var bytes = (data as byte[]) ?? data.ToArray();
            air_temperature_K = bytes.AsFloat(ref parseIx, false);
            propagation_time_filt_us = bytes.AsFloat(ref parseIx, false);
            m_ppmch4 = bytes.AsFloat(ref parseIx, false);
            m_filt_ppmch4 = bytes.AsFloat(ref parseIx, false);
            // The status is read through uint16_t's own byte constructor rather than through
            // AsUint16.
            meas_status = new uint16_t(bytes, ref parseIx);
        }

        public byte[] AsBytes()
        {
            var bytes = new List<byte>();
            bytes.AddRange(air_temperature_K.AsBytes());
            bytes.AddRange(propagation_time_filt_us.AsBytes());
            bytes.AddRange(m_ppmch4.AsBytes());
            bytes.AddRange(m_filt_ppmch4.AsBytes());

            bytes.AddRange(meas_status.AsBytes());
            return bytes.ToArray();
        }
    }
}
