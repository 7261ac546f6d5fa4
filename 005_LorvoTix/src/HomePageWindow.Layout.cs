/*
 * Builds the whole teacher window in code and declares its bindable properties. The root grid
 * holds a title bar, a left toolbar, a body with overlapping course players and a right-hand
 * camera-and-chat column, plus an offline overlay. Many toolbar actions exist twice, once in the
 * sidebar and once as a Small or Mini copy in the "more" popup, and each copy is wired to the same
 * click handler. `InitializeComponent` must run before any handler that touches these fields,
 * since they stay null until then. `CheckUserListTimeInvoker` runs the user-list and blacklist
 * refresh synchronously on the UI thread.
 */
using ZaltaVex;
using System;
using System.Windows;
using log4net;
using System.Collections.Generic;
using jaltatro.ThemeDictionary;
using jaltatro.Entity.Room;
using SelveVia;
using jaltatro.Common;
using jaltatro.CommonWindow;
using jaltatro.Entity.Com;
using jaltatro.Entity;
using jaltatro;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using LorvoTix.Entity.Room;
using LorvoTix.CommonWindow;
using LorvoTix.Common;

namespace LorvoTix
{
    /// <summary>
    /// HomePageWindow 的交互逻辑
    /// </summary>
    public partial class HomePageWindow : System.Windows.Window
    {
        /// <summary>
        /// 调色笔的颜色属性标记（currentPencilColor）
        /// </summary>
        public static readonly DependencyProperty CurrPencilColorProperty = DependencyProperty.Register("CurrPencilColor", typeof(string), typeof(HomePageWindow), new PropertyMetadata("#FB0407"));

        /// <summary>
        /// 当前标题
        /// </summary>
        public static readonly DependencyProperty ShowTitleProperty = DependencyProperty.Register("ShowTitle", typeof(string), typeof(HomePageWindow), new FrameworkPropertyMetadata("空中课堂", FrameworkPropertyMetadataOptions.AffectsArrange, new PropertyChangedCallback(ShowTitleChanged)));
        /// <summary>
        /// 是否显示“更多按钮”
        /// </summary>
        public static readonly DependencyProperty IsShowMoreButtonProperty = DependencyProperty.Register("IsShowMoreButton", typeof(bool), typeof(HomePageWindow), new PropertyMetadata(true));
        /// <summary>
        /// 课本的滚动条水平偏移量
        /// </summary>
        public static readonly DependencyProperty SrcHorizontalOffsetProperty = DependencyProperty.Register("SrcHorizontalOffset", typeof(double), typeof(HomePageWindow), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(SrcHorizontalOffsetChanged)));

        /// <summary>
        /// Defaults to 0.0, and a change invokes `SrcVerticalOffsetChanged`, matching the
        /// horizontal offset property above.
        /// </summary>
        public static DependencyProperty SrcVerticalOffsetProperty = DependencyProperty.Register("SrcVerticalOffset", typeof(double), typeof(HomePageWindow), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(SrcVerticalOffsetChanged)));

        /// <summary>
        /// Defaults to false.
        /// </summary>
        public static readonly DependencyProperty HasCustomFunctionButtonProperty = DependencyProperty.Register("HasCustomFunctionButton", typeof(bool), typeof(HomePageWindow), new PropertyMetadata(false));

        //主窗口句柄
        public static IntPtr MyWindowHandle = IntPtr.Zero;

        #region 界面元素
        /// <summary>
        /// This is the root layout: an Auto title row over a star row, and an Auto toolbar column
        /// beside a star body column. It becomes the window's Content.
        /// </summary>
        internal Grid gd;
        internal Grid gridTitle;
        internal System.Windows.Controls.Image imgLogo;
        /// <summary>
        /// Wraps `tblTimer`.
        /// </summary>
        internal Border bdTimer;
        internal TextBlock tblTimer;
        internal TextBlock tblRoomName;
        internal TextBlock tblUserName;
        internal StackPanel spCornerTools;
        internal jaltatro.CommonControl.NetStatus.NetStatusControl netStatusCtr;
        internal EvnevexThemeSubButton btnHelp;
        /// <summary>
        /// Anchored to `btnHelp` and closes on an outside click because StaysOpen is false. Its
        /// child comes from `CreatePopupBorder` with the two ask buttons.
        /// </summary>
        internal Popup popHelp;
        internal EvnevexThemeSubButton btnAskAssistant;
        internal EvnevexThemeSubButton btnAskSupport;
        internal Grid gdLeft;
        internal Grid splLeft;
        internal StackPanel splLeft1;
        internal EvnevexBaseButton btnClass;
        /// <summary>
        /// Starts collapsed, so at first only "上课" is visible of the two class buttons.
        /// </summary>
        internal EvnevexBaseButton btnClassOver;
        internal EvnevexThemeCheckBox btnCourse;
        internal Popup popCourse;
        internal LorvoTix.CourseSub.AddPopupControl ucCourse;
        internal EvnevexThemeCheckBox btnShareScreen;
        internal Popup popScreenShare;
        internal EvnevexVerSubButton btnCheckStudent;
        /// <summary>
        /// Both hand-up buttons sit in the same single-cell Grid and overlap. Only their
        /// Visibility, set by `HandleMessage4LinkMic`, decides which one shows.
        /// </summary>
        internal Grid gridHandUp;
        internal EvnevexVerSubButton btnForbidHandUp;
        internal EvnevexVerSubButton btnAllowHandUp;
        /// <summary>
        /// This grid also holds two overlapping buttons. `btnOpenStuLocker` is created without
        /// Content.
        /// </summary>
        internal Grid gridStudentLocker;
        internal EvnevexVerSubButton btnOpenStuLocker;
        internal EvnevexVerSubButton btnCloseStuLocker;
        internal EvnevexVerSubButton btnAnswerCard;
        /// <summary>
        /// The stop button starts collapsed. `popRecordStart` and `popRecordStop` both target this
        /// grid and keep the Popup default of StaysOpen true, so they stay open until closed in
        /// code.
        /// </summary>
        internal Grid gridLocalRecord;
        internal EvnevexVerSubButton btnStartLocalRecord;
        internal EvnevexVerSubButton btnStopLocalRecord;
        internal Popup popRecordStart;
        internal System.Windows.Controls.Button btnStartRecord;
        internal Popup popRecordStop;
        internal System.Windows.Controls.Button btnStopRecord;
        internal EvnevexVerSubButton btnCheckStudentResult;
        internal EvnevexVerSubButton btnDesktopMonitor;
        internal EvnevexVerSubButton btnTimer;
        internal EvnevexVerSubButton btnSystemCheck;
        internal EvnevexVerSubButton btnSetting;
        /// <summary>
        /// Both pen-board buttons share `PenBoardButton_Click`. Their Tag, "open" or "close", is
        /// the only thing that tells them apart in that handler. The close button starts collapsed.
        /// </summary>
        internal Grid gridPenBoard;
        internal EvnevexVerSubButton btnOpenPenBoard;
        internal EvnevexVerSubButton btnClosePenBoard;
        internal EvnevexThemeCheckBox btnTool;
        /// <summary>
        /// Holds the popup copies of the sidebar actions. Their handlers are identical to those of
        /// the sidebar buttons, so either copy starts the same action.
        /// </summary>
        internal Popup popTool;
        internal EvnevexThemeSubButton btnAllowHandUpSmall;
        internal EvnevexThemeSubButton btnForbidHandUpSmall;
        internal EvnevexThemeSubButton btnLockSmall;
        internal EvnevexThemeSubButton btnUnLockSmall;
        internal EvnevexThemeSubButton btnTimerMini;
        internal EvnevexThemeSubButton btnSystemCheckMini;
        internal EvnevexThemeSubButton btnSettingMini;
        internal EvnevexThemeSubButton btnOpenPenBoardSmall;
        internal EvnevexThemeSubButton btnClosePenBoardSmall;
        internal EvnevexThemeSubButton btnStartLocalRecordSmall;
        internal EvnevexThemeSubButton btnStopLocalRecordSmall;
        /// <summary>
        /// Created empty as the last toolbar item.
        /// </summary>
        internal StackPanel spCustomFunction;
        /// <summary>
        /// This is a 32×32 control with a transparent background. It reacts to MouseLeftButtonUp,
        /// not Click.
        /// </summary>
        internal LorvoTix.CommonControl.MicrophoneUserControl btnMic;
        /// <summary>
        /// Tagged "open" with the caption "关闭摄像头". `btnCameraClose` is tagged "close" with the
        /// opposite caption. Both use `btnCamera_Click`.
        /// </summary>
        internal EvnevexToolCommonButton btnCameraOpen;
        internal EvnevexToolCommonButton btnCameraClose;
        internal Border gdBorder;
        internal Grid gdBody;
        /// <summary>
        /// The image, video, PDF and whiteboard viewers are all children of this one cell, so they
        /// overlap. Its Loaded and SizeChanged events are hooked.
        /// </summary>
        internal Grid gdPlay;
        internal LorvoTix.CourseSub.IMG ucImg;
        internal LorvoTix.CourseSub.Video ucVideo;
        internal LorvoTix.CourseSub.PDF ucPDF;
        /// <summary>
        /// A ScrollViewer that hosts `ucWhiteBoard`, with its ScrollChanged event handled.
        /// </summary>
        internal ScrollViewer ucWhiteBoardSl;
        internal LorvoTix.CourseSub.WhiteBoard ucWhiteBoard;
        /// <summary>
        /// The first of two Auto rows above the star row that holds `gdChat` in the right-hand
        /// column.
        /// </summary>
        internal RowDefinition rowCamera;
        internal RowDefinition rowCameraMarginBottom;
        internal Grid gdCameraAndSetting;
        internal Grid gdCamera;
        internal Grid gdSetting;
        internal Grid gdCamButton;
        /// <summary>
        /// The inline quality buttons go to `SetCamCap_Click`. The `liuchang1`, `biaoqing1` and
        /// `gaoqing1` copies in `popCam` carry the same Tags but go to `SetCamCapOk_Click`.
        /// </summary>
        internal System.Windows.Controls.Button liuchang;
        internal System.Windows.Controls.Button biaoqing;
        internal System.Windows.Controls.Button gaoqing;
        internal Popup popCam;
        internal System.Windows.Controls.Button liuchang1;
        internal System.Windows.Controls.Button biaoqing1;
        internal System.Windows.Controls.Button gaoqing1;
        internal EvnevexToolCommonButton btnSwitch;
        internal Grid gdChat;
        /// <summary>
        /// The hand-up and invite message handlers use this chat area through
        /// `FindOnlineUserByCode`, `AddHandUpUser`, `RemoveHandUpUser` and `SpeakingControl`.
        /// </summary>
        internal jaltatro.CommonControl.ChatArea.ChatAreaTabControl chatArea;
        /// <summary>
        /// This overlay spans both rows and both columns and starts collapsed. It is added to `gd`
        /// last, so when shown it is drawn above everything else.
        /// </summary>
        internal Grid gdOffline;
        internal System.Windows.Controls.Label lblOffline;
        #endregion

        #region 界面布局
        /// <summary>
        /// 创建窗口界面
        /// </summary>
        public void InitializeComponent()
        {
            this.PreviewKeyDown += HomePageWindow_PreviewKeyDown;
            this.Closing += HomePageWindow_Closing;
            this.Closed += HomePageWindow_Closed;
            this.StateChanged += HomePageWindow_StateChanged;
            this.MouseMove += Window_MouseMove;

            gd = new Grid();
            gd.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gd.RowDefinitions.Add(new RowDefinition());
            gd.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            gd.ColumnDefinitions.Add(new ColumnDefinition());
            this.Content = gd;

            //标题栏
            gridTitle = new Grid();
            Grid.SetColumnSpan(gridTitle, 2);
            gd.Children.Add(gridTitle);

            imgLogo = new System.Windows.Controls.Image();
            gridTitle.Children.Add(imgLogo);

            tblTimer = new TextBlock();
            bdTimer = new Border { Child = tblTimer };
            gridTitle.Children.Add(bdTimer);

            tblRoomName = new TextBlock();
            gridTitle.Children.Add(tblRoomName);

            tblUserName = new TextBlock();
            gridTitle.Children.Add(tblUserName);

            spCornerTools = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Right };
            gridTitle.Children.Add(spCornerTools);

            netStatusCtr = new jaltatro.CommonControl.NetStatus.NetStatusControl();
            spCornerTools.Children.Add(netStatusCtr);

            btnHelp = new EvnevexThemeSubButton { Content = "帮助" };
            btnHelp.Click += btnHelp_Click;
            spCornerTools.Children.Add(btnHelp);

            btnAskAssistant = new EvnevexThemeSubButton { Content = "求助助教" };
            btnAskAssistant.Click += btnAskAssistant_Click;
            btnAskSupport = new EvnevexThemeSubButton { Content = "求助客服" };
            btnAskSupport.Click += btnAskSupport_Click;
            popHelp = new Popup { PlacementTarget = btnHelp, StaysOpen = false, Child = CreatePopupBorder(btnAskAssistant, btnAskSupport) };
            spCornerTools.Children.Add(popHelp);

            EvnevexToolCommonButton btnMin = new EvnevexToolCommonButton { Content = "最小化" };
            btnMin.Click += btnMin_Click;
            spCornerTools.Children.Add(btnMin);

            EvnevexToolCommonButton btnClose = new EvnevexToolCommonButton { Content = "关闭" };
            btnClose.Click += btnClose_Click;
            spCornerTools.Children.Add(btnClose);

            //左侧工具栏
            gdLeft = new Grid();
            Grid.SetRow(gdLeft, 1);
            gd.Children.Add(gdLeft);

            splLeft = new Grid();
            gdLeft.Children.Add(splLeft);

            splLeft1 = new StackPanel();
            splLeft.Children.Add(splLeft1);

            btnClass = new EvnevexBaseButton { Content = "上课" };
            btnClass.Click += btnClass_Click;
            splLeft1.Children.Add(btnClass);

            btnClassOver = new EvnevexBaseButton { Content = "下课", Visibility = Visibility.Collapsed };
            btnClassOver.Click += btnClassOver_Click;
            splLeft1.Children.Add(btnClassOver);

            //课程选择
            btnCourse = new EvnevexThemeCheckBox { Content = "课件" };
            btnCourse.Click += btnCourse_Click;
            splLeft1.Children.Add(btnCourse);

            ucCourse = new LorvoTix.CourseSub.AddPopupControl();
            popCourse = new Popup { PlacementTarget = btnCourse, StaysOpen = false, Child = ucCourse };
            popCourse.Closed += popCourse_Closed;
            splLeft1.Children.Add(popCourse);

            //屏幕共享
            btnShareScreen = new EvnevexThemeCheckBox { Content = "屏幕共享" };
            btnShareScreen.Click += btnShareScreen_Click;
            splLeft1.Children.Add(btnShareScreen);

            EvnevexThemeSubButton btnDesktopShare = new EvnevexThemeSubButton { Content = "桌面共享" };
            btnDesktopShare.Click += btnDesktopShare_Click;
            EvnevexThemeSubButton btnScreenCapture = new EvnevexThemeSubButton { Content = "区域分享" };
            btnScreenCapture.Click += btnScreenCapture_Click;
            EvnevexThemeSubButton btnProgramShare = new EvnevexThemeSubButton { Content = "程序分享" };
            btnProgramShare.Click += btnProgramShare_Click;
            popScreenShare = new Popup { PlacementTarget = btnShareScreen, StaysOpen = false, Child = CreatePopupBorder(btnDesktopShare, btnScreenCapture, btnProgramShare) };
            popScreenShare.Closed += popScreenShare_Closed;
            splLeft1.Children.Add(popScreenShare);

            //检查学生
            btnCheckStudent = new EvnevexVerSubButton { Content = "点名" };
            btnCheckStudent.Click += btnCheckStudent_Click;
            splLeft1.Children.Add(btnCheckStudent);

            //允许/屏蔽举手
            gridHandUp = new Grid();
            btnForbidHandUp = new EvnevexVerSubButton { Content = "禁止举手" };
            btnForbidHandUp.Click += btnForbidHandup_Click;
            gridHandUp.Children.Add(btnForbidHandUp);
            btnAllowHandUp = new EvnevexVerSubButton { Content = "允许举手" };
            btnAllowHandUp.Click += btnAllowHandup_Click;
            gridHandUp.Children.Add(btnAllowHandUp);
            splLeft1.Children.Add(gridHandUp);

            //学生锁屏
            gridStudentLocker = new Grid();
            btnOpenStuLocker = new EvnevexVerSubButton();
            btnOpenStuLocker.Click += BtnOpenStuLocker_Click;
            gridStudentLocker.Children.Add(btnOpenStuLocker);
            btnCloseStuLocker = new EvnevexVerSubButton { Content = "解锁" };
            btnCloseStuLocker.Click += BtnCloseStuLocker_Click;
            gridStudentLocker.Children.Add(btnCloseStuLocker);
            splLeft1.Children.Add(gridStudentLocker);

            //答题卡
            btnAnswerCard = new EvnevexVerSubButton { Content = "答题卡" };
            btnAnswerCard.Click += btnAnswerCard_Click;
            splLeft1.Children.Add(btnAnswerCard);

            EvnevexVerSubButton btnAnswerSheet = new EvnevexVerSubButton { Content = "答题表" };
            btnAnswerSheet.Click += btnAnswerSheet_Click;
            splLeft1.Children.Add(btnAnswerSheet);

            //本地录制
            gridLocalRecord = new Grid();
            btnStartLocalRecord = new EvnevexVerSubButton { Content = "本地录制" };
            btnStartLocalRecord.Click += BtnStartLocalRecord_Click;
            gridLocalRecord.Children.Add(btnStartLocalRecord);
            btnStopLocalRecord = new EvnevexVerSubButton { Content = "停止录制", Visibility = Visibility.Collapsed };
            btnStopLocalRecord.Click += BtnStopLocalRecord_Click;
            gridLocalRecord.Children.Add(btnStopLocalRecord);
            splLeft1.Children.Add(gridLocalRecord);

            btnStartRecord = new System.Windows.Controls.Button { Content = "开始录制" };
            btnStartRecord.Click += btnStartRecord_Click;
            popRecordStart = new Popup { PlacementTarget = gridLocalRecord, Child = btnStartRecord };
            splLeft1.Children.Add(popRecordStart);

            btnStopRecord = new System.Windows.Controls.Button { Content = "结束录制" };
            btnStopRecord.Click += btnStopRecord_Click;
            popRecordStop = new Popup { PlacementTarget = gridLocalRecord, Child = btnStopRecord };
            splLeft1.Children.Add(popRecordStop);

            btnCheckStudentResult = new EvnevexVerSubButton { Content = "到课名单" };
            btnCheckStudentResult.Click += btnCheckStudentExp_Click1;
            splLeft1.Children.Add(btnCheckStudentResult);

            btnDesktopMonitor = new EvnevexVerSubButton { Content = "桌面监控" };
            btnDesktopMonitor.Click += BtnDesktopMonitor_Click;
            splLeft1.Children.Add(btnDesktopMonitor);

            btnTimer = new EvnevexVerSubButton { Content = "计时器" };
            btnTimer.Click += btnTime_Click;
            splLeft1.Children.Add(btnTimer);

            btnSystemCheck = new EvnevexVerSubButton { Content = "检测" };
            btnSystemCheck.Click += btnCheck_Click;
            splLeft1.Children.Add(btnSystemCheck);

            btnSetting = new EvnevexVerSubButton { Content = "设置" };
            btnSetting.Click += btnSetting_Click;
            splLeft1.Children.Add(btnSetting);

            //手写板
            gridPenBoard = new Grid();
            btnOpenPenBoard = new EvnevexVerSubButton { Content = "打开手写板", Tag = "open" };
            btnOpenPenBoard.Click += PenBoardButton_Click;
            gridPenBoard.Children.Add(btnOpenPenBoard);
            btnClosePenBoard = new EvnevexVerSubButton { Content = "关闭手写板", Tag = "close", Visibility = Visibility.Collapsed };
            btnClosePenBoard.Click += PenBoardButton_Click;
            gridPenBoard.Children.Add(btnClosePenBoard);
            splLeft1.Children.Add(gridPenBoard);

            //更多工具
            btnTool = new EvnevexThemeCheckBox { Content = "更多" };
            btnTool.Click += btnTool_Click;
            splLeft1.Children.Add(btnTool);

            EvnevexThemeSubButton btnCheckStudentSmall = new EvnevexThemeSubButton { Content = "点名" };
            btnCheckStudentSmall.Click += btnCheckStudent_Click;
            EvnevexThemeSubButton btnCheckStudentResultSmall = new EvnevexThemeSubButton { Content = "到课名单" };
            btnCheckStudentResultSmall.Click += btnCheckStudentExp_Click1;
            btnAllowHandUpSmall = new EvnevexThemeSubButton { Content = "允许举手" };
            btnAllowHandUpSmall.Click += btnAllowHandup_Click;
            btnForbidHandUpSmall = new EvnevexThemeSubButton { Content = "禁止举手" };
            btnForbidHandUpSmall.Click += btnForbidHandup_Click;
            EvnevexThemeSubButton btnAnswerCardSmall = new EvnevexThemeSubButton { Content = "答题卡" };
            btnAnswerCardSmall.Click += btnAnswerCard_Click;
            EvnevexThemeSubButton btnAnswerSheetSmall = new EvnevexThemeSubButton { Content = "答题表" };
            btnAnswerSheetSmall.Click += btnAnswerSheet_Click;
            btnLockSmall = new EvnevexThemeSubButton();
            btnLockSmall.Click += BtnOpenStuLocker_Click;
            btnUnLockSmall = new EvnevexThemeSubButton { Content = "解锁" };
            btnUnLockSmall.Click += BtnCloseStuLocker_Click;
            EvnevexThemeSubButton btnDesktopMonitorSmall = new EvnevexThemeSubButton { Content = "桌面监控" };
            btnDesktopMonitorSmall.Click += BtnDesktopMonitor_Click;
            btnTimerMini = new EvnevexThemeSubButton { Content = "计时器" };
            btnTimerMini.Click += btnTime_Click;
            btnSystemCheckMini = new EvnevexThemeSubButton { Content = "检测" };
            btnSystemCheckMini.Click += btnCheck_Click;
            btnSettingMini = new EvnevexThemeSubButton { Content = "设置" };
            btnSettingMini.Click += btnSetting_Click;
            btnOpenPenBoardSmall = new EvnevexThemeSubButton { Content = "打开手写板", Tag = "open" };
            btnOpenPenBoardSmall.Click += PenBoardButton_Click;
            btnClosePenBoardSmall = new EvnevexThemeSubButton { Content = "关闭手写板", Tag = "close", Visibility = Visibility.Collapsed };
            btnClosePenBoardSmall.Click += PenBoardButton_Click;
            btnStartLocalRecordSmall = new EvnevexThemeSubButton { Content = "本地录制" };
            btnStartLocalRecordSmall.Click += BtnStartLocalRecord_Click;
            btnStopLocalRecordSmall = new EvnevexThemeSubButton { Content = "停止录制" };
            btnStopLocalRecordSmall.Click += BtnStopLocalRecord_Click;
            popTool = new Popup
            {
                PlacementTarget = btnTool,
                StaysOpen = false,
                Child = CreatePopupBorder(btnCheckStudentSmall, btnCheckStudentResultSmall, btnAllowHandUpSmall, btnForbidHandUpSmall,
                    btnAnswerCardSmall, btnAnswerSheetSmall, btnLockSmall, btnUnLockSmall, btnDesktopMonitorSmall, btnTimerMini, btnSystemCheckMini,
                    btnSettingMini, btnOpenPenBoardSmall, btnClosePenBoardSmall, btnStartLocalRecordSmall, btnStopLocalRecordSmall)
            };
            popTool.Closed += popTool_Closed;
            splLeft1.Children.Add(popTool);

            //自定义功能按钮
            spCustomFunction = new StackPanel();
            splLeft1.Children.Add(spCustomFunction);

            //麦克风、摄像头
            StackPanel spDevice = new StackPanel { VerticalAlignment = VerticalAlignment.Bottom };
            splLeft.Children.Add(spDevice);

            btnMic = new LorvoTix.CommonControl.MicrophoneUserControl { Width = 32, Height = 32, Background = System.Windows.Media.Brushes.Transparent };
            btnMic.MouseLeftButtonUp += btnMic_MouseLeftButtonUp;
            spDevice.Children.Add(btnMic);

            btnCameraOpen = new EvnevexToolCommonButton { Content = "关闭摄像头", Tag = "open" };
            btnCameraOpen.Click += btnCamera_Click;
            spDevice.Children.Add(btnCameraOpen);

            btnCameraClose = new EvnevexToolCommonButton { Content = "打开摄像头", Tag = "close" };
            btnCameraClose.Click += btnCamera_Click;
            spDevice.Children.Add(btnCameraClose);

            //主体区域
            gdBorder = new Border();
            Grid.SetRow(gdBorder, 1);
            Grid.SetColumn(gdBorder, 1);
            gd.Children.Add(gdBorder);

            gdBody = new Grid();
            gdBody.ColumnDefinitions.Add(new ColumnDefinition());
            gdBody.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            gdBorder.Child = gdBody;

            gdPlay = new Grid();
            gdPlay.Loaded += gdPlay_Loaded;
            gdPlay.SizeChanged += GdPlay_SizeChanged;
            gdBody.Children.Add(gdPlay);

            ucImg = new LorvoTix.CourseSub.IMG();
            gdPlay.Children.Add(ucImg);

            ucVideo = new LorvoTix.CourseSub.Video();
            gdPlay.Children.Add(ucVideo);

            ucPDF = new LorvoTix.CourseSub.PDF();
            gdPlay.Children.Add(ucPDF);

            ucWhiteBoard = new LorvoTix.CourseSub.WhiteBoard();
            ucWhiteBoardSl = new ScrollViewer { Content = ucWhiteBoard };
            ucWhiteBoardSl.ScrollChanged += ucWhiteBoardSl_ScrollChanged;
            gdPlay.Children.Add(ucWhiteBoardSl);

            //右侧摄像头与聊天区域
            Grid gdRight = new Grid();
            Grid.SetColumn(gdRight, 1);
            gdBody.Children.Add(gdRight);

            rowCamera = new RowDefinition { Height = GridLength.Auto };
            gdRight.RowDefinitions.Add(rowCamera);
            rowCameraMarginBottom = new RowDefinition { Height = GridLength.Auto };
            gdRight.RowDefinitions.Add(rowCameraMarginBottom);
            gdRight.RowDefinitions.Add(new RowDefinition());

            gdCameraAndSetting = new Grid();
            gdRight.Children.Add(gdCameraAndSetting);

            gdCamera = new Grid();
            gdCameraAndSetting.Children.Add(gdCamera);

            gdSetting = new Grid();
            gdCameraAndSetting.Children.Add(gdSetting);

            gdCamButton = new Grid();
            gdSetting.Children.Add(gdCamButton);

            //摄像头清晰度：流畅、标清、高清
            StackPanel spCamCap = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Bottom };
            gdCamButton.Children.Add(spCamCap);

            liuchang = new System.Windows.Controls.Button { Content = "流畅", Tag = "liuchang" };
            liuchang.Click += SetCamCap_Click;
            spCamCap.Children.Add(liuchang);

            biaoqing = new System.Windows.Controls.Button { Content = "标清", Tag = "biaoqing" };
            biaoqing.Click += SetCamCap_Click;
            spCamCap.Children.Add(biaoqing);

            gaoqing = new System.Windows.Controls.Button { Content = "高清", Tag = "gaoqing" };
            gaoqing.Click += SetCamCap_Click;
            spCamCap.Children.Add(gaoqing);

            liuchang1 = new System.Windows.Controls.Button { Content = "流畅", Tag = "liuchang" };
            liuchang1.Click += SetCamCapOk_Click;
            biaoqing1 = new System.Windows.Controls.Button { Content = "标清", Tag = "biaoqing" };
            biaoqing1.Click += SetCamCapOk_Click;
            gaoqing1 = new System.Windows.Controls.Button { Content = "高清", Tag = "gaoqing" };
            gaoqing1.Click += SetCamCapOk_Click;
            popCam = new Popup { PlacementTarget = gdCamButton, StaysOpen = false, Child = CreatePopupBorder(liuchang1, biaoqing1, gaoqing1) };
            popCam.Closed += popCam_Closed;
            gdCamButton.Children.Add(popCam);

            btnSwitch = new EvnevexToolCommonButton { Content = "切换", HorizontalAlignment = System.Windows.HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Bottom };
            btnSwitch.Click += btnSwitch_Click;
            gdSetting.Children.Add(btnSwitch);

            //聊天区域
            gdChat = new Grid();
            Grid.SetRow(gdChat, 2);
            gdRight.Children.Add(gdChat);

            chatArea = new jaltatro.CommonControl.ChatArea.ChatAreaTabControl();
            gdChat.Children.Add(chatArea);

            //断线提示
            gdOffline = new Grid { Visibility = Visibility.Collapsed };
            Grid.SetRowSpan(gdOffline, 2);
            Grid.SetColumnSpan(gdOffline, 2);
            gd.Children.Add(gdOffline);

            lblOffline = new System.Windows.Controls.Label { HorizontalAlignment = System.Windows.HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            gdOffline.Children.Add(lblOffline);
        }

        /// <summary>
        /// 创建可拖动的下拉面板
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        private Border CreatePopupBorder(params UIElement[] items)
        {
            // Items are stacked in argument order. Each item must not already have a parent,
            // because WPF throws when an element is added to a second panel.
            StackPanel panel = new StackPanel();
            foreach (UIElement item in items)
            {
                panel.Children.Add(item);
            }
            Border border = new Border { Child = panel, Background = System.Windows.Media.Brushes.White };
            // Every popup built here shares these two mouse handlers on its white border.
            border.MouseDown += Border_MouseDown;
            border.MouseLeftButtonUp += Border_MouseLeftButtonUp;
            return border;
        }
        #endregion

        /// <summary>
        /// 定时检查成员列表数据
        /// </summary>
        /// <param name="onlineUserData"></param>
        /// <param name="lstBlackUser"></param>
        private void CheckUserListTimeInvoker(OnlineUserDataV2 onlineUserData, List<OnlineUserEntity> lstBlackUser)
        {

            // `Dispatcher.Invoke` blocks the calling thread until the UI thread has run both
            // refresh steps. Exceptions from inside the delegate come back to this thread, so they
            // land in the catch below.
            try
            {
                // The online list is refreshed before the blacklist. A null `onlineUserData`
                // throws here and is only logged.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    //更新界面
                    CheckGetOnlineUser(onlineUserData.OnlineUserList, onlineUserData.UserCount);

                    //检查黑名单状态
                    CheckGetBlakUserList(lstBlackUser);

                }));
            }
            catch (Exception e)
            {
                // A failure is logged with the exception and swallowed, so the caller carries on
                // and does not see the error.
                logger.Error("CheckUserListTimerInvoker UpdateUI Error:" + e.Message, e);
            }
        }
    }
}
