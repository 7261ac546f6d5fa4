/*
 * Shows which students have and have not submitted an answer-card work, using two lists that a
 * pair of radio buttons switch into one data grid. Callers push each list through
 * InitResultStudentList, which copies it into the matching private list, updates the matching
 * count property and rebinds the grid to whichever list is selected. Paging is left to the host:
 * the radio buttons and the page control both raise OnChangeCurrentSize with a page number and a
 * status code, 10 for unsubmitted and 20 for submitted. Setting TestWork makes the work the
 * control's DataContext.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using jaltatro.Entity.AnswerCard;
using System.Collections.ObjectModel;
using log4net;

namespace jaltatro.CommonControl.AnswerCard
{
    /// <summary>
    /// 答题结果 学生答题
    /// </summary>
    public partial class TestResultViewControl : UserControl
    {
        private ILog logger = LogManager.GetLogger(nameof(TestResultViewControl));

        /// <summary>
        /// work参数
        /// </summary>
        public static readonly DependencyProperty TestWorkProperty =
            DependencyProperty.Register("TestWork", typeof(AnswerCardWorkEntity), typeof(TestResultViewControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsArrange, TestWorkChanged));
        /// <summary>
        /// 作品
        /// </summary>
        public AnswerCardWorkEntity TestWork
        {
            get { return (AnswerCardWorkEntity)GetValue(TestWorkProperty); }
            set { SetValue(TestWorkProperty, value); }
        }
        /// <summary>
        /// work参数变更
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void TestWorkChanged(DependencyObject sender,
            DependencyPropertyChangedEventArgs e)
        {
            // The callback is registered for this control type, so sender is an instance of it.
            TestResultViewControl ctl = sender as TestResultViewControl;
            var test = (AnswerCardWorkEntity)e.NewValue;
            // Bindings inside the control then resolve against the work, and assigning a null work
            // clears the DataContext.
            ctl.DataContext = test;
        }

        /// <summary>
        /// 试题列表
        /// </summary>
        public static readonly DependencyProperty QuestionListProperty =
            DependencyProperty.Register("QuestionList", typeof(ObservableCollection<AnswerCardStructureEntity>), typeof(TestResultViewControl), new FrameworkPropertyMetadata(new ObservableCollection<AnswerCardStructureEntity>(), FrameworkPropertyMetadataOptions.AffectsArrange, QuestionListChanged));
        /// <summary>
        /// 试题列表
        /// </summary>
        public ObservableCollection<AnswerCardStructureEntity> QuestionList
        {
            // Until a collection is assigned, every instance reads the one default collection
            // created in the property metadata, so items added through one control appear in all
            // of them.
            get { return (ObservableCollection<AnswerCardStructureEntity>)GetValue(QuestionListProperty); }
            set { SetValue(QuestionListProperty, value); }
        }
        /// <summary>
        /// 试题列表变更
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void QuestionListChanged(DependencyObject sender,
            DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// 已提交人数
        /// </summary>
        public static readonly DependencyProperty SubmitCountProperty =
            DependencyProperty.Register("SubmitCount", typeof(int), typeof(TestResultViewControl), new PropertyMetadata(0));
        /// <summary>
        /// 已提交人数
        /// </summary>
        public int SubmitCount
        {
            get { return (int)GetValue(SubmitCountProperty); }
            set { SetValue(SubmitCountProperty, value); }
        }

        /// <summary>
        /// 未提交人数
        /// </summary>
        public static readonly DependencyProperty UnsubmitCountProperty =
            DependencyProperty.Register("UnsubmitCount", typeof(int), typeof(TestResultViewControl), new PropertyMetadata(0));
        /// <summary>
        /// 未提交人数
        /// </summary>
        public int UnsubmitCount
        {
            get { return (int)GetValue(UnsubmitCountProperty); }
            set { SetValue(UnsubmitCountProperty, value); }
        }
        /// <summary>
        /// 已提交学生列表
        /// </summary>
        private List<AnswerCardResultEntity> SubmitStudentList { get; set; } = new List<AnswerCardResultEntity>();
        /// <summary>
        /// 未提交学生列表
        /// </summary>
        private List<AnswerCardResultEntity> UnsubmitStudentList { get; set; } = new List<AnswerCardResultEntity>();
        /// <summary>
        /// 总提交学生列表
        /// </summary>
        private List<AnswerCardResultEntity> AllStudentList { get; set; } = null;

        /// <summary>
        /// 导出学生列表
        /// </summary>
        public event RoutedEventHandler ExportStudentListClick
        {
            // Subscriptions go straight to the export button's Click, so handlers get the button
            // as sender and the control keeps no handler list of its own.
            add { btnExport.Click += value; }
            remove { btnExport.Click -= value; }
        }

        /// <summary>
        /// 分页改变
        /// </summary>
        /// <param name="currentSize">当前页</param>
        /// <param name="status">提交状态 10:未提交,20:已提交</param>
        public delegate void OnChangeCurrentSizeHandle(int currentSize, int status);
        /// <summary>
        /// 分页改变事件
        /// </summary>
        public event OnChangeCurrentSizeHandle OnChangeCurrentSize;

        /// <summary>
        /// 初始化
        /// </summary>
        public TestResultViewControl()
        {
            InitializeComponent();
            // Hooking the page control waits for Loaded, after InitializeComponent has created it.
            this.Loaded += TestResultViewControl_Loaded;
        }

        /// <summary>
        /// 控件Loaded事件方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TestResultViewControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control re-enters the visual tree, so removing first
            // keeps exactly one subscription and no duplicate page events.
            pageControl.OnChangeCurrentSize -= PageControl_OnChangeCurrentSize;
            pageControl.OnChangeCurrentSize += PageControl_OnChangeCurrentSize;
        }

        /// <summary>
        /// 修改分页大小后
        /// </summary>
        /// <param name="currentSize"></param>
        private void PageControl_OnChangeCurrentSize(int currentSize)
        {
            // Status stays 20 unless rbUnsubmit is checked, so a null IsChecked counts as
            // submitted; for example, moving to page 3 with rbUnsubmit checked raises (3, 10).
            var status = 20; //是否提交状态
            if (rbUnsubmit.IsChecked.HasValue)
            {
                if (rbUnsubmit.IsChecked.Value)
                {
                    status = 10;
                }
            }
            // With no subscriber the page change is dropped.
            if (OnChangeCurrentSize != null)
            {
                OnChangeCurrentSize(currentSize, status);
            }
        }

        /// <summary>
        /// 选择未提交列表
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RbUnsubmit_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clearing ItemsSource first forces the grid to rebuild, because reassigning the
                // same List reference raises no property change and a plain List sends no item
                // notifications.
                dgStudentList.ItemsSource = null;
                dgStudentList.ItemsSource = UnsubmitStudentList;
                // Switching to this tab resets to page 1 and asks the host for unsubmitted data.
                OnChangeCurrentSize?.Invoke(1, 10);
            }
            catch (Exception ex)
            {
                // Exceptions, including ones thrown by the host's handler, are logged and kept
                // from leaving the Checked event.
                logger.Error("RbUnsubmit_Checked Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 选择已提交
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RbSubmit_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                dgStudentList.ItemsSource = null;
                dgStudentList.ItemsSource = SubmitStudentList;
                // Same reset to page 1, this time with status 20 for the submitted list.
                OnChangeCurrentSize?.Invoke(1, 20);
            }
            catch (Exception ex)
            {
                logger.Error("RbSubmit_Checked Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 初始化结果列表
        /// </summary>
        /// <param name="lstStudent"></param>
        /// <param name="isSumbit"></param>
        public void InitResultStudentList(List<AnswerCardResultEntity> lstStudent, bool isSumbit)
        {
            // This is overwritten on every call, with either status and even with null, so it
            // holds only the latest list passed in.
            AllStudentList = lstStudent;
            // A null list leaves the counts, the private lists and the grid as they were.
            if (lstStudent != null)
            {
                if (isSumbit)
                {
                    // Clear followed by AddRange copies the items, so later changes to the
                    // caller's list do not reach the grid; the count equals the number of entries
                    // passed in.
                    SubmitStudentList.Clear();
                    SubmitStudentList.AddRange(lstStudent);
                    this.SubmitCount = lstStudent.Count;
                    // Only the submitted branch reloads the page control.
                    pageControl.LoadPage(20);
                }
                else
                {
                    // The unsubmitted branch updates its list and count but does not reload the
                    // page control.
                    UnsubmitStudentList.Clear();
                    UnsubmitStudentList.AddRange(lstStudent);
                    this.UnsubmitCount = lstStudent.Count;
                }
                // Comparing with true treats false and null alike, so the grid shows the
                // unsubmitted list unless rbSubmit is explicitly checked; loading submitted data
                // while the unsubmitted tab is shown updates SubmitCount but leaves the grid on
                // that tab.
                if (this.rbSubmit.IsChecked == true)
                {
                    dgStudentList.ItemsSource = null;
                    dgStudentList.ItemsSource = SubmitStudentList;
                }
                else
                {
                    dgStudentList.ItemsSource = null;
                    dgStudentList.ItemsSource = UnsubmitStudentList;
                }
            }
        }
    }
}
