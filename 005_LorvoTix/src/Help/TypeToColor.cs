/*
 * Colors a status string: "fail" is red #f43636 and "success" is #3196c9, while "ready", "pause",
 * null, empty or any other text are black #000000.
 */
using System;
using System.Windows.Data;

namespace LorvoTix.Help
{
    public class TypeToColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The direct cast requires a string or null; any other type throws
            // InvalidCastException.
            string type = (string)value;
            if (string.IsNullOrEmpty(type))
                return "#000000";
            else
            {
                if (type == "ready")
                    return "#000000";
                else if (type == "pause")
                    return "#000000";
                else if (type == "fail")
                    return "#f43636";
                else if (type == "success")
                    return "#3196c9";
            }
            return "#000000";
        }

        //实现一个反转换，在本例多余。
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return true;
        }
    }
}
