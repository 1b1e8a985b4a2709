/*
 * Two-way WPF converter between uint8_t values and bound numbers or text. ConvertBack accepts
 * uint8_t, "0x"-prefixed hex text or anything Convert.ToByte handles. Any failure is traced and
 * becomes a zero uint8_t.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Data;
using common.ServicePort;
using common.Utilities;
using uint8_t = common.ServicePort.common.uint8_t;

namespace common.wpf.WpfUtils
{

    internal class UInt8ValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;
            if (value is uint8_t)
                return ((uint8_t) value).Value;
            // Any other non-null input throws ArgumentException.
            throw new ArgumentException("Do not know how to convert '{0}' to uint8_t".SafeStringFormat(value));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (value is uint8_t)
                    return value;
                var s = value as string;
                // The prefix is stripped because NumberStyles.HexNumber does not accept it. For
                // example, "0xFF" gives 255.
                if (s != null && s.StartsWith("0x"))
                    return new uint8_t(byte.Parse(s.Substring(2), NumberStyles.HexNumber));
                return new uint8_t(System.Convert.ToByte(value));
            }
            catch (Exception ex)
            {
                // Input such as "256" (overflow) or non-numeric text is traced and replaced by 0.
                Trace.TraceWarning("ConvertBack error: {0}", ex);
                return new uint8_t(0);
            }
        }
    }
}
