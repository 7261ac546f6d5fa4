/*
 * Maps an int from 1 to 4 onto a percentage label equal to the int times 100, so 3 gives "300%",
 * each case checked separately. Any other int, null or a non-int value falls back to "100%", the
 * same text as 1. ConvertBack ignores its input and returns true.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace LorvoTix.Help
{
    public class IntToSizeShow : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Nullable<int> type = value as Nullable<int>;
            if (type.HasValue && type.Value == 1)
            {
                return "100%";
            }
            if (type.HasValue && type.Value == 2)
            {
                return "200%";
            }
            if (type.HasValue && type.Value == 3)
            {
                return "300%";
            }
            if (type.HasValue && type.Value == 4)
            {
                return "400%";
            }
            return "100%";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return true;
        }
    }
}
