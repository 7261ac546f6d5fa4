/*
 * Shows notice text in tbMessage, lets the user drag the window by its title area, and closes it
 * from btnClose.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace jaltatro.CommonWindow
{
    /// <summary>
    /// NoticeEditWindow.xaml 的交互逻辑
    /// </summary>
    public partial class NoticeEditWindow : Window
    {
        public NoticeEditWindow()
        {
            InitializeComponent();
            this.Loaded += NoticeEditWindow_Loaded;
        }

        public string NoticeText
        {
            get { return _NoticeText; }
            // Writes the value to tbMessage at once, so setting it after construction still
            // updates the display; null is shown as empty text, but the field keeps null.
            set
            {
                _NoticeText = value;
                if (_NoticeText != null)
                {
                    tbMessage.Text = _NoticeText;
                }
                else
                {
                    tbMessage.Text = "";
                }
            }
        }
        private string _NoticeText = "";
        /// <summary>
        /// On load, repeats the setter's null-to-empty copy into tbMessage.
        /// </summary>
        private void NoticeEditWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (NoticeText!=null)
            {
                tbMessage.Text =NoticeText;
            }
            else
            {
                tbMessage.Text = "";
            }
        }

       

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Title_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held; presses that originate on btnClose are skipped
            // so the button still gets its click.
            if (e.LeftButton == MouseButtonState.Pressed && e.OriginalSource != btnClose)
            {
                this.DragMove();
            }
        }
    }
}
