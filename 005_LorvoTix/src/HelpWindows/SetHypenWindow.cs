/*
 * A reusable status window for the handwriting pad. ShowWindow resets its flags, shows it and then
 * asks the owning HomePageWindow to connect. Closing it, or clicking Cancel, only hides it, sets
 * isClose with errType -1 and asks the owner to disconnect.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace LorvoTix.HelpWindows
{
    /// <summary>
    /// 手写板窗口：打开即连接手写板并显示其状态；取消时断开，isClose为true
    /// </summary>
    public class SetHypenWindow : Window
    {
        public bool isClose;
        public int errType;
        public bool IsShow;

        private TextBlock txtStatus = new TextBlock { Text = "正在连接手写板……", Margin = new Thickness(0, 0, 0, 10) };

        public SetHypenWindow()
        {
            Title = "手写板";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Button btnCancel = new Button { Content = "取消", Width = 80 };
            btnCancel.Click += (s, e) => Close();
            StackPanel panel = new StackPanel { Margin = new Thickness(20) };
            panel.Children.Add(txtStatus);
            panel.Children.Add(btnCancel);
            Content = panel;
            Closing += (s, e) =>
            {
                // Cancelling the close keeps the instance so ShowWindow can show it again.
                e.Cancel = true;
                isClose = true;
                errType = -1;
                IsShow = false;
                Hide();
                (Owner as HomePageWindow)?.HypenDisConnect();
            };
        }

        public void ShowWindow(Window owner)
        {
            Owner = owner;
            isClose = false;
            errType = 0;
            txtStatus.Text = "正在连接手写板……";
            Show();
            IsShow = true;
            // Background priority lets the window render its status text before the owner starts
            // connecting; an owner that is not a HomePageWindow gets no connect call.
            Dispatcher.BeginInvoke(new Action(() => (owner as HomePageWindow)?.HypenConnect()), DispatcherPriority.Background);
        }

        /// <summary>
        /// 手写板状态：open 已连接，close 未连接
        /// </summary>
        public void ChangeStatus(string macAddr, string status)
        {
            // Any status other than exactly "open", including null, shows the not-connected text.
            txtStatus.Text = "open".Equals(status) ? $"手写板已连接（{macAddr}）" : "手写板未连接";
        }
    }
}
