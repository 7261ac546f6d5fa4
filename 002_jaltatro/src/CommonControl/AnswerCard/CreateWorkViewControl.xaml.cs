/*
 * Backs a homework-editing view. It keeps the work's name and question list in dependency
 * properties and leaves every action to its host through events. Clicks from the add-question
 * popup and the question list are re-raised as this control's own events, and the save and publish
 * buttons forward their sender and arguments. The host calls InitCurrTestWork to load a work;
 * after that, a rename in the name box is offered to the host when the box loses focus, and is
 * then kept or reverted.
 */
using jaltatro.Entity.AnswerCard;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace jaltatro.CommonControl.AnswerCard
{
    /// <summary>
    /// 编辑一份作业：作业名、题目列表、添加题目菜单，保存与发布交给宿主
    /// </summary>
    public partial class CreateWorkViewControl : UserControl
    {
        public event OnInsertQuestionClickHandler InsertQuestionClick;
        public event RoutedEventHandler PublishWorkClick;
        public event RoutedEventHandler SaveWorkClick;
        public event DeleteQuestionClickHandler DeleteQuestionClick;
        public event DeleteSubQuestionClickHandler DeleteSubQuestionClick;
        public event OnTestNameChangedHandler OnTestNameChanged;

        public static readonly DependencyProperty WorkNameProperty =
            DependencyProperty.Register("WorkName", typeof(string), typeof(CreateWorkViewControl), new PropertyMetadata(""));
        public string WorkName
        {
            get { return (string)GetValue(WorkNameProperty); }
            set { SetValue(WorkNameProperty, value); }
        }

        public static readonly DependencyProperty QuestionListProperty =
            DependencyProperty.Register("QuestionList", typeof(ObservableCollection<AnswerCardStructureEntity>), typeof(CreateWorkViewControl), new PropertyMetadata(null));
        public ObservableCollection<AnswerCardStructureEntity> QuestionList
        {
            get { return (ObservableCollection<AnswerCardStructureEntity>)GetValue(QuestionListProperty); }
            set { SetValue(QuestionListProperty, value); }
        }

        public AnswerCardWorkEntity CurrTestWork { get; private set; }

        /// <summary>
        /// The name last loaded or accepted by the host. TbWorkName_LostFocus compares against it
        /// to detect a rename and restores it on refusal.
        /// </summary>
        private string savedName;

        public CreateWorkViewControl()
        {
            InitializeComponent();
            // The registered default is null, so each instance starts with its own empty list
            // until a work is loaded.
            QuestionList = new ObservableCollection<AnswerCardStructureEntity>();
            // Events are re-raised only when someone has subscribed. With no subscriber, the click
            // does nothing.
            popupMenu.OnInsertQuestionClick += q => InsertQuestionClick?.Invoke(q);
            questionListView.DeleteQuestionClick += q => DeleteQuestionClick?.Invoke(q);
            questionListView.DeleteSubQuestionClick += (sub, parent) => DeleteSubQuestionClick?.Invoke(sub, parent);
        }

        public void InitCurrTestWork(AnswerCardWorkEntity work)
        {
            CurrTestWork = work;
            WorkName = work?.WorkName ?? "";
            savedName = WorkName;
            // The control takes the work's own collection, not a copy, so changes through
            // QuestionList change work.QuestionList. A null work or list gets a new empty one, and
            // with CurrTestWork null, renames are not reported.
            QuestionList = work?.QuestionList ?? new ObservableCollection<AnswerCardStructureEntity>();
        }

        public void CloseMenu()
        {
            popupMenu.IsOpen = false;
        }

        public void ShowBusyIndicator(string msg)
        {
            busyIndicator.ShowBusyIndicator(msg);
        }

        public void HideBusyIndicator()
        {
            busyIndicator.HideBusyIndicator();
        }

        /// <summary>
        /// Toggles the popup; CloseMenu lets the host close it from outside.
        /// </summary>
        private void BtnInsertQuestion_Click(object sender, RoutedEventArgs e) { popupMenu.IsOpen = !popupMenu.IsOpen; }
        private void BtnSaveWork_Click(object sender, RoutedEventArgs e) { SaveWorkClick?.Invoke(sender, e); }
        private void BtnPublishWork_Click(object sender, RoutedEventArgs e) { PublishWorkClick?.Invoke(sender, e); }

        /// <summary>
        /// 已有作业改名后交给宿主保存，宿主不接受则恢复原名
        /// </summary>
        private void TbWorkName_LostFocus(object sender, RoutedEventArgs e)
        {
            // Nothing happens when no work is loaded, the name is unchanged, or there is no
            // handler.
            if (CurrTestWork == null || savedName == WorkName || OnTestNameChanged == null) return;
            // The handler's bool decides the outcome: true keeps the new name as saved, false puts
            // back the old one. With several subscribers, only the last one's result counts. E.g.
            // renaming "Unit 1" to "Unit 2" and getting false shows "Unit 1" again.
            if (OnTestNameChanged(CurrTestWork, WorkName))
            {
                savedName = WorkName;
            }
            else
            {
                WorkName = savedName;
            }
        }
    }
}
