/*
 * Shows the homework list and turns each button click into an event for the host. List-wide
 * buttons forward their sender and arguments, while per-item buttons pass the work entity found in
 * the clicked element's Tag. WorkList is bound once as the items source and later refilled in
 * place.
 */
using jaltatro.Entity.AnswerCard;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace jaltatro.CommonControl.AnswerCard
{
    /// <summary>
    /// 作业（答题卡）列表，每项的操作按钮以事件交给宿主
    /// </summary>
    public partial class HomeworkListControl : UserControl
    {
        public event RoutedEventHandler CreateWorkClick;
        public event RoutedEventHandler RefreshWorkClick;
        public event OnAcWorkItemOperateClickHandler PublishWorkClick;
        public event OnAcWorkItemOperateClickHandler EditWorkClick;
        public event OnAcWorkItemOperateClickHandler DeleteWorkClick;
        public event OnAcWorkItemOperateClickHandler StopAnswerClick;
        public event OnAcWorkItemOperateClickHandler PublishAnswerClick;
        public event OnAcWorkItemOperateClickHandler ShowResultClick;

        public ObservableCollection<AnswerCardWorkEntity> WorkList { get; private set; } = new ObservableCollection<AnswerCardWorkEntity>();

        public HomeworkListControl()
        {
            InitializeComponent();
            icWorkList.ItemsSource = WorkList;
        }

        /// <summary>
        /// Clears and then copies, so the items control keeps the same collection. A null list
        /// leaves it empty.
        /// </summary>
        public void InitWorkList(List<AnswerCardWorkEntity> lstWork)
        {
            WorkList.Clear();
            if (lstWork == null) return;
            foreach (var work in lstWork)
            {
                WorkList.Add(work);
            }
        }

        private static AnswerCardWorkEntity WorkOf(object sender)
        {
            // Null when the sender is not a FrameworkElement or its Tag is not a work; the event
            // then receives null.
            return (sender as FrameworkElement)?.Tag as AnswerCardWorkEntity;
        }

        private void BtnCreateWork_Click(object sender, RoutedEventArgs e) { CreateWorkClick?.Invoke(sender, e); }
        private void BtnRefreshWork_Click(object sender, RoutedEventArgs e) { RefreshWorkClick?.Invoke(sender, e); }
        /// <summary>
        /// Each per-item handler raises its event only when someone has subscribed, passing the
        /// work from the clicked button.
        /// </summary>
        private void BtnPublishWork_Click(object sender, RoutedEventArgs e) { PublishWorkClick?.Invoke(WorkOf(sender)); }
        private void BtnEditWork_Click(object sender, RoutedEventArgs e) { EditWorkClick?.Invoke(WorkOf(sender)); }
        private void BtnDeleteWork_Click(object sender, RoutedEventArgs e) { DeleteWorkClick?.Invoke(WorkOf(sender)); }
        private void BtnStopAnswer_Click(object sender, RoutedEventArgs e) { StopAnswerClick?.Invoke(WorkOf(sender)); }
        private void BtnPublishAnswer_Click(object sender, RoutedEventArgs e) { PublishAnswerClick?.Invoke(WorkOf(sender)); }
        private void BtnShowResult_Click(object sender, RoutedEventArgs e) { ShowResultClick?.Invoke(WorkOf(sender)); }
    }
}
