/*
 * One-way WPF value converter that turns true into Visibility.Visible and anything else into
 * Visibility.Hidden, which keeps the element's layout space; ConvertBack always throws.
 */
namespace Ribbon
{
    using System;
    using System.Windows;
    using System.Windows.Data;

    public class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool)
            {
                return (bool)value ? Visibility.Visible : Visibility.Hidden;
            }
            // Null and non-bool inputs also map to Hidden, never to Collapsed.
            return Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
