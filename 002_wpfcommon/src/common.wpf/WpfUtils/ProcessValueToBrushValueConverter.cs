/*
 * One-way WPF converter that colours an ai_pv_t process value by its status: green for good,
 * yellow for uncertain, red for bad. Inputs that are not ai_pv_t, and statuses matching none of
 * the three checks, give null, which leaves the target unset.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using common.ServicePort;
using ai_pv_t = common.ServicePort.common.ai_pv_t;

namespace common.wpf.WpfUtils
{
    public class ProcessValueToBrushValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var aipv = value as ai_pv_t;
            if (aipv != null)
            {
                // The checks run in order good, uncertain, bad, so the first true flag decides the
                // brush.
                if (aipv.status.IsGood)
                    return GoodBrush;
                if (aipv.status.IsUncertain)
                    return UncertainBrush;
                if (aipv.status.IsBad)
                    return BadBrush;
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only the source-to-target direction is supported.
            throw new NotSupportedException();
        }


        /// <summary>
        /// Each converter instance creates its own three brushes once and returns the same brush
        /// objects for every value.
        /// </summary>
        private SolidColorBrush GoodBrush { get; } = new SolidColorBrush(Color.FromRgb(0, 176, 0));
        private SolidColorBrush UncertainBrush { get; } = new SolidColorBrush(Color.FromRgb(176, 176, 0));
        private SolidColorBrush BadBrush { get; } = new SolidColorBrush(Color.FromRgb(255, 000, 00));
    }
}
