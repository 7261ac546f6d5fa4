/*
 * A string-content check box whose label can be edited in place. Hovering shows btnEdit unless
 * IsReadOnly or IsEdit is set. Clicking that button, or releasing the mouse on the label text,
 * enters edit mode: Content is copied into tbText and the text box is focused. When tbText loses
 * focus, which Enter tries to cause, the text is written back to Content. IsEdit is the shared
 * state that gates both the hover button and the commit, and Checked/Unchecked notifications are
 * re-raised with this control as the sender.
 */
using jaltatro.Common;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace jaltatro.CommonControl.Question
{
    /// <summary>
    /// EditableRectCheckBox.xaml 的交互逻辑
    /// </summary>
    public partial class EditableRectCheckBox : UserControl
    {
        /// <summary>
        /// Hides the inherited object-typed Content with a string property that defaults to an
        /// empty string, so the label and the edit box exchange plain text.
        /// </summary>
        public static new readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(string), typeof(EditableRectCheckBox), new PropertyMetadata(""));
        public new string Content { get => GetValue(ContentProperty) as string; set => SetValue(ContentProperty, value); }

        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(EditableRectCheckBox), new PropertyMetadata(false));
        public bool IsReadOnly { get => (bool)GetValue(IsReadOnlyProperty); set => SetValue(IsReadOnlyProperty, value); }

        public static readonly DependencyProperty IsEditProperty = DependencyProperty.Register("IsEdit", typeof(bool), typeof(EditableRectCheckBox), new PropertyMetadata(false));
        public bool IsEdit { get => (bool)GetValue(IsEditProperty); set => SetValue(IsEditProperty, value); }

        //设置选中值，全透时为null
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool?), typeof(EditableRectCheckBox), new PropertyMetadata(false));
        public new bool? IsChecked { get => (bool?)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }

        /// <summary>
        /// 选中事件
        /// </summary>
        public new event RoutedEventHandler Checked;
        /// <summary>
        /// 取消选中事件
        /// </summary>
        public new event RoutedEventHandler Unchecked;

        public EditableRectCheckBox()
        {
            InitializeComponent();
            this.MouseMove += EditableRectCheckBox_MouseMove;
            this.MouseLeave += EditableRectCheckBox_MouseLeave;
        }

        private void EditableRectCheckBox_MouseMove(object sender, MouseEventArgs e)
        {
            // The visibility check avoids setting Visibility again on every mouse-move event once
            // the button is already shown.
            if (!IsReadOnly && !IsEdit && btnEdit.Visibility != Visibility.Visible)
            {
                btnEdit.Visibility = Visibility.Visible;
            }
        }

        private void EditableRectCheckBox_MouseLeave(object sender, MouseEventArgs e)
        {
            // Hiding is skipped while editing because GoToEdit has already collapsed the button;
            // read-only controls never show it.
            if (!IsReadOnly && !IsEdit)
            {
                btnEdit.Visibility = Visibility.Collapsed;
            }
        }

        private void TbText_KeyDown(object sender, KeyEventArgs e)
        {
            //键盘回车响应
            if (e.Key == Key.Return)
            {
                // Calls Focus on the control itself; when that takes focus away from the text box,
                // TbText_LostFocus runs and commits the edit.
                this.Focus();
            }
        }

        private void TbText_LostFocus(object sender, RoutedEventArgs e)
        {
            // Without this guard, a focus loss outside edit mode would overwrite Content with the
            // empty text box contents.
            if (IsEdit)
            {
                IsEdit = false;
                this.Content = tbText.Text;
                // Clearing the box means the next GoToEdit starts only from the value it copies
                // in.
                tbText.Text = "";
            }
        }

        private void Ckb_Checked(object sender, RoutedEventArgs e)
        {
            // Passes this control as the sender, so subscribers see the composite control rather
            // than the object that raised the original event.
            Checked?.Invoke(this, e);
        }

        private void Ckb_Unchecked(object sender, RoutedEventArgs e)
        {
            Unchecked?.Invoke(this, e);
        }

        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            GoToEdit();
        }

        private void GoToEdit()
        {
            // IsEdit is set first, so the mouse handlers stop showing or hiding the edit button
            // while the text box is active.
            IsEdit = true;
            tbText.Text = Content;
            tbText.Focus();
            btnEdit.Visibility = Visibility.Collapsed;
        }

        private void InitTextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // GoToEdit is handed to DispatcherExtension.BeginInvokeLogged on this control's
            // dispatcher instead of being called inline from the mouse-up handler.
            DispatcherExtension.BeginInvokeLogged(this.Dispatcher, new Action(() =>
            {
                GoToEdit();
            }), null);
        }
    }
}
