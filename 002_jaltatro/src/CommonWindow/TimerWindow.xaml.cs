/*
 * Runs a small countdown or count-up timer window. The user sets minutes and seconds on four digit
 * controls (tens and units of each), and the start button is enabled only while those digits add
 * up to more than zero seconds. Starting saves the digits to the application config, fixes the
 * duration in totalSecond and locks the digits. It also shrinks the window to a strip at the top
 * of the screen, while a one-second DispatcherTimer moves currSecond and writes it back into the
 * digits. Pause and continue stop and restart that timer, and refresh restores the set duration,
 * the editable digits and the full-size window.
 */
using jaltatro.CommonControl.Question;
using log4net;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace jaltatro.CommonWindow
{
    /// <summary>
    /// TimerWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TimerWindow : Window
    {
        #region 定义一些变量
        private ILog logger = LogManager.GetLogger("TimerWindow");
        private bool isRealClose;
        /// <summary>
        /// True from start until the count finishes or is reset. While it is set, digit changes no
        /// longer recompute totalSecond, and mouse moves show pause or continue.
        /// </summary>
        private bool isStart;
        private bool isPause;
        /// <summary>
        /// Duration in seconds, fixed at start. In count-up mode it is also the value at which the
        /// count stops.
        /// </summary>
        private int totalSecond = 100;
        /// <summary>
        /// The value currently shown: it counts down from totalSecond or up from 0.
        /// </summary>
        private int currSecond;
        private int maxSecond = 5999;//99分59秒


        SolidColorBrush red;
        SolidColorBrush blue;
        /// <summary>
        /// 计时器
        /// </summary>
        private DispatcherTimer dispatcherTimer;
        /// <summary>
        /// 0:倒计时，1:正计时
        /// </summary>
        private int timerMode = 0;
        /// <summary>
        /// Window Top saved when shrinking to the strip, and put back when refresh restores the
        /// full size.
        /// </summary>
        private double lastTop = 0;
        #endregion
        public event OnStartEnabledHandler OnStartEnabled;
        #region 构造函数
        public TimerWindow()
        {
            InitializeComponent();
            // Lets XAML bindings resolve against the window's own members.
            DataContext = this;
            Loaded += TimerWindow_Loaded;
        }
        #endregion
        private void TimerWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Creates the one-second timer here; it only starts ticking in BtnStart_Click.
            InitTimer();

            // The as cast yields null if a resource is missing or is not a SolidColorBrush. blue
            // is later assigned to the digits' Foreground on refresh.
            red = Application.Current.Resources["TimeUpColor"] as SolidColorBrush;
            blue = Application.Current.Resources["ChatThemeBlue"] as SolidColorBrush;

            // Every digit change re-checks whether the start button should be enabled.
            numMinTens.OnAddAndSubtract += Nummber_OnAddAndSubtract;
            numMinUnits.OnAddAndSubtract += Nummber_OnAddAndSubtract;
            numSecondTens.OnAddAndSubtract += Nummber_OnAddAndSubtract;
            numSecondUnits.OnAddAndSubtract += Nummber_OnAddAndSubtract;
        }
        /// <summary>
        /// 自定义初始化分钟、秒钟
        /// </summary>
        /// <param name="numMinTens"></param>
        /// <param name="numMinUnits"></param>
        /// <param name="numSecondTens"></param>
        /// <param name="numSecondUnits"></param>
        public void SetInitTime(int numMinTens, int numMinUnits, int numSecondTens, int numSecondUnits)
        {
            // Sets both the editable digit controls and the text blocks shown in the compact
            // strip, then re-evaluates the start button against the new total.
            this.numMinTens.Number = numMinTens;
            this.numMinUnits.Number = numMinUnits;
            this.numSecondTens.Number = numSecondTens;
            this.numSecondUnits.Number = numSecondUnits;
            tblMinTens.Text = this.numMinTens.Number.ToString();
            tblMinUnits.Text = this.numMinUnits.Number.ToString();
            tblSecondTens.Text = this.numSecondTens.Number.ToString();
            tblSecondUnits.Text = this.numSecondUnits.Number.ToString();
            RefStartBtn();
        }
        #region 时间分钟、秒钟改变事件
        private void Nummber_OnAddAndSubtract(int Number)
        {
            RefStartBtn();
        }
        private void RefStartBtn()
        {
            if (!isStart)//启动状态，不刷新分钟、秒钟的值
            {
                // Example: digits 1, 2, 3, 4 give 1*600 + 2*60 + 3*10 + 4 = 754 seconds, i.e.
                // 12:34. While running, the digits show the moving count, so the total fixed at
                // start is kept instead.
                totalSecond = numMinTens.Number * 10 * 60 + numMinUnits.Number * 60 + numSecondTens.Number * 10 + numSecondUnits.Number;
            }

            // All-zero digits give 0 and disable start, so a zero-length run cannot be started
            // from the button.
            if (totalSecond > 0)
            {
                btnStart.IsEnabled = true;
            }
            else
            {
                btnStart.IsEnabled = false;
            }
        }
        #endregion
        #region 标题栏事件

        private void Title_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicks on the close button are not turned into a drag, so the button still receives
            // them. The event is marked handled in every case.
            if (e.LeftButton == MouseButtonState.Pressed && e.OriginalSource != btnClose)
                DragMove();
            e.Handled = true;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            isRealClose = false;
            // Stopping first matters because a started DispatcherTimer keeps ticking after its
            // window closes.
            StopTimer();

            Close();
        }


        #endregion

        #region 鼠标事件  暂停继续等
        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            // Only during a run, shows whichever of pause or continue fits the current state, in
            // both the full and compact layouts.
            if (isStart)
            {
                if (isPause)
                {
                    btnPause.Visibility = Visibility.Hidden;
                    btnMinPause.Visibility = Visibility.Hidden;
                    btnContinue.Visibility = Visibility.Visible;
                    btnMinContinue.Visibility = Visibility.Visible;

                }
                else
                {
                    btnPause.Visibility = Visibility.Visible;
                    btnMinPause.Visibility = Visibility.Visible;
                    btnContinue.Visibility = Visibility.Hidden;
                    btnMinContinue.Visibility = Visibility.Hidden;
                }
            }

        }

        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the area hides all four run buttons; the next mouse move brings the right
            // pair back.
            if (isStart)
            {
                btnPause.Visibility = Visibility.Hidden;
                btnContinue.Visibility = Visibility.Hidden;
                btnMinPause.Visibility = Visibility.Hidden;
                btnMinContinue.Visibility = Visibility.Hidden;
            }
        }

        private void BtnStart_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                #region   记录本次时间输入
                try
                {
                    // Records the chosen digits in the appSettings of the executable's config
                    // file. Any failure here, such as a missing key, is only logged and the start
                    // goes on.
                    System.Configuration.Configuration oConfigFile = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Reflection.Assembly.GetExecutingAssembly().Location);
                    oConfigFile.AppSettings.Settings["numMinTens"].Value = numMinTens.Number.ToString();
                    oConfigFile.AppSettings.Settings["numMinUnits"].Value = numMinUnits.Number.ToString();
                    oConfigFile.AppSettings.Settings["numSecondTens"].Value = numSecondTens.Number.ToString();
                    oConfigFile.AppSettings.Settings["numSecondUnits"].Value = numSecondUnits.Number.ToString();
                    oConfigFile.Save(System.Configuration.ConfigurationSaveMode.Modified);
                    // Makes later reads of appSettings in this process see the saved values rather
                    // than cached ones.
                    System.Configuration.ConfigurationManager.RefreshSection("appSettings");
                    logger.Info("修改config isOK");
                }
                catch (Exception ex)
                {
                    logger.Error("BtnStart_Click" + ex.Message);
                }
                #endregion
                // Recomputed from the digits; the clamp keeps a negative sum at 0.
                totalSecond = numMinTens.Number * 10 * 60 + numMinUnits.Number * 60 + numSecondTens.Number * 10 + numSecondUnits.Number;
                if (totalSecond < 0)
                    totalSecond = 0;
                if (rbModeDown.IsChecked == true)
                    timerMode = 0;
                else
                    timerMode = 1;

                // Countdown begins at the full duration. Count-up begins at 0 and runs until it
                // reaches totalSecond.
                if (timerMode == 0)
                {
                    currSecond = totalSecond;
                }
                else
                {
                    currSecond = 0;
                }
                numMinTens.IsReadOnly = true;
                numMinUnits.IsReadOnly = true;
                numSecondTens.IsReadOnly = true;
                numSecondUnits.IsReadOnly = true;
                spTimerMode.Visibility = Visibility.Hidden;
                btnStart.Visibility = Visibility.Hidden;
                isPause = false;
                isStart = true;
                // Shows the starting value at once, since the first tick only arrives one second
                // later.
                RefreshTimer(currSecond);
                StartTimer();
                // Shrinks straight into the compact strip at the top of the screen.
                btnNarrow_Click(sender, e);
            }
            catch (Exception ex)
            {
                logger.Error("点击开始计时异常：" + ex.Message, ex);
            }
        }
        private void BtnPause_Click(object sender, RoutedEventArgs e)
        {
            btnPause.Visibility = Visibility.Hidden;
            btnMinPause.Visibility = Visibility.Hidden;
            btnContinue.Visibility = Visibility.Visible;
            btnMinContinue.Visibility = Visibility.Visible;
            // Stopping the timer freezes currSecond, and continue resumes from the same value
            // because nothing resets it.
            if (dispatcherTimer != null)
                dispatcherTimer.Stop();
            txtTitle.Text = "计时器(已暂停)";
            isPause = true;


        }

        private void BtnContinue_Click(object sender, RoutedEventArgs e)
        {
            btnPause.Visibility = Visibility.Visible;
            btnMinPause.Visibility = Visibility.Visible;
            btnContinue.Visibility = Visibility.Hidden;
            btnMinContinue.Visibility = Visibility.Hidden;
            if (dispatcherTimer != null)
                dispatcherTimer.Start();
            txtTitle.Text = "计时器";
            isPause = false;

        }

        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Stops the run and returns to setup. RefreshTimer(totalSecond) puts the set duration
            // back into the digits, so the same run can be started again.
            StopTimer();
            isPause = false;
            isStart = false;
            btnMinRefresh.Visibility = Visibility.Hidden;
            btnRefresh.Visibility = Visibility.Hidden;
            btnPause.Visibility = Visibility.Hidden;
            btnMinPause.Visibility = Visibility.Hidden;
            btnContinue.Visibility = Visibility.Hidden;
            btnMinContinue.Visibility = Visibility.Hidden;
            numMinTens.Foreground = blue;
            numMinUnits.Foreground = blue;
            numSecondTens.Foreground = blue;
            numSecondUnits.Foreground = blue;
            numMinTens.IsReadOnly = false;
            numMinUnits.IsReadOnly = false;
            numSecondTens.IsReadOnly = false;
            numSecondUnits.IsReadOnly = false;
            spTimerMode.Visibility = Visibility.Visible;
            btnStart.Visibility = Visibility.Visible;
            RefreshTimer(totalSecond);

            bdMin.Visibility = Visibility.Hidden;
            bdMax.Visibility = Visibility.Visible;
            this.Width = 360;
            this.Height = 300;
            // Restores the position saved by btnNarrow_Click when the run started.
            Top = lastTop;
        }
        #endregion

        #region 计时器相关
        private void RefreshTimer(int time)
        {
            // Example: 754 gives 12 minutes and 34 seconds, which become the digits 1, 2, 3 and 4.
            int timerMinute = time / 60;
            int timerSecond = time % 60;

            numMinTens.Number = timerMinute / 10;
            numMinUnits.Number = timerMinute % 10;
            numSecondTens.Number = timerSecond / 10;
            numSecondUnits.Number = timerSecond % 10;
            tblMinTens.Text = numMinTens.Number.ToString();
            tblMinUnits.Text = numMinUnits.Number.ToString();
            tblSecondTens.Text = numSecondTens.Number.ToString();
            tblSecondUnits.Text = numSecondUnits.Number.ToString();
        }
        private void InitTimer()
        {
            // Stops any earlier timer before replacing it, so a second call does not leave an old
            // timer ticking alongside the new one.
            if (dispatcherTimer != null)
            {
                dispatcherTimer.Stop();
            }
            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += new EventHandler(TimerInvoker);
            dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
        }
        void StartTimer()
        {
            if (dispatcherTimer != null)
                dispatcherTimer.Start();
        }
        void StopTimer()
        {
            if (dispatcherTimer != null)
                dispatcherTimer.Stop();
        }
        void TimerInvoker(object sender, EventArgs e)
        {
            // Countdown example: with totalSecond 3, the ticks show 2, 1 and 0, and the third tick
            // stops the timer.
            if (timerMode == 0)
            {
                currSecond--;
                RefreshTimer(currSecond);
                if (currSecond <= 0)
                {
                    // Clearing isStart ends the run, so mouse moves stop showing pause or
                    // continue, and RefStartBtn reads the digits again. Only the refresh buttons
                    // are left to return to setup.
                    isStart = false;
                    StopTimer();
                    btnRefresh.Visibility = Visibility.Visible;
                    btnMinRefresh.Visibility = Visibility.Visible;
                    btnContinue.Visibility = Visibility.Hidden;
                    btnMinContinue.Visibility = Visibility.Hidden;
                    btnPause.Visibility = Visibility.Hidden;
                    btnMinPause.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                // Count-up example: with totalSecond 3, the ticks show 1, 2 and 3, and the tick
                // that reaches 3 stops the timer.
                currSecond++;
                RefreshTimer(currSecond);
                if (currSecond >= totalSecond)
                {
                    isStart = false;
                    StopTimer();
                    btnRefresh.Visibility = Visibility.Visible;
                    btnMinRefresh.Visibility = Visibility.Visible;
                    btnContinue.Visibility = Visibility.Hidden;
                    btnMinContinue.Visibility = Visibility.Hidden;
                    btnPause.Visibility = Visibility.Hidden;
                    btnMinPause.Visibility = Visibility.Hidden;
                }

            }
        }

        private void numMinTens_OnAddAndSubtract(int Number)
        {

        }
        #endregion

        #region 窗口最小化
        private void btnNarrow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Switches to the compact view, remembers the current Top for BtnRefresh_Click and
                // moves the window to Top 0.
                bdMax.Visibility = Visibility.Hidden;
                bdMin.Visibility = Visibility.Visible;
                this.Width = 162;
                this.Height = 62;//窗口最小化

                lastTop = Top;
                Top = 0;

                // Copies the digit values into the text blocks used by the compact view.
                tblMinTens.Text = numMinTens.Number.ToString();
                tblMinUnits.Text = numMinUnits.Number.ToString();
                tblSecondTens.Text = numSecondTens.Number.ToString();
                tblSecondUnits.Text = numSecondUnits.Number.ToString();
            }
            catch (Exception ex)
            {
                logger.Error("TimerWindow btnNarrow_Click Error:" + ex.Message, ex);
            }
        }

        private void bdMin_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                btnMinClose.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                logger.Error("TimerWindow bdMin_MouseEnter Error:" + ex.Message, ex);
            }
        }

        private void bdMin_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                btnMinClose.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                logger.Error("TimerWindow bdMin_MouseLeave Error:" + ex.Message, ex);
            }
        }

        private void BdMin_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicks on the compact view's four buttons are excluded from dragging so they still
            // act as buttons. Only a drag marks the event handled.
            if (e.LeftButton == MouseButtonState.Pressed
                && e.OriginalSource != btnMinPause
                && e.OriginalSource != btnMinContinue
                && e.OriginalSource != btnMinRefresh
                && e.OriginalSource != btnMinClose)
            {
                this.DragMove();
                e.Handled = true;
            }
        }
        #endregion
    }
    /// <summary>
    /// Handler signature for the OnStartEnabled event, taking one bool.
    /// </summary>
    public delegate void OnStartEnabledHandler(bool IsShow);
}
