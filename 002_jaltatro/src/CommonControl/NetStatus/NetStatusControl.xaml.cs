/*
 * Shows a four-bar network quality indicator and samples the link in the background. StartNetCheck
 * creates a Ping and a CPU counter, then starts a worker thread. The worker wakes every second
 * and, once five seconds have passed since the previous sample, pings CheckDomain, reads CPU and
 * memory use, and posts UpdateNetStatus to the UI thread. UpdateNetStatus turns the round-trip
 * time into a level in NetStatusValue, whose change callback repaints the bars through RefreshUI,
 * and raises OnNetStatusChanged with the raw figures. StopNetCheck, also run on Unload, sets the
 * flag the worker polls and disposes the probes, and hovering while a check runs shows a
 * NetStatusDisplayWindow.
 */
using jaltatro.Common;
using jaltatro.CommonWindow;
using System;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace jaltatro.CommonControl.NetStatus
{
    /// <summary>
    /// NetStatusControl.xaml 的交互逻辑
    /// </summary>
    public partial class NetStatusControl : UserControl
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger("NetStatusControl");

        /// <summary>
        /// Polled by the worker loop. It starts true and StartNetCheck clears it, while
        /// StopNetCheck or a worker error sets it again to end the loop.
        /// </summary>
        private bool isStopCheck = true; //是否停止检测
        /// <summary>
        /// Worker wake-up interval in ms; StopNetCheck also waits this long before disposing the
        /// probes.
        /// </summary>
        private int netCheckSleepTime = 1000; //网络状态检测默认时间
        /// <summary>
        /// Minimum gap in ms between two samples, measured against lastCheckTime.
        /// </summary>
        private int netCheckWaitTime = 5000; //网络状态稳定5秒后再触发
        private Thread netThread = null; //网络评估计算线程
        /// <summary>
        /// Set at construction and after each sample, but StartNetCheck does not reset it. If the
        /// control was built 10 s before the check starts, the first sample comes at the first 1 s
        /// tick rather than 5 s later.
        /// </summary>
        private DateTime lastCheckTime = DateTime.Now; //网络评估上一次检测时间

        /// <summary>
        /// Ping时间等级：大于300
        /// </summary>
        public const int PING_TIME_LEVEL_1 = 400;
        /// <summary>
        /// Ping时间等级：200-300
        /// </summary>
        public const int PING_TIME_LEVEL_2 = 300;
        /// <summary>
        /// Ping时间等级：100-200
        /// </summary>
        public const int PING_TIME_LEVEL_3 = 200;
        /// <summary>
        /// Ping时间等级：0-100
        /// </summary>
        public const int PING_TIME_LEVEL_4 = 100;

        private PerformanceCounter cpuCounter = null; //cpu使用率计算器

        private Ping pingSender = null; //网络延时检测对象
        /// <summary>
        /// Popup built in the constructor, closed and cleared on Unload, and rebuilt by the next
        /// hover if it is null.
        /// </summary>
        private NetStatusDisplayWindow dispWin = null; //网络状态显示窗体
        /// <summary>
        /// Primary screen size, read once at construction; MouseEnter keeps the popup inside it.
        /// </summary>
        private double screenWidth = 0;
        private double screenHeight = 0;
        /// <summary>
        /// True only between a successful StartNetCheck and the next StopNetCheck; the hover popup
        /// is shown only while it is set.
        /// </summary>
        private bool isCheckStart = false;

        /// <summary>
        /// 屏幕缩放比例
        /// </summary>
        public double DpiScale { get; set; } = 1.00;

        /// <summary>
        /// 设备连接状态
        /// </summary>
        public int NetStatusValue
        {
            get { return (int)GetValue(NetStatusValueProperty); }
            set { SetValue(NetStatusValueProperty, value); }
        }
        /// <summary>
        /// The default is -99, which RefreshUI draws as all grey. The callback runs only when the
        /// value actually changes, so a repeated equal level does not repaint.
        /// </summary>
        public static readonly DependencyProperty NetStatusValueProperty = DependencyProperty.Register("NetStatusValue",
            typeof(int), typeof(NetStatusControl), new FrameworkPropertyMetadata(-99, FrameworkPropertyMetadataOptions.AffectsArrange,NetStatusValueChanged));
        
        private static void NetStatusValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is NetStatusControl)
            {
                NetStatusControl s = sender as NetStatusControl;
                s.RefreshUI();
            }
        }

        public event OnNetStatusChangedHandler OnNetStatusChanged;

        /// <summary>
        /// 绿色
        /// </summary>
        public SolidColorBrush ClrGreen { get; set; }
        /// <summary>
        /// 黄色
        /// </summary>
        public SolidColorBrush ClrYellow { get; set; }
        /// <summary>
        /// 红色
        /// </summary>
        public SolidColorBrush ClrRed { get; set; }
        /// <summary>
        /// 灰色
        /// </summary>
        public SolidColorBrush ClrGray { get; set; }

        /// <summary>
        /// 当前ping时间(单位ms)
        /// </summary>
        public long CurrPingRoundtripTime { get; set; }

        /// <summary>
        /// 当前cpu占用率
        /// </summary>
        public double CurrCpuPercent { get; set; }

        /// <summary>
        /// 当前内存占用
        /// </summary>
        public double CurrMemoryPercent { get; set; }

        /// <summary>
        /// 当前丢包率
        /// </summary>
        public double PacketLossRate
        {
            get
            {
                try
                {
                    if (pingTotalCount == 0)
                        return 0;
                    // Percentage of sends that failed, e.g. 3 failures out of 20 sends gives 15.0.
                    // Both counters are reset by each StartNetCheck.
                    return (double)pingFailCount / (double)pingTotalCount * 100.0f;
                }
                catch(Exception ex)
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// 检测域名
        /// </summary>
        public string CheckDomain { get; set; }

        //ping检查
        private byte[] pingBuffer = null;       
        /// <summary>
        /// Incremented by Ping() before each send, so it includes failures. pingFailCount counts
        /// non-success replies and caught ping exceptions.
        /// </summary>
        private int pingTotalCount = 0; //ping发送总次数
        private int pingFailCount = 0; //ping 呈现被阻塞的次数

        public NetStatusControl()
        {
            InitializeComponent();
            screenWidth = SystemParameters.PrimaryScreenWidth;
            screenHeight = SystemParameters.PrimaryScreenHeight;
            // The brushes come from resources and are shared with NetStatusDisplayWindow for its
            // quality text colour.
            ClrGreen = FindResource("NetStatusGreen") as SolidColorBrush;
            ClrYellow = FindResource("NetStatusYellow") as SolidColorBrush;
            ClrRed = FindResource("NetStatusRed") as SolidColorBrush;
            ClrGray = FindResource("NetStatusGray") as SolidColorBrush;
            // The popup subscribes to OnNetStatusChanged in its own constructor, so it receives
            // samples even while hidden.
            dispWin = new NetStatusDisplayWindow(this);

            this.MouseEnter += NetStatusControl_MouseEnter;
            this.Unloaded += NetStatusControl_Unloaded;

            //创建ping 校验码
            string pingData = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";
            // The ASCII bytes of this fixed string are the echo payload for every ping.
            pingBuffer = System.Text.Encoding.ASCII.GetBytes(pingData);
                       
            lastCheckTime = DateTime.Now;
        }

        private void NetStatusControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stops sampling, which blocks this thread for one poll interval, then closes the
            // popup. Clearing dispWin makes the next hover build a new one.
            StopNetCheck();
            dispWin?.Close();
            dispWin = null;
        }

        private void NetStatusControl_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                // No popup unless a check is running.
                if (!isCheckStart)
                    return;
                if (dispWin == null)
                    dispWin = new NetStatusDisplayWindow(this);
                if (dispWin != null)
                {
                    Point pScreen = new Point(0, 0);
                    // PointToScreen gives device pixels, and dividing by DpiScale turns them into
                    // the units of Width, Height and screenWidth. Example: X 1000 at scale 1.25
                    // becomes 800.
                    Point pointAbsolute = this.PointToScreen(pScreen);
                    double dispX = pointAbsolute.X / DpiScale;
                    double dispY = pointAbsolute.Y / DpiScale;
                    double dispWidth = dispWin.Width;
                    double dispHeight = dispWin.Height;
                    // Centres the popup horizontally over the control. With popup width 200 and
                    // control width 40, x = 800 - (100 - 20) = 720; y aligns the popup's top with
                    // the control's top.
                    double x =  dispX- (dispWin.Width / 2 - this.ActualWidth / 2);
                    double y =  dispY;
                    // Clamps both coordinates so the popup stays fully on the primary screen.
                    if (x < 0)
                        x = 0;
                    else if ((x + dispWidth) > screenWidth)
                        x = screenWidth - dispWidth;
                    if (y < 0)
                        y = 0;
                    else if ((y + dispHeight) > screenHeight)
                        y = screenHeight - dispHeight;
                    dispWin.Left = x;
                    dispWin.Top = y;
                    dispWin.Show();
                    dispWin.Activate();
                }
            }
            catch (Exception ex)
            {
                logger.Error("NetStatusControl_MouseEnter Error", ex);
            }
        }

        /// <summary>
        /// Paints four bars from NetStatusValue: 4 or more is all green, 3 is three yellow, 2 is
        /// two yellow, 1 is one red, and the rest are grey. A level at or below 0 greys every bar
        /// and shows gridBlock. It runs from the property callback, so on the UI thread.
        /// </summary>
        public void RefreshUI()
        {
            int level = NetStatusValue;
            if (level >= 4)
            {
                rect1.Fill = ClrGreen;
                rect2.Fill = ClrGreen;
                rect3.Fill = ClrGreen;
                rect4.Fill = ClrGreen;
            }
            else if (level == 3)
            {
                rect1.Fill = ClrYellow;
                rect2.Fill = ClrYellow;
                rect3.Fill = ClrYellow;
                rect4.Fill = ClrGray;
            }
            else if (level == 2)
            {
                rect1.Fill = ClrYellow;
                rect2.Fill = ClrYellow;
                rect3.Fill = ClrGray;
                rect4.Fill = ClrGray;
            }
            else if (level == 1)
            {
                rect1.Fill = ClrRed;
                rect2.Fill = ClrGray;
                rect3.Fill = ClrGray;
                rect4.Fill = ClrGray;
            }
            else if (level <= 0)
            {
                rect1.Fill = ClrGray;
                rect2.Fill = ClrGray;
                rect3.Fill = ClrGray;
                rect4.Fill = ClrGray;
            }

            if(level<=0)
                gridBlock.Visibility = Visibility.Visible;
            else
                gridBlock.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// 启动网络检测
        /// </summary>
        public bool StartNetCheck(string domain)
        {
            try
            {

                // An empty domain shows a message box owned by the hosting window and leaves any
                // running check untouched.
                if (string.IsNullOrEmpty(domain))
                {
                    EvnevexMessageBox.ShowOk("指定域名或IP为空，无法检测网络", Window.GetWindow(this));
                    return false;
                }

                // Restarting stops the previous worker first, which blocks the caller for one poll
                // interval.
                if (netThread != null)
                {
                    this.StopNetCheck();
                }

                this.CheckDomain = domain;
                //建立检测对象
                pingSender = new Ping();
                // Read-only counter for total processor time across all processors, read by
                // GetCpuPercent on the worker.
                cpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total", true);
                //重设丢包次数计算
                pingTotalCount = 0;
                pingFailCount = 0;
               
                // Cleared before the thread starts, or its while loop would exit at once.
                isStopCheck = false;
                netThread = new Thread(new ThreadStart(NetCheckTimerInvoker));
                // Runs as a background thread, so it does not keep the process alive at exit.
                netThread.IsBackground = true;
                netThread.Start();

                isCheckStart = true;
                return true;
            }
            catch (Exception ex)
            {
                // Any exception is logged and reported to the caller as false.
                logger.Error("StartNetCheck Error: " + ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Worker loop. It sleeps one interval, rechecks the stop flag, and samples only when
        /// netCheckWaitTime has passed since lastCheckTime. With the defaults that gives a sample
        /// about every 5 s plus the time the sampling itself takes.
        /// </summary>
        private void NetCheckTimerInvoker()
        {
            try
            {
                while (!isStopCheck)
                {
                    //netCheckSleepTime后开始轮询
                    System.Threading.Thread.Sleep(netCheckSleepTime);

                    //如果提前结束监测，则直接退出
                    if (isStopCheck)
                        return;

                    //如果距离上次触发事件已经超过5秒
                    if ((DateTime.Now - lastCheckTime).TotalMilliseconds >= netCheckWaitTime)
                    {
                        // Ping blocks this thread for up to its 2 s timeout. A value of -1 marks a
                        // failed reading for all three figures.
                        this.CurrPingRoundtripTime = Ping();
                        this.CurrCpuPercent = GetCpuPercent();
                        this.CurrMemoryPercent = GetMemoryPercent();

                        //更新UI
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            UpdateNetStatus(CurrPingRoundtripTime,CurrCpuPercent,CurrMemoryPercent);
                        }), null);

                        // A stop that arrived during sampling leaves the loop at once, without
                        // touching lastCheckTime.
                        if (isStopCheck)
                            return;
                        //间隔5秒后再次检测
                        lastCheckTime = DateTime.Now;
                    }
                }
            }
            catch (ThreadAbortException taex)
            {
                // Either kind of exception ends the worker and sets isStopCheck. Sampling does not
                // resume until StartNetCheck is called again.
                logger.Warn("NetCheck Thread ThreadAbortException:" + taex.Message, taex);
                isStopCheck = true;
            }
            catch (Exception ex)
            {
                logger.Error("NetCheck Thread Error:" + ex.Message, ex);
                isStopCheck = true;
            }
        }

        /// <summary>
        /// 停止网络检测
        /// </summary>
        public void StopNetCheck()
        {
            try
            {
                // Clearing isCheckStart at once stops hover from showing the popup.
                isCheckStart = false;
                isStopCheck = true;
                //首先进行状态重置
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    //status=-99的时候不检测有几条绿线，灰线，红线以及黑块等
                    NetStatusValue = -99;

                    // Setting -99 runs RefreshUI, which shows gridBlock for any level at or below
                    // 0. It is hidden again here, leaving plain grey bars.
                    gridBlock.Visibility = Visibility.Hidden;
                }), null);

                // Waits one poll interval on the calling thread so the worker can see isStopCheck
                // before the Ping and the counter are disposed.
                if (netThread != null)
                {
                    //等待netCheckSleepTime再释放资源
                    System.Threading.Thread.Sleep(netCheckSleepTime);
                    netThread = null;
                    pingSender.Dispose();
                    pingSender = null;
                    cpuCounter.Dispose();
                    cpuCounter = null;
                }
            }catch(Exception ex)
            {
                logger.Error("StopNetCheck Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 检查一次有效ping RoundtripTime时间
        /// </summary>
        /// <returns></returns>
        private long Ping()
        {
            // Returns the round-trip time in ms on success; every other outcome counts as a
            // failure and returns -1. Only the four exception types below are caught, and any
            // other propagates to NetCheckTimerInvoker and ends the worker.
            try
            {
                PingOptions pingOptions = new PingOptions();
                // Sets the IP don't-fragment flag on each echo request.
                pingOptions.DontFragment = true;
                // Counted before sending, so every attempt enters the loss rate whether or not it
                // succeeds.
                pingTotalCount++;
                //超时时间暂定2秒            
                int timeout = 2000;
                // Blocks for up to 2000 ms. A timeout or any other non-success status falls
                // through to the failure count without logging.
                var reply = pingSender.Send(CheckDomain, timeout,pingBuffer, pingOptions);
                if (reply.Status == IPStatus.Success)
                {
                    return reply.RoundtripTime;
                }
            }

            catch (ArgumentNullException nEx)
            {
                logger.Error("NetCheck Ping ArgumentNullException:" + nEx.Message + ", domain=" + CheckDomain, nEx);
            }
            catch (NotSupportedException nsEx)
            {
                logger.Error("NetCheck Ping NotSupportedException:" + nsEx.Message + ", domain=" + CheckDomain, nsEx);
            }
            catch (System.Net.NetworkInformation.PingException pEx)
            {
                logger.Error("NetCheck Ping PingException:" + pEx.Message + ", domain=" + CheckDomain, pEx);
            }
            catch (InvalidOperationException invEx)
            {
                logger.Error("NetCheck Ping InvalidOperationException:" + invEx.Message + ", domain=" + CheckDomain, invEx);
            }
            pingFailCount++;
            return -1;
        }

        /// <summary>
        /// 获取CPU使用情况
        /// </summary>
        /// <returns></returns>
        private double GetCpuPercent()
        {
            try
            {
                // Rate counter: the first NextValue after the counter is created usually reads 0.
                // Later calls give the average usage since the previous call, here about one
                // sample gap.
                float cpuPercent = cpuCounter.NextValue();
                return cpuPercent;
            }
            catch(Exception ex)
            {
                logger.Error("GetCpuPercent Error:" + ex.Message, ex);
                // -1 marks an unknown value, and the popup shows it as 未知.
                return -1;
            }
        }

        /// <summary>
        /// 获取内存占用百分比
        /// </summary>
        /// <returns></returns>
        private double GetMemoryPercent()
        {
            try
            {
                // Reads the first Win32_OperatingSystem row through WMI; both memory fields are in
                // kilobytes.
                using (var mos = new ManagementObjectSearcher("select * from Win32_OperatingSystem"))
                using (var moc = mos.Get())
                {
                    var memoryRt = moc.Cast<ManagementObject>().Select(mo => new { FreePhysicalMemory = Double.Parse(mo["FreePhysicalMemory"].ToString()), TotalVisibleMemorySize = Double.Parse(mo["TotalVisibleMemorySize"].ToString()) }).FirstOrDefault();
                    if (memoryRt != null)
                    {
                        // Used share of visible memory. Total 16,000,000 and free 4,000,000 give
                        // (16,000,000 - 4,000,000) / 16,000,000 * 100 = 75.
                        double memoryPType = (memoryRt.TotalVisibleMemorySize - memoryRt.FreePhysicalMemory) / memoryRt.TotalVisibleMemorySize * 100;
                        return memoryPType;
                    }
                    // No row yields -1, the same as an error.
                    return -1;
                }
            }
            catch (Exception ex)
            {
                logger.Error("GetMemoryPercent Error:" + ex.Message, ex);
                return -1;
            }
        }

        /// <summary>
        /// Maps a round-trip time to a level: below 0 (failed ping) is 0, up to 100 ms is 4, up to
        /// 200 ms is 3, up to 300 ms is 2, and above 300 ms is 1. For example, 250 ms gives 2. It
        /// runs on the UI thread through the dispatcher.
        /// </summary>
        private void UpdateNetStatus(long pingTime,double cpu,double memory)
        {
            try
            {
                // level stays 0 when the ping failed, and that is what listeners receive.
                int level = 0;
                if (pingTime < 0)
                    NetStatusValue = 0;
                else if (pingTime <= PING_TIME_LEVEL_4)
                {
                    NetStatusValue = 4;
                    level = 4;
                }
                else if (pingTime > PING_TIME_LEVEL_4 && pingTime <= PING_TIME_LEVEL_3)
                {
                    NetStatusValue = 3;
                    level = 3;
                }
                else if (pingTime > PING_TIME_LEVEL_3 && pingTime <= PING_TIME_LEVEL_2)
                {
                    NetStatusValue = 2;
                    level = 2;
                }
                else if (pingTime > PING_TIME_LEVEL_2)
                {
                    NetStatusValue = 1;
                    level = 1;
                }
                else
                {
                    NetStatusValue = 1;
                    level = 1;
                }

                // Listeners such as the popup get the raw ping, CPU and memory readings plus the
                // level. Setting NetStatusValue above has already repainted the bars if the value
                // changed.
                OnNetStatusChanged?.Invoke(pingTime, level, cpu, memory);

            }catch (Exception ex)
            {
                logger.Error("UpdateNetStatus Error:" + ex.Message, ex);
            }
        }
    }
}
