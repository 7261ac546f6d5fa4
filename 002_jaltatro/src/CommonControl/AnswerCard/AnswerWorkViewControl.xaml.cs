/*
 * A WPF control that shows a list of questions and a submit button. Setting QuestionList passes
 * each new collection to the inner ctrQuestionList control, and SubmitWorkClick attaches its
 * handlers straight to btnSubmit.
 */
using jaltatro.Entity.AnswerCard;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace jaltatro.CommonControl.AnswerCard
{
    /// <summary>
    /// AnswerWorkViewControl.xaml 的交互逻辑
    /// </summary>
    public partial class AnswerWorkViewControl : UserControl
    {
        public AnswerWorkViewControl()
        {
            InitializeComponent();
        }

        #region 题目列表
        public ObservableCollection<AnswerCardStructureEntity> QuestionList
        {
            get { return (ObservableCollection<AnswerCardStructureEntity>)GetValue(QuestionListProperty); }
            set { SetValue(QuestionListProperty, value); }
        }
        /// <summary>
        /// The default collection in the metadata is one instance shared by every control that
        /// never sets the property. The callback runs only when the value changes, so that default
        /// is never passed to the inner list.
        /// </summary>
        public static readonly DependencyProperty QuestionListProperty =
            DependencyProperty.Register("QuestionList", typeof(ObservableCollection<AnswerCardStructureEntity>), typeof(AnswerWorkViewControl), new FrameworkPropertyMetadata(new ObservableCollection<AnswerCardStructureEntity>(), FrameworkPropertyMetadataOptions.AffectsArrange, QuestionListChanged));

        private static void QuestionListChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            AnswerWorkViewControl ctrl = sender as AnswerWorkViewControl;
            // If the new value is null or another type, the inner list receives null.
            ctrl.ctrQuestionList.QuestionList = e.NewValue as ObservableCollection<AnswerCardStructureEntity>;
        }
        #endregion

        /// <summary>
        /// Because the handlers sit on btnSubmit itself, the sender they receive is the button, not
        /// this control.
        /// </summary>
        public event RoutedEventHandler SubmitWorkClick
        {
            add
            {
                btnSubmit.Click += value;
            }
            remove
            {
                btnSubmit.Click -= value;
            }
        }
    }
}
