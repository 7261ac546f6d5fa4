/*
 * Displays notice text in txtMessage, closes from either the OK button or btnClose, and can be
 * dragged by its title area.
 */
using jaltatro.ThemeDictionary;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace jaltatro.CommonWindow
{
    /// <summary>
    /// NoticeReadWindow.xaml 的交互逻辑
    /// </summary>
    public partial class NoticeReadWindow : Window
    {
        public NoticeReadWindow()
        {
            InitializeComponent();
            this.Loaded += NoticeReadWindow_Loaded;
            this.Closed += NoticeReadWindow_Closed;
        }

        public string NoticeText
        {
            get { return _NoticeText; }
            set
            {
                // Writes straight to txtMessage with no null check, so the display changes as soon
                // as the property is set.
                _NoticeText =value;
                txtMessage.Text = _NoticeText;
            }
        }
        private string _NoticeText = "";
        private void NoticeReadWindow_Closed(object sender, EventArgs e)
        {
        }

        private void NoticeReadWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Reapplies the stored field on load, so text assigned before the window is shown is
            // still displayed.
            txtMessage.Text = _NoticeText;//设置通知公告内容
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Both OK and btnClose only close the window; no DialogResult is set.
            this.Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Title_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Drags only while the left button is down, ignoring presses that originate on
            // btnClose.
            if (e.LeftButton == MouseButtonState.Pressed && e.OriginalSource != btnClose)
            {
                this.DragMove();
            }
        }
    }
}
