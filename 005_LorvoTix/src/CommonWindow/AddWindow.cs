/*
 * Modal dialog for adding courseware; after a true DialogResult, the caller reads FilePath and
 * ResType. The whiteboard button names a new board from an app-wide counter. The file button maps
 * the chosen file's extension to a courseware type and converts Word documents to PDF first.
 */
using jaltatro.Common;
using LorvoTix.Help;
using Microsoft.Win32;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace LorvoTix.CommonWindow
{
    /// <summary>
    /// 添加课件：新建白板或选择本地文件（Word转为PDF）
    /// </summary>
    public class AddWindow : Window
    {
        /// <summary>
        /// 选中的文件（白板时为白板名）
        /// </summary>
        public string FilePath { get; private set; }

        /// <summary>
        /// 课件类型：PPT、PDF、Image、Video、Audio、Whiteboard
        /// </summary>
        public string ResType { get; private set; }

        /// <summary>
        /// isAssistant only changes the title, and the whole layout is built in code.
        /// </summary>
        public AddWindow(bool isAssistant, bool isMeeting)
        {
            Title = isAssistant ? "助教添加课件" : "添加课件";
            Width = 300;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            StackPanel panel = new StackPanel { Margin = new Thickness(15) };
            Button btnWhiteboard = new Button { Content = "新建白板", Height = 30, Margin = new Thickness(0, 0, 0, 10) };
            btnWhiteboard.Click += btnWhiteboard_Click;
            Button btnFile = new Button { Content = "本地文件", Height = 30 };
            btnFile.Click += btnFile_Click;
            panel.Children.Add(btnWhiteboard);
            panel.Children.Add(btnFile);
            Content = panel;
        }

        private void btnWhiteboard_Click(object sender, RoutedEventArgs e)
        {
            // The counter is app-wide and incremented before use, so with two boards already
            // created the new one gets the number 3. Numbers are not reused.
            App.WhiteBoardCount++;
            FilePath = "白板" + App.WhiteBoardCount;
            ResType = Const.COURSE_TYPE_WHITEBOARD;
            // Setting DialogResult closes the modal dialog and makes ShowDialog return true.
            DialogResult = true;
        }

        private void btnFile_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog
            {
                Filter = "课件|*.ppt;*.pptx;*.pdf;*.doc;*.docx;*.jpg;*.jpeg;*.png;*.bmp;*.mp4;*.flv;*.avi;*.mov;*.mp3;*.wav;*.aac"
            };
            // Cancelling the file picker returns with this dialog still open and both properties
            // unchanged.
            if (dialog.ShowDialog(this) != true)
                return;
            string path = dialog.FileName;
            // The extension is lower-cased first, so .PDF and .pdf match alike.
            switch (Path.GetExtension(path).ToLower())
            {
                case ".ppt":
                case ".pptx":
                    ResType = Const.COURSE_TYPE_PPT; break;
                case ".pdf":
                    ResType = Const.COURSE_TYPE_PDF; break;
                case ".doc":
                case ".docx":
                    // Word files are replaced by the path of the converted PDF. If conversion
                    // fails, a message is shown and this dialog stays open.
                    path = new WordToPdfHelp().ConvertWordToPDF(path, true);
                    if (path == null)
                    {
                        MessageBox.Show(this, "Word文件转换失败");
                        return;
                    }
                    ResType = Const.COURSE_TYPE_PDF; break;
                case ".jpg":
                case ".jpeg":
                case ".png":
                case ".bmp":
                    ResType = Const.COURSE_TYPE_IMAGE; break;
                case ".mp3":
                case ".wav":
                case ".aac":
                    ResType = Const.COURSE_TYPE_AUDIO; break;
                // Any extension not listed above, including the filter's .mp4, .flv, .avi and
                // .mov, is treated as video.
                default:
                    ResType = Const.COURSE_TYPE_VIDEO; break;
            }
            FilePath = path;
            DialogResult = true;
        }
    }
}
