/*
 * Two-way WPF converter between byte data and hex text. Convert turns byte or uint8_t sequences
 * into hex text through AsHexString and passes strings through. ConvertBack parses strings with
 * AsBytes and returns either bytes or uint8_t values, depending on the binding's target type.
 * Values of any other type throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using common.ServicePort;
using common.Utilities;
using uint8_t = common.ServicePort.common.uint8_t;

namespace common.wpf.WpfUtils
{
    internal class HexStringToByteArrayConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;
            // Byte sequences are tested before uint8_t sequences. Each uint8_t is cast to byte so
            // both kinds share one formatting path.
            var bytes = value as IEnumerable<byte>;
            if (bytes != null)
            {
                return bytes.AsHexString("{1}", "");
            }
            var uints = value as IEnumerable<uint8_t>;
            if (uints != null)
            {
                return uints.Select(ui => (byte) ui).AsHexString("{1}", "");
            }
            var s = value as string;
            if (s != null)
                return s;
            throw new NotSupportedException("Do not know how to convert {0} to a hex string".SafeStringFormat(value.GetType().Name));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var bytes = value as IEnumerable<byte>;
            if (bytes == null)
            {
                var s = value as string;
                if (s != null)
                    bytes = s.AsBytes();
                else
                    throw new NotSupportedException("Do not know how to convert {0} to a byte array".SafeStringFormat(value.GetType().Name));
            }

            // The uint8_t result comes from a deferred Select over the bytes, so the conversion
            // runs each time the sequence is enumerated.
            if (typeof(IEnumerable<uint8_t>).IsAssignableFrom(targetType))
            {
                return bytes.Select(b => (uint8_t)b);
            }
            return bytes;
        }
    }
}
