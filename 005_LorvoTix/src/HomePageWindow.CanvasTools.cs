/*
 * Part of the main window that handles the canvas toolbox, the record buttons and incoming window
 * messages, restarts the class after a room switch, and swaps the handwriting-pad mapping while
 * answering questions. The toolbox handlers forward to drawWindow and record the chosen tool in
 * currentCanvasSelect. The clear, undo, pen and shape handlers also call SetForeKeyFrame. A window
 * hook, added once the window handle exists, routes WM_COPYDATA text that carries the Recorder::
 * prefix to the recorder handler. SetHypenArea4Answer saves the pad settings into App fields and
 * EndAnswerQuestion4Biz restores them, so the two must run in that order.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Configuration;
using System.Timers;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Interop;
using Microsoft.Win32;
using LorvoTix.Help;
using LorvoTix.Help.MessageApi;
using LorvoTix.Service;
using LorvoTix.CommonInfo;
using System.Management;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

using log4net;
using System.Windows.Media.Animation;
using jaltatro.CommonControl.ChatArea;
using jaltatro.Help;
using jaltatro.CourseSub;
using jaltatro.CommonWindow;

using jaltatro.Entity.ImMessage;
using jaltatro.Common;
using SelveVia.BWebSocket;


namespace LorvoTix
{
    /// <summary>
    /// HomePageWindow.xaml 的交互逻辑
    /// </summary>
    public partial class HomePageWindow : Window
    {
        /// <summary>
        /// 如果是切换房间，在此重新上课
        /// </summary>
        void DoSwitchRoomAfterLoaded()
        {
            try
            {
                // Both flags are cleared before starting, so the restart happens at most once per
                // switch.
                if (App.IsSwitchRoom)
                {
                    App.IsSwitchRoom = false;
                    if (App.NeedStartClassAfterSwitch)
                    {
                        App.NeedStartClassAfterSwitch = false;
                        // The busy window is created on demand so the indicator can show while the
                        // class starts.
                        if (busyWindow == null)
                        {
                            InitBusyWindow();
                        }
                        busyWindow?.ShowBusyIndicator("启动上课中...");

                        Action action = new System.Action(() =>
                        {


                            DoStartClass(false);

                        });

                        // DoStartClass runs on a thread-pool thread, leaving the UI thread free to
                        // show the busy indicator and activate this window.
                        Task.Run(action);

                        this.Activate();
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("DoSwitchRoomAfterLoaded Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 清空
        /// </summary>
        /// <returns></returns>
        private void CanvasToolWindow_SelectClearClick()
        {
            try
            {
                // Without a current course or its resType, nothing is cleared and the tool
                // selection stays as it was; only a log line is written.
                if (InteractiveInfo.CurrentCourse != null && InteractiveInfo.CurrentCourse.resType != null)
                { 
                    MessageBoxResult result = EvnevexMessageBox.ShowDialog("确定清空画布吗？", "提示", MessageBoxButton.OKCancel, Window.GetWindow(this));
                    if (result == MessageBoxResult.OK)
                    {
                        // The canvas is cleared only on OK, after a confirmation dialog owned by
                        // this window.
                        drawWindow.Clear_Click();
                        SetForeKeyFrame();
                    }

                    // The selection becomes clear whether the user confirmed or cancelled.
                    currentCanvasSelect = CanvasSelect.clear;
                }
                else
                { 
                    logger.Info("CanvasToolWindow_SelectClearClick: CurrentCourse is null or CurrentCourse.resType is null");
                }
            }
            catch (Exception ex)
            {
                logger.Error("HomePageWindow CanvasToolWindow_SelectClearClick Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 橡皮
        /// </summary>
        /// <returns></returns>
        private void CanvasToolWindow_SelectRemoveClick()
        {
            try
            {
                // A missing drawWindow or canvas skips the eraser call, but the selection still
                // becomes eraser.
                if (drawWindow != null && drawWindow.canvas != null)
                {
                    drawWindow.Remove_Click();
                }

                currentCanvasSelect = CanvasSelect.eraser;
            }
            catch (Exception ex)
            {
                logger.Error("HomePageWindow CanvasToolWindow_SelectRemoveClick Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        ///撤销
        /// </summary>
        /// <returns></returns>
        private void CanvasToolWindow_SelectUndoClick()
        {
            try
            {
                if (InteractiveInfo.CurrentCourse != null && InteractiveInfo.CurrentCourse.resType != null)
                {
                    // Undo runs only with a current course, yet the selection and SetForeKeyFrame
                    // are applied either way.
                    drawWindow.Undo_Click();
                }
                currentCanvasSelect = CanvasSelect.undo;

                SetForeKeyFrame();
            }
            catch (Exception ex)
            {
                logger.Error("HomePageWindow CanvasToolWindow_SelectUndoClick Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 鼠标
        /// </summary>
        /// <returns></returns>
        private void CanvasToolWindow_SelectMouseClick()
        {
            try
            {
                // Unlike the eraser handler, the mouse selection and the arrow cursor are set only
                // when the canvas exists.
                if (drawWindow != null && drawWindow.canvas != null)
                {
                    drawWindow.Mouse_Click();
                    this.Cursor = Cursors.Arrow;

                    currentCanvasSelect = CanvasSelect.mouse;
                }
            }
            catch (Exception ex)
            {
                logger.Error("HomePageWindow CanvasToolWindow_SelectMouseClick Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 画图命令
        /// </summary>
        /// <param name="currentShape"></param>
        private void CanvasToolWindow_SelectGraphicalClick(shape currentShape, string currGraphicalColor, double currGraphicalSize)
        {
            try
            {
                if (drawWindow != null && drawWindow.canvas != null)
                {
                    // round is the same enum value as circular, so either one calls
                    // Circular_Click; none matches no branch, and only the state below is updated.
                    if (currentShape == shape.round)
                    {
                        drawWindow.Circular_Click(currGraphicalColor, currGraphicalSize);
                    }
                    else if (currentShape == shape.rectangle)
                    {
                        drawWindow.Rectangle_Click(currGraphicalColor, currGraphicalSize);
                    }
                    else if (currentShape == shape.triangle)
                    {
                        drawWindow.Triangle_Click(currGraphicalColor, currGraphicalSize);
                    }
                    else if (currentShape == shape.line)
                    {
                        drawWindow.TLine_Click(currGraphicalColor, currGraphicalSize);
                    }

                    // The chosen shape, colour and size are kept on this window along with the
                    // selection.
                    this.currGraphicalColor = currGraphicalColor;
                    this.currentShape = currentShape;
                    this.currGraphicalSize = currGraphicalSize;

                    //--- repair 关键帧状态没清除
                    currentCanvasSelect = CanvasSelect.shape;
                    SetForeKeyFrame();
                }
            }
            catch (Exception ex)
            {
                logger.Error("HomePageWindow CanvasToolWindow_SelectGraphicalClick Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 画图铅笔命令
        /// </summary>
        /// <returns></returns>
        private void CanvasToolWindow_SelectCanPenClick(double currPencilSize, string currPencilColor)
        {
            try
            {
                // If drawWindow is null this call throws, the catch logs it, and none of the
                // fields below change.
                drawWindow.SetSizeAndColorPencil(currPencilSize, currPencilColor);
                currentCanvasSelect = CanvasSelect.pen;
                this.CurrPencilColor = currPencilColor;
                this.currPencilSize = currPencilSize;

                SetForeKeyFrame();
            }
            catch (Exception ex)
            {
                logger.Error("HomePageWindow CanvasToolWindow_SelectCanPenClick Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 课本的滚动条偏移量跟随当前显示的课件（PDF、图片、白板），画板随之滚动；无滚动条的课件（sv为空）归零
        /// 先解除（回到0）再绑定，新旧偏移量相同时回调也会把画板滚到课件的位置
        /// </summary>
        private void BindSrcOffset(ScrollViewer sv)
        {
            System.Windows.Data.BindingOperations.ClearBinding(this, SrcHorizontalOffsetProperty);
            System.Windows.Data.BindingOperations.ClearBinding(this, SrcVerticalOffsetProperty);
            if (sv != null)
            {
                SetBinding(SrcHorizontalOffsetProperty, new System.Windows.Data.Binding("HorizontalOffset") { Source = sv });
                SetBinding(SrcVerticalOffsetProperty, new System.Windows.Data.Binding("VerticalOffset") { Source = sv });
            }
        }

        private void btnStartRecord_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                popRecordStart.IsOpen = false;
                // Recording needs a class that has started; otherwise a toast asks the user to
                // start one and nothing is recorded.
                if (!InteractiveInfo.IsStartClass)
                {
                    ShowToast("请先开始上课再进行录制", "information");
                    return;
                }

                // If recording is already running, a second click does nothing.
                if (!InteractiveInfo.IsLocalRecording)
                {
                    StartLocalRecorder();
                }

            }
            catch (Exception ex)
            {
                logger.Error("HomePageWindow btnStartRecord_Click Error:" + ex.Message, ex);
            }

        }

        private void btnStopRecord_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The popup is closed first so it disappears even if stopping fails.
                popRecordStop.IsOpen = false;
                if (InteractiveInfo.IsLocalRecording)
                {
                    StopLocalRecorder();
                }
            }
            catch (Exception ex)
            {
                logger.Error("HomePageWindow btnStopRecord_Click Error:" + ex.Message, ex);
            }
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            //窗口消息回调
            thisApp?.BusinessCallbacks.ReceiveWindowMessage(this, hwnd, msg, wParam, lParam);

            // Every message is first offered to the business callbacks; only WM_COPYDATA is then
            // parsed here.
            if (msg == WM_COPYDATA)
            {
                // PtrToStructure copies lpData into a managed string, so the text stays valid
                // after the sender's buffer is released.
                jaltatro.Help.Win32API.CopyDataStruct cds = (jaltatro.Help.Win32API.CopyDataStruct)Marshal.PtrToStructure(lParam, typeof(jaltatro.Help.Win32API.CopyDataStruct));
                logger.Info($"HomePageWindow收到窗口消息：{cds.lpData}");

                // Handling on the thread pool lets this hook return, and the sender's blocking
                // SendMessage complete, without waiting for the recorder.
                Task.Run(() =>
                {
                    // Only a non-empty result for the Recorder:: prefix reaches
                    // HandleWndMsg4Recorder.
                    string wndMsg2Rec = WinHelp.GetWndMsg4Data(cds.lpData, "Recorder::");
                    if (!string.IsNullOrEmpty(wndMsg2Rec))
                    {
                        HandleWndMsg4Recorder(wndMsg2Rec);
                    }
                });

            }
            return hwnd;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The HwndSource exists only from this point on, so the hook is added here and not in
            // the constructor.
            HwndSource source1 = PresentationSource.FromVisual(this) as HwndSource;  //获取源
            if (source1 != null)
            {
                source1.AddHook(new HwndSourceHook(WndProc));
            }
        }

        public void SetHypenArea4Answer(string canvasWidth, string canvasHeight, string p1X, string p1Y)
        {
            //保存旧数据
            App.hypenAssiswidth = HyPenAssis.HyPenAssis.width;
            App.hypenAssisheight = HyPenAssis.HyPenAssis.height;
            App.hypenAssisp0 = HyPenAssis.HyPenAssis.p0;
            App.hypenAssisScreenwidth = HyPenAssis.HyPenAssis.Screenwidth;
            App.hypenAssisScreenheight = HyPenAssis.HyPenAssis.Screenheight;
            App.hypenAssisChangeType = HyPenAssis.HyPenAssis.ChangeType;

            // The mode switches to answer before parsing, so it stays answer even if a value below
            // fails to convert; the values saved above are what EndAnswerQuestion4Biz puts back.
            HyPenAssis.HyPenAssis.ChangeType = "answer";
            try
            {
                HyPenAssis.HyPenAssis.Answerwidth = Convert.ToInt32(canvasWidth);
                HyPenAssis.HyPenAssis.Answerheight = Convert.ToInt32(canvasHeight);
                // The width spans the working areas of all screens: two screens 1920 wide side by
                // side, with working areas from 0 to 3840, give 3840.
                HyPenAssis.HyPenAssis.Screenwidth = System.Windows.Forms.Screen.AllScreens.Max(x => x.WorkingArea.Right) - System.Windows.Forms.Screen.AllScreens.Min(x => x.WorkingArea.Left);
                // The height runs from the highest working-area top to the lowest screen bottom;
                // for example, 0 to 1080 gives 1080.
                HyPenAssis.HyPenAssis.Screenheight = System.Windows.Forms.Screen.AllScreens.Max(x => x.Bounds.Bottom) - System.Windows.Forms.Screen.AllScreens.Min(x => x.WorkingArea.Top);
                // A non-numeric value throws at its Convert call, which leaves the fields after it
                // unchanged and logs the error.
                HyPenAssis.HyPenAssis.p1.X = Convert.ToInt32(p1X);
                HyPenAssis.HyPenAssis.p1.Y = Convert.ToInt32(p1Y);
            }
            catch (Exception ex)
            {
                logger.Error("设置答疑画板位置错误" + ex.Message, ex);
            }
        }

        public void EndAnswerQuestion4Biz(bool isBeforeShare)
        {
            // Restores the values saved by SetHypenArea4Answer; if that method never ran, these
            // are whatever the App fields currently hold.
            HyPenAssis.HyPenAssis.width = App.hypenAssiswidth;
            HyPenAssis.HyPenAssis.height = App.hypenAssisheight;
            HyPenAssis.HyPenAssis.p0 = App.hypenAssisp0;
            HyPenAssis.HyPenAssis.Screenwidth = App.hypenAssisScreenwidth;
            HyPenAssis.HyPenAssis.Screenheight = App.hypenAssisScreenheight;
            HyPenAssis.HyPenAssis.ChangeType = App.hypenAssisChangeType;
            try
            {
                // Only when isBeforeShare is false is btnShareScreen_Click invoked, with a null
                // sender and null event arguments; a failure there is logged.
                if (!isBeforeShare)
                {
                    btnShareScreen_Click(null, null);
                }
            }
            catch (Exception ex)
            {
                logger.Error("结束答疑时关闭共享桌面Error：" + ex.Message, ex);
            }
        }
    }
}
