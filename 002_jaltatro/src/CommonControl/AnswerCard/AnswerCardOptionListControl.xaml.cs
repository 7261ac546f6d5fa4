/*
 * Displays one answer-card question's options as check boxes and uses each option's IsRightAnswer
 * flag as the answer state. OptionList is pushed into lbOptionList by its change callback.
 * Checking an option of a single-choice or judge question clears the flag on every other option,
 * while multi-choice keeps all marks. IsReadOnly swallows mouse presses on items, and
 * GetSelectedOptions reads the marked options back.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using jaltatro.CommonControl.Question;
using jaltatro.Entity.Question;

namespace jaltatro.CommonControl.AnswerCard
{
    /// <summary>
    /// AnswerCardOptionListControl.xaml 的交互逻辑
    /// </summary>
    public partial class AnswerCardOptionListControl : UserControl
    {
        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(AnswerCardOptionListControl), new PropertyMetadata(false));
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        /// <summary>
        /// Defaults to Choose, so a control whose type is never set behaves as single-choice in
        /// OptionIiem_Checked.
        /// </summary>
        public static readonly DependencyProperty QuestionTypeProperty =
            DependencyProperty.Register("QuestionType", typeof(QuestionType), typeof(AnswerCardOptionListControl), new PropertyMetadata(QuestionType.Choose));
        public QuestionType QuestionType
        {
            get { return (QuestionType)GetValue(QuestionTypeProperty); }
            set { SetValue(QuestionTypeProperty, value); }
        }

        public static readonly DependencyProperty OptionListProperty =
            DependencyProperty.Register("OptionList", typeof(List<QuestionOptionEntity>), typeof(AnswerCardOptionListControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsArrange, new PropertyChangedCallback(OptionListChanged)));
        public List<QuestionOptionEntity> OptionList
        {
            get { return (List<QuestionOptionEntity>)GetValue(OptionListProperty); }
            set { SetValue(OptionListProperty, value); }
        }
        private static void OptionListChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            AnswerCardOptionListControl control = sender as AnswerCardOptionListControl;
            control.lbOptionList.ItemsSource = (List<QuestionOptionEntity>)e.NewValue;
        }

        public AnswerCardOptionListControl()
        {
            InitializeComponent();

            this.Loaded += AnswerCardOptionListControl_Loaded;
        }

        private void AnswerCardOptionListControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The sender's Tag must hold the QuestionOptionEntity it shows. Reference comparison
        /// decides which entries count as the others to clear: e.g. checking B among A, B and C
        /// sets A and C to false.
        /// </summary>
        private void OptionIiem_Checked(object sender, RoutedEventArgs e)
        {
            if (OptionList == null || OptionList.Count == 0)
                return;
            if (QuestionType == Question.QuestionType.Choose || QuestionType == Question.QuestionType.Judge)
            {
                CheckBox chk = sender as CheckBox;
                if (chk != null && chk.Tag is QuestionOptionEntity)
                {
                    QuestionOptionEntity option = chk.Tag as QuestionOptionEntity;
                    if (option != null)
                    {
                        foreach (QuestionOptionEntity opt in OptionList)
                        {
                            if (option != opt)
                                opt.IsRightAnswer = false;
                        }
                    }
                }
            }
        }

        private void OptionItem_Unchecked(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Marking the tunnelling preview event handled stops the press from reaching the item, so
        /// clicking cannot change its check state while IsReadOnly is true.
        /// </summary>
        private void OptionItem_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (IsReadOnly)
                e.Handled = true;
        }
        /// <summary>
        /// Returns a new list of the options whose IsRightAnswer is true, or an empty list when
        /// OptionList is null, so callers never receive null.
        /// </summary>
        public List<QuestionOptionEntity> GetSelectedOptions()
        {
            if (OptionList != null)
            {
                return OptionList.FindAll((o) => o.IsRightAnswer);
            }
            return new List<QuestionOptionEntity>();
        }
    }
}
