/*
 * Formats decimal package sizes as text for bindings and parses edited text back into decimals
 * rounded to three places. The array overload takes the size and a unit code: the unit ST gives a
 * whole number, any other non-empty unit three decimals with group separators. Formatting and
 * parsing use the thread's current culture, not the culture argument.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace BelveDex
{
    public class PackungsgroessenConverter : IValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((value[0] is decimal) && (value[1] is string))
            {
                decimal decWert = (decimal)value[0];
                string strWert = value[1] as string;

                if (!string.IsNullOrEmpty(strWert))
                {
                    // E.g. 12.6 with ST shows as 13, with any other unit as 12.600; a non-decimal
                    // size or an empty unit gives an empty string.
                    if (strWert == "ST")
                    {
                        return decWert.ToString("0");
                    }
                    else
                    {
                        return decWert.ToString("#,##0.000");
                    }
                }
            }
            return "";
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && (value is decimal))
            {
                decimal dec = (decimal)value;
                return dec.ToString("#,##0.000");
            }

            // A null or non-decimal value shows as the fixed text 0.000.
            return "0.000";

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((value != null) && (value is string))
            {
                string data = value as string;
                decimal decValue=0m;

                // Math.Round on a decimal rounds halves to even, so 1.2345 becomes 1.234 and
                // 1.2355 becomes 1.236.
                if (Decimal.TryParse(data, out decValue))
                {
                    // Rounded to three places, matching the display format. Text that cannot be
                    // parsed, or an empty box, is rejected and the bound quantity stays unchanged.
                    return Math.Round(decValue, 3);
                }
            }
            return DependencyProperty.UnsetValue;
        }

    }
}
