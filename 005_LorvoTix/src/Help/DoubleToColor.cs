/*
 * Colors a progress-style double: exactly -1 gives red #f43636 and exactly 0 gives black #000000;
 * everything else, including null or a non-double, gives #3196c9.
 */
using System;
using System.Windows.Data;

namespace LorvoTix.Help
{
    public class DoubleToColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double? type = value as double?;
            if (type.HasValue && type.Value == -1)
                return "#f43636";
            if (type.HasValue && type.Value == 100)
                return "#3196c9";
            if (type.HasValue && type.Value == 0)
                return "#000000";
           // The 100 check above returns this same color, so only -1 and 0 differ from the
           // fallback.
           return "#3196c9";
        }

        //实现一个反转换，在本例多余。
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return true;
        }
    }

}
