/*
 * Asks for a PDF password and tests it by opening the file in the given MoonPdfPanel; the window
 * closes with true only when that open succeeds, otherwise it shows an error and stays open for
 * another try.
 */
using System.Windows;
using System.Windows.Controls;

namespace LorvoTix.CourseSub
{
    /// <summary>
    /// PDF密码对话框
    /// </summary>
    public partial class PdfPasswordDialog : Window
    {
        /// <summary>
        /// Holds the last submitted text, even when opening with it failed.
        /// </summary>
        public string Password { get; set; }

        public MoonPdfLib.MoonPdfPanel _pdfView;
        public string _filePath;
        public PdfPasswordDialog(MoonPdfLib.MoonPdfPanel pdfView, string filePath)
        {
            InitializeComponent();
            _pdfView = pdfView;
            _filePath = filePath;
            this.Loaded += PdfPasswordDialog_Loaded;
        }

        private void PdfPasswordDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // 设置焦点到密码框
            txtPassword.Focus();
            txtPassword.SelectAll(); // 选中所有文本
        }

        private void Submit_Click(object sender, RoutedEventArgs e)
        {
            Password = txtPassword.Password;
            try
            {
                // 使用提供的PDF密码打开文件
                _pdfView.OpenFile(_filePath, Password);
                // Setting DialogResult closes a window shown with ShowDialog, which then returns
                // true.
                DialogResult = true;
            }
            catch
            {
                // 显示错误提示，但不关闭窗口，而是允许用户重试
                lblMessage.Visibility = Visibility.Visible;
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes the dialog; ShowDialog returns false.
            DialogResult = false;
        }
    }
}
