/*
 * Picks a margin from an item's index and a threshold. Items at or below the threshold get only a
 * right margin of 15, and later items also get a top margin of 10.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace jaltatro.CommonControl.AnswerCard
{
    public class BlankIndexToMargin : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int index = System.Convert.ToInt32(value);
            // With no parameter the threshold is 2, so index 2 gets (0,0,15,0) and index 3 gets
            // (0,10,15,0); an index or parameter that can't be converted throws.
            int standardIndex = parameter == null ? 2 : System.Convert.ToInt32(parameter);
            if (index <= standardIndex)
            {
                return new Thickness(0, 0, 15, 0);
            }
            else
            {
                return new Thickness(0, 10, 15, 0);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
