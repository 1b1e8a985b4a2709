/*
 * Two-way WPF converter between uint16_t values and bound numbers or text. Convert unwraps
 * uint16_t, passes ushort through, and reads a uint16 from a uint8_t sequence of at least two
 * elements. ConvertBack accepts uint16_t, "0x"-prefixed hex text or anything Convert.ToUInt16
 * handles. Any failure is traced and becomes a zero uint16_t.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using common.ServicePort;
using common.Utilities;
using uint16_t = common.ServicePort.common.uint16_t;
using uint8_t = common.ServicePort.common.uint8_t;

namespace common.wpf.WpfUtils
{

    public class UInt16ValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;
            if (value is uint16_t)
                return ((uint16_t) value).Value;
            if (value is ushort)
                return (ushort) value;
            // Sequences shorter than two elements have no full 16-bit value and give null. The
            // array cast avoids copying when the input is already an array.
            var bytes = value as IEnumerable<uint8_t>;
            if (bytes != null)
            {
                var array = bytes as uint8_t[] ?? bytes.ToArray();
                if (array.Count() >= 2)
                    return array.AsUint16();
                return null;
            }
            throw new ArgumentException("Do not know how to convert '{0}' to uint16_t".SafeStringFormat(value));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (value is uint16_t)
                    return value;
                var s = value as string;
                // The prefix is stripped because NumberStyles.HexNumber does not accept "0x". For
                // example, "0x1F" gives 31. Only lowercase "0x" takes this path; "0X1F" fails in
                // Convert.ToUInt16.
                if (s != null && s.StartsWith("0x"))
                    return new uint16_t(ushort.Parse(s.Substring(2), NumberStyles.HexNumber));
                return (uint16_t) System.Convert.ToUInt16(value);
            }
            catch (Exception ex)
            {
                // Bad input such as "70000" (overflow) or "abc" is traced and replaced by 0 rather
                // than raising a binding error.
                Trace.TraceWarning("ConvertBack error: {0}", ex);
                return new uint16_t(0);
            }
        }
    }
}
