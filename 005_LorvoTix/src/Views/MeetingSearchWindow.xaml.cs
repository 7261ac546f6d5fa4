/*
 * A member-search overlay that covers its parent meeting window and lists the meeting's users,
 * filtered by a typed name and sorted by a chosen field and direction. Every input (sort buttons,
 * sort combo, search box, the start/stop status event and the tools' user-list event) updates the
 * shared fields userName, sortName, sortType or isStartMeeting and then calls ShowData, which
 * rebuilds the list from MeetingTools. Hovering an item fills a preview pane, and its max button
 * fills an enlarged view. The search panel slides off the right edge three seconds after the mouse
 * leaves it and slides back on re-entry, and that retracted state changes what closing the window
 * does.
 */
using LorvoTix.Entity.Meeting;
using LorvoTix.Help;
using jaltatro.Entity.Meeting;
using SelroTia.CommonControl;
using log4net;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace LorvoTix.Views
{
    /// <summary>
    /// MeetingSearchWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MeetingSearchWindow : Window
    {
        /// <summary>
        /// 日志实例
        /// </summary>
        ILog logger = LogManager.GetLogger("MeetingSearchWindow");
        /// <summary>
        /// 会议方法类
        /// </summary>
        MeetingTools meetingTools;
        /// <summary>
        /// 查询用户名
        /// </summary>
        string userName = "";
        /// <summary>
        ///  排序类型
        /// </summary>
        int sortType;
        /// <summary>
        /// 排序名称
        /// </summary>
        string sortName = "userName";
        /// <summary>
        /// 是否会议是否开始
        /// </summary>
        bool isStartMeeting;

        /// <summary>
        /// Thread-pool timer that retracts the search panel; it is null whenever no collapse is
        /// pending.
        /// </summary>
        Timer cllapseTimer;

        //是否收缩
        bool isRetract = false;

        /// <summary>
        /// 是否已经隐藏
        /// </summary>
        public bool IsHidden { get; set; }

        /// <summary>
        /// Height of the list's scroll area; the 500.0 default is replaced in the constructor by
        /// the window height minus 136.
        /// </summary>
        public static readonly DependencyProperty SearchScrollViewHeightProperty =
DependencyProperty.Register("SearchScrollViewHeight", typeof(double), typeof(MeetingSearchWindow), new PropertyMetadata(500.0));
        /// <summary>
        /// Drives the hover preview's visibility; set only by the item mouse-enter and mouse-leave
        /// handlers.
        /// </summary>
        public static readonly DependencyProperty IsShowPreviewProperty =
DependencyProperty.Register("IsShowPreview", typeof(bool), typeof(MeetingSearchWindow), new PropertyMetadata(false));

        /// <summary>
        /// Matches the window to the parent's current size at the top-left corner, so it should be
        /// created after the parent has been laid out. For an 1200x800 parent the preview is
        /// 1200/2.4 = 500 wide and 800/2.6 ≈ 307.7 high, and the list area is 800 - 136 = 664 high.
        /// </summary>
        public MeetingSearchWindow(MeetingTools mettingTools, bool isStartMeeting, MeetingWindow meetingWind)
        {
            InitializeComponent();
            this.Left = 0;
            this.Top = 0;

            this.Width = meetingWind.ActualWidth;
            this.Height = meetingWind.ActualHeight;
            this.ctrlPreview.Width = meetingWind.ActualWidth / 2.4;
            this.ctrlPreview.Height = meetingWind.ActualHeight / 2.6;
            this.SearchScrollViewHeight = this.Height - 136;
            //窗体开始信息加载
            this.Loaded += MeetingSearchWindow_Loaded;

            // Both fields must be set before the two subscriptions below, because each event
            // handler ends in ShowData, which reads them.
            this.meetingTools = mettingTools;
            this.isStartMeeting = isStartMeeting;
            //开始上课或者下课值变化
            meetingWind.OnChangeStartMeetingStatusCompleted += MeetingWind_OnChangeStartMeetingStatusCompleted;
            //刷新会议成员        
            meetingTools.OnMeetingUserListChanged += MettingTools_OnMeetingUserListChanged;
        }

        /// <summary>
        /// 开始上课或者下课值变化
        /// </summary>
        /// <param name="isStartMeeting"></param>
        private void MeetingWind_OnChangeStartMeetingStatusCompleted(bool isStartMeeting)
        {
            try
            {
                // Stores the new status before refreshing, since ShowData returns an empty list
                // whenever isStartMeeting is false.
                this.isStartMeeting = isStartMeeting;
                ShowData();
            }
            catch (Exception ex)
            {
                logger.Error("MeetingSearchWindow_MeetingWind_OnChangeStartMeetingStatusCompleted Error:" + ex.Message, ex);
            }
        }
        /// <summary>
        /// 窗体开始信息加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MeetingSearchWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                LoadSortData();
            }
            catch (Exception ex)
            {
                logger.Error("MeetingSearchWindow_Loaded Loaded Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 加载排序字段数据
        /// </summary>
        private void LoadSortData()
        {
            try
            {
                // The entries' Value strings are what sortName holds and what QueryMeetingUserList
                // receives as its sort field.
                List<SortEntity> lstSource = new List<SortEntity>();
                lstSource.Add(new SortEntity() { Name = "名称", Value = "userName" });
                lstSource.Add(new SortEntity() { Name = "时间", Value = "msgTime" });
                this.cboSortName.ItemsSource = lstSource;

                // Selects the entry that matches sortName's initial value so the combo and the
                // field agree on first display.
                this.cboSortName.SelectedValue = "userName";
            }
            catch (Exception ex)
            {
                logger.Error("MeetingSearchWindow loadSortData Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 列表区域高度
        /// </summary>
        public double SearchScrollViewHeight
        {
            get { return (double)GetValue(SearchScrollViewHeightProperty); }
            set { SetValue(SearchScrollViewHeightProperty, value); }
        }

        /// <summary>
        /// 是否显示预览
        /// </summary>
        public bool IsShowPreview
        {
            get { return (bool)GetValue(IsShowPreviewProperty); }
            set { SetValue(IsShowPreviewProperty, value); }
        }

        /// <summary>
        /// 关闭点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If the panel is retracted, HideWindow only slides it back and leaves the window
                // shown; clearing isRetract afterwards means a second click then really hides it.
                HideWindow();
                StopCollapseTimer();
                isRetract = false;
            }
            catch (Exception ex)
            {
                logger.Error("MeetingSearchWindow Loaded Error:" + ex.Message, ex);
            }

        }

        /// <summary>
        /// 显示升序按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAsc_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The two buttons swap visibility, so the one shown is the direction not currently
                // applied.
                this.btnAsc.Visibility = System.Windows.Visibility.Collapsed;
                this.btnDesc.Visibility = System.Windows.Visibility.Visible;
                //升序
                sortType = 1;
                ShowData();
            }
            catch (Exception ex)
            {
                logger.Error("MeetingSearchWindow btnAsc_Click Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 显示降序按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDesc_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.btnDesc.Visibility = System.Windows.Visibility.Collapsed;
                this.btnAsc.Visibility = System.Windows.Visibility.Visible;
                //降序
                sortType = 0;
                ShowData();
            }
            catch (Exception ex)
            {
                logger.Error("MeetingSearchWindow btnDesc_Click Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 选择排序字段
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cboSortName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox cboType = sender as ComboBox;
                // A null SelectedValue makes ToString throw here; the catch only logs it, so
                // sortName keeps its previous value and no requery runs.
                this.sortName = cboType.SelectedValue.ToString();
                ShowData();
            }
            catch (Exception ex)
            {
                logger.Error("MeetingSearchWindow cboSortName_Selected Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 按钮查询
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void searchUserControl_QueryButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Trimming means a name of only spaces becomes an empty filter.
                this.userName = searchUserControl.UserName.Trim();
                ShowData();
            }
            catch (Exception ex)
            {
                logger.Error("MeetingSearchWindow searchUserControl_QueryButtonClick Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 输入框输入查询
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SearchUserControl_QueryTextBoxKeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                // Runs on every key release, so each keystroke triggers a full requery rather than
                // waiting for the query button.
                this.userName = searchUserControl.UserName.Trim();
                ShowData();
            }
            catch (Exception ex)
            {
                logger.Error("SearchUserControl_QueryTextBoxKeyUp Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 刷新
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // No rebinding happens here; the list changes only when one of the ShowData paths
                // runs, such as the user-list-changed handler below.
                meetingTools.LoadRemoteUserList();
            }
            catch (Exception ex)
            {
                logger.Error("MeetingSearchWindow btnRefresh_Click Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 刷新会议成员
        /// </summary>
        /// <param name="lstNewUserVo"></param>
        private void MettingTools_OnMeetingUserListChanged(List<MeetingOnlineUserVo> lstNewUserVo)
        {
            try
            {
                // The new list in the argument is not used; ShowData queries MeetingTools again
                // with the current filter and sort.
                ShowData();
            }
            catch (Exception ex)
            {
                logger.Error("Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 查询数据
        /// </summary>
        private void ShowData()
        {
            try
            {
                // Before the meeting starts the list is cleared and the count shows zero
                // regardless of what MeetingTools holds.
                if (isStartMeeting)
                {
                    var lstData = meetingTools.QueryMeetingUserList(sortType, sortName, userName);
                    this.iclList.ItemsSource = lstData;
                    if (lstData != null)
                    {
                        // The shown count is the tools' total minus one, and it ignores the name
                        // filter: a total of 5 shows "（4）" even if the filtered list has two rows.
                        int userCount = meetingTools.AllMeetingUserCount - 1;
                        this.tblUserCount.Text = "（" + userCount.ToString() + "）";
                    }
                    else
                    {
                        this.tblUserCount.Text = "（0）";
                    }
                }
                else
                {
                    this.iclList.ItemsSource = new List<MeetingOnlineUserVo>();
                    this.tblUserCount.Text = "（0）";
                }
            }
            catch (Exception ex)
            {
                logger.Error("MeetingSearchWindow showData Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 显示窗体
        /// </summary>
        public void ShowWindow()
        {
            // Data is refreshed only on the hidden-to-shown transition, so calling this on a
            // visible window doesn't requery.
            if (this.IsHidden == true)
            {
                ShowData();
                this.Show();
                this.IsHidden = false;
               
            }
            // Brings a retracted panel back into view; isRetract is left as it is here, and
            // ShowSearch is what clears it.
            if (isRetract == true)
            {
                this.gdSearch.Margin = new Thickness(0, 0, 0, 0);
            }
        }
        /// <summary>
        /// 隐藏窗体
        /// </summary>
        public void HideWindow()
        {
            // While retracted, a hide request becomes a slide back into view and the window stays
            // shown with IsHidden unchanged.
            if (isRetract == true)
            {
                this.gdSearch.Margin = new Thickness(0, 0, 0, 0);
                return;
            }
            this.Hide();
            this.IsHidden = true;
        }
        /// <summary>
        /// 关闭窗体
        /// </summary>
        public void ClsoeWindow()
        {
            this.Close();
        }

        /// <summary>
        /// 显示预览框
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SearchUserListItemControl_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                // Handles only item controls; other senders are ignored.
                if (sender is SearchUserListItemControl)
                {
                    SearchUserListItemControl searchItem = sender as SearchUserListItemControl;
                    if (searchItem.Tag != null && searchItem.Tag is MeetingOnlineUserVo)
                    {
                        MeetingOnlineUserVo meetingOnlineUserVo = searchItem.Tag as MeetingOnlineUserVo;
                        // The preview shows only when the Tag carries a user object, but the
                        // item's enter time is shown either way.
                        IsShowPreview = true;
                        this.ctrlPreview.DataContext = meetingOnlineUserVo;
                    }
                    searchItem.IsShowEnterTime = true;
                }
            }
            catch (Exception ex)
            {
                logger.Error("SearchUserListItemControl_MouseEnter Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 隐藏预览框
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SearchUserListItemControl_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                if (sender is SearchUserListItemControl)
                {
                    SearchUserListItemControl searchItem = sender as SearchUserListItemControl;
                    // Clears the preview unconditionally, even if mouse-enter found no user in the
                    // Tag.
                    IsShowPreview = false;
                    this.ctrlPreview.DataContext = null;
                    searchItem.IsShowEnterTime = false;
                }
            }
            catch (Exception ex)
            {
                logger.Error("SearchUserListItemControl_MouseLeave Error:" + ex.Message, ex);
            }
        }
        /// <summary>
        /// 点击放大
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SearchUserListItemControl_MaxClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is Button)
                {
                    Button btn = sender as Button;
                    if (btn.Tag != null && btn.Tag is MeetingOnlineUserVo)
                    {
                        MeetingOnlineUserVo meetingOnlineUserVo = btn.Tag as MeetingOnlineUserVo;
                        this.ctrlPreviewMax.DataContext = meetingOnlineUserVo;
                    }
                }
                // The enlarged view is shown even when the sender is not a button or its Tag holds
                // no user, in which case it keeps whatever DataContext the last successful click
                // set.
                gdMax.Visibility = System.Windows.Visibility.Visible;
            }
            catch (Exception ex)
            {
                logger.Error("SearchUserListItemControl_MaxClick Error:" + ex.Message, ex);
            }
        }
        /// <summary>
        /// 点击关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnMaxClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                gdMax.Visibility = System.Windows.Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                logger.Error("btnMaxClose_Click Error:" + ex.Message, ex);
            }
        }
        /// <summary>
        /// 会议中的人员退出来了
        /// </summary>
        /// <param name="userCode"></param>
        public void RemoveMeetingUser(string userCode)
        {
            try
            {
                // The whole list is rebuilt from MeetingTools rather than removing one row;
                // userCode plays no part in that.
                ShowData();
            }
            catch (Exception ex)
            {
                logger.Error("RemoveMeetingUser Error: " + ex.Message,ex);
            }
        }

        /// <summary>
        /// Cancels any pending retraction before sliding the panel in, so a leave followed by a
        /// quick re-entry doesn't collapse it.
        /// </summary>
        private void gdSearch_MouseEnter(object sender, MouseEventArgs e)
        {
            StopCollapseTimer();
            ShowSearch();
        }
        private void gdSearch_MouseLeave(object sender, MouseEventArgs e)
        {
            // Retraction is delayed, not immediate: the panel stays for 3 seconds after the mouse
            // leaves.
            StartCollapseTimer();

        }
        /// <summary>
        /// Disposing and nulling keeps at most one timer alive and lets the other methods test for
        /// a pending collapse with a null check.
        /// </summary>
        private void StopCollapseTimer()
        {
            if (this.cllapseTimer != null)
            {
                this.cllapseTimer.Dispose();
                this.cllapseTimer = null;
            }
        }
        private void StartCollapseTimer()
        {
            // Restarting disposes any earlier timer, so repeated leaves reset the countdown rather
            // than stacking timers.
            StopCollapseTimer();
            // First tick after 3000 ms and then every 100000 ms; the callback stops the timer on
            // its first tick, so normally only one tick does anything.
            this.cllapseTimer = new System.Threading.Timer(CollapseTimerInvoker, null, 3000, 100000);
        }
        /// <summary>
        /// Runs on a thread-pool thread, so the margin change must be sent to the window's
        /// Dispatcher; touching gdSearch directly here would fail across threads.
        /// </summary>
        private void CollapseTimerInvoker(object obj)
        {
            try
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Stopping inside the dispatched action disposes the timer on the UI thread
                    // before hiding, so the periodic tick cannot retract the panel a second time.
                    this.StopCollapseTimer();
                    this.HideSearch();
                }));
            }
            catch (Exception ex)
            {
                logger.Error("MenuCollapseTimerInvoker Error:" + ex.Message, ex);
            }
        }
        private void HideSearch()
        {
            isRetract = true;
            // A right margin of -410 pushes the panel 410 units past the window's right edge;
            // ShowSearch, ShowWindow and HideWindow all undo it by resetting the margin to zero.
            this.gdSearch.Margin = new Thickness(0, 0, -410, 0);
        }

        private void ShowSearch()
        {
            // Clears the retracted flag together with the margin, so closing the window afterwards
            // hides it instead of sliding the panel back.
            isRetract = false;
            this.gdSearch.Margin = new Thickness(0, 0, 0, 0);
        }
    }
}
