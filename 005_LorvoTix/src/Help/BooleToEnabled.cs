/*
 * Negates a bool: true yields false, while false, null or any non-bool value yields true.
 * ConvertBack always returns true.
 */
using System;
using System.Windows.Data;

namespace LorvoTix.Help
{
    public class BooleToEnabled : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Nullable<bool> type = value as Nullable<bool>;
            return type.HasValue && type.Value ? false : true;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return true;
        }
    }
}
