/*
 * A borderless, transparent, topmost 40 by 40 window whose only content is a red frame 2 pixels
 * thick.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LorvoTix.HelpWindows
{
    /// <summary>
    /// 手写板智能定位时标出笔尖位置的框
    /// </summary>
    public class AiSetBordWindow : Window
    {
        /// <summary>
        /// Only ShowAiBorder and HideAiBorder update this; calling Show or Hide directly leaves it
        /// out of date.
        /// </summary>
        public bool IsShow;

        public AiSetBordWindow()
        {
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            Background = Brushes.Transparent;
            ShowInTaskbar = false;
            Topmost = true;
            Width = 40;
            Height = 40;
            // With AllowsTransparency and a transparent background, only the frame is visible.
            Content = new Border { BorderBrush = Brushes.Red, BorderThickness = new Thickness(2) };
        }

        public void ShowAiBorder()
        {
            Show();
            IsShow = true;
        }

        public void HideAiBorder()
        {
            Hide();
            IsShow = false;
        }
    }
}
