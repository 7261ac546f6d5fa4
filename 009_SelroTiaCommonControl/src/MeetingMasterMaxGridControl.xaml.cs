/*
 * Lays out a square grid of GridCount attendee tiles, n per side, where n is the square root of
 * GridCount. The grid is split into a master area of (n-1) by (n-1) tiles, a horizontal strip of
 * n-1 tiles and a vertical strip of n tiles. CalculateBox derives one tile's pixel size and stores
 * it in BoxWidth and BoxHeight, then settingConrtolSize sizes gdMaster and both item lists from
 * it. This runs on Loaded and whenever GridCount changes. SetMasterView places one control in the
 * master area.
 */
using jaltatro.Entity.Meeting;
using log4net;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace SelroTia.CommonControl
{
    /// <summary>
    /// MeetingMasterMaxGridControl.xaml 的交互逻辑
    /// </summary>
    public partial class MeetingMasterMaxGridControl : UserControl
    {
        /// <summary>
        /// Registered under the name "GridCount"; the callback resizes the grid whenever a
        /// different count is set, and the default of 9 gives a 3 by 3 layout.
        /// </summary>
        public static readonly DependencyProperty GridCount1Property =
            DependencyProperty.Register("GridCount", typeof(int), typeof(MeetingMasterMaxGridControl), new FrameworkPropertyMetadata(9, FrameworkPropertyMetadataOptions.AffectsRender,new PropertyChangedCallback(GridCountChanged)));

        public static readonly DependencyProperty MeetingUserHorizontalListProperty =
            DependencyProperty.Register("MeetingUserHorizontalList", typeof(List<MeetingOnlineUserVo>), typeof(MeetingMasterMaxGridControl), new PropertyMetadata(new List<MeetingOnlineUserVo>()));

        public static readonly DependencyProperty MeetingUserVerticalListProperty =
            DependencyProperty.Register("MeetingUserVerticalList", typeof(List<MeetingOnlineUserVo>), typeof(MeetingMasterMaxGridControl), new PropertyMetadata(new List<MeetingOnlineUserVo>()));

        public static readonly DependencyProperty BoxWidthProperty = 
            DependencyProperty.Register("BoxWidth", typeof(int), typeof(MeetingMasterMaxGridControl), new PropertyMetadata(0));

        public static readonly DependencyProperty BoxHeightProperty =
            DependencyProperty.Register("BoxHeight", typeof(int), typeof(MeetingMasterMaxGridControl), new PropertyMetadata(0));


        ILog logger = LogManager.GetLogger("MeetingMasterMaxGridControl");
        public delegate void OnShowBiggerViewClickHandler(MeetingOnlineUserVo userVo);
        public event OnShowBiggerViewClickHandler OnShowBiggerViewClick;




        public MeetingMasterMaxGridControl()
        {
            // Per-instance lists are set before InitializeComponent so that bindings created there
            // see this control's own lists rather than the metadata default.
            SetCurrentValue(MeetingUserHorizontalListProperty, new List<MeetingOnlineUserVo>());
            SetCurrentValue(MeetingUserVerticalListProperty, new List<MeetingOnlineUserVo>());
            InitializeComponent();

            this.Loaded += MeetingMasterMaxGridControl_Loaded;
        }

        private void MeetingMasterMaxGridControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Actual sizes are known by Loaded; before that ActualWidth is 0 and any calculation
            // yields zero-width tiles.
            CalculateBox(this.GridCount, this.ActualHeight);
        }

        /// <summary>
        /// boxNumber must be positive, because with zero the divisions are infinite and
        /// Convert.ToInt32 throws. A count that is not a perfect square gives a fractional side, so
        /// the tiles do not fill the strips exactly.
        /// </summary>
        public void CalculateBox(int boxNumber, double height)
        {
            // Convert.ToInt32 rounds to the nearest value, so the size can exceed the exact share;
            // for example, ActualWidth 1001 with boxNumber 9 gives 1001/3 = 333.67, which rounds
            // to 334.
            int width = Convert.ToInt32(this.ActualWidth / Math.Sqrt(boxNumber));
            // 14 pixels are kept out of the height before dividing; for example, height 614 with
            // boxNumber 9 gives (614-14)/3 = 200.
            int tempHeight = Convert.ToInt32((height - 14) / Math.Sqrt(boxNumber));

            // Setting GridCount here fires GridCountChanged, which calls CalculateBox again with
            // ActualHeight. GridCount already matches by then, so that inner run skips this block.
            // Afterwards this outer run overwrites BoxWidth and BoxHeight using the height passed
            // in.
            if (GridCount != boxNumber)
            {
                // The numbers are capacities only: both new lists start empty and replace any
                // attendees held before.
                MeetingUserHorizontalList = new List<MeetingOnlineUserVo>((int)Math.Sqrt(boxNumber) - 1);
                MeetingUserVerticalList = new List<MeetingOnlineUserVo>((int)Math.Sqrt(boxNumber));
                this.GridCount = boxNumber;
            }
            // Undoes upward rounding: 334 times 3 is 1002, which is over 1001, so BoxWidth becomes
            // 333. With ActualWidth 1000, 333 times 3 is 999, which fits and is kept.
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
            settingConrtolSize();
        }
        public int GridCount
        {
            get { return (int)GetValue(GridCount1Property); }
            set { SetValue(GridCount1Property, value); }
        }
        private static void GridCountChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            MeetingMasterMaxGridControl meetingMasterMaxGridControl = sender as MeetingMasterMaxGridControl;
            var gridCount = Convert.ToInt32(e.NewValue);
            meetingMasterMaxGridControl.CalculateBox(gridCount, meetingMasterMaxGridControl.ActualHeight);
        }
        public List<MeetingOnlineUserVo> MeetingUserHorizontalList
        {
            get { return (List<MeetingOnlineUserVo>)GetValue(MeetingUserHorizontalListProperty); }
            set { SetValue(MeetingUserHorizontalListProperty, value); }
        }
        public List<MeetingOnlineUserVo> MeetingUserVerticalList
        {
            get { return (List<MeetingOnlineUserVo>)GetValue(MeetingUserVerticalListProperty); }
            set { SetValue(MeetingUserVerticalListProperty, value); }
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

        private void settingConrtolSize()
        {
            // With GridCount 9 and a 333 by 200 tile, the master area is 666 by 400, the
            // horizontal list 666 by 200 and the vertical list 333 by 600, together covering 4 + 2
            // + 3 = 9 tiles.
            gdMaster.Width = BoxWidth * (Math.Sqrt(GridCount) - 1);
            gdMaster.Height = BoxHeight * (Math.Sqrt(GridCount) - 1);

            iclHorizontalList.Width = BoxWidth * (Math.Sqrt(GridCount) - 1);
            iclHorizontalList.Height = BoxHeight;

            iclVerticalList.Width = BoxWidth;
            iclVerticalList.Height = BoxHeight * Math.Sqrt(GridCount);
        }

        public void SetMasterView(UserControl uc)
        {
            // The master area holds one view. A different control replaces the first child, while
            // the same control already present returns early so it is not added twice. Only the
            // first child is compared and removed.
            if (gdMaster.Children.Count > 0)
            {
                if (!uc.Equals(gdMaster.Children[0]))
                {
                    gdMaster.Children.RemoveAt(0);
                }
                else
                {
                    return;
                }
            }
            
            gdMaster.Children.Add(uc);
        }

        #region ViewClickEvent
        /// <summary>
        /// Sets IsCameraOpen on the tile's MeetingOnlineUserVo Tag; tiles without such a Tag are
        /// ignored, and exceptions are logged rather than rethrown.
        /// </summary>
        private void AttendanceUserControl_OpenCameraClick(object sender, RoutedEventArgs e)
        {
            try
            {
                AttendanceUserControl attendnceControl = sender as AttendanceUserControl;
                if (attendnceControl != null && attendnceControl.Tag != null && attendnceControl.Tag is MeetingOnlineUserVo)
                {
                    MeetingOnlineUserVo attendnceInfo = attendnceControl.Tag as MeetingOnlineUserVo;
                    attendnceInfo.IsCameraOpen = true;
                }
            }
            catch (Exception ex)
            {

                logger.Error("AttendanceUserControl_OpenCameraClick Error:" + ex.Message, ex);
            }


        }
        private void AttendanceUserControl_CloseCameraClick(object sender, RoutedEventArgs e)
        {
            try
            {
                AttendanceUserControl attendnceControl = sender as AttendanceUserControl;
                if (attendnceControl != null && attendnceControl.Tag != null && attendnceControl.Tag is MeetingOnlineUserVo)
                {
                    MeetingOnlineUserVo attendnceInfo = attendnceControl.Tag as MeetingOnlineUserVo;
                    attendnceInfo.IsCameraOpen = false;
                }
            }
            catch (Exception ex)
            {

                logger.Error("AttendanceUserControl_CloseCameraClick Error:" + ex.Message, ex);
            }


        }

        private void AttendanceUserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            AttendanceUserControl attendnceControl = sender as AttendanceUserControl;
            MeetingOnlineUserVo attendnceInfo = null;
            if (attendnceControl.Tag != null && attendnceControl.Tag is MeetingOnlineUserVo)
            {
                attendnceInfo = attendnceControl.Tag as MeetingOnlineUserVo;
            }
            // The meeting master's tile shows no tools on hover, while other tiles, including
            // those without a MeetingOnlineUserVo Tag, do; the cover is hidden in both cases.
            if (attendnceInfo != null && attendnceInfo.IsMeetingMaster)
            {
                (sender as AttendanceUserControl).IsShowTools = false;
            }
            else
            {
                (sender as AttendanceUserControl).IsShowTools = true;
            }
            (sender as AttendanceUserControl).IsShowCover = false;
        }
        private void AttendanceUserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as AttendanceUserControl).IsShowTools = false;
            (sender as AttendanceUserControl).IsShowCover = true;
        }

        /// <summary>
        /// Forwards the tile's attendee the same way ListUserControl does, but exceptions thrown by
        /// subscribers are caught and logged here.
        /// </summary>
        private void AttendanceUserControl_MaxClick(object sender, RoutedEventArgs e)
        {
            try
            {
                AttendanceUserControl attendnceControl = sender as AttendanceUserControl;
                if (attendnceControl != null && attendnceControl.Tag != null && attendnceControl.Tag is MeetingOnlineUserVo)
                {
                    MeetingOnlineUserVo attendnceInfo = attendnceControl.Tag as MeetingOnlineUserVo;
                    if (OnShowBiggerViewClick != null)
                    {
                        OnShowBiggerViewClick(attendnceInfo);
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
