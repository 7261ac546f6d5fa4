/*
 * Returns #039FF2 for any double other than exactly 100, so 99.9 still counts, and #bdbdbd for
 * 100, null or a non-double value; ConvertBack returns true.
 */
using System;
using System.Windows.Data;

namespace LorvoTix.Help
{
    public class DoubleToColor1 : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double? type = value as double?;
            if (type.HasValue && type.Value != 100)
            {
                return "#039FF2";
            }

            return "#bdbdbd";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return true;
        }
    }
}
