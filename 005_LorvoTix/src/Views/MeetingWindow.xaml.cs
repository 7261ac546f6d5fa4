/*
 * Runs the host's side of a meeting in one window: the host's own video tile, a paged grid of
 * participants, an optional courseware view, capture-device handling and the IM and session
 * checks. On Loaded it builds the host tile, loads devices and the camera wrapper, replays IM
 * history, subscribes to IM events and starts a menu-collapse timer and a session-check timer.
 * DoStartMeeting fetches push URLs, opens and pushes the camera, sets isStartMeeting and the
 * shared InteractiveInfo.IsStartClass, and starts a DispatcherTimer whose RefreshUserListTimerTick
 * pages participants into whichever layout isGrid and isMax select. Device, IM and thread-pool
 * timer handlers post most of their UI work to the Dispatcher. Every programmatic close runs
 * DoCloseHomePageWindow first and then closes with isDirectClose set, so the Closing prompt is
 * skipped.
 */
using LorvoTix.CommonInfo;
using LorvoTix.Common;
using LorvoTix.Help;
using LorvoTix.Help.MessageApi;
using LorvoTix.Service;
using jaltatro.Common;
using jaltatro.Common.Md5;
using jaltatro.CommonWindow;
using jaltatro.Help;
using jaltatro.CommonControl;
using jaltatro.CourseSub.DeviceTest;
using jaltatro.Entity;
using jaltatro.Entity.Com;
using jaltatro.Entity.CommonParams;
using jaltatro.Entity.Room;
using jaltatro.Entity.Meeting;
using SelroTia.CommonControl;
using log4net;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Linq;
using SelveVia.BWebSocket;
using jaltatro.Entity.ImMessage;
using Microsoft.Win32;
using System.Threading.Tasks;

namespace LorvoTix.Views
{
    /// <summary>
    /// MeetingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MeetingWindow : Window
    {
        ILog logger = LogManager.GetLogger("MeetingWindow");
        // 刷新会议用户列表
        MeetingTools meetingTools;
        /// <summary>
        /// Runs on the UI thread. DoStartMeeting and leaving the document view start it. Opening
        /// the document view, leaving the meeting in grid mode and the menu close button stop it.
        /// </summary>
        DispatcherTimer refreshUserListTimer;
        /// <summary>
        /// Read only once, when the constructor builds the timer interval, so changing this field
        /// later does not change the tick period.
        /// </summary>
        int refreshUserListSecond = 15;
        //宫格列表起始位置
        int gonggeStartIndex = 0;
        // 格子
        int gridCount = Convert.ToInt32(ConfigHelper.GetAppSettings4String("GridCount", "3")) * Convert.ToInt32(ConfigHelper.GetAppSettings4String("GridCount", "3"));
        // 参会人员搜索弹窗
        MeetingSearchWindow searchWindow;
        /// <summary>
        /// Built with a null argument in the constructor. Used for push addresses, the periodic
        /// session check, the message sequence and room info.
        /// </summary>
        RoomService roomService;
        /// <summary>
        /// Sends meeting state to the server: class state, courseware open state, camera,
        /// microphone and device info. Each call returns false when the update fails, and callers
        /// only log that.
        /// </summary>
        MessageApiHelper messageApiHelper;
        /// <summary>
        /// Created in InitCamera during Loaded. It owns camera capture and camera push, and
        /// StartCamera, StopCamera, ChangeCamera and the push-break handler all use it.
        /// </summary>
        MeetingCameraControl camera;
        /// <summary>
        /// 当前用户信息
        /// </summary>
        MeetingOnlineUserVo selfUserVo;

        /// <summary>
        /// Filled by GetPushUrl together with InteractiveInfo.CourseUrl. In this window only the
        /// camera address is used to push.
        /// </summary>
        private string currCoursePushUrl;
        /// <summary>
        /// Pushed to by StartCamera. BztCatureApi_OnPushStreamBreak pushes to it again, and
        /// DoStartMeeting requires it to be non-empty before the meeting can start.
        /// </summary>
        private string currCameraPushUrl;

        /// <summary>
        /// Needs the IM group id and selfUserInfo4Im, so it is created after that user in the
        /// constructor and before messageApiHelper, which takes it.
        /// </summary>
        MessageFactory messageFactory;
        /// <summary>
        /// Identity sent with outgoing messages, taken from the App statics at construction time.
        /// </summary>
        jaltatro.Entity.ImMessage.User selfUserInfo4Im;        

        /// <summary>
        /// 菜单收起定时器
        /// </summary>
        System.Threading.Timer menuCollapseTimer;

        /// <summary>
        /// 退出时是否需要登出IM
        /// </summary>
        bool needLogoutIm = true;
        /// <summary>
        /// Set only when a kicked-out user chooses to force login. MeetingWindow_Closed then shows
        /// a new LauncherWindow instead of ending the process.
        /// </summary>
        bool isReload = false;
        /// <summary>
        /// 直接关闭窗体（不需要提示）
        /// </summary>
        private bool isDirectClose = false;
        /// <summary>
        ///  Toast通知
        /// </summary>
        ToastHelp toast;

        /// <summary>
        /// Kept only while a snapshot preview dialog is open. The dialog's Closed handler sets it
        /// back to null.
        /// </summary>
        PreviewImgWindow previewImgWindow;

        /// <summary>
        /// 上一次显示cpu超负荷信息的时间
        /// </summary>
        DateTime lastShowCpuOverloadTime = DateTime.Now;
        /// <summary>
        /// Milliseconds between CPU warnings: 120000 ms is two minutes.
        /// </summary>
        int showCpuOverloadInterval = 120000;

        

        /// <summary>
        /// 是否已开始会议
        /// </summary>
        bool isStartMeeting = false;

        /// <summary>
        /// 是否宫格
        /// </summary>
        bool isGrid = true;

        /// <summary>
        /// 是否最大化
        /// </summary>
        bool isMax = false;
        /// <summary>
        /// Exists only while the grid is maximised. It is created in the maximise handler, its
        /// DataContext is reset to selfUserVo on every refresh tick, and the minimise handler sets
        /// it to null.
        /// </summary>
        AttendanceUserControl masterControl;

        /// <summary>
        /// Raised with the new value right after a meeting starts and right after it is left.
        /// </summary>
        public event OnChangeStartMeetingStatusCompletedHandler OnChangeStartMeetingStatusCompleted;

        public delegate void OnChangeStartMeetingStatusCompletedHandler(bool isStartMeeting);

        /// <summary>
        /// Busy overlay shown while DoStartMeeting runs. Each early return in that method hides it
        /// again.
        /// </summary>
        IsBusyWindow busyWindow;

        /// <summary>
        /// Taken from InteractiveInfo.CurrentDevice on Loaded. InitCamera writes the capture format
        /// into it before handing it to the camera wrapper.
        /// </summary>
        CurrentDevices currentDevices;

        /// <summary>
        /// True while the camera wrapper reports an open capture. BztCatureApi_OpenFailCamera acts
        /// only when this is true.
        /// </summary>
        bool isCameraCapturing = false;
        /// <summary>
        /// Records whether the last StartPushCamera call succeeded. It is cleared by StopCamera and
        /// by unplugging the last camera.
        /// </summary>
        bool isCameraPushing = false;

        /// <summary>
        /// Thread-pool timer. Its first check runs 1 s after start and later checks every 30 s. It
        /// is disposed on close or when another session is detected.
        /// </summary>
        System.Threading.Timer authSessionCheckTimer;
                

        /// <summary>
        /// Speaker devices matched by ComEntity.Key. DeviceLoad fills it, a plug-in event reloads
        /// it, and an unplug event removes one entry.
        /// </summary>
        List<ComEntity> SpeakerList = new List<ComEntity>();
        /// <summary>
        /// Microphone devices matched by ComEntity.Key. ReadDefaultDevices and the unplug handler
        /// fall back to its first entry.
        /// </summary>
        List<ComEntity> MicrophoneList = new List<ComEntity>();
        /// <summary>
        /// Camera names as plain strings. Plug and unplug events add or remove a name directly,
        /// without reloading the list from the capture API.
        /// </summary>
        List<string> CameraList = new List<string>();

        /// <summary>
        /// 会议窗口
        /// </summary>
        public MeetingWindow()
        {
            // Named controls such as menuUserControl and gonggeUserControl exist only after
            // InitializeComponent, so it has to run before the event wiring below.
            InitializeComponent();
            Loaded += MeetingWindow_Loaded;
            this.Closing += MeetingWindow_Closing;
            this.Closed += MeetingWindow_Closed;
            // MeetingTools receives this window's Dispatcher. Its list-changed event is still
            // re-posted to the Dispatcher in MeetingTools_OnMeetingUserListChanged before the UI
            // is touched.
            meetingTools = new MeetingTools(this.Dispatcher);
            meetingTools.OnMeetingUserListChanged += MeetingTools_OnMeetingUserListChanged;
            roomService = new RoomService(null);
            // The three objects below depend on each other in order: the IM user feeds
            // MessageFactory, and MessageFactory feeds MessageApiHelper.
            selfUserInfo4Im = new jaltatro.Entity.ImMessage.User { avatar = App.avatar, deviceType = Const.DEVICE_TYPE_WINDOWS, userCode = App.userCode, userName = App.userName, userRole = App.userRole };
            messageFactory = new MessageFactory(App.timGroupId, selfUserInfo4Im);
            messageApiHelper = new MessageApiHelper(App.serverUrl, messageFactory);
            refreshUserListTimer = new DispatcherTimer();
            // 15 seconds by default. The timer is only configured here. Nothing ticks until
            // DoStartMeeting or the document-view exit starts it.
            refreshUserListTimer.Interval = new TimeSpan(0, 0, refreshUserListSecond);
            refreshUserListTimer.Tick += RefreshUserListTimerTick;
            // Grid-size changes, maximising the host tile and enlarging a participant from the
            // document list are all routed into this window.
            menuUserControl.OnShowGridClick += MenuUserControl_OnShowGridClick;
            gonggeUserControl.OnMeetingUserMasterMaxClick += GonggeUserControl_OnMeetingUserMasterMaxClick;
            // The list control's "bigger view" event shares a handler with the grid, so a
            // participant's snapshot opens the same way from either layout.
            listUserControl.OnShowBiggerViewClick += GonggeUserControl_OnShowBiggerViewClick;
        }

        /// <summary>
        /// 宫格界面头像最大化事件
        /// </summary>
        private void GonggeUserControl_OnMeetingUserMasterMaxClick()
        {
            try
            {
                // isMax sends RefreshUserListTimerTick into the maximised branch, and the page
                // index restarts at the first participant.
                isMax = true;
                gonggeStartIndex = 0;
                gonggeUserControl.Visibility = Visibility.Hidden;
                // A new tile is created on every maximise, and the minimise handler drops it.
                // Event handlers are attached to the new instance only.
                masterControl = new AttendanceUserControl();
                masterControl.TipHeight = 48;
                masterControl.MinClick += MasterControl_MinClick;
                masterControl.MouseEnter += MasterControl_MouseEnter;
                masterControl.MouseLeave += MasterControl_MouseLeave;
                MeetingMasterMaxGridControl.Visibility = Visibility.Visible;
                // Redraws at once, so the large host view appears without waiting up to 15 s for
                // the next timer tick.
                RefreshUserListTimerTick(null, null);
            }
            catch (Exception ex)
            {
                logger.Error("MeetingWindow_GonggeUserControl_OnMeetingUserMasterMaxClick Error:" + ex.Message, ex);
            }
        }

        private void MasterControl_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                // The sender is expected to be an AttendanceUserControl. Any exception from this
                // cast path is caught and only logged.
                var control = sender as AttendanceUserControl;
                control.IsShowTools = false;
                control.IsShowCover = true;
            }
            catch (Exception ex)
            {
                logger.Error("MeetingWindow_MasterControl_MouseLeave Error:" + ex.Message, ex);
            }
        }

        private void MasterControl_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                var control = sender as AttendanceUserControl;
                MeetingOnlineUserVo userVo = null;
                // The tile's Tag carries the user. When it is missing or is not a
                // MeetingOnlineUserVo, the tile is treated as a non-host and shows its tools.
                if (control.Tag != null && control.Tag is MeetingOnlineUserVo)
                {
                    userVo = control.Tag as MeetingOnlineUserVo;
                }

                // The meeting host's own tile never shows the hover tools. Any other tile shows
                // them, and every tile drops its cover while the mouse is over it.
                if (userVo != null && userVo.IsMeetingMaster)
                {
                    control.IsShowTools = false;
                }
                else
                {
                    control.IsShowTools = true;
                }
                control.IsShowCover = false;
            }
            catch (Exception ex)
            {
                logger.Error("MeetingWindow_MasterControl_MouseEnter Error:" + ex.Message, ex);
            }
        }

        private void MasterControl_MinClick(object sender, RoutedEventArgs e)
        {
            try
            {


                var control = sender as AttendanceUserControl;
                // The model comes from DataContext, which RefreshUserListTimerTick sets to
                // selfUserVo in the maximised branch. Its IsMax is cleared along with the window's
                // own flag.
                var model = control.DataContext as MeetingOnlineUserVo;
                model.IsMax = false;
                isMax = false;
                gonggeStartIndex = 0;
                // Dropping the reference means the next maximise builds a new tile. The refresh
                // that follows then takes the normal grid branch again.
                masterControl = null;
                MeetingMasterMaxGridControl.Visibility = Visibility.Hidden;
                gonggeUserControl.Visibility = Visibility.Visible;
                RefreshUserListTimerTick(null, null);
            }
            catch (Exception ex)
            {
                logger.Error("MeetingWindow_MasterControl_MinClick Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 会议菜单事件：显示宫格最大化
        /// </summary>
        /// <param name="gridCount"></param>
        private void MenuUserControl_OnShowGridClick(int gridCount)
        {
            try
            {
                // The menu passes the side length and this field stores the cell count. For
                // example, 4 gives 16 cells.
                this.gridCount = gridCount * gridCount;
                gonggeStartIndex = 0;
                // Persists the side length, not the product, because the field initializer reads
                // GridCount twice and multiplies the two values on the next start.
                ConfigHelper.SaveAppSettinsItem("GridCount", gridCount.ToString());
                gonggeUserControl.GridCount = this.gridCount;
                MeetingMasterMaxGridControl.GridCount = this.gridCount;
                // Boxes are recalculated for the new cell count before the refresh fills them.
                AdjustControlSize();
                RefreshUserListTimerTick(null, null);
            }
            catch (Exception ex)
            {
                logger.Error("MeetingWindow_MenuUserControl_OnShowGridClick Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 初始化自己用户数据（会议主持人）
        /// </summary>
        private void InitSelfUserVo()
        {
            var userEntity = new MeetingUserEntity();
            userEntity.userCode = App.userCode;
            userEntity.userName = App.userName;
            userEntity.deviceType = App.deviceType;
            userEntity.userRole = App.userRole;
            // Marks the entity as the local user. The host is never removed by
            // RemoveUserWhenOffline, which returns early for App.userCode.
            userEntity.isLocal = 1;

            // Index 0 and IsMeetingMaster put the host first in every grid list. These flags also
            // hide the hover tools and block the snapshot preview for this tile.
            selfUserVo = new MeetingOnlineUserVo()
            {
                IsMeetingMaster = true,
                UserEntity = userEntity,
                Index = 0,
                UserName = App.userName,
                DeviceType = App.deviceType,
                EnterTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                UserRole = App.userRole,
            };
        }

        private void MeetingWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // Every programmatic close sets isDirectClose before calling Close, so those
                // closes pass straight through without a prompt.
                if (isDirectClose)
                {
                    return;
                }
                // BeforeCloseHomePageWindow returns false in both of its branches, so a
                // user-started close is cancelled here. After OK, the real close comes later
                // through the queued callback.
                var isClose = BeforeCloseHomePageWindow();
                if (!isClose)
                {
                    // 已开始后需要停止监控进程后关闭窗口
                    e.Cancel = true;
                }
            }
            catch (Exception ex)
            {
                logger.Error("Window_Closing:" + ex.Message, ex);
            }
        }

        private void MeetingWindow_Closed(object sender, EventArgs e)
        {
            try
            {
                // Stops the session-check timer first so no callback runs against a closed window.
                DisAuthSessionCheckTimer();
                if (isReload)
                {
                    // This is the force-login path from OnKickedOut: a new launcher becomes the
                    // application's main window and is shown.
                    var launcher = new LauncherWindow();
                    App.Current.MainWindow = launcher;
                    App.Current.MainWindow.Show();
                }
                else
                {
                    // Every other close ends the whole process with exit code 0.
                    Environment.Exit(0);
                }
                
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message, ex);
            }
        }

        private bool BeforeCloseHomePageWindow()
        {
            // The prompt text depends on whether a meeting is under way, which
            // InteractiveInfo.IsStartClass tracks.
            var msg = "确定要离开直播间吗？";
            if (InteractiveInfo.IsStartClass)
            {
                msg = "正在开会，确定要离开直播间吗?";
            }
            var message = EvnevexMessageBox.ShowDialog(msg, "提示", MessageBoxButton.OKCancel, this);
            if (message == MessageBoxResult.OK)
            {
                // isDirectClose is set before Close so MeetingWindow_Closing lets this second
                // close through without prompting again.
                Action callback = () =>
                {
                    isDirectClose = true;
                    Close();
                };

                DoCloseHomePageWindow(callback);
                return false;
            }

            return false;
        }

        private void DoCloseHomePageWindow(Action callback)
        {
            toast?.DestoryToast();
            // Unsubscribes before disconnecting so no further IM message or kick-out notice
            // reaches this window while it is closing.
            App.ImClient.OnMessage -= ImClient_OnMessage;
            App.ImClient.OnKickedOut -= ImClient_OnKickedOut;
            // Passes needLogoutIm, which OnKickedOut clears before it calls this method.
            App.ImClient.Disconnect(needLogoutIm, false);
            StopCheckPushNetStatus();

            // The camera is stopped only when a meeting is running.
            if (InteractiveInfo.IsStartClass)
            {
                StopCamera();
            }

            if (callback != null)
            {
                // The callback is queued rather than called, so it runs after the current handler
                // has returned and the teardown above is done.
                this.Dispatcher.BeginInvokeLogged(callback);
            }
        }


        #region page loaded
        private void MeetingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // selfUserVo must exist before LoadUserData, InitCamera and the device events use
                // it.
                InitSelfUserVo();

                // currentDevices must be set before InitCamera, which writes the capture format
                // into it.
                currentDevices = InteractiveInfo.CurrentDevice;
                DeviceLoad();
                // Integer width for the centred title. For a window 1920 px wide: (1920 - 500) / 2
                // = 710.
                menuUserControl.TitleWidth = (int)(this.ActualWidth - 500) / 2;
                menuUserControl.MeetingTitle = App.roomName;
                menuUserControl.MeetingUser = App.userName;

                // ShowToast does nothing while toast is null, so toasts raised before this line
                // are dropped.
                toast = new ToastHelp();

                LoadUserData();
                InitCamera();


                // The busy overlay is built once. InitBusyWindow repeats the null check.
                if (busyWindow == null)
                {
                    InitBusyWindow();
                }

                // Queued history is replayed through ImClient_OnMessage before the live
                // subscription below is added.
                HandleHistoryMessage();

                App.ImClient.OnMessage += ImClient_OnMessage;
                App.ImClient.OnKickedOut += ImClient_OnKickedOut;
                // The menu slides away 3 s after load unless the mouse enters it.
                StartMenuCollapseTimer();
                StartAuthSessionCheckTimer();

                // The automatic device check is skipped when switching rooms. Otherwise it is
                // posted so it runs after Loaded has finished.
                if (!App.IsSwitchRoom)
                {
                    var isAutoCheck = InteractiveInfo.Settings.OtherSettings.IsAutoCheck;
                    if (isAutoCheck)
                    {
                        this.Dispatcher.BeginInvokeLogged(new Action(()=> {
                            ShowSystemCheckWindow();
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure during load is logged, then a dialog is shown and the window is
                // closed through the normal teardown path, which ends the process.
                logger.Error("MeetingWindow Loaded Error:" + ex.Message, ex);
                this.Dispatcher.BeginInvokeLogged(new Action(() =>
                {
                    EvnevexMessageBox.ShowDialog("主窗口初始化失败，程序将关闭，请重新启动本程序！", this);
                    DoCloseHomePageWindow(() =>
                    {
                        isDirectClose = true;
                        Close();
                    });
                }));
            }
        }

        private void Test()
        {
            // Fills the grid with one hard-coded participant. On a later dispatcher pass it sets a
            // local snapshot path on that participant.
            var userEntity = new MeetingUserEntity();
            userEntity.userCode = "TEST00000001";
            userEntity.userName = "测试用户";
            userEntity.userRole = 20;
            var userVo = new MeetingOnlineUserVo()
            {
                UserEntity = userEntity,
                Index = 1
            };
            userVo.UserName = userVo.UserEntity.userName;
            userVo.DeviceType = userVo.UserEntity.deviceType;
            userVo.UserRole = userVo.UserEntity.userRole;
            userVo.EnterTime = userVo.UserEntity.msgTime;

            var lst = new List<MeetingOnlineUserVo>();
            lst.Add(userVo);
            gonggeUserControl.MeetingUserList = lst;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                userVo.ScreenshotLocalPath = @"C:\Users\demo\AppData\Local\Temp\JaltaTro\Snapshot\test.jpg";
            }));
        }

        private void ShowSystemCheckWindow()
        {
            // IsTestTab stops the camera, speaker and microphone plug handlers from switching
            // devices or showing toasts while the check runs.
            InteractiveInfo.IsTestTab = true;
            // Called by the test helper to rewrite the device database and save the settings, with
            // the second argument of Save set to true.
            Action refreshAction = () => {
                //刷新设备
                ReadDatabase read = new ReadDatabase();
                read.Write();
                jaltatro.Help.SettingsHelper.Save(InteractiveInfo.Settings, true);
            };
            // The check opens the camera without a watermark but passes the watermark path,
            // position and camera orientation.
            var startCameraParams = new StartCameraParams()
            {
                IsUseWatermark = false,
                Watermark = InteractiveInfo.CamWatermarkFilePath,
                CamHor = InteractiveInfo.CamHor,
                CamVer = InteractiveInfo.CamVer,
                WatermarkCameraPostion= InteractiveInfo.WatermarkCameraPostion,
            };
            var testView = new jaltatro.CommonWindow.TestWindow.TestHelp(InteractiveInfo.EvnevexCatureApi, InteractiveInfo.CurrentDevice, startCameraParams, InteractiveInfo.CamDefUri, InteractiveInfo.Settings, refreshAction);
            testView.StartTest();
        }

        #endregion





        /// <summary>
        /// 加载用户数据
        /// </summary>
        private void LoadUserData()
        {
            try
            {
                // Calls meetingTools.TimerGetMeetingUserList, then draws once right away so the
                // host tile shows before the first tick.
                meetingTools.TimerGetMeetingUserList();
                RefreshUserListTimerTick(null,null);
            }
            catch (Exception ex)
            {
                logger.Error("MeetingWindow loadData Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 定时刷新用户列表
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RefreshUserListTimerTick(object sender, EventArgs e)
        {
            try
            {
                // Picks one of three layouts: the paged grid, the maximised host with side strips,
                // or the full list next to the courseware (isGrid false).
                if (isGrid)
                {
                    if (!isMax)
                    {
                        // 宫格
                        var lstMeeting = new List<MeetingOnlineUserVo>();
                        //会议主持人
                        lstMeeting.Add(selfUserVo);
                        // Participants are fetched only after the meeting starts. Before that the
                        // grid shows only the host.
                        if (isStartMeeting)
                        {
                            var allUserList = meetingTools.GetAllMeetingUserList();

                            // When everyone fits, which is fewer users than cells, paging always
                            // starts from the first user.
                            if (allUserList.Count < gridCount)
                            {
                                gonggeStartIndex = 0;
                            }

                            //之前宫格数
                            int prevGridCount = gridCount - 1;
                            // One cell belongs to the host, so a page holds gridCount - 1
                            // participants. With 9 cells and gonggeStartIndex 0: start 0, end 8,
                            // eight participants.
                            int start = gonggeStartIndex;
                            int end = gonggeStartIndex + prevGridCount;
                            var userList = meetingTools.GetMeetingUserGonggeList(start, end, prevGridCount);
                            lstMeeting.AddRange(userList);
                            menuUserControl.MeetingUserCount = meetingTools.AllMeetingUserCount - 1;

                            // Moves the page forward for the next tick. With 9 cells and 20 users
                            // the starts go 0, 8, 16, then 24 > 20 gives 24 - 20 = 4, then 12. The
                            // window wraps by the amount it overshot.
                            if (allUserList.Count < gridCount)
                            {
                                gonggeStartIndex = 0;
                            }
                            else if (end > allUserList.Count)
                            {
                                gonggeStartIndex = end - allUserList.Count;
                            }
                            else
                            {
                                gonggeStartIndex = end;
                            }
                        }
                        else
                        {
                            // Before the meeting starts, the shown participant count is 0 and
                            // paging is reset.
                            menuUserControl.MeetingUserCount = 0;
                            gonggeStartIndex = 0;
                        }
                        Console.WriteLine("当前条数：" + lstMeeting.Count);
                        // A new list replaces the grid's list on every tick.
                        gonggeUserControl.MeetingUserList = lstMeeting;
                    }
                    else
                    {
                        // 宫格最大化
                        masterControl.DataContext = selfUserVo;
                        // In the maximised layout the host fills the main view, and participants
                        // are placed in the vertical and horizontal strips.
                        MeetingMasterMaxGridControl.SetMasterView(masterControl);
                        if (isStartMeeting)
                        {
                            menuUserControl.MeetingUserCount = meetingTools.AllMeetingUserCount - 1;
                            var allUserList = meetingTools.GetAllMeetingUserList();
                            //之前宫格数
                            int prevGridCount = ((int)Math.Sqrt(gridCount)) * 2 - 1;
                            // Strip capacity is twice the grid side minus one. With 9 cells the
                            // side is 3, so 3 * 2 - 1 = 5 participants per page. With 16 cells it
                            // is 7.
                            int start = gonggeStartIndex;
                            int end = gonggeStartIndex + prevGridCount;
                            var userList = meetingTools.GetMeetingUserGonggeList(start, end, prevGridCount);
                            // Same wrap rule as the grid. With 5 per page and 12 users the starts
                            // go 0, 5, 10, then 15 - 12 = 3.
                            if (allUserList.Count < (prevGridCount + 1))
                            {
                                gonggeStartIndex = 0;
                            }
                            else if (end > allUserList.Count)
                            {
                                gonggeStartIndex = end - allUserList.Count;
                            }
                            else
                            {
                                gonggeStartIndex = end;
                            }

                            // The first side-length users fill the vertical strip and the rest go
                            // to the horizontal strip in reverse order. With side 3 and
                            // [a,b,c,d,e]: vertical a,b,c; horizontal e,d.
                            var verticalList = new List<MeetingOnlineUserVo>();
                            var horizontalList = new List<MeetingOnlineUserVo>();
                            int vCount = (int)Math.Sqrt(gridCount);
                            // With fewer users than the side length, every user goes to the
                            // vertical strip and the horizontal strip stays empty.
                            if (vCount > userList.Count)
                            {
                                vCount = userList.Count;
                            }
                            for (int i = 0; i < vCount; i++)
                            {
                                verticalList.Add(userList[i]);
                            }
                            if (userList.Count > vCount)
                            {
                                for (int i = userList.Count - 1; i >= vCount; i--)
                                {
                                    horizontalList.Add(userList[i]);
                                }
                            }


                            MeetingMasterMaxGridControl.MeetingUserVerticalList = verticalList;
                            MeetingMasterMaxGridControl.MeetingUserHorizontalList = horizontalList;
                        }
                        else
                        {
                            // The host view stays up before the meeting starts, but no
                            // participants are paged into the strips.
                            menuUserControl.MeetingUserCount = 0;
                            gonggeStartIndex = 0;
                        }
                    }
                   
                }
                else
                {
                    //课件查看界面
                    listUserControl.MeetingUserList = meetingTools.GetAllMeetingUserList();
                    // The courseware layout shows every user at once with no paging, so the timer
                    // is stopped while it is open.
                    menuUserControl.MeetingUserCount = meetingTools.AllMeetingUserCount-1;
                }
            }
            catch (Exception ex)
            {
                logger.Error("MeetingWindow TimerTick Error:" + ex.Message, ex);
            }
        }

        private void GonggeUserControl_OnShowBiggerViewClick(MeetingOnlineUserVo userVo)
        {
            try
            {
                // The host's own tile has no snapshot preview. Other users need a ScreenshotUrl,
                // which HandleMessage4UpdateSnapshot fills in.
                if (!userVo.IsMeetingMaster)
                {
                    if (!string.IsNullOrEmpty(userVo.ScreenshotUrl))
                    {
                        ShowBiggerSnapshot(userVo.ScreenshotUrl);
                    }
                    else
                    {
                        ShowToast("无快照图片");
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("GonggeUserControl_OnShowBiggerViewClick Error:" + ex.Message, ex);
            }
        }

        private void ShowBiggerSnapshot(string snapshotUrl)
        {
            // The preview is modal and owned by this window. The field stays set only until the
            // dialog closes.
            previewImgWindow = new PreviewImgWindow(snapshotUrl);
            previewImgWindow.Owner = this;
            previewImgWindow.Closed += (ss, args) =>
            {
                previewImgWindow = null;
            };
            previewImgWindow.ShowDialog();
        }

        #region 自绘界面菜单按钮事件

        private void menuUserControl_MinButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The custom title bar has no system buttons, so the menu control drives the
                // window state.
                this.WindowState = WindowState.Minimized;
            }
            catch (Exception ex)
            {
                logger.Error("MeetingWindow menuUserControl_MinButtonClick Error:" + ex.Message, ex);
            }
        }

        private void menuUserControl_CloseButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The refresh timer stops before Close, which then goes through the Closing
                // confirmation prompt.
                refreshUserListTimer.Stop();
                this.Close();
            }
            catch (Exception ex)
            {
                logger.Error("MeetingWindow menuUserControl_CloseButtonClick Error:" + ex.Message, ex);
            }
        }

        private void menuUserControl_OpenSearchClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The search window is built once, with the isStartMeeting value from that moment,
                // and is reused. Each click after that toggles it between shown and hidden.
                if (searchWindow == null)
                {
                    searchWindow = new MeetingSearchWindow(meetingTools,isStartMeeting,this);                    
                    searchWindow.Owner = this;
                    searchWindow.IsHidden = true;
                }
                if (searchWindow.IsHidden)
                {
                    searchWindow.ShowWindow();
                }
                else
                {
                    searchWindow.HideWindow();
                }
            }
            catch (Exception ex)
            {
                logger.Error("MeetingWindow menuUserControl_OpenSearchClick Error:" + ex.Message, ex);
            }
        }

        private async void menuUserControl_ViewDocClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // OpenCourseControl reports whether the courseware opened. All layout changes
                // below happen only when it did.
                var res = coursewareControl.OpenCourseControl();
                if (res)
                {
                    // isGrid false sends RefreshUserListTimerTick to the list branch. The paging
                    // timer is stopped because the list shows every user at once.
                    isGrid = false;
                    refreshUserListTimer.Stop();
                    gonggeStartIndex = 0;
                    gonggeUserControl.Visibility = Visibility.Hidden;
                    menuUserControl.ShowExitViewDocButton = true;
                    menuUserControl.IsOpenCourseware = true;
                    // The menu is pinned open for the courseware view: the collapse timer is
                    // stopped, the menu is shown and IsHolded keeps mouse-leave from hiding it.
                    StopMenuCollapseTimer();
                    ShowMenu();
                    menuUserControl.IsHolded = true;
                    gdViewDoc.Visibility = Visibility.Visible;
                    listUserControl.DataContext = selfUserVo;
                    if (isStartMeeting)
                    {
                        listUserControl.MeetingUserList = meetingTools.GetAllMeetingUserList();
                    }
                    else
                    {
                        listUserControl.MeetingUserList = new List<MeetingOnlineUserVo>();
                    }
                    // Space left for the user list after fixed bands of 112, 10, 48 and 3 px (173
                    // in total). A 900 px area gives 727 px.
                    listUserControl.ScrollViewHeight = gdViewDoc.ActualHeight - 112 - 10 - 48 - 3;

                    // The server is told about the courseware only once the meeting has started. A
                    // failed call is logged and the view stays open.
                    if (isStartMeeting)
                    {
                        // 课件打开调业务接口
                        var isUpdateRes = await messageApiHelper.UpdateMeetingOpenCoursewareState(true);
                        if (!isUpdateRes)
                        {
                            logger.Info("调用打开课件接口失败！");
                        }
                    }
                }
               
            }
            catch (Exception ex)
            {
                logger.Error("MeetingWindow menuUserControl_ViewDocClick Error:" + ex.Message, ex);
            }
        }

        private async void menuUserControl_ExitViewDocClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The grid is restored and the timer restarted before the server call, so the grid
                // comes back even if that call fails.
                isGrid = true;
                gdViewDoc.Visibility = Visibility.Hidden;
                gonggeStartIndex = 0;
                RefreshUserListTimerTick(null, null);
                refreshUserListTimer.Start();
                gonggeUserControl.Visibility = Visibility.Visible;
                // When the server update fails, the method returns before the canvas tools are
                // hidden and the menu is unpinned.
                if (isStartMeeting)
                {
                    // 课件退出调业务接口
                    var isUpdateRes = await messageApiHelper.UpdateMeetingOpenCoursewareState(false);
                    if (!isUpdateRes)
                    {
                        logger.Info("调用是否打开课件接口失败！");
                        return;
                    }
                }

                coursewareControl.HideCanvasToolWindow();
                menuUserControl.ShowExitViewDocButton = false;
                menuUserControl.IsOpenCourseware = false;
                // The menu goes back to auto-hide: it is hidden, unpinned and the collapse timer
                // is started again.
                HideMenu();
                menuUserControl.IsHolded = false;
                StartMenuCollapseTimer();

                
            }
            catch (Exception ex)
            {
                logger.Error("MeetingWindow menuUserControl_ExitViewDocClick Error:" + ex.Message, ex);
            }
        }

        #endregion

        private void MeetingTools_OnMeetingUserListChanged(List<MeetingOnlineUserVo> lstNewUserVo)
        {
            // MeetingTools raises this event; the refresh is posted to the UI thread. Visibility
            // of gdViewDoc, not isGrid, decides whether the grid is redrawn.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    // 课件查看界面刷新不变
                    if (gdViewDoc.Visibility != Visibility.Visible)
                    {
                        RefreshUserListTimerTick(null, null);
                    }
                }
                catch (Exception ex)
                {
                    logger.Error("MeetingWindow MettingTools_RefreshUser Error:" + ex.Message, ex);
                }
            }));
        }

        private void menuUserControl_StartMeetingClick(object sender, RoutedEventArgs e)
        {
            // The menu button and RefreshRoomInfo both start the meeting through DoStartMeeting.
            DoStartMeeting();
        }

        /// <summary>
        /// 上课
        /// </summary>
        private async void DoStartMeeting()
        {
            try
            {
                // Every early return below hides the busy overlay before it shows its message.
                busyWindow?.ShowBusyIndicator("开始会议...");
                // Both a selected camera and a selected microphone in InteractiveInfo are required
                // before any network call is made.
                if (string.IsNullOrEmpty(InteractiveInfo.CurrentCamera) || string.IsNullOrEmpty(InteractiveInfo.CurrentMicrophone))
                {
                    busyWindow?.HideBusyIndicator();
                    EvnevexMessageBox.ShowDialog("会议主持人必须有摄像头及麦克风才能开启会议", this);
                    return;
                }
                //根据房间ID调用接口获取推流地址

                var getSuccess = await GetPushUrl();
                if (!getSuccess)
                {
                    busyWindow?.HideBusyIndicator();
                    EvnevexMessageBox.ShowDialog("开始会议前请确保您的网络正常", this);
                    return;
                }

                var openCameraRes = false;
                // When the URL and camera are both present the camera is opened. Otherwise one of
                // them is empty, so the else test below is always true. The meeting therefore
                // proceeds only after StartCamera succeeded.
                if (!string.IsNullOrEmpty(currCameraPushUrl) && !string.IsNullOrEmpty(currentDevices.CurrentCamera))
                {
                    openCameraRes = StartCamera();
                    if (!openCameraRes)
                    {
                        busyWindow?.HideBusyIndicator();
                        EvnevexMessageBox.ShowDialog("摄像头打开失败", this);
                        return;
                    }
                }
                else if (string.IsNullOrEmpty(currCameraPushUrl) || string.IsNullOrEmpty(currentDevices.CurrentCamera) || string.IsNullOrEmpty(currentDevices.CurrentMicrophone))
                {
                    busyWindow?.HideBusyIndicator();
                    EvnevexMessageBox.ShowDialog("开始会议前请确保您的摄像头与麦克风正常", this);
                    return;
                }

                // The local flag, the menu state and the shared InteractiveInfo.IsStartClass are
                // set together. The device handlers and the close path read the shared flag.
                isStartMeeting = true;
                menuUserControl.IsStartMeeting = true;
                InteractiveInfo.IsStartClass = true;
                OnChangeStartMeetingStatusCompleted?.Invoke(isStartMeeting);
                // Draws participants at once, then keeps paging them every refreshUserListSecond
                // seconds.
                RefreshUserListTimerTick(null, null);
                refreshUserListTimer.Start();
                // Reports the courseware state that matches the current layout: closed in grid
                // mode, open in the document view. On failure the meeting stays marked started,
                // but the network check and class-state update are skipped.
                if (isGrid)
                {
                    // 课件是否已打开
                    var isUpdateRes = await messageApiHelper.UpdateMeetingOpenCoursewareState(false);
                    if (!isUpdateRes)
                    {
                        logger.Info("调用是否打开课件接口失败！");
                        busyWindow?.HideBusyIndicator();
                        return;
                    }
                }
                else
                {
                    var isUpdateRes = await messageApiHelper.UpdateMeetingOpenCoursewareState(true);
                    if (!isUpdateRes)
                    {
                        logger.Info("调用是否打开课件接口失败！");
                        busyWindow?.HideBusyIndicator();
                        return;
                    }
                }

                // Starts the menu's network check against the configured ping host.
                StartCheckPushNetStatus();

                // Tells the server the class is live. This is the last step, so a failure here
                // leaves camera push and local state running.
                var upSuccess = await messageApiHelper.UpdateLiveClassState4Msg(true);
                if (!upSuccess)
                {
                    logger.Info("调用上课接口失败！");
                    busyWindow?.HideBusyIndicator();
                    return;
                }

                busyWindow?.HideBusyIndicator();
            }
            catch (Exception ex)
            {
                logger.Error("MeetingWindow menuUserControl_StartMeetingClick Error:" + ex.Message, ex);
                busyWindow?.HideBusyIndicator();
            }
        }

        private void InitBusyWindow()
        {
            if (busyWindow == null)
            {
                // Created once and not shown here. DoStartMeeting shows and hides it.
                busyWindow = new IsBusyWindow();
                // On load, the overlay is placed at 0,0 with this window's current size.
                busyWindow.Loaded += (object sender, RoutedEventArgs args) =>
                {
                    busyWindow.Left = 0;
                    busyWindow.Top = 0;
                    busyWindow.Width = this.ActualWidth;
                    busyWindow.Height = this.ActualHeight;
                };
            }
        }

        /// <summary>
        /// 获取推流地址
        /// </summary>
        private async Task<bool> GetPushUrl()
        {
            // Success is code 1 or the success flag, and both addresses are copied into
            // InteractiveInfo and the fields.
            var pushResult = await roomService.GetPushStream();
            if (pushResult != null)
            {
                if (pushResult.code == 1 || pushResult.success)
                {
                    InteractiveInfo.CourseUrl = pushResult.data.screenPushFlowAddress;
                    currCoursePushUrl = pushResult.data.screenPushFlowAddress;
                    InteractiveInfo.CameraUrl = pushResult.data.cameraPushFlowAddress;
                    currCameraPushUrl = pushResult.data.cameraPushFlowAddress;
                    logger.Info("推流地址：currCoursePushUrl=" + currCoursePushUrl + ", currCameraPushUrl=" + currCameraPushUrl);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            // A null response also yields true and leaves the previous addresses unchanged.
            // DoStartMeeting's check on currCameraPushUrl then decides whether to continue.
            return true;

        }

        /// <summary>
        /// 离开会议
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void MenuUserControl_LeaveMeetingClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Flags are cleared first so device plug handlers stop switching devices and
                // sending status for the meeting.
                isStartMeeting = false;
                InteractiveInfo.IsStartClass = false;
                menuUserControl.IsStartMeeting = false;
                StopCheckPushNetStatus();
                StopCamera();
                // The grid falls back to the host tile alone, and the document-view list is
                // emptied. The timer is stopped only here because the document view already
                // stopped it.
                if (isGrid)
                {
                    refreshUserListTimer.Stop();
                    gonggeStartIndex = 0;
                    var lstMeeting = new List<MeetingOnlineUserVo>();
                    //会议主持人
                    lstMeeting.Add(selfUserVo);
                    gonggeUserControl.MeetingUserList = lstMeeting;
                }
                else
                {
                    listUserControl.MeetingUserList = new List<MeetingOnlineUserVo>();
                }
                OnChangeStartMeetingStatusCompleted?.Invoke(isStartMeeting);

                //调用下课接口
                var isUpdateSuccess = await messageApiHelper.UpdateLiveClassState4Msg(false);
                if (!isUpdateSuccess)
                {
                    logger.Info("下课调用消息接口失败");
                }
            }
            catch (Exception ex)
            {
                logger.Error("MenuUserControl_LeaveMeetingClick:" + ex.Message, ex);
            }
        }

        private void MenuUserControl_NailButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Pinning stops the collapse timer and lays the content out below the 56 px menu
                // band.
                menuUserControl.IsHolded = true;
                StopMenuCollapseTimer();
                AdjustControlSize();
            }
            catch (Exception ex)
            {
                logger.Error("MenuUserControl_NailButtonClick Error:" + ex.Message, ex);
            }
        }

        private void MenuUserControl_NailCancelButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Unpinning does not restart the collapse timer. The next mouse-leave on the menu
                // starts it.
                menuUserControl.IsHolded = false;
                AdjustControlSize();
            }
            catch (Exception ex)
            {
                logger.Error("MenuUserControl_NailCancelButtonClick Error:" + ex.Message, ex);
            }
        }

        private void AdjustControlSize()
        {
            try
            {
                // When pinned, the content starts below the 56 px menu, so a window 1080 px high
                // gets 1024 px of content. When unpinned, the content uses the full height under a
                // menu that slides over it.
                if (menuUserControl.IsHolded)
                {
                    gonggeUserControl.Width = this.ActualWidth;
                    gonggeUserControl.Height = this.ActualHeight - 56;
                    gonggeUserControl.Margin = new Thickness(0, 56, 0, 0);

                    gonggeUserControl.CalculateBox(gonggeUserControl.GridCount, gonggeUserControl.Height);

                    // 视频连麦大屏显示
                    MeetingMasterMaxGridControl.Width = this.ActualWidth;
                    MeetingMasterMaxGridControl.Height = this.ActualHeight - 56;
                    MeetingMasterMaxGridControl.Margin = new Thickness(0, 56, 0, 0);
                    // The maximised view is sized from gonggeUserControl's GridCount and Height,
                    // so both layouts compute the same boxes.
                    MeetingMasterMaxGridControl.CalculateBox(gonggeUserControl.GridCount, gonggeUserControl.Height);
                }
                else
                {
                    gonggeUserControl.Width = this.ActualWidth;
                    gonggeUserControl.Height = this.ActualHeight;
                    gonggeUserControl.Margin = new Thickness(0, 0, 0, 0);
                    gonggeUserControl.CalculateBox(gonggeUserControl.GridCount, gonggeUserControl.Height);

                    MeetingMasterMaxGridControl.Width = this.ActualWidth;
                    MeetingMasterMaxGridControl.Height = this.ActualHeight;
                    MeetingMasterMaxGridControl.Margin = new Thickness(0, 0, 0, 0);
                    MeetingMasterMaxGridControl.CalculateBox(gonggeUserControl.GridCount, gonggeUserControl.Height);
                }
            }
            catch (Exception ex)
            {
                logger.Error("AdjustControlSize Error:" + ex.Message, ex);
            }
        }
        private void MenuUserControl_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Hovering always brings the menu back and cancels a pending collapse.
            StopMenuCollapseTimer();
            ShowMenu();
        }

        private void MenuUserControl_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // A pinned menu never collapses. Otherwise it hides 3 s after the mouse leaves.
            if (!menuUserControl.IsHolded)
            {
                StartMenuCollapseTimer();
            }
        }

        private void HideMenu()
        {
            // The menu slides up by 52 px through its top margin.
            menuUserControl.Margin = new Thickness(0, -52, 0, 0);
        }
        private void ShowMenu()
        {
            menuUserControl.Margin = new Thickness(0, 0, 0, 0);
        }

        private void StartMenuCollapseTimer()
        {
            // Any pending timer is disposed first so only one collapse is ever queued.
            StopMenuCollapseTimer();
            // Fires after 3000 ms. The callback disposes the timer, so the 100000 ms period never
            // comes into play.
            menuCollapseTimer = new System.Threading.Timer(MenuCollapseTimerInvoker, null, 3000, 100000);
        }

        private void MenuCollapseTimerInvoker(Object obj)
        {
            try
            {
                // Thread-pool callback. Disposal and the margin change run on the UI thread.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    StopMenuCollapseTimer();
                    HideMenu();
                }));
            }
            catch (Exception ex)
            {
                logger.Error("MenuCollapseTimerInvoker Error:" + ex.Message, ex);
            }
        }

        private void StopMenuCollapseTimer()
        {
            if (menuCollapseTimer != null)
            {
                menuCollapseTimer.Dispose();
                menuCollapseTimer = null;
            }
        }


        /// <summary>
        /// 开始测试网络连接
        /// </summary>
        private void StartCheckPushNetStatus()
        {
            try
            {
                // The host to ping comes from the PingDomain app setting. A built-in name is used
                // when the setting is missing or empty.
                var pingDomain = ConfigurationManager.AppSettings["PingDomain"];
                if (string.IsNullOrEmpty(pingDomain))
                {
                    pingDomain = "ping-host.example";
                }
                // App.dpiScale is passed to the menu along with the host.
                menuUserControl.StartNetCheck(pingDomain, App.dpiScale);
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message ?? "", ex);
            }
        }

        private void StopCheckPushNetStatus()
        {
            try
            {
                menuUserControl.StopNetCheck();
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message ?? "", ex);
            }
        }

        /// <summary>
        /// 状态栏显示网络延时值和cpu
        /// </summary>
        /// <param name="pingTime"></param>
        /// <param name="level"></param>
        /// <param name="cpu"></param>
        private void NetStatusCtr_OnNetStatusChanged(long pingTime, int level, double cpu, double memory)
        {
            try
            {
                // Warns only above 90% CPU, and at most once per showCpuOverloadInterval.
                // lastShowCpuOverloadTime starts at construction, so no warning can appear during
                // the first two minutes.
                if (cpu > 90)
                {
                    if ((DateTime.Now - lastShowCpuOverloadTime).TotalMilliseconds >= showCpuOverloadInterval)
                    {
                        logger.Info(string.Format("CPU负载过高:cpu={0}, memory={1}", cpu, memory));
                        ShowToast("CPU负载过高，请关闭其他程序！", "warning");
                        lastShowCpuOverloadTime = DateTime.Now;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("NetStatusCtr_OnNetStatusChanged Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 下载参会名单
        /// </summary>
        private async void MenuUserControl_OpenMeetingUserClick(object sender, RoutedEventArgs e)
        {
            try
            {
                string localFilePath = "";
                string fileName = "";
                string fileExtension = "";
                string saveFileFolder = "";
                // Suggests a file in App.COURSEWARE_PATH, creating that folder first so the dialog
                // can open there.
                var sfd = new SaveFileDialog();
                sfd.Title = "保存为";
                sfd.Filter = "XLS,XLSX|*.xls;*.xlsx";
                sfd.DefaultExt = "xls";
                sfd.InitialDirectory = App.COURSEWARE_PATH;
                if (!System.IO.Directory.Exists(App.COURSEWARE_PATH))
                {
                    System.IO.Directory.CreateDirectory(App.COURSEWARE_PATH);
                }
                // The suggested name is the room name with ASCII and full-width question marks
                // removed, plus the list label and a yyyyMMddHHmm stamp.
                sfd.FileName = App.roomName.Replace("?", "").Replace("？", "") + "参会名单" + DateTime.Now.ToString("yyyyMMddHHmm");
                sfd.DefaultExt = "xls";
                sfd.RestoreDirectory = true;
                // The overwrite prompt is off because an existing file is never replaced: a
                // numbered name is chosen below.
                sfd.OverwritePrompt = false;

                bool? result = sfd.ShowDialog();
                if (result == true)
                {
                    localFilePath = sfd.FileName.ToString();
                    // The name is split at the first dot. "list.xls" gives "list" and "xls".
                    // "a.b.xls" gives "a", with everything from the first dot kept as the suffix.
                    fileName = localFilePath.Substring(localFilePath.LastIndexOf("\\") + 1);
                    var sprit = fileName.Split('.');
                    string fileNameNoExt = sprit[0];
                    fileExtension = sprit[1];
                    saveFileFolder = localFilePath.Substring(0, localFilePath.LastIndexOf("\\"));

                    int count = 1;
                    // Counts up until the name is free. If "list.xls" exists, "list(1).xls" is
                    // tried, then "list(2).xls", and so on.
                    while (File.Exists(localFilePath))
                    {
                        localFilePath = saveFileFolder + "\\" + fileNameNoExt + "(" + count + ")" + fileName.Substring(fileNameNoExt.Length);
                        count++;
                    }

                    // Milliseconds since the Unix epoch in UTC. The same value goes into the
                    // timestamp parameter and, appended to App.appKey, into the MD5 sign.
                    var dateStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                    long millis = (long)(DateTime.UtcNow - dateStart).TotalMilliseconds;
                    var sign = MD5.GetMd5String(App.appKey + millis);
                    // Every query value is URL-encoded. joinCode is added only when one is set.
                    string url = App.serverUrl + TeacherConst.CLASS_ALL_NAME + "?roomId=" + System.Web.HttpUtility.UrlEncode(App.roomId) + "&sign=" + System.Web.HttpUtility.UrlEncode(sign) + "&partnerId=" + System.Web.HttpUtility.UrlEncode(App.partnerId) + "&timestamp=" + System.Web.HttpUtility.UrlEncode(millis.ToString());
                    if (!string .IsNullOrEmpty(App.joinCode))
                    {
                        url = url + "&joinCode=" + System.Web.HttpUtility.UrlEncode(App.joinCode);
                    }
                    var res = await DownLoadFile(url, localFilePath);
                    logger.Info($"下载参会名单：res={res}, url={url}, localFilePath={localFilePath}");

                }
            }
            catch (Exception ex)
            {
                logger.Error("下载参会名单异常：" + ex.Message, ex);
            }
        }

        public Task<bool> DownLoadFile(string downUrl, string filepath)
        {
            // The download and write run on the thread pool. Any exception is logged and turned
            // into false, so the caller never throws.
            Task<bool> downTask = Task.Run(() =>
            {
                try
                {
                    byte[] weByte;
                    var headers = new System.Collections.Specialized.NameValueCollection();
                    // The session cookie is sent as a header.
                    headers.Add(App.cookieKey, App.cookieVal);
                    HttpFileHelp httpHelp = new HttpFileHelp();
                    httpHelp.DownData(downUrl, out weByte, headers);
                    // FileMode.Create replaces the file's contents, but the caller has already
                    // picked a name that does not exist.
                    using (FileStream fs = new FileStream(filepath, System.IO.FileMode.Create, FileAccess.Write, FileShare.Read))
                    {
                        fs.Write(weByte, 0, weByte.Length);
                    }
                    logger.Info("下载完成:" + filepath);
                    return true;
                }
                catch (Exception ex)
                {
                    logger.Error("DownLoadFile:" + ex.Message, ex);
                    return false;
                }
            });
            return downTask;
        }

        private void MenuUserControl_OpenSettingClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Unlike the automatic check, this refresh only rewrites the device database and
                // does not save settings.
                Action refreshAction = () => {
                    //刷新设备
                    ReadDatabase read = new ReadDatabase();
                    read.Write();
                };
                // Static flag on the settings window, set before construction.
                jaltatro.CourseSub.DeviceTest.TestTabWindow.IsMainTeacher = true;
                var startCameraParams = new StartCameraParams()
                {
                    IsUseWatermark = false,
                    CamHor = InteractiveInfo.CamHor,
                    CamVer = InteractiveInfo.CamVer,
                };
                var win = new jaltatro.CourseSub.DeviceTest.TestTabWindow(InteractiveInfo.IsStartClass, InteractiveInfo.EvnevexCatureApi, InteractiveInfo.CurrentDevice, startCameraParams, InteractiveInfo.CamDefUri, InteractiveInfo.Settings, refreshAction, InteractiveInfo.ImageSendPermissions, App.userRole, 30);
                win.IsTeacher4Settings = true;
                // Local-recording options are passed only when local recording is configured.
                if (InteractiveInfo.Settings.LocalRecordSettings.HasLocalRecord)
                {
                    win.InitParams4LocalRecord(InteractiveInfo.Settings.LocalRecordSettings);
                }
                win.Owner = this;
                // IsTestTab is held for the whole modal dialog so plug handlers do not switch
                // devices while the user is testing them.
                InteractiveInfo.IsTestTab = true;
                win.ShowDialog();
                InteractiveInfo.IsTestTab = false;
                // After the dialog the microphone is restarted with the current selection if a
                // meeting is running, since the user may have picked another one.
                if (InteractiveInfo.IsStartClass && !string.IsNullOrEmpty(InteractiveInfo.CurrentDevice.CurrentMicrophone))
                {
                    InteractiveInfo.EvnevexCatureApi.StartMic(InteractiveInfo.CurrentDevice.CurrentMicrophone);
                }
            }
            catch(Exception ex)
            {
                logger.Error("打开设置窗口异常：" + ex.Message, ex);
            }
        }

        #region 获取设备

        private void DeviceLoad()
        {
            // The capture API is shared through InteractiveInfo and is created only if no other
            // window made it.
            if (InteractiveInfo.EvnevexCatureApi == null)
            {
                InteractiveInfo.EvnevexCatureApi = new EvnevexCaptureApi();
            }
            InteractiveInfo.EvnevexCatureApi.Load();
            // The handlers are attached on each DeviceLoad call. The device lists are then read
            // and the defaults chosen from them.
            InteractiveInfo.EvnevexCatureApi.IsConnectionCamera += BztCatureApi_IsConnectionCamera;
            InteractiveInfo.EvnevexCatureApi.IsConnectionMic += BztCatureApi_IsConnectionMic;
            InteractiveInfo.EvnevexCatureApi.IsConnectionSpk += BztCatureApi_IsConnectionSpk;
            InteractiveInfo.EvnevexCatureApi.OnDefaultDeviceChanged += BztCatureApi_OnDefaultDeviceChanged;
            InteractiveInfo.EvnevexCatureApi.OpenFailCamera += BztCatureApi_OpenFailCamera;
            InteractiveInfo.EvnevexCatureApi.OnPushStreamBreak += BztCatureApi_OnPushStreamBreak;
            RefreshDevices4Camera();
            RefreshDevices4Microphone();
            RefreshDevices4Speaker();
            ReadDefaultDevices();


            // Reported to the server as 0 or 1: mic is 1 when at least one microphone was found,
            // cam is 1 when at least one camera was found.
            int mic = 0;
            int cam = 0;
            var isAutoCheck = InteractiveInfo.Settings.OtherSettings.IsAutoCheck;

            // The missing-microphone and missing-speaker dialogs appear only when the automatic
            // check is off. They are posted so they show after loading.
            if (MicrophoneList == null || MicrophoneList.Count == 0)
            {
                if (!isAutoCheck)
                {
                    this.Dispatcher.BeginInvokeLogged(new Action(() =>
                    {
                        EvnevexMessageBox.ShowDialog("打开麦克风失败，请重启", this);
                    }));
                }
            }
            else
            {
                mic = 1;
            }
            if (SpeakerList == null || SpeakerList.Count == 0)
            {
                if (!isAutoCheck)
                {
                    this.Dispatcher.BeginInvokeLogged(new Action(() =>
                    {
                        EvnevexMessageBox.ShowDialog("打开扬声器失败，请重启", this);
                    }));
                }
            }

            if (CameraList != null && CameraList.Count > 0)
            {
                cam = 1;
            }
            // The device report is sent on the thread pool and not awaited. A failure is only
            // logged.
            Task.Run(async () => {
                var res = await messageApiHelper.DeviceInfo(cam, mic);
                if (!res)
                {
                    logger.Info($"硬件信息消息接口调用失败");
                }
            });
        }

        private void RefreshDevices4Speaker()
        {
            // Replaces the list with a fresh one from the capture API instead of merging.
            SpeakerList = InteractiveInfo.EvnevexCatureApi.GetSpeakerList();
        }
        private void RefreshDevices4Microphone()
        {
            MicrophoneList = InteractiveInfo.EvnevexCatureApi.GetMicrophoneList();
        }
        private void RefreshDevices4Camera()
        {
            CameraList = InteractiveInfo.EvnevexCatureApi.GetCameraList();
        }
        private void ReadDefaultDevices()
        {
            try
            {
                // Nothing is chosen when there is no liveEntity. Otherwise each device type keeps
                // the saved choice if it is still present, falls back to the first entry, or
                // becomes null when the list is empty.
                if (InteractiveInfo.liveEntity != null)
                {
                    //摄像头
                    if (CameraList.Count > 0)
                    {
                        if (InteractiveInfo.liveEntity.CameraName != null)
                        {
                            // The camera is matched by name. A saved "X" missing from ["A","B"]
                            // makes "A" current.
                            string curCamera = CameraList.FirstOrDefault(cc => cc == InteractiveInfo.liveEntity.CameraName);
                            if (!string.IsNullOrEmpty(curCamera))
                            {
                                InteractiveInfo.CurrentCamera = curCamera;
                            }
                            else
                            {
                                InteractiveInfo.CurrentCamera = CameraList[0];
                            }
                        }
                        else
                        {
                            InteractiveInfo.CurrentCamera = CameraList[0];
                        }
                    }
                    else
                    {
                        InteractiveInfo.CurrentCamera = null;
                    }

                    //麦克风
                    if (MicrophoneList.Count > 0)
                    {
                        if (InteractiveInfo.liveEntity.MicId != null)
                        {
                            var curId = InteractiveInfo.liveEntity.MicId;
                            // The microphone is matched on ComEntity.Key against the saved MicId.
                            var curMic = MicrophoneList.FirstOrDefault(q => q.Key == InteractiveInfo.liveEntity.MicId);
                            if (curMic != null)
                            {
                                InteractiveInfo.CurrentMicrophone = curMic.Key;
                            }
                            else
                            {
                                InteractiveInfo.CurrentMicrophone = MicrophoneList[0].Key;
                            }
                        }
                        else
                        {
                            InteractiveInfo.CurrentMicrophone = MicrophoneList[0].Key;
                        }
                    }
                    else
                    {
                        InteractiveInfo.CurrentMicrophone = null;
                    }

                    //扬声器
                    if (SpeakerList.Count > 0)
                    {
                        if (InteractiveInfo.liveEntity.SpkId != null)
                        {
                            var curId = InteractiveInfo.liveEntity.MicId;
                            // The speaker is matched on ComEntity.Key against the saved SpkId.
                            var curSpk = SpeakerList.FirstOrDefault(q => q.Key == InteractiveInfo.liveEntity.SpkId);
                            if (curSpk != null)
                            {
                                InteractiveInfo.CurrentSpeaker = curSpk.Key;
                            }
                            else
                            {
                                InteractiveInfo.CurrentSpeaker = SpeakerList[0].Key;
                            }
                        }
                        else
                        {
                            InteractiveInfo.CurrentSpeaker = SpeakerList[0].Key;
                        }
                    }
                    else
                    {
                        InteractiveInfo.CurrentSpeaker = null;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("读取默认设备:" + ex.Message, ex);
            }
        }
        /// <summary>
        /// 电脑摄像头是否连接
        /// </summary>
        /// <param name="isConnect"></param>
        /// <param name="cam"></param>
        private void BztCatureApi_IsConnectionCamera(bool isConnect, string cam)
        {
            try
            {
                // Both branches are posted to the Dispatcher, so CameraList and
                // InteractiveInfo.CurrentCamera change on the UI thread.
                if (!isConnect)
                {
                    this.Dispatcher.BeginInvokeLogged(new Action(async () =>
                    {
                        // Only the current camera's removal triggers a switch. Losing another
                        // camera just shortens the list.
                        CameraList.Remove(cam);
                        if (cam.Equals(InteractiveInfo.CurrentCamera))
                        {
                            // With no camera left during a meeting, the server is told the camera
                            // is off, capture is closed and the flags are cleared.
                            if (CameraList == null || CameraList.Count == 0)
                            {
                                InteractiveInfo.CurrentCamera = null;
                                if (InteractiveInfo.IsStartClass)
                                {
                                    //调用关闭摄像头消息接口
                                    var updateRes = await messageApiHelper.UpdateCameraStatus4Msg(false);
                                    if (!updateRes)
                                    {
                                        logger.Info("关闭摄像头：消息接口调用失败");
                                    }
                                    ChangeCamera(null);
                                    //输入设备无摄像头，修改状态
                                    InteractiveInfo.CameraIsOpen = false;
                                    isCameraCapturing = false;
                                    isCameraPushing = false;
                                }
                            }
                            else
                            {
                                // Falls back to the first remaining camera. It switches live only
                                // during a meeting and outside the device test.
                                InteractiveInfo.CurrentCamera = CameraList[0];
                                if (InteractiveInfo.IsStartClass && !InteractiveInfo.IsTestTab)
                                {
                                    ChangeCamera(InteractiveInfo.CurrentCamera);
                                }
                            }
                        }
                        // The toast appears only outside a meeting and outside the device test,
                        // even when the current camera did not change.
                        if (!InteractiveInfo.IsTestTab && !InteractiveInfo.IsStartClass)
                        {
                            ShowToast("摄像头设备拔出，已切换到默认设备");
                        }
                    }));
                }
                else
                {
                    this.Dispatcher.BeginInvokeLogged(new Action(() =>
                    {
                        // Duplicate plug events do not add the same name twice.
                        if (!CameraList.Contains(cam))
                        {
                            CameraList.Add(cam);
                        }
                        // A new camera is adopted only when none is selected, so plugging in a
                        // second camera keeps the current one.
                        if (string.IsNullOrEmpty(InteractiveInfo.CurrentCamera))
                        {
                            InteractiveInfo.CurrentCamera = cam;
                            if (InteractiveInfo.IsStartClass && !InteractiveInfo.IsTestTab)
                            {
                                ChangeCamera(InteractiveInfo.CurrentCamera);
                            }
                        }
                        if (!InteractiveInfo.IsTestTab && !InteractiveInfo.IsStartClass)
                        {
                            ShowToast("当前摄像头切换到新插入的设备");
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                logger.Error("BztCatureApi_IsConnectionCamera:" + ex.Message, ex);
            }

        }

        /// <summary>
        /// 扬声器连接
        /// </summary>
        /// <param name="isConnect"></param>
        /// <param name="spk"></param>
        private void BztCatureApi_IsConnectionSpk(bool isConnect, string spk)
        {
            // Unlike the camera handler, this one changes InteractiveInfo on the calling thread
            // and posts only the toasts.
            if (isConnect)
            {
                RefreshDevices4Speaker();
                if (string.IsNullOrEmpty(InteractiveInfo.CurrentSpeaker))
                {
                    // With no speaker selected, the new speaker is adopted. It starts playing
                    // right away only during a meeting.
                    InteractiveInfo.CurrentSpeaker = spk;
                    if (InteractiveInfo.IsStartClass && !string.IsNullOrEmpty(InteractiveInfo.CurrentSpeaker))
                    {
                        InteractiveInfo.EvnevexCatureApi.StartSpk(InteractiveInfo.CurrentSpeaker);
                    }
                    if (!InteractiveInfo.IsTestTab)
                    {
                        this.Dispatcher.BeginInvokeLogged(new Action(() =>
                        {
                            toast.ShowToast("information", "扬声器设备插入，已切换到默认设备");
                        }));
                    }
                }
                else
                {
                    //获取winapi下的默认
                    var _spk = InteractiveInfo.EvnevexCatureApi.GetDefaultAudioDeviceSafe(0);
                    if (!string.IsNullOrEmpty(_spk) && _spk != InteractiveInfo.CurrentSpeaker)
                    {
                        InteractiveInfo.CurrentSpeaker = _spk;
                        if (InteractiveInfo.IsStartClass && !string.IsNullOrEmpty(InteractiveInfo.CurrentSpeaker))
                        {
                            InteractiveInfo.EvnevexCatureApi.StartSpk(InteractiveInfo.CurrentSpeaker);
                        }
                        if (!InteractiveInfo.IsTestTab)
                        {
                            this.Dispatcher.BeginInvokeLogged(new Action(() =>
                            {
                                toast.ShowToast("information", "扬声器设备插入，已切换到默认设备");
                            }));
                        }
                    }
                }
            }
            else
            {
                // The unplugged speaker is found by Key. If none remain, the selection is cleared
                // and playback stopped during a meeting. If the current one was removed, the first
                // remaining speaker takes over.
                var index = SpeakerList.FindIndex(m => m.Key == spk);
                if (index >= 0)
                {
                    SpeakerList.RemoveAt(index);
                }
                if (SpeakerList.Count == 0)
                {
                    InteractiveInfo.CurrentSpeaker = null;
                    if (InteractiveInfo.IsStartClass)
                    {
                        InteractiveInfo.EvnevexCatureApi.StopSpk();
                    }
                    if (!InteractiveInfo.IsTestTab)
                    {
                        this.Dispatcher.BeginInvokeLogged(new Action(() =>
                        {
                            toast.ShowToast("information", "扬声器设备已全部拔出");
                        }));
                    }
                }
                else if (InteractiveInfo.CurrentSpeaker == spk)
                {
                    InteractiveInfo.CurrentSpeaker = SpeakerList[0].Key;
                    if (InteractiveInfo.IsStartClass && !string.IsNullOrEmpty(InteractiveInfo.CurrentSpeaker))
                    {
                        InteractiveInfo.EvnevexCatureApi.StartSpk(InteractiveInfo.CurrentSpeaker);
                    }
                    if (!InteractiveInfo.IsTestTab)
                    {
                        this.Dispatcher.BeginInvokeLogged(new Action(() =>
                        {
                            toast.ShowToast("information", "扬声器设备插入，已切换到默认设备");
                        }));
                    }
                }
            }
        }
        private async void BztCatureApi_IsConnectionMic(bool isConnect, string mic)
        {
            if (isConnect)
            {
                // The list is reloaded here, but the selection change is posted to the UI thread.
                RefreshDevices4Microphone();
                this.Dispatcher.BeginInvokeLogged(new Action(() =>
                {
                    // A new microphone becomes current only when none was selected.
                    // InitializationMic then starts or stops capture to match the meeting state.
                    if (string.IsNullOrEmpty(InteractiveInfo.CurrentMicrophone))
                    {
                        InteractiveInfo.CurrentMicrophone = mic;
                        InitializationMic();
                        if (!InteractiveInfo.IsTestTab)
                        {
                            ShowToast("当前麦克风切换到新插入的设备");
                        }
                    }
                    else if(!InteractiveInfo.IsTestTab)
                    {
                        ShowToast("插入新的麦克风设备");
                    }
                }));
            }
            else
            {
                // The removal is matched by Key. Only losing the current microphone changes the
                // selection.
                var index = MicrophoneList.FindIndex(m => m.Key == mic);
                if (index >= 0)
                {
                    MicrophoneList.RemoveAt(index);
                }
                if (mic.Equals(InteractiveInfo.CurrentMicrophone))
                {
                    // With no microphone left the selection is cleared and, during a meeting, the
                    // server is told the microphone is off. Otherwise the first remaining one
                    // takes over.
                    if (MicrophoneList == null || MicrophoneList.Count == 0)
                    {
                        InteractiveInfo.CurrentMicrophone = null;

                        if (!InteractiveInfo.IsTestTab)
                        {
                            ShowToast("麦克风设备拔出");
                        }
                        if (InteractiveInfo.IsStartClass)
                        {
                            //关闭麦克风，调用消息接口
                            var isUpdateSuccess = await messageApiHelper.UpdateMicStatus4Msg(false);
                            if (!isUpdateSuccess)
                            {
                                logger.Info("关闭麦克风：接口调用失败");
                            }
                        }
                    }
                    else
                    {
                        if (!InteractiveInfo.IsTestTab)
                        {
                            ShowToast("麦克风设备拔出，已切换到默认设备");
                        }
                        InteractiveInfo.CurrentMicrophone = MicrophoneList[0].Key;
                    }

                    // Posted so capture is restarted on the UI thread. With an empty list,
                    // InitializationMic returns at once.
                    this.Dispatcher.BeginInvokeLogged(new Action(() =>
                    {
                        InitializationMic();
                    }));
                }

            }
        }

        private async void InitializationMic()
        {
            // Does nothing when no microphone exists, so unplugging the last one does not send a
            // second status message.
            if (MicrophoneList == null || MicrophoneList.Count == 0)
            {
                logger.Info("InitializationMic: 麦克风为空 ");
                return;
            }
            logger.Info("InitializationMic: 麦克风不为空");
            // During a meeting it reports the microphone on and starts capture on the current
            // device. Otherwise it reports off and stops capture.
            if (InteractiveInfo.IsStartClass)
            {
                //调用打开麦克风消息接口
                var isUpdate = await messageApiHelper.UpdateMicStatus4Msg(true);
                if (!isUpdate)
                {
                    logger.Info($"打开麦克风调用消息接口失败");
                }
                //必须sdk进行停止麦克风，然后再重新开始
                logger.Info("InitializationMic:上课中，重新捕获麦克风");
                InteractiveInfo.EvnevexCatureApi.StartMic(InteractiveInfo.CurrentMicrophone);
                InteractiveInfo.MicrophoneIsOpen = true;
            }
            else
            {
                logger.Info("InitializationMic:上课中，停止捕获麦克风");
                var isUpdate = await messageApiHelper.UpdateMicStatus4Msg(false);
                if (!isUpdate)
                {
                    logger.Info($"关闭麦克风调用消息接口失败");
                }

                InteractiveInfo.EvnevexCatureApi.StopMic();
                InteractiveInfo.MicrophoneIsOpen = false;
            }
        }
        private async void BztCatureApi_OpenFailCamera(bool isFail)
        {
            // Only a failure while this window believes it is capturing is handled. Other failures
            // are ignored.
            if (isCameraCapturing)
            {
                try
                {
                    // 需要关闭重置摄像头状态
                    if (CameraList.Count > 0)
                    {
                        // The in-use warning is shown only when cameras are still listed.
                        EvnevexMessageBox.ShowDialog("打开失败，你的摄像头可能被其他应用程序占用，请检查", this);
                    }
                    // Capture is closed, both camera flags are cleared and the server is told the
                    // camera is off.
                    ChangeCamera(null);
                    InteractiveInfo.CameraIsOpen = false;
                    isCameraCapturing = false;
                    //修改摄像头不可以状态，调用接口
                    var updateResult = await messageApiHelper.UpdateCameraStatus4Msg(false);
                    if (!updateResult)
                    {
                        logger.Info($"关闭摄像头：消息接口调用失败");
                    }
                }
                catch (Exception ex)
                {
                    logger.Error("BztCatureApi_OpenFailCamera" + ex.Message, ex);
                }
            }
        }


        private void BztCatureApi_OnDefaultDeviceChanged(int deviceFlow, string devId)
        {
            try
            {
                // Only the StreamFlow.e_rstore flow is handled, and it is logged as a speaker
                // change.
                if (deviceFlow == (int)StreamFlow.e_rstore)
                {
                    logger.Info("OnDefaultDeviceChanged: DefaultSpeaker -- " + devId);
                    // The posted handler adopts devId whenever it differs from the current speaker
                    // and restarts playback on it during a meeting.
                    this.Dispatcher.BeginInvokeLogged(new Action(() =>
                    {
                        //如果没有默认设备，则任然重置为此
                        if (string.IsNullOrEmpty(InteractiveInfo.CurrentSpeaker) || InteractiveInfo.CurrentSpeaker != devId)
                        {
                            InteractiveInfo.CurrentSpeaker = devId;
                            if (InteractiveInfo.IsStartClass && !string.IsNullOrEmpty(InteractiveInfo.CurrentSpeaker))
                            {
                                InteractiveInfo.EvnevexCatureApi.StartSpk(InteractiveInfo.CurrentSpeaker);
                                logger.Info("OnDefaultDeviceChanged: Change StartSpk");
                            }
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                logger.Error("OnDefaultDeviceChanged Error:" + ex.Message, ex);
            }
        }
        #endregion
        #region 摄像头推流

        private void InitCamera()
        {
            // Snapshots are off for the host's camera wrapper.
            camera = new MeetingCameraControl();
            camera.HasSnapshot = false;
            // 将默认设备配置应用到主讲控制台              
            currentDevices.CurrentCameraCap = 640;
            // Capture format written into currentDevices before InitParams: CurrentCameraCap 640,
            // Rate from camera settings, cw 1280, ch 720 and cf 15.
            currentDevices.Rate = InteractiveInfo.Settings.CameraSettings.RateType;
            currentDevices.cw = 1280;
            currentDevices.ch = 720;
            currentDevices.cf = 15;


            // The wrapper receives the configured device set and the shared capture API.
            camera.InitParams(currentDevices, InteractiveInfo.EvnevexCatureApi);
            // Each new frame bitmap is attached to selfUserVo so the host tile shows live video.
            camera.OnCameraSourceBitmapChanged += Camera_OnCameraSourceBitmapChanged;
        }

        private void Camera_OnCameraSourceBitmapChanged(WriteableBitmap newBitmap)
        {
            // Posted to the UI thread. A bitmap that arrives before selfUserVo exists is dropped.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (selfUserVo != null)
                {
                    selfUserVo.CameraSource = newBitmap;
                }
            }));
        }

        /// <summary>
        /// 打开或创建摄像头
        /// </summary>
        /// 返回开启摄像头结果
        private bool StartCamera()
        {
            try
            {
                // With no camera selected it returns false without touching capture or showing a
                // toast.
                if (!string.IsNullOrEmpty(currentDevices.CurrentCamera))
                {
                    var openCameraRes = camera.OpenCamera(currentDevices.CurrentCamera);
                    if (openCameraRes)
                    {
                        // Capture success alone makes the method return true. isCameraPushing
                        // records separately whether the push started.
                        isCameraCapturing = true;
                        //推流
                        selfUserVo.CameraSource = camera.CameraSourceBitmap;
                        selfUserVo.IsCameraOpen = true;
                        if (!string.IsNullOrEmpty(currCameraPushUrl))
                        {
                            var pushRes = camera.StartPushCamera(currCameraPushUrl);
                            isCameraPushing = pushRes;
                        }
                        return true;
                    }
                    else
                    {
                        // On failure the host tile is cleared and an error toast is shown.
                        isCameraCapturing = false;
                        selfUserVo.CameraSource = null;
                        selfUserVo.IsCameraOpen = false;
                        ShowToast("摄像头打开失败", "error");
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("StartCamera: " + ex.Message, ex);
            }
            return false;
        }

        /// <summary>
        /// 停止摄像头采集和推流
        /// </summary>
        private void StopCamera()
        {
            try
            {
                // The tile is cleared first. Push is stopped before capture is closed.
                selfUserVo.CameraSource = null;
                selfUserVo.IsCameraOpen = false;

                camera.StopPushCamera();
                isCameraPushing = false;

                camera.CloseCamera();
                isCameraCapturing = false;
            }
            catch (Exception ex)
            {
                logger.Error("MenuCtrl_LeaveMeetingClick: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// 切换摄像头
        /// </summary>
        private async Task<bool> ChangeCamera(string newCamera)
        {
            try
            {
                // The value read here is logged only.
                var isCommunication = InteractiveInfo.CurrentDevice.CameraIsOpen;
                logger.Info($"ChangeCamera: newCamera={newCamera}, CameraIsOpen={isCommunication}");
                bool closeRes = false;
                // A null or empty name means "no camera": capture is closed, the flags are
                // cleared, the server is told the camera is off, and the close result is returned.
                if (string.IsNullOrEmpty(newCamera))
                {
                    closeRes = camera.CloseCamera();
                    logger.Info($"ChangeCamera: CloseCamera Res={closeRes}");
                    isCameraCapturing = false;
                    selfUserVo.IsCameraOpen = false;
                    //关闭摄像头，需要调用消息接口告知消息
                    var isUpdate = await messageApiHelper.UpdateCameraStatus4Msg(false);
                    if (!isUpdate)
                    {
                        logger.Info($"关闭摄像头：消息接口调用失败");
                    }
                    return closeRes;
                }

                // Any other name opens that camera, marks capture and the tile as open, and tells
                // the server the camera is on. The return value is OpenCamera's result.
                closeRes = camera.OpenCamera(newCamera);
                logger.Info($"ChangeCamera: OpenCamera Res={closeRes}");
                isCameraCapturing = true;
                selfUserVo.IsCameraOpen = true;
                //如果切换摄像头，需要发送信令
                var isGetOff = await messageApiHelper.UpdateCameraStatus4Msg(true);
                if (!isGetOff)
                {
                    logger.Info($"关闭摄像头：消息接口调用失败");
                }

                return closeRes;
            }
            catch (Exception ex)
            {
                logger.Error("StartCamera: " + ex.Message, ex);
            }
            return false;
        }

        private void BztCatureApi_OnPushStreamBreak(int pushType)
        {
            try
            {
                logger.Info("BztCatureApi_OnPushStreamBreak pushType=" + pushType);
                // Only pushType 1 is restarted, on the same camera URL. Other types are only
                // logged.
                if (pushType == 1)
                {
                    var pushRes = camera.StartPushCamera(currCameraPushUrl);
                    isCameraPushing = pushRes;
                    InteractiveInfo.CameraIsPush = true;
                }
            }
            catch (Exception ex)
            {
                logger.Error("BztCatureApi_OnPushStreamBreak Error:" + ex.Message, ex);
            }
        }
        #endregion

        #region websocket消息处理

        /// <summary>
        /// 重连
        /// </summary>
        public void ReConnectTim()
        {
            logger.Error("开始重连IM");
            // Connects synchronously on the calling thread. Only a Success state is logged as a
            // successful reconnect.
            var loginState = App.ImClient.Connect();
            logger.Error("开始重连IM--" + loginState);
            if (loginState == SelveVia.Const.LoginState.Success)
            {
                logger.Info("ReConnectWs成功");
            }
            
        }

        /// <summary>
        /// 处理历史未处理消息
        /// </summary>
        private void HandleHistoryMessage()
        {
            // Queued messages are handled in list order by the same dispatcher method as live
            // ones.
            var historyMessages = App.ImClient.GetHistoryMessages();
            if (historyMessages != null && historyMessages.Count > 0)
            {
                foreach(var msg in historyMessages)
                {
                    ImClient_OnMessage(msg.messageTag, msg.msgBody, msg.gid);
                    logger.Info("处理历史消息：" + msg.messageTag);
                }
            }
        }

        private void ImClient_OnMessage(string messageTag, dynamic msgBody, string gid)
        {
            // Dispatch is by exact tag. Several recognised tags have empty branches and are
            // ignored here, and any unknown tag falls through.
            if ("EVNEVEX:MESSAGE_USER_LOGIN_STATE".Equals(messageTag))
            {
                HandleMessage4UserLoginState(msgBody);
            }
            else if ("EVNEVEX:MESSAGE_CLASS_DEVICE".Equals(messageTag))
            {
            }
            else if ("EVNEVEX:MESSAGE_CLASS_HAND_UP_CALL".Equals(messageTag))
            {
            }
            else if ("EVNEVEX:MESSAGE_CLASS_INVITE_CAMERA_RESPONSE".Equals(messageTag))
            {
            }
            else if (messageTag.Equals("EVNEVEX:MESSAGE_CLASS_MIC_INVITE_CALL"))
            {
            }
            else if (messageTag.Equals("EVNEVEX:MESSAGE_CLASS_HAND_UP"))
            {
            }
            else if (messageTag.Equals("EVNEVEX:MESSAGE_CLASS_MIC_LINE"))
            {
            }
            else if (messageTag.Equals("EVNEVEX:MESSAGE_CLASS_FUSE"))//下课
            {
                HandleMessage4ClassFuse();
            }
            else if (messageTag.Equals("EVNEVEX:MESSAGE_SYS_TOKEN_CHANGE"))
            {
                HandleMessage4SysTokenChange();
            }
            else if (messageTag.Equals("EVNEVEX:MESSAGE_USER_ALREADY_LOGIN"))
            {
                HandleMessage4UserAlreadyLogin();
            }
            else if (messageTag.Equals("EVNEVEX:MESSAGE_MEETING_UPDATE_SNAPSHOT"))
            {
                HandleMessage4UpdateSnapshot(msgBody);
            }
        }

        /// <summary>
        /// //EVNEVEX:MESSAGE_USER_LOGIN_STATE 用户上下线消息
        /// </summary>
        private void HandleMessage4UserLoginState(dynamic msgBody)
        {
            // Posted at ApplicationIdle, so pending rendering and input run first.
            this.Dispatcher.BeginInvokeLogged(new Action(() =>
            {
                // Fields are cast out of the dynamic body. A missing or mistyped field throws
                // inside the posted action.
                var userEntity = new MeetingUserEntity()
                {
                    userCode = (string)msgBody.userCode,
                    userName = (string)msgBody.userName,
                    userRole = (int)msgBody.userRole,
                    deviceType = (int)msgBody.deviceType
                };
                // A flagOnline of 1 is only logged. Any other value removes the user from this
                // window's lists.
                if (msgBody.flagOnline == 1)
                {
                    logger.Info($"用户上线MESSAGE_USER_LOGIN_STATE：" + userEntity.userCode + "  姓名：" + userEntity.userName);
                }
                else
                {
                    logger.Info("用户下线MESSAGE_USER_LOGIN_STATE：" + userEntity.userCode + "  姓名：" + userEntity.userName);
                    RemoveUserWhenOffline(userEntity.userCode);
                }
            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// 处理By缴费熔断消息
        /// </summary>
        private void HandleMessage4ClassFuse()
        {
            // Ends the meeting from the server side. Teardown runs first, then the notice dialog,
            // then the close, which ends the process because isReload stays false.
            this.Dispatcher.BeginInvokeLogged(new Action(() =>
            {
                logger.Info("处理熔断消息...");
                Action action = () =>
                {
                    EvnevexMessageBox.ShowDialog("本次会议因故被迫中断，即将退出会议间！", "提示", MessageBoxButton.OK, this);
                    isDirectClose = true;
                    this.Close();
                };

                DoCloseHomePageWindow(action);
            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        private void ImClient_OnKickedOut()
        {
            OnKickedOut();
        }

        private void OnKickedOut()
        {
            // Shared by the IM kick-out event, the already-logged-in message and the session
            // check.
            this.Dispatcher.BeginInvokeLogged(new Action(() =>
            {
                try
                {
                    // Cleared before teardown so DoCloseHomePageWindow passes false to Disconnect.
                    needLogoutIm = false;
                    Action action = () =>
                    {
                        var message = EvnevexMessageBox.ShowDialog("你的账号已在其他地方登录，是否强制登录?", "提示", "强制登录", "取消", MessageBoxButton.OKCancel, this);
                        // "Force login" sets isReload so MeetingWindow_Closed reopens the
                        // launcher. Cancel closes and the process exits.
                        if (message == MessageBoxResult.OK)
                        {
                            logger.Info("被挤：强制登录");
                            isDirectClose = true;
                            isReload = true;
                            Close();
                        }
                        else
                        {
                            logger.Info("被挤：取消，关闭");
                            isDirectClose = true;
                            Close();
                        }
                    };
                    DoCloseHomePageWindow(action);
                }
                catch (Exception ex)
                {
                    logger.Error("OnKickedOut:" + ex.Message, ex);
                }
            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        private void HandleMessage4SysTokenChange()
        {
            this.Dispatcher.BeginInvokeLogged(new Action(async () =>
            {
                try
                {
                    // Uses a separate RoomService built from the App connection values, not the
                    // window's field.
                    var roomService = new jaltatro.Service.RoomService(App.serverUrl, App.roomId, App.partnerId, App.appKey);
                    var result = await roomService.CheckChatRoom(App.joinCode);
                    if (result != null)
                    {
                        // Any code other than 1 means the join code is rejected: the user is told
                        // and the window closes without relaunching. A null result is ignored.
                        if (1 != result.code)
                        {
                            EvnevexMessageBox.ShowDialog("参加码已失效，请退出重试", this);
                            Action action = () =>
                            {
                                isReload = false;
                                isDirectClose = true;
                                Close();
                            };
                            DoCloseHomePageWindow(action);
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.Error("邀请码变更" + ex.Message, ex);
                }
            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        private void HandleMessage4UserAlreadyLogin()
        {
            // Handled exactly like a kick-out notice.
            logger.Info("被挤人");
            OnKickedOut();
        }

        /// <summary>
        /// 快照更新消息
        /// </summary>
        /// <param name="msgBody"></param>
        private void HandleMessage4UpdateSnapshot(dynamic msgBody)
        {
            this.Dispatcher.BeginInvokeLogged(new Action(() =>
            {
                // The dynamic values are bound to strings. An empty userCode is logged and
                // ignored.
                string userCode = msgBody.userCode;
                string snapshotUrl = msgBody.snapshotUrl;
                if (string.IsNullOrEmpty(userCode))
                {
                    logger.Info("快照更新消息：userCode为空");
                }
                else
                {
                    var onlineUserList = meetingTools.GetAllMeetingUserList();
                    // Only users already known to meetingTools get the snapshot, stored as a full
                    // URL. GonggeUserControl_OnShowBiggerViewClick opens that URL.
                    var userVo = onlineUserList.Find(u => u.UserCode == userCode);
                    if (userVo != null)
                    {
                        userVo.ScreenshotUrl = meetingTools.GetFullImageUrl(snapshotUrl);
                    }
                    else
                    {
                        logger.Info($"快照更新消息：userCode={userCode}, 没有找到在线用户");
                    }
                }
            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        #endregion

        #region 其它处理

        /// <summary>
        /// 处理业界操作 --下线用户
        /// </summary>
        /// <param name="userCode"></param>
        private void RemoveUserWhenOffline(string userCode)
        {
            try
            {
                // The host never removes itself, even if its own offline message arrives.
                if (App.userCode == userCode)
                {
                    return;
                }
                meetingTools.RemoveMeetingOnlineUser(userCode);
                // The grid list is searched separately from meetingTools. Nothing is redrawn if
                // the user is not currently shown.
                int index = gonggeUserControl.MeetingUserList.FindIndex(u => u.UserCode == userCode);
                if (index >= 0)
                {
                    gonggeUserControl.MeetingUserList.RemoveAt(index);
                    var lstTemp = gonggeUserControl.MeetingUserList;
                    // Assigning null and then the same list makes the setter see two changes
                    // instead of one same-reference assignment. The refresh then repages.
                    gonggeUserControl.MeetingUserList = null;
                    gonggeUserControl.MeetingUserList = lstTemp;
                    RefreshUserListTimerTick(null, null);
                }
                // An open search window drops the user too.
                if (searchWindow != null)
                {
                    searchWindow.RemoveMeetingUser(userCode);
                }
            }
            catch (Exception ex)
            {
                logger.Error("RemoveUserWhenOffline Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 启动连接校验定时器
        /// </summary>
        private void StartAuthSessionCheckTimer()
        {
            // Created only once. Repeated calls while it runs add nothing.
            if (authSessionCheckTimer == null)
            {
                authSessionCheckTimer = new System.Threading.Timer(AuthSessionCheckTimerInvoker, null, 1000, 30000);
            }
        }

        private async void AuthSessionCheckTimerInvoker(Object obj)
        {
            try
            {
                // Runs on a thread-pool thread. Only a successful response with data is compared.
                // Anything else is logged as a failed check.
                UserSessionEntity sessionResult = await roomService.GetUserSession(App.partnerId, App.roomId, App.userCode, App.userRole);
                if (sessionResult != null && sessionResult.success && sessionResult.data != null)
                {
                    string remoteSessionId = sessionResult.data.session;
                    await this.Dispatcher.BeginInvokeLogged(new Action(async() =>
                    {
                        try
                        {
                            // A different non-empty session id means another login replaced this
                            // one: the timer stops and the kick-out flow begins.
                            if(!string.IsNullOrEmpty(remoteSessionId) && App.authSessionId != remoteSessionId)
                            {
                                logger.Info("检查AuthSessionId：与当前session不同");
                                DisAuthSessionCheckTimer();
                                OnKickedOut();
                            }
                            else if(string.IsNullOrEmpty(remoteSessionId))
                            {
                                //会话过期
                                try
                                {
                                    // An empty session id triggers an IM reconnect, then a fresh
                                    // message sequence, then a room-info refresh.
                                    ReConnectTim();

                                    var appSeq = await roomService.GetMessageSequenct(App.partnerId, App.roomId);
                                    App.messageSequence = appSeq;

                                    // 刷新
                                    this.RefreshRoomInfo();
                                }
                                catch (Exception ex)
                                {
                                    logger.Error("AuthSessionCheckTimerInvoker sessionId为空Error:" + ex.Message, ex);
                                }
                            }
                        }
                        catch(Exception ex)
                        {
                            logger.Error("AuthSessionCheckTimerInvoker BeginInvoke Error:" + ex.Message, ex);
                        }
                    }));
                }
                else
                {
                    logger.Error("检查AuthSessionId失败");
                }
            }
            catch (Exception ex)
            {
                logger.Error("AuthSessionCheckTimerInvoker Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 关闭权限校验定时器
        /// </summary>
        private void DisAuthSessionCheckTimer()
        {
            // Safe to call more than once: the null-conditional handles a timer that was already
            // cleared.
            authSessionCheckTimer?.Dispose();
            authSessionCheckTimer = null;
        }

        /// <summary>
        /// 刷新房间信息
        /// </summary>
        private async void RefreshRoomInfo()
        {
            // Ignored unless the response has code 1 and data.
            var roomResult = await roomService.GetRoomInfo();
            if (roomResult == null || roomResult.code != 1 || roomResult.data == null)
            {
                logger.Info("刷新房间信息失败");
                return;
            }

            InteractiveInfo.ImageSendPermissions = roomResult.data.imageSendPermissions;
            // A cameraStatus of "1" maps to IsStartCam true, and any other value to false. A room
            // status of 20 is treated as started on the server.
            if (roomResult.data.cameraStatus == "1")
            {
                InteractiveInfo.IsStartCam = true;
            }
            else
            {
                InteractiveInfo.IsStartCam = false;
            }

            bool isStartClass = false;
            if (roomResult.data.status == 20)
            {
                isStartClass = true;
            }
            else
            {
                isStartClass = false;
            }

            // When this client thinks the meeting is running but the server does not,
            // DoStartMeeting runs again on the UI thread to publish the start once more.
            if (InteractiveInfo.IsStartClass && !isStartClass)
            {
                this.Dispatcher.BeginInvokeLogged(new Action(() => {
                    logger.Info("刷新房间信息: 开始上课");
                    DoStartMeeting();
                }));
            }
        }

        /// <summary>
        /// 显示toast
        /// </summary>
        /// <param name="toastType"></param>
        /// <param name="msg"></param>
        public void ShowToast(string msg, string toastType = "information")
        {
            // Drops the message before Loaded has created the toast helper. Otherwise the toast is
            // shown at ApplicationIdle priority.
            if (toast != null)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    toast.ShowToast(toastType, msg);
                }), DispatcherPriority.ApplicationIdle);
            }
        }

        private void LimitButtonClick(params FrameworkElement[] elements)
        {
            // Disables the given elements at once and re-enables them about 3 s later through the
            // application dispatcher. The wait holds a thread-pool thread asleep.
            foreach (var item in elements)
            {
                item.IsEnabled = false;
            }
            Task.Run(() =>
            {
                System.Threading.Thread.Sleep(3000);
                App.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    foreach (var item in elements)
                    {
                        item.IsEnabled = true;
                    }
                }));
            });
        }

        #endregion



    }
}
