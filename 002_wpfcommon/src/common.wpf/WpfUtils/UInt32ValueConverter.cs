/*
 * WPF converter that exposes a uint32_t's Value to a binding and converts edited values back with
 * Convert.ToUInt32.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using common.ServicePort;
using common.Utilities;
using uint32_t = common.ServicePort.common.uint32_t;

namespace common.wpf.WpfUtils {

    internal class UInt32ValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null;
            if (value is uint32_t)
                return ((uint32_t)value).Value;
            // Any other non-null input throws ArgumentException.
            throw new ArgumentException("Do not know how to convert '{0}' to uint32_t".SafeStringFormat(value));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                return (uint32_t) System.Convert.ToUInt32(value);
            }
            catch (Exception)
            {
                // Unparsable or out-of-range input, such as "-1", yields null instead of an
                // exception.
                return null;
            }
        }
    }
}
