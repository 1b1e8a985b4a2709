/*
 * WPF converter that exposes an int16_t's Value to a binding and builds an int16_t from the edited
 * value on the way back.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using common.ServicePort;
using common.Utilities;
using int16_t = common.ServicePort.common.int16_t;

namespace common.wpf.WpfUtils {

    internal class Int16ValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any other input, including null, throws ArgumentException.
            if (value is int16_t)
                return ((int16_t)value).Value;
            throw new ArgumentException("Do not know how to convert '{0}' to int16_t".SafeStringFormat(value));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Convert.ToInt16 accepts numbers or numeric strings, for example "-5" gives -5.
            // Format and overflow errors are not caught and propagate to the binding.
            return (int16_t) System.Convert.ToInt16(value);
        }
    }
}
