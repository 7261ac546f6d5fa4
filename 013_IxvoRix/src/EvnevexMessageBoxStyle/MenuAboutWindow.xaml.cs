/*
 * Borderless about window, centered on screen by its XAML, that shows the text passed to its
 * constructor and closes from its × button. It can be dragged from anywhere with the left button,
 * and mouse movement keeps the cursor visible. Either Show or ShowDialog can open it, because the
 * close button never sets a DialogResult.
 */
using System;
using System.Windows;
using System.Runtime.InteropServices;
using System.Windows.Input;

namespace IxvoRix.EvnevexMessageBoxStyle
{
    /// <summary>
    /// MenuAboutWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MenuAboutWindow : Window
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
        public MenuAboutWindow(string str)
        {
            InitializeComponent();
            message.Text = str;
            Loaded += MessageBox_Loaded;
            MouseDown += MessageBox_MouseDown;
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (ShowCursor(true) > 0)
            {
                ShowCursor(false);
            }
        }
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
   
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Close is used rather than DialogResult because setting DialogResult on a window
            // opened with Show throws InvalidOperationException.
            this.Close();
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
