/*
 * Hosts a CameraPanelControl in a window that the user can drag anywhere and resize from four
 * corner grips while keeping a 4:3 or 16:9 aspect ratio. Dragging goes through DragMove in the
 * mouse-down handler, after which the mouse-up handler pulls the window back inside the
 * minLeft/minTop/maxLeft/maxTop bounds. Each corner grip follows the same three steps: mouse-down
 * records the opposite corner in screen coordinates, captures the mouse and seeds the size fields;
 * mouse-move recomputes the size around that fixed corner and moves the native window; mouse-up
 * applies the final rectangle and releases capture. All grips share the size fields and the window
 * handle taken on Loaded, and setMaxOrMin switches dragging, clamping and the grips off or on.
 */
using LorvoTix.CommonControl;
using LorvoTix.CommonInfo;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using jaltatro.Help;

namespace LorvoTix.CommonWindow
{
    /// <summary>
    /// CameraPanelWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CameraPanelWindow : Window
    {
        /// <summary>
        /// One flag per corner grip, set on that grip's mouse-down and cleared on its mouse-up; the
        /// matching MouseMove handler does nothing unless its flag is set.
        /// </summary>
        private bool isLTopPress = false;
        private bool isRTopPress = false;
        private bool isLBottomPress = false;
        private bool isRBottomPress = false;

        #region 定义变量
        /// <summary>
        /// These four hold the rectangle being built during a corner resize, in the same scaled
        /// units as PointToScreen results (WPF size times App.dpiScale), and are handed straight to
        /// MoveWindow.
        /// </summary>
        private double width;       //矩形拖动长宽，top，left边距
        private double height;
        private double left;
        private double top;
        /// <summary>
        /// The bounds are in WPF units; the mouse-up clamp compares them against screen points
        /// divided by App.dpiScale, and the resize handlers multiply their differences by
        /// App.dpiScale.
        /// </summary>
        public double minLeft { get; set; }
        public double minTop { get; set; }
        /// <summary>
        /// Defaults to the work area's width and height, so with minLeft and minTop at 0 the window
        /// is kept inside the work area.
        /// </summary>
        public double maxLeft { get; set; } = System.Windows.SystemParameters.WorkArea.Width;
        public double maxTop { get; set; } = System.Windows.SystemParameters.WorkArea.Height;
        /// <summary>
        /// Only the corner opposite the grip being dragged is recorded, and it stays fixed while
        /// the size changes.
        /// </summary>
        private Point rBottomPoint, lBottomPoint, rTopPoint, lTopPoint;     //鼠标最初按下的时候的位置，即控件右下角，左下角，右上角，左上角的绝对位置
        private double winActualWidth;            //window的实际宽高
        private double winActualHeight;

        /// <summary>
        /// While true, the drag and clamp handlers return at once and setMaxOrMin hides the grips.
        /// </summary>
        private bool isMax;
        #endregion
        /// <summary>
        /// The panel becomes a child of gdRoot; the handle used by MoveWindow is only available
        /// after Loaded fires.
        /// </summary>
        public CameraPanelWindow(CameraPanelControl cameraPanel)
        {
            InitializeComponent();
            Loaded += CameraPanelWindow_Loaded;
            gdRoot.Children.Add(cameraPanel);

            this.PreviewMouseLeftButtonDown += CameraPanelWindow_PreviewMouseLeftButtonDown;
            this.PreviewMouseLeftButtonUp += CameraPanelWindow_PreviewMouseLeftButtonUp;
            this.MouseDown += CameraPanelWindow_MouseDown;
            this.MouseLeftButtonUp += CameraPanelWindow_MouseLeftButtonUp;
        }

        /// <summary>
        /// Keeps the window inside the bounds after a drag. The top-left corner is checked first
        /// and the bottom-right second, so if the window is larger than the bounds the right/bottom
        /// rule wins. Example: maxLeft 1920, ActualWidth 400, right edge at 2000 gives Left = 1520.
        /// </summary>
        private void CameraPanelWindow_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (isMax) return;
            if(e.ChangedButton == MouseButton.Left)
            {
                //左上
                Point lt = new Point(0, 0);
                Point lt1 = this.PointToScreen(lt);

                // PointToScreen returns scaled screen coordinates, so dividing by App.dpiScale
                // brings them back to the units of minLeft and Left.
                if ((lt1.X / App.dpiScale) < minLeft)
                {
                    Left = minLeft;
                }
                if ((lt1.Y / App.dpiScale) < minTop)
                {
                    Top = minTop;
                }

                //右下
                Point rb = new Point(this.ActualWidth, this.ActualHeight);
                // Bottom-right corner in screen coordinates, taken after any change to Left or Top
                // made just above.
                Point rb1 = this.PointToScreen(rb);

                if ((rb1.X / App.dpiScale) > maxLeft)
                {
                    Left = maxLeft - this.ActualWidth;
                }
                if ((rb1.Y / App.dpiScale) > maxTop)
                {
                    Top = maxTop - this.ActualHeight;
                }
            }
        }

        #region 设置屏幕，状态
        public bool IsHidden { get; set; }
        public void ShowWindow()
        {
            IsHidden = false;
            this.Show();
        }

        public void HideWindow()
        {
            IsHidden = true;
            this.Hide();
        }
        # endregion
        /// <summary>
        /// Starts a window drag on a left press unless it began on a Button or Rectangle, so those
        /// elements keep their own click handling.
        /// </summary>
        private void CameraPanelWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (isMax) return;
            if (e.ChangedButton == MouseButton.Left)
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                    if (!(e.OriginalSource is Button) && !(e.OriginalSource is System.Windows.Shapes.Rectangle))
                    {
                        //窗体拖动之前先设置窗口的resizeMode属性属性为noResize
                        System.Windows.ResizeMode preResizeMode = ResizeMode;
                        // The previous ResizeMode is saved and restored after the drag.
                        if (ResizeMode != ResizeMode.NoResize)
                        {
                            ResizeMode = ResizeMode.NoResize;
                        }

                        this.UpdateLayout();
                        // DragMove returns only when the drag ends, so the lines after it run once
                        // the button is released.
                        DragMove();//可以直接调用，不需要使用鼠标左按钮params
                        // Calls the clamp directly because the release happens inside DragMove.
                        CameraPanelWindow_MouseLeftButtonUp(this, e);

                        if (ResizeMode != preResizeMode)
                        {
                            ResizeMode = preResizeMode;
                        }
                        this.UpdateLayout();
                    }
            }

        }

        /// <summary>
        /// Turns resizing back on after any left release that left the window in NoResize, whatever
        /// the mode was before the press.
        /// </summary>
        private void CameraPanelWindow_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)//检查左键是否停止按住
        {
            if (ResizeMode == ResizeMode.NoResize)
            {
                ResizeMode = ResizeMode.CanResize;
            }
        }

        /// <summary>
        /// Runs before the element handlers, so NoResize is in place by the time a drag or grip
        /// press starts.
        /// </summary>
        private void CameraPanelWindow_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)//检查左键是否按住
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                ResizeMode = ResizeMode.NoResize;
            }
        }

        /// <summary>
        /// Called from outside to switch between the maximized state and normal state; it only
        /// changes the flag and grip visibility, not the window size.
        /// </summary>
        public void setMaxOrMin(bool isMax)
        {
            this.isMax = isMax;
            if (this.isMax)
            {
                L_TopDown.Visibility = Visibility.Hidden;
                L_BottomDown.Visibility = Visibility.Hidden;
                R_TopDown.Visibility = Visibility.Hidden;
                R_BottomDown.Visibility = Visibility.Hidden;
            }
            else
            {
                L_TopDown.Visibility = Visibility.Visible;
                L_BottomDown.Visibility = Visibility.Visible;
                R_TopDown.Visibility = Visibility.Visible;
                R_BottomDown.Visibility = Visibility.Visible;
            }
        }

        #region 拖动
        /// <summary>
        /// The native handle is stored here for MoveWindow; before Loaded it stays IntPtr.Zero.
        /// </summary>
        private void CameraPanelWindow_Loaded(object sender, RoutedEventArgs e)
        {
            mHandle = new WindowInteropHelper(this).Handle;
        }

        private IntPtr mHandle = IntPtr.Zero;
        /// <summary>
        /// Size in pixels of the square at each corner that WndProc reports as a resize area.
        /// </summary>
        private readonly int agWidth = 12;


        /// <summary>
        /// Answers WM_NCHITTEST: a point within agWidth of a corner reports that corner's resize
        /// code, and every other point reports the caption, so the whole client area acts as a drag
        /// handle. Other messages are left unhandled.
        /// </summary>
        protected virtual IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            const int WM_NCHITTEST = 0x0084;
            if (msg == WM_NCHITTEST)
            {
                // The low 16 bits of lParam carry the cursor's screen X and the high bits its Y.
                mousePoint.X = (lParam.ToInt32() & 0xFFFF);
                mousePoint.Y = (lParam.ToInt32() >> 16);
                // Example: Top 100, Left 200, cursor at (205, 108) gives 8 <= 12 and 5 <= 12, so
                // the top-left code is returned. Corners are tested in the order top-left,
                // bottom-left, top-right, bottom-right.
                if (mousePoint.Y - Top <= agWidth && mousePoint.X - Left <= agWidth)
                {
                    handled = true;
                    return new IntPtr((int)HitTest.HTTOPLEFT);
                }
                if (ActualHeight + Top - mousePoint.Y <= agWidth && mousePoint.X - Left <= agWidth)
                {
                    handled = true;
                    return new IntPtr((int)HitTest.HTBOTTOMLEFT);
                }
                if (mousePoint.Y - Top <= agWidth && ActualWidth + Left - mousePoint.X <= agWidth)
                {
                    handled = true;
                    return new IntPtr((int)HitTest.HTTOPRIGHT);
                }
                if (ActualWidth + Left - mousePoint.X <= agWidth && ActualHeight + Top - mousePoint.Y <= agWidth)
                {
                    handled = true;
                    return new IntPtr((int)HitTest.HTBOTTOMRIGHT);
                }

                // Any point outside the four corner squares is marked handled and treated as the
                // caption.
                handled = true;
                return new IntPtr((int)HitTest.HTCAPTION);
            }
            return IntPtr.Zero;
        }

        Point mousePoint;

        //窗体调整大小
        private void L_TopDown_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Top-left grip: the bottom-right corner is the fixed anchor.
            rBottomPoint = this.PointToScreen(new Point(this.ActualWidth, this.ActualHeight));
            isLTopPress = true;
            // SubTree capture keeps MouseMove and MouseLeftButtonUp arriving at the grip even when
            // the cursor leaves it during the drag.
            Mouse.Capture(L_TopDown, CaptureMode.SubTree);
            // The current size and position are seeded in scaled units so that a release without
            // any movement reapplies the same rectangle.
            winActualWidth = this.ActualWidth * App.dpiScale;
            winActualHeight = this.ActualHeight * App.dpiScale;
            width = this.ActualWidth * App.dpiScale;
            height = this.ActualHeight * App.dpiScale;
            top = this.Top * App.dpiScale;
            left = this.Left * App.dpiScale;
        }

        private void L_TopDown_MouseMove(object sender, MouseEventArgs e)
        {
            if (isLTopPress)
            {
                // The cursor in screen coordinates, directly comparable with the stored anchor
                // point.
                Point tempPoint = this.PointToScreen(e.GetPosition(this));

                // Width grows as the cursor moves left of the fixed right edge.
                double x = rBottomPoint.X - tempPoint.X;
                // Width is at least 250 scaled units (375 at a scale of 1.5) and at most the
                // horizontal bound span.
                if (x <= 250 * App.dpiScale)
                {
                    width = 250 * App.dpiScale;
                }
                else
                {
                    width = x;
                    if (width > (maxLeft - minLeft) * App.dpiScale)
                    {
                        width = (maxLeft - minLeft) * App.dpiScale;
                    }
                }

                // InteractiveInfo.Rate 0 selects 4:3, anything else 16:9; example width 400 gives
                // height 300 or 225.
                if (InteractiveInfo.Rate == 0)
                {
                    height = width * 0.75;            //4：3比例
                }
                else
                {
                    height = width * 0.5625;            //16：9
                }
                // If the height would exceed the vertical span, height is capped and width
                // recomputed from it; a 600 span gives width 800 at 4:3 or about 1066.7 at 16:9.
                if (height > (maxTop - minTop) * App.dpiScale)
                {
                    height = (maxTop - minTop) * App.dpiScale;
                    if (InteractiveInfo.Rate == 0)
                    {
                        width = height / 0.75;            //4：3比例
                    }
                    else
                    {
                        width = height / 0.5625;            //16：9
                    }
                }
                // Left and top are both moved so the bottom-right corner stays where it was at
                // mouse-down.
                left = rBottomPoint.X - width;
                top = rBottomPoint.Y - height;
                // While dragging, the last MoveWindow argument is false; on release the same
                // rectangle is sent again with true.
                Win32API.MoveWindow(mHandle, (int)left, (int)top, (int)width, (int)height, false);
            }
        }

        private void L_TopDown_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The flag check keeps a release that did not start on this grip from moving the
            // window.
            if (this.isLTopPress)
            {
                this.isLTopPress = false;
                Win32API.MoveWindow(mHandle, (int)left, (int)top, (int)width, (int)height, true);
                Mouse.Capture(null);
            }
        }

        private void R_TopDown_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Top-right grip: the bottom-left corner is the anchor, so left keeps its seeded
            // value.
            lBottomPoint = this.PointToScreen(new Point(0, this.ActualHeight));
            isRTopPress = true;
            Mouse.Capture(R_TopDown, CaptureMode.SubTree);
            winActualWidth = this.ActualWidth * App.dpiScale;
            winActualHeight = this.ActualHeight * App.dpiScale;
            width = this.ActualWidth * App.dpiScale;
            height = this.ActualHeight * App.dpiScale;
            top = this.Top * App.dpiScale;
            left = this.Left * App.dpiScale;
        }

        private void R_TopDown_MouseMove(object sender, MouseEventArgs e)
        {
            if (isRTopPress)
            {
                Point tempPoint = this.PointToScreen(e.GetPosition(this));

                // Width grows as the cursor moves right of the fixed left edge.
                double x = tempPoint.X - lBottomPoint.X;
                if (x <= 250 * App.dpiScale)
                {
                    width = 250 * App.dpiScale;
                }
                else
                {
                    width = x;
                    if (width > (maxLeft - minLeft) * App.dpiScale)
                    {
                        width = (maxLeft - minLeft) * App.dpiScale;
                    }
                }

                if (InteractiveInfo.Rate == 0)
                {
                    height = width * 0.75;            //4：3比例
                }
                else
                {
                    height = width * 0.5625;            //16：9
                }
                if (height > (maxTop - minTop) * App.dpiScale)
                {
                    height = (maxTop - minTop) * App.dpiScale;
                    if (InteractiveInfo.Rate == 0)
                    {
                        width = height / 0.75;            //4：3比例
                    }
                    else
                    {
                        width = height / 0.5625;            //16：9
                    }
                }
                // Only top is recomputed, keeping the bottom edge fixed.
                top = lBottomPoint.Y - height;
                Win32API.MoveWindow(mHandle, (int)left, (int)top, (int)width, (int)height, false);
            }
        }

        private void R_TopDown_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.isRTopPress)
            {
                this.isRTopPress = false;
                Mouse.Capture(null);
                Win32API.MoveWindow(mHandle, (int)left, (int)top, (int)width, (int)height, true);
            }
        }

        private void L_BottomDown_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Bottom-left grip: the top-right corner is the anchor, so top keeps its seeded value.
            rTopPoint = this.PointToScreen(new Point(this.ActualWidth, 0));
            isLBottomPress = true;
            Mouse.Capture(L_BottomDown, CaptureMode.SubTree);
            winActualWidth = this.ActualWidth * App.dpiScale;
            winActualHeight = this.ActualHeight * App.dpiScale;
            width = this.ActualWidth * App.dpiScale;
            height = this.ActualHeight * App.dpiScale;
            top = this.Top * App.dpiScale;
            left = this.Left * App.dpiScale;
        }

        private void L_BottomDown_MouseMove(object sender, MouseEventArgs e)
        {
            if (isLBottomPress)
            {
                Point tempPoint = this.PointToScreen(e.GetPosition(this));

                // Width grows as the cursor moves left of the fixed right edge.
                double x = rTopPoint.X - tempPoint.X;
                if (x <= 250 * App.dpiScale)
                {
                    width = 250 * App.dpiScale;
                }
                else
                {
                    width = x;
                    if (width > (maxLeft - minLeft) * App.dpiScale)
                    {
                        width = (maxLeft - minLeft) * App.dpiScale;
                    }
                }

                if (InteractiveInfo.Rate == 0)
                {
                    height = width * 0.75;            //4：3比例
                }
                else
                {
                    height = width * 0.5625;            //16：9
                }
                if (height > (maxTop - minTop) * App.dpiScale)
                {
                    height = (maxTop - minTop) * App.dpiScale;
                    if (InteractiveInfo.Rate == 0)
                    {
                        width = height / 0.75;            //4：3比例
                    }
                    else
                    {
                        width = height / 0.5625;            //16：9
                    }
                }
                // Only left is recomputed, keeping the right edge fixed.
                left = rTopPoint.X - width;
                Win32API.MoveWindow(mHandle, (int)left, (int)top, (int)width, (int)height, false);
            }
        }

        private void L_BottomDown_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.isLBottomPress)
            {
                this.isLBottomPress = false;
                Mouse.Capture(null);
                Win32API.MoveWindow(mHandle, (int)left, (int)top, (int)width, (int)height, true);
            }
        }

        private void R_BottomDown_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Bottom-right grip: the top-left corner is the anchor, so left and top keep their
            // seeded values and only the size changes.
            lTopPoint = this.PointToScreen(new Point(0, 0));
            isRBottomPress = true;
            Mouse.Capture(R_BottomDown, CaptureMode.SubTree);
            winActualWidth = this.ActualWidth * App.dpiScale;
            winActualHeight = this.ActualHeight * App.dpiScale;
            width = this.ActualWidth * App.dpiScale;
            height = this.ActualHeight * App.dpiScale;
            top = this.Top * App.dpiScale;
            left = this.Left * App.dpiScale;
        }

        private void R_BottomDown_MouseMove(object sender, MouseEventArgs e)
        {
            if (isRBottomPress)
            {
                Point tempPoint = this.PointToScreen(e.GetPosition(this));

                // Width is the cursor's distance to the right of the fixed left edge.
                double x = tempPoint.X - lTopPoint.X;
                if (x <= 250 * App.dpiScale)
                {
                    width = 250 * App.dpiScale;
                }
                else
                {
                    width = x;
                    if (width > (maxLeft - minLeft) * App.dpiScale)
                    {
                        width = (maxLeft - minLeft) * App.dpiScale;
                    }
                }

                if (InteractiveInfo.Rate == 0)
                {
                    height = width * 0.75;            //4：3比例
                }
                else
                {
                    height = width * 0.5625;            //16：9
                }
                if (height > (maxTop - minTop) * App.dpiScale)
                {
                    height = (maxTop - minTop) * App.dpiScale;
                    if (InteractiveInfo.Rate == 0)
                    {
                        width = height / 0.75;            //4：3比例
                    }
                    else
                    {
                        width = height / 0.5625;            //16：9
                    }
                }
                // Left and top still hold the mouse-down values, so the window grows toward the
                // bottom-right.
                Win32API.MoveWindow(mHandle, (int)left, (int)top, (int)width, (int)height, false);
            }
        }

        private void R_BottomDown_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.isRBottomPress)
            {
                this.isRBottomPress = false;
                Mouse.Capture(null);
                // Capture is released before the final move; the top-left grip does these two
                // steps in the reverse order.
                Win32API.MoveWindow(mHandle, (int)left, (int)top, (int)width, (int)height, true);
            }
        }
        #endregion
    }
}
