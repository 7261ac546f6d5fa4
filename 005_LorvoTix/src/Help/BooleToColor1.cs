/*
 * Maps a bool to a hex color string: false, null or any non-bool value gives #039FF2 and true
 * gives #bdbdbd; ConvertBack ignores its input and returns true.
 */
using System;
using System.Windows.Data;

namespace LorvoTix.Help
{
    public class BooleToColor1 : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Nullable<bool> type = value as Nullable<bool>;
            if (!type.HasValue || !type.Value)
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
