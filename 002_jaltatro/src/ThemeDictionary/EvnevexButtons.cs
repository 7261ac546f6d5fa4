/*
 * Declares the themed button, check box and tab item classes used by the jaltatro UI. The assembly
 * attribute tells WPF that generic theme styles live in this assembly and that there are no
 * per-theme dictionaries. Two icon buttons carry an image through dependency properties. One
 * builds an Image as its own content whenever the source changes. The other only stores a string
 * path and a width, and overrides its default style key so its look comes from the style keyed to
 * its type. The vertical variant inherits those properties and overrides the key again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace jaltatro.ThemeDictionary
{
    /// <summary>
    /// 主题按钮的基类
    /// </summary>
    public class EvnevexBaseButton : Button
    {
    }

    /// <summary>
    /// 工具栏按钮
    /// </summary>
    public class EvnevexToolButton : Button
    {
    }

    /// <summary>
    /// 带图标的工具按钮（如窗口的关闭按钮），图标由 ImageSource 给出
    /// </summary>
    public class EvnevexToolCommonButton : Button
    {
        /// <summary>
        /// Registered with a null default and a change callback, so setting or clearing the source
        /// rebuilds the button's content.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(EvnevexToolCommonButton), new PropertyMetadata(null, OnImageSourceChanged));

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        private static void OnImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var btn = (EvnevexToolCommonButton)d;
            // Content is replaced only when it is empty or already an Image, so text or other
            // content set in XAML is never overwritten. A null source clears the image; any other
            // source is shown by a uniformly stretched Image.
            if (btn.Content == null || btn.Content is Image)
            {
                btn.Content = e.NewValue == null ? null : new Image { Source = (ImageSource)e.NewValue, Stretch = Stretch.Uniform };
            }
        }
    }

    /// <summary>
    /// 图标在左、文字在右的主题按钮；ImageSource 为图标的地址
    /// </summary>
    public class EvnevexThemeSubButton : Button
    {
        /// <summary>
        /// The path is stored as a plain string; this class never converts it, so turning it into a
        /// picture is left to whatever binds to it.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource", typeof(string), typeof(EvnevexThemeSubButton), new PropertyMetadata(null));
        /// <summary>
        /// The image width defaults to 16 device-independent pixels.
        /// </summary>
        public static readonly DependencyProperty ImageWidthProperty =
            DependencyProperty.Register("ImageWidth", typeof(double), typeof(EvnevexThemeSubButton), new PropertyMetadata(16d));

        public string ImageSource
        {
            get { return (string)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        public double ImageWidth
        {
            get { return (double)GetValue(ImageWidthProperty); }
            set { SetValue(ImageWidthProperty, value); }
        }

        static EvnevexThemeSubButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EvnevexThemeSubButton), new FrameworkPropertyMetadata(typeof(EvnevexThemeSubButton)));
        }
    }

    /// <summary>
    /// 图标在上、文字在下的主题按钮
    /// </summary>
    public class EvnevexVerSubButton : EvnevexThemeSubButton
    {
        static EvnevexVerSubButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EvnevexVerSubButton), new FrameworkPropertyMetadata(typeof(EvnevexVerSubButton)));
        }
    }

    /// <summary>
    /// 可选中的主题按钮
    /// </summary>
    public class EvnevexThemeCheckBox : CheckBox
    {
    }

    /// <summary>
    /// 设置窗口的选项卡
    /// </summary>
    public class EvnevexTabItem : TabItem
    {
    }
}
