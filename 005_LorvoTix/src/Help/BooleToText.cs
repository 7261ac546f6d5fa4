/*
 * Picks a caption from a bool: false, null or any non-bool value gives "查询中..." and true gives
 * "刷新"; the reverse conversion returns true whatever it receives.
 */
using System;
using System.Windows.Data;

namespace LorvoTix.Help
{
    public class BooleToText : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Nullable<bool> type = value as Nullable<bool>;
            if (!type.HasValue || !type.Value)
            {
                return "查询中...";
            }

            return "刷新";
        }

        //实现一个反转换，在本例多余。
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return true;
        }
    }
}
