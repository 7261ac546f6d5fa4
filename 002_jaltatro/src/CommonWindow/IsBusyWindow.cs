/*
 * Wraps the busyGd indicator in a window of its own, so loading feedback is shown by showing this
 * window and is removed by hiding it.
 */
using System.Windows;
using System.Windows.Controls;

namespace jaltatro.CommonWindow
{
    /// <summary>
    /// IsBusyWindow.xaml 的交互逻辑
    /// </summary>
    public partial class IsBusyWindow : Window
    {
        public IsBusyWindow()
        {
            InitializeComponent();
            Loaded += IsBusyWindow_Loaded;
        }

        void IsBusyWindow_Loaded(object sender, RoutedEventArgs e)
        {
        }

        public void ShowBusyIndicator(string msg=null)
        {
            this.Show();
            // A null or empty message falls back to the default loading text.
            if (string.IsNullOrEmpty(msg)) msg = "加载中...";
            busyGd.ShowBusyIndicator(msg);
        }

        public void HideBusyIndicator()
        {
            this.Hide();
            busyGd.HideBusyIndicator();
        }

        /// <summary>
        /// Hides only the window and leaves busyGd's own state as it is.
        /// </summary>
        private void BusyGd_OnHide()
        {
            this.Hide();
        }
    }
}
