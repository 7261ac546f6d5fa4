using jaltatro.Entity.Meeting;
using log4net;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SelroTia.CommonControl
{
    /// <summary>
    /// GonggeUserControl.xaml 的交互逻辑（宫格）
    /// </summary>
    public partial class GonggeUserControl : UserControl
    {
        public static readonly DependencyProperty GridCountProperty =
            DependencyProperty.Register("GridCount", typeof(int), typeof(GonggeUserControl), new FrameworkPropertyMetadata(9, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(GridCountChanged)));

        //参会人员列表
        public static readonly DependencyProperty MeetingUserListProperty =
            DependencyProperty.Register("MeetingUserList", typeof(List<MeetingOnlineUserVo>), typeof(GonggeUserControl), new PropertyMetadata(new List<MeetingOnlineUserVo>()));

        public static readonly DependencyProperty BoxWidthProperty =
            DependencyProperty.Register("BoxWidth", typeof(int), typeof(GonggeUserControl), new PropertyMetadata(0));

        public static readonly DependencyProperty BoxHeightProperty =
            DependencyProperty.Register("BoxHeight", typeof(int), typeof(GonggeUserControl), new PropertyMetadata(0));

        ILog logger = LogManager.GetLogger("GonggeUserControl");
        public delegate void OnShowBiggerViewClickHandler(MeetingOnlineUserVo userVo);
        public event OnShowBiggerViewClickHandler OnShowBiggerViewClick;
        public delegate void OnMeetingUserMasterMaxClickHandler();
        public event OnMeetingUserMasterMaxClickHandler OnMeetingUserMasterMaxClick;

        public GonggeUserControl()
        {
            InitializeComponent();

            this.Loaded += GonggeUserControl_Loaded;
        }

        private void GonggeUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            CalculateBox(this.GridCount, this.ActualHeight);
        }

        public void CalculateBox(int boxNumber, double height)
        {
            int width = Convert.ToInt32(this.ActualWidth / Math.Sqrt(boxNumber));
            int tempHeight = Convert.ToInt32((height - 14) / Math.Sqrt(boxNumber));

            if (GridCount != boxNumber)
            {
                this.GridCount = boxNumber;
            }
            if (width * Math.Sqrt(boxNumber) > this.ActualWidth)
            {
                BoxWidth = width - 1;
            }
            else
            {
                BoxWidth = width;
            }
            if (tempHeight * Math.Sqrt(boxNumber) > height - 14)
            {
                BoxHeight = tempHeight - 1;
            }
            else
            {
                BoxHeight = tempHeight;
            }
        }
        public int GridCount
        {
            get { return (int)GetValue(GridCountProperty); }
            set { SetValue(GridCountProperty, value); }
        }
        private static void GridCountChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            GonggeUserControl gonggeUserControl = sender as GonggeUserControl;
            var gridCount = Convert.ToInt32(e.NewValue);
            gonggeUserControl.CalculateBox(gridCount, gonggeUserControl.ActualHeight);
        }
        /// <summary>
        /// 参会人员列表
        /// </summary>
        public List<MeetingOnlineUserVo> MeetingUserList
        {
            get { return (List<MeetingOnlineUserVo>)GetValue(MeetingUserListProperty); }
            set { SetValue(MeetingUserListProperty, value); }
        }
        public int BoxWidth
        {
            get { return (int)GetValue(BoxWidthProperty); }
            set { SetValue(BoxWidthProperty, value); }
        }

        public int BoxHeight
        {
            get { return (int)GetValue(BoxHeightProperty); }
            set { SetValue(BoxHeightProperty, value); }
        }

        #region ViewClickEvent
        private void AttendanceUserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as AttendanceUserControl).IsShowTools = true;
            (sender as AttendanceUserControl).IsShowCover = false;
        }
        private void AttendanceUserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as AttendanceUserControl).IsShowTools = false;
            (sender as AttendanceUserControl).IsShowCover = true;
        }

        /// <summary>
        /// 放大：主持人进入宫格最大化，其他人查看快照大图
        /// </summary>
        private void AttendanceUserControl_MaxClick(object sender, RoutedEventArgs e)
        {
            try
            {
                AttendanceUserControl attendnceControl = sender as AttendanceUserControl;
                if (attendnceControl != null && attendnceControl.Tag != null && attendnceControl.Tag is MeetingOnlineUserVo)
                {
                    MeetingOnlineUserVo attendnceInfo = attendnceControl.Tag as MeetingOnlineUserVo;
                    if (attendnceInfo.IsMeetingMaster)
                    {
                        attendnceInfo.IsMax = true;
                        OnMeetingUserMasterMaxClick?.Invoke();
                    }
                    else
                    {
                        OnShowBiggerViewClick?.Invoke(attendnceInfo);
                    }
                }
            }
            catch (Exception ex)
            {

                logger.Error("AttendanceUserControl_MaxClick Error:" + ex.Message, ex);
            }
        }
        #endregion
    }
}
