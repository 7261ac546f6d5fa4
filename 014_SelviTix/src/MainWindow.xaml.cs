/*
 * Records the screen region, microphone and speaker through the capture API, streaming to an RTMP
 * address when one is given and always writing an FLV file. It talks to the live-assistant window
 * with WM_COPYDATA strings. Once the handle exists it hooks WndProc, starts recording and sends
 * its handle to the assistant. A background thread then waits on a mutex named after exeName and
 * closes the window when it gets it. A user's close only hides the window; the real close stops
 * the stream, capture and devices, then sends "changedmp4". Incoming messages switch devices or
 * show and hide the window.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Interop;

namespace SelviTix
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑：录屏/推流，显示麦克风和扬声器
    /// </summary>
    public partial class MainWindow : Window
    {
        private const int WM_COPYDATA = 0x004A;
        private const int Fps = 15;
        private static ILog logger = LogManager.GetLogger("MainWindow");
        //直播助手已下课，窗口真正关闭
        private volatile bool isEnd;

        [DllImport("User32.dll", EntryPoint = "SendMessage")]
        private static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, ref CopyDataStruct lParam);

        /// <summary>
        /// Field order matches Win32 COPYDATASTRUCT, and lpData is marshalled as an ANSI string
        /// pointer, so the text passes through the system's default code page both ways.
        /// </summary>
        public struct CopyDataStruct
        {
            public IntPtr dwData;
            public int cbData;
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpData;
        }

        public MainWindow()
        {
            InitializeComponent();
            if (!string.IsNullOrEmpty(App.resName)) Title = App.resName;
            // The volume events are queued onto the window's dispatcher, so the meters are always
            // set on the UI thread, whichever thread raises the events.
            InteractiveInfo.EvnevexCatureApi.MicValum += v => Dispatcher.BeginInvoke(new Action(() => micVolume.Volume = v));
            InteractiveInfo.EvnevexCatureApi.SpkValume += v => Dispatcher.BeginInvoke(new Action(() => spkVolume.Value = v));
            SourceInitialized += MainWindow_SourceInitialized;
            Closing += MainWindow_Closing;
            Closed += MainWindow_Closed;
        }

        private void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            // The hook is added before the handle is sent to the assistant, so any message the
            // assistant sends back already reaches WndProc.
            HwndSource.FromHwnd(hwnd).AddHook(WndProc);
            StartRecord();
            // The handle is sent as a decimal number, for example "startRtmp,132456".
            SendMessage(App.LivingWindowHandle, "startRtmp," + hwnd.ToInt64());
            if (!string.IsNullOrEmpty(App.exeName))
            {
                //直播助手下课时释放其令牌，录屏随之结束
                new Thread(() =>
                {
                    Mutex mutex = new Mutex(false, App.exeName);
                    // WaitOne blocks until the owner lets go. If the owner exits without
                    // releasing, AbandonedMutexException still hands over ownership, so both paths
                    // reach ReleaseMutex on this same thread.
                    try { mutex.WaitOne(); } catch (AbandonedMutexException) { }
                    mutex.ReleaseMutex();
                    // isEnd is set before Close runs, so MainWindow_Closing lets this close
                    // through instead of hiding the window.
                    isEnd = true;
                    Dispatcher.Invoke(Close);
                }) { IsBackground = true }.Start();
            }
        }

        private void StartRecord()
        {
            var api = InteractiveInfo.EvnevexCatureApi;
            api.SetMic(InteractiveInfo.CurrentMicrophone);
            api.SetSpk(InteractiveInfo.CurrentSpeaker);
            api.StartMic(InteractiveInfo.CurrentMicrophone);
            api.StartSpk(InteractiveInfo.CurrentSpeaker);
            int x = 0, y = 0;
            // The default region is the primary screen in WPF units scaled to pixels. For example,
            // 1536×864 at a scale of 1.25 gives 1920×1080.
            int w = (int)(SystemParameters.PrimaryScreenWidth * App.dpiScale);
            int h = (int)(SystemParameters.PrimaryScreenHeight * App.dpiScale);
            //直播助手窗口所在屏幕（像素）："x,y,w,h"
            string[] screen = (App.screenInfo ?? "").Split(',');
            // Only exactly four comma-separated parts replace the defaults, and int.Parse throws
            // if any part is not an integer. A null or empty screenInfo splits into one part, so
            // the primary screen is kept.
            if (screen.Length == 4)
            {
                x = int.Parse(screen[0]);
                y = int.Parse(screen[1]);
                w = int.Parse(screen[2]);
                h = int.Parse(screen[3]);
            }
            api.StartVideoCapture1(IntPtr.Zero, x, y, w, h, Fps);
            // rtmpFilePath is taken as a path without an extension: "D:\rec\c1" gives
            // "D:\rec\c1.flv".
            string flvFile = App.rtmpFilePath + ".flv";
            //推流直到结束才返回，下课前结果不大于0为推流失败，告诉直播助手
            new Thread(() =>
            {
                int result;
                // An address that starts with "undefined" counts as absent, so only the FLV file
                // is recorded.
                if (!string.IsNullOrEmpty(App.liveRtmp) && !App.liveRtmp.StartsWith("undefined"))
                    result = api.StartRecordStream(Fps, w, h, App.liveRtmp, flvFile);
                else
                    result = api.StartRecordStream(Fps, w, h, flvFile);
                logger.Info("结束推流:" + result);
                // A non-positive result is not reported once the class has ended, so "stopRtmp"
                // goes out only when the stream stops on its own.
                if (result <= 0 && !isEnd)
                    SendMessage(App.LivingWindowHandle, "stopRtmp");
            }) { IsBackground = true }.Start();
            logger.Info("开始录屏:" + flvFile);
        }

        /// <summary>
        /// 关窗只隐藏（录屏继续），告诉直播助手；直播助手下课时才真正关闭
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // Without exeName no mutex thread exists to end the recording, so the window closes
            // normally instead of hiding.
            if (isEnd || string.IsNullOrEmpty(App.exeName)) return;
            e.Cancel = true;
            Hide();
            SendMessage(App.LivingWindowHandle, "hidden");
        }

        /// <summary>
        /// 直播助手选的设备：设备编号，或按名称找编号；找不到返回null
        /// </summary>
        private static string DeviceId(Dictionary<string, string> devices, string device)
        {
            if (devices == null) return null;
            // A key is returned as it is; otherwise the first entry whose value equals the text
            // gives its key. For example, "Mic A" in {"id1":"Mic A"} gives "id1". When nothing
            // matches, the default pair's null Key comes back. Callers pass a non-null device,
            // because ContainsKey throws on null.
            return devices.ContainsKey(device) ? device : devices.FirstOrDefault(d => d.Value == device).Key;
        }

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            var api = InteractiveInfo.EvnevexCatureApi;
            api.StopRecordStream();
            EvnevexCaptureApi.StopVideoCapture();
            api.StopMic();
            api.StopSpk();
            api.StopMMNotification();
            // "changedmp4" is sent only after the stream, capture and devices have all been
            // stopped.
            SendMessage(App.LivingWindowHandle, "changedmp4");
        }

        private void SendMessage(IntPtr hwnd, string strMsg)
        {
            if (hwnd == IntPtr.Zero) return;
            CopyDataStruct cds;
            cds.dwData = IntPtr.Zero;
            cds.lpData = strMsg;
            // The byte count uses the same default ANSI encoding as the LPStr marshalling, plus
            // one for the terminating null: "hidden" gives 7.
            cds.cbData = System.Text.Encoding.Default.GetBytes(strMsg).Length + 1;
            SendMessage(hwnd, WM_COPYDATA, 0, ref cds);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_COPYDATA)
            {
                CopyDataStruct cds = (CopyDataStruct)Marshal.PtrToStructure(lParam, typeof(CopyDataStruct));
                logger.Info("msg=" + cds.lpData);
                string[] p = cds.lpData.Split(',');
                var api = InteractiveInfo.EvnevexCatureApi;
                //直播助手用 inimicrop/micropvalueinit、inispeaker/speakervalueinit 选设备（名称或编号）
                string device = p.Length > 1 ? cds.lpData.Substring(p[0].Length + 1) : null;
                if ((p[0] == "inimicrop" || p[0] == "micropvalueinit") && device != null)
                {
                    string id = DeviceId(InteractiveInfo.MicDic, device);
                    // Picking the device that is already in use does not restart it.
                    if (id != null && id != InteractiveInfo.CurrentMicrophone)
                    {
                        InteractiveInfo.CurrentMicrophone = id;
                        api.StopMic();
                        api.SetMic(id);
                        api.StartMic(id);
                    }
                }
                else if ((p[0] == "inispeaker" || p[0] == "speakervalueinit") && device != null)
                {
                    string id = DeviceId(InteractiveInfo.SpkDic, device);
                    if (id != null && id != InteractiveInfo.CurrentSpeaker)
                    {
                        InteractiveInfo.CurrentSpeaker = id;
                        api.StopSpk();
                        api.SetSpk(id);
                        api.StartSpk(id);
                    }
                }
                else if (p[0] == "show") Show();
                else if (p[0] == "hidden") Hide();
            }
            // handled is never set, so these messages also go on to the window's default
            // processing.
            return IntPtr.Zero;
        }
    }
}
