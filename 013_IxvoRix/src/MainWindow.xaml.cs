/*
 * Sets up the assistant's main window. The constructor reads launch settings from the browser link
 * or from a message handed over by a later launch, parses them as a query string into static App
 * fields and bjyHost, and only then starts the local WebSocket server and the pen tablet helper.
 * Tablet events come in through HyPenAssis handlers. These turn connection status, calibration
 * progress and scroll position into small JSON messages for the web page, and save finished
 * calibration to the board settings file. Quiz answers are polled by a thread timer that is
 * created once.
 */
using IxvoRix.Helper;
using IxvoRix.Helper.BWebSocket;
using IxvoRix.BWebSocket.Behavior;
using HyPenAssis;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Web;
using System.Windows;
using System.Net;
using System.Threading;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Windows.Interop;
using System.Windows.Forms;
using IxvoRix.HelpWindows;
using System.Security.Cryptography;
using System.Windows.Threading;
using System.IO.Compression;
using IxvoRix.BWebSocket;
using System.Windows.Shell;
using jaltatro.Common;

namespace IxvoRix
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        log4net.ILog logger = log4net.LogManager.GetLogger("MainWindow");
        private WebSocketSharp.Server.WebSocketServer websocket;
        private int iState = 0;   // 加载 =0  正在直播=1
        private string screenInfo;
        /// <summary>
        /// Read once when the window is constructed: the width of the primary display in pixels, as
        /// reported by GetSystemMetrics.
        /// </summary>
        private int mainScreenwidth = CommonHelper.GetSystemMetrics(CommonHelper.SM_CXSCREEN);
        private int mainScreenheight = CommonHelper.GetSystemMetrics(CommonHelper.SM_CYSCREEN);
        private static Mutex mutex;
        private string teacherName;  //教师姓名
        private string bjyParam;  //笔录云URL参数
        private int titleCount = 0;  //窗口标题的长度
        bool isRtmpUrlOK;
        HyPenAssis.HyPenAssis hypenAssis;
        int messageLeft = 0;
        int messageTop = 0;
        System.Threading.Timer timer;
        public event RecordChangeEventHandler OnRecordChange;
        public event RtmpChangeEventHandler OnRtmpChange;
        private bool isNorEnd = false;
        System.Threading.Timer questionTimer;
        System.Threading.Timer screenTimer;
        private bool isWaitCreateImg = false;

        public bool IsAnswer
        {
            get; set;
        }
        public bool IsLiveRtmp
        {
            get; set;
        }
        private Process recordProc = new Process();
        private bool isRecodering = false;
        private double eslipsTime = 0;
        private string time;
        private bool isRealClose = false;
        private SelveVia remoteWsClient;
        private SelveVia remoteWsClient4City;
        EvnevexWebSockerClient evnevexWebSockerClient = new EvnevexWebSockerClient();
        List<AssistantWsBehavior> lstWsBehavior = new List<AssistantWsBehavior>();
        object wslocker = new object();
        private Process answerProc = new Process();
        /// <summary>
        /// Static window handle that receives the "hypenconnect" and "hypendisconnect" notices when
        /// the tablet's state changes while IsAnswer is true.
        /// </summary>
        public static IntPtr AnswerQuestionHandle;

        #region 向RecoderAssist发送笔录消息

        //API引用
        [DllImport("User32.dll", EntryPoint = "FindWindow")]
        public static extern System.IntPtr FindWindow(string lpClassName, string lpWindowName);
        //API引用
        [DllImport("User32.dll", EntryPoint = "SendMessage")]
        private static extern int SendMessage(System.IntPtr hWnd, int Msg, int wParam, ref CopyDataStruct lParam);
        //常数
        public const int WM_COPYDATA = 0x004A;

        [DllImport("user32")]
        public static extern bool ChangeWindowMessageFilter(uint msg, int flags);

        #endregion

        System.Windows.Forms.Screen currScreen = System.Windows.Forms.Screen.PrimaryScreen;
        string myTitle = "";
        DispatcherTimer titleTimer = new DispatcherTimer();

        float dpiScale = 1.0f;
        int dpi = -1;
        /// <summary>
        /// Created with the window, so the calibration handlers can always write into its
        /// boardSetEntity and update its progress controls.
        /// </summary>
        SetBoardWindow setBoardWindow = new SetBoardWindow();
        SetHypenWindow setHypenWindow = new SetHypenWindow(); 
        object locker = new object();
        private string RecoderAssistProcessName = "RecoderAssist";
        private object questionLocker = new object();
        private object screenLocker = new object();
        private string screentype = "yes";
        private List<WhiteBoardUploadEntity> whiteBoardUploadList = new List<WhiteBoardUploadEntity>();
        private List<WhiteBoardInfoEntity> whiteBoardInfoList = new List<WhiteBoardInfoEntity>();
        private string outFilePath = "";
        private string rtmpFilePath = "";
        private DateTime rectime = DateTime.Now;

        /// <summary>
        /// msg is null on a first launch, when settings come from the command line; otherwise it
        /// carries the query string from a later launch. If parsing throws, the constructor returns
        /// early and neither the WebSocket server nor the tablet is started.
        /// </summary>
        public MainWindow(string msg)
        {
            try
            {
                InitializeComponent();
                IniWindowsEvent();
                try
                {
                    string[] args = System.Environment.GetCommandLineArgs();  //参数列表
                    if (string.IsNullOrEmpty(msg))
                    {
                        logger.Info("启动参数:" + string.Join(" ", args));
                    }
                    else
                    {
                        logger.Info("消息参数:" + msg);
                    }
                    IniEnvironmentCommand(msg, args);
                    // App.BASE_URL is only set inside IniEnvironmentCommand, so this check must
                    // come after it. If the link had no baseUrl, the value is null here,
                    // StartsWith throws, and the catch below stops the startup. The callback is
                    // process-wide because it is set on ServicePointManager.
                    if (App.BASE_URL.StartsWith("https://"))
                    {
                        ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
                    }
                }
                catch (Exception ex)
                {
                    logger.Error("启动异常", ex);
                      
                    return;
                }
            }
            catch (Exception e)
            {
                logger.Error("Main异常", e);
                return;
            }
            // The server is started before the tablet because the pen status handler sends nothing
            // while websocket is still null.
            InitialWebSocket();
            IniHypenAssis();
        }

        /// <summary>
        /// 注册窗口事件
        /// </summary>
        private void IniWindowsEvent()
        {
            this.Loaded += new RoutedEventHandler(Window_Loaded);
            LocationChanged += new EventHandler(Window_LocationChanged);
            StateChanged += new EventHandler(Window_StateChanged);
            Closing += new System.ComponentModel.CancelEventHandler(MainWindow_Closing);
            Closed += new EventHandler(MainWindow_Closed);
        }

        #region  HTTPS证书验证
        /// <summary>
        /// Accepts a server certificate only when SSL reports no policy errors at all.
        /// </summary>
        private static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None;
        }
        #endregion

        #region 启动时，处理参数

        /// <summary>
        /// pargs[0] is the executable path, so the link is read from pargs[1]. A first argument of
        /// "EvnevexDebug" skips parsing entirely. When the argument starts with App.startpreffixe,
        /// that prefix and one trailing slash are removed: prefix + "a=1&amp;b=2/" becomes
        /// "a=1&amp;b=2".
        /// </summary>
        private void IniEnvironmentCommand(string msg, string[] pargs)
        {
            string totalArgs = null;
            if (msg == null)
            {
                logger.Info("首次启动");
                if (pargs.Length >= 2 && pargs[1] != "EvnevexDebug" && pargs.Length > 1)
                {

                   string preStr = App.startpreffixe;
                    totalArgs = pargs[1];

                    if (totalArgs.StartsWith(preStr))
                    {
                       totalArgs = totalArgs.Substring(preStr.Length);
                        if (totalArgs.Length > 0 && totalArgs[totalArgs.Length - 1] == '/')
                        {
                            totalArgs = totalArgs.Substring(0, totalArgs.Length - 1);
                        }
                    }
                    // An argument without the prefix is parsed as it stands.
                    NameValueCollection namesCollection = HttpUtility.ParseQueryString(totalArgs);
                    AnalysisEnvironmentCommand(namesCollection);
                }
            }
            else
            {
                logger.Info("第二次启动");
                // A message from a later launch is parsed directly, with no prefix or slash
                // stripping.
                NameValueCollection namesCollection = HttpUtility.ParseQueryString(msg);
                AnalysisEnvironmentCommand(namesCollection);
            }
        }

        private void AnalysisEnvironmentCommand(NameValueCollection namesCollection)
        {
            // ParseQueryString has already decoded the value once. The extra UrlDecode turns the
            // nested, separately encoded query into plain name=value pairs for the
            // ParseQueryString call further down.
            bjyParam = HttpUtility.UrlDecode(namesCollection["bjyParam"]);
            App.liveCourseCode = namesCollection["liveCourseCode"];
            App.areaCode = namesCollection["areaCode"];
            App.cityPath = namesCollection["cityPath"];
            App.resName = namesCollection["resName"];
            App.isOne = namesCollection["isOne"];
            App.isFamous = namesCollection["isFamous"];
            // Without App.HasRtmp, liveRtmp is forced to an empty string and never left null.
            if (App.HasRtmp)
            {
                App.liveRtmp = namesCollection["liveRtmp"];
            }
            else
            {
                App.liveRtmp = "";
            }
            App.liveInfoId = namesCollection["liveInfoId"];
            App.cookieVal = namesCollection["cookieVal"];
            App.loginAccount = namesCollection["loginAccount"];
            App.useCode = namesCollection["useCode"];
            App.moduelPath = namesCollection["moduelPath"];
            App.subjectCode = namesCollection["teacherSubjectCode"];
            // A key missing from the query gives null. On a second launch this overwrites the
            // earlier value, because every field is reassigned.
            App.BASE_URL = namesCollection["baseUrl"];
            App.CITY_HPST_URL = namesCollection["cityHost"];
            App.HTTPS_URL = namesCollection["httpsUrl"];
            // If bjyParam was absent, UrlDecode yields null and ParseQueryString throws; during
            // construction that exception is caught and ends startup.
            NameValueCollection param = HttpUtility.ParseQueryString(bjyParam);
            teacherName = param["user_name"];
            App.teacherName = teacherName;
            App.roomId = namesCollection["roomId"];
            App.sign = param["sign"];
            App.BJY_HOST = namesCollection["host"];
            App.partner_id = namesCollection["partnerId"];
            App.partner_key = namesCollection["partnerKey"];
            // Both session ids are cleared on every parse, including a second launch.
            App.sessionid4web = null;
            App.sessionid4city = null;
            bjyHost.bjyParam = bjyParam;
            // Runs last, once teacherName and the App fields hold the new values.
            SetTitle();
            
        }
        #endregion

        #region 笔录板事件处理
        /// <summary>
        /// 初始化智能手写板插件
        /// </summary>
        private void IniHypenAssis()
        {
            try
            {
                // GetHyPenAssis returns the shared instance. Only the status event belongs to the
                // instance; the other three are static events, so a repeated subscription would
                // add duplicate handlers. All handlers are attached before Init, so any event
                // raised while initializing already has a listener.
                hypenAssis = HyPenAssis.HyPenAssis.GetHyPenAssis();
                hypenAssis.OnPenStatusChange += new PenStatusChangedEventHandler(HypenAssis_OnPenStatusChange);
                HyPenAssis.HyPenAssis.OnPenLocationChange += new PenLocationChangedEventHandler(HypenAssis_OnPenLocationChange);
                HyPenAssis.HyPenAssis.OnScreenPointChange += new ScreenPointChangedEventHandler(HyPenAssis_OnScreenPointChange);
                HyPenAssis.HyPenAssis.OnSavePointChange += new SavePointChangedEventHandler(HyPenAssis_OnSavePointChange);
                hypenAssis.Init();
            }
            catch (Exception ex)
            {
                // A failure is only logged; the window keeps running without tablet events.
                logger.Error("初始化手写板异常", ex);

            }
        }

        /// <summary>
        /// Copies the finished calibration (image bounds, sign area and the matched tablet and
        /// screen points) into the board settings, sets mode to "ai" and overwrites the JSON file
        /// at App.SETBOARD_PATH. Write or serialize errors are only logged.
        /// </summary>
        private void HyPenAssis_OnSavePointChange(OnSavePointChangeEventArgs args)
        {
            try
            {
                setBoardWindow.boardSetEntity.imgWidth = args.imgWidth;
                setBoardWindow.boardSetEntity.imgHeight = args.imgHeight;
                setBoardWindow.boardSetEntity.imgTop = args.imgTop;
                setBoardWindow.boardSetEntity.imgLeft = args.imgLeft;
                setBoardWindow.boardSetEntity.SignViewAreaTop = args.SignViewAreaTop;
                setBoardWindow.boardSetEntity.SignViewAreaBottom = args.SignViewAreaBottom;
                setBoardWindow.boardSetEntity.tabletPts = args.tabletPts;
                setBoardWindow.boardSetEntity.screenPts = args.screenPts;
                setBoardWindow.boardSetEntity.mode = "ai";
                string json = JsonHelper.ToJson(setBoardWindow.boardSetEntity);
                File.WriteAllText(App.SETBOARD_PATH, json);
            }
            catch (Exception ex)
            {

                logger.Error("保存智能定位参数失败" + ex.Message, ex);
            }
          
        }

        /// <summary>
        /// Called during calibration. A wrapai result sends the final offsets as "set_aiend" and
        /// sets ChangeType to "wrapai". Every other type sends the current target point as
        /// "set_ai". The UI work then runs through the synchronous Dispatcher.Invoke, so the tablet
        /// callback waits for it.
        /// </summary>
        private void HyPenAssis_OnScreenPointChange(OnScreenPointChangeEventArgs args)
        {
            if (args.type == (int)curPtcontent.wrapai)
            {
                string anchorStr = "{\"type\":\"board\",\"state\":\"set_aiend\",\"data\":{\"offsetX\":" + args.offsetX + ",\"offsetY\": " + args.offsetY + ",\"type\": " + args.type + "}}";
                logger.Info(anchorStr);
                HyPenAssis.HyPenAssis.ChangeType = "wrapai";
                SendWsMessage(anchorStr);
            }
            else
            {
                string anchorStr = "{\"type\":\"board\",\"state\":\"set_ai\",\"data\":{\"curtop\":" + args.curPtTop + ",\"curleft\": " + args.curPtLeft + ",\"type\": " + args.type + "}}";
                logger.Info(anchorStr);
                SendWsMessage(anchorStr);
            }
            this.Dispatcher.Invoke(new Action(() =>
            {
                // For the wrap type, the board window is hidden unless ChangeType is still "wrap".
                if (args.type == (int)curPtcontent.wrap)   //普通版修改偏移量
                {
                    if (HyPenAssis.HyPenAssis.ChangeType == "wrap"  )
                    {
                        ;
                    }
                    else
                    {
                        if (setBoardWindow != null)
                        {
                            setBoardWindow.Hide();
                        }
                    }
                }
                else if (args.type == (int)curPtcontent.first)    //智能版第一定位焦点已显示
                {
                    if (setBoardWindow != null)
                    {
                        setBoardWindow.txtSign.Text = "进度：1/4";
                        setBoardWindow.proSign.Value = 1;
                    }
                }
                else if (args.type == (int)curPtcontent.second)   //智能版第二定位焦点已显示
                {
                    if (setBoardWindow != null)
                    {
                        // Progress counts points already captured plus the one now shown. With one
                        // tablet point stored it reads "进度：2/4" and the bar is set to 2.
                        int curI = HyPenAssis.HyPenAssis.tabletPts.Count + 1;
                        setBoardWindow.txtSign.Text = "进度："+curI+"/4";
                        setBoardWindow.proSign.Value = curI;
                    }
                }
            }));
        }

        /// <summary>
        /// 手写板连接状态改变
        /// </summary>
        /// <param name="args"></param>
        private void HypenAssis_OnPenStatusChange(OnPenStatusChangeEventArgs args)
        {
            // Nothing is sent to the page until the WebSocket server exists. On connect the page
            // gets "connected"; if the tablet is not closed, it also gets the canvas size and then
            // "open".
            if (args.Connected &&websocket !=null)
            {
                string connectedStr = "{\"type\":\"board\",\"state\":\"connected\"}";
                SendWsMessage(connectedStr);
                if (!hypenAssis.IsClose)
                {
                    string areaStr = "{\"type\":\"board\",\"state\":\"set_area\",\"data\":{\"width\":" + HyPenAssis.HyPenAssis.PEN_CANVAS_WIDTH + ",\"height\":" + HyPenAssis.HyPenAssis.PEN_CANVAS_HEIGHT + "}}";
                    SendWsMessage(areaStr);
                    areaStr = "{\"type\":\"board\",\"state\":\"open\"}";
                    SendWsMessage(areaStr);
                    hypenAssis.IsClose = false;
                    if (IsAnswer)
                    {
                        // Uses the string overload of SendMessage to notify the answer window.
                        SendMessage(MainWindow.AnswerQuestionHandle, "hypenconnect");
                    }
                }
            }
            else if(websocket != null)
            {
                string disconnectStr = "{\"type\":\"board\",\"state\":\"close\"}";
                SendWsMessage(disconnectStr);
                if (IsAnswer)
                {
                    SendMessage(MainWindow.AnswerQuestionHandle, "hypendisconnect");
                }
            }
        }
        /// <summary>
        /// 定位拖拽状态改变
        /// </summary>
        /// <param name="args"></param>
        private void HypenAssis_OnPenLocationChange(OnPenLocationChangeEventArgs args)
        {
            // Top is inserted as the raw value of data. For a Top of 120 this sends
            // {"type":"board","state":"setScroll","data":120}.
            string locationStr = "{\"type\":\"board\",\"state\":\"setScroll\",\"data\":" + args.Top + "}";
            logger.Debug("给网页端发位置消息" + locationStr);
            SendWsMessage(locationStr);
        }

        #endregion

        #region 定时轮询问卷答案
        /// <summary>
        /// Creates the polling timer only once, so later calls do nothing while it exists.
        /// ConnectQuestionTimerInvoker first runs after 100 ms and then every 10 seconds on a
        /// thread-pool thread.
        /// </summary>
        private void StartQuestionTimer()
        {
            if (questionTimer == null)
            {
                //第一个参数 ：调用的方法
                //第二个参数 ：传递的object对象
                //第三个参数 ：调用方法前的等待时间。
                //第四个参数 ：调用方法的间隔时间。        
                questionTimer = new System.Threading.Timer(ConnectQuestionTimerInvoker, null, 100, 10000);
            }
        }
        #endregion
    }
}
