/*
 * Busy overlay: an indeterminate progress bar with a message under it, collapsed from the start.
 * ShowBusyIndicator sets the message and makes it visible. HideBusyIndicator collapses it again
 * and leaves the last message in place.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace jaltatro.CommonControl
{
    /// <summary>
    /// 忙碌提示：一条滚动进度条加提示文字
    /// </summary>
    public class IsBusyUserControl : UserControl
    {
        private TextBlock txtMsg = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 8, 0, 0), Foreground = Brushes.White };

        public IsBusyUserControl()
        {
            StackPanel panel = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            panel.Children.Add(new ProgressBar { IsIndeterminate = true, Width = 160, Height = 6 });
            panel.Children.Add(txtMsg);
            Content = panel;
            // Collapsed rather than hidden, so it takes no layout space until a caller shows it.
            Visibility = Visibility.Collapsed;
        }

        public void ShowBusyIndicator(string msg)
        {
            txtMsg.Text = msg;
            Visibility = Visibility.Visible;
        }

        public void HideBusyIndicator()
        {
            Visibility = Visibility.Collapsed;
        }
    }
}
