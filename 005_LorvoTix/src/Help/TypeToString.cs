/*
 * Maps a status string to its label: "collect", "ready", "pause", "fail", "success" and
 * "remotefail" each have their own text, while null, empty or unknown values give "待上传", the same
 * as "ready".
 */
using System;
using System.Windows.Data;

namespace LorvoTix.Help
{
    public class TypeToString : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The direct cast requires a string or null; any other type throws
            // InvalidCastException.
            string type = (string)value;
            if (string.IsNullOrEmpty(type))
                return "待上传";
            else
            {
                if (type == "collect")
                    return "视频收集中..";
                if (type == "ready")
                    return "待上传";
                else if (type == "pause")
                    return "暂停上传";
                else if (type == "fail")
                    return "上传失败";
                else if (type == "success")
                    return "上传成功";
                else if (type == "remotefail")
                    return "上传失败(未登录)";
            }
            return "待上传";
        }
        
        //实现一个反转换，在本例多余。
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return true;
        }
    }
}
