/*
 * WPF converter that exposes an int8_t's Value to a binding and builds an int8_t from a char on
 * the way back.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using common.ServicePort;
using common.Utilities;
using int8_t = common.ServicePort.common.int8_t;

namespace common.wpf.WpfUtils {

    internal class Int8ValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any other input, including null, throws ArgumentException.
            if (value is int8_t)
                return ((int8_t)value).Value;
            throw new ArgumentException("Do not know how to convert '{0}' to int8_t".SafeStringFormat(value));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Convert.ToChar accepts only one-character strings or integral numbers in char range.
            // A string such as "12" throws FormatException, which is not caught.
            return new int8_t(System.Convert.ToChar(value));
        }
    }
}
