/*
 * Shows a list of meeting attendees and toggles the "not yet" placeholder gdNotYet. The
 * placeholder is collapsed when MeetingUserList holds at least one user and visible otherwise.
 * That is decided once on Loaded and again whenever a new list is assigned. Hovering over an
 * attendee tile shows its tools and hides its cover, and leaving reverses that. The enlarge click
 * reads the tile's Tag as a MeetingOnlineUserVo and forwards it to OnShowBiggerViewClick
 * subscribers.
 */
using jaltatro.Entity.Meeting;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace SelroTia.CommonControl
{
    /// <summary>
    /// ListUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class ListUserControl : UserControl
    {
        public static readonly DependencyProperty ScrollViewHeightProperty =
            DependencyProperty.Register("ScrollViewHeight", typeof(double), typeof(ListUserControl), new PropertyMetadata(500.0));
        public static readonly DependencyProperty LocalImageSourceProperty =
            DependencyProperty.Register("LocalImageSource", typeof(string), typeof(ListUserControl), new PropertyMetadata(""));
        //参会人员列表
        public static readonly DependencyProperty MeetingUserListProperty =
            DependencyProperty.Register("MeetingUserList", typeof(List<MeetingOnlineUserVo>), typeof(ListUserControl),
                new FrameworkPropertyMetadata(new List<MeetingOnlineUserVo>(), MeetingUserListsChanged));


        /// <summary>
        /// Raised with the attendee bound to a tile when its enlarge action is clicked; handlers
        /// receive that tile's Tag.
        /// </summary>
        public delegate void OnShowBiggerViewClickHandler(MeetingOnlineUserVo userVo);
        public event OnShowBiggerViewClickHandler OnShowBiggerViewClick;


        public ListUserControl()
        {
            InitializeComponent();

            // The property-changed callback is not invoked for the default value, so the
            // placeholder's starting visibility has to be set here once the control loads.
            this.Loaded += ListUserControl_Loaded;
        }

        #region  ControlEvent
        /// <summary>
        /// 加载事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            List<MeetingOnlineUserVo> userList = this.MeetingUserList;
            // Null and empty lists both show the placeholder, the same rule
            // MeetingUserListsChanged applies.
            this.gdNotYet.Visibility = (userList != null && userList.Count > 0) ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// 鼠标移入
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AttendanceUserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as AttendanceUserControl).IsShowTools = true;
            (sender as AttendanceUserControl).IsShowCover = false;
        }

        /// <summary>
        /// 鼠标移除
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AttendanceUserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as AttendanceUserControl).IsShowTools = false;
            (sender as AttendanceUserControl).IsShowCover = true;
        }
        #endregion

        public double ScrollViewHeight
        {
            get { return (double)GetValue(ScrollViewHeightProperty); }
            set { SetValue(ScrollViewHeightProperty, value); }
        }

        public string LocalImageSource
        {
            get { return (string)GetValue(LocalImageSourceProperty); }
            set { SetValue(LocalImageSourceProperty, value); }
        }

        /// <summary>
        /// 参会人员列表
        /// </summary>
        public List<MeetingOnlineUserVo> MeetingUserList
        {
            get { return (List<MeetingOnlineUserVo>)GetValue(MeetingUserListProperty); }
            set { SetValue(MeetingUserListProperty, value); }
        }

        /// <summary>
        /// Runs only when a different list object is assigned. Adding or removing items in the
        /// current list does not call it, so the placeholder keeps its state until the list is
        /// replaced.
        /// </summary>
        private static void MeetingUserListsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // The callback is registered with ListUserControl as owner, so the sender is this
            // control type.
            ListUserControl meetingMasterMaxGridControl = sender as ListUserControl;

            // The as-cast turns a null assignment into null, which falls into the else branch and
            // shows the placeholder.
            List<MeetingOnlineUserVo> userList = e.NewValue as List<MeetingOnlineUserVo>;

            if (userList!=null && userList.Count>0)
            {
                meetingMasterMaxGridControl.gdNotYet.Visibility = Visibility.Collapsed;
            }
            else
            {
                meetingMasterMaxGridControl.gdNotYet.Visibility = Visibility.Visible;
            }
        }

        public static readonly DependencyProperty LocalTipProperty =
            DependencyProperty.Register("LocalTip", typeof(string), typeof(ListUserControl), new PropertyMetadata(""));
        /// <summary>
        /// 提示信息
        /// </summary>
        public string LocalTip
        {
            get { return (string)GetValue(LocalTipProperty); }
            set { SetValue(LocalTipProperty, value); }
        }

        /// <summary>
        /// 放大
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AttendanceUserControl_MaxClick(object sender, RoutedEventArgs e)
        {
            AttendanceUserControl attendnceControl = sender as AttendanceUserControl;
            // Tiles whose Tag is missing or is not a MeetingOnlineUserVo are ignored, so nothing
            // is raised for them.
            if (attendnceControl != null && attendnceControl.Tag != null && attendnceControl.Tag is MeetingOnlineUserVo)
            {
                MeetingOnlineUserVo attendnceInfo = attendnceControl.Tag as MeetingOnlineUserVo;
                // The null check skips the call when no handler is subscribed.
                if (OnShowBiggerViewClick != null)
                {
                    OnShowBiggerViewClick(attendnceInfo);
                }
            }
        }
    }
}
