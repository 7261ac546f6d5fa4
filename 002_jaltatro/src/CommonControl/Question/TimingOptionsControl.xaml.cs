/*
 * A timing option control that shows a Content text ending in a one-character suffix and lets the
 * value be edited as digits. When not read-only, hovering shows an edit button. Clicking that
 * button, or releasing the mouse on the initial text block, enters edit mode through GoToEdit,
 * which loads Content minus its last character into tbText. Leaving the text box commits the edit:
 * spaces are stripped, the suffix is appended again, IsEdit is cleared and EditEnd is raised.
 * Checked and Unchecked forward the inner button's events with this control as sender.
 */
using jaltatro.Common;
using jaltatro.Entity.Question;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace jaltatro.CommonControl.Question
{
    /// <summary>
    /// TimingOptionsControl.xaml 的交互逻辑
    /// </summary>
    public partial class TimingOptionsControl : UserControl
    {
        #region 依赖属性
        /// <summary>
        /// Hides UserControl.Content with a string property. The base Content that holds the visual
        /// tree is left untouched, so setting this one does not replace the layout.
        /// </summary>
        public static new readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(string), typeof(TimingOptionsControl), new PropertyMetadata(""));
        public new string Content
        {
            get { return (string)GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public static readonly DependencyProperty IsEditProperty =
          DependencyProperty.Register("IsEdit", typeof(bool), typeof(TimingOptionsControl), new PropertyMetadata(false));
        public bool IsEdit
        {
            get { return (bool)GetValue(IsEditProperty); }
            set { SetValue(IsEditProperty, value); }
        }

        /// <summary>
        /// Set to true by InitTextBlock_MouseLeftButtonUp before editing starts.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool?), typeof(TimingOptionsControl), new PropertyMetadata(false));
        public bool? IsChecked
        {
            get { return (bool?)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(TimingOptionsControl), new PropertyMetadata(false));
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public static readonly DependencyProperty GroupNameProperty =
            DependencyProperty.Register("GroupName", typeof(string), typeof(TimingOptionsControl), new PropertyMetadata(""));
        public string GroupName
        {
            get { return (string)GetValue(GroupNameProperty); }
            set { SetValue(GroupNameProperty, value); }
        }

        /// <summary>
        /// 选中
        /// </summary>
        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;
        public event RoutedEventHandler EditEnd;
        #endregion

        public TimingOptionsControl()
        {
            InitializeComponent();
            // Both hover handlers do nothing while IsReadOnly is true.
            this.MouseMove += EditableRectCheckBox_MouseMove;
            this.MouseLeave += EditableRectCheckBox_MouseLeave;
        }

        #region EditableRectCheckBox_MouseMove
        /// <summary>
        /// 鼠标移动事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EditableRectCheckBox_MouseMove(object sender, MouseEventArgs e)
        {
            if (!IsReadOnly)
            {
                // While editing, the button is left as it is; otherwise it is shown on hover.
                if (IsEdit)
                {
                }
                else
                {
                    if (btnEdit.Visibility != System.Windows.Visibility.Visible)
                    {
                        btnEdit.Visibility = System.Windows.Visibility.Visible;
                    }
                }
            }
        }

        #endregion

        #region EditableRectCheckBox_MouseLeave
        /// <summary>
        /// 鼠标移出
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EditableRectCheckBox_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!IsReadOnly)
            {
                if (IsEdit)
                {
                }
                else
                {
                    // Hidden keeps the button's layout space, so the row does not shift as the
                    // mouse moves in and out.
                    btnEdit.Visibility = System.Windows.Visibility.Hidden;
                }
            }
        }
        #endregion

        #region TbText_KeyDown
        /// <summary>
        /// 按下键盘时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TbText_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Enter requests focus on the control itself, so the text box loses focus and
                // TbText_LostFocus commits the edit.
                this.Focus();
            }
        }
        #endregion

        #region TbText_LostFocus
        /// <summary>
        /// 失去焦点时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TbText_LostFocus(object sender, RoutedEventArgs e)
        {
            // IsEdit is cleared first, so each edit commits only once.
            if (IsEdit)
            {
                IsEdit = false;
                // A blank or all-space entry keeps the old Content but still ends editing.
                if (!string.IsNullOrEmpty(tbText.Text.Trim()))
                {
                    string txt = tbText.Text.Trim();
                    // After Trim no space sits at position 0, so the loop removes every inner
                    // space; e.g. "1 2 0" becomes "120".
                    while (txt.IndexOf(' ') > 0)
                    {
                        txt = txt.Substring(0, txt.IndexOf(' ')) + txt.Substring(txt.IndexOf(' ') + 1);
                    }
                    // The suffix appended here is the last character that GoToEdit strips again.
                    Content = txt + "秒";
                }
                // Clearing tbText means the next edit starts from Content, not from leftover text.
                tbText.Text = "";
                EditEnd?.Invoke(this, e);
            }
        }

        #endregion

        #region BtnEdit_Click
        /// <summary>
        /// 点击编辑按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            GoToEdit();
        }

        /// <summary>
        /// 进入编辑
        /// </summary>
        private void GoToEdit()
        {
            IsEdit = true;
            // Drops the final character, the suffix appended on commit; an empty Content is used
            // as is.
            if (!string.IsNullOrEmpty(Content))
            {
                tbText.Text = Content.Substring(0, Content.Length - 1);
            }
            else
            {
                tbText.Text = Content;
            }
            tbText.Focus();
        }
        #endregion

        #region 初始化文本块 鼠标左键抬起事件（直接进入可编辑状态）
        /// <summary>
        /// 初始化文本块 鼠标左键抬起事件（直接进入可编辑状态）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InitTextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Selects the option first. GoToEdit is then queued through the Dispatcher with the
            // BeginInvokeLogged helper rather than run inline.
            IsChecked = true;
            Dispatcher.BeginInvokeLogged(new Action(() =>
            {
                GoToEdit();
            }));
        }
        #endregion

        #region Checked
        /// <summary>
        /// 选中
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rbtn_Checked(object sender, RoutedEventArgs e)
        {
            // Re-raised with this control as sender, not the inner button.
            Checked?.Invoke(this, e);
        }
        #endregion

        #region Unchecked
        /// <summary>
        /// 反选
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rbtn_Unchecked(object sender, RoutedEventArgs e)
        {
            Unchecked?.Invoke(this, e);
        }
        #endregion

        #region tbText_PreviewTextInput 输入框输入预处理，只允许输入数字
        /// <summary>
        /// 输入框输入预处理，只允许输入数字
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbText_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Input containing a non-digit is rejected by marking the event handled; e.g. "5"
            // passes, while "a" or "." is blocked.
            Regex re = new Regex("[^0-9]+");
            e.Handled = re.IsMatch(e.Text);
        }
        #endregion
    }
}
