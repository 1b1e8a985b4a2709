/*
 * Parses a 16-byte statistics record, made of a 32-bit measurement count followed by maximum,
 * minimum and average floats, and formats it as a compact text line. The values are private and
 * can be read only through ToString.
 */
using System.Globalization;
using common.Utilities;

namespace common.ServicePort.communication
{
    public class utils_f_statistics_t
    {
        public utils_f_statistics_t(byte[] payLoad, ref int payloadIx)
        {
            meas_counter = payLoad.AsUint32(ref payloadIx, false);
            maximum = payLoad.AsFloat(ref payloadIx, false);
            minimum = payLoad.AsFloat(ref payloadIx, false);
            average = payLoad.AsFloat(ref payloadIx, false);
        }

        private uint meas_counter { get; }
        private float maximum { get; }
        private float minimum { get; }
        private float average { get; }

        public static int ByteCount => 16;

        public override string ToString()
        {
            // F2 with the invariant culture gives two decimals and a dot separator on any locale,
            // e.g. a count of 10 and a maximum of 3.5 print as "#:10|max:3.50|...".
            return
                $"#:{meas_counter}|max:{maximum.ToString("F2", CultureInfo.InvariantCulture)}|min:{minimum.ToString("F2", CultureInfo.InvariantCulture)}|avg:{average.ToString("F2", CultureInfo.InvariantCulture)}";
        }
    }
}
