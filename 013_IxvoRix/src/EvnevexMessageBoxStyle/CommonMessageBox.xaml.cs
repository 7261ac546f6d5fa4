/*
 * Borderless modal dialog centered on screen by its XAML, with a title line, a × close button, a
 * message, and either a single 确定 button or a 确定/取消 pair. The static Show methods build a new
 * instance and choose which button row is visible. They block on ShowDialog, going through the
 * application Dispatcher when one exists, and map the outcome: true from any confirm button
 * becomes OK or Yes, and false or null becomes Cancel or No. The window can be dragged from
 * anywhere, and the close button counts as a refusal.
 */
using System;
using System.Windows;
using System.Runtime.InteropServices;
using System.Windows.Input;

namespace IxvoRix.EvnevexMessageBoxStyle
{
    /// <summary>
    /// CommonMessageBox.xaml 的交互逻辑
    /// </summary>
    public partial class CommonMessageBox : Window
    {
        private WRect winRect;

        //获取窗体的位置信息
        [DllImport("user32.dll", EntryPoint = "GetActiveWindow", ExactSpelling = true, CharSet = CharSet.Auto)]
        public static extern IntPtr GetActiveWindow();
        [DllImport("user32.dll", EntryPoint = "GetWindowRect")]
        private static extern int GetWindowRect(
            IntPtr hwnd,
            out WRect lpRect
        );
        [DllImport("user32.dll", EntryPoint = "ShowCursor", CharSet = CharSet.Auto)]
        public static extern int ShowCursor(bool bShow);

        public CommonMessageBox()
        {
            InitializeComponent();
            Loaded += MessageBox_Loaded;
            MouseDown += MessageBox_MouseDown;
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Each move raises the Win32 cursor display count to zero, so a hidden cursor shows again
            // over the dialog; a rise above zero is taken back at once.
            if (ShowCursor(true) > 0)
            {
                ShowCursor(false);
            }
        }
        /// <summary>
        /// Placement is left to WindowStartupLocation=CenterScreen in XAML, so nothing is adjusted
        /// on load.
        /// </summary>
        private void MessageBox_Loaded(object sender, RoutedEventArgs e)
        {
        }
        //实现鼠标拖动窗体功能
        private void MessageBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
        public static MessageBoxResult Show(string mess)
        {
            Func<MessageBoxResult> func = delegate
            {
                CommonMessageBox msgEvent = new CommonMessageBox();
                // Single-button form: OkBtn is shown and the pair collapsed; confirming gives OK,
                // while closing with × gives Cancel.
                msgEvent.message.Text = mess;
                msgEvent.OkBtn.Visibility = Visibility.Visible;
                msgEvent.YesNoBtn.Visibility = Visibility.Collapsed;
                bool? result = msgEvent.ShowDialog();
                if (result == true)
                {
                    return MessageBoxResult.OK;
                }
                else
                {
                    return MessageBoxResult.Cancel;
                }
            };
            if (Application.Current != null)
            {
                return Application.Current.Dispatcher.Invoke(func);
            }
            else
            {
                return func();
            }

        }
        public static MessageBoxResult Show(string mess, string title, MessageBoxButton msgButton)
        {
            Func<MessageBoxResult> func = delegate
            {
                CommonMessageBox msgEvent = new CommonMessageBox();
                msgEvent.message.Text = mess;
                msgEvent.Title = title;
                // The title goes both to the window title and to the header text block, since the
                // window has no system title bar.
                msgEvent.messageBoxText.Text = title;

                // OK shows one button, and OKCancel or YesNo show the pair; any other value, such
                // as YesNoCancel, leaves both rows visible as declared in XAML.
                if (msgButton == MessageBoxButton.OK)
                {
                    msgEvent.OkBtn.Visibility = Visibility.Visible;
                    msgEvent.YesNoBtn.Visibility = Visibility.Collapsed;
                }
                else if (msgButton == MessageBoxButton.OKCancel || msgButton == MessageBoxButton.YesNo)
                {
                    msgEvent.OkBtn.Visibility = Visibility.Collapsed;
                    msgEvent.YesNoBtn.Visibility = Visibility.Visible;
                }
                bool? result = msgEvent.ShowDialog();
                // OkBtn and the pair's 确定 both set true, so even the OK-only form returns Yes here
                // rather than OK.
                if (result == true)
                {
                    return MessageBoxResult.Yes;
                }
                else
                {
                    return MessageBoxResult.No;
                }
            };
            if (Application.Current != null)
            {
                return Application.Current.Dispatcher.Invoke(func);
            }
            else
            {
                return func();
            }
        }
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void No_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void Cancel_Click(object sender, MouseButtonEventArgs e)
        {
            this.DialogResult = false;
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            // The × button returns false, which the Show methods report as Cancel or No.
            this.DialogResult = false;
        }

        public struct WRect
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }
    }
}
