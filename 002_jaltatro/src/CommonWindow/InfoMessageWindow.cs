/*
 * Shows a draggable window with the operating system name and version and the course name and ID,
 * and a copy button that puts them on the clipboard. A help button opens a configured help page in
 * the default browser. The help button is shown only when a non-empty help URL is set. The OS
 * details are read when the window loads, and so is the toast helper that the copy and close
 * handlers use.
 */
using jaltatro.CommonWindow;
using jaltatro.Common;
using jaltatro.Help;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace jaltatro.CommonWindow
{
    /// <summary>
    /// 错误信息框
    /// </summary>
    public partial class InfoMessageWindow : Window
    {
        /// <summary>
        /// Win32 cursor display counter: each call adds or subtracts one and returns the new count,
        /// and the cursor is visible while the count is zero or above.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int ShowCursor(bool bShow);

        /// <summary>
        /// Created in the Loaded handler, so it stays null until the window has loaded.
        /// </summary>
        ToastHelp toast;
        private log4net.ILog logger = log4net.LogManager.GetLogger("InfoMessageWindow");

        string OSystemName;

        private string helpUrl = "";
        private string roomName = "";
        private string roomId = "";

        private double dpiScale = 1.0;

        /// <param name="id">课程ID</param>
        public InfoMessageWindow(string name,string id, double dpiScale, string helpUrl)
        {
            InitializeComponent();

            roomName = name;
            roomId = id;
            this.dpiScale = dpiScale;
            // A null URL stays null, so every later check uses IsNullOrEmpty.
            this.helpUrl = helpUrl == null ? null : helpUrl.Trim();

            this.Loaded += InfoMessageWindow_Loaded;
            this.MouseDown += MessageBox_MouseDown;
            this.Closed += InfoMessageWindow_Closed;
        }

        public void ChangeHelpUrl(string helpUrl)
        {
            // Unlike the Loaded handler, this adds no scheme, so btnSure_Click adds one again
            // before opening.
            this.helpUrl = helpUrl == null ? null : helpUrl.Trim();

            if (!string.IsNullOrEmpty(this.helpUrl))
            {
                btnOk.Visibility = Visibility.Visible;
            }
            else
            {
                btnOk.Visibility = Visibility.Collapsed;    
            }
        }

        private void InfoMessageWindow_Closed(object sender, EventArgs e)
        {
            // Null when the window closes without ever having loaded.
            if (toast != null)
            {
                toast.DestoryToast();
            }
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Forces the cursor visible without letting the counter climb. From -1 the call gives
            // 0 and is kept. From 0 it gives 1, which is then undone back to 0.
            if (ShowCursor(true) > 0)
            {
                ShowCursor(false);
            }
        }

        private void InfoMessageWindow_Loaded(object sender, RoutedEventArgs e)
        {
            toast = new ToastHelp(this, this.dpiScale);
            GetOSystem();

            info2.Text = roomName;
            info2.ToolTip = roomName;
            info22.Text = roomId;

            if (string.IsNullOrEmpty(helpUrl))
            {
                btnOk.Visibility = Visibility.Collapsed;
            }
            else
            {
                btnOk.Visibility = Visibility.Visible;

                if (!helpUrl.StartsWith("http://") && !helpUrl.StartsWith("https://"))
                {
                    helpUrl = "http://" + helpUrl;
                }
             
            }
        }

        private void MessageBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        public void setOSystemName(string oSystemName)
        {
            OSystemName = oSystemName;
            info1.Text = OSystemName;
            info1.ToolTip = OSystemName;
        }

        public void GetOSystem()
        {
            string oVersion = "";
            string oName = "";
            OsHelper.GetOSInfo(out oVersion,out oName);
            info11.Text = oVersion;
            setOSystemName(oName);
        }

        private void btnSure_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(this.helpUrl))
                {
                    string url = this.helpUrl;
                    if (!url.StartsWith("http://") && !url.StartsWith("https://"))
                    {
                        url = "http://" + url;
                    }
                    // Shell execution hands the URL to the default browser.
                    System.Diagnostics.Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
                }
                else
                {
                    EvnevexMessageBox.ShowOk("未配置在线咨询页面，请尝试从官网相关页面反馈", this, true);
                }
            }
            catch (Exception ex)
            {
                // Failures to launch are logged and not shown to the user.
                logger.Error("求助客服：" + ex.Message, ex);
            }

        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            Action action = () =>
            {
                toast.ShowToast("information","信息已复制");
            };
            // BeginInvoke queues the toast, so it runs after this handler has set the clipboard.
            this.Dispatcher.BeginInvoke(action);
            // The ID comes from the field, which holds the same value shown in info22.
            string content = "系统：" + info1.Text +  " 版本号：" + info11.Text  + " 课程名称：" + info2.Text + " 课程ID：" + roomId;
            Clipboard.SetDataObject(content);
        }
    }
}
