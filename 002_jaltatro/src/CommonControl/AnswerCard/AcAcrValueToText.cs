/*
 * Turns a fraction into a whole-number percentage string for display, and returns an empty string
 * when the value can't be converted to double.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace jaltatro.CommonControl.AnswerCard
{
    public class AcAcrValueToText : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var percent = System.Convert.ToDouble(value);
                // Rounding to 9 decimals before flooring absorbs binary error: 0.29 * 100
                // evaluates to 28.999999999999996, which rounds to 29 and shows as "29", while
                // 0.876 becomes 87.6 and shows as "87".
                double count = Math.Floor(Math.Round(percent * 100, 9));
                return count.ToString();
            }
            catch (Exception)
            {
                return "";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
