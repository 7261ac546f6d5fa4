/*
 * Two launcher-page controls built in code. Each binds to its own dependency properties with
 * Source = this, so the bindings work whatever the DataContext is. LauncherProControl shows
 * ProValue on a progress bar with Text beneath it. LauncherTextControl shows an icon that
 * ProStatusToIcon picks from IsCheckStatus.
 */
using jaltatro.CommonControl.ChatArea;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace jaltatro.CommonControl
{
    /// <summary>
    /// 启动页进度条：ProValue 为 0~1 的进度，Text 为进度下的提示
    /// </summary>
    public class LauncherProControl : UserControl
    {
        public static readonly DependencyProperty ProValueProperty =
            DependencyProperty.Register("ProValue", typeof(double), typeof(LauncherProControl), new PropertyMetadata(0d));
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(LauncherProControl), new PropertyMetadata(""));

        public double ProValue
        {
            get { return (double)GetValue(ProValueProperty); }
            set { SetValue(ProValueProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public LauncherProControl()
        {
            // The range is 0 to 1, so ProValue 0.25 fills a quarter of the bar. ProgressBar
            // coerces values outside the range to the nearest end.
            ProgressBar bar = new ProgressBar { Minimum = 0, Maximum = 1, Height = 8 };
            bar.SetBinding(ProgressBar.ValueProperty, new Binding("ProValue") { Source = this });
            TextBlock text = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 6, 0, 0) };
            text.SetBinding(TextBlock.TextProperty, new Binding("Text") { Source = this });
            StackPanel panel = new StackPanel();
            panel.Children.Add(bar);
            panel.Children.Add(text);
            Content = panel;
        }
    }

    /// <summary>
    /// 启动页的一项检测，图标随 IsCheckStatus（0未检测 1检测中 2故障 3正常）变化
    /// </summary>
    public class LauncherTextControl : UserControl
    {
        public static readonly DependencyProperty IsCheckStatusProperty =
            DependencyProperty.Register("IsCheckStatus", typeof(int), typeof(LauncherTextControl), new PropertyMetadata(0));

        public int IsCheckStatus
        {
            get { return (int)GetValue(IsCheckStatusProperty); }
            set { SetValue(IsCheckStatusProperty, value); }
        }

        public LauncherTextControl()
        {
            Image icon = new Image { Width = 24, Height = 24 };
            // The converter yields an icon path per status: 0, 1, 2 and 3 each have their own
            // icon, and any other number falls to the default.
            icon.SetBinding(Image.SourceProperty, new Binding("IsCheckStatus") { Source = this, Converter = new ProStatusToIcon() });
            Content = icon;
        }
    }
}
