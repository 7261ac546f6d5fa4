/*
 * Hosts a tabbed side panel with a chat view, a speaking (hand-up) list and an online-user list,
 * and serves as the single front that the room window talks to. Its public methods pass message
 * and user changes into the three child controls. Along the way they keep the UserCount,
 * NewMsgCount and NewSpeakerCount badge properties in step with which tab is checked. One popup
 * menu is reused for every right-click on a user: its DataContext carries the chosen
 * OnlineUserEntity, and each menu button closes it and raises a menu event with that user.
 * Speaking-area buttons act on SpeakingControl.CurrentSpeakingUser instead, and chat image upload
 * runs on a worker task that reports back on the UI dispatcher.
 */
using jaltatro.Common;
using jaltatro.CommonWindow;
using jaltatro.Entity;
using jaltatro.Entity.Com;
using jaltatro.Entity.ImMessage;
using jaltatro.Entity.Room;
using jaltatro.Help.Upload;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace jaltatro.CommonControl.ChatArea
{
    /// <summary>
    /// ChatAreaTabControl.xaml 的交互逻辑
    /// </summary>
    public partial class ChatAreaTabControl : UserControl
    {
        //实时在线用户列表
        public static object OnlineUserListLocker = new object();

        //房间内的黑名单用户列表
        public static object BlackUserListLocker = new object();

        /// <summary>
        /// Raised from the tab buttons' PreviewMouseDown handlers, on mouse down, with fixed
        /// indices: 1 for chat, 0 for speaking and 3 for online users; it carries no panel
        /// switching of its own.
        /// </summary>
        public delegate void TChangeTab(int tabIndex);
        public event TChangeTab ChangeTab = null;

        public ChatControl ChatControl
        {
            get
            {
                return this.controlChat;
            }
        }

        public OnlineUserListControl OnlineUserControl
        {
            get
            {
                return this.controlOnlineUser;
            }
        }

        public SpeakingUserListControl SpeakingControl
        {
            get { return controlSpeaking; }
        }

        /// <summary>
        /// Code of the local user; right-clicks on an entry carrying this code open no menu, so it
        /// must be set before the lists are shown for that check to work.
        /// </summary>
        public string MeUserCode { get; set; }

        #region 依赖属性 UserRole

        /// <summary>
        /// A new role is pushed by UserRoleChanged into the popup menu and all three child
        /// controls, so the children pick up each change made through this property.
        /// </summary>
        public static readonly DependencyProperty UserRoleProperty = DependencyProperty.Register("UserRole", typeof(UserRole),
            typeof(ChatAreaTabControl), new FrameworkPropertyMetadata(UserRole.None, FrameworkPropertyMetadataOptions.AffectsArrange, new PropertyChangedCallback(UserRoleChanged)));
        public UserRole UserRole
        {
            get { return (UserRole)GetValue(UserRoleProperty); }
            set { SetValue(UserRoleProperty, value); }
        }
        private static void UserRoleChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is ChatAreaTabControl)
            {
                var instance = sender as ChatAreaTabControl;
                // popupMenu is created only after InitializeComponent in the constructor, so a
                // role applied while the XAML loads finds it still null.
                if (instance.popupMenu != null)
                {
                    instance.popupMenu.UserRole = instance.UserRole;
                }
                instance.controlSpeaking.UserRole = instance.UserRole;
                instance.controlChat.UserRole = instance.UserRole;
                instance.controlOnlineUser.UserRole = instance.UserRole;
            }
        }

        #endregion

        #region 依赖属性 UserCount

        /// <summary>
        /// Changed by InitOnlineUser, AddOnlineUser, RemoveOnlineUser and SetOnlineUserCount; none
        /// of them lowers it below zero.
        /// </summary>
        public static readonly DependencyProperty UserCountProperty = DependencyProperty.Register("UserCount", typeof(int),
            typeof(ChatAreaTabControl), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsArrange, new PropertyChangedCallback(UserCountChanged)));
        public int UserCount
        {
            get { return (int)GetValue(UserCountProperty); }
            set { SetValue(UserCountProperty, value); }
        }
        private static void UserCountChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }

        #endregion

        #region 依赖属性 NewMsgCount - 新的聊天内容个数
        
        /// <summary>
        /// Unread chat badge: AddChatMsg adds to it only while the chat tab is not checked, and
        /// checking the chat tab or clearing the message list resets it to 0.
        /// </summary>
        public static readonly DependencyProperty NewMsgCountProperty = DependencyProperty.Register("NewMsgCount", typeof(int),
            typeof(ChatAreaTabControl), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsArrange, new PropertyChangedCallback(NewMsgCountChanged)));
        public int NewMsgCount
        {
            get { return (int)GetValue(NewMsgCountProperty); }
            set { SetValue(NewMsgCountProperty, value); }
        }
        private static void NewMsgCountChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }

        #endregion

        #region 依赖属性 NewSpeakerCount

        /// <summary>
        /// Hand-up badge: it grows while the speaking tab is not checked, and checking that tab,
        /// clearing the hand-up list or ending the current speaker resets it.
        /// </summary>
        public static readonly DependencyProperty NewSpeakerCountProperty = DependencyProperty.Register("NewSpeakerCount", typeof(int),
            typeof(ChatAreaTabControl), new PropertyMetadata(0));
        public int NewSpeakerCount
        {
            get { return (int)GetValue(NewSpeakerCountProperty); }
            set { SetValue(NewSpeakerCountProperty, value); }
        }

        #endregion

        #region 依赖属性 CanOperatePlayer

        public static readonly DependencyProperty CanOperatePlayerProperty = DependencyProperty.Register("CanOperatePlayer", typeof(bool),
            typeof(ChatAreaTabControl), new PropertyMetadata(true));
        public bool CanOperatePlayer
        {
            get { return (bool)GetValue(CanOperatePlayerProperty); }
            set { SetValue(CanOperatePlayerProperty, value); }
        }

        #endregion

        #region 依赖属性 CanOperateDevice

        public static readonly DependencyProperty CanOperateDeviceProperty = DependencyProperty.Register("CanOperateDevice", typeof(bool),
            typeof(ChatAreaTabControl), new PropertyMetadata(true));
        public bool CanOperateDevice
        {
            get { return (bool)GetValue(CanOperateDeviceProperty); }
            set { SetValue(CanOperateDeviceProperty, value); }
        }

        #endregion

        /// <summary>
        /// Pass-through to the chat control, which holds the actual value; NoticeText below works
        /// the same way.
        /// </summary>
        public bool CanUploadImage
        {
            get
            {
                return this.ChatControl.CanUploadImage;
            }
            set
            {
                this.ChatControl.CanUploadImage = value;
            }
        }

        /// <summary>
        /// 公告文字
        /// </summary>
        public string NoticeText
        {
            get
            {
                return this.ChatControl.NoticeText;
            }
            set
            {
                this.ChatControl.NoticeText = value;
            }
        }

        public List<OnlineUserEntity> OnlineUserList
        {
            get
            {
                return this.OnlineUserControl.OnlineUserList;
            }
        }

        public List<OnlineUserEntity> BlackUserList
        {
            get
            {
                return this.OnlineUserControl.BlackUserList;
            }
        }

        public bool IsLockScreen
        {
            get;
            set;
        }

        #region "菜单Item点击事件"

        public event KickUserMenuActionHandler KickUserMenuClick = null;
        public event InviteUserMenuActionHandler InviteUserMenuClick = null;
        public event BanndUserChatMenuActionHandler BanndUserChatMenuClick = null;
        public event EndSpeakingMenuActionHandler EndSpeakingMenuClick = null;
        /// <summary>
        /// The mic and camera events carry true to turn the device on and false to turn it off, and
        /// OperateSpeakerSoundMenuClick carries true for sound only and false for full video.
        /// </summary>
        public event OperateMicMenuActionHandler OperateMicMenuClick = null;
        public event OperateCameraMenuActionHandler OperateCameraMenuClick = null;
        public event OperateSpeakerSoundMenuActionHandler OperateSpeakerSoundMenuClick = null;

        #endregion

        #region 接下来的Event事件触发

        /// <summary>
        /// 全员禁言的操作
        /// </summary>
        public event OnAllBannedHandler OnAllBannded
        {
            // Each forwarding event hands subscriptions straight to a child control, so handlers
            // are stored and invoked there and this control never raises them itself; removal must
            // pass the same delegate.
            add { controlChat.OnAllBannded += value; }
            remove { controlChat.OnAllBannded -= value; }
        }
        /// <summary>
        /// 只听老师的操作
        /// </summary>
        public event OnOnlyTeacherHandler OnOnlyTeacher
        {
            add { controlChat.OnOnlyTeacher += value; }
            remove { controlChat.OnOnlyTeacher -= value; }
        }
        /// <summary>
        /// 发送聊天消息
        /// </summary>
        public event OnSendChatMessageHandler OnSendChatMessage
        {
            add { controlChat.OnSendChatMessage += value; }
            remove { controlChat.OnSendChatMessage -= value; }
        }

        /// <summary>
        /// 同意学生举手
        /// </summary>
        public event StudentHandUpAgreeHandler OnHandUpAgreeClick
        {
            add { controlSpeaking.OnHandUpAgreeClick += value; }
            remove { controlSpeaking.OnHandUpAgreeClick -= value; }
        }

        /// <summary>
        /// 上下麦时，会去判断流是否中断，要求sdk提供判断流中断的方法，在该事件中进行处理并回传结果
        /// </summary>
        public event IsStreamBreakHandler IsStreamBreak
        {
            add { controlSpeaking.IsStreamBreak += value; }
            remove { controlSpeaking.IsStreamBreak -= value; }
        }
        /// <summary>
        /// 点击公告设置按钮
        /// </summary>
        public event OnNoticeTextEditClickHandler OnNoticeTextEditClick
        {
            add { this.ChatControl.OnNoticeTextEditClick += value; }
            remove { this.ChatControl.OnNoticeTextEditClick -= value; }
        }
        /// <summary>
        /// 点击公告删除按钮
        /// </summary>
        public event OnNoticeTextRemoveClickHandler OnNoticeTextRemoveClick
        {
            add { this.ChatControl.OnNoticeTextRemoveClick += value; }
            remove { this.ChatControl.OnNoticeTextRemoveClick -= value; }
        }

        /// <summary>
        /// 解除拉黑用户
        /// </summary>
        public event OnRemoveBlackUserClickHandler OnRemoveBlackUserClick
        {
            add { OnlineUserControl.OnRemoveBlackUserClick += value; }
            remove { OnlineUserControl.OnRemoveBlackUserClick -= value; }
        }

        /// <summary>
        /// 点击打开本地文件
        /// </summary>
        public event OnOpenLocalFileHandler OnOpenLocalFile
        {
            add { this.ChatControl.OnOpenLocalFile += value; }
            remove { this.ChatControl.OnOpenLocalFile -= value; }
        }

        /// <summary>
        /// 点击聊天失败时重新发送
        /// </summary>
        public event OnMsgItemResendClickHandler OnMsgItemResendClick
        {
            add { this.ChatControl.OnMsgItemResendClick += value; }
            remove { this.ChatControl.OnMsgItemResendClick -= value; }
        }

        /// <summary>
        /// 聊天图片上传完成
        /// </summary>
        public event OnChatImageUploadCompletedHandler OnChatImageUploadCompleted;

        /// <summary>
        /// 用户列表搜索
        /// </summary>
        public event OnOnlineUserSearchHandler OnOnlineUserSearch
        {
            add { controlOnlineUser.OnOnlineUserSearch += value; }
            remove { controlOnlineUser.OnOnlineUserSearch -= value; }
        }

        #endregion

        /// <summary>
        /// One menu instance is reused for every right-click; its DataContext holds the user that
        /// the next menu button acts on, and it is cleared whenever a new right-click starts.
        /// </summary>
        private ChatMenuPopupWindow popupMenu;
        
        /// <summary>
        /// At most one image preview is kept at a time; the field is cleared when that window
        /// closes.
        /// </summary>
        private PreviewImgWindow previewImgWindow;

        private ILog logger = LogManager.GetLogger("ChatAreaTabControl");

        /// <summary>
        /// The menu's button handlers are attached right after the popup is built in code, while
        /// the speaking area's buttons are attached later in its Loaded handler.
        /// </summary>
        public ChatAreaTabControl()
        {
            InitializeComponent();

            popupMenu = new ChatMenuPopupWindow();
            popupMenu.btnKick.Click += BtnKick_Click;
            popupMenu.btnInvite.Click += BtnInvite_Click;
            popupMenu.btnBanndChat.Click += BtnBanndChat_Click;
            popupMenu.btnCancelBanndChat.Click += BtnCancelBanndChat_Click;
            popupMenu.btnEndSpeaking.Click += BtnEndSpeaking_Click;
            popupMenu.btnOpenCamera.Click += BtnOpenCamera_Click;
            popupMenu.btnCloseCamera.Click += BtnCloseCamera_Click;
            popupMenu.btnChatPrivate.Click += BtnChatPrivate_Click;

            // Both the user list and the chat list route right-clicks to the same handler, which
            // decides from the sender type whether to open the menu and where to place it.
            this.controlOnlineUser.OnUserItemMouseRightButtonClick += Control_OnUserItemMouseRightButtonClick;
            this.controlChat.OnUserItemMouseRightButtonClick += Control_OnUserItemMouseRightButtonClick;
            this.controlChat.OnChatImageMsgClick += ControlChat_OnChatImageMsgClick;
            this.SpeakingControl.Loaded += SpeakingControl_Loaded;
        }

        /// <summary>
        /// Several state buttons share handlers with the menu items: clicking the camera-open state
        /// closes the camera and clicking the mic-closed state opens the mic, so each state button
        /// toggles the current speaker's device.
        /// </summary>
        private void SpeakingControl_Loaded(object sender, RoutedEventArgs e)
        {
            SpeakingControl.btnSpeakerEndSpeak.Click += BtnSpeakerEndSpeak_Click;
            SpeakingControl.btnSpeakerOpenCamera.Click += BtnSpeakerOpenCamera_Click;
            SpeakingControl.btnSpeakerCloseCamera.Click += BtnSpeakerCloseCamera_Click;
            SpeakingControl.btnCameraOpenState.Click += BtnSpeakerCloseCamera_Click;
            SpeakingControl.btnCameraCloseState.Click += BtnSpeakerOpenCamera_Click;
            SpeakingControl.btnSpeakerOpenMic.Click += BtnSpeakerOpenMic_Click;
            SpeakingControl.btnMicCloseState.Click += BtnSpeakerOpenMic_Click;
            SpeakingControl.btnSpeakerCloseMic.Click += BtnSpeakerCloseMic_Click;
            SpeakingControl.btnMicOpenState.Click += BtnSpeakerCloseMic_Click;
            SpeakingControl.btnSpeakerOpenVideo.Click += BtnSpeakerOpenVideo_Click;
            SpeakingControl.btnSpeakerOnlySound.Click += BtnSpeakerOnlySound_Click;
        }

        /// <summary>
        /// Checking the chat tab counts as reading it, so the unread badge is cleared before the
        /// panel is shown.
        /// </summary>
        private void RbChat_Checked(object sender, RoutedEventArgs e)
        {
            NewMsgCount = 0;
            ShowTabPanel(controlChat);
        }

        private void RbOnlineUser_Checked(object sender, RoutedEventArgs e)
        {
            ShowTabPanel(controlOnlineUser);
        }

        /// <summary>
        /// 只显示选中Tab对应的面板
        /// </summary>
        private void ShowTabPanel(UIElement panel)
        {
            //rbChat在XAML中默认选中，此时面板还未创建，初始显示由XAML决定
            if (controlOnlineUser == null)
            {
                return;
            }
            // Hidden, not Collapsed, keeps each inactive panel in the layout, so switching tabs
            // does not change the area's size.
            controlSpeaking.Visibility = panel == controlSpeaking ? Visibility.Visible : Visibility.Hidden;
            controlChat.Visibility = panel == controlChat ? Visibility.Visible : Visibility.Hidden;
            controlOnlineUser.Visibility = panel == controlOnlineUser ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Only reports the tab index to ChangeTab subscribers; showing the right panel happens
        /// separately in the Checked handlers.
        /// </summary>
        private void rbChat_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ChangeTab != null)
            {
                ChangeTab(1);
            }
        }

        private void rbSpeaking_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ChangeTab != null)
            {
                ChangeTab(0);
            }
        }

        private void rbOnlineUser_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ChangeTab != null)
            {
                ChangeTab(3);
            }
        }

        /// <summary>
        /// Checking the speaking tab clears the hand-up badge in the same way that checking the
        /// chat tab clears the unread badge.
        /// </summary>
        private void RbSpeaking_Checked(object sender, RoutedEventArgs e)
        {
            NewSpeakerCount = 0;
            ShowTabPanel(controlSpeaking);
        }

        /// <summary>
        /// Filters right-clicks before opening the shared menu. Senders other than the three item
        /// controls are ignored, and a student or inspector gets no menu on another student or
        /// inspector. No menu opens for the local user either, checked by MeUserCode and, for chat
        /// items, also by the item's IsMe flag.
        /// </summary>
        private void Control_OnUserItemMouseRightButtonClick(object sender, MouseButtonEventArgs e, OnlineUserEntity userEntity)
        {
            if (!(sender is ChatMsgListItemControl)
                && !(sender is OnlineUserItemControl)
                && !(sender is ImageMsgItemControl))
            {
                return;
            }
            if (UserRole == UserRole.Student || UserRole == UserRole.Inspector)
            {
                if (userEntity.userRole == Const.USER_ROLE_STUDENT || userEntity.userRole == Const.USER_ROLE_INSPECTOR)
                {
                    return;
                }
            }
            if (this.MeUserCode == userEntity.userCode)
            {
                return;
            }
            UIElement popupPlaceTarge = null;
            //弹出菜单
            popupMenu.IsOpen = false;
            // The menu is closed and its DataContext cleared first, so a click rejected below
            // leaves no stale user for the menu buttons to act on.
            popupMenu.DataContext = null;
            if (sender is ChatMsgListItemControl)
            {
                var msgItem = sender as ChatMsgListItemControl;
                if (msgItem.ChatMsgItem != null && msgItem.ChatMsgItem.IsMe)
                {
                    return;
                }
                popupPlaceTarge = msgItem;
            }
            else if (sender is OnlineUserItemControl)
            {
                var userItem = sender as OnlineUserItemControl;
                if (this.MeUserCode == userItem.UserEntity.userCode)
                {
                    return;
                }
                popupPlaceTarge = userItem;
            }
            // The menu opens at the click point: PlacementMode.Relative with offsets taken from
            // the mouse position inside the clicked item, e.g. a click at (40, 12) inside the item
            // gives offsets 40 and 12.
            popupMenu.DataContext = userEntity;
            popupMenu.PlacementTarget = popupPlaceTarge;
            popupMenu.Placement = PlacementMode.Relative;
            Point p = e.GetPosition(popupPlaceTarge);
            popupMenu.HorizontalOffset = p.X;
            popupMenu.VerticalOffset = p.Y;
            popupMenu.IsOpen = true;
        }

        private void ControlChat_OnChatImageMsgClick(object sender, MouseButtonEventArgs e, string imageurl)
        {
            // Any earlier preview is closed before a new one is made; ShowDialog blocks here until
            // the new window closes, and errors while building or showing it are only logged.
            try
            {
                if (previewImgWindow != null)
                {
                    previewImgWindow.Close();
                }
                previewImgWindow = new PreviewImgWindow(imageurl);
                previewImgWindow.Owner = Window.GetWindow(this);
                // Clearing the field on close stops a later click from calling Close on a window
                // that is already gone.
                previewImgWindow.Closed += (object ss, EventArgs args) =>
                {
                    previewImgWindow = null;
                };
                previewImgWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                logger.Error("ControlChat_OnChatImageMsgClick Error:" + ex.Message, ex);
            }
        }

        #region 

        /// <summary>
        /// Sets the private-chat target and switches to the chat tab; checking rbChat fires
        /// RbChat_Checked, which clears the unread badge and shows the chat panel.
        /// </summary>
        private void BtnChatPrivate_Click(object sender, RoutedEventArgs e)
        {
            //点击了与TA私聊
            if (popupMenu != null
                && popupMenu.DataContext != null)
            {
                if (popupMenu.DataContext is OnlineUserEntity)
                {
                    popupMenu.IsOpen = false;
                    OnlineUserEntity user = popupMenu.DataContext as OnlineUserEntity;
                    //将选择的用户加入到输入框中作为默认私聊对象
                    this.ChatControl.PrivateChatUser = user;

                    //切换到聊天区域
                    if (this.rbChat.IsChecked.HasValue)
                    {
                        this.rbChat.IsChecked = true;
                    }
                }
            }
        }

        /// <summary>
        /// The menu button handlers share one pattern: they act only when the menu holds an
        /// OnlineUserEntity, close the menu first and then raise the matching event, with true or
        /// false telling which way the action goes.
        /// </summary>
        private void BtnCloseCamera_Click(object sender, RoutedEventArgs e)
        {
            //点击了关闭摄像头
            if (popupMenu != null
                && popupMenu.DataContext != null)
            {
                if (popupMenu.DataContext is OnlineUserEntity)
                {
                    popupMenu.IsOpen = false;
                    OnlineUserEntity user = popupMenu.DataContext as OnlineUserEntity;
                    if (OperateCameraMenuClick != null)
                    {
                        OperateCameraMenuClick(user, false);
                    }
                }
            }
        }

        private void BtnOpenCamera_Click(object sender, RoutedEventArgs e)
        {
            //点击了打开摄像头
            if (popupMenu != null
                && popupMenu.DataContext != null)
            {
                if (popupMenu.DataContext is OnlineUserEntity)
                {
                    popupMenu.IsOpen = false;
                    OnlineUserEntity user = popupMenu.DataContext as OnlineUserEntity;
                    if (OperateCameraMenuClick != null)
                    {
                        OperateCameraMenuClick(user, true);
                    }
                }
            }
        }

        private void BtnCloseMic_Click(object sender, RoutedEventArgs e)
        {
            //点击了关闭麦克风
            if (popupMenu != null
                && popupMenu.DataContext != null)
            {
                if (popupMenu.DataContext is OnlineUserEntity)
                {
                    popupMenu.IsOpen = false;
                    OnlineUserEntity user = popupMenu.DataContext as OnlineUserEntity;
                    if (OperateMicMenuClick != null)
                    {
                        OperateMicMenuClick(user, false);
                    }
                }
            }
        }

        private void BtnOpenMic_Click(object sender, RoutedEventArgs e)
        {
            //点击了打开麦克风
            if (popupMenu != null
                && popupMenu.DataContext != null)
            {
                if (popupMenu.DataContext is OnlineUserEntity)
                {
                    popupMenu.IsOpen = false;
                    OnlineUserEntity user = popupMenu.DataContext as OnlineUserEntity;
                    if (OperateMicMenuClick != null)
                    {
                        OperateMicMenuClick(user, true);
                    }
                }
            }
        }

        private void BtnEndSpeaking_Click(object sender, RoutedEventArgs e)
        {
            //点击了结束发言
            if (popupMenu != null
                && popupMenu.DataContext != null)
            {
                if (popupMenu.DataContext is OnlineUserEntity)
                {
                    popupMenu.IsOpen = false;
                    OnlineUserEntity user = popupMenu.DataContext as OnlineUserEntity;
                    if (EndSpeakingMenuClick != null)
                    {
                        EndSpeakingMenuClick(user);
                    }
                }
            }
        }

        private void BtnCancelBanndChat_Click(object sender, RoutedEventArgs e)
        {
            //点击了解除禁言
            if (popupMenu != null
                && popupMenu.DataContext != null)
            {
                if (popupMenu.DataContext is OnlineUserEntity)
                {
                    popupMenu.IsOpen = false;
                    OnlineUserEntity user = popupMenu.DataContext as OnlineUserEntity;
                    if (BanndUserChatMenuClick != null)
                    {
                        BanndUserChatMenuClick(user, false);
                    }
                }
            }
        }

        private void BtnBanndChat_Click(object sender, RoutedEventArgs e)
        {
            //点击了禁言
            if (popupMenu != null
                && popupMenu.DataContext != null)
            {
                if (popupMenu.DataContext is OnlineUserEntity)
                {
                    popupMenu.IsOpen = false;
                    OnlineUserEntity user = popupMenu.DataContext as OnlineUserEntity;
                    if (BanndUserChatMenuClick != null)
                    {
                        BanndUserChatMenuClick(user, true);
                    }
                }
            }
        }

        private void BtnInvite_Click(object sender, RoutedEventArgs e)
        {
            //点击了邀请
            if (popupMenu != null
                && popupMenu.DataContext != null)
            {
                if (popupMenu.DataContext is OnlineUserEntity)
                {
                    popupMenu.IsOpen = false;
                    OnlineUserEntity user = popupMenu.DataContext as OnlineUserEntity;
                    if (InviteUserMenuClick != null)
                    {
                        InviteUserMenuClick(user);
                    }
                }
            }
        }

        private void BtnKickTimeLimit_Click(object sender, RoutedEventArgs e)
        {
            if (popupMenu != null 
                && popupMenu.DataContext != null)
            {
                if (popupMenu.DataContext is OnlineUserEntity)
                {
                    TimeSetWindow timeSetWindow = new TimeSetWindow();
                    if (timeSetWindow.ShowDialog() == true)
                    {
                        int time = timeSetWindow.time;
                        popupMenu.IsOpen = false;
                        OnlineUserEntity user = popupMenu.DataContext as OnlineUserEntity;
                        if (KickUserMenuClick != null)
                        {
                            KickUserMenuClick(user, time);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The plain kick button passes -1 as the time argument of KickUserMenuClick.
        /// </summary>
        private void BtnKick_Click(object sender, RoutedEventArgs e)
        {
            //点击了踢出
            if (popupMenu != null 
                && popupMenu.DataContext != null)
            {
                if (popupMenu.DataContext is OnlineUserEntity)
                {
                    popupMenu.IsOpen = false;
                    OnlineUserEntity user = popupMenu.DataContext as OnlineUserEntity;
                    if(KickUserMenuClick != null)
                    {
                        KickUserMenuClick(user, -1);
                    }
                }
            }
        }

        #endregion

        #region "发言区域控制控件事件"

        /// <summary>
        /// The speaking-area handlers act on SpeakingControl.CurrentSpeakingUser and do nothing
        /// when no one is speaking. They close that control's own popup menu, raise the shared
        /// device event and then lock the listed buttons for about three seconds through
        /// LimitButtonClick.
        /// </summary>
        private void BtnSpeakerCloseMic_Click(object sender, RoutedEventArgs e)
        {
            if (SpeakingControl.CurrentSpeakingUser != null)
            {
                SpeakingControl.popupMenu.IsOpen = false;
                if (OperateMicMenuClick != null)
                {
                    OperateMicMenuClick(SpeakingControl.CurrentSpeakingUser, false);
                }
                LimitButtonClick(new FrameworkElement[] { SpeakingControl.btnMicOpenState, SpeakingControl.btnMicCloseState });
            }
        }

        private void BtnSpeakerOpenMic_Click(object sender, RoutedEventArgs e)
        {
            if (SpeakingControl.CurrentSpeakingUser != null)
            {
                SpeakingControl.popupMenu.IsOpen = false;
                if (OperateMicMenuClick != null)
                {
                    OperateMicMenuClick(SpeakingControl.CurrentSpeakingUser, true);
                }
                LimitButtonClick(new FrameworkElement[] { SpeakingControl.btnMicOpenState, SpeakingControl.btnMicCloseState });
            }
        }

        private void BtnSpeakerCloseCamera_Click(object sender, RoutedEventArgs e)
        {
            if (SpeakingControl.CurrentSpeakingUser != null)
            {
                SpeakingControl.popupMenu.IsOpen = false;
                if (OperateCameraMenuClick != null)
                {
                    OperateCameraMenuClick(SpeakingControl.CurrentSpeakingUser, false);
                }
                LimitButtonClick(new FrameworkElement[] { SpeakingControl.btnSpeakerOpenCamera, SpeakingControl.btnCameraCloseState });
            }
        }

        private void BtnSpeakerOpenCamera_Click(object sender, RoutedEventArgs e)
        {
            if (SpeakingControl.CurrentSpeakingUser != null)
            {
                SpeakingControl.popupMenu.IsOpen = false;
                if (OperateCameraMenuClick != null)
                {
                    OperateCameraMenuClick(SpeakingControl.CurrentSpeakingUser, true);
                }
                // Opening the camera locks all four camera buttons, menu items and state buttons
                // alike, until LimitButtonClick enables them again.
                LimitButtonClick(new FrameworkElement[] { 
                    SpeakingControl.btnSpeakerOpenCamera, 
                    SpeakingControl.btnSpeakerCloseCamera,
                    SpeakingControl.btnCameraOpenState,
                    SpeakingControl.btnCameraCloseState
                });
            }
        }

        /// <summary>
        /// Ending a speaker only raises the event; no buttons are locked afterwards.
        /// </summary>
        private void BtnSpeakerEndSpeak_Click(object sender, RoutedEventArgs e)
        {
            //点击了结束发言
            if (SpeakingControl.CurrentSpeakingUser != null)
            {
                SpeakingControl.popupMenu.IsOpen = false;
                if (EndSpeakingMenuClick != null)
                {
                    EndSpeakingMenuClick(SpeakingControl.CurrentSpeakingUser);
                }
            }
        }

        /// <summary>
        /// Video and sound-only share one event, told apart by the flag: false here asks for full
        /// video.
        /// </summary>
        private void BtnSpeakerOpenVideo_Click(object sender, RoutedEventArgs e)
        {
            if (SpeakingControl.CurrentSpeakingUser != null)
            {
                SpeakingControl.popupMenu.IsOpen = false;
                OperateSpeakerSoundMenuClick?.Invoke(SpeakingControl.CurrentSpeakingUser, false);
            }
        }

        private void BtnSpeakerOnlySound_Click(object sender, RoutedEventArgs e)
        {
            if (SpeakingControl.CurrentSpeakingUser != null)
            {
                SpeakingControl.popupMenu.IsOpen = false;
                OperateSpeakerSoundMenuClick?.Invoke(SpeakingControl.CurrentSpeakingUser, true);
            }
        }

        #endregion

        //追加聊天记录
        public void AddChatMsg(ChatMsgListItemEntity item)
        {
            this.ChatControl.AddChatMsg(item);
            // IsChecked is a nullable bool, so != true also treats an indeterminate tab as not
            // checked and bumps the badge.
            if (this.rbChat.IsChecked != true)
            {
                this.NewMsgCount++;
            }
        }

        //移除聊天记录
        public void RemoveChatMsg(ChatMsgListItemEntity item)
        {
            this.ChatControl.RemoveChatMsg(item);
        }

        //追加聊天记录
        public void AddChatMsg(List<ChatMsgListItemEntity> items)
        {
            // A null batch is ignored before it reaches the chat control; otherwise the badge
            // grows by the full count, e.g. three messages arriving while another tab is open
            // raise NewMsgCount by 3.
            if (items == null)
            {
                return;
            }
            this.ChatControl.AddChatMsg(items);
            if (this.rbChat.IsChecked != true)
            {
                this.NewMsgCount += items.Count;
            }
        }

        public void SetAllBanndChecked(bool isChecked)
        {
            this.ChatControl.SetAllBanndChecked(isChecked);
        }

        public void SetOnlyTeacherChecked(bool isChecked)
        {
            this.ChatControl.SetOnlyTeacherChecked(isChecked);
        }

        public void ClearChatInput()
        {
            this.ChatControl.ClearChatInput();
        }

        public void ClearChatMsgList()
        {
            this.ChatControl.ClearChatMsgList();
            // The badge is reset together with the list, since no unread messages remain.
            this.NewMsgCount = 0;
        }

        public void SetChatBanned(bool isBanned)
        {
            this.controlChat.SetChatBanned(isBanned);
        }

        public bool GetChatBanned()
        {
            return this.controlChat.GetChatBanned();
        }

        //重新刷新聊天消息记录的时间
        public void RefreshAllMessageTime()
        {
            this.controlChat.RefreshAllMessageTime();
        }

        /// <summary>
        /// 更新图片上传状态
        /// </summary>
        /// <param name="state"></param>
        public void SetUploadImageState(UploadImageState state)
        {
            this.ChatControl.SetUploadImageState(state);
        }

        /// <summary>
        /// 更新图片上传状态
        /// </summary>
        /// <param name="state"></param>
        public void SetUploadImageState4Qr(UploadImageState state)
        {
            this.ChatControl.SetUploadImageState4Qr(state);
        }

        //获取当前私聊对象
        public OnlineUserEntity GetPrivateChatUser()
        {
            return this.ChatControl.PrivateChatUser;
        }

        /// <summary>
        /// Uploads the image on a worker task so the UI thread is not blocked. IsLoading and the
        /// completion event go through the control's dispatcher, while RemoteImageHref and
        /// imgcontent.path are set on the worker before the success callback is queued.
        /// </summary>
        public void StartUploadChatImage(string serverUrl,
            string appKey, string partnerId,
            ChatMsgListItemEntity chatEntity, 
            ImageContent imgcontent, 
            OnlineUserEntity chatToUser, string joinCode)
        {
            Task.Run(() =>
            {
                logger.Info("上传聊天图片开始");
                string localImagePath = chatEntity.LocalImagePath;

                this.Dispatcher.BeginInvokeLogged(new Action(() =>
                {
                    chatEntity.IsLoading = true;
                }), null);

                //上传图片
                UploadFileEntity uploadEntity = Help.Upload.HttpUploadDown.UploadImageFile(serverUrl, appKey,
                    partnerId, localImagePath, joinCode);
                // Only a non-null response with code 1 counts as success; anything else, including
                // a null result, takes the failure branch and reports false with a null URL.
                if (uploadEntity != null
                    && uploadEntity.code == 1)
                {
                    logger.Info("上传聊天图片成功--" + uploadEntity.data);
                    // The remote URL is the server URL, Const.DOWNLOAD_FILE and the returned data
                    // joined by plain concatenation, so each piece has to carry its own
                    // separators.
                    string imgPath = serverUrl + Const.DOWNLOAD_FILE + uploadEntity.data;
                    chatEntity.RemoteImageHref = imgPath;
                    imgcontent.path = imgPath;

                    // IsLoading is cleared on both branches before the event fires, so subscribers
                    // see the item as finished either way.
                    this.Dispatcher.BeginInvokeLogged(new Action(() =>
                    {
                        chatEntity.IsLoading = false;
                        if (OnChatImageUploadCompleted != null)
                        {
                            OnChatImageUploadCompleted(true, imgPath, chatEntity, imgcontent, chatToUser);
                        }
                    }), null);
                }
                else
                {
                    logger.Info("上传聊天图片失败");
                    this.Dispatcher.BeginInvokeLogged(new Action(() =>
                    {
                        chatEntity.IsLoading = false;
                        if (OnChatImageUploadCompleted != null)
                        {
                            OnChatImageUploadCompleted(false, null, chatEntity, imgcontent, chatToUser);
                        }
                    }), null);
                }

                logger.Info("上传聊天图片结束");
            });

        }

        public void IsAllChatBannd(bool isAllChatBannd, OnlineUserEntity userEntity = null)
        {
            // The ban state goes to both the user list and the chat view; a null userEntity is
            // passed through as is to both.
            this.OnlineUserControl.IsAllChatBannd(isAllChatBannd, userEntity);
            this.ChatControl.IsAllChatBannd(isAllChatBannd, userEntity);
        }

        public void SetOnlineUserCount(int count)
        {
            // Negative counts are clamped, so SetOnlineUserCount(-2) leaves UserCount at 0.
            if (count < 0)
            {
                count = 0;
            }
            UserCount = count;
        }

        public void InitOnlineUser(List<OnlineUserEntity> onlineUsers, string meUserCode = null)
        {
            OnlineUserControl.InitOnlineUser(onlineUsers, meUserCode);
            if (onlineUsers != null)
            {
                // Only users flagged isOnline are counted, so a list of five where two are offline
                // gives UserCount 3; a null list resets it to 0.
                UserCount = onlineUsers.Where(q => q.isOnline == true).Count();
            }
            else
            {
                UserCount = 0;
            }
        }

        public void InitBlackUser(List<OnlineUserEntity> blackUsers)
        {
            OnlineUserControl.InitBlackUser(blackUsers);
        }

        /// <summary>
        /// 添加在线人员
        /// </summary>
        /// <param name="user"></param>
        /// <param name="meUserCode"></param>
        public void AddOnlineUser(OnlineUserEntity user, string meUserCode)
        {
            // The child control reports whether the user was actually added, and the count rises
            // by one only when that result is true.
            bool isAdded = OnlineUserControl.AddOnlineUser(user, meUserCode);

            //如果聊天区已有对应的假人，需要替换成真实用户
            if (!user.isTemp)
            {
                ChatControl.ReplaceTempOnlineUser(user);
            }
            
            // When the child's list is null, the count is reset to 0 instead of being adjusted.
            if (OnlineUserControl.OnlineUserList != null)
            {
                if (isAdded == true)
                {
                    UserCount += 1;
                }
            }
            else
            {
                UserCount = 0;
            }
        }

        public void RemoveOnlineUser(string userCode)
        {
            // Mirrors AddOnlineUser: the count drops by one only when the child reports a removal,
            // and never below 0, e.g. UserCount 1 goes to 0 and stays 0 after a further successful
            // removal.
            var isRemoved = OnlineUserControl.RemoveOnlineUser(userCode);
            if (OnlineUserControl.OnlineUserList != null)
            {
                if (isRemoved == true)
                {
                    int count = UserCount;
                    count--;
                    if (count < 0)
                    {
                        count = 0;
                    }
                    UserCount = count;
                }
            }
            else
            {
                UserCount = 0;
            }
            //如果是举手的用户先退出，需要从举手列表中将用户移除
            RemoveHandUpUser(userCode);
        }

        public void AddBlackUser(OnlineUserEntity user)
        {
            OnlineUserControl.AddBlackUser(user);
            //如果是举手的用户先退出，需要从举手列表中将用户移除
            RemoveHandUpUser(user.userCode);
        }

        public void RemoveBlackUser(string userCode)
        {
            OnlineUserControl.RemoveBlackUser(userCode);
        }

        public void SetUserSpeaking(string userCode, bool isSpeaking)
        {
            OnlineUserControl.SetUserSpeaking(userCode, isSpeaking);
        }

        public OnlineUserEntity FindOnlineUserByCode(string userCode)
        {
            // Takes the static OnlineUserListLocker, which every instance of this control shares,
            // around the lookup; FindMainTeacher takes the same lock, while the other list methods
            // here do not.
            lock (ChatAreaTabControl.OnlineUserListLocker)
            {
                return OnlineUserControl.FindOnlineUserByCode(userCode);
            }
        }

        public OnlineUserEntity FindBlackUserByCode(string userCode)
        {
            return OnlineUserControl.FindBlackUserByCode(userCode);
        }

        public void RefreshOnlineUserListUI()
        {
            OnlineUserControl.RefreshOnlineUserListUI();
        }

        public OnlineUserEntity FindMainTeacher()
        {
            lock (ChatAreaTabControl.OnlineUserListLocker)
            {
                return OnlineUserControl.FindMainTeacher();
            }
        }

        #region 举手列表操作

        public void InitHandUpUserList(List<OnlineUserEntity> lstUser)
        {
            SpeakingControl.InitHandUpUserList(lstUser);
        }

        public void AddHandUpUser(OnlineUserEntity user)
        {
            // The badge grows by one per added hand-up while the speaking tab is not checked; the
            // total that the child returns is only logged.
            var count = SpeakingControl.AddHandUpUser(user);
            logger.Info(string.Format("增加举手：userCode={0}, userName={1}, totalCount={2}",
                user.userCode, user.userName, count));
            //未选中学员发言Tab时，累加提示个数
            if (this.rbSpeaking.IsChecked != true)
            {
                this.NewSpeakerCount = NewSpeakerCount + 1;
            }
        }

        public void RemoveHandUpUser(string userCode)
        {
            // Unlike AddHandUpUser, removal sets the badge to the remaining total: with three
            // raised hands and the speaking tab not checked, one removal leaves NewSpeakerCount at
            // 2.
            var count = SpeakingControl.RemoveHandUpUser(userCode);
            logger.Info("举手列表：移除后数量=" + count);

            if (this.rbSpeaking.IsChecked != true)
            {
                this.NewSpeakerCount = count;
            }
        }

        public OnlineUserEntity FindHandUpUserByCode(string userCode)
        {
            return SpeakingControl.FindHandUpUserByCode(userCode);
        }

        public void ClearHandUpList()
        {
            SpeakingControl.ClearHandUpList();
            // Clearing the list resets the badge only while the speaking tab is not checked; when
            // it is checked, RbSpeaking_Checked has already reset it.
            if (this.rbSpeaking.IsChecked != true)
            {
                this.NewSpeakerCount = 0;
            }
        }

        public void OnSpeakingConnected(OnlineUserEntity user)
        {
            SpeakingControl.OnSpeakingConnected(user);
            // Connecting a speaker replaces any hand-up count in the badge with 1 while the
            // speaking tab is not checked.
            if (this.rbSpeaking.IsChecked != true)
            {
                this.NewSpeakerCount = 0;//第一次，这个的作用未知，防止没有清零
                this.NewSpeakerCount = 1;//第二次计数，添加老师上台的tip
            }
        }

        public void OnSpeakingEnd()
        {
            SpeakingControl.OnSpeakingEnd();
            // Ending the speaker clears the badge whichever tab is checked.
            this.NewSpeakerCount = 0;
        }

        #endregion

        /// <summary>
        /// 限制一些控件的点击，防止操作过快造成的问题
        /// 一些接口文档里要求的
        /// 上下麦、关闭摄像头、关闭音频、结束连麦
        /// </summary>
        /// <param name="elements"></param>
        private void LimitButtonClick(params FrameworkElement[] elements)
        {
            // Disables the given elements at once, then a worker task sleeps 3000 ms and queues
            // the re-enable onto the application dispatcher, since WPF elements must be changed on
            // their UI thread.
            foreach(var ele in elements)
            {
                ele.IsEnabled = false;
            }
            Task.Run(() => 
            {
                Thread.Sleep(3000);
                Application.Current.Dispatcher.BeginInvokeLogged(new Action(() =>
                {
                    // The closure holds the same array, so exactly the elements that were disabled
                    // are enabled again.
                    foreach (var ele in elements)
                    {
                        ele.IsEnabled = true;
                    }
                }));
            });
        }
    }
}
