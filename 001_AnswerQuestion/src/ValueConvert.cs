/*
 * Holds WPF value converters that turn one bound value into an image source, a display string or a
 * colour string. Each Convert reads the value with an as-cast or a direct cast and picks a result
 * by plain comparisons; the parameter and culture arguments are ignored. Null and unrecognised
 * inputs mostly fall to a default branch, except where a direct cast or Substring is used. Every
 * ConvertBack ignores its input and returns a constant: string.Empty for the two image converters
 * and true for the rest. Only the Convert direction carries information.
 */
using System;
using System.Windows.Data;

namespace AnswerQuestion
{
    /// <summary>
    /// 控件状态鼠标悬浮状态显示不同的图片
    /// </summary>
    public class Tag2ImageHover : IValueConverter
    {
        /// <summary>
        /// Inserts _hover before the last extension, so "img/ok.png" becomes "img/ok_hover.png".
        /// The value must be a non-null string that contains a dot, otherwise Substring throws.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string path = value as string;
            string start = path.Substring(0, path.LastIndexOf("."));
            string end = path.Substring(path.LastIndexOf("."), path.Length - path.LastIndexOf("."));
            return new System.Windows.Media.Imaging.BitmapImage( new Uri(start + "_hover" + end, UriKind.RelativeOrAbsolute));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// 控件禁用图片
    /// </summary>
    public class Tag2ImageDisable : IValueConverter
    {
        /// <summary>
        /// Same split as the hover converter but with _disabled, so "img/ok.png" becomes
        /// "img/ok_disabled.png"; the same non-null, dotted-string requirement holds.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string path = value as string;
            string start = path.Substring(0, path.LastIndexOf("."));
            string end = path.Substring(path.LastIndexOf("."), path.Length - path.LastIndexOf("."));
            return new System.Windows.Media.Imaging.BitmapImage(new Uri(start + "_disabled" + end, UriKind.RelativeOrAbsolute));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// double转文件大小字符
    /// </summary>
    public class DoubleToLength : IValueConverter
    {
        /// <summary>
        /// Treats the value as a byte count. Below 1073741824 it divides by 1048576 and formats
        /// with two decimals plus M, so 5242880 gives "5.00M". Otherwise it divides by 1073741824,
        /// so 2147483648 gives "2.00G". A null value fails the lifted comparison, reaches the else
        /// branch and throws on the double cast.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double? v = value as double?;
            if (v < (1024 * 1024 * 1024))
            {
                double result = (double)(v / 1024 / 1024);
                return result.ToString("f2")+"M";
            }
            else
            {
                double rg = (double)(v / (1024 * 1024 * 1024));
                return rg.ToString("f2") + "G";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return true;
        }
    }

    /// <summary>
    /// 状态字符
    /// </summary>
    public class TypeToString : IValueConverter
    {
        /// <summary>
        /// Maps an upload status string to its label with case-sensitive Equals. Null, empty,
        /// "ready" and any unknown status all give the same pending label, and a non-string value
        /// throws on the cast.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string v = (string)value;
            if (string.IsNullOrEmpty(v))
                return "待上传";
            else if (v.Equals("collect"))
                return "视频收集中..";
            else if (v.Equals("ready"))
                return "待上传";
            else if (v.Equals("pause"))
                return "暂停上传";
            else if (v.Equals("fail"))
                return "上传失败";
            else if (v.Equals("success"))
                return "上传成功";
            else if (v.Equals("remotefail"))
                return "上传失败(未登录)";
            else
                return "待上传";

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return true;
        }
    }


    public class DoubleToString : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Reads the value as a progress number: -1, 100 and 0 each have their own label. Every
            // other value falls to the in-progress label, including null, because lifted equality
            // with null is false.
            double? v = value as double?;
            if (v != null && v == -1)
            {
                return "上传失败";
            }
            else if (v == (double)100)
            {
                return "已上传";
            }
            else if (v == (double)0)
            {
                return "待上传";
            }
            else
            {
                return "上传中";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return true;
        }
    }

    public class DateTimeToString : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Divides by 1048576 with no rounding and appends MB, so 1572864 gives "1.5MB". A null
            // value makes the arithmetic null, and the result is just "MB".
            return (value as double?) / 1024 / 1024 + "MB";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return true;
        }
    }

    public class TypeToColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only "fail" and "success" get their own colour strings; null, empty and every other
            // status give #000000. A non-string value throws on the cast.
            string v = (string)value;
            if (string.IsNullOrEmpty(v))
                return "#000000";
            else if (v.Equals("ready"))
                return "#000000";
            else if (v.Equals("pause"))
                return "#000000";
            else if (v.Equals("fail"))
                return "#f43636";
            else if (v.Equals("success"))
                return "#3196c9";
            else
                return "#000000";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return true;
        }
    }

    public class DoubleToColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Same branches as DoubleToString: -1 gives #f43636 and 0 gives #000000, while 100,
            // null and every other value give #3196c9.
            double? v = value as double?;
            if (v != null && v == -1)
            {
                return "#f43636";
            }
            else if (v == (double)100)
            {
                return "#3196c9";
            }
            else if (v == (double)0)
            {
                return "#000000";
            }
            else
            {
                return "#3196c9";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return true;
        }
    }

    /// <summary>
    /// 是否
    /// </summary>
    public class BooleToEnabled : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Inverts the flag: true gives false, while false, null and non-bool values give true.
            bool? v = value as bool?;
            if (v != null && (bool)v)
            {
                return false; ;
            }
            else
            {
                return true;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return true;
        }
    }

    public class DoubleToColor1 : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any non-null value other than 100 gives #039FF2; 100, null and non-double values
            // give #bdbdbd.
            double? v = value as double?;
            if (v != null && (double)v != (double)100)
            {
                return "#039FF2";
            }
            else
            {
                return "#bdbdbd";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return true;
        }
    }

    public class BooleToColor1 : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool? v = value as bool?;

            // False, null and non-bool values give #039FF2, and true gives #bdbdbd.
            // BooleToColorRadio returns the same two strings the other way round.
            if (v == null || !(bool)v)
            {
                return "#039FF2";
            }
            else
            {
                return "#bdbdbd";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return true;
        }
    }

    public class BooleToColorRadio : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool? v = value as bool?;

            // Opposite of BooleToColor1: only true gives #039FF2.
            if (v == null || !(bool)v)
            {
                return "#bdbdbd";
            }
            else
            {
                return "#039FF2";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return true;
        }
    }

    public class BooleanToColorForeground : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool? v = value as bool?;

            // Only true gives #000000; false, null and non-bool values give #ffffff.
            if (v == null || !(bool)v)
            {
                return "#ffffff";
            }
            else
            {
                return "#000000";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return true;
        }
    }

    public class BooleToText : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool? v = value as bool?;

            // Only true gives the refresh label; false, null and non-bool values show the querying
            // label.
            if (v == null || !(bool)v)
            {
                return "查询中...";
            }
            else
            {
                return "刷新";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return true;
        }
    }

    public class StartTime : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Scales the value by 4.84, so 50 gives 242. A null or non-double value makes the
            // lifted multiplication return null.
            double? v = value as double?;
            var ss = 4.84;
            return ss *  v;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return true;
        }
    }

    public class EndTime : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Scales the remainder up to 100 by the same 4.84, so for one value StartTime and
            // EndTime add up to 484, up to rounding. For example, 25 gives 363 here and 121 in
            // StartTime.
            double? v = value as double?;
            var ss = 4.84;
            var vv = 100 - v;
            return ss * vv;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return true;
        }
    }
}
