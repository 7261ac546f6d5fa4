/*
 * Drives the teacher's live class from this window: starting and ending class, pushing the main
 * screen, screen sharing, the drawing board, courseware, settings, mic links and the answer tool.
 * The main stream is built in two halves that share foreBmp under a lock.
 * CompositionTarget_Rendering draws the course area, any PPT window and the board canvas on the UI
 * thread at up to about 15 frames a second and copies the pixels into foreBmp. PushStreamThread
 * hands a GDI bitmap of foreBmp, or of the frozen switchFrameBmp, to the capture API every 66 ms.
 * The isPush flag gates both halves: screen sharing clears it, and closing the share restarts
 * them.
 */
using jaltatro.Common;
using jaltatro.CommonWindow;
using jaltatro.CourseSub.DeviceTest;
using jaltatro.Entity.CommonParams;
using jaltatro.Entity.Question;
using jaltatro.Help;
using LorvoTix.CommonInfo;
using LorvoTix.CommonWindow;
using LorvoTix.CourseSub;
using LorvoTix.Entity.Room;
using LorvoTix.Help;
using LorvoTix.HelpWindows;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LorvoTix
{
    /// <summary>
    /// HomePageWindow.xaml 的交互逻辑
    /// </summary>
    public partial class HomePageWindow : Window
    {
        /// <summary>
        /// Starts at MinValue so the elapsed-time check in CompositionTarget_Rendering passes on
        /// the very first frame.
        /// </summary>
        private DateTime lastRenderTime = DateTime.MinValue;

        #region 窗口按钮

        private void btnMin_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 离开直播间前确认，确认后先下课、断开IM再关闭
        /// </summary>
        private bool BeforeCloseHomePageWindow()
        {
            // The prompt only changes wording when a class is running; both paths lead to the same
            // close sequence.
            var txt = "确定要离开直播间吗？";
            if (InteractiveInfo.IsStartClass)
            {
                txt = "正在上课，确定要离开直播间吗?";
            }
            // On Cancel nothing happens. On OK the actual close is deferred to the callback passed
            // to DoCloseHomePageWindow.
            if (EvnevexMessageBox.ShowDialog(txt, "提示", MessageBoxButton.OKCancel, this) == MessageBoxResult.OK)
            {
                DoCloseHomePageWindow(() =>
                {
                    isDirectClose = true;
                    this.Close();
                });
            }
            // Returns false in every case; the window is closed only through the callback, never
            // by this return value.
            return false;
        }

        /// <summary>
        /// 关闭窗口前：上课中先下课，再断开IM、停定时器，最后执行callback
        /// </summary>
        private void DoCloseHomePageWindow(Action callback)
        {
            // The teardown order is fixed. IM handlers are detached before Disconnect, so no
            // further messages reach this window while it closes, and the caller's callback runs
            // last, after timers are stopped.
            Action end = () =>
            {
                toast?.DestoryToast();
                App.ImClient.OnMessage -= ImClient_OnMessage;
                App.ImClient.OnKickedOut -= ImClient_OnKickedOut;
                App.ImClient.Disconnect(needLogoutIm, true);
                DisAllTimer();
                RestoreForCurrentThread();
                callback?.Invoke();
            };
            // During class, end is handed to ClassOverWhenExitClassroom instead of running here,
            // so the class-over step comes first.
            if (InteractiveInfo.IsStartClass)
            {
                ClassOverWhenExitClassroom(end);
            }
            else
            {
                end();
            }
        }

        private void ShowClassWindow()
        {
            // The class window is owned by this window and its button reuses btnClass_Click. It is
            // only shown while the main start-class button is visible.
            classWindow.Owner = this;
            classWindow.btnClass.Click += btnClass_Click;
            if (btnClass.Visibility == Visibility.Visible)
            {
                classWindow.Show();
            }
        }

        #endregion

        #region 上课、下课

        private async void btnClass_Click(object sender, RoutedEventArgs e)
        {
            // LimitButtonClick runs before the busy indicator appears. DoStartClass hides the
            // indicator itself on each outcome: push-address failure, success and exception.
            LimitButtonClick(btnClass);
            InitBusyWindow();
            busyWindow?.ShowBusyIndicator("启动上课中...");
            await DoStartClass(false);
        }

        private async void btnClassOver_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling the confirmation leaves the class running with no other side effect.
            if (EvnevexMessageBox.ShowDialog("确定要下课吗？", "提示", MessageBoxButton.OKCancel, this) != MessageBoxResult.OK)
            {
                return;
            }
            LimitButtonClick(btnClassOver);
            // RoomFinish runs only when DoClassOver reports success.
            if (await DoClassOver(false))
            {
                RoomFinish();
            }
        }

        /// <summary>
        /// 上课：取推流地址、开播，推主屏幕、摄像头和麦克风
        /// </summary>
        /// <param name="isSwitchClass">切换房间后的重新上课（不再发上课消息）</param>
        private async Task<bool> DoStartClass(bool isSwitchClass)
        {
            try
            {
                logger.Info(string.Format("开始上课...isSwitchClass={0}", isSwitchClass));
                var pushResult = await roomService.GetPushStream();
                // A response counts as successful when either code is 1 or success is set, but
                // data must also be present, because both push addresses are read from it.
                if (pushResult == null || !(pushResult.code == 1 || pushResult.success) || pushResult.data == null)
                {
                    await Dispatcher.InvokeAsync(() =>
                    {
                        busyWindow?.HideBusyIndicator();
                        EvnevexMessageBox.ShowDialog("上课前请确保您的网络正常", this);
                    });
                    return false;
                }
                InteractiveInfo.CourseUrl = pushResult.data.screenPushFlowAddress;
                InteractiveInfo.CameraUrl = pushResult.data.cameraPushFlowAddress;
                // A failed start-broadcast call is only logged; the class still starts and streams
                // are still pushed.
                var broadcast = await roomService.StartBroadcast();
                if (broadcast == null || broadcast.code != 1)
                {
                    logger.Info("开播接口调用失败");
                }

                // All UI and capture setup runs on the Dispatcher. IsStartClass is set first
                // because StartShare and SWin_closeShare check it.
                await Dispatcher.InvokeAsync(() =>
                {
                    InteractiveInfo.IsStartClass = true;
                    btnClass.Visibility = Visibility.Collapsed;
                    btnClassOver.Visibility = Visibility.Visible;
                    classWindow.Hide();

                    // StartMainPush reads gdPlay's current size, so it must run after the layout
                    // has settled.
                    StartMainPush();
                    if (!string.IsNullOrEmpty(InteractiveInfo.CurrentSpeaker))
                    {
                        InteractiveInfo.EvnevexCatureApi.StartSpk(InteractiveInfo.CurrentSpeaker);
                    }
                    InitializationMic();
                    // The camera is opened only when one is selected and isSwitchLeftClose is
                    // false. The capture flag and CameraIsOpen mirror whether the push actually
                    // started.
                    if (!string.IsNullOrEmpty(InteractiveInfo.CurrentCamera) && !isSwitchLeftClose)
                    {
                        isCameraPushing = camera.OpenCameraAndPush(InteractiveInfo.CameraUrl, InteractiveInfo.CurrentCamera, true, isSwitchLeftClose);
                        isCameraCapturing = isCameraPushing;
                        InteractiveInfo.CameraIsOpen = isCameraPushing;
                    }
                    InitializationCameraUI();

                    // classStartTime is taken just before classTimer starts, so elapsed time is
                    // measured from this moment.
                    classStartTime = DateTime.Now;
                    classTimer.Start();
                    StartCheckPushNetStatus();
                    busyWindow?.HideBusyIndicator();
                });

                // A class restarted after switching rooms skips the state message. A failed
                // message is only logged, and the business callback still fires.
                if (!isSwitchClass)
                {
                    bool isSuccess = await messageApiHelper.UpdateLiveClassState4Msg(true);
                    if (!isSuccess) logger.Info("上课调用消息接口失败");
                }
                thisApp?.BusinessCallbacks.LiveClassStarted(this);
                logger.Info("上课操作结束");
                return true;
            }
            catch (Exception ex)
            {
                logger.Error("DoStartClass Error:" + ex.Message, ex);
                // On any exception the busy indicator is hidden asynchronously and false is
                // returned, so the caller never sees the exception.
                Dispatcher.BeginInvokeLogged(new Action(() => busyWindow?.HideBusyIndicator()), null);
                return false;
            }
        }

        #endregion

        #region 主屏幕推流（画板与课件逐帧推送）

        /// <summary>
        /// 开始主屏幕推流：画面每帧绘制到foreBmp，由推流线程推送
        /// </summary>
        private void StartMainPush()
        {
            // The stream size is in device pixels; for example, 1280 DIPs at a dpiScale of 1.5
            // gives 1920.
            int w = Convert.ToInt32(gdPlay.ActualWidth * App.dpiScale);
            int h = Convert.ToInt32(gdPlay.ActualHeight * App.dpiScale);
            // The recorder is started at 15 frames a second, which matches the 66 ms pacing of the
            // render and push loops.
            InteractiveInfo.EvnevexCatureApi.StartRecordStream(15, w, h, InteractiveInfo.CourseUrl, InteractiveInfo.WatermarkUri, InteractiveInfo.WatermarkScreenPostion);
            // Forces the next render to draw at once instead of waiting out the 66 ms throttle.
            SetForeKeyFrame();
            // While sharing, only the recorder is started. SWin_closeShare starts the push thread
            // once the share ends.
            if (!InteractiveInfo.IsShare)
            {
                StartPushThread();
            }
        }

        /// <summary>
        /// 开始逐帧推送画板画面（共享结束后也由此恢复）
        /// </summary>
        private void StartPushThread()
        {
            // The isPush guard prevents a second push thread. RePushMainStream therefore restarts
            // only the recorder and keeps the thread that is already running.
            if (isPush)
            {
                return;
            }
            isPush = true;
            playThread = new Thread(PushStreamThread);
            // The push thread is given a single-threaded apartment before it starts.
            playThread.SetApartmentState(ApartmentState.STA);
            playThread.Start();
            // Removing the handler first keeps a repeated start from attaching
            // CompositionTarget_Rendering twice.
            CompositionTarget.Rendering -= CompositionTarget_Rendering;
            CompositionTarget.Rendering += CompositionTarget_Rendering;
        }

        private void RePushMainStream()
        {
            Dispatcher.BeginInvokeLogged(new Action(() =>
            {
                try
                {
                    logger.Info("RePushMainStream");
                    // The recorder is stopped before StartMainPush starts it again with the
                    // current size and URL.
                    InteractiveInfo.EvnevexCatureApi.StopRecordStream();
                    StartMainPush();
                }
                catch (Exception ex)
                {
                    logger.Error("RePushMainStream Error:" + ex.Message, ex);
                }
            }), null);
        }

        private void RePushCameraStream()
        {
            Dispatcher.BeginInvokeLogged(new Action(() =>
            {
                try
                {
                    logger.Info("RePushCameraStream");
                    // Only a camera that is already pushing is restarted. It is closed and
                    // reopened with the same URL and device.
                    if (!isCameraPushing)
                    {
                        return;
                    }
                    camera.CloseCameraAndPush(true, false);
                    isCameraPushing = camera.OpenCameraAndPush(InteractiveInfo.CameraUrl, InteractiveInfo.CurrentCamera, true, isSwitchLeftClose);
                }
                catch (Exception ex)
                {
                    logger.Error("RePushCameraStream Error:" + ex.Message, ex);
                }
            }), null);
        }

        /// <summary>
        /// 画面变化，下一帧立即绘制
        /// </summary>
        private void SetForeKeyFrame()
        {
            needForeKeyFrame = true;
        }

        /// <summary>
        /// 每帧（至多15帧/秒，画面变化时立即）把课件区与画板绘制到foreBmp
        /// </summary>
        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            // Nothing is drawn while pushing is off (for example during a share), while the window
            // is minimized, or before renderBmp exists.
            if (!isPush || isMinimized || renderBmp == null)
            {
                return;
            }
            DateTime now = DateTime.Now;
            // Throttles to about 15 frames a second. For example, if 40 ms have passed and no key
            // frame is pending, this frame is skipped; once 66 ms have passed, or a key frame is
            // pending, it is drawn.
            if (!needForeKeyFrame && (now - lastRenderTime).TotalMilliseconds < 66)
            {
                return;
            }
            try
            {
                renderBmp.Clear();
                DrawingVisual dv = new DrawingVisual();
                using (DrawingContext dc = dv.RenderOpen())
                {
                    // Drawing is scaled by dpiScale, so content laid out in DIPs fills the
                    // pixel-sized renderBmp.
                    dc.PushTransform(new ScaleTransform(App.dpiScale, App.dpiScale));
                    Rect playRect = new Rect(gdPlay.RenderSize);
                    // An absolute viewbox at gdPlay's own size with Stretch.None copies the course
                    // area one to one, without scaling it into the brush.
                    dc.DrawRectangle(new VisualBrush(gdPlay) { ViewboxUnits = BrushMappingMode.Absolute, Viewbox = playRect, Stretch = Stretch.None }, null, playRect);
                    // pptView's content is cast to ElreVio.PPTHwndHost; a zero handle means no PPT
                    // window is showing.
                    IntPtr pptHwnd = pptView == null ? IntPtr.Zero : ((ElreVio.PPTHwndHost)pptView.Content).pptHwnd;
                    if (pptHwnd != IntPtr.Zero)
                    {
                        //PPT是原生窗口，RenderTargetBitmap拍不到，从其窗口DC复制
                        int w = Convert.ToInt32(pptView.ActualWidth * App.dpiScale);
                        // The copy size is in device pixels, while the destination rectangle below
                        // stays in DIPs because the DPI transform is already pushed.
                        int h = Convert.ToInt32(pptView.ActualHeight * App.dpiScale);
                        IntPtr hdcSrc = GetWindowDC(pptHwnd);
                        IntPtr hdcMem = CreateCompatibleDC(hdcSrc);
                        IntPtr hBmp = CreateCompatibleBitmap(hdcSrc, w, h);
                        IntPtr hOld = SelectObject(hdcMem, hBmp);
                        BitBlt(hdcMem, 0, 0, w, h, hdcSrc, 0, 0, CopyPixelOperation.SourceCopy);
                        // The previous bitmap is selected back into the memory DC before it is
                        // deleted, and the window DC is released with the same handle it came
                        // from.
                        SelectObject(hdcMem, hOld);
                        DeleteDC(hdcMem);
                        ReleaseDC(pptHwnd, hdcSrc);
                        dc.DrawImage(System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBmp, IntPtr.Zero, Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions()),
                            new Rect(pptView.TranslatePoint(new System.Windows.Point(0, 0), gdPlay), pptView.RenderSize));
                        // hBmp is deleted only after it has been drawn into the drawing context.
                        DeleteObject(hBmp);
                    }
                    // vbDrawWindow is null until SetBing runs from AddDraw, so the board is only
                    // drawn once it exists.
                    if (vbDrawWindow != null)
                    {
                        //画板窗口与gdPlay重合：画布按其在画板窗口中的位置原样绘制
                        Rect inkRect = new Rect(drawWindow.srcCav.RenderSize);
                        vbDrawWindow.Viewbox = inkRect;
                        dc.PushTransform((Transform)drawWindow.srcCav.TransformToAncestor(drawWindow));
                        dc.DrawRectangle(vbDrawWindow, null, inkRect);
                    }
                }
                renderBmp.Render(dv);
                // foreBmp is the lock shared with PushStreamThread and CaptureSwitchFrame, so a
                // frame is never read while it is half written.
                lock (foreBmp)
                {
                    Rectangle rect = new Rectangle(0, 0, foreBmp.Width, foreBmp.Height);
                    BitmapData data = foreBmp.LockBits(rect, ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
                    // The whole bitmap is copied in one call, so renderBmp and foreBmp must share
                    // the same pixel size. The buffer length is stride times height, for example
                    // 7680 × 1080 for a 1920-pixel-wide frame at 4 bytes per pixel.
                    renderBmp.CopyPixels(Int32Rect.Empty, data.Scan0, data.Stride * data.Height, data.Stride);
                    foreBmp.UnlockBits(data);
                }
                // Once gdPlay is visible again, the push thread goes back from the frozen switch
                // frame to live frames.
                if (gdPlay.IsVisible)
                {
                    isPushingSwitchFrame = false;
                }
                // The key-frame request and the timestamp are cleared only after a successful
                // draw; an exception leaves a pending key frame in place.
                needForeKeyFrame = false;
                lastRenderTime = now;
            }
            catch (Exception ex)
            {
                logger.Error("CompositionTarget_Rendering Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 推流线程：每66毫秒推送一帧（切换摄像头到主屏时推送切换前的画面）
        /// </summary>
        private void PushStreamThread()
        {
            // The loop exits at the next check after isPush is cleared, for example by StartShare.
            while (isPush)
            {
                try
                {
                    IntPtr hbitmap;
                    lock (foreBmp)
                    {
                        // Only the GDI bitmap creation happens under the lock; the push itself
                        // runs outside it, so the render loop is not blocked by the push.
                        hbitmap = (isPushingSwitchFrame ? switchFrameBmp : foreBmp).GetHbitmap();
                    }
                    EvnevexCaptureApi.PushVideoFrame(hbitmap, -1, -1);
                    // Each frame gets its own GDI handle, which is deleted right after being
                    // pushed.
                    EvnevexCaptureApi.DeleteObject(hbitmap);
                    pushCurrentTime = DateTime.Now;
                }
                catch (Exception ex)
                {
                    logger.Error("PushStreamThread Error:" + ex.Message, ex);
                }
                // A 66 ms sleep gives roughly 15 pushes a second, whether or not a new frame was
                // drawn.
                Thread.Sleep(66);
            }
        }

        /// <summary>
        /// 摄像头切到主屏前，保存当前主屏画面（hRightBitmap为其句柄）
        /// </summary>
        private void CaptureSwitchFrame()
        {
            lock (foreBmp)
            {
                // The copy is made under the same lock as rendering, so the frozen frame is a
                // complete picture.
                using (Graphics g = Graphics.FromImage(switchFrameBmp))
                {
                    g.DrawImage(foreBmp, 0, 0);
                }
            }
            // The flag is raised after the copy finishes. The push thread then sends
            // switchFrameBmp until a render sees gdPlay visible again.
            isPushingSwitchFrame = true;
            hRightBitmap = switchFrameBmp.GetHbitmap();
        }

        #endregion

        #region 画板

        /// <summary>
        /// 计算课件区大小（16:9）
        /// </summary>
        private void GetPlaySize()
        {
            // Width is what gdBody leaves after column 1. Width and height are then fitted to
            // 16:9: for 1600×800, 14400 exceeds 12800, so the width becomes about 1422. For
            // 1200×900, the height becomes 675.
            double w = gdBody.ActualWidth - gdBody.ColumnDefinitions[1].ActualWidth;
            double h = gdBody.ActualHeight;
            if (w * 9 > h * 16)
            {
                w = h * 16 / 9;
            }
            else
            {
                h = w * 9 / 16;
            }
            gdPlay.Width = w;
            gdPlay.Height = h;
        }

        /// <summary>
        /// 初始化画板窗口与工具箱
        /// </summary>
        private void AddDraw()
        {
            drawWindow = new LorvoTix.Help.EvnevexCustomCanvas();
            drawWindow.Owner = this;
            // Board changes raise OnForeKeyFrame, which forces an immediate render of the pushed
            // frame.
            drawWindow.OnForeKeyFrame += SetForeKeyFrame;
            canvasToolWindow = new CanvasToolWindow();
            canvasToolWindow.SelectMouseClick += CanvasToolWindow_SelectMouseClick;
            canvasToolWindow.SelectCanPenClick += CanvasToolWindow_SelectCanPenClick;
            canvasToolWindow.SelectGraphicalClick += CanvasToolWindow_SelectGraphicalClick;
            canvasToolWindow.SelectRemoveClick += CanvasToolWindow_SelectRemoveClick;
            canvasToolWindow.SelectUndoClick += CanvasToolWindow_SelectUndoClick;
            canvasToolWindow.SelectClearClick += CanvasToolWindow_SelectClearClick;
            // The board is positioned before it is shown. The tool window is owned by drawWindow,
            // so it stays above the board.
            ResetDrawWindowLocation();
            drawWindow.Show();
            canvasToolWindow.Owner = drawWindow;
            canvasToolWindow.Show();
            // Binding the brush after the board exists lets CompositionTarget_Rendering start
            // including it.
            SetBing();
        }

        /// <summary>
        /// 画板窗口覆盖课件区，工具箱在其右上
        /// </summary>
        private void ResetDrawWindowLocation()
        {
            if (drawWindow == null)
            {
                return;
            }
            // PointToScreen returns device pixels, so the position is divided by dpiScale to get
            // the DIPs that Left and Top use. The tool box sits 80 DIPs in from the board's right
            // edge and 10 DIPs down from its top.
            System.Windows.Point p = gdPlay.PointToScreen(new System.Windows.Point(0, 0));
            drawWindow.Left = p.X / App.dpiScale;
            drawWindow.Top = p.Y / App.dpiScale;
            drawWindow.Width = gdPlay.Width;
            drawWindow.Height = gdPlay.Height;
            canvasToolWindow.Left = drawWindow.Left + drawWindow.Width - 80;
            canvasToolWindow.Top = drawWindow.Top + 10;
        }

        /// <summary>
        /// 推流画面绑定画板
        /// </summary>
        private void SetBing()
        {
            // Only the brush is created here; its viewbox is set on each render to the canvas's
            // current size.
            vbDrawWindow = new VisualBrush(drawWindow.srcCav) { ViewboxUnits = BrushMappingMode.Absolute, Stretch = Stretch.None };
            SetForeKeyFrame();
        }

        /// <summary>
        /// 换画布后恢复当前画图工具
        /// </summary>
        private void ResetCurrCanvasCommand()
        {
            // Pen and shape reuse the existing setup methods, the eraser maps to Remove_Click, and
            // every other selection falls back to the mouse pointer.
            switch (currentCanvasSelect)
            {
                case CanvasSelect.pen:
                    SetCanvasCurrPencil();
                    break;
                case CanvasSelect.shape:
                    SetGraphicalDrawProp();
                    break;
                case CanvasSelect.eraser:
                    drawWindow.Remove_Click();
                    break;
                default:
                    drawWindow.Mouse_Click();
                    break;
            }
        }

        private void SetCanvasToMouse()
        {
            CanvasToolWindow_SelectMouseClick();
        }

        private void DeleteCanvas(CourseRes res)
        {
            // A null resource leaves the canvas untouched.
            if (res != null)
            {
                drawWindow.RemoveCanvas();
            }
        }

        /// <summary>
        /// 切换课件前隐藏上一个课件（音频在旁播放，不隐藏）
        /// </summary>
        private void DeleteOrHideCourse(int operation, bool isAudio)
        {
            // Audio plays alongside the current course, and with no previous course there is
            // nothing to hide. Otherwise the board is saved to file before the previous course is
            // hidden.
            if (coursePrevious == null || isAudio)
            {
                return;
            }
            drawWindow.SaveCanvasToFile();
            HideCourseRes(coursePrevious);
        }

        /// <summary>
        /// Scrolling moves the board along with the content, so a key frame is forced to push the
        /// new position without waiting for the throttle.
        /// </summary>
        private void ucWhiteBoardSl_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            //画板随SrcVerticalOffset/SrcHorizontalOffset（BindSrcOffset）滚动
            SetForeKeyFrame();
        }

        #endregion

        #region 课件

        private void InitPpt()
        {
            ppt = new PPT();
        }

        /// <summary>
        /// 课件列表：选中、删除、增删后通知
        /// </summary>
        private void SetCourse()
        {
            // The event supplies the current resource first, but OnSwitchedCourse takes the
            // previous one first, so the arguments are swapped here.
            ucCourse.OnSelectCourseRes += (currRes, prevRes, isNew) => OnSwitchedCourse(prevRes, currRes, isNew);
            ucCourse.OnDeleteCourseRes += UcCourse_OnDeleteCourseRes;
            // A failed course-change message is only logged; the local selection stays as it is.
            ucCourse.ChangeCourseById += async courseId =>
            {
                bool b = await messageApiHelper.CoursewareChange(courseId);
                if (!b) logger.Info("课件变化消息接口调用失败");
            };
            // Courses are loaded only after all handlers are attached, so the first selection is
            // handled.
            ucCourse.GetLoadCourse();
        }

        /// <summary>
        /// 助教增删了课件
        /// </summary>
        private void ChangeCourseMsg(int courseId)
        {
            ucCourse.TeacherGetAssisLoadCourse(courseId);
        }

        #endregion

        #region 屏幕共享

        /// <summary>
        /// 区域分享
        /// </summary>
        private void btnScreenCapture_Click(object sender, RoutedEventArgs e)
        {
            // Region sharing always starts at 0,0 with a fixed 704×454 area; type 1 is passed to
            // ShareWindow.
            StartShare(1, 0, 0, 704, 454);
        }

        /// <summary>
        /// 程序分享
        /// </summary>
        private void btnProgramShare_Click(object sender, RoutedEventArgs e)
        {
            popScreenShare.IsOpen = false;
            ProgramWindow programWindow = new ProgramWindow { Owner = this };
            if (programWindow.ShowDialog() == true)
            {
                // The selected program rectangle is converted to a size; for example, Left 100 and
                // Right 900 give a width of 800.
                StartShare(2, App.programRECT.Left, App.programRECT.Top, App.programRECT.Right - App.programRECT.Left, App.programRECT.Bottom - App.programRECT.Top);
            }
        }

        private void StartShare(int type, int x, int y, int w, int h)
        {
            try
            {
                popScreenShare.IsOpen = false;
                // Sharing requires a running class because it replaces the main push.
                if (!InteractiveInfo.IsStartClass)
                {
                    toast.ShowToast("information", "请先点击上课");
                    return;
                }
                InteractiveInfo.IsShare = true;
                // Clearing isPush ends PushStreamThread's loop and makes
                // CompositionTarget_Rendering return early, so only the 15-frame desktop capture
                // feeds the stream.
                this.isPush = false;
                this.btnShareScreen.Content = "结束";
                InteractiveInfo.EvnevexCatureApi.StartCapture(InteractiveInfo.DesktopHandle, x, y, w, h, 15);
                this.shareWin = new ShareWindow(type);
                this.shareWin.Topmost = true;
                this.shareWin.closeShare += new ShareWindow.CloseShare(SWin_closeShare);
                this.shareWin.Show();
            }
            catch (Exception ex)
            {
                this.logger.Error("StartShare:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 结束分享，回到画板推流
        /// </summary>
        private void SWin_closeShare(object sender, int type)
        {
            // Capture is stopped before IsShare is cleared. Board pushing resumes only if the
            // class is still running, and StartPushThread re-attaches the render handler.
            InteractiveInfo.EvnevexCatureApi.StopCapture();
            InteractiveInfo.IsShare = false;
            this.shareWin = null;
            this.btnShareScreen.IsChecked = false;
            this.btnShareScreen.Content = "屏幕共享";
            if (InteractiveInfo.IsStartClass)
            {
                StartPushThread();
            }
        }

        #endregion

        #region 设置、检测

        private void btnCheck_Click(object sender, RoutedEventArgs e)
        {
            popTool.IsOpen = false;
            ShowTestWindow();
        }

        private void btnSetting_Click(object sender, RoutedEventArgs e)
        {
            popTool.IsOpen = false;
            // The database write is handed to the dialog as a callback rather than run here.
            Action readDbAction = () =>
            {
                ReadDatabase readDatabase = new ReadDatabase();
                readDatabase.Write();
            };
            // IsMainTeacher is set on the class itself before the dialog is built.
            TestTabWindow.IsMainTeacher = true;
            StartCameraParams startCameraParams = new StartCameraParams()
            {
                Watermark = InteractiveInfo.CamWatermarkFilePath,
                CamHor = InteractiveInfo.CamHor,
                CamVer = InteractiveInfo.CamVer,
                WatermarkCameraPostion = InteractiveInfo.WatermarkCameraPostion
            };
            // The dialog is kept in settingWindow so the settings message handlers can push
            // permission changes into it while it is open.
            settingWindow = new TestTabWindow(InteractiveInfo.IsStartClass, InteractiveInfo.EvnevexCatureApi, InteractiveInfo.CurrentDevice,
                startCameraParams, InteractiveInfo.CamDefUri, InteractiveInfo.Settings, readDbAction, InteractiveInfo.ImageSendPermissions, App.userRole, 10);
            settingWindow.OnStuImgAuthorityClick += SettingWindow_OnStuImgAuthorityClick;
            settingWindow.Owner = this;
            settingWindow.ShowDialog();
        }

        /// <summary>
        /// 允许或者禁止发送图片回调
        /// </summary>
        /// <param name="isOpen">是否允许</param>
        private async void SettingWindow_OnStuImgAuthorityClick(bool isOpen)
        {
            try
            {
                // Allowing sends 3 and forbidding sends 2; neither is the value 1 that turns
                // upload off in the message handlers.
                int imageSendPermissions = isOpen ? 3 : 2;
                bool flag = await this.messageApiHelper.UpdateStuImgAuthority(imageSendPermissions);
                if (!flag)
                {
                    ShowToast("更新" + App.AppParams.StudentName + "发图权限失败");
                    logger.Info("更新" + App.AppParams.StudentName + "发图权限接口失败");
                }
                else
                {
                    // The cache is updated only after the server accepts the change, so a later
                    // notification carrying the same value is skipped by the message handlers'
                    // change check.
                    InteractiveInfo.ImageSendPermissions = imageSendPermissions;
                }
            }
            catch (Exception ex)
            {
                logger.Error("SettingWindow_OnStuImgAuthorityClick Error:" + ex.Message, ex);
            }
        }

        private void DisChangeTimer()
        {
            // The timer is disposed and the field cleared, so calling this again is harmless.
            changeSizeTimer?.Dispose();
            changeSizeTimer = null;
        }

        #endregion

        #region 连麦

        /// <summary>
        /// 连麦学生的拉流地址
        /// </summary>
        private async Task<string> GetMicPullS(string userCode)
        {
            // Returns the RTMP URL only when code is 1 and mic data is present; otherwise it logs
            // the message, which is empty when the response is null, and returns null.
            var result = await roomService.GetMicPullStream(userCode);
            if (result != null && result.code == 1 && result.data?.mic != null)
            {
                return result.data.mic.rtmpUrl;
            }
            logger.Info("获取连麦拉流地址失败：" + result?.msg);
            return null;
        }

        /// <summary>
        /// 延迟直播间连麦转推地址
        /// </summary>
        private Task<string> GetMicRetweetUrl(string userCode)
        {
            // Passes the service task straight through with the current partner and room.
            return roomService.GetMicRetweetUrl(App.partnerId, App.roomId, userCode);
        }

        #endregion

        #region 答题器

        private async void CreateQuestionAnswer(int answerTime, string desc, int flagShowAnswer, QuestionDetails questionInfo)
        {
            try
            {
                var entity = await messageApiHelper.CreateQuestionAnswer(answerTime, desc, flagShowAnswer, questionInfo, App.userCode);
                // A null entity means creation failed and no state is changed.
                if (entity == null)
                {
                    ShowToast("创建答题器失败");
                    return;
                }
                // The new set code, push count and gid are stored before either branch, so the
                // student-answer window opened below uses the new code.
                currQuestionSetCode = entity.questionsetCode;
                pushCount = entity.pushCount;
                pushgid = entity.gid;
                // A flagSendMessage of 1 opens the answering window; any other value means an
                // earlier question is still open, so its student answers are shown instead.
                if (entity.flagSendMessage == 1)
                {
                    quesWindow.Hide();
                    ShowAnsweringWindow(quesInfo);
                }
                else
                {
                    ShowToast("上一题还未结束");
                    ShowStudentAnswerWindow(currQuestionSetCode);
                }
            }
            catch (Exception ex)
            {
                logger.Error("CreateQuestionAnswer" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 取答题统计与题目，重新显示答题窗口
        /// </summary>
        private async void GetQuestionReport(string questionSetCode)
        {
            try
            {
                NewQuestionRepEntity repEntity = await roomService.GetQuestionReport(questionSetCode);
                // Both calls must return code 1. A failed report stops before any state changes,
                // but a failed question lookup leaves quesInfo null and submitCount already
                // updated.
                if (repEntity == null || repEntity.code != 1)
                {
                    logger.Error("GetQuestionReport Error");
                    return;
                }
                submitCount = repEntity.data.submitCount;
                QuestionRepEntity answer = await roomService.GetQuestionAnswer(questionSetCode);
                quesInfo = answer != null && answer.code == 1 ? ClassroomWindowHelper.SetQuestionInfo(answer, logger) : null;
                if (quesInfo == null)
                {
                    logger.Error("获取题目失败");
                    return;
                }
                // The set code is stored only after both lookups succeed.
                currQuestionSetCode = questionSetCode;
                ShowAnsweringWindow(quesInfo);
                ansWin.SubmitStudentCount = submitCount;
                quesWindow?.Hide();
            }
            catch (Exception ex)
            {
                logger.Error("GetQuestionReport" + ex.Message, ex);
            }
        }

        #endregion

        #region 与助教窗口共用（ClassroomWindowHelper）

        /// <summary>
        /// These wrappers pass this window's own device lists, camera control, title fields and
        /// logger to the shared ClassroomWindowHelper routines.
        /// </summary>
        private void ReadDefaultDevices()
        {
            ClassroomWindowHelper.ReadDefaultDevices(CameraList, MicrophoneList, SpeakerList, logger);
        }

        private void InitOpenUcCamera()
        {
            ClassroomWindowHelper.InitOpenUcCamera(camera, logger);
        }

        private void ShowUcCamera()
        {
            ClassroomWindowHelper.ShowUcCamera(camera, currMicCamPath, logger);
        }

        private void ShowTestWindow()
        {
            ClassroomWindowHelper.ShowTestWindow();
        }

        private void AddHomeInfo()
        {
            // The lambda lets the helper set this window's ShowTitle.
            ClassroomWindowHelper.AddHomeInfo(this, tblRoomName, tblUserName, t => ShowTitle = t);
        }

        public void ReConnectWs()
        {
            ClassroomWindowHelper.ReConnectWs(logger);
        }

        #endregion
    }
}
