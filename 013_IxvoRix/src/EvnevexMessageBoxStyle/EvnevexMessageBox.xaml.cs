/*
 * Borderless modal dialog whose static Show variants each build a fresh window. Each variant fills
 * and toggles parts of its XAML (the exten panel with radio choices and 确定/取消, or the copy panel),
 * blocks on ShowDialog and turns the bool? result into a MessageBoxResult. Every variant goes
 * through the application Dispatcher when one exists, so it can be called from a background
 * thread. The constructor records the rectangle of the window active at that moment, and Loaded
 * uses it to center the dialog over that window. Button handlers set DialogResult, which closes
 * the dialog and decides the result, and Select_Command records which radio was chosen for ShowScreenChoice.
 */
using System;
using System.Windows;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows.Controls;

namespace IxvoRix.EvnevexMessageBoxStyle
{
    /// <summary>
    /// EvnevexMessageBox.xaml 的交互逻辑
    /// </summary>
    public partial class EvnevexMessageBox : Window
    {
        /// <summary>
        /// Screen rectangle of whatever window was active when this dialog was constructed. It is
        /// filled before the dialog is shown, so it describes the caller's window.
        /// </summary>
        private WRect winRect;
        private bool isSave = false;
        private bool isAll = false;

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

        /// <summary>
        /// Name of the last clicked radio button, "one" or "two". It starts as "one" to match the
        /// radio checked in XAML, and ShowScreenChoice reads it after the dialog closes.
        /// </summary>
        public string SelectScreen = "one";

        public EvnevexMessageBox()
        {
            InitializeComponent();
            // Must run before the dialog is shown, because once shown the active window would be
            // the dialog itself.
            GetWindowRect(GetActiveWindow(), out winRect);
            Loaded += MessageBox_Loaded;
            MouseDown += MessageBox_MouseDown;
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // ShowCursor raises the Win32 cursor display count by one on every move, so a hidden
            // cursor reappears over the dialog once the count reaches zero.
            ShowCursor(true);
        }
        //设置对话框的位置
        private void MessageBox_Loaded(object sender, RoutedEventArgs e)
        {
            // ActualWidth is already sized to content at Loaded. Example: owner Left 100, Right
            // 900 and dialog width 400 give Left = 100 + (800 - 400) / 2 = 300.
            Left = winRect.Left + (winRect.Right - winRect.Left - ActualWidth) / 2;//ActualWidth为 FrameworkElement固定宽度
            // A dialog wider than its owner near the screen edge would get a negative Left, so it
            // is pinned to the left edge instead.
            if (Left < 0)
                Left = 0;
            // Same centering vertically, also clamped so the dialog never starts above the top of
            // the screen.
            Top = winRect.Top + (winRect.Bottom - winRect.Top - ActualHeight) / 2;
            if (Top < 0)
                Top = 0;
        }
        //实现鼠标拖动窗体功能
        private void MessageBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Lets the borderless window be dragged from anywhere on its surface; DragMove is
                // only valid while the left button is down.
                this.DragMove();
            }
        }
        public static MessageBoxResult Show(string mess)
        {
            // The dialog is created and shown inside this delegate, so both happen on whichever
            // thread runs it.
            Func<MessageBoxResult> func = delegate
            {
                EvnevexMessageBox msgEvent = new EvnevexMessageBox();
                msgEvent.message.Text = mess;
                msgEvent.exten.Visibility = Visibility.Collapsed;
                msgEvent.yes.Visibility = Visibility.Visible;
                msgEvent.no.Visibility = Visibility.Visible;
                bool? result = msgEvent.ShowDialog();
                // Only an explicit true maps to OK; false and null (window closed some other way)
                // give Cancel.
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
                // Invoke runs the delegate synchronously on the UI thread and returns its result
                // as object, hence the cast; the caller blocks until the dialog closes.
                return Application.Current.Dispatcher.Invoke(func);
            }
            else
            {
                // With no Application, the dialog is shown on the calling thread.
                return func();
            }

        }
        public static MessageBoxResult ShowWithTitle(string mess, string title, MessageBoxButton msgButton)
        {
            Func<MessageBoxResult> func = delegate
            {
                EvnevexMessageBox msgEvent = new EvnevexMessageBox();
                msgEvent.message.Text = mess;
                // Keeps the exten panel as declared, with the text in message and the window title
                // set; confirming gives Yes, anything else No.
                msgEvent.Title = title;
                bool? result = msgEvent.ShowDialog();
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

        public static MessageBoxResult ShowCloseOnly(string mess, string title, MessageBoxButton msgButton)
        {
            Func<MessageBoxResult> func = delegate
            {
                EvnevexMessageBox msgEvent = new EvnevexMessageBox();
                // Text goes to message1 in the copy panel. With ext1 hidden and no1 relabelled 关闭,
                // the only button left sets false, which yields No.
                msgEvent.message1.Text = mess;
                msgEvent.exten.Visibility = Visibility.Collapsed;
                msgEvent.copy.Visibility = Visibility.Visible;
                msgEvent.ext1.Visibility = Visibility.Collapsed;
                msgEvent.no1.Content = "关闭";
                bool? result = msgEvent.ShowDialog();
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
        public static MessageBoxResult Show(string mess, string title, MessageBoxButton msgButton)
        {
            Func<MessageBoxResult> func = delegate
            {
                EvnevexMessageBox msgEvent = new EvnevexMessageBox();
                // Swaps the exten panel for the copy panel: ext1 confirms (Yes) and no1 cancels
                // (No).
                msgEvent.message1.Text = mess;
                msgEvent.exten.Visibility = Visibility.Collapsed;
                msgEvent.copy.Visibility = Visibility.Visible;
                bool? result = msgEvent.ShowDialog();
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
        //此弹窗特殊需求
        public static MessageBoxResult ShowScreenChoice(string mess, string title, MessageBoxButton msgButton)
        {
            Func<MessageBoxResult> func = delegate
            {
                EvnevexMessageBox msgEvent = new EvnevexMessageBox();
                msgEvent.message.Text = mess;
                msgEvent.Title = title;

                bool? result = msgEvent.ShowDialog();
                if (result == true)
                {
                    // Example: clicking radio "two" and then 确定 sets SelectScreen to "two" and
                    // returns Yes; with "one", or the default, the result is OK. Cancel gives No
                    // whatever was chosen.
                    if (msgEvent.SelectScreen == "one")
                    {
                        return MessageBoxResult.OK;
                    }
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

        private void Ext_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the modal dialog, but the method still runs on and
            // records isSave.
            this.DialogResult = true;
            isSave = true;
        }

        private void Select_Command(object sender, RoutedEventArgs e)
        {
            RadioButton selected = sender as RadioButton;
            // The radio's x:Name becomes the selection, so renaming the radios in XAML changes
            // what ShowScreenChoice compares against.
            this.SelectScreen = selected.Name;
            selected.IsChecked = true;
        }

        /// <summary>
        /// Field order Left, Top, Right, Bottom matches the Win32 RECT that GetWindowRect fills; C#
        /// structs lay out sequentially by default.
        /// </summary>
        public struct WRect
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }
    }
}
