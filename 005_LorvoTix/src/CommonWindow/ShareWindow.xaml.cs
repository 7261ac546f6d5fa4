/*
 * Shows a sharing control window in one of three modes chosen by the constructor's type: 0 for
 * full screen, 1 for a region frame, and any other value for a single program. Only in region mode
 * does the window track its own moves, resizes and state changes. Each of those events sends the
 * frame's pixel rectangle to EvnevexCatureApi.SetWnd. Whichever way the window closes, closeShare
 * reports the mode that ended.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Interop;
using static LorvoTix.CommonInfo.InteractiveInfo;
using LorvoTix.CommonInfo;
using log4net;

namespace LorvoTix.CommonWindow
{
    /// <summary>
    /// ShareWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ShareWindow : Window
    {
        private ILog logger = log4net.LogManager.GetLogger("ShareWindow");

        /// <summary>
        /// Set once in the constructor and read again in Loaded and Closed.
        /// </summary>
        private int shareType = 0;
        private bool isExitThread = false;
        private bool isNoChange = true;
        /// <summary>
        /// Primary screen size in device-independent units, read once at construction and used to
        /// keep the region frame on screen.
        /// </summary>
        double screenWidth = 0;
        double screenHeight = 0;

        public delegate void CloseShare(object sender, int type);

        /// <summary>
        /// Raised from Window_Closed, which XAML wires to Closed, so listeners hear of every close,
        /// not only the button.
        /// </summary>
        public event CloseShare closeShare = null;

        public ShareWindow(int type)
        {
            InitializeComponent();

            this.Loaded += ShareWindow_Loaded;

            screenWidth = SystemParameters.PrimaryScreenWidth;
            screenHeight = SystemParameters.PrimaryScreenHeight;
            shareType = type;
            // Each branch shows exactly one of the three button grids.
            if (shareType == 0)
            {
                this.Title = "全屏幕分享";
                // 透明无边框覆盖工作区：未绘制处点击穿透，只留结束按钮
                this.WindowStyle = WindowStyle.None;
                this.AllowsTransparency = true;
                this.Background = Brushes.Transparent;
                this.Left = SystemParameters.WorkArea.Left;
                this.Top = SystemParameters.WorkArea.Top;
                gdProgram.Visibility = Visibility.Hidden;
                gdMin.Visibility = Visibility.Hidden;
                gdMax.Visibility = Visibility.Visible;
            }
            else if (shareType == 1)
            {
                this.Title = "区域分享";
                // FindResource throws if the style resource is absent.
                this.Style = (Style)this.FindResource("ScreenCaptureWindow");
                gdProgram.Visibility = Visibility.Hidden;
                gdMax.Visibility = Visibility.Hidden;
                gdMin.Visibility = Visibility.Visible;
                // 开在采集起点(0,0)，704x454像素换成逻辑单位
                this.Left = 0;
                this.Top = 0;
                this.Width = 704 / App.dpiScale;
                this.Height = 454 / App.dpiScale;
            }
            else
            {
                this.Title = "程序分享";
                this.SizeToContent = SizeToContent.WidthAndHeight;
                gdMax.Visibility = Visibility.Hidden;
                gdProgram.Visibility = Visibility.Visible;
                gdMin.Visibility = Visibility.Hidden;
            }
        }

        ~ShareWindow()
        {
        }

        private void ShareWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The HwndSource exists only once the window has a handle, so this cannot move into
            // the constructor.
            HwndSource source = (HwndSource)HwndSource.FromVisual(this);
            System.Windows.Interop.HwndTarget hwndTarget = source.CompositionTarget;
            hwndTarget.RenderMode = RenderMode.SoftwareOnly;

            // Only region mode hooks these handlers, so the other modes never call SetWnd.
            if (shareType == 1)
            {
                LocationChanged += new System.EventHandler(ShareWindow_LocationChanged);
                this.SizeChanged += new SizeChangedEventHandler(ShareWindow_SizeChanged);
                StateChanged += ShareWindow_StateChanged;
                ChangeShareSize();
            }
        }

        private void ShareWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                ChangeShareSize();
            }
            catch (Exception ex)
            {
                logger.Error("ShareWindow_SizeChanged Error:" + ex.Message, ex);
            }
        }

        private void ShareWindow_LocationChanged(object sender, EventArgs e)
        {
            try
            {
                if (WindowState == WindowState.Normal)
                {

                    // Deferred so the clamp runs after the current move event. Changing Left or
                    // Top raises LocationChanged again, and that second pass sends the corrected
                    // rectangle. For example, with screenWidth 1920, ActualWidth 704 and Left
                    // 1300, Left becomes 1216. The left edge is checked last, so a frame wider
                    // than the screen ends at 0.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (this.Left + this.ActualWidth > screenWidth)
                        {
                            this.Left = screenWidth - this.ActualWidth;
                        }
                        if (this.Top + this.ActualHeight > screenHeight)
                        {
                            this.Top = screenHeight - this.ActualHeight;
                        }

                        if (this.Left < 0)
                        {
                            this.Left = 0;
                        }
                        if (this.Top < 0)
                        {
                            this.Top = 0;
                        }
                    }));

                }
                // Runs at once with the unclamped position; the deferred clamp corrects it on the
                // next event.
                ChangeShareSize();
            }
            catch (Exception ex) {
                logger.Error("ShareWindow_LocationChanged Error:" + ex.Message, ex);
            }
        }

        private void ShareWindow_StateChanged(object sender, EventArgs e)
        {
            try
            {
                ChangeShareSize();
            }
            catch (Exception ex)
            {
                logger.Error("ShareWindow_StateChanged Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Converts the window's logical bounds to pixels with App.dpiScale and applies fixed edge
        /// offsets. Convert.ToInt32 rounds halves to even. With Left 100, Top 50, size 704x454 and
        /// scale 1.25, it calls SetWnd(129, 98, 872, 528). A minimized window sends nothing.
        /// </summary>
        private void ChangeShareSize()
        {
            if (this.WindowState == System.Windows.WindowState.Maximized)
            {
                int shareWidth = (int)SystemParameters.WorkArea.Width;
                int shareHeight = (int)SystemParameters.WorkArea.Height;
                EvnevexCatureApi.SetWnd(0, 36, Convert.ToInt32(shareWidth * App.dpiScale), Convert.ToInt32(shareHeight * App.dpiScale) - 40);
            }
            else if (this.WindowState == System.Windows.WindowState.Normal)
            {
                EvnevexCatureApi.SetWnd(Convert.ToInt32(this.Left * App.dpiScale) + 4, Convert.ToInt32(this.Top * App.dpiScale) + 36, Convert.ToInt32(this.ActualWidth * App.dpiScale) - 8, Convert.ToInt32(this.ActualHeight * App.dpiScale) - 40);
            }
        }

        private void gdMin_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            isExitThread = true;
            this.Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Sender is the window itself, and type is the mode given to the constructor.
            if (closeShare != null)
                closeShare(sender, shareType);
        }
    }
}
