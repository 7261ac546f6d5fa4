/*
 * Holds value converters for bindings. Three build button images from a path string, one formats a
 * byte count, and one maps an upload state to a label. Every ConvertBack returns a fixed value, so
 * these converters only work one way.
 */
namespace IxvoRix
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// Inserts "_hover" before the last dot. Example: "img/up.png" becomes "img/up_hover.png".
    /// </summary>
    public class Tag2ImageHover : IValueConverter
    {    
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var str = value as string;
            // The value must contain a dot, because LastIndexOf returning -1 makes Substring
            // throw.
            var tmp = str.Substring(0, str.LastIndexOf("."));
            var suffix = str.Substring(str.LastIndexOf("."), str.Length - str.LastIndexOf("."));
            return new BitmapImage(new Uri(tmp + "_hover" + suffix, UriKind.RelativeOrAbsolute));
        }

        /// <summary>
        /// Returns a fixed value because the binding is never written back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Works the same way as Tag2ImageHover but inserts "_disabled".
    /// </summary>
    public class Tag2ImageDisable : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var str = value as string;
            var tmp = str.Substring(0, str.LastIndexOf("."));
            var suffix = str.Substring(str.LastIndexOf("."), str.Length - str.LastIndexOf("."));
            return new BitmapImage(new Uri(tmp + "_disabled" + suffix, UriKind.RelativeOrAbsolute));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Loads the path unchanged as a relative or absolute URI.
    /// </summary>
    public class Tag2ImageNormal : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new BitmapImage(new Uri(value as string, UriKind.RelativeOrAbsolute));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Formats a byte count with two decimals, in MB below 1073741824 bytes (1 GiB) and in GB from
    /// there up. Example: 52428800 gives 50.00M, and 2147483648 gives 2.00G.
    /// </summary>
    public class DoubleToLength : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double? s = value as double?;
            if (s < 1073741824)
            {
                s = s / 1024.00 / 1024.00;
                return ((double)s).ToString("f2") + "M";
            }
            else
            {
                s = s / 1024.00 / 1024.00 / 1024.00;
                return ((double)s).ToString("f2") + "G";
            }
            
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return true;
        }
    }
    /// <summary>
    /// Maps the FileType string to a status label. Null, empty, "ready" and any unknown value all
    /// get the same pending label.
    /// </summary>
    public class TypeToString : IValueConverter{
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
           string type = (string)value;
           if (string.IsNullOrEmpty(type))
               return "待上传";
               else if (type == "collect")
                return "视频收集中..";
               else if (type == "ready")
                return "待上传";
               else if (type == "pause")
                return "暂停上传";
               else if (type == "fail")
                return "上传失败";
               else if (type == "success")
                return "上传成功";
               else if (type == "remotefail")
                return "上传失败(未登录)";
               else if (type == "savefail")
                return "视频关联课程失败";
           else
               return "待上传";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return true;
        }
    }
}
