/*
 * Maps a bool to a hex color string: true gives #039FF2, while false, null or any non-bool value
 * gives #bdbdbd; ConvertBack ignores its input and returns true.
 */
using System;
using System.Windows.Data;

namespace LorvoTix.Help
{
    public class BooleToColorRadio : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Nullable<bool> type = value as Nullable<bool>;
            if (!type.HasValue || !type.Value)
            {
                return "#bdbdbd";
            }

            return "#039FF2";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return true;
        }
    }

}
