/*
 * Runs as the tray-resident launcher for a live-class assistant. On load it records its own window
 * handle, prepares the video folders, and runs startup checks on a background task. Depending on
 * liveType and the update state, it then installs an update, starts a local WebSocket server, or
 * launches the teacher executable. Start requests arrive by command-line arguments, WebSocket
 * messages and WM_COPYDATA window messages, and they end in CreateBjyMainWindow or StartupDsyLive.
 * State is shared through static App fields, the static MainWindow and WebSocket, and flags that
 * keep the tray menu text in step with the windows. A downloaded update package is cached in a
 * temp folder named by its MD5, which is stored in config as CachMd5.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Net.NetworkInformation;
using IxvoRix.Helper;
using IxvoRix.HelpWindows;
using log4net;
using WebSocketSharp.Server;
using Forms = System.Windows.Forms;
using IxvoRix.EvnevexMessageBoxStyle;
using System.Xml.Linq;
using System.Net.Security;
using System.Threading;
using IxvoRix.BWebSocket.Behavior;
using IxvoRix.BWebSocket;
using WebSocketSharp;
using IxvoRix.Properties;
using System.Windows.Input;
using jaltatro.Common;
using System.Security.Cryptography;


namespace IxvoRix
{
    /// <summary>
    /// LauncherWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LauncherWindow : Window
    {
        /// <summary>
        /// Shared server instance. InitialWebSocket creates it, CloseAllService stops it and sets
        /// it to null, and the xsjylive start path checks it for null so that a second server is
        /// not started.
        /// </summary>
        public static WebSocketServer WebSocket;

        /// <summary>
        /// Alias of WebSocket, set in InitialLauWebSocket; the "/" service is registered on that
        /// same server object.
        /// </summary>
        private WebSocketServer websocketLau;
        /// <summary>
        /// First port tried. Each failed start in InitialWebSocket adds 2, so the attempts are
        /// 20460, 20462 and so on up to 20470, six in all. Whatever value succeeded stays in this
        /// static field.
        /// </summary>
        public static int WS_PORT= 20460;
        /// <summary>
        /// Static so the WebSocket handler, the window-message hook and the tray handlers all see
        /// the same class window. MainWindow_Closed resets it to null, and a non-null value is what
        /// makes new start requests get refused with a warning.
        /// </summary>
        public static MainWindow MainWindow = null;
        public HelpWindows.TimeWindow timeWindow;
        public static IntPtr RecordWindowHandle = IntPtr.Zero;
        public static IntPtr LivingWindowHandle = IntPtr.Zero;

        /// <summary>
        /// Set in LauncherWindow_Loaded and written to App.WINDOWHANDLE_PATH. It is also passed to
        /// the teacher executable as its second argument so that process can send WM_COPYDATA
        /// messages back here.
        /// </summary>
        public static IntPtr LauncherWindowHandle = IntPtr.Zero;

        /// <summary>
        /// Toggled by TimeWindow_OnShowChange whenever the recording timer window is shown or
        /// hidden.
        /// </summary>
        private bool isRecShow = false;
        /// <summary>
        /// True between the record "start" and "end" events; MenuExit_Click refuses to quit while
        /// it is set.
        /// </summary>
        private bool isRecodering = false;
        /// <summary>
        /// Mirrors whether the video list window rw is visible, so the MenuVideo text and the
        /// left-click toggle stay in agreement.
        /// </summary>
        private bool isVideoShow = false;
        /// <summary>
        /// Tracks whether the push-stream settings are shown; MenuSetRtmp_Click flips it and
        /// MainWindow_OnRtmpChange resets it.
        /// </summary>
        private bool isRtmpShow = false;

        /// <summary>
        /// Set before every deliberate shutdown. NotifyIcon_Click ignores clicks once it is set,
        /// and UpBjyVideo exits the process after saving the last recording when it is true.
        /// </summary>
        private bool isRealClose = false;
        /// <summary>
        /// Set when the user confirms closing during an update download; the DownLoadFile read loop
        /// checks it after each chunk and stops.
        /// </summary>
        private bool isBreak = false;

        /// <summary>
        /// The launched teacher process; JaltatroProcess_Exited clears it when the process ends.
        /// </summary>
        private Process jaltatroProcess;
        /// <summary>
        /// Window handle reported by the teacher process through a "handle:" message.
        /// IsDsyLiveWindowClosed tests it, and SendMessage targets it.
        /// </summary>
        private IntPtr jaltatroWinHandle = IntPtr.Zero;
        /// <summary>
        /// Reset when a "startrecord" message arrives; CreateVideoInfo4JaltaTro measures the
        /// recording length from this moment.
        /// </summary>
        private DateTime evnevexStartRecordTime = DateTime.Now;

        /// <summary>
        /// Every session object created by the "/" service is appended here under wslocker, and
        /// SendWsMessage broadcasts to each entry.
        /// </summary>
        private readonly List<AssistantWsBehavior> lstWsBehaviorLau = new List<AssistantWsBehavior>();

        private Object wslocker = new Object();

        /// <summary>
        /// Collects the problems found by DoCheck, which numbers them into the message shown to the
        /// user.
        /// </summary>
        private List<string> lstErrMsg;

        private readonly ILog logger = LogManager.GetLogger("LauncherWindow");

        /// <summary>
        /// Application folder; CheckDllFile looks for its required DLL here.
        /// </summary>
        private string rootDir = AppDomain.CurrentDomain.BaseDirectory;
        private string RecoderAssistExe = "RecoderAssist.exe";
        private string RecoderAssistProcessName = "RecoderAssist";

        /// <summary>
        /// Created along with the launcher and shown in LauncherWindow_Loaded. Its basevideolist is
        /// the in-memory video list that is persisted to App.BASE_VIDEO_INFO_PATH.
        /// </summary>
        public ReUploadVideoWindow rw = new ReUploadVideoWindow();
        
        public Forms.ToolStripMenuItem MenuRec;
        public Forms.ToolStripMenuItem MenuSetRtmp;
        public Forms.ToolStripMenuItem MenuVideo;
        public Forms.ToolStripMenuItem MenuAbout;
        public Forms.ToolStripMenuItem MenuExit;

        public Forms.NotifyIcon notifyIcon;

        public Forms.ContextMenuStrip menu = new Forms.ContextMenuStrip();

        /// <summary>
        /// Wraps a nullable bool so UpdateClass can carry a dialog outcome; it starts as false.
        /// </summary>
        public class DialogResult
        {

            public Nullable<bool> result = false;
        }

        /// <summary>
        /// Carries what StartUpdate decided: type is "check" when a minimum version is required and
        /// "prompt" when a download is needed. It also holds the package URL and folder that
        /// Button_Click passes to DownLoadFile.
        /// </summary>
        public class UpdateClass
        {
            public string type { get; set; }//check 说明已经要检查新的版本，prompt直接升级


            public UpdateInfo updateInfo { get; set; }
            public DialogResult bRes { get; set; } = new DialogResult();

            public string updateurl { get; set; }
            public string updateFileDir { get; set; }
        }


        public UpdateClass update = new UpdateClass();



        #region 异步检查并更新列表

        public int VerType { get; set; }


        /// <summary>
        /// Folder holding the cached or downloaded package. It is set by CheckUpdateStatus,
        /// LocalUpdateCheck and StartUpdate, and Button_Click_2 hands it to StartUpdateProcess.
        /// </summary>
        public string updateFileDir { get; set; }=string.Empty;
        /// <summary>
        /// Filled from the cached updateInfo.data or from the remote XML. CheckJSVersion skips its
        /// download whenever this is still null.
        /// </summary>
        public UpdateInfo updateInfo { get; set; }
        /// <summary>
        /// True while DoCheck runs its environment checks. LauncherWindow_Closing closes straight
        /// away in that phase instead of asking about a download.
        /// </summary>
        public bool CheckStatus { get; set; }

        /// <summary>
        /// Set to true by Button_Click when the package download starts and to false when it
        /// completes. Closing and MenuExit_Click use it to decide whether to ask before quitting.
        /// </summary>
        public bool UploadStatus { get; set; }

        /// <summary>
        /// Set after the updater process has started, so that the deferred update task in DoCheck
        /// skips its own check.
        /// </summary>
        public bool UpdateFinished { get; set; } = false;

        public bool IsCancel { get; set; } = false;

        /// <summary>
        /// Records whether MenuSetRtmp is already in the tray menu, so InitNotifytionIcon and
        /// CreateBjyMainWindow add it only once.
        /// </summary>
        public bool rtmpIsAdd { get; set; } = false;


        #endregion

        public LauncherWindow()
        {
            // Closing and Loaded are hooked before anything else. The tray icon is built before
            // rw's event is wired, because Rw_OnShowMenuVideoStatusChange writes to MenuVideo.
            InitializeComponent();
            Closing += LauncherWindow_Closing;
            Loaded += LauncherWindow_Loaded;
            System.Windows.Application.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;
            InitNotifytionIcon();
            rw.OnShowMenuVideoStatusChange += Rw_OnShowMenuVideoStatusChange;
            App.LauncherWindow = this;

            // The certificate callback is process-wide, so it governs every HttpWebRequest and
            // WebClient call. It is installed only when the base URL uses https.
            if (App.BASE_URL.StartsWith("https://"))
            {
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
            }
        }


        /// <summary>
        ///     采用调用非托管API：SHOpenFolderAndSelectItems来实现资源管理器定位文件功能
        /// </summary>
        /// <param name="pidlList"></param>
        [DllImport("shell32.dll", ExactSpelling = true)]
        private static extern void ILFree(IntPtr pidlList);

        /// <summary>
        /// Returns a PIDL for a path, or IntPtr.Zero on failure. The PIDL must be released with
        /// ILFree, and ExplorerFile pairs the two in try/finally.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        private static extern IntPtr ILCreateFromPathW(string pszPath);

        /// <summary>
        /// Opens Explorer on the folder of the given PIDL and selects the item. It returns an
        /// HRESULT, which ExplorerFile turns into an exception.
        /// </summary>
        [DllImport("shell32.dll", ExactSpelling = true)]
        private static extern int SHOpenFolderAndSelectItems(IntPtr pidlList, uint cild, IntPtr children, uint dwFlags);


        /// <summary>
        /// Builds the tray icon and its context menu. MenuSetRtmp is added here only when an RTMP
        /// address is configured and the class is of the city type. When it is added it becomes the
        /// first item, and CreateBjyMainWindow may add it later otherwise.
        /// </summary>
        private void InitNotifytionIcon()
        {

            notifyIcon = new Forms.NotifyIcon();
            notifyIcon.BalloonTipText = "直播助手";
            notifyIcon.Text = "直播助手";
            notifyIcon.Icon = Properties.Resources.play_logo;
            notifyIcon.Visible = true;
            notifyIcon.Click += NotifyIcon_Click;


            MenuRec = new Forms.ToolStripMenuItem() { Text = "显示录播窗口" };
            MenuRec.Click += MenuRec_Click;

            MenuSetRtmp = new Forms.ToolStripMenuItem() { Text = "显示推流设置" };
            MenuSetRtmp.Click += MenuSetRtmp_Click;

            // The same three-part test appears in CreateBjyMainWindow: a non-empty liveRtmp that
            // does not begin with "undefined", and isFamous equal to LIVE_TYPE_CITY.
            if (!string.IsNullOrEmpty(App.liveRtmp) && !App.liveRtmp.StartsWith("undefined") && App.isFamous == App.LIVE_TYPE_CITY)
            {
                menu.Items.Add(MenuSetRtmp);
                MenuSetRtmp.Enabled = false;
                rtmpIsAdd = true;
            }


            MenuVideo = new Forms.ToolStripMenuItem() { Text = "显示录播视频列表" };
            MenuVideo.Click += MenuVideo_Click;

            MenuAbout = new Forms.ToolStripMenuItem() { Text = "关于" };
            MenuAbout.Click += MenuAbout_Click;

            MenuExit = new Forms.ToolStripMenuItem() { Text = "退出" };
            MenuExit.Click += MenuExit_Click;

            menu.Items.Add(MenuRec);
            menu.Items.Add(MenuVideo);
            menu.Items.Add(MenuAbout);
            menu.Items.Add(MenuExit);



            // Stays disabled until MainWindow_OnRecordChange receives "start". NotifyIcon_Click
            // uses this Enabled state to decide what a left click toggles.
            MenuRec.Enabled = false;


            notifyIcon.ContextMenuStrip = menu;


        }

        /// <summary>
        /// Marks every UI-thread exception as handled, so it is logged and the application keeps
        /// running. Exceptions thrown on background tasks do not pass through this handler.
        /// </summary>
        private void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // 记录异常信息
            logger.Error("未处理异常", e.Exception);

            // 标记异常已经被处理，防止程序崩溃
            e.Handled = true;

        }

        private void LauncherWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The HWND exists only once the window source is created, which is why this is read in
            // Loaded and not in the constructor.
            LauncherWindowHandle = new WindowInteropHelper(this).Handle;
            logger.Info("LauncherWindow_Loaded:LauncherWindowHandle" + LauncherWindowHandle);
            // The handle is written as a decimal number before the try block, so a failure to
            // write the file is not caught by the catch below.
            File.WriteAllText(App.WINDOWHANDLE_PATH, LauncherWindowHandle.ToInt64().ToString());

            try
            {
                lstErrMsg = new List<string>();

                // Folders are prepared before rw is shown and before DoCheck, because
                // SetSaveVideoPath sets App.BASE_WEBVIDEO_PATH, which later recordings use.
                InitDirectory();
                rw.Show();

                HelpWindows.MediaHelpWindow h = new HelpWindows.MediaHelpWindow();
                h.ShowWindow();

                CommandLineArgsHelper.ParseCommandLineArgs();
                // DoCheck returns at once and runs the checks on a background task; the balloon
                // tip below appears while those checks are still running.
                DoCheck();
                notifyIcon.ShowBalloonTip(1000, "温馨提示", "直播助手正在启动...", Forms.ToolTipIcon.None);

            }
            catch (Exception ex)
            {
                logger.Error("检查器发生未知错误：" + ex.Message, ex);
                UpdateMessageFailed(txtMessage, "检查器发生未知错误：" + ex.Message);
                YesNoBtn.Visibility = Visibility.Visible;
            }

        }


        /// <summary>
        /// Launches the teacher executable through the dispatcher queue. It refuses when a BridaLix
        /// process already exists and then only brings that process's window forward. Only the
        /// teacher and assistant roles may launch it; any other role, or a missing executable, ends
        /// the whole process through DoExit.
        /// </summary>
        private void StartupDsyLive(string wndMsg = null)
        {
            logger.Info("StartupDsyLive: wndMsg=" + wndMsg);

            Application.Current.Dispatcher.BeginInvoke(new Action(
                () =>
                {
                    try
                    {
                        // 目前独树云直播，只能同时启动1个
                        Process[] processExist = CommonHelper.IsExeExistByName("BridaLix");
                        // IsExeExistByName returns null when nothing matches, so both null and an
                        // empty array mean that no process is running.
                        if (processExist != null && processExist.Length > 0)
                        {
                            MessageBox.Show("独树云直播教师端已启动，请勿重复启动！");

                            if (!IsDsyLiveWindowClosed())
                            {
                                SendMessage(jaltatroWinHandle, WndMsgHead + "showactived");
                            }
                            else
                            {
                                logger.Error("有进程，但是jaltatroWinHandle is not window");
                            }

                            return;
                        }
                        else
                        {
                            try
                            {
                                string param = null;
                                if (string.IsNullOrEmpty(wndMsg))
                                {
                                    // With no message, the launcher's own first command-line
                                    // argument is forwarded. If that argument is absent, the
                                    // indexing throws and the inner catch logs the error.
                                    param = Environment.GetCommandLineArgs()[1];
                                }
                                else
                                {
                                    CommandLineArgsHelper.ParseStartupArgs(wndMsg);
                                    // App.startpreffixe is put in front of the message before it
                                    // is passed on, after ParseStartupArgs has updated the App
                                    // fields from the message.
                                    param = App.startpreffixe + wndMsg;
                                }

                                if (App.userRole == Const.USER_ROLE_TEACHER || App.userRole == Const.USER_ROLE_ASSISTANT)
                                {
                                    // 教师身份进入直播间
                                    string teacherExePath = AppDomain.CurrentDomain.BaseDirectory + @"jaltatro\BridaLix.exe";
                                    if (!File.Exists(teacherExePath))
                                    {
                                        MessageBox.Show("独树云直播程序已损坏或丢失，请重新安装后再试");
                                        DoExit();
                                        return;
                                    }

                                    ProcessStartInfo info = new ProcessStartInfo(teacherExePath);
                                    // Builds two quoted arguments: the parameter run through
                                    // EscapeArgument, and this window's handle cast to Int32. For
                                    // example, a handle of 0x1A2B becomes the text 6699.
                                    info.Arguments = string.Format("\"{0}\" \"{1}\"", EscapeArgument(param), ((Int32)LauncherWindowHandle).ToString());
                                    info.WindowStyle = ProcessWindowStyle.Normal;
                                    info.UseShellExecute = false;
                                    jaltatroProcess = new Process();
                                    jaltatroProcess.StartInfo = info;
                                    // Exited is raised only with EnableRaisingEvents set; its
                                    // handler clears jaltatroProcess.
                                    jaltatroProcess.EnableRaisingEvents = true;
                                    jaltatroProcess.Exited += JaltatroProcess_Exited;
                                    jaltatroProcess.Start();
                                }
                                else
                                {
                                    // 非教师身份进入直播间
                                    MessageBox.Show("请使用教师身份进入直播间！");
                                    DoExit();
                                }
                            }
                            catch (Exception e)
                            {
                                logger.Error("启动示例直播错误：" + e.Message, e);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Error("启动独树云直播失败：" + ex.Message, ex);
                    }
                }));
        }

        private void JaltatroProcess_Exited(object sender, EventArgs e)
        {
            logger.Info("独树云直播程序已退出");

            jaltatroProcess = null;
        }

        /// <summary>
        /// Quitting is refused while answering, pushing a stream, or recording. Otherwise it counts
        /// the "collect" entries and asks first. A "No" leaves everything as is. For example, two
        /// collect entries, a "Yes", and nothing uploading leave reslist null, so the method closes
        /// through Close or DoExit depending on UploadStatus.
        /// </summary>
        private void MenuExit_Click(object sender, EventArgs e)
        {
            logger.Info("MenuExit_Click:");
            string reslist = null;
            if (MainWindow != null && MainWindow.IsAnswer)
            {
                MessageBox.Show("请先结束答疑并下课结束录制视频后再退出！", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            if (MainWindow != null && MainWindow.IsLiveRtmp)
            {
                MessageBox.Show("正在推流中，请先下课结束录制视频后再退出！", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            if (isRecodering)
            {
                MessageBox.Show("正在录制视频，请在下课之后退出！", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            else
            {
                // "collect" is the FileType that CreateVideoInfo4JaltaTro gives new recordings, so
                // this counts videos that are still being gathered.
                int collectCount = rw.basevideolist.Videolist
                 .Where(v => v.FileType == "collect")
                 .Count();
                logger.Info($"点击通知栏菜单退出， IsRecodering={isRecodering}， collectCount={collectCount}");
                if (collectCount > 0)
                {
                    if (MessageBox.Show("视频正在收集中，为防止视频损坏，请在收集完之后再关闭！是否强制退出可能会导致视频损坏？",
                             "提示", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                    {
                        int uploadingCount = rw.basevideolist.Videolist
                            .Where(v => v.IsUploading)
                            .Count();
                        logger.Info($"点击通知栏菜单退出， IsRecodering={isRecodering}， uploadingCount={uploadingCount}");
                        if (uploadingCount > 0)
                        {
                            reslist = "有视频正在上传中，退出将会停止上传，确定退出吗?";
                        }

                        if (!string.IsNullOrEmpty(reslist))
                        {
                            if (MessageBox.Show(reslist, "提示", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                            {
                                isRealClose = true;
                                if (uploadingCount > 0)
                                {
                                    // Before exiting, each entry returned by rw.NoUploadFileList
                                    // has its upload stopped on rw's dispatcher.
                                    var uploadings = rw.NoUploadFileList();
                                    foreach (VideoInfoEntity v in uploadings)
                                    {
                                        v.StopUpload(rw.Dispatcher);
                                    }
                                }
                                Close();
                                // Environment.Exit ends the process even if the Close call above
                                // was cancelled by LauncherWindow_Closing.
                                Environment.Exit(0);

                                return;
                            }
                        }
                        else
                        {
                            // UploadStatus true means an update download is running. In that case
                            // Close is used so LauncherWindow_Closing can ask about stopping it;
                            // otherwise DoExit tears everything down.
                            if (this.UploadStatus)
                            {
                                this.Close();
                            }
                            else
                            {
                                DoExit();
                            }

                            return;
                        }
                    }
                }
                else
                {
                    int uploadingCount = rw.basevideolist.Videolist
                            .Where(v => v.IsUploading)
                            .Count();
                    logger.Info($"点击通知栏菜单退出， IsRecodering={isRecodering}， uploadingCount={uploadingCount}");
                    if (uploadingCount > 0)
                    {
                        reslist = "有视频正在上传中，退出将会停止上传，确定退出吗?";
                    }

                    if (!string.IsNullOrEmpty(reslist))
                    {
                        if (MessageBox.Show(reslist, "提示", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                        {
                            isRealClose = true;
                            if (uploadingCount > 0)
                            {
                                var uploadings = rw.NoUploadFileList();
                                foreach (VideoInfoEntity v in uploadings)
                                {
                                    v.StopUpload(rw.Dispatcher);
                                }
                            }
                            Close();
                            Environment.Exit(0);
                            return;
                        }
                    }
                    else
                    {
                        if (this.UploadStatus)
                        {
                            this.Close();
                        }
                        else
                        {
                            DoExit();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// isRealClose is set first so the other handlers see a deliberate shutdown. The class
        /// window and video list are closed through RealClose, and the tray icon is disposed.
        /// Environment.Exit runs after the try/catch, so the process ends even if any step throws.
        /// </summary>
        private void DoExit()
        {
            try
            {
                isRealClose = true;

                if (MainWindow != null)
                {
                    MainWindow.RealClose();
                }

                if (rw != null)
                {
                    rw.RealClose();
                }

                Close();

                notifyIcon.Dispose();
            }
            catch (Exception e)
            {
                logger.Error("退出程序异常", e);
            }

            Environment.Exit(0);
        }

        /// <summary>
        /// Reacts to left clicks only. When recording is active, meaning MenuRec is enabled, the
        /// click toggles the timer window; otherwise it toggles the video list. The About window
        /// opens only when rw is null.
        /// </summary>
        private void NotifyIcon_Click(object sender, EventArgs e)
        {
            logger.Info("NotifyIcon_Click:");
            try
            {
                if (e is Forms.MouseEventArgs && (e as Forms.MouseEventArgs).Button == Forms.MouseButtons.Left)
                {
                    if (isRealClose)
                    {
                        return;
                    }
                    if (MenuRec.Enabled)
                    {
                        ShowOrHideRecWindow();

                    }
                    else if (rw != null)
                    {
                        if (isVideoShow)
                        {
                            rw.HiddenWindow();
                            MenuVideo.Text = "显示录播视频列表";
                            isVideoShow = false;
                        }
                        else
                        {
                            rw.ShowWindow();
                            MenuVideo.Text = "隐藏录播视频列表";
                            isVideoShow = true;
                        }
                    }
                    else
                    {
                        this.ShowAboutWin();
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("点击通知栏图标异常", ex);
            }

        }

        private void MenuAbout_Click(object sender, EventArgs e)
        {
            logger.Info("MenuAbout_Click" );
            ShowAboutWin();
        }

        private void ShowAboutWin()
        {
            string ver = ConfigurationManager.AppSettings["showversion"];
            if (string.IsNullOrEmpty(ver))
            {
                ver = "0.0.0.0";
            }
            MenuAboutWindow about = new MenuAboutWindow("软件名称：直播助手\n\n当前版本：" + ver + "\n\nCopyright © " + DateTime.Now.Year + " 示例科技公司");
            about.Show();
        }

        private void MenuVideo_Click(object sender, EventArgs e)
        {
            logger.Info("MenuVideo_Click");
            if (isVideoShow)
            {
                this.rw.HiddenWindow();
                MenuVideo.Text = "显示录播视频列表";
                isVideoShow = false;
            }
            else
            {
                this.rw.ShowWindow();
                MenuVideo.Text = "隐藏录播视频列表";
                isVideoShow = true;
            }
        }

        /// <summary>
        /// Relies on MainWindow being set. The item is only enabled after MainWindow_OnRtmpChange
        /// receives "start" from a live MainWindow.
        /// </summary>
        private void MenuSetRtmp_Click(object sender, EventArgs e)
        {
            logger.Info("MenuSetMic_Click");
            if (isRtmpShow)
            {
                MainWindow.ShowOrHiddenRtmpWindow(false);
                MenuSetRtmp.Text = "显示推流设置";
                isRtmpShow = false;
            }
            else
            {
                MainWindow.ShowOrHiddenRtmpWindow(true);
                MenuSetRtmp.Text = "隐藏推流设置";
                isRtmpShow = true;
            }
        }

       
        /// <summary>
        /// Decides by timeWindow.IsHidden and not by a flag. timeWindow is created in
        /// MainWindow_OnRecordChange, the same handler that enables MenuRec, which is the condition
        /// under which NotifyIcon_Click calls this.
        /// </summary>
        private void ShowOrHideRecWindow()
        {
            logger.Info("ShowOrHideRecWindow" );
            if (this.timeWindow.IsHidden)
            {
                this.timeWindow.ShowWindow();
                MenuRec.Text = "隐藏录播窗口";

            }
            else
            {
                this.timeWindow.HiddenWindow();
                MenuRec.Text = "显示录播窗口";
            }
        }

        /// <summary>
        /// Same toggle as ShowOrHideRecWindow, reached from the tray menu item, which is only
        /// clickable once recording has enabled it.
        /// </summary>
        private void MenuRec_Click(object sender, EventArgs e)
        {
            logger.Info("MenuRec_Click" );
            if (this.timeWindow.IsHidden)
            {
                this.timeWindow.ShowWindow();
                MenuRec.Text = "隐藏录播窗口";

            }
            else
            {
                this.timeWindow.HiddenWindow();
                MenuRec.Text = "显示录播窗口";
            }
        }

        /// <summary>
        /// During the check phase the window closes directly. After that, an active download
        /// triggers a question. "No" cancels the close. "Yes" sets isBreak so the DownLoadFile loop
        /// stops. In every path that lets the close go on, the tray icon is disposed and rw is
        /// really closed.
        /// </summary>
        private void LauncherWindow_Closing(object sender, CancelEventArgs e)
        {
            logger.Info("LauncherWindow_Closing" );
            if (!CheckStatus)
            {
                if (UploadStatus)
                {

                    if (MessageBox.Show("正在更新下载中是否退出？", "提示", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        isBreak = true;
                        notifyIcon.Dispose();
                        if (rw != null)
                            rw.RealClose();
                    }
                    else
                    {
                        e.Cancel = true;
                        return;
                    }
                }
                else
                {
                    notifyIcon.Dispose();
                    if (rw != null)
                        rw.RealClose();
                }
            }
            else
            {
                notifyIcon.Dispose();
                if (rw != null)
                    rw.RealClose();
            }
        }


        /// <summary>
        /// Only the hide notification is handled; it re-enables MenuVideo and resets its text and
        /// flag so the next click shows the list again.
        /// </summary>
        private void Rw_OnShowMenuVideoStatusChange(OnShowMenuVideoStatusChangeEventArgs args)
        {
            if (!args.ShowMenuVideo)//处理隐藏 菜单中视频列表按钮状态
            {
                MenuVideo.Enabled = true;
                MenuVideo.Text = "显示录播视频列表";
                isVideoShow = false;
            }
        }

        /// <summary>
        /// Starts the shared server and retries on failure. It sleeps 600 ms on the calling thread
        /// and calls itself with the port raised by 2. After 20470 it stops retrying and offers to
        /// quit.
        /// </summary>
        private void InitialWebSocket()
        {
            try
            {
                WebSocket = new WebSocketServer(WS_PORT);
                WebSocket.WaitTime = TimeSpan.FromSeconds(5);
                WebSocket.AllowForwardedRequest = true;
                WebSocket.Start();
                logger.Debug("启动WebSocket服务成功：port=" + WS_PORT);
            }
            catch (Exception e)
            {
                logger.Error("启动WebSocket服务异常 port=" + WS_PORT, e);
                // Example: a failure on 20468 moves to 20470, which is still tried; a failure
                // there moves to 20472, which fails the limit test and leads to the message box.
                WS_PORT += 2;
                if (WS_PORT <= 20470)
                {
                    Thread.Sleep(600);
                    InitialWebSocket();
                }
                else
                {
                    if (MessageBox.Show("通讯服务启动失败：服务端口可能被其他程序占用，将会导致录屏、手写板等功能无法使用！\n" +
                        "建议关闭本程序，然后重启电脑再试，是否现在关闭程序？", "错误", MessageBoxButton.YesNo, MessageBoxImage.Error) == MessageBoxResult.Yes)
                    {
                        CloseAllService();
                        Close();
                        Environment.Exit(0);
                    }
                }
            }
        }

        /// <summary>
        /// Stops the server if one exists and clears the static reference, so later code sees it as
        /// absent and may start a new one.
        /// </summary>
        public void CloseAllService()
        {
            try
            {
                logger.Debug("CloseAllService: websocket=" + (WebSocket != null));
                WebSocket?.Stop();
                WebSocket = null;
            }
            catch (Exception e)
            {
                logger.Error("CloseAllService异常", e);
            }
        }

        /// <summary>
        /// Must run after InitialWebSocket has succeeded. If WebSocket is null, the call throws and
        /// the error is logged here. websocket-sharp calls the initializer for each new session, so
        /// each connection's behavior is hooked to the four handlers and appended to
        /// lstWsBehaviorLau.
        /// </summary>
        private void InitialLauWebSocket()
        {
            try
            {
                websocketLau = WebSocket;
                websocketLau.AddWebSocketService<AssistantWsBehavior>("/", behavior =>
                {
                    behavior.OnWsOpen += Behavior_OnWsOpen;
                    behavior.OnWsMessage += Behavior_OnWsMessage;
                    behavior.OnWsError += Behavior_OnWsError;
                    behavior.OnWsClose += Behavior_OnWsClose;
                    lock (wslocker)
                    {
                        lstWsBehaviorLau.Add(behavior);
                    }
                });
            }
            catch (Exception e)
            {
                logger.Error("WebSocket服务设置异常", e);
            }
        }




        private void Behavior_OnWsOpen(EvnevexWebSocketEventArgs args)
        {
            logger.Debug("LauWS连接成功");
        }

        private void Behavior_OnWsClose(WsCloseEventArgs args)
        {
            logger.Info("LauWebSocket Close");
        }

        private void Behavior_OnWsError(WsErrorEventArgs args)
        {
            logger.Error("LauMainWindowWebSocket发生错误" + args.Args.Message, args.Args.Exception);
        }

        /// <summary>
        /// Runs on the WebSocket thread. Every incoming message is first answered with a fixed
        /// "start" acknowledgement sent to all open sessions. Only messages beginning with
        /// App.startpreffixe are then treated as start requests. A request is refused while the
        /// teacher window or the class window is still open.
        /// </summary>
        private void Behavior_OnWsMessage(WsMessageEventArgs args)
        {
            logger.Debug("Lau收到WS消息:" + args.Args.Data);
            var wsmsg = "{\"type\":\"start\",\"state\":\"message\"}";
            logger.Debug("Lau发送WS消息:" + wsmsg);
            SendWsMessage(wsmsg);

            string wndmsg = args.Args.Data;
            string prefix = App.startpreffixe;
             
            if (wndmsg.StartsWith(prefix))
            {
                if (!IsDsyLiveWindowClosed())
                {
                    MessageBox.Show("上次直播课的窗口还未关闭，请先关闭后再开始新的直播课！", "警告", MessageBoxButton.OK, MessageBoxImage.Warning);
                    SendMessage(jaltatroWinHandle, WndMsgHead + "showactived");
                    return;
                }
                if (MainWindow != null)
                {
                    logger.Debug("收到WS消息:showmainwindow---111");
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {

                        MainWindow.Show();
                        MainWindow.Activate();
                        MessageBox.Show("上次直播课的窗口还未关闭，请先关闭后再开始新的直播课！", "警告", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }));
                    return;
                }
                else
                {
                    // The prefix is stripped, and one trailing slash is dropped. For example, the
                    // prefix followed by "a=1&liveType=bjylive/" becomes "a=1&liveType=bjylive"
                    // before it is parsed as a query string.
                    wndmsg = wndmsg.Substring(prefix.Length);
                    if (wndmsg[wndmsg.Length - 1] == '/')
                    {
                        wndmsg = wndmsg.Substring(0, wndmsg.Length - 1);
                    }

                    CommandLineArgsHelper.ParseStartupArgs(wndmsg);

                    NameValueCollection queryParam = HttpUtility.ParseQueryString(wndmsg);
                    string baseUrl = queryParam["baseUrl"];
                    // Values that begin with "undefined" are treated the same as missing, so the
                    // configured URL stays in place.
                    if (!string.IsNullOrEmpty(baseUrl) && !baseUrl.StartsWith("undefined"))
                    {
                        App.BASE_URL = baseUrl;
                    }

                    string httpsUrl = queryParam["httpsUrl"];
                    if (!string.IsNullOrEmpty(httpsUrl) && !httpsUrl.StartsWith("undefined"))
                    {
                        App.HTTPS_URL = httpsUrl;
                    }

                    var liveType = queryParam["liveType"];
                    // A missing liveType ends the process immediately after the message box,
                    // because neither launch path can be chosen without it.
                    if (string.IsNullOrEmpty(liveType)|| liveType.StartsWith("undefined"))
                    {
                        logger.Error("WSMSG:启动参数错误：liveType字段缺失,liveType:"+liveType);
                        MessageBox.Show("启动参数缺失，启动失败，请重新进入", "提示", MessageBoxButton.OK);
                        Environment.Exit(0);
                        return;
                    }
                    else
                    {
                        App.liveType = liveType;
                    }

                    if (App.liveType == "bjylive")
                    {
                        // CheckJSVersion may download a file synchronously, and it does so here on
                        // the WebSocket thread, before the window work is moved to the UI thread.
                        CheckJSVersion();
                        
                        // Invoke is synchronous, so the WebSocket thread waits until the class
                        // window has been created and shown.
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            if (MainWindow == null)
                            {
                                logger.Debug("WSMSG:收到消息重新创建mainwindow");
                                MainWindow = CreateBjyMainWindow(wndmsg);
                                MainWindow.Show();
                            }
                            else
                            {
                                logger.Debug("WSMSG:收到消息showmainwindow");
                                MainWindow.Show();
                                MainWindow.Activate();
                                MessageBox.Show("上次直播课的窗口还未关闭，请先关闭后再开始新的直播课！", "警告", MessageBoxButton.OK, MessageBoxImage.Warning);
                            }
                        }));
                    }
                    else if (App.liveType == "xsjylive")
                    {
                        CheckJSVersion();
                        // 在websocket线程上收到，窗口操作回到界面线程；页面经由的本地服务已开着，不再开第二个
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            this.Hide();
                            if (WebSocket == null)
                            {
                                this.InitialWebSocket();
                            }
                            this.StartupDsyLive(wndmsg);
                        }));
                    }
                }
            }
        }




        /// <summary>
        /// Sends the same text to each recorded session that is still open. A failure on one
        /// session is logged and does not stop the rest, and non-open sessions only produce a
        /// warning.
        /// </summary>
        private void SendWsMessage(String msg)
        {
            try
            {
                if (lstWsBehaviorLau != null && lstWsBehaviorLau.Count > 0)
                {
                    foreach (AssistantWsBehavior behavior in lstWsBehaviorLau)
                    {
                        try
                        {
                            if (behavior.State == WebSocketState.Open)
                            {
                                logger.Debug("发送消息" + msg);
                                behavior.OnSend(msg);
                            }
                            else
                            {
                                logger.Warn("发送WS消息--存在非open的链接，ID=" + behavior.ID);
                            }
                        }
                        catch (Exception e)
                        {
                            logger.Error("发送WS消息错误--ID=" + behavior.ID, e);
                        }
                    }
                }
                else
                {
                    logger.Error("发送WS消息错误--无可用连接");
                }

            }
            catch (System.Exception e)
            {
                logger.Error("LauSendWsMessageErr" + e.Message);
            }
        }

        /// <summary>
        /// Runs on a background task. It checks the OS version, the required DLL and any running
        /// recorder process, pausing between steps so the messages can be read. Any problem lists
        /// the errors, shows the Yes/No buttons and stops. Otherwise it switches to the update
        /// panel, starts the WebSocket for bjylive, and enters the update logic.
        /// </summary>
        private void DoCheck()
        {

            TaskEx.Run(() =>
             {
                 try
                 {
                     lstErrMsg = new List<string>();

                     CheckStatus = true;
                     //检查当前系统
                     UpdateMessageNormal(txtMessage, "检查系统版本...");
                     if (!CheckSystemVersion())
                     {
                         lstErrMsg.Add("您的系统版本过低，直播助手需要Windows 7及以上操作系统");
                         logger.Error("您的系统版本过低，直播助手需要Windows 7及以上操作系统");
                     }
                     //检查DLL文件
                     System.Threading.Thread.Sleep(500);
                     UpdateMessageNormal(txtMessage, "检查关键文件...");
                     if (!CheckDllFile())
                     {
                         lstErrMsg.Add("部分文件丢失，请重新下载安装");
                         logger.Error("部分文件丢失，请重新下载安装");
                     }

                    //检查桌面助手程序
                    System.Threading.Thread.Sleep(500);
                    UpdateMessageNormal(txtMessage, "检查直播助手录屏上传程序是否运行...");
                    Process[] processExist = IsExeExistByName(RecoderAssistProcessName);
                    if (processExist != null && processExist.Length > 0)
                    {
                        // The message box is shown from this background thread. KillProcess runs
                        // whatever the answer is; a "No" only adds an error to the list.
                        if (MessageBox.Show("检测到直播助手录屏程序正在运行，是否关闭？",
                            "询问", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                        {
                            lstErrMsg.Add("已有直播助手录屏程序在运行");
                            logger.Error("已有直播助手录屏程序在运行");
                        }
                        UpdateMessageFailed(txtMessage, "正在关闭直播助手录屏程序...");
                        if (!KillProcess(RecoderAssistProcessName))
                        {
                            UpdateMessageFailed(txtMessage, "无法关闭直播助手录屏程序");
                            lstErrMsg.Add("无法关闭直播助手录屏程序，建议在任务管理器中查找" +
                                          RecoderAssistExe + "进程并手动结束进程，或重启电脑后再试");
                            logger.Error("无法关闭直播助手录屏程序");
                        }
                    }

                    System.Threading.Thread.Sleep(600);

                    // Example: two failures produce "1.<first>\n2.<second>\n", followed by the
                    // closing advice text, all shown in red.
                    if (lstErrMsg.Count == 0)
                    {
                        string temp = "未发现异常，即将进行检查更新启动程序。";
                        UpdateMessageSuss(txtMessage, temp);
                    }
                    else
                    {
                        string temp = "发现以下问题：\n";
                        for (int i = 0; i < lstErrMsg.Count; i++)
                        {
                            string str = (i + 1) + "." + lstErrMsg[i];
                            temp += str + "\n";
                        }
                        temp += "\n" +
                                "请按照说明进行操作，然后重新启动本程序。或者联系客服人员分析解决问题，谢谢您的支持与帮助！";
                        UpdateMessageFailed(txtMessage, temp);

                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            // The window grows to 280 and the text moves to the top so that the
                            // numbered list and the Yes/No buttons fit.
                            this.Height = 280;
                            txtMessage.VerticalAlignment = VerticalAlignment.Top;
                            YesNoBtn.Visibility = Visibility.Visible;
                        }));
                        return;
                    }


                    System.Threading.Thread.Sleep(800);
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        check.Visibility = Visibility.Collapsed;
                        updategdMessage.Visibility = Visibility.Visible;
                    }));
                    // Once the checks are done, LauncherWindow_Closing stops treating the window
                    // as being in the check phase.
                    CheckStatus = false;
                    //初始化本地websocket
                    if (App.liveType == "bjylive")
                    {
                        InitialWebSocket();
                        InitialLauWebSocket();
                    }
                    //检查更新
                    if (!string.IsNullOrEmpty(App.BASE_URL))
                    {
                        // LocalUpdateCheck returns true only when a cached package passed its MD5
                        // check and the updater has been started; every other case goes on to the
                        // remote check.
                        if (!this.LocalUpdateCheck())
                        {
                            System.Threading.Tasks.Task.Run(() =>
                            {
                                if (!UpdateFinished)
                                {

                                    // CheckUpdateStatus returns 1 when fresh info was read from
                                    // the remote XML, 0 when cached info was kept, and -1 on
                                    // failure. Only 1 leads to StartUpdate; 0 and -1 go straight
                                    // to CheckedToDo.
                                    var state = CheckUpdateStatus();
                                    if (state == 1)
                                    {
                                        var result = StartUpdate(updateInfo);
                                        // StartUpdate returned -1: the current version is below
                                        // RequiredMinVersion, so only the prompt grid is shown.
                                        if (result == -1)
                                        {
                                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                            {
                                                this.gdPrompt.Visibility = Visibility.Visible;
                                                this.gdUpdate.Visibility = Visibility.Hidden;
                                                this.gdProgress.Visibility = Visibility.Hidden;
                                                this.updategdMessage.Visibility = Visibility.Collapsed;
                                            }));
                                        }
                                        else if (result == 0)
                                        {
                                            CheckedToDo();
                                        }
                                        else if (result == 1)
                                        {
                                            // StartUpdate returned 1: a download is needed, so the
                                            // update grid asks the user. Force > 0 changes the
                                            // question to a required update. A result of 2 means
                                            // the updater already started, and nothing is shown.
                                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                            {
                                                this.gdUpdate.Visibility = Visibility.Visible;
                                                this.gdProgress.Visibility = Visibility.Hidden;
                                                this.updategdMessage.Visibility = Visibility.Collapsed;
                                                this.tblMsg.Text = "直播助手检查到更新版本，是否立即更新？";
                                                if (updateInfo.Force > 0)
                                                {
                                                    this.tblMsg.Text = "直播助手检查到必需更新的版本，建议立即更新，是否现在更新？";
                                                }
                                            }));
                                        }
                                    }
                                    else
                                        CheckedToDo();
                                }
                            });
                        }
                        else
                        {
                            // The updater was launched from the cached package, so the tray icon
                            // is disposed here.
                            notifyIcon.Dispose();
                        }
                    }
                    else
                    {
                        // With no base URL there is no update check. The launcher hides, and it
                        // opens the video list only when started without arguments and files are
                        // still waiting to upload.
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            logger.Info("本地打开不需要更新");
                            Hide();

                            string[] cmdargs = Environment.GetCommandLineArgs();
                            if (cmdargs.Length == 1 && rw.NoUploadFileList().Count() > 0)
                            {
                                this.rw.ShowWindow();
                                isVideoShow = true;
                                MenuVideo.Text = "隐藏录播视频列表";
                            }
                        }));
                    }
                }
                catch (System.Exception e)
                {
                    logger.Error("检查器发生未知错误：" + e.Message, e);
                    UpdateMessageFailed(txtMessage, "检查器发生未知错误：" + e.Message);
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        YesNoBtn.Visibility = Visibility.Visible;
                    }));

                }
             });

        }

        /// <summary>
        /// Creates the video and answer folders. A video-folder failure closes the window, but the
        /// method carries on. A failed answer folder falls back to an "answer" folder under the
        /// application directory. SetSaveVideoPath runs in every case.
        /// </summary>
        private void InitDirectory()
        {
            try
            {

                if (!Directory.Exists(App.BASE_VIDEO_PATH))
                {
                    Directory.CreateDirectory(App.BASE_VIDEO_PATH);
                }
            }
            catch (Exception e)
            {
                logger.Error("创建" + App.BASE_VIDEO_PATH + "失败,原因：" + e.Message);
                MessageBox.Show("创建目录" + App.BASE_VIDEO_PATH + "失败，请重启电脑后再试，若还未解决，请联系客服人员！", "错误",
                                MessageBoxButton.OK, MessageBoxImage.Error);
                // Close starts the closing sequence, but execution continues after it returns, so
                // the answer folder and save path are still set up.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    Close();
                }));

            }

            //自定义路径
            try
            {

                if (!Directory.Exists(App.BASE_ANSWER_PATH))
                {
                    Directory.CreateDirectory(App.BASE_ANSWER_PATH);
                }
            }
            catch (Exception)
            {
                try
                {
                    App.BASE_ANSWER_PATH = AppDomain.CurrentDomain.BaseDirectory + @"\answer";
                    if (!Directory.Exists(App.BASE_ANSWER_PATH))
                    {
                        Directory.CreateDirectory(App.BASE_ANSWER_PATH);
                    }
                }
                catch (Exception ex)
                {
                    logger.Error("创建" + App.BASE_ANSWER_PATH + "失败,原因：" + ex.Message);
                    MessageBox.Show("创建目录" + App.BASE_ANSWER_PATH + "失败，请重启电脑后再试，若还未解决，请联系客服人员！", "错误",
                                    MessageBoxButton.OK, MessageBoxImage.Error);
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        Close();
                    }));

                }


            }
            SetSaveVideoPath();
        }

        /// <summary>
        /// Chooses where recordings are saved. A setting file holding a saved path wins; otherwise
        /// a drive is picked and "IxvoRix\video" is created on it. When creation fails, the path
        /// falls back to the application folder. An empty setting file leaves
        /// App.BASE_WEBVIDEO_PATH unchanged.
        /// </summary>
        private void SetSaveVideoPath()
        {
            if (!File.Exists(App.BASE_VIDEO_PATHSETTING_PATH))
            {
                DriveInfo savedisk = null;
                DriveInfo[] dl = DriveInfo.GetDrives();
                int spacelen = Environment.SystemDirectory.Length;
                // Keeps the first three characters of the system directory, so
                // "C:\Windows\system32" gives "C:\", which is compared with DriveInfo.Name.
                string sysdisk = Environment.SystemDirectory.Remove(3, spacelen - 3);
                if (dl.Count() == 0)
                {
                    App.BASE_WEBVIDEO_PATH = App.BASE_VIDEO_PATH;
                }
                else if (dl.Count() == 1)
                {
                    savedisk = dl[0];
                }
                else if (dl.Count() > 1)
                {
                    savedisk = dl[0];
                    // Among fixed, ready drives, any drive replaces a system-drive choice, and
                    // otherwise the drive with more free space wins. Example: C: (system), D: with
                    // 50 GB free and E: with 80 GB free. First C: is kept, then D: replaces the
                    // system drive, then E: beats D:, giving E:.
                    foreach (var a in dl)
                    {
                        if (a.DriveType == DriveType.Fixed && a.IsReady)//当是硬盘
                        {
                            if (savedisk.Name == sysdisk)
                            {
                                savedisk = a;
                            }
                            else
                            {
                                if (a.TotalFreeSpace > savedisk.TotalFreeSpace)
                                {

                                    savedisk = a;
                                }
                            }
                        }

                    }

                }
                if (savedisk != null)
                {
                    // DriveInfo.ToString returns the drive name, such as "E:\", so the path
                    // becomes "E:\IxvoRix\video".
                    var p = savedisk.ToString();
                    // Only the drive letter, in upper case, is kept in App.HEAHDISK_NAME; for
                    // "E:\" that is "E".
                    App.HEAHDISK_NAME = savedisk.Name.Substring(0, 1).ToUpper();

                    App.BASE_WEBVIDEO_PATH = p + @"IxvoRix\video";

                    try
                    {
                        if (!Directory.Exists(App.BASE_WEBVIDEO_PATH))
                        {
                            Directory.CreateDirectory(App.BASE_WEBVIDEO_PATH);
                        }
                    }
                    catch (Exception)
                    {
                        try
                        {
                            App.BASE_WEBVIDEO_PATH = AppDomain.CurrentDomain.BaseDirectory + "IxvoRix" + @"\video";
                            if (!Directory.Exists(App.BASE_WEBVIDEO_PATH))
                            {
                                Directory.CreateDirectory(App.BASE_WEBVIDEO_PATH);
                            }
                        }
                        catch (Exception ex)
                        {
                            logger.Error("创建" + App.BASE_WEBVIDEO_PATH + "失败,原因：" + ex.Message);
                            MessageBox.Show("创建目录" + App.BASE_WEBVIDEO_PATH + "失败，请重启电脑后再试，若还未解决，请联系客服人员！", "错误",
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                Close();
                            }));

                        }

                    }


                }

            }
            else
            {
                // The whole file text is taken as the path, and its first character is used as the
                // drive letter.
                string savedpath = File.ReadAllText(App.BASE_VIDEO_PATHSETTING_PATH);
                if(!string.IsNullOrEmpty(savedpath))
                {
                    App.BASE_WEBVIDEO_PATH = savedpath;
                    App.HEAHDISK_NAME = App.BASE_WEBVIDEO_PATH.Substring(0, 1).ToUpper();
                    try
                    {
                        if (!Directory.Exists(App.BASE_WEBVIDEO_PATH))
                        {
                            Directory.CreateDirectory(App.BASE_WEBVIDEO_PATH);
                        }
                    }
                    catch (Exception)
                    {
                        try
                        {
                            App.BASE_WEBVIDEO_PATH = AppDomain.CurrentDomain.BaseDirectory + "IxvoRix" + @"\video";
                            if (!Directory.Exists(App.BASE_WEBVIDEO_PATH))
                            {
                                Directory.CreateDirectory(App.BASE_WEBVIDEO_PATH);
                            }
                        }
                        catch (Exception ex)
                        {
                            logger.Error("创建" + App.BASE_WEBVIDEO_PATH + "失败,原因：" + ex.Message);
                            MessageBox.Show("创建目录" + App.BASE_VIDEO_PATH + "失败，请重启电脑后再试，若还未解决，请联系客服人员！", "错误",
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                Close();
                            }));

                        }

                    }
                }
                
            }
        }

        /// <summary>
        /// Queued onto the dispatcher so it can be called from any thread; isRealClose is set
        /// before Close so the handlers see a deliberate close.
        /// </summary>
        private void DoClose()
        {

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                isRealClose = true;
                Close();
            }));

        }

        /// <summary>
        /// Windows 7 reports version 6.1, so 6.0 fails while 6.1, 6.2 and 10.0 pass; any major
        /// version below 6 fails.
        /// </summary>
        private bool CheckSystemVersion()
        {
            Version os = Environment.OSVersion.Version;
            int version = os.Major;

            if (version > 6)
            {
                return true;
            }
            else if (version == 6)
            {
                if (os.Minor >= 1)
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Only EvnevexApiHelper.dll in the application folder is checked; its absence is the
        /// single condition that returns false.
        /// </summary>
        private bool CheckDllFile()
        {

            bool isOk = true;
            string file = rootDir + "EvnevexApiHelper.dll";
            bool isExists = File.Exists(file);

            isOk = isOk && isExists;

            logger.Debug($"CheckDllFile: {file} {isExists}");

            logger.Debug($"CheckDllFile: {file} {isExists}");
            return isOk;
        }

        /// <summary>
        /// Returns null instead of an empty array when no process has that name, so callers test
        /// both cases.
        /// </summary>
        public Process[] IsExeExistByName(string name)
        {
            Process[] processes = Process.GetProcessesByName(name);
            if (processes == null || processes.Length == 0)
            {
                return null;
            }

            return processes;
        }

        /// <summary>
        /// Works in three rounds. First each match gets Process.Kill with a 1 s pause. If any
        /// remain, each gets taskkill /F with a 500 ms pause. It returns true as soon as a fresh
        /// lookup finds no process with that name, and false if some still remain at the end.
        /// </summary>
        private bool KillProcess(string name)
        {
            Process[] processes = Process.GetProcessesByName(name);
            foreach (Process p in processes)
            {
                try
                {
                    p.Kill();
                    System.Threading.Thread.Sleep(1000);
                }
                catch (Exception e)
                {
                    logger.Error("KillProcess p.Kill Error, p.Name=" + name, e);
                }

            }

            processes = Process.GetProcessesByName(name);
            if (processes == null || processes.Length == 0)
            {
                return true;
            }
            foreach (Process p in processes)
            {
                try
                {
                    KillProcessForce(p.Id);
                    System.Threading.Thread.Sleep(500);
                }
                catch (Exception e)
                {
                    logger.Error("KillProcess KillProcessFocus Error, p.Name=" + name, e);
                }
            }

            processes = Process.GetProcessesByName(name);
            if (processes == null || processes.Length == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs taskkill without a window and waits up to 2 s. The exit code is not read;
        /// KillProcess finds out the result by looking up the process list again.
        /// </summary>
        private void KillProcessForce(int pid)
        {
            using (Process p = new Process())
            {
                ProcessStartInfo info = new ProcessStartInfo("taskkill.exe");
                info.UseShellExecute = false;
                info.CreateNoWindow = true;
                info.Arguments = string.Format("/F /PID {0}", pid);
                p.StartInfo = info;
                p.Start();
                p.WaitForExit(2000);
            }
        }

        /// <summary>
        /// Applies the Windows command-line quoting rules for text that the caller wraps in quotes.
        /// Backslashes before a quote are doubled and the quote is escaped, so a\"b becomes a\\\"b.
        /// Trailing backslashes are doubled so the closing quote stays a quote, so dir\ becomes
        /// dir\\.
        /// </summary>
        private static string EscapeArgument(string arg)
        {
            if (string.IsNullOrEmpty(arg))
            {
                return arg;
            }
            string escaped = Regex.Replace(arg, @"(\\*)""", @"$1$1\""");
            return Regex.Replace(escaped, @"(\\+)$", "$1$1");
        }

        /// <summary>
        /// All three message helpers queue their update onto the dispatcher because DoCheck calls
        /// them from a background task. This one keeps the current colour, so text after a red
        /// failure stays red.
        /// </summary>
        private void UpdateMessageNormal(TextBlock text, string msg)
        {

            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                text.Text = msg;
            }));
        }

        /// <summary>
        /// Shows the text in red; DoCheck uses it for any failure message.
        /// </summary>
        private void UpdateMessageFailed(TextBlock text, string msg)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                text.Text = msg;
                text.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
            }));
        }

        /// <summary>
        /// Shows the text in blue; DoCheck uses it when no problems were found.
        /// </summary>
        private void UpdateMessageSuss(TextBlock text, string msg)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                text.Text = msg;
                text.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Blue);
            }));
        }

        /// <summary>
        /// Reports true when any active TCP listener, on any local address, uses the given port.
        /// </summary>
        private bool PortInUse(int port)
        {
            IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
            IPEndPoint[] ipEndPoints = ipGlobalProperties.GetActiveTcpListeners();
            bool inUse = false;
            foreach (IPEndPoint endPoint in ipEndPoints)
            {
                if (endPoint.Port == port)
                {
                    inUse = true;
                    break;
                }
            }

            return inUse;
        }

        /// <summary>
        /// A folder is opened in Explorer with /select, and a file is selected through the shell
        /// API. The PIDL is freed in finally even when ThrowExceptionForHR throws for a failed
        /// HRESULT. A path that does not exist does nothing.
        /// </summary>
        private void ExplorerFile(string filePath)
        {
            if (!File.Exists(filePath) && !Directory.Exists(filePath))
                return;
            if (Directory.Exists(filePath))
            {
                Process.Start("explorer.exe", "/select,\"" + filePath + "\"");//打开文件夹
                return;
            }
            var pidl = ILCreateFromPathW(filePath);
            if (pidl != IntPtr.Zero)
            {
                try
                {
                    Marshal.ThrowExceptionForHR(SHOpenFolderAndSelectItems(pidl, 0, IntPtr.Zero, 0));
                }
                finally
                {
                    ILFree(pidl);
                }
            }
        }


        #region 按钮触发事件
        /// <summary>
        /// Quit button of the check-failure panel; the process ends even if closing is refused.
        /// </summary>
        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            isRealClose = true;
            Close();
            Environment.Exit(0);
        }

        /// <summary>
        /// Starts the download using the URL and folder StartUpdate stored in update when it
        /// returned 1. UploadStatus makes a later close ask before quitting.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Title = "正在下载升级包，请稍后……";
            UploadStatus = true;
            DownLoadFile(update.updateInfo, update.updateurl, update.updateFileDir);
        }

        /// <summary>
        /// Declines the update by quitting the whole process.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            isRealClose = true;
            Close();
            Environment.Exit(0);
        }

        /// <summary>
        /// Installs the package that DownLoadFile just finished, using the updateInfo and
        /// updateFileDir properties.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            StartUpdateProcess(updateInfo, updateFileDir);
        }

        /// <summary>
        /// Returns 1 after reading fresh info from the remote XML, without comparing versions;
        /// DoCheck calls StartUpdate for that. It returns 0 when the cached info was kept, and -1
        /// when the XML could not be fetched or parsed. Cached info is read from the folder named
        /// by CachMd5, with UpdateInfoBinder limiting the allowed types.
        /// </summary>
        public int CheckUpdateStatus()
        {
            string updateUrl = RemoteUrl;
            if (CachMd5 != null)
            {
                try
                {
                    updateFileDir = Path.Combine(Path.GetTempPath(), CachMd5);
                    using (FileStream fs = File.Open(Path.Combine(updateFileDir, "updateInfo.data"), FileMode.Open))
                    {
                        IFormatter formatter = new BinaryFormatter();
                        formatter.Binder = new UpdateInfoBinder();
                        updateInfo = (formatter.Deserialize(fs)) as UpdateInfo;
                    }

                    // StartUpdate below 1 means the cached package is not usable, either because
                    // the current version is below the minimum or because it is already current.
                    // The cached info is dropped and the XML is fetched again.
                    if (StartUpdate(updateInfo) < 1)
                    {
                        updateInfo = null;
                    }


                }
                catch (Exception e)
                {
                    logger.Error("CheckUpdateStatus: " + e.Message + "\n" + e.StackTrace);
                    updateInfo = null;
                }
            }
            if (updateInfo == null)
            {
                var webClient = new WebClient();

                try
                {
                    using (var xmlStream = new MemoryStream(webClient.DownloadData(new Uri(updateUrl))))
                    {
                        var doc = XDocument.Load(xmlStream);
                        updateInfo = new UpdateInfo();
                        XElement element = doc.Element("UpdateInfo");

                        // A missing AppName, Desc, UpdateFile, UpdateJSFile or Md5 element throws
                        // here, which turns into the -1 result. Missing version elements give null
                        // instead.
                        updateInfo.AppName = element.Element("AppName").Value;

                        updateInfo.AppVersion = element.Element("AppVersion") == null ||
                                                string.IsNullOrEmpty(element.Element("AppVersion").Value) ? null :
                                                new System.Version(element.Element("AppVersion").Value);

                        updateInfo.JSAppVersion = element.Element("JSAppVersion") == null ||
                                        string.IsNullOrEmpty(element.Element("JSAppVersion").Value) ? null :
                                        new System.Version(element.Element("JSAppVersion").Value);
                        updateInfo.RequiredMinVersion = element.Element("RequiredMinVersion") == null ||
                                                        string.IsNullOrEmpty(element
                                                            .Element("RequiredMinVersion")
                                                            .Value) ? null : new System.Version(element
                            .Element("RequiredMinVersion").Value);
                        // A missing Force element counts as 1, which makes the prompt in DoCheck
                        // ask for a required update.
                        updateInfo.Force = element.Element("Force") == null
                            ? 1
                            : Convert.ToInt32(element.Element("Force").Value);
                        updateInfo.Desc = element.Element("Desc").Value;
                        updateInfo.UpdateFile = element.Element("UpdateFile").Value;
                        updateInfo.UpdateJSFile = element.Element("UpdateJSFile").Value;
                        updateInfo.MD5 = element.Element("Md5").Value;
                    }

                    return 1;
                }
                catch (Exception e)
                {
                    logger.Error("CheckUpdateStatus XML: " + e.Message + ", url=" + updateUrl + "\n" + e.StackTrace);
                    return -1;
                }
            }

            return 0;
        }


        /// <summary>
        /// Works only on the local cache: it returns true only when the cached package matches its
        /// MD5 and the updater was started. The local updateInfo hides the property of the same
        /// name, so that property is not changed here. An MD5 mismatch closes the window.
        /// </summary>
        public bool LocalUpdateCheck()
        {
            UpdateInfo updateInfo = null;

            if (CachMd5 != null)
            {
                try
                {
                    updateFileDir =
                        Path.Combine(Path.GetTempPath(), CachMd5);

                    if (!File.Exists(Path.Combine(updateFileDir, "updateInfo.data")))
                    {
                        return false;
                    }

                    using (FileStream fs = File.Open(Path.Combine(updateFileDir, "updateInfo.data"), FileMode.Open))
                    {
                        IFormatter formatter = new BinaryFormatter();
                        formatter.Binder = new UpdateInfoBinder();
                        updateInfo = (formatter.Deserialize(fs)) as UpdateInfo;
                    }



                    // Below RequiredMinVersion, the info is stored in update with type "check" and
                    // false is returned, so the remote check runs next.
                    if (updateInfo.RequiredMinVersion != null && CurrentVersion < updateInfo.RequiredMinVersion)
                    {
                        update.type = "check";
                        update.updateInfo = updateInfo;

                        return false;
                    }

                    if (CurrentVersion >= updateInfo.AppVersion)
                    {
                        return false;
                    }

                    byte[] computeHash;
                    using (FileStream fs = new FileStream(Path.Combine(updateFileDir, updateInfo.UpdateFile),
                        FileMode.Open))
                    {
                        MD5CryptoServiceProvider md5CryptoSever = new MD5CryptoServiceProvider();
                        computeHash = md5CryptoSever.ComputeHash(fs);
                    }

                    // BitConverter gives "9E-10-…"; removing the dashes and lower-casing gives
                    // "9e10…", the form in which the MD5 is compared without regard to case.
                    if (BitConverter.ToString(computeHash).Replace("-", "").ToLower() == updateInfo.MD5.ToLower())
                    {
                        StartUpdateProcess(updateInfo, updateFileDir);
                        return true;
                    }
                    else
                    {
                        logger.Error("升级文件MD5不匹配！");
                        MessageBox.Show("升级文件MD5不匹配，请联系管理员！");
                        this.Close();
                    }
                }
                catch (Exception e)
                {
                    logger.Error("LocalUpdateCheck: " + e.Message + "\n" + e.StackTrace);
                }


            }
            return false;
        }

        /// <summary>
        /// Returns -1 when the current version is below RequiredMinVersion and 0 when it is already
        /// at AppVersion or newer. It returns 2 when a package with the matching MD5 is already in
        /// the temp folder and the updater was started. It returns 1 when a download is needed,
        /// after storing the package URL and folder in update.
        /// </summary>
        public int StartUpdate(UpdateInfo updateInfo)
        {
            if (updateInfo.RequiredMinVersion != null && CurrentVersion < updateInfo.RequiredMinVersion)
            {
                update.type = "check";
                update.updateInfo = updateInfo;
                return -1;
            }

            if (CurrentVersion >= updateInfo.AppVersion)
            {
                return 0;
            }


            updateFileDir = Path.GetTempPath();
            if (!Directory.Exists(updateFileDir))
            {
                Directory.CreateDirectory(updateFileDir);
            }

            // The package folder is named after the MD5, which is the same name CachMd5 later
            // records and the local checks look in.
            updateFileDir = Path.Combine(updateFileDir, updateInfo.MD5.ToString());
            if (!Directory.Exists(updateFileDir))
            {
                Directory.CreateDirectory(updateFileDir);
            }

            if (File.Exists(Path.Combine(updateFileDir, updateInfo.UpdateFile)))
            {
                byte[] computeHash;
                using (FileStream fs = new FileStream(Path.Combine(updateFileDir, updateInfo.UpdateFile),
                    FileMode.Open))
                {
                    MD5CryptoServiceProvider md5CryptoSever = new MD5CryptoServiceProvider();
                    computeHash = md5CryptoSever.ComputeHash(fs);
                }

                if (BitConverter.ToString(computeHash).Replace("-", "").ToLower() == updateInfo.MD5.ToLower())
                {
                    StartUpdateProcess(updateInfo, updateFileDir);
                    return 2;
                }
            }

            // The file name is resolved against RemoteUrl. For example, a RemoteUrl ending
            // "/upd/info.xml" with UpdateFile "pkg.zip" gives a URL ending "/upd/pkg.zip".
            Uri updateurl = new Uri(new Uri(RemoteUrl), updateInfo.UpdateFile);
            update.type = "prompt";
            update.updateInfo = updateInfo;
            update.updateurl = updateurl.AbsoluteUri;
            update.updateFileDir = updateFileDir;
            return 1;
        }

        #endregion

        /// <summary>
        /// Runs the post-update start on the UI thread. xsjylive hides the launcher, starts the
        /// server and launches the teacher executable. Any other type hides the launcher. With no
        /// argument it only shows pending videos; with "EvnevexDebug" or a prefixed argument it
        /// also opens the class window.
        /// </summary>
        private void CheckedToDo()
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (App.liveType == "xsjylive")
                {
                    CheckJSVersion();
                    this.Hide();
                    // 创建独树云直播窗口
                    this.InitialWebSocket();
                    this.StartupDsyLive();
                }
                else
                {
                    CheckJSVersion();
                    logger.Info("不需要更新");
                    Hide();
                    string[] cmdargs = Environment.GetCommandLineArgs();
                    if (cmdargs.Length == 1)
                    {
                        if (rw.NoUploadFileList().Count() > 0)
                        {
                            this.rw.ShowWindow();
                            isVideoShow = true;
                            MenuVideo.Text = "隐藏录播视频列表";
                        }
                    }
                    else if (cmdargs.Length >= 2)
                    {
                        if (cmdargs[1] == "EvnevexDebug" || cmdargs[1].StartsWith(App.startpreffixe))
                        {
                            MainWindow = CreateBjyMainWindow(null);
                            MainWindow.Show();
                            if (rw.NoUploadFileList().Count() > 0)
                            {
                                this.rw.ShowWindow();
                                isVideoShow = true;
                                MenuVideo.Text = "隐藏录播视频列表";
                            }
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// Sets App.JS_PATH to "setjspath" plus the configured version plus ".dat" in the
        /// application folder; version 1.2.0 gives "setjspath1.2.0.dat". If that file is missing
        /// and updateInfo is known, it downloads UpdateJSFile. On success it records the server's
        /// JS version under the "setjsversion" config key.
        /// </summary>
        private void CheckJSVersion()
        {
            App.JS_PATH= AppDomain.CurrentDomain.BaseDirectory + @"setjspath" + CurrentJSVersion + ".dat";
            logger.Info("Lan=uncherWindow-CheckJSVersion:App.JS_PATH:" + App.JS_PATH);
            string jsFilePath = App.JS_PATH;
            // When updateInfo is null, as after a failed or skipped update check, no file is
            // downloaded and App.JS_PATH keeps the name set above.
            if (!File.Exists(jsFilePath) && updateInfo != null)//去检查js 的实际版本并记录
            {
                try
                {
                    // A newer server version names the file after the server version, and an older
                    // one does the same after a warning. Equal versions keep the name based on the
                    // current version.
                    if (CurrentJSVersion < updateInfo.JSAppVersion)
                    {
                        jsFilePath = AppDomain.CurrentDomain.BaseDirectory + @"setjspath" + updateInfo.JSAppVersion + ".dat";
                    }
                    else if (CurrentJSVersion > updateInfo.JSAppVersion)
                    {
                        MessageBox.Show("当前版本大于服务器记录版本，如有问题请联系客服！", "错误",
                                        MessageBoxButton.OK, MessageBoxImage.Error);
                        jsFilePath = AppDomain.CurrentDomain.BaseDirectory + @"setjspath" + updateInfo.JSAppVersion + ".dat";
                    }
                }
                catch (Exception)
                {
                    logger.Error("比对setjs版本错误");
                }


                logger.Info("准备下载 js：" + jsFilePath);
                HttpUtilize httpUtilize = new HttpUtilize();
                logger.Info(updateInfo.UpdateJSFile);
                Uri updateJSurl = new Uri(new Uri(RemoteUrl), updateInfo.UpdateJSFile);
                string updateJSurl2 = updateJSurl.AbsoluteUri;
                bool isok = httpUtilize.DownloadFile(updateJSurl2, jsFilePath);
                if (isok)
                {
                    logger.Info("更新js 文件 isOK");
                    App.JS_PATH = jsFilePath;
                    try
                    {
                        // The config file is rewritten and the section refreshed so the next read
                        // of CurrentJSVersion returns the new value.
                        Configuration cfg = ConfigurationManager.OpenExeConfiguration(Assembly.GetEntryAssembly().Location);
                        cfg.AppSettings.Settings["setjsversion"].Value = updateInfo.JSAppVersion.ToString();
                        cfg.Save(ConfigurationSaveMode.Modified);
                        ConfigurationManager.RefreshSection("appSettings");
                        logger.Info("修改config isOK");
                    }
                    catch (Exception)
                    {
                        logger.Error("修改config isErr");
                    }

                }
                else
                {
                    logger.Error("更新js 文件 isErr");
                }
            }
        }

        /// <summary>
        /// "hidden" resets the menu text, "close" disables the item, and "start" resets it and
        /// enables it; any other type is ignored.
        /// </summary>
        private void MainWindow_OnRtmpChange(OnRtmpChangeEventArgs agrs)
        {
            if (agrs.Type == "hidden")
            {
                MenuSetRtmp.Text = "显示推流设置";
                isRtmpShow = false;
            }
            else if (agrs.Type == "close")
            {
                MenuSetRtmp.Enabled = false;
            }
            else if (agrs.Type == "start")
            {
                MenuSetRtmp.Text = "显示推流设置";
                isRtmpShow = false;
                MenuSetRtmp.Enabled = true;
            }
        }

        /// <summary>
        /// The timer window is created the first time any record event arrives. "start" starts the
        /// timer and enables MenuRec. "end" stops the timer, moves the recording into the upload
        /// list through UpBjyVideo, and disables MenuRec. "change" only shows a balloon tip.
        /// </summary>
        private void MainWindow_OnRecordChange(OnRecordChangeEventArgs agrs)
        {
            if (this.timeWindow == null)
            {
                this.timeWindow = new HelpWindows.TimeWindow();
                this.timeWindow.OnShowChange += TimeWindow_OnShowChange;
            }
            if (agrs.Type == "start")
            {
                this.timeWindow.TimerStart();
                isRecodering = true;
                MenuRec.Enabled = true;
                notifyIcon.ShowBalloonTip(1000, "温馨提示", "已开启屏幕录制，请注意保护隐私 ^_^", Forms.ToolTipIcon.None);
            }
            else if (agrs.Type == "end")
            {
                this.timeWindow.HiddenWindow();
                this.timeWindow.TimerStop();

                logger.Info("收到下课消息直接去找百家云视频");
                UpBjyVideo();
                isRecodering = false;
                MenuRec.Enabled = false;
            }
            else if (agrs.Type == "change")
            {
                notifyIcon.ShowBalloonTip(1000, "温馨提示", "视频转码中", Forms.ToolTipIcon.None);
            }
        }

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            // Clearing the static lets the next start request create a fresh class window instead
            // of being refused.
            MainWindow = null;
        }

        /// <summary>
        /// Starts the converter and writes three lines to its standard input: the .flv source, the
        /// .mp4 target and "0". Its output lines go to ConverterProc_OutputDataReceived. Nothing
        /// happens when the .flv file does not exist.
        /// </summary>
        private void CmdToMp4()
        {
            try
            {
                string flvFile = App.BASE_VIDEO_RECODE_PATH + ".flv";
                if (File.Exists(flvFile))
                {
                    Process converterProc = new Process();
                    ProcessStartInfo converterStartInfo = new ProcessStartInfo(AppDomain.CurrentDomain.BaseDirectory + "Recoder\\ConverterMap4.exe");
                    converterStartInfo.RedirectStandardInput = true;
                    converterStartInfo.RedirectStandardOutput = true;
                    converterStartInfo.UseShellExecute = false;
                    converterStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    converterStartInfo.CreateNoWindow = true;
                    converterProc.StartInfo = converterStartInfo;
                    converterProc.OutputDataReceived += ConverterProc_OutputDataReceived;
                    converterProc.Start();
                    converterProc.BeginOutputReadLine();
                    converterProc.StandardInput.WriteLine(flvFile);
                    string mp4File = App.BASE_VIDEO_RECODE_PATH + ".mp4";
                    converterProc.StandardInput.WriteLine(mp4File);
                    converterProc.StandardInput.WriteLine("0");
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        private void ConverterProc_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.Data))
            {
                var outcode= e.Data;

                if (outcode?.StartsWith("Convert progress is") == true)
                {
                    // Example: "Convert progress is 100" captures 100 and shows the completion
                    // tip, while "Convert progress is 99" shows nothing.
                    Regex re = new Regex(@"Convert progress is\s?(\d+)");
                    Match m = re.Match(outcode);
                    if (m.Success)
                    {
                        if (Convert.ToInt32(m.Groups[1].Value) >= 100)
                        {
                            notifyIcon.ShowBalloonTip(1000, "温馨提示", "视频转码完成", Forms.ToolTipIcon.None);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the MenuRec text in step when the timer window hides or shows itself.
        /// </summary>
        private void TimeWindow_OnShowChange(OnShowChangeEventArgs agrs)
        {
            if (agrs.IsHidden)
            {
                MenuRec.Text = "显示录播窗口";
                isRecShow = true;
            }
            else
            {
                MenuRec.Text = "隐藏录播窗口";
                isRecShow = false;
            }

        }

        /// <summary>
        /// Extracts into the package folder only the files whose folder path begins with "update";
        /// files at the zip root are skipped. The first such .exe is run with three quoted
        /// arguments: this process's id, the package path, and the escaped first command-line
        /// argument. For example, "update/Updater.exe" and "update/lib/a.dll" are extracted while
        /// "readme.txt" is not.
        /// </summary>
        public void StartUpdateProcess(UpdateInfo updateInfo, string updateFileDir)
        {
            try
            {
                var updateFile = Path.Combine(updateFileDir, updateInfo.UpdateFile);
                if (!File.Exists(updateFile))
                {
                    return;
                }

                string updateExecutablePath = null;
                using (ICSharpCode.SharpZipLib.Zip.ZipFile zipFile = new ICSharpCode.SharpZipLib.Zip.ZipFile(updateFile))
                {
                    foreach (ICSharpCode.SharpZipLib.Zip.ZipEntry zipEntry in zipFile)
                    {
                        if (zipEntry.IsDirectory)
                        {
                            continue;
                        }

                        var argDirName = Path.GetDirectoryName(zipEntry.Name);
                        if (argDirName != null && !argDirName.StartsWith("update"))
                        {
                            continue;
                        }

                        if (updateExecutablePath == null && Path.GetExtension(zipEntry.Name)?.ToLower() == ".exe")
                        {
                            updateExecutablePath = zipEntry.Name;
                        }

                        var zipFilePath = Path.Combine(updateFileDir, zipEntry.Name);
                        if (!string.IsNullOrEmpty(zipFilePath))
                        {
                            try
                            {
                                if (!Directory.Exists(Path.GetDirectoryName(zipFilePath)))
                                {
                                    Directory.CreateDirectory(Path.GetDirectoryName(zipFilePath));
                                }
                            }
                            catch (Exception e)
                            {
                                logger.Error("创建" + zipFilePath + "失败,原因：" + e.Message);
                            }

                            using (Stream zipStream = zipFile.GetInputStream(zipEntry))
                            {
                                using (FileStream fileStream = File.Create(zipFilePath))
                                {
                                    zipStream.CopyTo(fileStream);
                                }
                            }
                        }


                    }
                }

                // Without an .exe inside the "update" folders, nothing is started and
                // UpdateFinished stays false.
                if (string.IsNullOrEmpty(updateExecutablePath))
                {
                    return;
                }

                String executablePath = Path.Combine(updateFileDir, updateExecutablePath);
                string[] cmdargs = Environment.GetCommandLineArgs();
                string strlivingparam = "";
                if (cmdargs.Length > 1)
                {
                    strlivingparam = cmdargs[1];
                }


                Process p = new Process();
                ProcessStartInfo info = new ProcessStartInfo(executablePath);
                info.UseShellExecute = true;
                info.Arguments = string.Format("\"{0}\" \"{1}\" \"{2}\"", Process.GetCurrentProcess().Id, updateFile, EscapeArgument(strlivingparam));
                p.StartInfo = info;
                p.Start();
                // Marks the update as launched so the deferred check in DoCheck does not run
                // again.
                UpdateFinished = true;

            }
            catch (Exception e)
            {
                logger.Error("StartUpdateProcess异常：" + e.Message + "\n" + e.StackTrace);
            }

        }

        /// <summary>
        /// Downloads the package on a background task into a ".tmp" file in 4096-byte chunks,
        /// updating the progress bar after each chunk. On an MD5 match it moves the file into
        /// place, writes updateInfo.data, and stores the MD5 in CachMd5 so the next start can
        /// install from the cache. A mismatch deletes the temp file.
        /// </summary>
        private void DownLoadFile(UpdateInfo updateInfo, string updateurl, string updateFileDir)
        {
            TaskEx.Run(() =>
           {
               long position = 0;
               byte[] computeHash = { };
               string tempFile = Path.Combine(updateFileDir, updateInfo.UpdateFile + ".tmp");
               string updateFile = Path.Combine(updateFileDir, updateInfo.UpdateFile);
               if (File.Exists(tempFile))
               {
                   FileInfo fileInfo = new FileInfo(tempFile);
                   // Resumes by asking for a range from one byte before the end of the existing
                   // temp file; for a 1,000-byte file the request starts at offset 999.
                   if (fileInfo.Length > 0)
                       position = fileInfo.Length - 1;
               }
               try
               {
                   HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(updateurl);
                   request.AddRange(position);
                   // 3,600,000 ms, that is, one hour.
                   request.Timeout = 3600000;
                   byte[] bytes = new byte[4096];
                   using (Stream stream = request.GetResponse().GetResponseStream())
                   {
                       using (FileStream fileStream = new FileStream(tempFile, FileMode.OpenOrCreate))
                       {
                           long contentLength =
                                request.GetResponse().ContentLength;
                           fileStream.Seek(position, SeekOrigin.Begin);
                           int size = stream.Read(bytes, 0, bytes.Length);
                           int readLength = size;
                           while (size > 0)
                           {
                               fileStream.Write(bytes, 0, size);
                               size = stream.Read(bytes, 0, bytes.Length);
                               readLength += size;

                               this.Dispatcher.Invoke(new Action(() =>
                               {

                                   this.gdPrompt.Visibility = Visibility.Collapsed;
                                   this.gdUpdate.Visibility = Visibility.Collapsed;
                                   this.updategdMessage.Visibility = Visibility.Collapsed;
                                   this.gdProgress.Visibility = Visibility.Visible;
                                   // The percentage is the bytes read in this response times 100
                                   // divided by the response length; 8,192 of 16,384 bytes gives
                                   // 50.
                                   this.progress.Value = ((readLength * 100.00) / contentLength);
                               }));

                               if (isBreak)
                               {
                                   break;
                               }
                           }


                           // The hash covers the whole temp file from its start, including any
                           // part written before a resumed download.
                           fileStream.Seek(0, SeekOrigin.Begin);
                           MD5CryptoServiceProvider md5CryptoProvider = new MD5CryptoServiceProvider();
                           computeHash = md5CryptoProvider.ComputeHash(fileStream);
                       }


                   }


                   if (BitConverter.ToString(computeHash).Replace("-", "").ToLower() == updateInfo.MD5.ToLower())
                   {
                       if (File.Exists(updateFile))
                       {
                           File.Delete(updateFile);
                       }

                       File.Move(tempFile, updateFile);

                       using (FileStream fs = File.Open(Path.Combine(updateFileDir, "updateInfo.data"), FileMode.Create))
                       {
                           IFormatter formatter = new BinaryFormatter();
                           formatter.Serialize(fs, updateInfo);
                           // The lower-case MD5 matches the folder name StartUpdate created, which
                           // is where LocalUpdateCheck and CheckUpdateStatus look.
                           CachMd5 = updateInfo.MD5.ToLower();
                       }

                       Thread.Sleep(2000);

                       this.Dispatcher.Invoke(new Action(() =>
                       {
                           this.gdPrompt.Visibility = Visibility.Collapsed;
                           this.gdUpdate.Visibility = Visibility.Collapsed;
                           this.updategdMessage.Visibility = Visibility.Collapsed;
                           this.gdProgress.Visibility = Visibility.Visible;
                           this.tblTitle.Text = "下载已完成，请进行更新！";
                           this.Title = "";
                           this.UploadStatus = false;
                           btnUpdateNow.Visibility = Visibility.Visible;
                       }));
                   }
                   else
                   {
                       if (File.Exists(tempFile))
                       {
                           File.Delete(tempFile);
                       }
                   }

               }
               catch (Exception e)
               {
                   logger.Error("下载文件异常", e);
                   this.Dispatcher.Invoke(new Action(() =>
                   {
                       this.tblTitle.Text = "下载时发生错误，请联系客服人员！";
                   }));
               }

           });


        }

        /// <summary>
        ///     当前客户端版本
        /// </summary>
        public virtual Version CurrentVersion
        {
            // Reads the "version" key from the executable's config file on each call, so a value
            // saved during this run is seen at once.
            get
            {
                var cfg = ConfigurationManager.OpenExeConfiguration(Assembly.GetEntryAssembly().Location);
                return new Version(cfg.AppSettings.Settings["version"].Value);
            }
        }

        /// <summary>
        /// Reads "setjsversion" from the config file on each call; CheckJSVersion rewrites that key
        /// after a successful download.
        /// </summary>
        public virtual Version CurrentJSVersion
        {
            get
            {
                var cfg = ConfigurationManager.OpenExeConfiguration(Assembly.GetEntryAssembly().Location);
                return new Version(cfg.AppSettings.Settings["setjsversion"].Value);
            }
        }

        /// <summary>
        /// Joins App.BASE_URL with the config "UpdateUrl" value, so the update source follows any
        /// base URL received in a start message.
        /// </summary>
        public static string RemoteUrl
        {
            get
            {
                var cfg = ConfigurationManager.OpenExeConfiguration(Assembly.GetCallingAssembly().Location);
                return App.BASE_URL + cfg.AppSettings.Settings["UpdateUrl"].Value;
            }
        }


        public virtual string CurrentApplicationDirectory => Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);


        /// <summary>
        /// Returns null when the key is absent, which makes both update checks skip the cache. The
        /// setter adds or updates the key and saves; the getter reopens the file, so a new value is
        /// visible straight away.
        /// </summary>
        public static string CachMd5
        {
            get
            {
                return ConfigurationManager.OpenExeConfiguration(Assembly.GetEntryAssembly().Location).AppSettings
                       .Settings["CachMd5"]?.Value;
            }
            set
            {
                var cfg = ConfigurationManager.OpenExeConfiguration(Assembly.GetEntryAssembly().Location);

                if (cfg.AppSettings.Settings["CachMd5"] == null)
                {
                    cfg.AppSettings.Settings.Add("CachMd5", value);
                }
                else
                {
                    cfg.AppSettings.Settings["CachMd5"].Value = value;
                }

                cfg.Save(ConfigurationSaveMode.Modified);
            }
        }

        /// <summary>
        /// Closes the launcher window as a deliberate close without ending the process itself.
        /// </summary>
        private void No_Click(object sender, RoutedEventArgs e)
        {
            isRealClose = true;
            Close();
        }

        /// <summary>
        /// Only the full names of UpdateInfo and Version are mapped; any other type name throws
        /// SerializationException. Both cache readers catch it and carry on as if no cache existed.
        /// </summary>
        private sealed class UpdateInfoBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(UpdateInfo).FullName)
                {
                    return typeof(UpdateInfo);
                }
                if (typeName == typeof(Version).FullName)
                {
                    return typeof(Version);
                }
                throw new SerializationException("不允许的类型：" + typeName);
            }
        }





        #region 自定义消息

        /// <summary>
        /// Windows message id for WM_COPYDATA, used in both directions between this window and the
        /// teacher window.
        /// </summary>
        public const int WM_COPYDATA = 0x4A; //自定义消息值

        #endregion

        /// <summary>
        /// Sequential layout matching COPYDATASTRUCT. lpData is marshalled as an ANSI string, and
        /// cbData counts its bytes including the terminating zero.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct CopyDataStruct
        {
            public IntPtr dwData; //自定义数值
            public int cbData; //数据字符串长度
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpData; //数据字符串
        }

        /// <summary>
        /// Prefix on every command sent to the teacher window, such as
        /// "LiveAssist::Main::showactived" or "LiveAssist::Main::savepath:…".
        /// </summary>
        private const string WndMsgHead = "LiveAssist::Main::";

        [DllImport("User32.dll", EntryPoint = "FindWindow")]
        public static extern IntPtr FindWindow(String lpClassName, String lpWindowName);

        [DllImport("User32.dll", EntryPoint = "SendMessage")]
        private static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, ref CopyDataStruct lParam);

        [DllImport("user32", EntryPoint = "ChangeWindowMessageFilter")]
        public static extern bool ChangeWindowMessageFilter(uint msg, int flags);

        /// <summary>
        /// Sends the text synchronously as WM_COPYDATA. A null message or a zero handle sends
        /// nothing. cbData is the byte count in the default code page plus 1, so "abc" gives 4.
        /// </summary>
        public static void SendMessage(IntPtr hwnd, String strMsg)
        {

            if (strMsg == null) return;
            if (hwnd != IntPtr.Zero)
            {
                //使用WM_COPYDATA消息传送信息
                CopyDataStruct cds;
                cds.dwData = IntPtr.Zero;
                cds.lpData = strMsg;
                cds.cbData = (Encoding.Default.GetBytes(strMsg)).Length + 1;
                int result = 0;
                SendMessage(hwnd, WM_COPYDATA, result, ref cds);
            }
        }

        /// <summary>
        /// Hooked in OnSourceInitialized and handles only WM_COPYDATA; handled is never set, so WPF
        /// keeps processing every message. Text beginning with "bjyParam" is a start request,
        /// routed by App.liveType and by the liveType inside the message. Text beginning with
        /// "JALTATRO::Teacher::" carries a handle report or a recording event from the teacher
        /// process.
        /// </summary>
        IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref Boolean handled)
        {
            if (msg == WM_COPYDATA)
            {
                // lParam points to a COPYDATASTRUCT that is valid only while the message is
                // handled, so the string is copied out at once.
                CopyDataStruct cp = (CopyDataStruct)Marshal.PtrToStructure(lParam, typeof(CopyDataStruct));
                String wndmsg = cp.lpData;
                logger.Info("LancherWindow收到窗口信息："+wndmsg);

                if (wndmsg.StartsWith("bjyParam"))
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        //独树云，独立采用相同的消息体，这里将进行区分情况的判断
                        if (!IsDsyLiveWindowClosed())
                        {
                            MessageBox.Show("上次直播课的窗口还未关闭，请先关闭后再开始新的直播课！", "警告", MessageBoxButton.OK, MessageBoxImage.Warning);
                            SendMessage(jaltatroWinHandle, WndMsgHead + "showactived");
                            return;
                        }

                        string liveType= CommandLineArgsHelper.GetLiveTypeFromStartupArgs(wndmsg);
                        if (App.liveType == "bjylive")
                        {
                            if (MainWindow != null)
                            {
                                MainWindow.Show();
                                MainWindow.Activate();
                                MessageBox.Show("上次直播课的窗口还未关闭，请先关闭后再开始新的直播课！", "警告", MessageBoxButton.OK, MessageBoxImage.Warning);
                                return;
                            }

                            if (liveType == "bjylive")
                            {
                                MainWindow = CreateBjyMainWindow(wndmsg);
                                MainWindow.Show();
                            }
                            else if (liveType == "xsjylive")
                            {
                                this.StartupDsyLive(wndmsg);
                            }
                        }
                        else if (App.liveType == "xsjylive")
                        {
                            if (liveType == "xsjylive")
                            {
                                this.StartupDsyLive(wndmsg);
                            }
                            else if (liveType == "bjylive")
                            {
                                if (MainWindow == null)
                                {
                                    MainWindow = CreateBjyMainWindow(wndmsg);
                                    MainWindow.Show();
                                }
                                else
                                {
                                    MainWindow.Show();
                                    MainWindow.Activate();
                                    MessageBox.Show("上次直播课的窗口还未关闭，请先关闭后再开始新的直播课！", "警告", MessageBoxButton.OK, MessageBoxImage.Warning);
                                }

                            }
                        }
                    }));
                }

                // 独树云通信消息
                else if (wndmsg.StartsWith("JALTATRO::Teacher::"))
                {
                    try
                    {
                        string teacherMsg = wndmsg.Replace("JALTATRO::Teacher::", "");
                        if (teacherMsg.StartsWith("handle:"))
                        {
                            // The handle arrives as decimal text and is stored. The save folder is
                            // then sent to it, and a web session is fetched for later uploads.
                            jaltatroWinHandle = new IntPtr(Convert.ToInt32(teacherMsg.Replace("handle:", "")));

                            SendVideoSavePathToJaltaTro();
                            Login4SessionId();
                        }
                        else if (teacherMsg.StartsWith("startrecord"))
                        {
                            evnevexStartRecordTime = DateTime.Now;
                        }
                        else if (teacherMsg.StartsWith("endrecord:"))
                        {
                            // The payload after "endrecord:" is the local file path. An empty or
                            // missing path is logged and nothing else happens.
                            string localfileinfo = teacherMsg.Replace("endrecord:", "");
                            logger.Info("独树云直播本地录制结束：" + localfileinfo);
                            if(!string.IsNullOrEmpty(localfileinfo) && File.Exists(localfileinfo))
                            {
                                AddJaltaTroVideoFileToUploadList(localfileinfo);
                            }
                        }

                    }
                    catch(Exception e)
                    {
                        logger.Error("WndProc处理独树云直播窗口消息异常:"+e.Message, e);
                    }
                }

            }

            return hwnd;
        }

        /// <summary>
        /// Builds the class window and subscribes to its record and close events. The push-stream
        /// menu item is shown and its events wired only for a configured city-type stream;
        /// otherwise an item added earlier is hidden. The caller assigns the result to MainWindow
        /// and shows it.
        /// </summary>
        private MainWindow CreateBjyMainWindow(string wndmsg)
        {
            MainWindow w = new MainWindow(wndmsg);
            w.OnRecordChange += MainWindow_OnRecordChange;
            w.Closed += MainWindow_Closed;

            if (!string.IsNullOrEmpty(App.liveRtmp) && !App.liveRtmp.StartsWith("undefined") && App.isFamous == App.LIVE_TYPE_CITY)
            {
                if (!rtmpIsAdd)
                {
                    menu.Items.Add(MenuSetRtmp);
                    MenuSetRtmp.Enabled = false;
                    MenuSetRtmp.Visible = true;
                    rtmpIsAdd = true;
                }
                else
                {
                    MenuSetRtmp.Visible = true;
                }
                w.OnRtmpChange += MainWindow_OnRtmpChange;
            }
            else
            {
                if (rtmpIsAdd)
                {
                    MenuSetRtmp.Visible = false;
                }
            }
            return w;
        }

        /*加载窗口句柄，注册监听消息*/

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The HwndSource exists once the source is initialized, which happens before Loaded,
            // so hooking here lets WndProc receive messages as early as possible.
            var source = PresentationSource.FromVisual(this) as HwndSource;
            if (source != null)
            {
                IntPtr handle = source.Handle;
                source.AddHook(WndProc);
            }

        }


        #region 独树云直播


        /// <summary>
        /// Runs on the UI thread. The first entry of the temp JSON is appended to rw's list, the
        /// list is saved to App.BASE_VIDEO_INFO_PATH, and the temp file is reset to an empty list.
        /// After that the process exits when a real close is pending. Otherwise collection starts,
        /// and the list is also shown unless App.isOne is "1".
        /// </summary>
        public void UpBjyVideo()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {

                try
                {

                    string content = File.ReadAllText(App.BASE_VIDEO_TMPINFO_PATH);
                    if (!string.IsNullOrEmpty(content))
                    {
                        VideosInfo jsonData = JsonHelper.ToObject<VideosInfo>(content);
                        if (jsonData.Videolist == null || jsonData.Videolist.Count == 0)
                        {
                            notifyIcon.ShowBalloonTip(1000, "温馨提示", "视频信息保存失败！", Forms.ToolTipIcon.None);
                            logger.Info("LancherWindow-stopcapture：没有查询到临时文件的视频数据");
                        }
                        else
                        {
                            logger.Info("临时文件内"+DateTime.Now+", count="+ jsonData.Videolist.Count+"\n"+content);
                            // Only the first entry is taken, even when the temp file lists more.
                            VideoInfoEntity v = jsonData.Videolist[0];
                            rw.basevideolist.Videolist.Add(v);
                            string a = JsonHelper.ToJson(rw.basevideolist);
                            File.WriteAllText(App.BASE_VIDEO_INFO_PATH, a);
                            jsonData = new VideosInfo();
                            // Resetting the temp file to an empty VideosInfo means the same
                            // recording is not added again by a later read.
                            File.WriteAllText(App.BASE_VIDEO_TMPINFO_PATH, JsonHelper.ToJson(jsonData));

                            if (isRealClose)
                            {
                                logger.Info("LancherWindow-stopcapture：isRealClose=true");
                                Thread.Sleep(1000);
                                DoExit();
                            }
                            else
                            {
                                if (App.isOne == "1")
                                {
                                    rw.CollectVideo(v);
                                    notifyIcon.ShowBalloonTip(1000, "温馨提示", v.ResName + "视频正在收集中", Forms.ToolTipIcon.None);
                                    rw.CheckFreeSpace();
                                }
                                else
                                {
                                    rw.ShowWindow();
                                    MenuVideo.Text = "隐藏录播视频列表";
                                    isVideoShow = true;
                                    rw.CollectVideo(v);
                                    notifyIcon.ShowBalloonTip(1000, "温馨提示", v.ResName + "视频正在收集中", Forms.ToolTipIcon.None);
                                    rw.CheckFreeSpace();
                                    if (rw.RadioBtn.IsChecked==true)
                                    {
                                        rw.ShowAllVideolist();
                                    }
                                    else
                                    {
                                        rw.ShowWaitVideolist();
                                    }


                                    isVideoShow = true;
                                }


                            }

                        }
                    }
                    else
                    {
                        logger.Info("LancherWindow-stopcapture：没有查询到临时文件的视频数据");
                        notifyIcon.ShowBalloonTip(1000, "温馨提示", "视频信息保存失败！", Forms.ToolTipIcon.None);
                    }

                }
                catch (Exception)
                {
                    logger.Error(" File.ReadAllText(App.BASE_VIDEO_TMPINFO_PATH) 内容为空");
                    notifyIcon.ShowBalloonTip(1000, "温馨提示", "录屏结束后准备上传视频时发生错误，请尝试手动上传！", Forms.ToolTipIcon.None);
                }
            }));
        }


        /// <summary>
        /// Accepts a server certificate only when no SSL policy error was reported.
        /// </summary>
        private static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain,
     SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None;
        }




        #region 独树云本地录制


        /// <summary>
        /// Tells the teacher process where to save local recordings, using the path chosen by
        /// SetSaveVideoPath; an empty path sends nothing.
        /// </summary>
        public void SendVideoSavePathToJaltaTro()
        {
            string savepath = App.BASE_WEBVIDEO_PATH;
            if (!string.IsNullOrEmpty(savepath))
            {
                SendMessage(jaltatroWinHandle, WndMsgHead + "savepath:" + savepath);
            }
        }

        /// <summary>
        /// Builds an entry for the finished recording, appends it to rw's list and saves the list,
        /// resets the temp info file, and starts collection with the list window shown. Any failure
        /// is logged and the list is left as it was at that point.
        /// </summary>
        public void AddJaltaTroVideoFileToUploadList(string filepath)
        {
            try
            {
                VideoInfoEntity v = CreateVideoInfo4JaltaTro(filepath);
                rw.basevideolist.Videolist.Add(v);
                string a = JsonHelper.ToJson(rw.basevideolist);
                File.WriteAllText(App.BASE_VIDEO_INFO_PATH, a);


                VideosInfo jsonData = new VideosInfo();
                File.WriteAllText(App.BASE_VIDEO_TMPINFO_PATH, JsonHelper.ToJson(jsonData));

                rw.ShowWindow();
                MenuVideo.Text = "隐藏录播视频列表";
                isVideoShow = true;
                rw.CollectVideo(v);
                notifyIcon.ShowBalloonTip(1000, "温馨提示", v.ResName + "视频正在收集中", Forms.ToolTipIcon.None);
                rw.CheckFreeSpace();
                if (rw.RadioBtn.IsChecked == true)
                {
                    rw.ShowAllVideolist();
                }
                else
                {
                    rw.ShowWaitVideolist();
                }
            }
            catch (Exception e)
            {
                logger.Error("AddJaltaTroVideoFileToUploadList Error:" + e.Message, e);
            }
        }

        #endregion


        /// <summary>
        /// Builds the upload entry from App session values and config URLs. The duration is
        /// measured from evnevexStartRecordTime. Example: a start at 10:00:00 and a call at
        /// 10:45:30 give EslipsTime 2,730,000 and VideoTime "00:45:30"; whole days are not shown by
        /// the hh format.
        /// </summary>
        private VideoInfoEntity CreateVideoInfo4JaltaTro(string filepath)
        {
            string resName = App.resName;
            string teacherName = GetTeacherUserName();
            string liveCourseCode = App.liveCourseCode;
            string outFilePath = filepath;


            TimeSpan ts = DateTime.Now - evnevexStartRecordTime;
            double tas = ts.TotalMilliseconds;
            string videotime = ts.ToString(@"hh\:mm\:ss");


            VideoInfoEntity v = new VideoInfoEntity()
            {
                OutFilePath = outFilePath,
                LiveCourseCode = liveCourseCode,
                ResName = resName,
                VideoName = resName,
                TimeOrder = DateTime.Now.ToString("HHmmss"),
                TeacherName = teacherName,
                UploadProgress = 0,
                CreatTime = evnevexStartRecordTime.ToString("MM/dd HH:mm:ss"),
                EslipsTime = tas,
                VideoTime = videotime,
                Length = (new FileInfo(outFilePath)).Length,
                CookieKey = App.cookieKey,
                CookieVal = App.cookieVal,
                LoginAccount = App.loginAccount,
                BaseUrl = App.BASE_URL,
                CITY_HPST_URL = App.CITY_HPST_URL,
                IsFamous = App.isFamous,
                CityPath = App.cityPath,
                SubjectCode = App.subjectCode,
                UpLoadUrl = ConfigurationManager.AppSettings["UpLoadUrl"],
                LiveResUrl = ConfigurationManager.AppSettings["LiveResUrl"],
                ChunkedInfoUrl = ConfigurationManager.AppSettings["ChunkedInfoUrl"],
                IsUploading = false,
                IsEnd = false,
                FileType = "collect"
            };
            // City-type classes store the city session cookie in CookieVal in place of the web
            // one.
            if (App.isFamous == App.LIVE_TYPE_CITY)
            {
                v.CookieVal = App.CITY_TOKEN_SESSIONID4CITY;
            }
            return v;
        }

        /// <summary>
        /// Uses App.teacherName when it is set. Otherwise it parses the first command-line
        /// argument, with the prefix and trailing slash removed, and takes "name", or failing that
        /// "user_name" from the URL-decoded "bjyParam" value. It returns "" when none is found.
        /// With no argument the indexing throws, and AddJaltaTroVideoFileToUploadList logs it.
        /// </summary>
        private string GetTeacherUserName()
        {
            if (!string.IsNullOrEmpty(App.teacherName))
            {
                return App.teacherName;
            }

            var param = Environment.GetCommandLineArgs()[1];
            string prefix = App.startpreffixe;
            if (param.StartsWith(prefix))
            {
                param = param.Substring(prefix.Length);
                if (param[param.Length - 1] == '/')
                {
                    param = param.Substring(0, param.Length - 1);
                }
            }

            var queryParam = HttpUtility.ParseQueryString(param);
           
            var userName = queryParam["name"];
            if (string.IsNullOrEmpty(userName) || userName.StartsWith("undefined"))
            {
                var bjyparam = queryParam["bjyParam"];
                NameValueCollection queryParam2 = HttpUtility.ParseQueryString(HttpUtility.UrlDecode(bjyparam));
                userName = queryParam2["user_name"];
            }
            if (userName != null) { return userName; }
            return "";
        }

        /// <summary>
        /// Asks the server for a web session id and stores it as a "_sessionid4web_=" cookie. Only
        /// when that succeeds does it request a city token and store it as a "_sessionid4city_="
        /// cookie. Network errors and other errors each get their own log entry and message box.
        /// </summary>
        private void Login4SessionId()
        {
            try
            {
                HttpHelper http = new HttpHelper(App.BASE_URL);

                var m = http.LoginWhithOutPassword2Web();
                App.sessionid4web = m;
                if (!string.IsNullOrEmpty(m))
                {
                    App.cookieVal = "_sessionid4web_=" + m;
                    var cityToken = http.CityToken(null);
                    if (!string.IsNullOrEmpty(cityToken))
                    {
                        App.sessionid4city = cityToken;
                        App.CITY_TOKEN_SESSIONID4CITY = "_sessionid4city_=" + cityToken;
                    }
                }
            }
            catch (WebException web)
            {
                jaltatro.HelpWindows.HttpUtilize.WebExceptionLogger(logger, web, "初始化登录时网络请求异常");
                MessageBox.Show("初始化登录服务器网络请求发生错误", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception e)
            {
                logger.Error("初始化登录时异常", e);
                MessageBox.Show("初始化登录服务器失败", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        #endregion

        /// <summary>
        /// True when no teacher window handle has been reported or IsWindow no longer recognises it
        /// as a window; StartupDsyLive, the WebSocket handler and WndProc use it to refuse a second
        /// class.
        /// </summary>
        public bool IsDsyLiveWindowClosed()
        {
            return jaltatroWinHandle == System.IntPtr.Zero || IsWindow(jaltatroWinHandle) == 0;
        }

        #region 双师匡课


        /// <summary>
        /// Returns nonzero only while the handle refers to an existing window.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int IsWindow(IntPtr hWnd);




        #endregion

    }



}
