/*
 * Turns a row's selection flag into a text color: white for unselected or missing values, black
 * for selected, so the text contrasts with the row backgrounds set in the window's item template.
 */
using System;
using System.Windows.Data;

namespace CalviMex
{
    public class ForegroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool? isSelected = value as bool?;
            if (!isSelected.HasValue || !isSelected.Value)
            {
                return "#ffffff";
            }

            return "#000000";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return true;
        }
    }
}
