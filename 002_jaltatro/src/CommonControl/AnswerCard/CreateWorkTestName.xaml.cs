/*
 * Asks the user for a test name and reports the outcome through SaveTestNameClick: Cancel sends an
 * empty name, OK sends the trimmed name only when it is non-empty, and both paths clear the text
 * box afterwards.
 */
using jaltatro.CommonWindow;
using System.Windows;
using System.Windows.Controls;

namespace jaltatro.CommonControl.AnswerCard {
    /// <summary>
    /// CreateWorkTestName.xaml 的交互逻辑
    /// </summary>
    public partial class CreateWorkTestName : UserControl {
        public event OnAcWorkSaveTestNameClickHandler SaveTestNameClick;

        public CreateWorkTestName() {
            InitializeComponent();
        }

        /// <summary>
        /// 取消按钮点击事件。
        /// </summary>
        /// <param name="sender">点击了事件的按钮。</param>
        /// <param name="e">参数。</param>
        private void btnCancel_Click(object sender, RoutedEventArgs e) {
            SaveTestNameClick?.Invoke((int)OnAcWorkSaveTestNameParm.Cancel, "");
            txtTestName.Text = null;
        }

        /// <summary>
        /// 确定按钮点击事件。
        /// </summary>
        /// <param name="sender">点击了事件的按钮。</param>
        /// <param name="e">参数。</param>
        private void btnOk_Click(object sender, RoutedEventArgs e) {
            // Trimming makes whitespace-only input count as empty, so "  " becomes "" and is
            // rejected.
            var testName = txtTestName.Text.Trim();
            if (string.IsNullOrEmpty(testName)) {
                EvnevexMessageBox.ShowOk("作业名称不能为空", Window.GetWindow(this), true);
                // Returns without raising the event or clearing the box, so the user can correct
                // the entry.
                return;
            }
            SaveTestNameClick?.Invoke((int)OnAcWorkSaveTestNameParm.Ok, testName);
            txtTestName.Text = null;
        }
    }
}
