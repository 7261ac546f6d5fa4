/*
 * Shows the blank entries of a fill-in question by handing the BlankList dependency property's
 * value straight to the lbBlankList list box whenever that property changes.
 */
using System.Windows;
using System.Windows.Controls;
using jaltatro.Entity.Question;
using System.Collections.Generic;

namespace jaltatro.CommonControl.AnswerCard
{
    /// <summary>
    /// AnswerCardBlankListControl.xaml 的交互逻辑
    /// </summary>
    public partial class AnswerCardBlankListControl : UserControl
    {
        public List<QuestionOptionEntity> BlankList
        {
            get { return (List<QuestionOptionEntity>)GetValue(BlankListProperty); }
            set { SetValue(BlankListProperty, value); }
        }

        /// <summary>
        /// The change callback fires only when a different list (or null) is assigned, which then
        /// replaces the list box's ItemsSource. Adding or removing entries in the same plain List
        /// does not trigger it.
        /// </summary>
        public static readonly DependencyProperty BlankListProperty =
            DependencyProperty.Register("BlankList", typeof(List<QuestionOptionEntity>), typeof(AnswerCardBlankListControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsArrange, new PropertyChangedCallback(BlankListChanged)));

        private static void BlankListChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            AnswerCardBlankListControl control = sender as AnswerCardBlankListControl;
            control.lbBlankList.ItemsSource = (List<QuestionOptionEntity>)e.NewValue;
        }
        public AnswerCardBlankListControl()
        {
            InitializeComponent();
            this.Loaded += AnswerCardBlankListControl_Loaded;
        }

        private void AnswerCardBlankListControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
