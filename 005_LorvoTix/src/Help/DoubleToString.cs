/*
 * Turns a progress double into an upload status label with the same cases as DoubleToColor: -1 is
 * "上传失败", 100 "已上传", 0 "待上传", and any other value, null or a non-double is "上传中".
 */
using System;
using System.Windows.Data;

namespace LorvoTix.Help
{
    public class DoubleToString : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double? type = value as double?;
            if (type.HasValue && type.Value == -1)
                return "上传失败";
            if (type.HasValue && type.Value == 100)
                return "已上传";
            if (type.HasValue && type.Value == 0)
                return "待上传";
            return "上传中";
        }

        //实现一个反转换，在本例多余。
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return true;
        }
    }

}
