/*
 * Copies the launch arguments by position into static fields that MainWindow reads later. It then
 * loads the capture library and lists the devices, picking the first listed microphone and speaker
 * as the current ones. Finally it creates a MainWindow and forces its handle into being without
 * showing it, so the window's SourceInitialized handler starts recording while the window stays
 * hidden.
 */
using log4net;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Interop;

namespace SelviTix
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        private static ILog logger = LogManager.GetLogger("App");

        /// <summary>
        /// 启动参数，顺序同直播助手 StartRtmp 所传
        /// </summary>
        public static string exeName, liveCourseCode, resName, cookieKey, cookieVal, BASE_URL, screenInfo, teacherName, liveRtmp, useCode, moduelPath, rtmpFilePath;
        public static float dpiScale = 1.0f;
        /// <summary>
        /// 直播助手窗口句柄
        /// </summary>
        public static IntPtr LivingWindowHandle = IntPtr.Zero;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            string[] args = e.Args;
            logger.Info("启动参数:" + string.Join(" ", args));
            // Positions past the end of the arguments give null, so a short command line leaves
            // the later fields null instead of throwing.
            string Arg(int i) => i < args.Length ? args[i] : null;
            exeName = Arg(0);
            liveCourseCode = Arg(1);
            resName = Arg(2);
            cookieKey = Arg(3);
            cookieVal = Arg(4);
            BASE_URL = Arg(5);
            screenInfo = Arg(6);
            teacherName = Arg(7);
            liveRtmp = Arg(8);
            useCode = Arg(9);
            moduelPath = Arg(10);
            // Parsed with the current culture. A missing, unparsable, zero or negative value gives
            // 1.0, while "1.5" gives 1.5.
            dpiScale = float.TryParse(Arg(11), out float d) && d > 0 ? d : 1.0f;
            // The handle arrives as a decimal number. If it fails to parse, it stays IntPtr.Zero,
            // and MainWindow then skips every message it would send.
            LivingWindowHandle = long.TryParse(Arg(12), out long h) ? new IntPtr(h) : IntPtr.Zero;
            rtmpFilePath = Arg(13);

            InteractiveInfo.EvnevexCatureApi = new EvnevexCaptureApi();
            InteractiveInfo.EvnevexCatureApi.Load();
            InteractiveInfo.EvnevexCatureApi.GetDevices();
            // FirstOrDefault gives null when a dictionary has no entries, so the current device
            // can be null here.
            InteractiveInfo.CurrentMicrophone = InteractiveInfo.MicDic.Keys.FirstOrDefault();
            InteractiveInfo.CurrentSpeaker = InteractiveInfo.SpkDic.Keys.FirstOrDefault();
            //窗口先隐藏（直播助手托盘菜单"显示推流设置"才显示），只建句柄，SourceInitialized挂消息并开始推流
            new WindowInteropHelper(new MainWindow()).EnsureHandle();
        }
    }
}
