/*
 * A WPF toolbar control for the meeting window that exposes its buttons, its display values and
 * its state flags to a host window without the host touching the inner controls. Dependency
 * properties carry the title, the host user, the user count and the flags. Change callbacks on the
 * flags show or collapse the start, leave, exit-document and grid-switch buttons. The public
 * events pass handler subscriptions straight to the inner buttons, and the grid-count choice comes
 * back through its own delegate. The Loaded handler applies the role and the configured grid
 * count, and the network check methods forward to an embedded status control.
 */
using jaltatro.CommonControl.NetStatus;
using jaltatro.Help;
using log4net;
using System;
using System.Windows;
using System.Windows.Controls;

namespace SelroTia.CommonControl
{
    /// <summary>
    /// MenuUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class MenuUserControl : UserControl
    {
        /// <summary>
        /// Named logger shared by every instance; the Loaded handler and the network-check methods
        /// log their caught exceptions through it instead of letting them propagate to the host.
        /// </summary>
        ILog logger = LogManager.GetLogger("MenuUserControl");
        #region 依赖属性

        /// <summary>
        /// 会议标题
        /// </summary>
        public static readonly DependencyProperty MeetingTitleProperty =
            DependencyProperty.Register("MeetingTitle", typeof(string), typeof(MenuUserControl), new PropertyMetadata(""));
        /// <summary>
        /// Defaults to an empty string, so bindings show nothing rather than null until the host
        /// assigns a title.
        /// </summary>
        public string MeetingTitle
        {
            get { return (string)GetValue(MeetingTitleProperty); }
            set { SetValue(MeetingTitleProperty, value); }
        }

        /// <summary>
        /// 会议主持人
        /// </summary>
        public static readonly DependencyProperty MeetingUserProperty =
            DependencyProperty.Register("MeetingUser", typeof(string), typeof(MenuUserControl), new PropertyMetadata(""));
        public string MeetingUser
        {
            get { return (string)GetValue(MeetingUserProperty); }
            set { SetValue(MeetingUserProperty, value); }
        }

        /// <summary>
        /// 会议标题宽度
        /// </summary>
        public static readonly DependencyProperty TitleWidthProperty =
            DependencyProperty.Register("TitleWidth", typeof(int), typeof(MenuUserControl), new PropertyMetadata(200));
        /// <summary>
        /// Integer width that defaults to 200 when the host does not set it.
        /// </summary>
        public int TitleWidth
        {
            get { return (int)GetValue(TitleWidthProperty); }
            set { SetValue(TitleWidthProperty, value); }
        }

        /// <summary>
        /// 会议人数
        /// </summary>
        public static readonly DependencyProperty MeetingUserCountProperty =
            DependencyProperty.Register("MeetingUserCount", typeof(int), typeof(MenuUserControl), new PropertyMetadata(0));
        /// <summary>
        /// Starts at 0; the control only stores this value and does no counting of its own.
        /// </summary>
        public int MeetingUserCount
        {
            get { return (int)GetValue(MeetingUserCountProperty); }
            set { SetValue(MeetingUserCountProperty, value); }
        }

        /// <summary>
        /// 是否显示会议 按科按钮
        /// </summary>
        public static readonly DependencyProperty HasMeetingButtonProperty
            = DependencyProperty.Register(nameof(HasMeetingButton), typeof(bool), typeof(MenuUserControl),
                new FrameworkPropertyMetadata(false, new PropertyChangedCallback(HasMeetingButtonChanged)));

        public bool HasMeetingButton
        {
            get { return (bool)GetValue(HasMeetingButtonProperty); }
            set { SetValue(HasMeetingButtonProperty, value); }
        }

        /// <summary>
        /// Each change first collapses both the start and leave buttons, then shows only the start
        /// button when the new value is true. Setting it to true while a meeting is running
        /// therefore also hides the leave button until IsStartMeeting changes again.
        /// </summary>
        private static void HasMeetingButtonChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            MenuUserControl MenuUserControl = sender as MenuUserControl;
            MenuUserControl.btnLeveaMeeting.Visibility = Visibility.Collapsed;
            MenuUserControl.btnStartMeeting.Visibility = Visibility.Collapsed;

            if ((bool)e.NewValue)
            {
                MenuUserControl.btnStartMeeting.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 是否显示退出查看课件按钮
        /// </summary>
        public static readonly DependencyProperty ShowExitViewDocButtonProperty
            = DependencyProperty.Register(nameof(ShowExitViewDocButton), typeof(bool), typeof(MenuUserControl),
                new FrameworkPropertyMetadata(false, new PropertyChangedCallback(ShowExitViewDocButtonChanged)));

        public bool ShowExitViewDocButton
        {
            get { return (bool)GetValue(ShowExitViewDocButtonProperty); }
            set { SetValue(ShowExitViewDocButtonProperty, value); }
        }

        /// <summary>
        /// Collapses the exit-document button, then makes it visible again only for a true value,
        /// so the button's visibility always follows the flag.
        /// </summary>
        private static void ShowExitViewDocButtonChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            MenuUserControl control = sender as MenuUserControl;
            control.btnExitShowDoc.Visibility = Visibility.Collapsed;

            if ((bool)e.NewValue)
            {
                control.btnExitShowDoc.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 是否选择
        /// </summary>
        public static readonly DependencyProperty IsHoldedProperty
            = DependencyProperty.Register(nameof(IsHolded), typeof(bool), typeof(MenuUserControl),
                new PropertyMetadata(false));

        /// <summary>
        /// Plain stored flag with no change callback; nothing in this class reads it.
        /// </summary>
        public bool IsHolded
        {
            get { return (bool)GetValue(IsHoldedProperty); }
            set { SetValue(IsHoldedProperty, value); }
        }

        /// <summary>
        /// 是否开始会议
        /// </summary>
        public static readonly DependencyProperty IsStartMeetingProperty
            = DependencyProperty.Register(nameof(IsStartMeeting), typeof(bool), typeof(MenuUserControl),
                new FrameworkPropertyMetadata(false, new PropertyChangedCallback(IsStartMeetingChanged)));

        public bool IsStartMeeting
        {
            get { return (bool)GetValue(IsStartMeetingProperty); }
            set { SetValue(IsStartMeetingProperty, value); }
        }

        /// <summary>
        /// WPF calls this only when the value actually changes. True swaps the start button for the
        /// leave button. False hides the leave button and restores the start button only if
        /// HasMeetingButton is true. For example, with HasMeetingButton false, leaving a meeting
        /// collapses both buttons.
        /// </summary>
        private static void IsStartMeetingChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            MenuUserControl control = sender as MenuUserControl;
            control.btnStartMeeting.Visibility = Visibility.Visible;

            if ((bool)e.NewValue)
            {
                control.btnStartMeeting.Visibility = Visibility.Collapsed;
                control.btnLeveaMeeting.Visibility = Visibility.Visible;
            }
            else
            {
                control.btnLeveaMeeting.Visibility = Visibility.Collapsed;
                control.btnStartMeeting.Visibility = control.HasMeetingButton ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 是否打开课件（打开时隐藏切换按钮）
        /// </summary>
        public static readonly DependencyProperty IsOpenCoursewareProperty
            = DependencyProperty.Register(nameof(IsOpenCourseware), typeof(bool), typeof(MenuUserControl),
                new FrameworkPropertyMetadata(false, new PropertyChangedCallback(IsOpenCoursewareChanged)));

        public bool IsOpenCourseware
        {
            get { return (bool)GetValue(IsOpenCoursewareProperty); }
            set { SetValue(IsOpenCoursewareProperty, value); }
        }

        /// <summary>
        /// The switch button is made visible first and then collapsed when the new value is true,
        /// so the grid switch is available only while no courseware is open.
        /// </summary>
        private static void IsOpenCoursewareChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            MenuUserControl MenuUserControl = sender as MenuUserControl;
            MenuUserControl.btnSwitch.Visibility = Visibility.Visible;

            if ((bool)e.NewValue)
            {
                MenuUserControl.btnSwitch.Visibility = Visibility.Collapsed;
            }
        }
        #endregion

        #region 自定义事件

        /// <summary>
        /// Like the other wrapper events below, this adds and removes handlers on the inner
        /// button's Click. The sender those handlers receive is therefore the button, not this
        /// control.
        /// </summary>
        public event RoutedEventHandler MinButtonClick
        {
            add { btnMin.Click += value; }
            remove { btnMin.Click -= value; }
        }

        public event RoutedEventHandler CloseButtonClick
        {
            add { btnClose.Click += value; }
            remove { btnClose.Click -= value; }
        }

        /// <summary>
        /// 打开搜索
        /// </summary>
        public event RoutedEventHandler OpenSearchClick
        {
            add { btnUserCount.Click += value; }
            remove { btnUserCount.Click -= value; }
        }

        /// <summary>
        /// 开始会议
        /// </summary>
        public event RoutedEventHandler StartMeetingClick
        {
            add { btnStartMeeting.Click += value; }
            remove { btnStartMeeting.Click -= value; }
        }

        /// <summary>
        /// 离开会议
        /// </summary>
        public event RoutedEventHandler LeaveMeetingClick
        {
            add { btnLeveaMeeting.Click += value; }
            remove { btnLeveaMeeting.Click -= value; }
        }

        /// <summary>
        /// 查看会议课件
        /// </summary>
        public event RoutedEventHandler ViewDocClick
        {
            add { btnDoc.Click += value; }
            remove { btnDoc.Click -= value; }
        }

        /// <summary>
        /// 打开会议成员
        /// </summary>
        public event RoutedEventHandler OpenMeetingUserClick
        {
            add { btnMeetingUser.Click += value; }
            remove { btnMeetingUser.Click -= value; }
        }

        /// <summary>
        /// 打开设置页面
        /// </summary>
        public event RoutedEventHandler OpenSettingClick
        {
            add { btnSetting.Click += value; }
            remove { btnSetting.Click -= value; }
        }

        /// <summary>
        /// 退出查看课件按钮
        /// </summary>
        public event RoutedEventHandler ExitViewDocClick
        {
            add { btnExitShowDoc.Click += value; }
            remove { btnExitShowDoc.Click -= value; }
        }

        /// <summary>
        /// 顶置按钮事件
        /// </summary>
        public event RoutedEventHandler NailButtonClick
        {
            add { btnNail.Click += value; }
            remove { btnNail.Click -= value; }
        }

        /// <summary>
        /// 取消顶置按钮事件
        /// </summary>
        public event RoutedEventHandler NailCancelButtonClick
        {
            add { btnNailCancel.Click += value; }
            remove { btnNailCancel.Click -= value; }
        }

        #region 3*3的表格数

        /// <summary>
        /// The argument is the grid count taken from the Tag of the radio button that was clicked,
        /// such as 3 for a 3x3 layout.
        /// </summary>
        public delegate void OnShowGridClickHandle(int grideCount);
        public event OnShowGridClickHandle OnShowGridClick;
        #endregion
        #endregion

        /// <summary>
        /// The subscription to Loaded defers the role and grid setup until the host has had a
        /// chance to set IsMeetingMaster.
        /// </summary>
        public MenuUserControl()
        {
            InitializeComponent();
            // Makes the control its own data context, so bindings with no explicit source resolve
            // against the dependency properties declared above.
            DataContext = this;

            Loaded += MenuUserControl_Loaded;
        }
        /// <summary>
        /// Read only in the Loaded handler, so it has to be assigned before the control loads;
        /// changing it later does not update the buttons.
        /// </summary>
        public bool IsMeetingMaster { get; set; } = true;

        #region 页面事件
        private void MenuUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Both roles hide the document button. Only the master role gets the grid switch
                // button and the 92 by 40 menu rectangle.
                if (IsMeetingMaster)
                {
                    btnDoc.Visibility = Visibility.Collapsed;
                    btnSwitch.Visibility = Visibility.Visible;

                    //展开更多菜单
                    menuRectangle.Rect = new Rect(0, 0, 92, 40);
                }
                else
                {
                    btnDoc.Visibility = Visibility.Collapsed;
                    btnSwitch.Visibility = Visibility.Collapsed;
                }

                // Each lookup passes the number it tests as its default, so a missing GridCount
                // setting selects the 3 grid. A stored value of "4" fails the first test and
                // passes the second. Any value other than 3, 4 or 5 leaves all three radio buttons
                // unchecked.
                if (ConfigHelper.GetAppSettings4String("GridCount","3") == "3")
                {
                    rbtnGrid3.IsChecked = true;
                }
                else if (ConfigHelper.GetAppSettings4String("GridCount", "4") == "4")
                {
                    rbtnGrid4.IsChecked = true;
                }
                else if (ConfigHelper.GetAppSettings4String("GridCount", "5") == "5")
                {
                    rbtnGrid5.IsChecked = true;
                }
            }
            catch (Exception ex)
            {
                // Any failure during load is logged and swallowed, so the control still appears,
                // though some buttons may keep their XAML visibility.
                logger.Error($"{"MenuUserControl_Loaded Error:" + ex.Message }", ex);
            }
        }

        /// <summary>
        /// 打开菜单
        /// </summary>
        private void btnMenu_Click(object sender, RoutedEventArgs e)
        {
            popMenu.IsOpen = true;
        }

        /// <summary>
        /// Each menu item only closes the popup; the host's actions come through the wrapper events
        /// on the buttons themselves.
        /// </summary>
        private void rbtnDoc_Click(object sender, RoutedEventArgs e)
        {
            popMenu.IsOpen = false;
        }

        private void rbtnMeetingUser_Click(object sender, RoutedEventArgs e)
        {
            popMenu.IsOpen = false;
        }

        private void rbtnSetting_Click(object sender, RoutedEventArgs e)
        {
            popMenu.IsOpen = false;
        }

        /// <summary>
        /// 打开宫格切换
        /// </summary>
        private void btnSwitch_Click(object sender, RoutedEventArgs e)
        {
            popSwitch.IsOpen = true;
        }

        /// <summary>
        /// The sender must be a RadioButton whose Tag holds an integer string. Otherwise the cast
        /// or Convert.ToInt32 throws, and no handler here catches it. The popup closes before the
        /// host is notified.
        /// </summary>
        private void btnThreeGrid_Click(object sender, RoutedEventArgs e)
        {
            int count = Convert.ToInt32(((RadioButton)sender).Tag.ToString());
            popSwitch.IsOpen = false;
            // The null check skips the notification when no host has subscribed to
            // OnShowGridClick.
            if (OnShowGridClick != null)
            {
                OnShowGridClick(count);
            }
        }

        /// <summary>
        /// Same flow as the three-grid handler; the count comes from the sender's Tag, not from the
        /// method name.
        /// </summary>
        private void btnFourGrid_Click(object sender, RoutedEventArgs e)
        {
            int count = Convert.ToInt32(((RadioButton)sender).Tag.ToString());
            popSwitch.IsOpen = false;
            if (OnShowGridClick != null)
            {
                OnShowGridClick(count);
            }
        }

        /// <summary>
        /// Same flow again. With a Tag of "5", the popup closes and subscribers receive 5.
        /// </summary>
        private void btnFiveGrid_Click(object sender, RoutedEventArgs e)
        {
            int count = Convert.ToInt32(((RadioButton)sender).Tag.ToString());
            popSwitch.IsOpen = false;
            if (OnShowGridClick != null)
            {
                OnShowGridClick(count);
            }
        }

        /// <summary>
        /// Handler with an empty body; checking the 3 grid button has no effect here beyond the
        /// radio button's own state.
        /// </summary>
        private void rbtnGrid3_Checked(object sender, RoutedEventArgs e)
        {
        }

        #region 网络状态相关
        /// <summary>
        /// 网络状态改变事件
        /// </summary>
        public event OnNetStatusChangedHandler OnNetStatusChanged
        {
            // Handlers are attached to the embedded network status control, so their sender and
            // arguments are whatever that control raises.
            add { netStatusCtr.OnNetStatusChanged += value; }
            remove { netStatusCtr.OnNetStatusChanged -= value; }
        }

        /// <summary>
        /// 开始检测网络状态
        /// </summary>
        public void StartNetCheck(string pingUrl, double dpiScale)
        {
            try
            {
                //默认网络url
                if (string.IsNullOrEmpty(pingUrl))
                {
                    // A null or empty pingUrl is replaced by a fixed default host, so the status
                    // control always receives a non-empty target.
                    pingUrl = "ping.example";
                }

                // The DPI scale is set before the check starts, so the status control has it from
                // the first check on.
                netStatusCtr.DpiScale = dpiScale;
                netStatusCtr.StartNetCheck(pingUrl);
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so the caller gets no signal that the
                // check failed to start.
                logger.Error("StartCheckPushNetStatus Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 停止检测网络状态
        /// </summary>
        public void StopNetCheck()
        {
            try
            {
                // Forwards to the embedded control; as with starting, a failure is only logged.
                netStatusCtr.StopNetCheck();
            }
            catch (Exception ex)
            {
                logger.Error("StopCheckPushNetStatus Error:" + ex.Message, ex);
            }
        }
        #endregion
        #endregion
    }
}
