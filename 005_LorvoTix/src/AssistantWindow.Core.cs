/*
 * Builds, loads and tears down the assistant window. The constructor creates the IM user identity,
 * message factory, room service, message API helper and camera view from global App and
 * InteractiveInfo settings, then sizes the window to the work area. On Loaded it creates the
 * check-time window, chat area, device state, camera, video playback and timers, notifies the
 * app's business callbacks, and replays history before it subscribes to live IM events. Closing
 * can be cancelled by BeforeCloseAssistantWindow unless isDirectClose is set. Closed then picks
 * one of three paths: reopen the launcher, hand off for a join-code change, or exit the process.
 * The fields hold streaming, mic-link and closing state shared by the other partial files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using jaltatro.Common;
using jaltatro.CommonWindow;
using jaltatro.CommonWindow.Question;
using jaltatro.CourseSub;
using jaltatro.Entity.CommonParams;
using jaltatro.Entity.Com;
using jaltatro.Entity.ImMessage;
using jaltatro.Entity.Question;
using LorvoTix.CommonInfo;
using LorvoTix.Help.MessageApi;
using LorvoTix.Service;
using SelveVia.BWebSocket;

namespace LorvoTix
{
    /// <summary>
    /// 助教窗体：构造、字段、加载与关闭
    /// </summary>
    public partial class AssistantWindow : Window
    {
        private log4net.ILog logger = log4net.LogManager.GetLogger(nameof(AssistantWindow));

        private App thisApp;
        private MessageFactory messageFactory;
        private User selfUserInfo4Im;
        private MessageApiHelper messageApiHelper;
        private RoomService roomService;
        private jaltatro.Help.ToastHelp toast = new jaltatro.Help.ToastHelp();
        /// <summary>
        /// Priority used by the IM message handlers when they queue work on the dispatcher.
        /// </summary>
        private DispatcherPriority imMessageDispatcherPriority = DispatcherPriority.Normal;
        private CameraView camera;
        private System.Drawing.Bitmap defbitmap = new System.Drawing.Bitmap(320, 240);

        private IsBusyWindow busyWindow;
        private SetQuestionWindow quesWindow;
        private AnsweringWindow ansWin;
        private QuestionInfoEntity quesInfo;
        private jaltatro.CourseSub.DeviceTest.TestTabWindow settingWindow;
        private TimerWindow timerWindow;
        private InfoMessageWindow infowin;
        private NoticeReadWindow noticeRead;
        public LorvoTix.Views.CheckTimeWindow checkTimeWindow;
        /// <summary>
        /// Stays non-null while the mic-invite confirmation box exists. HandleMessage4MicInvite
        /// checks it so that a second box is not opened.
        /// </summary>
        private EvnevexMessageBox resultInvite;
        private EvnevexMessageBox resultInviteCam;

        private string currQuestionSetCode = "";
        private string pushgid = "";
        private int pushCount;
        private int submitCount;
        private bool isOwnerFinish;
        private bool isAnswering;

        private List<string> CameraList = new List<string>();
        private List<ComEntity> MicrophoneList = new List<ComEntity>();
        private List<ComEntity> SpeakerList = new List<ComEntity>();

        private System.Threading.Timer CheckUserTimer;
        private System.Threading.Timer CheckIpTimer;
        private System.Threading.Timer authSessionCheckTimer;
        private object ipTimerLocker = new object();
        private int countIp;
        private DateTime lastShowCpuOverloadTime = DateTime.Now;
        /// <summary>
        /// Minimum gap between CPU-overload toasts: 2 * 60 * 1000 = 120000 ms, compared against
        /// lastShowCpuOverloadTime in NetStatusCtr_OnNetStatusChanged.
        /// </summary>
        private int showCpuOverloadInterval = 2 * 60 * 1000;

        //拉流
        private string currScreenPath;
        /// <summary>
        /// Together with currScreenPath and currstreamType, these fields describe the selected pull
        /// line. They are filled by GetPullS and PullLineItem_Click and read when the screen or
        /// camera video is reopened.
        /// </summary>
        private string currAssisCamPath;
        private string currstreamType;
        private bool isScreenPullBreak;
        private bool isScreenPulling;
        private bool isCameraPullBreak;
        private bool isCameraPulling;
        private bool isCameraCloseManual;
        private int repullScreenAutoCount;
        private int repullCameraAutoCount;

        //连麦
        private int? currMicConnectId;
        private string currMicConnectPath;
        private string currOtherMicConnectPath;
        private string toUserCode;
        /// <summary>
        /// When a push-stream break arrives while this is true, the break is only logged; otherwise
        /// needReconnectMic is set. StopMicLink clears both flags.
        /// </summary>
        private bool isMicConnecting;
        private bool needReconnectMic;
        private bool needCloseMicLink;
        private bool isClosingMicLink;
        private bool isFailCamera;
        private bool isInMicTab;

        //关闭
        private bool needLogoutIm = true;
        /// <summary>
        /// Lets the Closing handler skip BeforeCloseAssistantWindow. It is set on the load-failure
        /// path just before Close.
        /// </summary>
        private bool isDirectClose;
        /// <summary>
        /// In AssistantWindow_Closed, isReload is checked before isJoinCodeChanged; if neither is
        /// set, the process exits.
        /// </summary>
        private bool isReload;
        private bool isJoinCodeChanged;
        private bool needStartClass4SwitchRoom;

        public AssistantWindow()
        {
            InitializeComponent();
            IsShowFusingButton = App.canRoomFusing;

            thisApp = App.GetInstance();
            selfUserInfo4Im = new User()
            {
                avatar = App.avatar,
                deviceType = Const.DEVICE_TYPE_WINDOWS,
                userCode = App.userCode,
                userName = App.userName,
                userRole = App.userRole
            };
            // messageFactory must exist before messageApiHelper, which receives it as a
            // dependency.
            messageFactory = new MessageFactory(App.timGroupId, selfUserInfo4Im);
            roomService = new RoomService(App.serverUrl);
            messageApiHelper = new MessageApiHelper(App.serverUrl, messageFactory);

            // The capture API is created only when InteractiveInfo has none, so one instance is
            // shared through that static holder.
            if (InteractiveInfo.EvnevexCatureApi == null)
            {
                InteractiveInfo.EvnevexCatureApi = new jaltatro.Help.EvnevexCaptureApi();
            }
            camera = new CameraView();
            camera.SetAppParams(App.serverUrl, App.appKey, App.partnerId);
            camera.InitParams(InteractiveInfo.EvnevexCatureApi, InteractiveInfo.CurrentDevice, new StartCameraParams
            {
                CamHor = InteractiveInfo.CamHor,
                CamVer = InteractiveInfo.CamVer,
                Watermark = InteractiveInfo.CamWatermarkFilePath,
                WatermarkCameraPostion = InteractiveInfo.WatermarkCameraPostion
            }, InteractiveInfo.CamDefUri);

            // Places the window at the top-left corner and stretches it over the whole work area,
            // which excludes the taskbar.
            this.Left = 0;
            this.Top = 0;
            this.Width = SystemParameters.WorkArea.Width;
            this.Height = SystemParameters.WorkArea.Height;
            this.Loaded += AssistantWindow_Loaded;
            this.Closing += AssistantWindow_Closing;
            this.Closed += AssistantWindow_Closed;
        }

        /// <summary>
        /// Runs the start-up sequence in order. Any exception stops the rest and switches to the
        /// failure path in the catch.
        /// </summary>
        private void AssistantWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                logger.Info("AssistantWindow Loaded  Start...");
                // Routes unhandled dispatcher exceptions to this window's handler for as long as
                // the application runs.
                App.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;
                checkTimeWindow = new LorvoTix.Views.CheckTimeWindow();
                checkTimeWindow.Owner = this;
                checkTimeWindow.btnOk.Click += this.BtnOk_Click;
                checkTimeWindow.btnExportCheck.Click += this.BtnExportCheck_Click;
                LoadChatArea();
                if (InteractiveInfo.LiveRoomNotice != null)
                {
                    chatArea.NoticeText = InteractiveInfo.LiveRoomNotice;
                }

                //状态检测、设备默认值、摄像头
                DeviceCheck();
                ReadDefaultDevices();
                InitOpenUcCamera();
                InitBusyWindow();
                AddHomeInfo();
                // The automatic device test is skipped on room switches and when the setting is
                // off. It is queued so that it opens after Loaded returns.
                if (!App.IsSwitchRoom && InteractiveInfo.Settings.OtherSettings.IsAutoCheck)
                {
                    this.Dispatcher.BeginInvokeLogged(new Action(() => ShowTestWindow()), null);
                }

                //拉流：已上课时打开老师屏幕与摄像头
                InitVideoPlay();

                StartIpTimer();
                StartAuthSessionCheckTimer();
                needLogoutIm = true;
                PreventForCurrentThread();
                if (thisApp != null)
                    thisApp.BusinessCallbacks.AssistantWindowLoaded(this);

                // History is processed before the live OnMessage handler is attached, so replayed
                // messages go through before new ones reach this window.
                HandleHistoryMessage();
                App.ImClient.OnMessage += ImClient_OnMessage;
                App.ImClient.OnKickedOut += ImClient_OnKickedOut;
                logger.Info("AssistantWindow Loaded  End...");
            }
            catch (Exception ex)
            {
                logger.Error("AssistantWindow Loaded Error:" + ex.Message, ex);
                // The failure path is queued so that the dialog opens outside Loaded.
                // isDirectClose is set before Close so that the Closing handler does not try to
                // cancel.
                this.Dispatcher.BeginInvokeLogged(new Action(() =>
                {
                    EvnevexMessageBox.ShowDialog("主窗口初始化失败，程序将关闭，请重新启动本程序！", this);
                    DoCloseAssistantWindow();
                    isDirectClose = true;
                    Close();
                }), null);
            }
        }

        private void AssistantWindow_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                if (isDirectClose)
                    return;

                // A false result from BeforeCloseAssistantWindow keeps the window open. If it
                // throws, the error is logged and closing goes ahead.
                if (!BeforeCloseAssistantWindow())
                {
                    e.Cancel = true;
                }
            }
            catch (Exception ex)
            {
                logger.Error($"Window_Closing:{ex.Message}", ex);
            }
        }

        private void AssistantWindow_Closed(object sender, EventArgs e)
        {
            if (thisApp != null)
            {
                thisApp.BusinessCallbacks.AssistantWindowClosed(isReload);
            }
            if (isReload)
            {
                LauncherWindow launcherWindow = new LauncherWindow();
                App.Current.MainWindow = launcherWindow;
                App.Current.MainWindow.Show();
            }
            else if (isJoinCodeChanged)
            {
                if (thisApp != null)
                    thisApp.BusinessCallbacks.WindowClosed4JoinCodeChanged();
            }
            else
            {
                // Ends the whole process, not just this window.
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// 其他人切换了课件：课件列表里没有时加载进来
        /// </summary>
        private void ChangeCourseMsg(int courseId)
        {
            // Loads the course through ucCourse only when no entry in InteractiveInfo.CourseList
            // has that id. A change message for a course that is already known does nothing.
            if (!InteractiveInfo.CourseList.Any(c => c.id == courseId))
            {
                ucCourse.TeacherGetAssisLoadCourse(courseId);
            }
        }
    }
}
