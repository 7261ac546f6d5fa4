/*
 * Shows a short notice window. Each of the four public methods sets the display time, makes its
 * matching panel visible, fills its text and calls Show. Showing the window raises Loaded, which
 * centres it horizontally, slides it upward, fades it and starts a DispatcherTimer. That timer
 * closes the window once the display time has passed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace AnswerQuestion
{
    /// <summary>
    /// ToastWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ToastWindow : Window
    {
        /// <summary>
        /// 获取显示器分辨率w
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32")]
        public static extern int GetSystemMetrics(int nIndex);
        /// <summary>
        /// Read once per instance when the window is constructed, and used as the screen width and
        /// height to place the window.
        /// </summary>
        private int mainScreenWidth = ToastWindow.GetSystemMetrics(0);
        private int mainScreenHeight = ToastWindow.GetSystemMetrics(1);

        /// <summary>
        /// 显示时间，单位s
        /// </summary>
        private double dureTime=3.0;

        public ToastWindow()
        {
            InitializeComponent();

            Loaded += ToastWindow_Loaded;
        }

        /// <summary>
        /// Runs after layout, so ActualWidth is known. For example, a 1920-wide screen and a
        /// 300-wide window give Left = (1920 - 300) * 0.5 = 810.
        /// </summary>
        private void ToastWindow_Loaded(object sender, RoutedEventArgs e)
        {
            //设置水平方向的位置
            this.Left = (mainScreenWidth - this.ActualWidth) * 0.5;
            //创建垂直方向的位移动画
            DoubleAnimation daTop = new DoubleAnimation();
            // Slides Top up by 200 over a fixed 3 seconds, whatever dureTime is. On a 1080-high
            // screen it moves from 980 to 780.
            daTop.From = mainScreenHeight - 100;
            daTop.To = mainScreenHeight - 300;
            daTop.Duration = TimeSpan.FromSeconds(3.0);
            this.BeginAnimation(ToastWindow.TopProperty, daTop);
            //创建透明度动画
            DoubleAnimation daOpacity = new DoubleAnimation();
            // Fades from fully opaque to 0.4 over 4 seconds. With the default 3-second display
            // time, the timer closes the window before the fade ends.
            daOpacity.From = 1.0;
            daOpacity.To = 0.4;
            daOpacity.Duration = TimeSpan.FromSeconds(4.0);
            this.BeginAnimation(ToastWindow.OpacityProperty, daOpacity);
            //开始计时
            StartCloseTimer();
            
        }

        /// <summary>
        /// 错误提示
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="time">停留时间 秒</param>
        public void ErrorToast(string msg, double time = 3)
        {
            // Must be assigned before Show, because Show triggers Loaded, and Loaded reads this
            // value to set the close timer.
            this.dureTime = time;
            bdError.Visibility = System.Windows.Visibility.Visible;
            txtError.Text = msg;
            Show();
        }

        /// <summary>
        /// 成功提示
        /// </summary>
        /// <param name="msg"></param>
        ///  /// <param name="time">停留时间 秒</param>
        public void SuccessToast(string msg, double time = 3)
        {
            this.dureTime = time;
            bdSuccess.Visibility = System.Windows.Visibility.Visible;
            txtSuccess.Text = msg;
            Show();
        }

        /// <summary>
        /// 警告提示
        /// </summary>
        /// <param name="msg"></param>
        ///  /// <param name="time">停留时间 秒</param>
        public void WarningToast(string msg, double time = 3)
        {
            this.dureTime = time;
            bdWarning.Visibility = System.Windows.Visibility.Visible;
            txtWarning.Text = msg;
            Show();
        }

        /// <summary>
        /// 消息提示
        /// </summary>
        /// <param name="msg"></param>
        ///  /// <param name="time">停留时间 秒</param>
        public void InformationToast(string msg, double time = 3)
        {
            this.dureTime = time;
            bdInformation.Visibility = System.Windows.Visibility.Visible;
            txtInformation.Text = msg;
            Show();
        }

        private void StartCloseTimer()
        {
            // A new timer is made on each call, and its Interval is whatever dureTime holds at the
            // moment Loaded runs.
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(dureTime);
            timer.Tick += TimerTick;
            timer.Start();
        }
        private void TimerTick(object sender, EventArgs e)
        {
            // Stopping the timer and unhooking the handler before Close makes this tick act once,
            // so Close is not reached again from the same timer.
            DispatcherTimer timer = (DispatcherTimer)sender;
            timer.Stop();
            timer.Tick -= TimerTick;
            Close();
        }
    }
}
