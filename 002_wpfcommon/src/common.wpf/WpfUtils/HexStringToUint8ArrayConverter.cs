/*
 * Two-way WPF converter between uint8_t sequences and hex text. It is the uint8_t-first
 * counterpart of HexStringToByteArrayConverter. Convert formats uint8_t or byte sequences through
 * AsHexString and passes strings through. ConvertBack parses strings with AsUint8Array.
 * Unsupported types throw, except in the designer, where both directions return null instead.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using common.ServicePort;
using common.Utilities;
using uint8_t = common.ServicePort.common.uint8_t;

namespace common.wpf.WpfUtils
{
    public class HexStringToUint8ArrayConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;
            var bytes = value as IEnumerable<uint8_t>;
            if (bytes != null)
            {
                // Unlike the byte branch below, AsHexString is called here with only the format
                // argument.
                return bytes.AsHexString("{1}");
            }
            var bytes2 = value as IEnumerable<byte>;
            if (bytes2 != null)
            {
                return bytes2.AsHexString("{1}", "");
            }
            var s = value as string;
            if (s != null)
                return s;
            // Returning null in design mode keeps the designer from failing on sample data of
            // unexpected types.
            if (GalaSoft.MvvmLight.ViewModelBase.IsInDesignModeStatic)
                return null;
            throw new NotSupportedException("Do not know how to convert {0} to a hex string".SafeStringFormat(value.GetType().Name));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value is returned as null before any type check, so clearing a binding source
            // does not throw.
            if (value == null) return null;
            var bytes = value as IEnumerable<uint8_t>;
            if (bytes == null)
            {
                var s = value as string;
                if (s != null)
                    bytes = s.AsUint8Array();
                else
                {
                    if (GalaSoft.MvvmLight.ViewModelBase.IsInDesignModeStatic)
                        return null;
                    throw new NotSupportedException("Do not know how to convert {0} to a byte array".SafeStringFormat(value.GetType().Name));
                }
            }
            return bytes;
        }
    }
}
