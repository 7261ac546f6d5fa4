/*
 * Wraps the path string unchanged in a relative-or-absolute Uri and returns a BitmapImage loaded
 * from it, the base name the _hover and _disabled variants are built from; ConvertBack returns an
 * empty string.
 */
using System;
using System.Windows.Data;

namespace LorvoTix.Help
{
    /// <summary>
    /// 转换为皮肤的地址 normal
    /// </summary>
    public class Tag2ImageNormal : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            String path = value as string;
            Uri u = new Uri(path, UriKind.RelativeOrAbsolute);
            System.Windows.Media.Imaging.BitmapImage image = new System.Windows.Media.Imaging.BitmapImage(u);
            return image;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return string.Empty;
        }
    }
}
