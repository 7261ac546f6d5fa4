/*
 * Shows a small draggable roll-call countdown window with a DispatcherTimer that ticks once a
 * second. The timer counts a number down on labCheck, then switches to a finished view with a
 * re-check button. StartTime shows the window and starts the count unless one is already running,
 * StartTimeNoShow starts it without showing the window, and btnSure_Click restarts it from 10.
 * Closing is always cancelled, so the window is only ever hidden and the same instance is reused.
 * The countdown and finished views swap by toggling three panels and changing the window height
 * between 96 and 136.
 */
using LorvoTix.Common;
using log4net;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LorvoTix.Views
{
    /// <summary>
    /// CheckTimeWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CheckTimeWindow : Window
    {
        private ILog logger = LogManager.GetLogger("TimeWindow");
        System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();

        public string time;

        /// <summary>
        /// This flag is set while a count started by StartTime is running. Timer_Tick clears it
        /// when the count ends, and StartTime checks it so that a running count is not restarted.
        /// </summary>
        public bool tipShow = false;
        DateTime rectime = DateTime.Now;

        public bool isOne = true;
        private int timecount = 10;

        public CheckTimeWindow()
        {
            InitializeComponent();
            this.lblInfo.Content = string.Format("{0}正在陆续答到中", App.AppParams.StudentName);
            timer.Interval = TimeSpan.FromSeconds(1);
            timer.Tick += Timer_Tick;
            this.Loaded += TimeWindow_Loaded;
            this.Closing += TimeWindow_Closing;

            this.MouseDown += MessageBox_MouseDown;
        }

        private void TimeWindow_Loaded(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// 鼠标移动窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MessageBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// While a count is running, a call only refreshes the label and shows the window; the
        /// running count keeps its own value.
        /// </summary>
        public void StartTime(int timecount = 10)
        {
            this.labCheck.Content = timecount;
            Show();
            if (!tipShow)
            {
                tipShow = true;

                this.timecount = timecount;
                timer.Start();
                this.stpCheck.Visibility = Visibility.Visible;
                this.stpOverCheck.Visibility = Visibility.Hidden;
                this.gdReCheck.Visibility = Visibility.Hidden;
                this.Height = 96;
            }
        }

        /// <summary>
        /// Unlike StartTime, this always restarts the count, never calls Show and leaves tipShow
        /// unchanged.
        /// </summary>
        public void StartTimeNoShow(int timecount = 10)
        {
            this.labCheck.Content = timecount;
            isOne = false;
            this.timecount = timecount;
            timer.Start();
            this.stpCheck.Visibility = Visibility.Visible;
            this.stpOverCheck.Visibility = Visibility.Hidden;
            this.gdReCheck.Visibility = Visibility.Hidden;
            this.Height = 96;
        }

        private void TimeWindow_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling every close keeps the window alive for later reuse; btnClose_Click hides
            // it instead.
            e.Cancel = true;
        }
        public static int Screenwidth = GetSystemMetrics(0);//屏幕宽度
        public static int Screenheight = GetSystemMetrics(1);//屏幕高度
        /// <summary>
        /// 获取屏幕相关信息
        /// </summary>
        /// <param name="nIndex"></param>
        /// <returns></returns>
        [DllImport("user32", EntryPoint = "GetSystemMetrics")]
        public static extern int GetSystemMetrics(int nIndex);

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // ShowCursor changes a display counter and returns its new value, and the cursor is
            // shown while that value is 0 or more. Raising the counter, then lowering it again
            // when it is above 0, moves it toward 0. From -2, successive moves give -1 and then 0;
            // at 0 the raise to 1 is undone, so the cursor ends up shown.
            if (ShowCursor(true) > 0)
            {
                ShowCursor(false);
            }
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int ShowCursor(bool bShow);
        private void Timer_Tick(object sender, EventArgs e)
        {
            try
            {
                // DispatcherTimer already ticks on the UI thread, so this Invoke runs the body
                // synchronously.
                Dispatcher.Invoke(() =>
                {
                    // The label shows the value before the decrement. A count of 10 shows 10 down
                    // to 0 and ends on the eleventh tick, when the count becomes -1.
                    this.labCheck.Content = timecount;
                    timecount -= 1;
                    if (timecount < 0)
                    {
                        tipShow = false;
                        timer?.Stop();
                        this.stpCheck.Visibility = Visibility.Hidden;
                        this.stpOverCheck.Visibility = Visibility.Visible;
                        this.gdReCheck.Visibility = Visibility.Visible;
                        // The window grows to make room for the finished panel and the re-check
                        // grid.
                        this.Height = 136;
                    }
                  
                });
            }
            catch (Exception ex)
            {
                logger.Error(string.Format("{0}:{1}\n{2}", "显示计时异常", ex.Message,ex.StackTrace));
            }
        }

        public void TimerStart()
        {
            Dispatcher.Invoke(() =>
            {
                rectime = DateTime.Now;
                timer?.Start();
            });
        }
        public void TimerStop()
        {
            Dispatcher.Invoke(() =>
            {
                timer?.Stop();
            });
        }


        public void btnSure_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("再次点名按钮btnSure_Click");
            // The restart always uses 10, whatever count was passed to StartTime.
            timecount = 10;
            this.labCheck.Content = timecount;
            timer.Start();
            this.stpCheck.Visibility = Visibility.Visible;
            this.stpOverCheck.Visibility = Visibility.Hidden;
            this.gdReCheck.Visibility = Visibility.Hidden;
            this.Height = 96;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // The window is hidden rather than closed, because Closing is cancelled.
            Hide();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
