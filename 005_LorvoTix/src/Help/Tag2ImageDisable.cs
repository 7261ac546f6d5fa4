/*
 * Builds a BitmapImage for the disabled variant of an image path by inserting "_disabled" before
 * the last dot, e.g. "skin/btn.png" becomes "skin/btn_disabled.png".
 */
using System;
using System.Windows.Data;

namespace LorvoTix.Help
{
    /// <summary>
    /// 转换为皮肤的地址 disabled
    /// </summary>
    public class Tag2ImageDisable : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a non-null string containing a dot, because the last dot is what
            // splits the stem from the suffix.
            String path = value as string;
            String p = path.Substring(0, path.LastIndexOf("."));
            //取后缀(包括点)
            String end = path.Substring(path.LastIndexOf("."), path.Length- path.LastIndexOf("."));
            String newPath = p + "_disabled" + end;
            // RelativeOrAbsolute accepts both relative and absolute paths; ConvertBack just
            // returns an empty string.
            Uri u = new Uri(newPath, UriKind.RelativeOrAbsolute);
            System.Windows.Media.Imaging.BitmapImage image = new System.Windows.Media.Imaging.BitmapImage(u);
            return image;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return string.Empty;
        }
    }
}
