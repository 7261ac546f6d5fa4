/*
 * The teacher's main classroom window: it sets up the live session, drawing area, camera views and
 * chat, and decides what the application does when the window closes. The constructor builds the
 * IM identity, the message factory and the room and message API helpers, and sizes the window to
 * the desktop work area. The Loaded handler then runs the rest of the setup in a fixed order and
 * subscribes to IM, network and activation events. Activated watches for work-area changes,
 * PreviewKeyDown maps Space and Escape to video and canvas actions, and Closed chooses between
 * relaunching the launcher, a join-code callback and ending the process.
 */
using LorvoTix.CommonControl;
using LorvoTix.CommonInfo;
using LorvoTix.CommonWindow;
using LorvoTix.CourseSub;
using LorvoTix.Entity;
using LorvoTix.Entity.Room;
using LorvoTix.Help;
using LorvoTix.Help.MessageApi;
using LorvoTix.HelpWindows;
using LorvoTix.Service;
using SelveVia.BWebSocket;
using ElreVio;
using EvnevexPptAssist;
using jaltatro.Common;
using jaltatro.CommonControl.ChatArea;
using jaltatro.CommonWindow;
using jaltatro.CommonWindow.Question;
using jaltatro.Entity.ImMessage;
using jaltatro.Entity.Question;
using jaltatro.Entity.Room;
using jaltatro.Help;
using jaltatro.ThemeDictionary;
using HyPenAssis.Helper;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Management;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using LorvoTix.Views;

namespace LorvoTix
{
	public partial class HomePageWindow : Window
    {
        /// <summary>
        /// Logger named after the class, so its entries can be filtered by that name.
        /// </summary>
        private log4net.ILog logger = log4net.LogManager.GetLogger(nameof(HomePageWindow));

        /// <summary>
        /// Win32 and GDI imports for handles, device contexts, bitmaps and window capture; they are
        /// declared here for use by the window's capture and drawing code.
        /// </summary>
        [DllImport("kernel32", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        [DllImport("User32.dll")]
        public static extern bool GetCursorPos(out jaltatro.Help.POINT pt);

        [DllImport("user32.dll")]
        public static extern int ShowCursor(bool bShow);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr GetDesktopWindow();

        [DllImport("gdi32.dll")]
        public static extern int BitBlt(IntPtr hdcDest, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, uint dwRop);

        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        [DllImport("user32.dll")]
        private static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern IntPtr GetWindowDC(IntPtr hWnd);

        [DllImport("User32.dll")]
        private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        /// <summary>
        /// Second BitBlt binding to the same gdi32 export; it differs from the public one only in
        /// taking the raster operation as CopyPixelOperation instead of uint.
        /// </summary>
        [DllImport("gdi32.dll")]
        private static extern int BitBlt(IntPtr hdcDest, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, CopyPixelOperation dwRop);

        [DllImport("gdi32.dll")]
        private static extern IntPtr CreateCompatibleDC(IntPtr hdc);

        [DllImport("gdi32.dll")]
        private static extern IntPtr CreateCompatibleBitmap(IntPtr hdc, int nWidth, int nHeight);

        [DllImport("user32.dll")]
        private static extern IntPtr GetWindowRect(IntPtr hWnd, out jaltatro.Help.Win32API.RECT rect);

        [DllImport("user32.dll")]
        private static extern bool PrintWindow(IntPtr hwnd, IntPtr hdcBlt, uint nFlags);

        [DllImport("gdi32.dll")]
        private static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);

        [DllImport("gdi32.dll")]
        private static extern int DeleteDC(IntPtr hdc);

        /// <summary>
        /// FindWindow and SendMessage with a CopyDataStruct are declared together so data can be
        /// sent to another top-level window as a WM_COPYDATA message.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "FindWindow")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("User32.dll", EntryPoint = "SendMessage")]
        private static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, ref jaltatro.Help.Win32API.CopyDataStruct lParam);

        /// <summary>
        /// ChangeWindowMessageFilter adds a message to, or removes it from, the process's UIPI
        /// filter, which decides whether lower-integrity processes can deliver that message to this
        /// window.
        /// </summary>
        [DllImport("user32", EntryPoint = "ChangeWindowMessageFilter")]
        public static extern bool ChangeWindowMessageFilter(uint msg, int flags);

        /// <summary>
        /// Native handle of this window; it stays IntPtr.Zero until Loaded reads it through
        /// WindowInteropHelper.
        /// </summary>
        private IntPtr mHandle = IntPtr.Zero;
        //是否打开摄像头
        private bool isRightCamera = true;

        /// <summary>
        /// Created in the constructor from App.timGroupId and selfUserInfo4Im, then handed to
        /// messageApiHelper, so both build messages for the same group and sender.
        /// </summary>
        private SelveVia.BWebSocket.MessageFactory messageFactory;
		private jaltatro.Entity.ImMessage.User selfUserInfo4Im;
        private jaltatro.CourseSub.CameraView camera;
        private LorvoTix.CommonControl.CameraPanelControl cameraPanel;
        private LorvoTix.Help.EvnevexCustomCanvas drawWindow;
        private VisualBrush vbDrawWindow;
		/// <summary>
		/// Created when the window object is created, not on demand.
		/// </summary>
		private AudioWindow audioWin = new AudioWindow();
        private string currQuestionSetCode = "";
		//是否正在推送
		private bool isPush;
		//是否主动关闭左侧和上方工具条
		private bool isSwitchLeftClose;
        private int pushErrorTimes;
       
        private string pushgid = "";
		private ShareWindow shareWin;
		private System.Threading.Thread playThread;
		private int left;
		private int top;
		private IsBusyWindow busyWindow;
		private SetQuestionWindow quesWindow;
		private QuestionInfoEntity quesInfo;
        private int pushCount;
        private List<PptNewControl> pptViewNewList = new List<PptNewControl>();
        private PptNewControl currPptViewNew = new PptNewControl();
        private PptNew pptNew = new PptNew();
        private bool isOwnerFinish;
        private int submitCount;
        private bool isAnswering;
        private AnsweringWindow ansWin;
        private LorvoTix.Entity.Room.CourseRes coursePrevious = new LorvoTix.Entity.Room.CourseRes();
        private PPTview pptView;
        private PPT ppt;
		private MessageApiHelper messageApiHelper;
		private RoomService roomService;
		private jaltatro.CourseSub.DeviceTest.TestTabWindow settingWindow;
		private LorvoTix.CommonWindow.ClassWindow classWindow;
        private int active = 1;
        //连麦时头像显示摄像头或屏幕
        private bool isAudio;
        public List<int> checkInDetailList = new List<int>();
        private ProcessStartInfo startInfo;
        private jaltatro.Help.ToastHelp toast = new jaltatro.Help.ToastHelp();
        /// <summary>
        /// Timestamp paired with showCpuOverloadInterval; both start at construction time.
        /// </summary>
        private DateTime lastShowCpuOverloadTime = DateTime.Now;
        /// <summary>
        /// 2 * 60 * 1000 = 120000 ms, which is two minutes.
        /// </summary>
        private int showCpuOverloadInterval = 2 * 60 * 1000;

        private int min;
        private int CurrentCameraCap = 320;
        private int winLeft;
        private int winTop;
        private int winWidth;
        private int winHeight;
        private bool isReload;
        private bool isDirectClose;
        private bool isJoinCodeChanged;
        /// <summary>
        /// Native bitmap handle that starts as IntPtr.Zero.
        /// </summary>
        private IntPtr hRightBitmap = IntPtr.Zero;
        public LorvoTix.Views.CheckTimeWindow checkTimeWindow;
        public string currMicUserCode;
        private System.Threading.Timer questionTimer;

        public string currMicCamPath;
        private System.Timers.Timer classTimer;
        private DateTime classStartTime;
        private bool isCameraExist;
        /// <summary>
        /// Separate lock objects let the user list, IP timer and resize timer be guarded
        /// independently of each other.
        /// </summary>
        private object changeUserListLocker = new object();
        private InfoMessageWindow infowin;
        public System.Threading.Timer checkUserTimer;
        public System.Threading.Timer checkIptimer;
        private object locker = new object();
        private object ipTimerLocker = new object();
        public System.Threading.Timer changeSizeTimer;
        private object lockerChangeSize = new object();
        private bool needLogoutIm = true;
        private bool isSettings;
        private double originTop;
        private double originLeft;
        private double ScrollHeightTop;
        private double ScrollWidthLeft;
        private System.Threading.Timer authSessionCheckTimer;
        private AnswerCardWindow answerCardWin;
        public double currPencilSize = 1.0d;
        public double currGraphicalSize = 2.0d;
        public string currGraphicalColor = "#FB0407";
        public LorvoTix.HelpWindows.AiSetBordWindow aiSet = new LorvoTix.HelpWindows.AiSetBordWindow();
        private HyPenAssis.HyPenAssis hypenAssis;
        private int messageLeft;
        private int messageTop;
        private LorvoTix.HelpWindows.SetHypenWindow setHypenWindow;
        /// <summary>
        /// Default cursor size of 32x32; Loaded replaces both values with the size reported by
        /// CursorDrawer.GetCursorSize.
        /// </summary>
        private int cursorWidth = 32;
        private int cursorHeight = 32;
        /// <summary>
        /// The constructor stores the work area size here, and Activated compares the current work
        /// area against it to detect a resolution change.
        /// </summary>
        private double lastWorkareaWidth;
        private double lastWorkareaHeight;
        //观看学生桌面
        private bool needCloseMicLink;
        private bool isClosingMicLink;
        private string lastClosedMicLinkUserCode;
        //工具箱
        private CanvasToolWindow canvasToolWindow;
        //面板底部可关闭按钮宽度
        private const int ShowMoreButtonWidth = 1485;
        private LorvoTix.Help.RelayLinkMicHelper relayLinkMicHelper;
        private string currMicRetweetUrl;
        private List<jaltatro.Entity.Com.ComEntity> SpeakerList = new List<jaltatro.Entity.Com.ComEntity>();
        private List<jaltatro.Entity.Com.ComEntity> MicrophoneList = new List<jaltatro.Entity.Com.ComEntity>();
        private List<string> CameraList = new List<string>();
        private bool isScreenModeSplitTwo;
        //摄像头判断
        private DateTime currentTime = DateTime.Now;
        private DateTime pushCurrentTime = DateTime.Now;
        private App thisApp;
        //摄像头面板窗口宽高(给摄像头使用)
        private double cameraPanelWinWidth;
        private double cameraPanelWinHeight;
        //摄像头面板窗口位置距离白板（280用来参考的除系数的）
        private double cameraPanelWinTop;
        private double cameraPanelWinLeft;

        private bool needForeKeyFrame = true;
        private MouseEventQueueHelper mouseEventQueueHelper;
        //摄像头面板窗口位置距离白板central
        private System.Drawing.Rectangle cameraPanelPositionInCanvas;

        private int countIp;
        private bool isCameraCapturing;
        private bool isCameraPushing;

        private int rePushMainStreamCount4NetError;

        private int canvasCount;
        /// <summary>
        /// foreBmp, _backBmp and switchFrameBmp are all created in Loaded at the same pixel size as
        /// renderBmp, so frames can be copied between them without scaling.
        /// </summary>
        private Bitmap foreBmp;
        private Bitmap _backBmp;
        private bool isMinimized;
        private Bitmap switchFrameBmp;
        private bool isPushingSwitchFrame;
        private RenderTargetBitmap renderBmp;
        private LastShapeGeometryInfo lastGeometryInfo;

        private Task taskPushCameraFrame;
        private Task taskPushCameraStream;


        private shape currentShape = shape.none;
        private CanvasSelect currentCanvasSelect = CanvasSelect.mouse;
        private int currentColor;
        private MethodInfo mtd_InvokeButtonClick;

        IntPtr recorderWinHandle = IntPtr.Zero;
        #region 采集指定摄像头

        private Thread cameraFramePushThread;
        private bool isCameraFramePush;
        private DateTime lastCameraFramePushTime;
        private int camFrameWidth;
        private int camFrameHeight;
        private Bitmap bitmapCameraFrame;

        #endregion
        #region 本地录课

        private System.Diagnostics.Process localRecordProc;
        /// <summary>
        /// File extension used for local recordings.
        /// </summary>
        private const string RECORDER_FILE_EXT=".flv";
        private Task taskWaitSaveRecordFileEnd;
        private bool isSaveRecordFileCompleted = false;

        #endregion
        #region PublicValue

        /// <summary>
        /// CLR wrapper over the CurrPencilColorProperty dependency property, so XAML bindings and
        /// property change notifications see every value written through it.
        /// </summary>
        public string CurrPencilColor
        {
            get { return (string)this.GetValue(CurrPencilColorProperty); }
            set { this.SetValue(CurrPencilColorProperty, value); }
        }


        public string ShowTitle
        {
            get { return (string)GetValue(ShowTitleProperty); }
            set { SetValue(ShowTitleProperty, value); }
        }
        /// <summary>
        /// Change callback with an empty body, so a change to ShowTitle triggers no extra work
        /// here.
        /// </summary>
        private static void ShowTitleChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {

        }

        /// <summary>
        /// Stores the value only through SetValue, so bindings on IsShowMoreButtonProperty receive
        /// every change.
        /// </summary>
        public bool IsShowMoreButton
        {
            get { return (bool)GetValue(IsShowMoreButtonProperty); }
            set
            {
                SetValue(IsShowMoreButtonProperty, value);
            }
        }

        #endregion
        #region  画图

        /// <summary>
        /// WM_COPYDATA is the standard Win32 message number for passing a data block between
        /// processes; it matches the CopyDataStruct SendMessage overload above.
        /// </summary>
        public const Int32 WM_COPYDATA = 0x004A;
        public const int WM_OPENNEW = 0x5A;

        #endregion

        private LorvoTix.CommonWindow.CameraPanelWindow cameraPanelWindow;
        /// <summary>
        /// InitializeComponent has to run first because the next lines write to named XAML buttons.
        /// The window registers itself with BusinessCallbacks only when App.GetInstance returns an
        /// instance. messageFactory is built before messageApiHelper because the helper takes it as
        /// an argument. The Loaded handler is attached last, so the rest of the setup runs only
        /// once the window is shown.
        /// </summary>
        public HomePageWindow()
        {
            InitializeComponent();
            // The title and the two lock buttons use the configured teacher and student names from
            // App.AppParams, so those labels follow App.AppParams.
            Title = $"空中课堂{App.AppParams.TeacherName}端";
            btnOpenStuLocker.Content = $"{App.AppParams.StudentName}锁";
            btnLockSmall.Content = $"{App.AppParams.StudentName}锁";

            thisApp = App.GetInstance();
            if (thisApp != null)
            {
                thisApp.BusinessCallbacks.HomePageWindowCreate(this);

            }
            // Identity this client uses in IM messages, taken from the App-level login values and
            // tagged with the Windows device type.
            selfUserInfo4Im = new jaltatro.Entity.ImMessage.User()
            {
                avatar = App.avatar,
                deviceType = Const.DEVICE_TYPE_WINDOWS,
                userCode = App.userCode,
                userName = App.userName,
                userRole = App.userRole
            };
            messageFactory = new SelveVia.BWebSocket.MessageFactory(App.timGroupId, selfUserInfo4Im);
            roomService = new RoomService(App.serverUrl);
            messageApiHelper = new MessageApiHelper(App.serverUrl, messageFactory);
            // True only when App.screenMode equals 20; any other value leaves the split-two mode
            // off.
            isScreenModeSplitTwo = App.screenMode == 20;


            #region 初始化数据面板

            InitCameraViews();
            // The logo is replaced only when a URI is configured; RelativeOrAbsolute accepts both
            // relative and absolute forms.
            if (!String.IsNullOrEmpty(InteractiveInfo.LogoUri))
            {
                this.imgLogo.Source = new BitmapImage(new Uri(InteractiveInfo.LogoUri, UriKind.RelativeOrAbsolute));
            }
            // Places the window at the origin and fills the work area rather than the full screen,
            // so the taskbar stays visible. The same size is stored for the later comparison in
            // Activated.
            this.Left = 0;
            this.Top = 0;
            this.Width = SystemParameters.WorkArea.Width;
            this.Height = SystemParameters.WorkArea.Height;
            this.lastWorkareaWidth = SystemParameters.WorkArea.Width;
            this.lastWorkareaHeight = SystemParameters.WorkArea.Height;
            #endregion
            this.classWindow = new LorvoTix.CommonWindow.ClassWindow();
            this.mouseEventQueueHelper = MouseEventQueueHelper.GetInstance();
            this.Loaded += new RoutedEventHandler(HomePageWindow_Loaded);

        }


        /// <summary>
        /// The whole setup sits in one try block. If any step throws, the error is logged and a
        /// queued dispatcher action shows a dialog, then calls DoCloseHomePageWindow with a
        /// callback that sets isDirectClose before Close. Setup steps after a failure do not run.
        /// </summary>
        private void HomePageWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                logger.Info("HomePageWindow Loaded  Start...");
                InitMoreButtonVisi();//初始显示状态
                // Routes unhandled exceptions on the UI dispatcher to this window's handler for as
                // long as the application runs.
                App.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;
                //获取鼠标大小
                LorvoTix.Help.CursorDrawer.GetCursorSize(out cursorWidth, out cursorHeight);
                // The check-time window is owned by this window, and its OK and export buttons are
                // handled here.
                checkTimeWindow = new LorvoTix.Views.CheckTimeWindow();
                checkTimeWindow.Owner = this;
                checkTimeWindow.btnOk.Click += this.BtnOk_Click;
                checkTimeWindow.btnExportCheck.Click += this.BtnExportCheck_Click;
                LoadChatArea();

                IniHypenAssis();

                if (InteractiveInfo.LiveRoomNotice != null)
                {
                    chatArea.NoticeText = InteractiveInfo.LiveRoomNotice;
                }
                
                // The capture API is created only when no earlier window has already stored one in
                // InteractiveInfo.
                if (InteractiveInfo.EvnevexCatureApi == null)
                {
                    InteractiveInfo.EvnevexCatureApi = new jaltatro.Help.EvnevexCaptureApi();
                }

                // The native handle only exists once the window has a presentation source, which
                // is why it is read in Loaded and not in the constructor.
                mHandle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
                logger.Info("获取主窗口句柄:" + mHandle);
                InteractiveInfo.DesktopHandle = GetDesktopWindow();
                // GetPlaySize must run before the bitmaps are sized from gdPlay. Pixel size is the
                // DIP size times App.dpiScale; for example, 1280 x 720 DIPs at a scale of 1.5
                // gives 1920 x 1080 pixels. Convert.ToInt32 rounds to the nearest integer and
                // sends exact halves to the even value.
                GetPlaySize();
                int width = Convert.ToInt32(gdPlay.Width * App.dpiScale);
                int height = Convert.ToInt32(gdPlay.Height * App.dpiScale);
                // renderBmp uses premultiplied Pbgra32 at 96 DPI, and foreBmp uses the matching
                // premultiplied 32bppPArgb format. Its resolution is copied from renderBmp so
                // pixel data can move between the WPF and GDI+ bitmaps unchanged.
                renderBmp = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
                foreBmp = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
                foreBmp.SetResolution((float)renderBmp.DpiX, (float)renderBmp.DpiY);
                _backBmp = new Bitmap(width, height);
                switchFrameBmp = new Bitmap(width, height);

                logger.Info("主讲登录");
                //状态检测
                DeviceCheck();
                //设置页默认值(音量，摄像头麦克风)
                ReadDefaultDevices();
                //判断教室类型 播放摄像头
                InitOpenUcCamera();
                //初始化画板
                AddDraw();
                
                //初始化加载
                InitBusyWindow();
                InitPpt();

                //上课按钮显示
                btnClass.Visibility = Visibility.Visible;
                //上课检测
                if (!App.IsSwitchRoom)
                {
                    bool isAutoCheck = InteractiveInfo.Settings.OtherSettings.IsAutoCheck;
                    if (isAutoCheck)
                    {
                        App.Current.Dispatcher.BeginInvokeLogged(new Action(() =>
                        {
                            ShowTestWindow();
                        }), null);
                    }
                }
                


                SetCourse();
                AddHomeInfo();
                //初始化举手状态
                if (InteractiveInfo.HandUpState)
                {
                    btnAllowHandUp.Visibility = Visibility.Hidden;
                    btnAllowHandUpSmall.Visibility = Visibility.Hidden;
                    btnForbidHandUp.Visibility = Visibility.Visible;
                    btnForbidHandUpSmall.Visibility = Visibility.Visible;
                }
                else
                {
                    btnAllowHandUp.Visibility = Visibility.Visible;
                    btnAllowHandUpSmall.Visibility = Visibility.Visible;
                    btnForbidHandUp.Visibility = Visibility.Hidden;
                    btnForbidHandUpSmall.Visibility = Visibility.Hidden;
                }
                //学生锁屏
                if (InteractiveInfo.IsStuLockScreen)
                {
                    btnLockSmall.Visibility = Visibility.Hidden;
                    btnOpenStuLocker.Visibility = Visibility.Hidden;
                    btnUnLockSmall.Visibility = Visibility.Visible;
                    btnCloseStuLocker.Visibility = Visibility.Visible;
                }
                else
                {
                    btnLockSmall.Visibility = Visibility.Visible;
                    btnOpenStuLocker.Visibility = Visibility.Visible;
                    btnUnLockSmall.Visibility = Visibility.Hidden;
                    btnCloseStuLocker.Visibility = Visibility.Hidden;
                }
                // Has its own try block, so a failure to configure video capture is only logged
                // and the remaining setup still runs. It receives the pixel width and height
                // computed above.
                try
                {
                    InteractiveInfo.EvnevexCatureApi.SetVideo(15, width, height);
                }
                catch (Exception exception)
                {
                    logger.Error(exception.Message, exception);
                }
                StartIpTimer();
                StartAuthSessionCheckTimer();
                needLogoutIm = true;
                PreventForCurrentThread();
                // BusinessCallbacks is told the window has loaded only after the timers and thread
                // setup above are in place.
                if (thisApp != null)
                    thisApp.BusinessCallbacks.HomePageWindowLoaded(this);
                // Subscribed only here, so size changes made in the constructor and earlier in
                // this handler do not reach InitMoreButtonVisi.
                SizeChanged += HomePageWindow_SizeChanged;


                // Stored history is processed before OnMessage is subscribed, so earlier messages
                // are handled before live ones.
                HandleHistoryMessage();
                App.ImClient.OnMessage += ImClient_OnMessage;
                App.ImClient.OnKickedOut += ImClient_OnKickedOut;
                this.netStatusCtr.OnNetStatusChanged += this.NetStatusCtr_OnNetStatusChanged;
                Activated += HomePageWindow_Activated;
                // The camera placeholder image is used only when the room defines one. Its address
                // is the server URL, then "/assetsView", then the stored path.
                if (!String.IsNullOrEmpty(InteractiveInfo.LiveRoomInfo.cameraImgUrl))
                {
                    camera.IsShowImage = true;
                    camera.ImageSource = LorvoTix.App.serverUrl + "/assetsView" + InteractiveInfo.LiveRoomInfo.cameraImgUrl;
                }
                // Queued on the dispatcher, so the room-switch follow-up runs after Loaded
                // returns.
                this.Dispatcher.BeginInvokeLogged(new Action(() =>
                {
                    DoSwitchRoomAfterLoaded();
                }), null);

                ShowCameraPanelWindow();
                this.canvasToolWindow.Activate();
                ShowClassWindow();

                //计时器
                classTimer = new System.Timers.Timer(1000);
                classTimer.Elapsed += ClassTimer_Elapsed;
                classTimer.AutoReset = true;
                logger.Info("HomePageWindow Loaded  End...");
            }
            catch (Exception ex)
            {
                logger.Error("HomePageWindow Loaded Error:" + ex.Message, ex);
                this.Dispatcher.BeginInvokeLogged(new Action(() =>
                {
                    EvnevexMessageBox.ShowDialog("主窗口初始化失败，程序将关闭，请重新启动本程序！", this);
                    DoCloseHomePageWindow(() =>
                    {
                        isDirectClose = true;
                        this.Close();
                    });
                }), null);
            }
        }
        /// <summary>
        /// 尺寸改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HomePageWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Re-evaluates the bottom buttons on every size change.
            InitMoreButtonVisi();
        }
        /// <summary>
        /// Compares the work area with the last recorded size each time the window is activated. On
        /// a change, it stores the new size, resizes the window, recomputes the play area, moves
        /// the draw window, and queues a message recommending a restart. An unchanged work area
        /// does nothing.
        /// </summary>
        private void HomePageWindow_Activated(object sender, EventArgs e)
        {
            double currWorkareaWidth = SystemParameters.WorkArea.Width;
            double currWorkareaHeight = SystemParameters.WorkArea.Height;
            if (currWorkareaWidth != lastWorkareaWidth || currWorkareaHeight != lastWorkareaHeight)
            {
                logger.Info($"发现桌面区域变化：newWidth={currWorkareaWidth}, newHeight={currWorkareaHeight}, oldWidth={lastWorkareaWidth}, oldHeight={lastWorkareaHeight}");
                lastWorkareaWidth = currWorkareaWidth;
                lastWorkareaHeight = currWorkareaHeight;
                this.Width = currWorkareaWidth;
                this.Height = currWorkareaHeight;
                GetPlaySize();
                ResetDrawWindowLocation();
                this.Dispatcher.BeginInvokeLogged(new Action(() =>
                {
                    string tips = "发现主窗口尺寸发生变化，可能由于系统分辨率改变导致，直播程序不支持启动后改变尺寸，为保证直播效果正常，建议重启本程序！";
                    EvnevexMessageBox.ShowOk(tips, this, true);
                }), null);
            }
        }
        /// <summary>
        /// Space toggles video playback only when neither the chat input nor the user search box
        /// has focus and the current resource type is "Video". Player state 2 pauses and state 4
        /// resumes; any other state is ignored. e.Handled is never set, so the key still continues
        /// to other handlers.
        /// </summary>
        private void HomePageWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                if (!chatArea.controlChat.rtbChatInput.IsFocused 
                    && !chatArea.controlOnlineUser.tbSearch.IsFocused
                    && "Video".Equals(InteractiveInfo.CurrentCourse.resType))
                {
                    int playerState4Preview = ucVideo.GetPlayerState();
                    if (playerState4Preview == 2)
                    {
                        ucVideo.PauseCurrVideo();
                    }
                    else if (playerState4Preview == 4)
                    {
                        ucVideo.PlayCurrVideo();
                    }
                }
                return;
            }
            // Escape returns the canvas to mouse mode under the same focus rule, so typing Escape
            // in chat or search does not change the drawing tool.
            if (e.Key == Key.Escape)
            {
                if (!chatArea.controlChat.rtbChatInput.IsFocused 
                    && !chatArea.controlOnlineUser.tbSearch.IsFocused)
                {
                    this.SetCanvasToMouse();
                }
                return;
            }
        }
        /// <summary>
        /// BusinessCallbacks is notified first with the reload flag. Any local recording that is
        /// running is stopped before the window decides what happens next.
        /// </summary>
        private void HomePageWindow_Closed(object sender, EventArgs e)
        {
            if (thisApp != null)
            {
                thisApp.BusinessCallbacks.HomePageWindowClosed(isReload);
            }
            //退出前，如果正在录课，先停止录课
            if (InteractiveInfo.Settings.LocalRecordSettings.HasLocalRecord  && InteractiveInfo.IsLocalRecording )
            {
                StopLocalRecorder();
            }
            // isReload takes priority: a new LauncherWindow becomes the main window. Otherwise a
            // join-code change is reported through BusinessCallbacks. In every other case
            // Environment.Exit(0) ends the whole process, including any threads still running.
            if (isReload)
            {
                LauncherWindow launcherWindow = new LauncherWindow();
                App.Current.MainWindow = launcherWindow;
                App.Current.MainWindow.Show();
            }
            else if(isJoinCodeChanged)
            {
                if(thisApp!=null)
                    thisApp.BusinessCallbacks.WindowClosed4JoinCodeChanged();
            }
            else
            {
                Environment.Exit(0);
            }
        }








    }
}
