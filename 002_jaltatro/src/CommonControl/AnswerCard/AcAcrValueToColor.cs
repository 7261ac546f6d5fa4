/*
 * Maps a fractional score to a brush from the application's resources for a one-way binding.
 * Values of 0.8 or more get SignalColor, 0.6 up to 0.8 get TitleTipColor, and lower values or
 * values that can't be converted get WarningColor.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace jaltatro.CommonControl.AnswerCard
{
    public class AcAcrValueToColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Expects a fraction, not a percentage: 0.75 selects TitleTipColor, while 75 would
                // select SignalColor.
                var percent = System.Convert.ToDouble(value);
                SolidColorBrush brush = null;
                if (percent >= 0.8)
                {
                    brush = Application.Current.Resources["SignalColor"] as SolidColorBrush;
                }
                else if (percent >= 0.6)
                {
                    brush = Application.Current.Resources["TitleTipColor"] as SolidColorBrush;
                }
                else
                {
                    brush = Application.Current.Resources["WarningColor"] as SolidColorBrush;
                }
                return brush;
            }
            catch (Exception)
            {
                SolidColorBrush brush = Application.Current.Resources["WarningColor"] as SolidColorBrush;
                return brush;
            }
        }

        /// <summary>
        /// Converting back is not supported; it returns null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
