/*
 * Ends a live class and keeps a pen overlay aligned with whatever content surface is on screen.
 * DoClassOver and ClassOverWhenExitClassroom run a similar teardown: stop the network-status
 * check, end speaking, stop any relay and screen share, clear the class flags, swap the start and
 * end buttons, report the state through messageApiHelper, then stop capture and the camera. The
 * size-and-location methods find a surface's top-left corner in screen pixels relative to the
 * top-left working area across all monitors. They write that corner, the surface size, the total
 * screen extent and the visible fractions into static HyPenAssis fields, and set a ChangeType
 * string for each kind of surface. PenBoardButton_Click either opens the pen settings window or
 * closes the overlay.
 */
using jaltatro;
using jaltatro.CommonControl;
using jaltatro.CommonControl.ChatArea;
using jaltatro.CommonWindow;
using jaltatro.Common;
using jaltatro.CourseSub;
using jaltatro.Entity;
using jaltatro.ThemeDictionary;
using ZaltaVex;
using LorvoTix.CommonInfo;
using LorvoTix.CommonWindow;
using LorvoTix.CourseSub;
using LorvoTix.Help;
using LorvoTix.Help.MessageApi;
using LorvoTix.HelpWindows;
using LorvoTix.Service;
using HyPenAssis;
using Newtonsoft.Json.Linq;
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using Screen = System.Windows.Forms.Screen;

namespace LorvoTix
{
    /// <summary>
	/// HomePageWindow.xaml 的交互逻辑
	/// </summary>
	public partial class HomePageWindow : Window
    {
        /// <summary>
        /// Returns true when the whole sequence runs and false if any step throws; the exception is
        /// logged and not rethrown, so every step after the failing one is skipped. With
        /// isSwitchClass true it skips both business callbacks, the message-API state update,
        /// showing classWindow and the deferred finishing work, which includes stopping local
        /// recording.
        /// </summary>
        private async Task<bool> DoClassOver(bool isSwitchClass = false)
        {
            try
            {
                // In split-two screen mode the camera panel window is hidden before anything else
                // is torn down.
                if (isScreenModeSplitTwo) cameraPanelWindow.HideWindow();

                classTimer.Stop();
                logger.Info(string.Format("开始下课...isSwitchClass={0}", isSwitchClass));

                gdBorder.BorderThickness = new Thickness(0);

                // Started with Task.Run and not awaited, so the network check stops alongside the
                // rest of the teardown and any exception it throws is not seen here.
                Task.Run(StopCheckPushNetStatus);

                if (!isSwitchClass)
                {
                    thisApp?.BusinessCallbacks.LiveClassBeforeEnded(this);
                }

                //防止老师正在说话下课
                chatArea.SpeakingControl.RemoveIsStreamBreak();
                chatArea.OnSpeakingEnd();

                // The field is set to null after StopRelay, so a later teardown sees no helper and
                // does not stop the relay twice.
                if (relayLinkMicHelper != null)
                {
                    relayLinkMicHelper.StopRelay();
                    relayLinkMicHelper = null;
                }

                //停止分享
                if (InteractiveInfo.IsShare) btnShareScreen_Click(null, null);

                // Clearing these flags before the awaited message call means anything that checks
                // them during the await already treats the class as ended.
                InteractiveInfo.IsStartClass = false;
                isPush = false;

                btnClassOver.Visibility = System.Windows.Visibility.Collapsed; //下课按钮
                btnClass.Visibility = System.Windows.Visibility.Visible;

                LimitButtonClick(btnClass);

                if (!isSwitchClass)
                {
                    // A failed state update is only logged; teardown continues whether or not the
                    // message API succeeded.
                    bool isSuccess = await messageApiHelper.UpdateLiveClassState4Msg(false);
                    if (!isSuccess) logger.Info("下课调用消息接口失败");
                }

                // When students are locked, the flag is cleared and the lock buttons are shown
                // again while the unlock buttons are hidden, so the toolbar matches the unlocked
                // state.
                if (InteractiveInfo.IsStuLockScreen)
                {
                    InteractiveInfo.IsStuLockScreen = false;

                    this.btnLockSmall.Visibility = Visibility.Visible;
                    this.btnOpenStuLocker.Visibility = Visibility.Visible;
                    this.btnUnLockSmall.Visibility = Visibility.Collapsed;
                    this.btnCloseStuLocker.Visibility = Visibility.Collapsed;
                }

                // Blocks the current thread for 200 ms. The method sets control properties after
                // its await, so it runs on the dispatcher thread and the window does not respond
                // during this pause.
                Thread.Sleep(200);

                // A new EventHandler around the same method still unsubscribes the handler that
                // was added earlier, because delegates with the same target and method compare
                // equal.
                System.Windows.Media.CompositionTarget.Rendering -= new EventHandler(CompositionTarget_Rendering);

                InteractiveInfo.EvnevexCatureApi.StopRecordStream();
                InteractiveInfo.EvnevexCatureApi.StopMic();
                InteractiveInfo.EvnevexCatureApi.StopSpk();

                // Here the second argument is false, while ClassOverWhenExitClassroom passes true
                // for it; the camera flags are cleared right after so they match the closed
                // camera.
                camera.CloseCameraAndPush(true, false);
                InteractiveInfo.CameraIsOpen = false;
                isCameraCapturing = false;
                isCameraPushing = false;

                // Resets the camera and microphone controls to their idle state after capture has
                // stopped.
                InitializationCameraUI();
                InitializationMic();

                if (!isSwitchClass)
                {
                    classWindow.Show();

                    thisApp?.BusinessCallbacks.LiveClassEnded(this);

                    // These steps are queued on the dispatcher, so they run after DoClassOver has
                    // already returned true; the closing log line marks when they finish, not when
                    // the method returns.
                    this.Dispatcher.BeginInvokeLogged((Action)(() =>
                    {
                        this.Activate();
                        busyWindow?.HideBusyIndicator();

                        //停止本地录制
                        if (InteractiveInfo.Settings.LocalRecordSettings.HasLocalRecord)
                            StopLocalRecorder();

                        logger.Info("下课操作结束");
                    }), null);
                }

                return true;
            }
            catch (Exception ex)
            {
                logger.Error("DoClassOver Error:" + ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Being async void, callers cannot await it or catch its exceptions. A non-null entity
        /// with code 1 is logged as info and any other code as an error; a null entity is logged as
        /// an error on its own.
        /// </summary>
        public async void RoomFinish()
        {
            BaseEntity entity = await roomService.RoomFinish();
            if (entity != null)
            {
                if (entity.code == 1)
                {
                    logger.Info("service.RoomFinish()" + entity.msg);
                }
                else
                {
                    logger.Error("btnClassOver_Click:后台接口出错了" + entity.msg);
                }
            }
            else
            {
                logger.Error("service.RoomFinish()后台接口出错了;entity=null");
            }
        }

        /// <summary>
        /// 退出课堂时下课操作
        /// </summary>
        private async void ClassOverWhenExitClassroom(Action cb)
        {
            // Unlike DoClassOver, this path has no switch-class branch: it always calls both
            // business callbacks and both message APIs, and it stops local recording at the start
            // instead of in a deferred dispatcher step.
            try
            {
                logger.Info("ClassOverWhenExitClassroom: Begin...");
                DateTime dt = DateTime.Now;

                //停止本地录制
                if (InteractiveInfo.Settings.LocalRecordSettings.HasLocalRecord)
                    StopLocalRecorder();
                dt = DateTime.Now;

                //防止老师正在说话下课
                chatArea.SpeakingControl.RemoveIsStreamBreak();
                chatArea.OnSpeakingEnd();

                if (relayLinkMicHelper != null)
                {
                    relayLinkMicHelper.StopRelay();
                    relayLinkMicHelper = null;
                }
                dt = DateTime.Now;
                Task.Run(StopCheckPushNetStatus);

                thisApp?.BusinessCallbacks.LiveClassBeforeEnded(this);

                //停止分享
                if (InteractiveInfo.IsShare) btnShareScreen_Click(null, null);

                InteractiveInfo.IsStartClass = false;
                isPush = false;

                btnClassOver.Visibility = System.Windows.Visibility.Collapsed; //下课按钮
                btnClass.Visibility = System.Windows.Visibility.Visible;

                // Sends the class-ended state and then the camera-off status one after the other;
                // each failure is only logged and does not stop the teardown.
                bool isSuccess = await messageApiHelper.UpdateLiveClassState4Msg(false);
                if (!isSuccess) logger.Info($"{nameof(ClassOverWhenExitClassroom)}:下课调用改变课程状态接口失败");

                dt = DateTime.Now;
                isSuccess = await messageApiHelper.UpdateCameraStatus4Msg(false);
                if (!isSuccess) logger.Info($"{nameof(ClassOverWhenExitClassroom)}:关闭摄像头消息接口调用失败");

                dt = DateTime.Now;
                logger.Info($"{nameof(ClassOverWhenExitClassroom)}: 发送关闭摄像头的消息");

                System.Windows.Media.CompositionTarget.Rendering -= new EventHandler(CompositionTarget_Rendering);
                InteractiveInfo.EvnevexCatureApi.StopRecordStream();
                InteractiveInfo.EvnevexCatureApi.StopMic();
                logger.Info($"{nameof(ClassOverWhenExitClassroom)}: 关闭录制麦克风");
                InteractiveInfo.EvnevexCatureApi.StopSpk();
                logger.Info($"{nameof(ClassOverWhenExitClassroom)}: 关闭制扬声器");

                // Closes the camera with both arguments true, unlike the false second argument in
                // DoClassOver, then clears the three camera flags.
                camera.CloseCameraAndPush(true, true);
                isCameraCapturing = false;
                isCameraPushing = false;
                InteractiveInfo.CameraIsOpen = false;
                logger.Info($"{nameof(ClassOverWhenExitClassroom)}: 关闭摄像头");

                thisApp?.BusinessCallbacks.LiveClassEnded(this);

                // When a record-file save is still running, the callback waits for it to finish; a
                // null task means no save is pending.
                if (taskWaitSaveRecordFileEnd != null)
                {
                    await taskWaitSaveRecordFileEnd;
                }

                // The callback is queued on the dispatcher rather than called directly. If any
                // earlier step throws, the catch block skips this line and cb never runs, but the
                // End line below is still logged.
                if (cb != null) this.Dispatcher.BeginInvokeLogged(cb, null);
            }
            catch (Exception ex)
            {
                logger.Error("ClassOverWhenExitClassroom error:" + ex.Message, ex);
            }

            logger.Info($"{nameof(ClassOverWhenExitClassroom)}: End...");
        }

        /// <summary>
        /// PPT窗口移动和大小变化时触发
        /// </summary>
        private void PPTSizeLocaionChange()
        {

            // PointToScreen of (0,0) gives the control's top-left corner in device pixels.
            // Subtracting the smallest working-area left and top of all screens makes the corner
            // relative to the whole desktop: with monitors whose work areas start at X -1920 and
            // 0, a screen X of 100 becomes 2020.
            System.Windows.Point p1 = new System.Windows.Point(0, 0);
            System.Windows.Point p2 = gdPlay.PointToScreen(p1);
            System.Drawing.Point p0 = new System.Drawing.Point();
            p0.X = (int)p2.X - Screen.AllScreens.Min(x => x.WorkingArea.Left);
            p0.Y = (int)p2.Y - Screen.AllScreens.Min(x => x.WorkingArea.Top);

            // ActualWidth and ActualHeight are in device-independent units; multiplying by
            // App.dpiScale converts them to pixels, so 800 wide at a scale of 1.5 becomes 1200.
            HyPenAssis.HyPenAssis.width = Convert.ToInt32(gdPlay.ActualWidth * App.dpiScale);
            HyPenAssis.HyPenAssis.height = Convert.ToInt32(gdPlay.ActualHeight * App.dpiScale);

            HyPenAssis.HyPenAssis.p0 = p0;
            logger.Info("po:" + p0.X + "y:" + p0.Y + "w:" + HyPenAssis.HyPenAssis.width + "h:" + HyPenAssis.HyPenAssis.height + "scrH" + gdPlay.ActualHeight);
            // The width spans from the leftmost working-area left to the rightmost working-area
            // right: two 1920-wide monitors side by side give 3840. The height spans from the
            // smallest working-area top to the largest full-bounds bottom.
            HyPenAssis.HyPenAssis.Screenwidth = Screen.AllScreens.Max(x => x.WorkingArea.Right) - Screen.AllScreens.Min(x => x.WorkingArea.Left);

            HyPenAssis.HyPenAssis.Screenheight = Screen.AllScreens.Max(x => x.Bounds.Bottom) - Screen.AllScreens.Min(x => x.WorkingArea.Top);

            HyPenAssis.HyPenAssis.ChangeType = "auto";
            HyPenAssis.HyPenAssis.Direction = "horizontal";
        }

        /// <summary>
        /// 白板的大小和坐标变化
        /// </summary>
        private void BoardSizeLocaionChange()
        {

            // Unlike the other surfaces, this code is not wrapped in a try block or queued on the
            // dispatcher, so an exception from PointToScreen or Convert goes straight to the
            // caller.
            System.Windows.Point p1 = new System.Windows.Point(0, 0);
            System.Windows.Point p2 = this.ucWhiteBoardSl.PointToScreen(p1);
            System.Drawing.Point p0 = new System.Drawing.Point();
            p0.X = (int)p2.X - Screen.AllScreens.Min(x => x.WorkingArea.Left);
            p0.Y = (int)p2.Y - Screen.AllScreens.Min(x => x.WorkingArea.Top);

            HyPenAssis.HyPenAssis.width = Convert.ToInt32(ucWhiteBoardSl.Width * App.dpiScale);
            HyPenAssis.HyPenAssis.height = Convert.ToInt32(ucWhiteBoardSl.Height * App.dpiScale);

            // Both view-area values are fractions of ucWhiteBoard.Height: for a height of 3000,
            // ActualHeight 1000 and ScrollableHeight 2000, the top is 2000/3000 ≈ 0.667 and the
            // bottom is 3000/3000 = 1.
            HyPenAssis.HyPenAssis.ViewAreaBottom = (ucWhiteBoardSl.ActualHeight + ucWhiteBoardSl.ScrollableHeight) / ucWhiteBoard.Height;
            HyPenAssis.HyPenAssis.ViewAreaTop = ucWhiteBoardSl.ScrollableHeight / ucWhiteBoard.Height;

            HyPenAssis.HyPenAssis.p0 = p0;
            logger.Info("po:" + p0.X + "y:" + p0.Y + "w:" + HyPenAssis.HyPenAssis.width + "h:" + HyPenAssis.HyPenAssis.height + "scrH" + ucWhiteBoardSl.ActualHeight);
            HyPenAssis.HyPenAssis.Screenwidth = Screen.AllScreens.Max(x => x.WorkingArea.Right) - Screen.AllScreens.Min(x => x.WorkingArea.Left);

            HyPenAssis.HyPenAssis.Screenheight = Screen.AllScreens.Max(x => x.Bounds.Bottom) - Screen.AllScreens.Min(x => x.WorkingArea.Top);

            HyPenAssis.HyPenAssis.ChangeType = "wrapwhite";
        }

        /// <summary>
        /// IMG画册的大小和坐标变化
        /// </summary>
        private void BoardImgSizeLocaionChange()
        {
            // The work is queued on the dispatcher and wrapped in try, so layout values are read
            // after pending dispatcher work and any failure is logged instead of reaching the
            // caller.
            Action act = new Action(() =>
            {
                try
                {
                    System.Windows.Point p1 = new System.Windows.Point(0, 0);
                    System.Windows.Point p2 = this.ucImg.img.PointToScreen(p1);
                    System.Drawing.Point p0 = new System.Drawing.Point();
                    p0.X = (int)p2.X - Screen.AllScreens.Min(x => x.WorkingArea.Left);
                    p0.Y = (int)p2.Y - Screen.AllScreens.Min(x => x.WorkingArea.Top);

                    HyPenAssis.HyPenAssis.width = Convert.ToInt32(ucImg.Width * App.dpiScale);
                    HyPenAssis.HyPenAssis.height = Convert.ToInt32(ucImg.Height * App.dpiScale);

                    // While the image is still loading and has no ActualWidth, the corner is moved
                    // up and left by half of its pixel size. Convert.ToInt32 rounds halves to
                    // even: a Width of 401 at a scale of 1.25 gives 501.25, rounded to 501, and
                    // half of that, 250.5, becomes 250.
                    if (ucImg.img.ActualWidth == 0)
                    {
                        //图片装载中
                        p0.X = p0.X - Convert.ToInt32(Convert.ToInt32(ucImg.img.Width * App.dpiScale) * 0.5);
                        p0.Y = p0.Y - Convert.ToInt32(Convert.ToInt32(ucImg.img.Height * App.dpiScale) * 0.5);
                    }
                    HyPenAssis.HyPenAssis.p0 = p0;
                    logger.Info("po:" + p0.X + "y:" + p0.Y + "w:" + HyPenAssis.HyPenAssis.width + "h:" + HyPenAssis.HyPenAssis.height + "scrH" + this.ucImg.img.Height);
                    HyPenAssis.HyPenAssis.Screenwidth = Screen.AllScreens.Max(x => x.WorkingArea.Right) - Screen.AllScreens.Min(x => x.WorkingArea.Left);

                    HyPenAssis.HyPenAssis.Screenheight = Screen.AllScreens.Max(x => x.Bounds.Bottom) - Screen.AllScreens.Min(x => x.WorkingArea.Top);

                    // OverSetPoint is called once the corner and screen extent are set, and before
                    // the full 0..1 view area and ChangeType are written.
                    HyPenAssis.HyPenAssis.OverSetPoint();

                    HyPenAssis.HyPenAssis.ViewAreaTop = 0;
                    HyPenAssis.HyPenAssis.ViewAreaBottom = 1;

                    HyPenAssis.HyPenAssis.ChangeType = "wrap";
                }
                catch (Exception ex)
                {
                    logger.Error("BoardImgSizeLocaionChange:" + ex.Message, ex);
                }
            });

            this.Dispatcher.BeginInvokeLogged(act, null);
        }

        /// <summary>
        /// PDF画册的大小和坐标变化
        /// </summary>
        private void BoardPdfSizeLocaionChange()
        {
            Action act = new Action(() =>
            {
                try
                {
                    System.Windows.Point p1 = new System.Windows.Point(0, 0);
                    System.Windows.Point p2 = this.ucPDF.imgPdf.PointToScreen(p1);
                    // The X coordinate comes from the image and the Y coordinate from its
                    // container srcPdf, so the origin is the image's left edge at the container's
                    // top.
                    System.Windows.Point p3 = this.ucPDF.srcPdf.PointToScreen(p1);
                    p2.Y = p3.Y;
                    System.Drawing.Point p0 = new System.Drawing.Point();
                    p0.X = (int)p2.X - Screen.AllScreens.Min(x => x.WorkingArea.Left);
                    p0.Y = (int)p2.Y - Screen.AllScreens.Min(x => x.WorkingArea.Top);

                    // While the image is loading, each axis is shifted by half of the smaller of
                    // the container's actual size and the image's declared size. For example, an
                    // image Height of 2000 in an 800-high container at a scale of 1 moves Y up by
                    // 400.
                    if (ucPDF.imgPdf.ActualWidth == 0)
                    {
                        //图片装载中
                        if (ucPDF.imgPdf.Height > ucPDF.srcPdf.ActualHeight)
                        {
                            p0.Y = p0.Y - Convert.ToInt32(Convert.ToInt32(ucPDF.srcPdf.ActualHeight * App.dpiScale) * 0.5);
                        }
                        else
                        {
                            p0.Y = p0.Y - Convert.ToInt32(Convert.ToInt32(ucPDF.imgPdf.Height * App.dpiScale) * 0.5);
                        }
                        if (ucPDF.imgPdf.Width > ucPDF.srcPdf.ActualWidth)
                        {
                            p0.X = p0.X - Convert.ToInt32(Convert.ToInt32(ucPDF.srcPdf.ActualWidth * App.dpiScale) * 0.5);
                        }
                        else
                        {
                            p0.X = p0.X - Convert.ToInt32(Convert.ToInt32(ucPDF.imgPdf.Width * App.dpiScale) * 0.5);
                        }
                    }

                    // The drawing size is the visible container, not the image, so only the part
                    // shown in srcPdf is covered.
                    HyPenAssis.HyPenAssis.width = Convert.ToInt32(ucPDF.srcPdf.ActualWidth * App.dpiScale);
                    HyPenAssis.HyPenAssis.height = Convert.ToInt32(ucPDF.srcPdf.ActualHeight * App.dpiScale);




                    HyPenAssis.HyPenAssis.p0 = p0;
                    logger.Info("po:" + p0.X + "y:" + p0.Y + "w:" + HyPenAssis.HyPenAssis.width + "h:" + HyPenAssis.HyPenAssis.height + "scrH" + this.ucPDF.srcPdf.ActualHeight);
                    HyPenAssis.HyPenAssis.Screenwidth = Screen.AllScreens.Max(x => x.WorkingArea.Right) - Screen.AllScreens.Min(x => x.WorkingArea.Left);

                    HyPenAssis.HyPenAssis.Screenheight = Screen.AllScreens.Max(x => x.Bounds.Bottom) - Screen.AllScreens.Min(x => x.WorkingArea.Top);
                    HyPenAssis.HyPenAssis.ViewAreaTop = 0;
                    // The visible fractions compare the container with the image: an 800-high
                    // container over a 2000-high image gives a bottom of 0.4. The left side
                    // follows the same rule for width, and the matching scroll offsets are reset
                    // to 0 below.
                    HyPenAssis.HyPenAssis.ViewAreaBottom = ucPDF.srcPdf.ActualHeight / ucPDF.imgPdf.Height;
                    HyPenAssis.HyPenAssis.ViewAreaLeft = 0;
                    HyPenAssis.HyPenAssis.ViewAreaLeftBottom = ucPDF.srcPdf.ActualWidth / ucPDF.imgPdf.Width;

                    HyPenAssis.HyPenAssis.OverSetPoint();
                    this.ScrollHeightTop = 0;
                    this.ScrollWidthLeft = 0;

                    HyPenAssis.HyPenAssis.ChangeType = "wrap";
                }
                catch (Exception ex)
                {
                    logger.Error("BoardPdfSizeLocaionChange:" + ex.Message, ex);
                }
            });

            this.Dispatcher.BeginInvokeLogged(act, null);
        }

        /// <summary>
        /// Video画册的大小和坐标变化
        /// </summary>
        private void BoardVideoSizeLocaionChange()
        {
            // Same layout as the PPT surface, using the video grid's actual size; it also sets the
            // full 0..1 view area and calls OverSetPoint before ChangeType and Direction are set.
            System.Windows.Point p1 = new System.Windows.Point(0, 0);
            System.Windows.Point p2 = this.ucVideo.gdVideo.PointToScreen(p1);
            System.Drawing.Point p0 = new System.Drawing.Point();
            p0.X = (int)p2.X - Screen.AllScreens.Min(x => x.WorkingArea.Left);
            p0.Y = (int)p2.Y - Screen.AllScreens.Min(x => x.WorkingArea.Top);
            HyPenAssis.HyPenAssis.width = Convert.ToInt32(this.ucVideo.gdVideo.ActualWidth * App.dpiScale);
            HyPenAssis.HyPenAssis.height = Convert.ToInt32(this.ucVideo.gdVideo.ActualHeight * App.dpiScale);

            HyPenAssis.HyPenAssis.p0 = p0;
            logger.Info("po:" + p0.X + "y:" + p0.Y + "w:" + HyPenAssis.HyPenAssis.width + "h:" + HyPenAssis.HyPenAssis.height + "scrH" + this.ucVideo.gdVideo.ActualHeight);
            HyPenAssis.HyPenAssis.Screenwidth = Screen.AllScreens.Max(x => x.WorkingArea.Right) - Screen.AllScreens.Min(x => x.WorkingArea.Left);

            HyPenAssis.HyPenAssis.Screenheight = Screen.AllScreens.Max(x => x.Bounds.Bottom) - Screen.AllScreens.Min(x => x.WorkingArea.Top);


            HyPenAssis.HyPenAssis.ViewAreaTop = 0;
            HyPenAssis.HyPenAssis.ViewAreaBottom = 1;
            HyPenAssis.HyPenAssis.OverSetPoint();
            HyPenAssis.HyPenAssis.ChangeType = "auto";
            HyPenAssis.HyPenAssis.Direction = "horizontal";
        }
        /// <summary>
        /// 画板显示位置发生改变（如果有滚动条）
        /// </summary>
        private void BoardScrLocaionChange(double offset)
        {


        }

        //设置画笔
        private void PenBoardButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                // The tool popup is closed before the Tag is checked, so it closes even if the
                // rest of the handler fails.
                this.popTool.IsOpen = false;
                //开启关闭画板
                EvnevexVerSubButton btn = sender as EvnevexVerSubButton;
                if (btn != null)
                {
                    // A Tag of "open" opens the pen settings; any other Tag closes the overlay and
                    // shows the open buttons in both sizes while hiding the close buttons. A null
                    // Tag throws, and the catch below logs it.
                    if (btn.Tag.ToString().Equals("open"))
                    {
                        //打开画笔设置
                        this.ShowHypenSetWindow();
                    }
                    else
                    {
                        //关闭画笔 
                        this.CloseHypenAssis();
                        this.btnOpenPenBoard.Visibility = Visibility.Visible;
                        this.btnOpenPenBoardSmall.Visibility = Visibility.Visible;
                        this.btnClosePenBoard.Visibility = Visibility.Collapsed;
                        this.btnClosePenBoardSmall.Visibility = Visibility.Collapsed;
                        HyPenAssis.HyPenAssis.OverSetPoint();
                    }
                }
                else
                {
                    // Handles the other button type. If the sender is neither type, btn2 is null,
                    // the Tag access throws, and the catch logs it.
                    EvnevexThemeSubButton btn2 = sender as EvnevexThemeSubButton;
                    if (btn2.Tag.ToString().Equals("open"))
                    {
                        //打开画笔设置
                        this.ShowHypenSetWindow();
                    }
                    else
                    {
                        //关闭画笔 
                        this.CloseHypenAssis();
                        this.btnOpenPenBoard.Visibility = Visibility.Visible;
                        this.btnOpenPenBoardSmall.Visibility = Visibility.Visible;
                        this.btnClosePenBoard.Visibility = Visibility.Collapsed;
                        this.btnClosePenBoardSmall.Visibility = Visibility.Collapsed;
                        HyPenAssis.HyPenAssis.OverSetPoint();
                    }
                }

            }
            catch (Exception ex)
            {
                logger.Error("PenBoardButton_Click:" + ex.Message, ex);
            }
        }

        public void ShowHypenSetWindow()
        {
            // Creates one settings window the first time and shows that same instance on later
            // calls, passing this window to it.
            if (setHypenWindow == null)
            {
                setHypenWindow = new SetHypenWindow();
            }
            setHypenWindow.ShowWindow(this);
        }

        public void CloseHypenAssis()
        {
            // Stops the timer and sets IsClose before Dispose, so the assistant is already marked
            // closed when it is released.
            hypenAssis.DisTimer();
            hypenAssis.IsClose = true;
            hypenAssis.Dispose();
        }
    }
}
