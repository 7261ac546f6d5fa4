/*
 * WPF user control that plays a slide file through its pptHost, a PPTHwndHost, and turns the
 * host's callbacks into bubbling routed events. End becomes PPTEnd, Change becomes PPTChange with
 * the slide id, and a blocked viewer becomes PPTViewKilled once its process is killed. Public
 * methods forward play, focus, page and pause commands to the host, with isPause keeping pause and
 * continue from toggling twice. The blocking callback arrives on a background thread, so that
 * routed event goes through the application dispatcher.
 */
using System;
using System.Windows;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;


namespace ElreVio
{
    /// <summary>
    /// 一个PPT播放控件，需要提供.pptx或者.ppt文件的路径
    /// </summary>
    public partial class PPTview : System.Windows.Controls.UserControl
    {

        /// <summary>
        /// Registered once per type with bubbling, so handlers on ancestor elements also receive
        /// the event; the accessors below only add and remove handlers for these ids.
        /// </summary>
        public static readonly System.Windows.RoutedEvent PPTEndRoutedEvent = EventManager.RegisterRoutedEvent("PPTEnd",
            RoutingStrategy.Bubble, typeof(EventHandler<RoutedEventArgs>), typeof(PPTview));

        public event RoutedEventHandler PPTEnd
        {
            add { this.AddHandler(PPTEndRoutedEvent, value); }
            remove { this.RemoveHandler(PPTEndRoutedEvent, value); }
        }

        public static readonly System.Windows.RoutedEvent PPTChangeRoutedEvent = EventManager.RegisterRoutedEvent("PPTChange",
            RoutingStrategy.Bubble, typeof(EventHandler<ChangeEventArgs>), typeof(PPTview));

        public static readonly System.Windows.RoutedEvent PPTViewKilledRoutedEvent = EventManager.RegisterRoutedEvent("PPTViewKilled",
            RoutingStrategy.Bubble, typeof(EventHandler<RoutedEventArgs>), typeof(PPTview));

        public event RoutedEventHandler PPTChange
        {
            add { this.AddHandler(PPTChangeRoutedEvent, value); }
            remove { this.RemoveHandler(PPTChangeRoutedEvent, value); }
        }

        public event RoutedEventHandler PPTViewKilled
        {
            add { this.AddHandler(PPTViewKilledRoutedEvent, value); }
            remove { this.RemoveHandler(PPTViewKilledRoutedEvent, value); }
        }

        private log4net.ILog logger = log4net.LogManager.GetLogger("PPTview");

        /// <summary>
        /// Trim throws on a null path, so a path is needed here even though FilePath can be set
        /// later. The host callbacks are wired once for the life of the control.
        /// </summary>
        public PPTview(string filePath)
        {
            InitializeComponent();

            _filePath = filePath.Trim();

            this.pptHost.End += new PPTHwndHost.TEnd(PPT_End);
            this.pptHost.Change += new PPTHwndHost.TChange(pptHost_Change);

            pptHost.OnPptViewerBlocking += new PPTHwndHost.OnPptViewBlockingHandler(PptHost_OnPptViewerBlocking);
        }

        private string _filePath;
        /// <summary>
        /// 打开的PPT文件的绝对路径
        /// </summary>
        public string FilePath
        {
            get { return _filePath; }
            set { _filePath = value; }
        }

        /// <summary>
        /// Called from the host's WndProc, so RaiseEvent runs on the UI thread.
        /// </summary>
        private void PPT_End()
        {
            var arg = new RoutedEventArgs(PPTEndRoutedEvent, this);
            this.RaiseEvent(arg);
        }

        private void pptHost_Change(IntPtr id)
        {
            var arg = new ChangeEventArgs(PPTChangeRoutedEvent, this) { pageid = id };
            this.RaiseEvent(arg);
        }


        /// <summary>
        /// 当PPTView卡住后，调用pptHost内部方法，强制杀死卡住的PPTView程序
        /// </summary>
        /// <param name="pptHwndHost"></param>
        private void PptHost_OnPptViewerBlocking(PPTHwndHost pptHwndHost)
        {
            // Runs on the host's monitor thread: kill the viewer, wait 500 ms, then queue
            // PPTViewKilled on the application dispatcher at ApplicationIdle, because RaiseEvent
            // must run on the UI thread. A failed kill is logged, and the event is still raised.
            if(pptHost != null)
            {
                // kill
                logger.Debug("PptHost_OnPptViewerBlocking：kill pptviewer进程...");
                try
                {
                    this.pptHost.KillPptViewerProcess();
                }
                catch(Exception ex)
                {
                    logger.Error("KillPptViewerProcess发生错误："+ex.Message,ex);
                }
                logger.Debug("PptHost_OnPptViewerBlocking: kill process结束");
                // 稍等一会儿
                Thread.Sleep(500);

                //kill后，通知事件处理程序重新启动PPTView播放
                logger.Debug("PptHost_OnPptViewerBlocking: 准备RoutedEvent");
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    var arg = new RoutedEventArgs(PPTViewKilledRoutedEvent, this);
                    this.RaiseEvent(arg);
                }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);

            }
        }


        /// <summary>
        /// 关闭ppt
        /// </summary>
        public void PPTClose()
        {
            // Detaches End and Change before requesting the close, so the viewer's close message
            // raises no PPTEnd; OnPptViewerBlocking stays attached.
            if (pptHost != null)
            {
                this.pptHost.End -= new PPTHwndHost.TEnd(PPT_End);
                this.pptHost.Change -= new PPTHwndHost.TChange(pptHost_Change);
                this.pptHost.ClosePptHwnd();
            }

        }

        // 播放ppt
        public void PPTPlay()
        {
            // An empty path only logs an error. Otherwise, the current viewer gets a posted close
            // request before PlayPptFile runs; PlayPptFile starts nothing while the old viewer
            // window still exists.
            if (!string.IsNullOrEmpty(FilePath))
            {
                this.pptHost?.ClosePptHwnd();
                this.pptHost.PlayPptFile(FilePath, 0);
                isPause = false;
            }
            else
            {
                logger.Error("打开ppt的地址为空");
            }
        }

        // ppt窗口获取焦点
        public void PPTFocus()
        {
            this.pptHost.SetPptFocuse();
        }

        // 下一页
        public void PPTNext()
        {
            this.pptHost.Next();
        }

        // 上一页
        public void PPTPrevious()
        {
            this.pptHost.Previous();
        }

        /// <summary>
        /// Pause and ContinuePlay send the same toggle, and this flag stops repeated calls from
        /// sending it again; PPTPlay resets it to false.
        /// </summary>
        bool isPause = false;

        /// <summary>
        /// 暂停
        /// </summary>
        public void Pause()
        {
            if (isPause == false)
            {
                this.pptHost.ToggleStop();
                isPause = true;
            }

        }

        /// <summary>
        /// 继续
        /// </summary>
        public void ContinuePlay()
        {
            if (isPause)
            {
                this.pptHost.ToggleStop();
                isPause = false;
            }

        }

        // 测试代码，在线程中强制杀死pptviewer进程，然后通知放映已被终止
        private void BtnTest_Click(object sender, RoutedEventArgs e)
        {
            // Kills the viewer on a thread-pool thread, then raises PPTViewKilled through this
            // control's dispatcher.
            try
            {
                Task.Run(() =>
                {
                    this.pptHost.KillPptViewerProcess();
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        var arg = new RoutedEventArgs(PPTViewKilledRoutedEvent, this);
                        this.RaiseEvent(arg);
                    }));
                });
            }
            catch (Exception)
            {
                
            }
        }
    }
}
