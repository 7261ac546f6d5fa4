/*
 * Formats a byte count as a two-decimal size: below 1073741824 bytes (1024³) it divides by 1024
 * twice and appends M, otherwise three times and appends G.
 */
using System;
using System.Windows.Data;

namespace LorvoTix.Help
{
    public class DoubleToLength : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double? size = value as double?;

            if (size < 1024 * 1024 * 1024)
            {
                // E.g. 1572864 gives "1.50M", while 3221225472 takes the other branch and gives
                // "3.00G".
                return (size / 1024 / 1024).Value.ToString("f2") + "M";
            }
            else
            {
                return (size / 1024 / 1024 / 1024).Value.ToString("f2") + "G";
            }
        }

        //实现一个反转换，在本例多余。
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return true;
        }
    }
}
