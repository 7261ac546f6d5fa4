/*
 * Hosts an answer-card question list bound through QuestionList and raises events that let the
 * owner delete questions. On load the control becomes its own DataContext, so its XAML bindings
 * resolve against these properties. A sub-question's delete button passes that question and its
 * Parent to DeleteSubQuestionClick subscribers without changing the list itself.
 */
using System.Windows;
using System.Windows.Controls;
using jaltatro.Entity.AnswerCard;
using System.Collections.ObjectModel;

namespace jaltatro.CommonControl.AnswerCard
{
    /// <summary>
    /// AnswerCardQuestionListControl.xaml 的交互逻辑
    /// </summary>
    public partial class AnswerCardQuestionListControl : UserControl
    {
        /// <summary>
        /// The default ObservableCollection in the metadata is a single instance shared by every
        /// control that never sets QuestionList. Items added to that default on one control
        /// therefore show on all of them.
        /// </summary>
        public static readonly DependencyProperty QuestionListProperty =
            DependencyProperty.Register("QuestionList", typeof(ObservableCollection<AnswerCardStructureEntity>), typeof(AnswerCardQuestionListControl), new FrameworkPropertyMetadata(new ObservableCollection<AnswerCardStructureEntity>(), FrameworkPropertyMetadataOptions.AffectsArrange, new PropertyChangedCallback(QuestionListChanged)));
        public ObservableCollection<AnswerCardStructureEntity> QuestionList
        {
            get { return (ObservableCollection<AnswerCardStructureEntity>)GetValue(QuestionListProperty); }
            set { SetValue(QuestionListProperty, value); }
        }
        private static void QuestionListChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            AnswerCardQuestionListControl control = sender as AnswerCardQuestionListControl;
        }

        public static readonly DependencyProperty CanDeleteProperty =
            DependencyProperty.Register("CanDelete", typeof(bool), typeof(AnswerCardQuestionListControl), new PropertyMetadata(true));
        /// <summary>
        /// 是否显示删除题目按钮
        /// </summary>
        public bool CanDelete
        {
            get { return (bool)GetValue(CanDeleteProperty); }
            set { SetValue(CanDeleteProperty, value); }
        }

        /// <summary>
        /// 删除题目事件
        /// </summary>
        public event DeleteQuestionClickHandler DeleteQuestionClick;

        /// <summary>
        /// 删除子题目事件
        /// </summary>
        public event DeleteSubQuestionClickHandler DeleteSubQuestionClick;
        public AnswerCardQuestionListControl()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(AnswerCardQuestionListControl_Loaded);
        }

        /// <summary>
        /// This is assigned on Loaded rather than in the constructor. Until then the control
        /// inherits its parent's data context, and only afterwards do bindings resolve against the
        /// control itself.
        /// </summary>
        private void AnswerCardQuestionListControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.DataContext = this;
        }

        /// <summary>
        /// Only a button whose Tag holds an AnswerCardQuestionEntity raises the event. Other tags
        /// are ignored, and nothing happens when no handler is attached.
        /// </summary>
        private void DeleteSubQuestion_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn.Tag != null && btn.Tag is AnswerCardQuestionEntity)
            {
                AnswerCardQuestionEntity quest = btn.Tag as AnswerCardQuestionEntity;
                if (DeleteSubQuestionClick != null)
                {
                    DeleteSubQuestionClick(quest, quest.Parent);
                }
            }
        }
        private void BtnDelQuestion_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
