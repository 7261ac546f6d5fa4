/*
 * Handles window-level events for the home page and sets up the camera view and the pen tablet.
 * Minimizing and restoring hide and reshow the floating sub-windows, closing can be vetoed by
 * BeforeCloseHomePageWindow, and unhandled dispatcher exceptions are logged and marked handled.
 * The camera is either embedded in the layout or hosted in a floating panel window whose screen
 * rectangle is converted to pixels relative to the play area gdPlay. Pen-tablet events are passed
 * through the dispatcher to move the AI-locate marker and scroll the PDF or whiteboard viewers,
 * keeping static visible-band fractions in step with the scroll offsets. HypenConnect retries the
 * tablet connection, picks a ChangeType from the visible content view and calls OnBoardStart, and
 * LoadChatArea subscribes the chat area's events.
 */
using System;
using LorvoTix.Help;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using log4net;
using System.Timers;
using Xceed.Wpf.Toolkit;
using System.Windows.Media;
using System.Xml.Linq;
using System.Windows.Interop;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Threading;
using HyPenAssis;
using System.Windows.Controls.Primitives;
using jaltatro.CommonControl;
using jaltatro.CommonWindow;
using LorvoTix.CommonInfo;
using LorvoTix.CommonControl;
using LorvoTix.CommonWindow;
using jaltatro.Common;
using System.IO.Compression;
using System.Printing;
using Microsoft.Win32;
using jaltatro.Entity.CommonParams;
using jaltatro.CourseSub;
using System.Windows.Media.Effects;
using System.Windows.Ink;
using System.Net.Http;

namespace LorvoTix
{
    /// <summary>
    /// HomePageWindow.xaml 的交互逻辑
    /// </summary>
    public partial class HomePageWindow : Window
    {
        #region 主程序事件
        /// <summary>
        /// 窗口最小化和窗口还原事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HomePageWindow_StateChanged(object sender, EventArgs e)
        {
            // Any exception, including one from a sender that is not a Window, is caught and
            // logged below.
            try
            {
                // The as cast yields null for a non-Window sender. The next line then throws, and
                // the catch logs it.
                Window window = sender as Window;
                if (window.WindowState == WindowState.Minimized)//最小化
                {
                    // Sub-windows are hidden first, and then isMinimized records the state.
                    OnWindowMinimized4SubWindows();
                    isMinimized = true;
                }
                else if (window.WindowState == WindowState.Maximized || window.WindowState == WindowState.Normal)//还原
                {
                    isMinimized = false;
                    // classWindow follows the visibility of btnClass: it is reshown only while
                    // that button is visible. OnWindowNormal4SubWindows does not handle it.
                    if (btnClass.Visibility == Visibility.Visible)
                    {
                        classWindow.Show();
                        // Activation is queued rather than done inline, so it runs after the
                        // current handler returns and brings the class window to the front.
                        this.Dispatcher.BeginInvokeLogged(new Action(() =>
                        {
                            // 置前
                            classWindow.Activate();
                        }), null);
                    }
                    OnWindowNormal4SubWindows();
                }
            }
            catch (Exception ex)
            {
                logger.Error($"Window_StateChanged:{ex.Message}", ex);
            }
        }

        private void OnWindowMinimized4SubWindows()
        {
            #region 隐藏各子窗口

            // The same visibility, IsHide and IsShow tests guard the matching Show calls in
            // OnWindowNormal4SubWindows, so each pair stays symmetric.
            if (this.btnClass.Visibility == Visibility.Visible)
            {
                classWindow.Hide();
            }
            if (this.timerWindow != null)
            {
                this.timerWindow.Hide();
            }
            // audioWin is hidden only when its own IsHide flag is false.
            if (this.audioWin != null && !this.audioWin.IsHide)
            {
                this.audioWin.Hide();
            }
            if (this.aiSet.IsShow)
            {
                this.aiSet.Hide();
            }
            if (this.setHypenWindow != null && this.setHypenWindow.IsShow)
            {
                this.setHypenWindow.Hide();
            }

            // The null-conditional calls skip sub-windows that were never created.
            ansWin?.Hide();
            infowin?.Hide();
            cameraPanelWindow?.Hide();
            canvasToolWindow?.Hide();
            #endregion 
        }
        private void OnWindowNormal4SubWindows()
        {
            #region 还原子窗口
            // The timer window is reshown whenever it exists, with no visibility check.
            if (this.timerWindow != null)
            {
                this.timerWindow.Show();
            }
            if (this.audioWin != null && !this.audioWin.IsHide)
            {
                this.audioWin.Show();
            }
            if (this.aiSet.IsShow)
            {
                this.aiSet.Show();
            }
            if (this.setHypenWindow != null && this.setHypenWindow.IsShow)
            {
                this.setHypenWindow.Show();
            }

            ansWin?.Show();
            infowin?.Show();
            // The camera panel is reshown only when it is not marked IsHidden, so a panel the user
            // closed stays closed after a restore.
            if (cameraPanelWindow != null && !cameraPanelWindow.IsHidden)
            {
                cameraPanelWindow?.Show();
            }
            canvasToolWindow?.Show();
            #endregion
        }

        private void HomePageWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // isDirectClose skips the confirmation step entirely, and the close goes ahead.
                if (isDirectClose)
                    return;

                // A false result cancels the close. If BeforeCloseHomePageWindow throws, the
                // exception is logged, Cancel stays false and the window closes.
                bool b = BeforeCloseHomePageWindow();
                if (!b)
                {
                    e.Cancel = true;
                }
            }
            catch (Exception ex)
            {
                logger.Error($"Window_Closing:{ex.Message}", ex);
            }
        }

        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // ShowCursor(true) runs on every move. ShowCursor(false) follows only when that
                // call returned a value above zero, so a returned 1 is brought back down while a
                // returned 0 or -1 is kept.
                if (ShowCursor(true) > 0)
                {
                    ShowCursor(false);
                }
            }
            catch (Exception ex)
            {
                logger.Error($"Window_MouseMove Error:{ex.Message}", ex);
            }
        }
        #endregion

        /// <summary>
        /// 初始化摄像头，音视频控件
        /// 
        /// </summary>
        private void InitCameraViews()
        {
            // A new camera view is built on each call and configured before InitParams.
            camera = new CameraView();
            camera.JoinCode = App.AppParams.JoinCode;
            // Server URL, app key and partner id are set before InitParams so the camera can
            // upload images.
            camera.SetAppParams(App.serverUrl, App.appKey, App.partnerId);
            camera.CanUploadImage = true;
            // Uploaded snapshots are reported to Camera_OnUploadCameraImageCompleted, which sends
            // the image URL through messageApiHelper.
            camera.OnUploadCameraImageCompleted += Camera_OnUploadCameraImageCompleted;//摄像头上传图片通知
            StartCameraParams camParam = new StartCameraParams
            {
                CamHor = InteractiveInfo.CamHor,
                CamVer = InteractiveInfo.CamVer,
                Watermark = InteractiveInfo.CamWatermarkFilePath,
                WatermarkCameraPostion = InteractiveInfo.WatermarkCameraPostion//摄像头水印位置
            };
            camera.InitParams(InteractiveInfo.EvnevexCatureApi, InteractiveInfo.CurrentDevice, camParam, InteractiveInfo.CamDefUri);
            #region 窗口化摄像头
            // Screen mode 20 hosts the camera in a separate floating panel window and collapses
            // the layout's camera row and its bottom margin to zero height. Any other mode embeds
            // the camera directly in gdCamera.
            if (App.screenMode == 20)
            {
                cameraPanel = new CameraPanelControl(camera);
                cameraPanel.MaxButtonClick += CameraPanel_MaxButtonClick;
                cameraPanel.MinButtonClick += CameraPanel_MinButtonClick;
                cameraPanelWindow = new CameraPanelWindow(cameraPanel);
                // Both size and location changes recompute cameraPanelPositionInCanvas through the
                // same method.
                cameraPanelWindow.SizeChanged += CameraPanelWindow_SizeChanged;
                cameraPanelWindow.LocationChanged += CameraPanelWindow_LocationChanged;
                rowCamera.MaxHeight = 0;
                this.rowCameraMarginBottom.MaxHeight = 0;
                this.gdCameraAndSetting.Visibility = Visibility.Hidden;

            }
            else
            {
                gdCamera.Children.Add(camera);
            }
            #endregion
        }

        /// <summary>
        /// 摄像头面板最小化按钮的点击操作
        /// </summary>
        private void CameraPanel_MinButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                //摄像头窗口位置大小还原
                var dest = new WindowInteropHelper(cameraPanelWindow).Handle;
                // The bounds saved at maximize are in window units and are multiplied by
                // App.dpiScale for MoveWindow. For example, a saved left of 100 at dpiScale 1.5
                // becomes 150.
                jaltatro.Help.Win32API.MoveWindow(dest, (int)(cameraPanelWinLeft * App.dpiScale), (int)(cameraPanelWinTop * App.dpiScale), (int)(cameraPanelWinWidth * App.dpiScale), (int)(cameraPanelWinHeight * App.dpiScale), true);

                // setMaxOrMin(false) puts the panel's buttons back in their non-maximized state.
                cameraPanelWindow.setMaxOrMin(false);
            }
            catch (Exception ex)
            {
                logger.Error($"CameraPanel_MinButtonClick Error:{ex.Message}", ex);
            }
        }

        /// <summary>
        /// 摄像头面板最大化按钮的点击操作
        /// </summary>
        private void CameraPanel_MaxButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                //摄像头窗口位置大小记录
                cameraPanelWinWidth = cameraPanelWindow.ActualWidth;
                cameraPanelWinHeight = cameraPanelWindow.ActualHeight;

                // The pre-maximize bounds are kept in these four fields so the minimize button can
                // restore them later.
                cameraPanelWinTop = cameraPanelWindow.Top;
                cameraPanelWinLeft = cameraPanelWindow.Left;
                //摄像头窗口位置大小调整为绘图窗口大小
                var dest = new WindowInteropHelper(cameraPanelWindow).Handle;
                // The panel covers drawWindow, shifted up 2 units and grown by 2 in each dimension
                // before scaling. With drawWindow at Top 50, 800 by 600 and dpiScale 1.25, this
                // gives y 60, width 1002.5 truncated to 1002, and height 752.5 truncated to 752.
                jaltatro.Help.Win32API.MoveWindow(dest, (int)(drawWindow.Left * App.dpiScale), (int)((drawWindow.Top - 2) * App.dpiScale), (int)((drawWindow.ActualWidth + 2) * App.dpiScale), (int)((drawWindow.ActualHeight + 2) * App.dpiScale), true);
                cameraPanelWindow.setMaxOrMin(true);//设置摄像头面板最大化按钮的样式
            }
            catch (Exception ex)
            {
                logger.Error($"CameraPanel_MaxButtonClick Error:{ex.Message}", ex);
            }
        }

        /// <summary>
        /// 窗口化摄像头窗口位置改变处理
        /// 主要目的是随着窗口位置的改变，窗口化摄像头画面的大小和位置自动调整
        /// </summary>
        private void CameraPanelWindow_LocationChanged(object sender, EventArgs e)
        {
            try
            {
                // The result is cached in a field, so every move or resize keeps it current
                // without recomputing it elsewhere.
                cameraPanelPositionInCanvas = CalcCameraPanelPositionInCanvas();
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// 窗口化摄像头窗口大小改变处理
        /// 主要目的随着大小改变，摄像头视频大小自动调整
        /// </summary>
        private void CameraPanelWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                cameraPanelPositionInCanvas = CalcCameraPanelPositionInCanvas();
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// 计算窗口化摄像头的位置（相对于课件播放区的位置）
        /// 主要目的是为了以课件播放区为参照的相对位置（而不是显示器视图坐标系）传递给JS端，让标注与课件和窗口大小位置无关
        /// </summary>
        /// <returns>窗口化摄像头的位置（相对于课件播放区的位置）</returns>
        private System.Drawing.Rectangle CalcCameraPanelPositionInCanvas()
        {
            // Window positions are in window units, so they are scaled to pixels before being
            // converted into gdPlay coordinates.
            int left = (int)(cameraPanelWindow.Left * App.dpiScale);
            int top = (int)(cameraPanelWindow.Top * App.dpiScale);

            int width = (int)(cameraPanelWindow.ActualWidth * App.dpiScale);
            int height = (int)(cameraPanelWindow.ActualHeight * App.dpiScale);

            // The point is converted into gdPlay coordinates and then scaled by dpiScale again. At
            // dpiScale 1, a panel at screen (300, 200) over a gdPlay whose origin is at (100, 50)
            // gives (200, 150).
            Point position = gdPlay.PointFromScreen(new Point(left, top));
            position.X = position.X * App.dpiScale;
            position.Y = position.Y * App.dpiScale;
            // Width and height are scaled once and do not depend on where gdPlay is.
            return new System.Drawing.Rectangle((int)position.X, (int)position.Y, width, height);
        }
        /// <summary>
        /// 显示窗口化摄像头画面
        /// </summary>
        private void ShowCameraPanelWindow()
        {
            try
            {
                if (cameraPanelWindow != null)
                {
                    double width = cameraPanelWindow.Width;
                    double height = cameraPanelWindow.Height;

                    // The panel is placed 20 units in from gdPlay's right edge and 20 down from
                    // its top. For example, gdPlay 1000 wide with a 320-wide panel gives x 660,
                    // and a panel wider than gdPlay minus 20 is clamped to 0.
                    double right = gdPlay.ActualWidth - width - 20;
                    double top = 20;

                    right = right < 0 ? 0 : right;

                    // PointToScreen returns a screen point, which is divided by dpiScale to get
                    // the window's Left and Top.
                    Point p = gdPlay.PointToScreen(new Point(right, top));

                    cameraPanelWindow.Left = p.X / App.dpiScale;
                    cameraPanelWindow.Top = p.Y / App.dpiScale;

                    // The panel is owned by drawWindow when that window is visible, so the panel
                    // stays above it. Otherwise the main window owns it.
                    if (drawWindow != null && drawWindow.IsVisible)
                    {
                        cameraPanelWindow.Owner = drawWindow;
                    }
                    else
                    {
                        cameraPanelWindow.Owner = this;
                    }

                    // A Rate of 0 selects a 4:3 height and any other value 16:9. A width of 320
                    // gives 240 or 180.
                    if (InteractiveInfo.Rate == 0)
                    {
                        cameraPanelWindow.Height = cameraPanelWindow.Width * 0.75;
                    }
                    else
                    {
                        cameraPanelWindow.Height = cameraPanelWindow.Width * 0.5625;
                    }
                    // The panel is positioned and sized but then hidden, and isCameraExist records
                    // that it is ready.
                    cameraPanelWindow.HideWindow();
                    this.isCameraExist = true;
                }
            }
            catch (Exception ex)
            {
                logger.Error($"ShowCameraPanelWindow Error:{ex.Message}", ex);
            }
        }

        /// <summary>
        /// 上课计时器触发事件示例
        /// 
        /// </summary>
        private void ClassTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // System.Timers raises Elapsed on a thread-pool thread unless a synchronizing object
            // is set, so the label is updated through the dispatcher.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                var curTime = DateTime.Now;
                var timespan = curTime.Subtract(classStartTime);
                // hh is the hours component, not total hours, so an elapsed 25 hours 3 minutes
                // shows as 01:03:00.
                this.tblTimer.Text = timespan.ToString(@"hh\:mm\:ss");
            }));
        }

        /// <summary>
        /// 更多按钮显示处理
        /// 各个按键显示判断
        /// </summary>
        private void InitMoreButtonVisi()
        {
            // The More button shows when custom function buttons exist, or when the left panel's
            // actual width is at or below ShowMoreButtonWidth.
            IsShowMoreButton = HasCustomFunctionButton || splLeft.ActualWidth <= ShowMoreButtonWidth;
        }

        #region 异常处理
        /// <summary>
        /// 异常处理事件
        /// </summary>
        private void Current_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            logger.Error($"未处理异常:{e.Exception.Message}", e.Exception);
            // Only the first inner exception is logged separately, and deeper ones are left to the
            // outer exception's own log entry.
            if (e.Exception.InnerException != null)
                logger.Error($"未处理异常 InnerException:{e.Exception.InnerException.Message}", e.Exception.InnerException);

            // Marking the exception handled keeps the application running after any unhandled
            // UI-thread exception.
            e.Handled = true;//表明异常已被处理
        }
        #endregion

        /// <summary>
        /// 摄像头上传图片完成时触发的事件
        /// </summary>
        private async void Camera_OnUploadCameraImageCompleted(CameraView cameraView, string imgUrl)
        {
            try
            {
                // A false result shows a toast and logs, while thrown exceptions are only logged.
                // Either way the camera's own state is left unchanged.
                if (!await messageApiHelper.UpdateCamerImage(imgUrl))
                {
                    ShowToast("更新头像失败", "information");
                    logger.Info("更新头像调用消息接口失败");
                }
            }
            catch (Exception ex)
            {
                logger.Error($"Camera_OnUploadCameraImageCompleted Error:{ex.Message}", ex);
            }
        }
        /// <summary>
        /// 再次点名
        /// </summary>

        private async void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // A check-in id below zero means the call failed and App.checkInId keeps its old
            // value. Any id of zero or more replaces it.
            var checkInId = await messageApiHelper.RollCall(true, App.userCode);
            if (checkInId < 0)
            {
                logger.Info("再次点名调用消息接口失败");
                return;
            }
            else
            {
                App.checkInId = checkInId;
            }
        }

        #region 防止休眠息屏功能
        /// <summary>
        /// 阻止系统睡眠，阻止屏幕关闭
        /// 通知操作系统，此线程正在工作，不得休眠，或者关闭显示
        /// </summary>
        private void PreventForCurrentThread()
        {
            try
            {
                logger.Info("阻止系统睡眠，阻止屏幕关闭");
                // The request applies to the calling thread, so it should be made on the same
                // thread that later calls RestoreForCurrentThread.
                jaltatro.Help.SystemSleep.PreventForCurrentThread(true);
            }
            catch (Exception ex)
            {
                logger.Error($"阻止系统睡眠，阻止屏幕关闭{ex.Message}", ex);
            }
        }
        /// <summary>
        /// 恢复此线程曾经阻止的系统休眠和屏幕关闭
        /// </summary>
        private void RestoreForCurrentThread()
        {
            try
            {

                // Failures in both the prevent and restore calls are logged and swallowed, so
                // callers cannot tell whether sleep is blocked.
                jaltatro.Help.SystemSleep.RestoreForCurrentThread();
            }
            catch (Exception ex)
            {
                logger.Error($"恢复此线程曾经阻止的系统休眠和屏幕关闭{ex.Message}", ex);
            }
        }
        #endregion

        /// <summary>
        /// 初始化手写板连接
        /// </summary>
        private void IniHypenAssis()
        {
            try
            {
                //计算鼠标move的数据
                HyPenAssis.HyPenAssis.MoveSkipX = (int)Math.Ceiling(65535 / SystemParameters.PrimaryScreenWidth) * 2;
                // Each value is the ceiling of 65535 divided by the primary screen size, then
                // doubled. A 1920 by 1080 screen gives 34.13 rounded up to 35 and doubled to 70,
                // and 60.68 rounded up to 61 and doubled to 122.
                HyPenAssis.HyPenAssis.MoveSkipY = (int)Math.Ceiling(65535 / SystemParameters.PrimaryScreenHeight) * 2;

                // The status event is on the instance, while the location, screen-point,
                // save-point and relocate events are static. Each call to this method adds another
                // static subscription.
                hypenAssis = HyPenAssis.HyPenAssis.GetHyPenAssis();
                hypenAssis.OnPenStatusChange += HypenAssis_OnPenStatusChange;
                HyPenAssis.HyPenAssis.OnPenLocationChange += HypenAssis_OnPenLocationChange;
                HyPenAssis.HyPenAssis.OnPenLocationLeftChange += HypenAssis_OnPenLocationLeftChange;

                HyPenAssis.HyPenAssis.OnScreenPointChange += HyPenAssis_OnScreenPointChange;
                HyPenAssis.HyPenAssis.OnSavePointChange += HyPenAssis_OnSavePointChange;
                HyPenAssis.HyPenAssis.OnFirstMouseDownAfterAiLoacte += HyPenAssis_OnFirstMouseDownAfterAiLoacte;

                // Init runs only after every handler is attached, so no early event is missed.
                hypenAssis.Init();
            }
            catch (Exception ex)
            {
                logger.Error("初始化手写板异常", ex);
            }
        }

        private void HyPenAssis_OnFirstMouseDownAfterAiLoacte()
        {
            this.Dispatcher.BeginInvokeLogged(new Action(() =>
            {
                try
                {
                    // The relocate tip appears only while the setting allows it and drawWindow
                    // exists.
                    if (InteractiveInfo.Settings4NoMoreShow.IsShowRelocateTip)
                    {
                        if (drawWindow != null)
                        {
                            drawWindow.ShowRelocateTip();
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.Error($"OnFirstMouseDownAfterAiLoacte Error:{ex.Message}", ex);
                }
            }), null);
        }

        /// <summary>
        /// Subscribed in IniHypenAssis but leaves saved-point events without any effect.
        /// </summary>
        private void HyPenAssis_OnSavePointChange(HyPenAssis.OnSavePointChangeEventArgs args)
        {

        }

        /// <summary>
        /// 手写板AI定位完成后返回事件
        /// </summary>
        /// <param name="args"></param>
        private void HyPenAssis_OnScreenPointChange(HyPenAssis.OnScreenPointChangeEventArgs args)
        {
            logger.Info("HyPenAssis_OnScreenPointChange: " + args.ToString());
            // Type 3 ends AI locating. It sets ChangeType to "wrapai", clears isSettings and
            // ScrollHeightTop, sets HasAILocate and then restores the drawing tool on the UI
            // thread.
            if (args.type == 3)//ai结束了
            {

                String log = "智能定位结束{\"offsetX\":" + args.offsetX + ",\"offsetY\": " + args.offsetY + ",\"type\": " + args.type + "}}";
                logger.Info(log);

                HyPenAssis.HyPenAssis.ChangeType = "wrapai";

                isSettings = false;
                ScrollHeightTop = 0;
                HyPenAssis.HyPenAssis.HasAILocate = true;

                this.Dispatcher.BeginInvokeLogged(new Action(() =>
                {
                    // In mouse mode the pencil is selected, and otherwise the current canvas
                    // command is reset.
                    if (currentCanvasSelect == CanvasSelect.mouse)
                        SetCanvasCurrPencil();
                    else
                        ResetCurrCanvasCommand();
                }), null);

            }
            else if (args.type == 0)//ai 定位结束i
            {
                // Type 0 ends positioning without touching ChangeType or HasAILocate. The AI
                // border is hidden, and the tool is restored only when the video view is not
                // visible.
                logger.Info("args.type == 0定位结束");
                isSettings = false;
                this.Dispatcher.BeginInvokeLogged(new Action(() =>
                {
                    if (this.ucVideo.Visibility != Visibility.Visible)
                    {
                        if (currentCanvasSelect == CanvasSelect.mouse)
                            SetCanvasCurrPencil();
                        else
                            ResetCurrCanvasCommand();
                    }
                }), null);

                // Invoke blocks the calling thread until the border is hidden, unlike the queued
                // call above.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    aiSet.HideAiBorder();
                }));
            }
            else
            {
                // Any other type is an intermediate point. isSettings stays true and the marker
                // aiSet follows the point.
                var log = "智能定位点\"data\":{\"curtop\":" + args.curPtTop + ",\"curleft\": " + args.curPtLeft + ",\"type\": " + args.type + "}}";
                logger.Info(log);
                isSettings = true;
                this.Dispatcher.Invoke(new Action(() =>
                {
                    // The offsets are added to p0 in pixels, then divided by dpiScale and moved 20
                    // units up and left. With p0.Y 100, curPtTop 500 and dpiScale 1.25, Top
                    // becomes 600 / 1.25 - 20 = 460.
                    var topY = HyPenAssis.HyPenAssis.p0.Y + args.curPtTop;
                    var leftX = HyPenAssis.HyPenAssis.p0.X + args.curPtLeft;
                    if (HyPenAssis.HyPenAssis.AiType == "one")
                    {
                        aiSet.Top = (topY / App.dpiScale) - 20;
                    }
                    else
                    {
                        aiSet.Top = (topY / App.dpiScale) - 20;
                    }

                    //页面滚动条
                    if (ucPDF.Visibility == Visibility.Visible)
                    {
                        originTop = aiSet.Top;
                        if (HyPenAssis.HyPenAssis.AiType == "one")
                        {
                            // With AiType "one", a marker within the bottom 10% of the viewer
                            // scrolls the PDF down. With ActualHeight 800, ScrollHeightTop 0 and
                            // Top 760, 760 is above 720, so the offset becomes 760 - 800 + 80 =
                            // 40.
                            if (aiSet.Top > ucPDF.ActualHeight + ScrollHeightTop - ucPDF.ActualHeight * 0.1)//onetype防止计算的点过于底部按钮，于是进行向上滚动
                            {
                                var heightTmp = (aiSet.Top - (ucPDF.ActualHeight)) + ucPDF.ActualHeight * 0.1;
                                ucPDF.srcPdf.ScrollToVerticalOffset(heightTmp);

                            }
                            else if (aiSet.Top < ScrollHeightTop + HyPenAssis.HyPenAssis.p0.Y + ucPDF.ActualHeight * 0.1)
                            {

                                // Near the top, the PDF scrolls so the point sits 10% below the
                                // viewer's top, and negative offsets clamp to 0. With p0.Y 50,
                                // ActualHeight 800 and Top 100, the offset is 100 - 50 - 80 = -30,
                                // so 0.
                                var heightTmp = (aiSet.Top - HyPenAssis.HyPenAssis.p0.Y - ucPDF.ActualHeight * 0.1);
                                heightTmp = heightTmp > 0 ? heightTmp : 0;
                                ucPDF.srcPdf.ScrollToVerticalOffset(heightTmp);
                            }
                            else
                            {
                                // Otherwise no scroll happens, and the marker is moved up by the
                                // current scroll offset so it lines up with content already
                                // scrolled.
                                aiSet.Top = originTop - ScrollHeightTop;
                            }
                        }
                        else
                        {
                            aiSet.Top = originTop - ScrollHeightTop;
                        }
                    }
                    // Left uses the same 20-unit shift but no horizontal scroll correction, and
                    // originLeft keeps the result.
                    aiSet.Left = (leftX / App.dpiScale) - 20;
                    originLeft = aiSet.Left;
                }));
            }
        }
        /// <summary>
        /// 手写板连接状态改变而改变显示
        /// </summary>
        /// <param name="args"></param>
        private void HypenAssis_OnPenStatusChange(HyPenAssis.OnPenStatusChangeEventArgs args)
        {
            Action updateUi;
            // On disconnect, OverSetPoint runs right here on the event's thread, before the window
            // status update is queued.
            if (!args.Connected)
            {
                HyPenAssis.HyPenAssis.OverSetPoint();
                updateUi = () =>
                {
                    setHypenWindow.ChangeStatus(HyPenAssis.HyPenAssis.MacAddr, "close");
                };
                this.Dispatcher.BeginInvokeLogged(updateUi, null);
            }
            else
            {
                updateUi = () =>
                {
                    setHypenWindow.ChangeStatus(HyPenAssis.HyPenAssis.MacAddr, "open");
                };
                this.Dispatcher.BeginInvokeLogged(updateUi, null);
            }
        }

        /// <summary>
        /// 手写版上下滚动
        /// </summary>
        /// <param name="args"></param>
        private void HypenAssis_OnPenLocationChange(HyPenAssis.OnPenLocationChangeEventArgs args)
        {
            // Vertical scrolling is ignored while the tablet reports isSetting.
            if (!HyPenAssis.HyPenAssis.isSetting)
            {
                this.Dispatcher.BeginInvokeLogged(new Action(() =>
                {
                    String log = " HyPenAssis.HyPenAssis.ViewAreaBottom：" + HyPenAssis.HyPenAssis.ViewAreaBottom
                      + " HyPenAssis.HyPenAssis.ViewAreaTop:" + HyPenAssis.HyPenAssis.ViewAreaTop
                      + "data:" + args.Top;

                    if (ucPDF.Visibility == Visibility.Visible)
                    {
                        // args.Top is a fraction of content height, and ViewAreaTop and
                        // ViewAreaBottom are the visible band as fractions. The 5% margin is also
                        // the offset used when the point lies inside the band.
                        double topRate = ucPDF.imgPdf.Height * 0.05;
                        // With image height 2000, viewer 800 and args.Top 0.6 above a bottom of
                        // 0.4, the offset is 100 + 1200 - 800 = 500, under the 1200 cap. The point
                        // then sits 100 above the viewer's bottom.
                        if (args.Top > HyPenAssis.HyPenAssis.ViewAreaBottom)//当定位到底部的下方的时候，页面滚动条往下滚动
                        {
                            topRate = topRate + (args.Top)
                               * ucPDF.imgPdf.Height - ucPDF.srcPdf.ActualHeight;
                            if (topRate > ucPDF.imgPdf.Height - ucPDF.srcPdf.ActualHeight)
                            {
                                topRate = ucPDF.imgPdf.Height - ucPDF.srcPdf.ActualHeight;
                            }
                        }
                        if (args.Top < HyPenAssis.HyPenAssis.ViewAreaTop)//页面滚动条往上滚
                        {
                            // With the same sizes and args.Top 0.1 below a top of 0.25, the offset
                            // is 200 - 100 = 100, leaving the point 100 below the viewer's top.
                            topRate = (args.Top) * ucPDF.imgPdf.Height - topRate;
                            if (topRate < 0)
                            {
                                topRate = 0;
                            }
                        }

                        // The band fractions are rebuilt from the final offset so the next event
                        // compares against the new view. In the first example they become 0.25 and
                        // 0.65.
                        HyPenAssis.HyPenAssis.ViewAreaTop = topRate / ucPDF.imgPdf.Height;
                        HyPenAssis.HyPenAssis.ViewAreaBottom = (topRate + ucPDF.srcPdf.ActualHeight) / ucPDF.imgPdf.Height;
                        ScrollHeightTop = topRate;
                        logger.Info("页面往下滚动" + log);
                        ucPDF.srcPdf.ScrollToVerticalOffset(topRate);
                    }
                    else if (this.ucWhiteBoardSl.Visibility == Visibility.Visible)
                    {
                        // The whiteboard uses a 10% margin and takes the viewport size from
                        // ucWhiteBoardSl, but otherwise uses the same steps as the PDF branch.
                        double topRate = ucWhiteBoard.Height * 0.1;
                        if (args.Top > HyPenAssis.HyPenAssis.ViewAreaBottom)//当定位到底部的下方的时候，页面滚动条往下滚动
                        {
                            topRate = topRate + (args.Top)
                               * ucWhiteBoard.Height - ucWhiteBoardSl.ActualHeight;

                            if (topRate > ucWhiteBoard.Height - ucWhiteBoardSl.ActualHeight)
                            {
                                topRate = ucWhiteBoard.Height - ucWhiteBoardSl.ActualHeight;
                            }
                        }
                        if (args.Top < HyPenAssis.HyPenAssis.ViewAreaTop)//页面滚动条往上滚
                        {
                            topRate = (args.Top) * ucWhiteBoard.Height - topRate;
                            if (topRate < 0)
                            {
                                topRate = 0;
                            }
                        }
                        HyPenAssis.HyPenAssis.ViewAreaTop = topRate / ucWhiteBoard.Height;
                        HyPenAssis.HyPenAssis.ViewAreaBottom = (topRate + ucWhiteBoardSl.ActualHeight) / ucWhiteBoard.Height;
                        ScrollHeightTop = topRate;
                        logger.Info("白板页面往下滚动" + log);
                        ucWhiteBoardSl.ScrollToVerticalOffset(topRate);
                    }
                }), null);
            }

        }

        /// <summary>
        /// 手写版左右滚动
        /// </summary>
        /// <param name="args"></param>
        private void HypenAssis_OnPenLocationLeftChange(HyPenAssis.OnPenLocationChangeEventArgs args)
        {
            // Horizontal scrolling is not gated by isSetting. args.Top carries the horizontal
            // fraction here, and ViewAreaLeft and ViewAreaLeftBottom are the band's left and right
            // edges.
            this.Dispatcher.BeginInvokeLogged(new Action(() =>
            {
                String log = " HyPenAssis.HyPenAssis.ViewAreaLeftBottom：" + HyPenAssis.HyPenAssis.ViewAreaLeftBottom
                   + " HyPenAssis.HyPenAssis.ViewAreaLeft:" + HyPenAssis.HyPenAssis.ViewAreaLeft
                   + "data:" + args.Top;


                if (this.ucPDF.Visibility == Visibility.Visible)
                {
                    // With PDF width 1500, viewport 1000 and args.Top 0.9 past the right edge, the
                    // offset is 150 + 1350 - 1000 = 500, which equals the 500 cap.
                    double leftRate = ucPDF.imgPdf.Width * 0.1;
                    if (args.Top > HyPenAssis.HyPenAssis.ViewAreaLeftBottom)//当到达右边的时候
                    {
                        leftRate = leftRate + (args.Top)
                          * ucPDF.imgPdf.Width - ucPDF.srcPdf.ActualWidth;
                        if (leftRate > ucPDF.imgPdf.Width - ucPDF.srcPdf.ActualWidth)
                        {
                            leftRate = ucPDF.imgPdf.Width - ucPDF.srcPdf.ActualWidth;

                        }
                    }
                    if (args.Top < HyPenAssis.HyPenAssis.ViewAreaLeft)//页面滚动条往上滚
                    {
                        leftRate = (args.Top) * ucPDF.imgPdf.Width - leftRate;
                        if (leftRate < 0)
                        {
                            leftRate = 0;
                        }
                    }

                    // These fractions and ScrollWidthLeft are stored for the next horizontal
                    // event.
                    HyPenAssis.HyPenAssis.ViewAreaLeft = leftRate / ucPDF.imgPdf.Width;
                    HyPenAssis.HyPenAssis.ViewAreaLeftBottom = (leftRate + ucPDF.srcPdf.ActualWidth) / ucPDF.imgPdf.Width;
                    ScrollWidthLeft = leftRate;
                    logger.Info("页面左右滚动" + log);
                    ucPDF.srcPdf.ScrollToHorizontalOffset(leftRate);
                }
                else if (this.ucWhiteBoardSl.Visibility == Visibility.Visible)
                {
                    // The whiteboard branch repeats the steps with the board's width and
                    // ucWhiteBoardSl's viewport.
                    double leftRate = ucWhiteBoard.Width * 0.1;
                    if (args.Top > HyPenAssis.HyPenAssis.ViewAreaLeftBottom)//当到达右边的时候
                    {
                        leftRate = leftRate + (args.Top)
                          * ucWhiteBoard.Width - ucWhiteBoardSl.ActualWidth;
                        if (leftRate > ucWhiteBoard.Width - ucWhiteBoardSl.ActualWidth)
                        {
                            leftRate = ucWhiteBoard.Width - ucWhiteBoardSl.ActualWidth;

                        }
                    }
                    if (args.Top < HyPenAssis.HyPenAssis.ViewAreaLeft)//页面滚动条往上滚
                    {
                        leftRate = (args.Top) * ucWhiteBoard.Width - leftRate;
                        if (leftRate < 0)
                        {
                            leftRate = 0;
                        }
                    }

                    HyPenAssis.HyPenAssis.ViewAreaLeft = leftRate / ucWhiteBoard.Width;
                    HyPenAssis.HyPenAssis.ViewAreaLeftBottom = (leftRate + ucWhiteBoardSl.ActualWidth) / ucWhiteBoard.Width;
                    ScrollWidthLeft = leftRate;
                    logger.Info("白板页面左右滚动" + log);
                    ucWhiteBoardSl.ScrollToHorizontalOffset(leftRate);
                }
            }), null);
        }

        /// <summary>
        /// 重新连接手写板
        /// </summary>
        public async void HypenConnect()
        {
            try
            {
                int i = 0;
                // One attempt runs before the loop, and the loop retries after 1 s only while
                // attempts fail. That allows up to 5 attempts, and once one succeeds the remaining
                // iterations only log.
                var isFirstConnect = hypenAssis.FirstConnectHyPen();
                //尝试四次连接手写板
                while (i <= 3)
                {
                    i++;
                    logger.Info($"第{i}次尝试连接手写板结果：{isFirstConnect}");
                    if (isFirstConnect == false)
                    {
                        await Task.Delay(1000);
                        // The method returns without any further setup if the pen window was
                        // closed during the wait.
                        if (this.setHypenWindow != null && this.setHypenWindow.isClose) return;//等待时已取消连接
                        isFirstConnect = hypenAssis.FirstConnectHyPen();
                    }
                }
                // Setup continues even after all attempts fail, because OnBoardStart tries Connect
                // once more.
                logger.Info($"第{i}次尝试连接手写板结果：{isFirstConnect}");
                //根据是否连接成功或者已经连接，开始完成活动板功能的可用性
                hypenAssis.StartTimer();
                if (HyPenAssis.HyPenAssis.ChangeType != "answer")
                {
                    HyPenAssis.HyPenAssis.ChangeType = "wrap";
                }
                //让后开启手写板的功能区域
                if (this.ucImg.Visibility == Visibility.Visible)
                {
                    // The chain checks the image, PDF, video and whiteboard views in that order.
                    // The first three give "wrap", the whiteboard gives "wrapwhite", and none
                    // visible gives "auto" with horizontal direction.
                    HyPenAssis.HyPenAssis.ChangeType = "wrap";
                }
                else if (this.ucPDF.Visibility == Visibility.Visible)
                {
                    HyPenAssis.HyPenAssis.ChangeType = "wrap";
                }
                else if (this.ucVideo.Visibility == Visibility.Visible)
                {
                    HyPenAssis.HyPenAssis.ChangeType = "wrap";
                }
                else if (this.ucWhiteBoardSl.Visibility == Visibility.Visible)
                {
                    HyPenAssis.HyPenAssis.ChangeType = "wrapwhite";
                }
                else
                {
                    HyPenAssis.HyPenAssis.ChangeType = "auto";
                    HyPenAssis.HyPenAssis.Direction = "horizontal";
                }
                // thisApp may be null, in which case no connection callback is made.
                OnBoardStart();
                thisApp?.BusinessCallbacks.HypenConnectChanged(this, true);
            }
            catch (Exception ex)
            {
                logger.Error("HyPenstart" + ex.Message, ex);
            }
        }
        /// <summary>
        /// 断开手写版
        /// </summary>
        public void HypenDisConnect()
        {
            try
            {
                // If Dispose throws, the button reset below is skipped and the error is logged.
                hypenAssis.Dispose();
                //已断开：换回打开手写板按钮
                this.btnOpenPenBoard.Visibility = Visibility.Visible;
                this.btnOpenPenBoardSmall.Visibility = Visibility.Visible;
                this.btnClosePenBoard.Visibility = Visibility.Collapsed;
                this.btnClosePenBoardSmall.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                logger.Error("HypenDisConnect" + ex.Message, ex);
            }
        }
        /// <summary>
        /// 启动手写板连接
        /// </summary>
        private void OnBoardStart()
        {
            // When not connected, only a Connect result of 1 counts as success. Any other result
            // reports false and returns with the buttons unchanged.
            if (!hypenAssis.IsPenConnected)//如果没有连接，再次重连
            {
                int isConnect = hypenAssis.Connect();
                logger.Info("isConnect:" + isConnect);
                if (isConnect != 1)
                {
                    thisApp?.BusinessCallbacks.HypenConnectChanged(this, false);
                    return;
                }
                else
                {
                    thisApp?.BusinessCallbacks.HypenConnectChanged(this, true);
                    setHypenWindow.ChangeStatus(HyPenAssis.HyPenAssis.MacAddr, "open");
                    hypenAssis.IsClose = false;
                }
            }
            else //已经连接有重新打开关上
            {
                // An already connected pen is only marked open again, with IsClose cleared.
                setHypenWindow.ChangeStatus(HyPenAssis.HyPenAssis.MacAddr, "open");
                hypenAssis.IsClose = false;
            }
            //已连接：换成关闭手写板按钮
            this.btnOpenPenBoard.Visibility = Visibility.Collapsed;
            // Reached only after a successful or existing connection. Both the normal and small
            // variants swap from open to close.
            this.btnOpenPenBoardSmall.Visibility = Visibility.Collapsed;
            this.btnClosePenBoard.Visibility = Visibility.Visible;
            this.btnClosePenBoardSmall.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 加载聊天区域
        /// </summary>
        private void LoadChatArea()
        {
            // The user list is initialised before the role and user code are set on the chat area.
            InitUserList();
            chatArea.UserRole = App.UserRoleEnum;
            chatArea.MeUserCode = App.userCode;
            //设置聊天区域的菜单操作事件
            chatArea.KickUserMenuClick += ChatArea_KickUserMenuClick;
            // This one handler attaches to the online-user control directly, not to the chat area.
            chatArea.OnlineUserControl.OnRemoveBlackUserClick += OnlineUserControl_OnRemoveBlackUserClick;
            chatArea.BanndUserChatMenuClick += ChatArea_BanndUserChatMenuClick;
            chatArea.InviteUserMenuClick += ChatArea_InviteUserMenuClick;
            chatArea.OperateCameraMenuClick += ChatArea_OperateCameraMenuClick;
            chatArea.OperateMicMenuClick += ChatArea_OperateMicMenuClick;
            chatArea.OperateSpeakerSoundMenuClick += ChatArea_OperateSpeakerSoundMenuClick;
            chatArea.OnHandUpAgreeClick += ChatArea_OnHandUpAgreeClick;
            chatArea.IsStreamBreak += ChatArea_IsStreamBreak;
            chatArea.OnAllBannded += ChatArea_OnAllBannded;
            chatArea.OnNoticeTextEditClick += ChatArea_OnNoticeTextEditClick;
            chatArea.OnNoticeTextRemoveClick += ChatArea_OnNoticeTextRemoveClick;
            chatArea.OnSendChatMessage += ChatArea_OnSendChatMessage;
            chatArea.OnMsgItemResendClick += ChatArea_OnMsgItemResendClick;
            chatArea.EndSpeakingMenuClick += ChatArea_EndSpeakingMenuClick;
            chatArea.OnOpenLocalFile += ChatArea_OnOpenLocalFile;
            //聊天标签切换事件
            chatArea.ChangeTab += ChatArea_ChangeTab;
            //聊天图片上传完成时触发的事件
            chatArea.OnChatImageUploadCompleted += ChatArea_OnChatImageUploadCompleted;

            //搜索在线成员通知事件
            chatArea.OnOnlineUserSearch += ChatArea_OnOnlineUserSearch;
            // Remote settings are applied last, after every handler is attached.
            SetChatAreaFromRemoteSettings();
        }
    }
}
