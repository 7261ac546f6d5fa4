/*
 * Multiplies the input double by 484/100 = 4.84, so 25 gives 121; a null or non-double input
 * yields null, and ConvertBack returns true.
 */
using System;
using System.Windows.Data;

namespace LorvoTix.Help
{
    public class StartTime : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double? type = value as double?;
            double time = 484.0 / 100.0;
            return time * type;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return true;
        }
    }
}
