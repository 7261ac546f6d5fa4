/*
 * Turns an int mode into a label: 1 gives "适应", 2 "1:1" and 3 "200%"; any other int, null or a
 * non-int value falls back to "适应", the same text as 1. ConvertBack returns true.
 */
using System;
using System.Windows.Data;

namespace LorvoTix.Help
{
    public class IntToPdfChangeSize : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Nullable<int> type = value as Nullable<int>;
            if (type.HasValue && type.Value == 1)
                return "适应";
            if (type.HasValue && type.Value == 2)
                return "1:1";
            if (type.HasValue && type.Value == 3)
                return "200%";
            return "适应";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return true;
        }
    }
}
