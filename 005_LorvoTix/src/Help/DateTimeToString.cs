/*
 * Shows a byte count held in a double as megabytes without rounding, e.g. 2097152 becomes "2MB".
 */
using System;
using System.Windows.Data;

namespace LorvoTix.Help
{
    public class DateTimeToString : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double? size = value as double?;
            // A null or non-double value keeps size null through both divisions, so the result is
            // just "MB".
            return size/1024/1024 +"MB";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return true;
        }
    }
}
