using log4net;
using System;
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

        [DllImport("User32.dll", EntryPoint = "SendMessage")]
        private static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, ref CopyDataStruct lParam);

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
            InteractiveInfo.EvnevexCatureApi.MicValum += v => Dispatcher.BeginInvoke(new Action(() => micVolume.Volume = v));
            InteractiveInfo.EvnevexCatureApi.SpkValume += v => Dispatcher.BeginInvoke(new Action(() => spkVolume.Value = v));
            SourceInitialized += MainWindow_SourceInitialized;
            Closed += MainWindow_Closed;
        }

        private void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            HwndSource.FromHwnd(hwnd).AddHook(WndProc);
            StartRecord();
            SendMessage(App.LivingWindowHandle, "startRtmp," + hwnd.ToInt64());
            if (!string.IsNullOrEmpty(App.exeName))
            {
                //直播助手下课时释放其令牌，录屏随之结束
                new Thread(() =>
                {
                    Mutex mutex = new Mutex(false, App.exeName);
                    try { mutex.WaitOne(); } catch (AbandonedMutexException) { }
                    mutex.ReleaseMutex();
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
            int w = (int)(SystemParameters.PrimaryScreenWidth * App.dpiScale);
            int h = (int)(SystemParameters.PrimaryScreenHeight * App.dpiScale);
            api.StartVideoCapture1(IntPtr.Zero, 0, 0, w, h, Fps);
            string flvFile = App.rtmpFilePath + ".flv";
            if (!string.IsNullOrEmpty(App.liveRtmp) && !App.liveRtmp.StartsWith("undefined"))
                api.StartRecordStream(Fps, w, h, App.liveRtmp, flvFile);
            else
                api.StartRecordStream(Fps, w, h, flvFile);
            logger.Info("开始录屏:" + flvFile);
        }

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            var api = InteractiveInfo.EvnevexCatureApi;
            api.StopRecordStream();
            EvnevexCaptureApi.StopVideoCapture();
            api.StopMic();
            api.StopSpk();
            api.StopMMNotification();
            SendMessage(App.LivingWindowHandle, "changedmp4");
        }

        private void SendMessage(IntPtr hwnd, string strMsg)
        {
            if (hwnd == IntPtr.Zero) return;
            CopyDataStruct cds;
            cds.dwData = IntPtr.Zero;
            cds.lpData = strMsg;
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
                if (p[0] == "inimicrop" && p.Length > 1)
                {
                    InteractiveInfo.CurrentMicrophone = p[1];
                    api.StopMic();
                    api.SetMic(p[1]);
                    api.StartMic(p[1]);
                }
                else if (p[0] == "inispeaker" && p.Length > 1)
                {
                    InteractiveInfo.CurrentSpeaker = p[1];
                    api.StopSpk();
                    api.SetSpk(p[1]);
                    api.StartSpk(p[1]);
                }
                else if (p[0] == "show") Show();
                else if (p[0] == "hidden") Hide();
            }
            return IntPtr.Zero;
        }
    }
}
