/*
 * WPF HwndHost that embeds an external slide viewer. BuildWindowCore makes a BackForm the hosted
 * child, PlayPptFile hands that form's handle to the native OpenPptPlay, and WndProc receives the
 * viewer's ready, slide-change and close messages. On ready, the viewer is reparented into the
 * form and sized in device pixels, and WM_WINDOWPOSCHANGED keeps it sized. Each playback starts a
 * background thread that polls pptviewHwnd with SendMessageTimeout; on a timeout it raises
 * OnPptViewerBlocking from that thread, and KillPptViewerProcess ends the viewer with taskkill.
 * The UI thread and this thread share the handle and monitor fields.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Diagnostics;
using System.Windows.Forms;
using System.Windows;
using System.Threading;

namespace ElreVio
{
    public class PPTHwndHost : HwndHost
    {
        #region 外部方法
        // 播放ppt
        [DllImport("PptViewerHelper.dll", CharSet = CharSet.Unicode)]
        public extern static Int32 OpenPptPlay(IntPtr hWndParent, string param, int idx);
        #endregion

        #region PPT消息对应
        private const int WM_MOUSEWHEEL = 0x020A;
        private const int WM_SETFOCUS = 0x0007;
        /// <summary>
        /// Custom messages above 0x0400 for slide begin, change and close. WndProc handles change,
        /// whose wParam is forwarded through Change, and close.
        /// </summary>
        private const int WM_SLIDECLOSE = 0x0400 + 2;
        private const int WM_SLIDECHANGE = 0x0400 + 1;
        private const int WM_SLIDEBEGIN = 0x0400;
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_SYSKEYDOWN = 0x0104;
        private const int WM_KEYUP = 0x0101;
        private const int WM_SYSKEYUP = 0x0105;
        #endregion
        #region 变量定义
        #region PPT进程信息
        // 播放PPT返回的PPTFrameClass的Hwnd
        public IntPtr pptHwnd = IntPtr.Zero;
        // pptview控件的Hwnd
        public IntPtr pptviewHwnd = IntPtr.Zero;
        // 给ppt显示播放传递的参数
        public string pptParam = null;
        // 阻挡板对象
        public System.Windows.Forms.Form _form;
        #endregion

        #region 在线run的程序，屏幕缩放显示问题调整
        // dpi
        public double DPI = 96.0;
        // 缩放系数
        public float dpiScale = 1.0f;
        /// <summary>
        /// Native helper returning a window's DPI. WndProc calls it once the viewer is ready and
        /// uses 96 if the call throws.
        /// </summary>
        [DllImport("EvnevexApiHelper.dll", CharSet = CharSet.Unicode)]
        public extern static Int32 GetWindowDpi(IntPtr hwnd);
        #endregion
        #region 监控PptViewer 卡死线程
        private log4net.ILog logger = log4net.LogManager.GetLogger("PPTHwndHost");
        // 监控ppt进程是否卡死线程
        private Thread monitoringPptViewThread;
        // 监控ppt进程卡死的线程是否发送消息超时
        private bool isMonitoring = false;
        // 最后成功发送消息的时间，如果超过5秒钟还没发送成功，可以判断线程卡死，就需要关闭ppt进程了。
        private DateTime lastMonitoringTime;
        // 循环监控的时间间隔，mills秒
        const int monitorInvert = 5000; //等待监控ppt进程线程启动
        /// <summary>
        /// PPTViewer进程卡住后，如果发送了Windows Message，由于PPTViewer内部的message queue已经满了
        /// Message将得不到处理而卡在发送过程的语句上，
        /// 会导致发送Message的线程卡死，也就是C#的Try-Catch语句无法捕捉住已经发生的错误
        /// 解决方法：启动监控线程，使用带超时的SendMessageTimeout发送消息，
        /// 超时则可以判断pptviewer进程已经停止回应
        /// </summary>
        const int WM_TIMER = 275;
        const int SMTO_NORMAL = 0x0000;
        const int SMTO_ABORTIFHUNG = 0x0002;
        /// <summary>
        /// Sends a message and waits at most uTimeout milliseconds; with SMTO_ABORTIFHUNG, it also
        /// gives up when the target thread is judged hung. A zero return means failure or timeout,
        /// which the monitor treats as a blocked viewer.
        /// </summary>
        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        public static extern Int32 SendMessageTimeout(
            IntPtr hWnd,
            [MarshalAs(UnmanagedType.U4)] Int32 Msg,
            IntPtr wParam,
            IntPtr lParam,
            [MarshalAs(UnmanagedType.U4)] Int32 fuFlags,
            [MarshalAs(UnmanagedType.U4)] Int32 uTimeout,
            [MarshalAs(UnmanagedType.U4)] ref Int32 lpdwResult);

        #endregion
        #endregion

        #region 在ppt中捞取进程pid
        /// <summary>
        /// Fills proId with the id of the process that created hwnd; KillPptViewerProcess passes it
        /// to taskkill.
        /// </summary>
        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        public static extern int GetWindowThreadProcessId(IntPtr hwnd, out int proId);
        #endregion


        /// <summary>
        /// 由BackForm建立承载ppt的子窗口，返回其句柄
        /// </summary>
        /// <param name="hwndParent"></param>
        /// <returns></returns>
        protected override HandleRef BuildWindowCore(HandleRef hwndParent)
        {
            System.Console.Write("111");

            // The form starts minimized, borderless and at -4000,-4000, so it does not show as a
            // separate top-level window before SetParent below makes it a child of the WPF host.
            _form = new BackForm()
            {
                Top = -4000,
                Left = -4000,
                WindowState = FormWindowState.Minimized,
                FormBorderStyle = FormBorderStyle.None,
            };


            // Reads the form's current style word and ors four extra style bits into it before
            // writing it back.
            Int32 nExStyle = (Int32)((IntPtr)NativeMethods.GetWindowLongPtr(_form.Handle, NativeMethods.GWL_STYLE));
            NativeMethods.SetWindowLongPtr(_form.Handle, NativeMethods.GWL_STYLE,
                (IntPtr)(nExStyle | 0x40000000 | 0x10000000 | 0x02000000 | 0x04000000));

            // Reparents the form under the window that WPF supplies, then activates the WPF window
            // containing this control.
            NativeMethods.SetParent(_form.Handle, hwndParent.Handle);
            System.Windows.Window.GetWindow(this).Activate();

            // The form's handle becomes the hosted window; HwndHost routes its messages to WndProc
            // and hands it back to DestroyWindowCore.
            return new HandleRef(this, _form.Handle);
        }
        /// <summary>
        /// 打开ppt文件,提供*.ppt文件的全路径名
        /// </summary>
        /// <param name="param"></param>
        /// <param name="idx"></param>
        /// <returns></returns>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        [System.Security.SecurityCritical]
        public int PlayPptFile(string param, int idx = 0)
        {
            // HandleProcessCorruptedStateExceptions lets this catch see corrupted-state
            // exceptions, such as access violations from the native OpenPptPlay. They are logged
            // and 0 is returned instead of the process ending.
            try
            {
                // Plays only when no viewer window is alive and the form exists. IsWindow(pptHwnd)
                // is 0 at first because pptHwnd starts as IntPtr.Zero. Otherwise, the method
                // returns 0 without doing anything.
                if (IsCLosePpt() && _form != null)
                {
                    if ( _form is BackForm)
                    {
                        // Restores the loading text and detaches the replay handler, so a click on
                        // the label cannot restart playback while loading.
                        BackForm showForm = _form as BackForm;
                        showForm.llblEnd.Text = "正在加载中…";
                        showForm.llblEnd.Click -= new EventHandler(this.LlblEnd_Click);
                    }

                    // Remembered so that LlblEnd_Click can replay the same file.
                    this.pptParam = param;

                    // The form handle is the parent given to the helper; the viewer reports back
                    // later through the ready message handled in WndProc. The helper's return
                    // value is passed back unchanged.
                    int rlt = OpenPptPlay(_form.Handle , param, idx);

                    //启动线程开始监控pptviewer是否卡住
                    StartMonitoringTimer();

                    return rlt;
                }
                return 0;
            }
            catch (Exception ex)
            {
                logger.Error("PlayPptFile Error: " + ex.Message, ex);
                return 0;
            }
        }

        //构造wPararm的值，参考https://wenku.baidu.com/view/13b14a418762caaedc33d430.html
        private static int MakeWParam(int loWord, int hiWord)
        {
            // Packs two 16-bit words. For example, MakeWParam(0, -120) = -120 * 65536 = -7864320,
            // whose high word is -120 and low word is 0.
            return loWord + hiWord * 65536;
        }

        /// <summary>
        /// 暂停/继续
        /// </summary>
        public void ToggleStop()
        {
            //必要的资源要先准备，否则播放(ctrl+s)操作无效
            NativeMethods.SendMessage(pptHwnd, WM_SETFOCUS, 0, 0);

            // Posts a key-down to the viewer's child window of class PaneClassDC under pptHwnd.
            // PPTview calls this same method for both pause and continue.
            NativeMethods.PostMessage(NativeMethods.FindWindowEx(pptHwnd, IntPtr.Zero, "PaneClassDC", null), WM_KEYDOWN, 83, unchecked((int)0x803E0000));
        }

        
        /// <summary>
        /// Focuses the viewer and sends a wheel message with delta -120 (see MakeWParam); Previous
        /// sends +120 instead.
        /// </summary>
        public void Next()
        {
            NativeMethods.SendMessage(pptHwnd, WM_SETFOCUS, 0, 0);
            NativeMethods.SendMessage(pptHwnd, WM_MOUSEWHEEL, MakeWParam(0, -120), 0);
        }

        public void Previous()
        {
            NativeMethods.SendMessage(pptHwnd, WM_SETFOCUS, 0, 0);
            NativeMethods.SendMessage(pptHwnd, WM_MOUSEWHEEL, MakeWParam(0, 120), 0);
        }

        public void SetPptFocuse()
        {
            NativeMethods.SendMessage(pptHwnd, WM_SETFOCUS, 0, 0);
        }

        #region 事件管理
        public delegate void TEnd();
        /// <summary>
        /// Raised from WndProc on the close message, after monitoring has been told to stop.
        /// </summary>
        public event TEnd End;

        public delegate void TChange(IntPtr id);
        public event TChange Change;

        // 阻断播放的消息
        public delegate void OnPptViewBlockingHandler(PPTHwndHost pptHwndHost);
        /// <summary>
        /// Raised on the monitor thread, not the UI thread, so handlers must marshal any UI work
        /// themselves.
        /// </summary>
        public event OnPptViewBlockingHandler OnPptViewerBlocking;

        #endregion
        #region 消息管理
        protected override IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Base handling runs first, and its result is returned unchanged for every message;
            // the branches below only add side effects.
            IntPtr ret = base.WndProc(hwnd, msg, wParam, lParam, ref handled);

            // Keeps the viewer at the form's origin with the host's size. ActualWidth/Height are
            // device-independent units scaled by dpiScale; for example, 800 x 600 at 144 DPI gives
            // 1200 x 900 pixels.
            if (msg == 0x0046 /*WM_WINDOWPOSCHANGED*/)
            {
                double h = this.ActualHeight * dpiScale;
                double w = this.ActualWidth * dpiScale;

                var centralWindow =
                    System.Windows.Window.GetWindow(this);
                var pt = this.TranslatePoint(new System.Windows.Point(0, 0), centralWindow);

                NativeMethods.MoveWindow(pptHwnd, 0, 0, (int)w/*ActualWidth*/, (int)h/*ActualHeight*/, true);

            }
            else if (msg == 0x0400 + 193) // CustomMsg.PPT_WND_READY
            {
                // 准备好了，发送消息后显示PPT
                pptHwnd = NativeMethods.GetParent(lParam);
                // lParam is the viewer control's handle, kept for monitoring and closing. Its
                // parent, stored in pptHwnd, is the window that receives commands and is resized.
                this.pptviewHwnd = lParam;
                try
                {
                    // If the helper throws, DPI stays at 96, so the scale becomes 1.
                    this.DPI = (double)GetWindowDpi(pptHwnd);
                    this.logger.Info("evnetecHandle dpi=" + this.DPI);
                }
                catch (Exception ex)
                {
                    this.DPI = 96.0;
                    this.logger.Error("Evnetec:GetDpiForWindow Error:" + ex.Message + "\n" + ex.StackTrace);
                }

                // For example, 120 DPI gives 1.25 and 96 DPI gives 1.
                this.dpiScale = (float)this.DPI / 96.0f;

                // Masks the style word to 31 bits and clears the WS_CAPTION bits (0xC00000), then
                // ors in four other style bits before writing it back.
                int nStyle = (Int32)(NativeMethods.GetWindowLongPtr(pptHwnd, NativeMethods.GWL_STYLE).ToInt32() & 0x7FFFFFFF & ~0xC00000);
                NativeMethods.SetWindowLongPtr(pptHwnd, (int)NativeMethods.GWL_STYLE, (IntPtr)(nStyle | 0x40000000 | 0x10000000 | 0x02000000 | 0x04000000));

                // hwnd is the form's handle, so the viewer becomes a child of the form and is then
                // sized from 0,0 to fill the host.
                NativeMethods.SetParent(pptHwnd, hwnd);
                double height = this.ActualHeight * dpiScale;
                double width = this.ActualWidth * dpiScale;
               
                var centralWindow =
                System.Windows.Window.GetWindow(this);
                var pt = this.TranslatePoint(new System.Windows.Point(0, 0), centralWindow);

                NativeMethods.MoveWindow(pptHwnd, 0, 0,
                    (int)width,  /* nWidth*/
                    (int)height,  /* nHeight */
                    true);

            }
            else if (msg == WM_SLIDECLOSE)
            {
                // Order on close: stop the monitor, raise End, then switch the label to the replay
                // text.
                logger.Debug("PptHost: 收到pptviewer关闭消息");
                 // 先停止监控线程
                isMonitoring = false;
                // Only interrupts; unlike StopMonitoringTimer, it neither waits 500 ms nor clears
                // monitoringPptViewThread.
                this.monitoringPptViewThread?.Interrupt();

                this.End?.Invoke();
                BackForm showForm = _form as BackForm;
                showForm.llblEnd.Text = "放映已结束，单击此处将重新放映";
                // Delegates with the same target and method compare equal, so removing before
                // adding keeps exactly one replay handler even when several close messages arrive.
                showForm.llblEnd.Click -= new EventHandler(this.LlblEnd_Click);
                showForm.llblEnd.Click += new EventHandler(this.LlblEnd_Click);
            }
            else if (msg == WM_SLIDECHANGE)
            {
                // wParam is passed on as the slide id; PPTview wraps it in ChangeEventArgs.pageid.
                this.Change?.Invoke(wParam);
            }

            return ret;
        }


        private void LlblEnd_Click(object sender, EventArgs e)
        {
            // Acts only while the label shows the end text, so clicks during loading do nothing.
            // It then requests a close of the old viewer and plays pptParam again from index 0.
            System.Windows.Forms.LinkLabel lbl = sender as System.Windows.Forms.LinkLabel;
            if( "放映已结束，单击此处将重新放映".Equals(lbl.Text))
            {
                this.ClosePptHwnd();
                // 再次播放
                this.PlayPptFile(this.pptParam, 0);
                
            }
        }

        protected override void DestroyWindowCore(HandleRef hwnd)
        {
            // Even if closing the viewer throws, the finally still disposes the form, which
            // destroys the hosted window.
            try
            {
                this.ClosePptHwnd();
            }
            catch (Exception ex)
            {
                logger.Error("DestroyWindowCore Error: " + ex.Message, ex);
            }
            finally
            {
                _form?.Dispose();
            }
        }
        #endregion
        #region 方法
        /// <summary>
        /// 关闭ppt窗口，有时候可能会关闭失败！！！
        /// </summary>
        /// <returns></returns>
        public int ClosePptHwnd()
        {
            // Stops the monitor, then posts a custom close request to pptviewHwnd and returns
            // PostMessage's result (nonzero once queued). Without a viewer handle, it returns 0.
            // The request is only queued, so the viewer may still exist when this method returns.
            IntPtr hndl = this.pptviewHwnd;
            if (hndl != IntPtr.Zero)
            {
                StopMonitoringTimer();
                return NativeMethods.PostMessage(hndl, 0x400 + 198, 27 , 1);
            }
            return 0;
        }

        public bool IsCLosePpt()
        {
            // True when pptHwnd no longer names a window, including before any viewer was ready
            // (IntPtr.Zero).
            return NativeMethods.IsWindow(pptHwnd) == 0; /*启用此句判断句柄是否失效：是*/
        }
        #endregion
        #region 监控PptViewer

        private void StartMonitoringTimer()
        {
            // Stops any previous monitor and resets lastMonitoringTime, so the field holds only
            // the new thread.
            StopMonitoringTimer();
            isMonitoring = true;
            lastMonitoringTime = DateTime.Now;
            monitoringPptViewThread = new Thread(MonitoringPptViewTimerInvoker);
            // A background thread does not keep the process alive on exit.
            monitoringPptViewThread.IsBackground = true;

            // 设置线程的单元模型为 STA 这里出了大问题，直接就是空白渲染，改了之后就解决问题了。

            monitoringPptViewThread.SetApartmentState(ApartmentState.STA);
            monitoringPptViewThread.Start();
        }

        private void StopMonitoringTimer()
        {
             // 先停止監控線程
            isMonitoring = false;
            // Interrupt wakes the thread from Thread.Sleep with ThreadInterruptedException, ending
            // its loop; the caller then blocks 500 ms before dropping the reference. A thread busy
            // in SendMessageTimeout is interrupted only at its next sleep.
            if(monitoringPptViewThread != null) 
            {
                monitoringPptViewThread.Interrupt();
                // 稍等片刻，讓給monitoringPptViewThread執行的時間
                Thread.Sleep(500);
                monitoringPptViewThread = null;
            }
        }

        /// <summary>
        /// 启动ppt进程后，开启线程定时发送Window消息
        /// 如果SendMessageTimeout超时，则认为pptviewer进程卡住了
        /// 然后调用OnPptViewerBlocking.Invoke(this)，关闭这个ppt窗口，重新播放一个。
        /// </summary>
        private void MonitoringPptViewTimerInvoker()
        {
            try
            {
                // Timeline: after the first 5000 ms sleep, the loop wakes every 1000 ms and checks
                // once 5000 ms have passed since lastMonitoringTime. Because that time is set at
                // start and reset after each check, checks run at about 5, 10 and 15 s, plus any
                // send time.
                int sendResult = 1;
                // 等待ppt进程启动
                Thread.Sleep(monitorInvert);

                var debugMsg = "pptviewer监控线程开始，file=" + pptParam;
                logger.Debug(debugMsg);

                bool needInvokeEvent = false;

                while (isMonitoring)
                {
                    if ((DateTime.Now - lastMonitoringTime).TotalMilliseconds >= monitorInvert)
                    {
                        try
                        {
                            // With no viewer handle yet, nothing is sent, but lastMonitoringTime
                            // still advances.
                            if (pptviewHwnd != IntPtr.Zero)
                            {
                                int ref_result = 0;
                                // A zero result means the 3000 ms limit expired or the viewer was
                                // judged hung; the loop then ends with needInvokeEvent set. Other
                                // exceptions are logged, and the loop carries on.
                                sendResult = SendMessageTimeout(pptviewHwnd, WM_TIMER, IntPtr.Zero, IntPtr.Zero, SMTO_ABORTIFHUNG, 3000, ref ref_result);

                                if (sendResult == 0)
                                {
                                    var errorReport = string.Format("pptviewHwnd: pptviewHwnd={0}, sendResult={1}, file={2}",
                                         pptviewHwnd, sendResult, pptParam);
                                    logger.Debug(errorReport);
                                    logger.Error("PptView处理消息超时：pptviewHwnd=" + pptviewHwnd.ToString() + ", file=" + pptParam);
                                    isMonitoring = false;
                                    needInvokeEvent = true;
                                    logger.Debug("OnPptViewerBlocking Invoke End");
                                    break;
                                }

                            }
                        }
                        catch (ThreadInterruptedException)
                        {
                            // An interrupt during a check ends monitoring quietly, without the
                            // blocking event.
                            isMonitoring = false;
                            break;
                        }
                        catch (Exception ex)
                        {
                            logger.Error("MonitoringPptViewTimerInvoker 发送消息 Error:" + ex.Message, ex);
                        }

                        lastMonitoringTime = DateTime.Now;
                    }
                    Thread.Sleep(1000);
                }

                var debugMsg2 = "pptviewer监控线程退出，file=" + pptParam;
                logger.Debug(debugMsg2);

                // Clearing the field before raising the event matters: the handler calls
                // StopMonitoringTimer through KillPptViewerProcess on this same thread, finds the
                // field null, and neither interrupts this thread nor sleeps.
                this.monitoringPptViewThread = null;
                //只有pptviewer卡住后，才触发事件通知放映控件重新启动ppt放映
                if (needInvokeEvent)
                {
                    logger.Debug("监控线程退出时，启动OnPptViewerBlocking.Invoke");
                    this.OnPptViewerBlocking?.Invoke(this);
                }
            }
            catch (ThreadInterruptedException)
            {
                // Interrupted during the first or the per-second sleep: exit without raising the
                // event.
                isMonitoring = false;
            }
            catch (Exception ex)
            {
                logger.Error("MonitoringPptViewTimerInvoker Error:" + ex.Message, ex);
                isMonitoring = false;
                this.monitoringPptViewThread = null;
            }
        }

        /// <summary>
        /// 发送消息查看进程是否正常响应
        /// </summary>
        public void SendCheckMsg()
        {
            // Diagnostic only: probes pptHwnd and pptviewHwnd with 1000 ms limits and logs each
            // result, changing nothing and raising no event.
            if (this.pptHwnd != IntPtr.Zero)
            {
                // 发送WM_TIMER消息，轮询线程是卡住了(有可能为检查点前进入)
                int ref_result = 0;
                int sendResult = SendMessageTimeout(pptHwnd, WM_TIMER, IntPtr.Zero, IntPtr.Zero, SMTO_ABORTIFHUNG, 1000, ref ref_result);
                logger.Debug(string.Format("test pptHwnd: refRes={0}, sendResult={1}", ref_result, sendResult));
            }

            if (this.pptviewHwnd != IntPtr.Zero)
            {
                int ref_result = 0;
                int sendResult = SendMessageTimeout(pptviewHwnd, WM_TIMER, IntPtr.Zero, IntPtr.Zero, SMTO_ABORTIFHUNG, 1000, ref ref_result);
                logger.Debug(string.Format("test pptviewHwnd: refRes={0}, sendResult={1}", ref_result, sendResult));
            }

        }

        /// <summary>
        /// PPTviewer 进程无响应的情况下，通过taskkill强制杀死进程
        /// </summary>
        public void KillPptViewerProcess()
        {
            // 首先应该停止监控线程，以免重复调用造成当前线程突然中断但却来不急通知的问题
            StopMonitoringTimer();
            logger.Debug("KillPptViewerProcess: Stop Timer end， pptHwnd=" + this.pptHwnd.ToString());
            // The pid comes from the process that created pptHwnd; if the handle is zero or no pid
            // is found, only errors are logged.
            if (pptHwnd != IntPtr.Zero)
            {
                int pid = 0;
                logger.Debug("KillPptViewerProcess: 开始获取进程id");
                GetWindowThreadProcessId(pptHwnd, out pid);
                logger.Debug("KillPptViewerProcess: pptviewer 进程id=" + pid);
                if (pid > 0)
                {
                    // 杀死进程
                    KillProcessForce(pid);
                    logger.Debug("KillPptViewerProcess: 杀死pptviewer进程结束");
                }
                else
                {
                    logger.Debug("KillPptViewerProcess:杀死ppt进程时, 进程id为0");
                    logger.Error("KillPptViewerProcess:杀死ppt进程时, 进程id为0");
                }

            }
            else
            {
                logger.Debug("KillPptViewerProcess:杀死ppt进程时pptHwnd=0");
                logger.Error("KillPptViewerProcess:杀死ppt进程时pptHwnd=0");
            }
        }

        private void KillProcessForce(int pid)
        {
            // Runs taskkill with, for example, "/F /PID 4321" for pid 4321, without a window
            // (CreateNoWindow needs UseShellExecute false). It waits up to 2000 ms and does not
            // check the exit code.
            using (Process proc = new Process())
            {
                ProcessStartInfo processStartInfo = new ProcessStartInfo("taskkill.exe");
                processStartInfo.UseShellExecute = false;
                processStartInfo.CreateNoWindow = true;
                processStartInfo.Arguments = string.Format("/F /PID {0}", pid);
                proc.StartInfo = processStartInfo;
                proc.Start();
                proc.WaitForExit(2000);
            }
        }

        #endregion
    }
}
