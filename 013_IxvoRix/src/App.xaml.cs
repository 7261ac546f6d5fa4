/*
 * Holds process-wide static state that the rest of the program reads and writes: URL paths,
 * session values, paths on disk, and screen and pen-window geometry. It also handles launch. The
 * constructor reads the HasRtmp and PushAndSave flags from the app config. It then parses the
 * first command-line argument as a query string into BASE_URL, HTTPS_URL, userRole, liveType and
 * related fields. OnStartup then applies config overrides for upload URLs and the screenshot
 * interval. It uses a named mutex to detect an instance that is already running; if it finds one,
 * it brings that window forward, sends it this launch's argument through WM_COPYDATA, and exits.
 */
using log4net;
using log4net.Config;
using System;
using System.Configuration;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Web;
using System.Threading;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using System.Drawing;

namespace IxvoRix
{
    public partial class App : Application
    {
        /// <summary>
        /// 显卡颜色
        /// </summary>
        public static string IS_GREEN = "";
        /// <summary>
        /// Prefix that GetBaseUrl and GetBaseConfig strip from the first command-line argument
        /// before using the rest, together with one trailing slash.
        /// </summary>
        public static string startpreffixe = "bztcloud://";
        public static string startEvnevexPreffixe = "jaltatro://";
        /// <summary>
        /// 讲师角色
        /// </summary>
        public const int USER_ROLE_TEACHER = 10;

        /// <summary>
        /// 助教角色
        /// </summary>
        public const int USER_ROLE_ASSISTANT = 15;

        /// <summary>
        /// 督导角色
        /// </summary>
        public const int USER_ROLE_INSPECTOR = 16;

        /// <summary>
        /// 学生角色
        /// </summary>
        public const int USER_ROLE_STUDENT = 20;

        /// <summary>
        /// 当前登录角色
        /// </summary>
        public static int userRole = USER_ROLE_TEACHER;

        /// <summary>
        /// 街机系统中直播帮助对象
        /// </summary>
        public static bool IS_BREAK = false;

        /// <summary>
        /// 街机系统中直播帮助对象
        /// </summary>
        public static int CONNECT_COUNT = 0;

        /// <summary>
        /// 基础URL 最终值/mvc
        /// </summary>
        public static string BASE_URL = "";

        /// <summary>
        /// 教育云按秒计费完  的城市测http带ip  如BASE_URL=http://192.168.1.123:8080/ba 则 Cloud_URL=http://192.168.1.123:8020/ba
        /// </summary>
        public static string CITY_HPST_URL= "";

        /// <summary>
        /// 基础urlHT
        /// </summary>
        public static string HTTPS_URL = "";

        /// <summary>
        /// 当前磁盘名称
        /// </summary>
        public static string HEAHDISK_NAME = AppDomain.CurrentDomain.BaseDirectory.Substring(0, 1).ToUpper();

        /// <summary>
        /// 配置文件路径
        /// </summary>
        public static string SETTING_PATH = AppDomain.CurrentDomain.BaseDirectory + "setting.txt";
        /// <summary>
        /// 设置文件白板配置文件路径
        /// </summary>
        public static string SETBOARD_PATH = AppDomain.CurrentDomain.BaseDirectory + "setboard.txt";
        /// <summary>
        /// 设置语言分析临时授权句柄路径
        /// </summary>
        public static string WINDOWHANDLE_PATH = AppDomain.CurrentDomain.BaseDirectory + "handle.dat";

        /// <summary>
        /// 初始化基础视频路径
        /// </summary>
        public static string BASE_VIDEO_PATH = AppDomain.CurrentDomain.BaseDirectory + "video";

        /// <summary>
        /// 初始化基础答疑视频路径
        /// </summary>
        public static string BASE_ANSWER_PATH = System.Environment.GetEnvironmentVariable("TEMP") + Path.DirectorySeparatorChar + "answer";

        /// <summary>
        /// 初始化基础web视频路径
        /// </summary>
        public static string BASE_WEBVIDEO_PATH = AppDomain.CurrentDomain.BaseDirectory + "video";
        /// <summary>
        /// 初始化info.dat视频路径
        /// </summary>
        public static string BASE_VIDEO_INFO_PATH = AppDomain.CurrentDomain.BaseDirectory + "video" + Path.DirectorySeparatorChar + "info.dat";
        /// <summary>
        /// 初始化info.dat视频路径
        /// </summary>
        public static string BASE_VIDEO_INFOSETTING_PATH = AppDomain.CurrentDomain.BaseDirectory + "video" + Path.DirectorySeparatorChar + "infoSetting.dat";
        /// <summary>
        /// 初始化pathSetting.dat视频路径
        /// </summary>
        public static string BASE_VIDEO_PATHSETTING_PATH = AppDomain.CurrentDomain.BaseDirectory + "video" + Path.DirectorySeparatorChar + "pathSetting.dat";
        /// <summary>
        /// 初始化临时info.dat视频路径
        /// </summary>
        public static string BASE_VIDEO_TMPINFO_PATH = AppDomain.CurrentDomain.BaseDirectory + "video" + Path.DirectorySeparatorChar + "tmpinfo.dat";

        /// <summary>
        /// 初始化视频录制文件夹目录
        /// </summary>
        public static string BASE_VIDEO_RECODE_PATH = AppDomain.CurrentDomain.BaseDirectory + "video";

        public static readonly string LIVE_TYPE_CITY = "40";

        /// <summary>
        /// 截图url
        /// </summary>
        public const string WHITEBOARD_URL_UPLOAD = "/mvc/upload/";

        //截图全面上传
        public const string WHITEBOARD_ALL_UPLOAD = "/apps4city/o2o/common/saveImage";
        /// <summary>
        /// 授权url
        /// </summary>
        public const string CITY_TOKEN = "/authorization/token";

        /// <summary>
        /// 截屏时长
        /// </summary>
        public static int screenStop = 60000;

        /// <summary>
        /// 白板截屏路径
        /// </summary>
        public static string WHITEBOARD_BASE_SAVE_PATH = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "\\evnevex\\whiteboard\\";
        /// <summary>
        /// 白板保存文件路径
        /// </summary>
        public static string WHITEBOARD_SAVE_PATH = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "\\evnevex\\whiteboard\\";

        //白板切换页面保存的间隔时间 URL_SAVEBLOCKLOG
        public static string WHITEBOARD_SAVE_TIMER = "";

        /// <summary>
        /// 城市城市token 
        /// </summary>
        public static string CITY_TOKEN_SESSIONID4CITY = null;


        /// <summary>
        /// 教育云登录
        /// </summary>
        public static string URL_PATH_LOGIN = "/public/login";

        /// <summary>
        /// 上传文件URL
        /// </summary>
        public static string URL_UPLOAD = "/videoConv/uploadFile/upload/local";

        public const string URL_NEWUPLOAD = ("/dataDepot/chunkedDiskUpload.shtml");

        /// <summary>
        /// 调用获取文件信息
        /// </summary>
        public static string URL_CHECKED_INFO = "/videoConv/uploadFile/chunkedInfoQuery";

        /// <summary>
        ///访问蓝光课白板截图信息
        /// </summary>
        public const string URL_SAVEBLOCKLOG = "/apps/check/content/saveBlockLog";

        /// <summary>
        /// 问题状态修改URL
        /// </summary>
        public const string URL_QUESTION_STATUS = "/live/course/doubt/changeDoubtStatus";

        /// <summary>
        /// 获取未回答问题数URL
        /// </summary>
        public const string URL_GETQUESTION_COUNT = "/live/course/doubt/getDoubtMap";

        /// <summary>
        /// 截图保存URL
        /// </summary>
        public const string URL_SCREENSHOT_SAVE = "/live/screenshot/save";

        /// <summary>
        ///直播资源上传url
        /// </summary>
        public static string URL_LIVE_RES = "/resorg/uploadLiveRes/saveMedia";

        /// <summary>
        /// The 4CITY constants from here on repeat the matching /live paths under /live4city.
        /// </summary>
        public const string URL_LIVE_RES_LIVE4CITY = "/live4city/uploadRes/saveMedia";

        public const string URL_QUESTION_STATUS_LIVE4CITY = "/live4city/course/doubt/changeDoubtStatus";

        public const string URL_GETQUESTION_COUNT_LIVE4CITY = "/live4city/course/doubt/getDoubtMap";

        public const string URL_SCREENSHOT_SAVE4CITY = "/live4city/screenshot/save";

        public const string URL_SAVEPLAYLOG = "/live/public/operate/saveLiveCoursePlayLog";

        //直播课件详情接口
        public const string URL_SCREENSHOT_LIST = "/live/screenshot/list";
        public const string URL_SCREENSHOT_LIST4CITY = "/live4city/screenshot/list";

        //截图详情
        public const string URL_SCREENSHOT_detail = "/live/screenshot/detail/page";
        public const string URL_SCREENSHOT_detail4CITY = "/live4city/screenshot/detail/page";

        public const string URL_ROOM_AUTH = "/live/checkIMAuth";
        public const string URL_ROOM_AUTH4CITY = "/live4city/checkIMAuth";

        /// <summary>
        /// 答疑图片URL
        /// </summary>
        public static string URL_GETQUESTION_IMG = "/dataDepot/see.html";

        /// <summary>
        /// cookieKey
        /// </summary>
        public static string cookieKey = "Cookie";

        /// <summary>
        /// cookieKey
        /// </summary>
        public static string cookieVal = null;

        /// <summary>
        /// 课程ID
        /// </summary>
        public static string liveCourseCode = null;

        public static string resName = null;

        /// <summary>
        /// 获取回放参数
        /// </summary>
        public static string bjyParam = null;

        /// <summary>
        /// 隶属地区
        /// </summary>
        public static string areaCode = null;

        /// <summary>
        /// 验证码
        /// </summary>
        public static string sign = null;

        /// <summary>
        /// 城市文件路径
        /// </summary>
        public static string cityPath = null;

        /// <summary>
        /// LB websocket URL
        /// </summary>
        public static string WS_URL = null;

        /// <summary>
        /// LB websocket URL
        /// </summary>
        public static string WS_URL_CITY = null;

        /// <summary>
        /// sessionid4web
        /// </summary>
        public static string sessionid4web = null;

        /// <summary>
        /// sessionid4city
        /// </summary>
        public static string sessionid4city = null;

        /// <summary>
        /// 直播类型
        /// </summary>
        public static string liveType = null;

        public const string LIVE_CLIENT_TYPE_BJY = "bjylive";

        public const string LIVE_CLIENT_TYPE_DSY = "xsjylive";

        /// <summary>
        /// 会话的key
        /// </summary>
        public static string loginAccount = null;

        /// <summary>
        /// 会话token的key
        /// </summary>
        public static string tokenKey = "tokenKey";

        /// <summary>
        /// 是否支持rtmp
        /// </summary>
        public static bool HasRtmp = false;

        /// <summary>
        /// 是否支持旧的开启和保存合并在一起
        /// </summary>
        public static bool PushAndSave = true;

        /// <summary>
        /// rtmp
        /// </summary>
        public static string liveRtmp = null;


        /// <summary>
        /// 名师直播间
        /// </summary>
        public static string isFamous = null;

        /// <summary>
        /// 使用编码
        /// </summary>
        public static string useCode = null;

        /// <summary>
        /// 教师名称
        /// </summary>
        public static string teacherName = null;

        /// <summary>
        ///模块路径 
        /// </summary>
        public static string moduelPath = null;

        /// <summary>
        ///学科Code
        /// </summary>
        public static string subjectCode = null;

        //保存当前构造方法传过来的对象
        public static LauncherWindow LauncherWindow = null;

        //主显示屏界面的上边位置
        public static double mainTop = 0;

        //主显示屏界面的左边位置
        public static double mainLeft = 0;

        //主显示屏界面的宽度
        public static double mainWidth = SystemParameters.WorkArea.Size.Width;

        //主显示屏界面的高度
        public static double mainHeight = SystemParameters.WorkArea.Size.Height;

        //桌面分辨率dpi向左偏移量
        public static int workingAreaLeft=0;
        //桌面分辨率Dpi向上偏移量
        public static int workingAreaTop=0;

        //缩小前画笔窗口的宽度
        public static int hypenAssiswidth = 0;

        //缩小前画笔窗口的高度
        public static int hypenAssisheight = 0;

        //缩小前电脑的宽度
        public static int hypenAssisScreenwidth = 0;

        //缩小前电脑的高度
        public static int hypenAssisScreenheight = 0;

        /// <summary>
        /// Fully qualified because both System.Drawing and System.Windows are imported, and each of
        /// them defines a Point type.
        /// </summary>
        public static System.Drawing.Point hypenAssisp0;

        //用户使用缩放的类型 2-放大 和3-缩小
        public static string hypenAssisChangeType = "";

        //用户的USERCODE
        public static string liveUserCode = "";

        public static string roomId = "";

        //绑定画笔窗口失败后不需要再发送同步坐标消息
        public static bool IsStopHeart = false;

        public static string partner_id = "";

        public static string partner_key = "";

        //教育云域名
        public static string BJY_HOST = "";

        /// <summary>
        /// 上传ppt
        /// </summary>
        public static string URL_UPLOADDOC = "/openapi/doc/uploadDoc";

        /// <summary>
        /// 获取ppt
        /// </summary>
        public static string URL_ROOMDOC = "/openapi/doc/listDoc";
         

        /// <summary>
        /// 删除ppt
        /// </summary>
        public static string URL_DELETEDOC = "/openapi/doc/removeDoc";

        /// <summary>
        /// 脚本文件路径
        /// </summary>
        public static string JS_PATH = AppDomain.CurrentDomain.BaseDirectory;

    #region  教育云开课使用
        /// <summary>
        /// 教育云回放房间id
        /// </summary>
        public static string onlineRecordId = null;

        /// <summary>
        /// 课程详情id
        /// </summary>
        public static string liveInfoId = null;

        /// <summary>
        /// 直播在线状态
        /// </summary>
        public static string teacherOnlineStatus = null;

        /// <summary>
        ///是否一对一上课 1.是  非1不是
        /// </summary>
        public static string isOne = "0";

        /// <summary>
        /// 是否使用RTMPP 1是 其他否
        /// </summary>
        public static string isRtmp = "0";
        #endregion

        #region  答疑使用相关信息
        /// <summary>
        /// 问题ID
        /// </summary>
        public static string questionId = null;

        /// <summary>
        /// 用户名
        /// </summary>
        public static string userName = null;

        #endregion
        #region  家教使用相关信息
        /// <summary>
        /// All six tutor paths resolve to the same folder under the local application data
        /// directory, so files written through any of them share one directory.
        /// </summary>
        public static string tutorImgPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "\\evnevex\\tutor\\";

        public static string tutorDownImgPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "\\evnevex\\tutor\\";
        public static string tutorDownChangeImgPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "\\evnevex\\tutor\\";
        public static string tutorDownYasuoPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "\\evnevex\\tutor\\";
        public static string tutorA4TmpPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "\\evnevex\\tutor\\";

        public static string tutorA4UploadPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "\\evnevex\\tutor\\";

        /// <summary>
        /// 开始家教URL
        /// </summary>
        public static string URL_STARTTUTOR = "/apps4city/o2o/teacher/startToturing";

        /// <summary>
        /// 闭合家教URL
        /// </summary>
        public static string URL_CLOSETUTOR = "/apps4city/o2o/teacher/closeToturing";

        /// <summary>
        /// 结束家教URL
        /// </summary>
        public static string URL_ENDTUTOR = "/apps4city/o2o/teacher/endToturing";

        /// <summary>
        /// 截图图片保存URL
        /// </summary>
        public static string URL_SAVEIMAGE = "/apps4city/o2o/common/saveImage";

        /// <summary>
        /// home监听URL
        /// </summary>
        public static string URL_TUTORHRART = "/apps4city/o2o/teacher/heartbeat";

        public static string URL_SAVE_STUDENT = "/apps4city/o2o/common/saveImage";

        #endregion

        #region

        public const string URL_ROOM_ENDCLASS = "/live/teacher/endClass";

        #endregion




        /// <summary>
        /// These user32 imports let HandleRunningInstance restore and focus the main window of the
        /// earlier instance.
        /// </summary>
        [DllImport("User32.DLL", EntryPoint = "ShowWindow")]
        static extern bool ShowWindow(IntPtr hWnd, int cmdShow);

        [DllImport("User32.DLL", EntryPoint = "SetForegroundWindow")]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "IsIconic")]
        static extern bool IsIconic(IntPtr hWnd);

        [DllImport("User32.DLL", EntryPoint = "FindWindow")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// Managed mirror of the Win32 COPYDATASTRUCT, with fields in the native order dwData,
        /// cbData, lpData. It is passed by ref as lParam of a WM_COPYDATA message.
        /// </summary>
        public struct CopyDataStruct
        {
            public IntPtr dwData;

            public int cbData;

            /// <summary>
            /// lpData is marshalled as an ANSI string, which is why SendMessage(IntPtr, string)
            /// sizes cbData from Encoding.Default bytes rather than from the UTF-16 length.
            /// </summary>
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]

            public string lpData;

        }

        /// <summary>
        /// Private overload taking a CopyDataStruct; callers go through the public
        /// SendMessage(IntPtr, string) wrapper, which fills the struct.
        /// </summary>
        [DllImport("User32.DLL", EntryPoint = "SendMessage")]
        private static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, ref CopyDataStruct lParam);

        /// <summary>
        /// Restores the window with ShowWindow(…, 9), the SW_RESTORE command, only when it is
        /// minimized, because restoring a window that is not minimized could change its maximized
        /// state. SetForegroundWindow then runs in either case.
        /// </summary>
        private static void HandleRunningInstance(Process instance)
        {
            if (IsIconic(instance.MainWindowHandle))
            {
                ShowWindow(instance.MainWindowHandle, 9);
            }
            SetForegroundWindow(instance.MainWindowHandle);
        }
        /// <summary>
        /// Returns the other running process of this executable, or null when this is the first
        /// instance. A null result also comes back when the mutex already existed but no matching
        /// process is found, so startup then continues as if this were the first instance.
        /// </summary>
        private Process RuningInstance()
        {
            bool createdNew = false;
            string mutexName = Path.GetFileName(Assembly.GetEntryAssembly().GetName().Name);
            // Owns a mutex named after the entry assembly plus "_Mutex". createdNew comes back
            // true only for the first process that creates that name in the session.
            mutex = new Mutex(true, (mutexName + "_Mutex"), out createdNew);
            if (createdNew)
            {
                return null;
            }
            Process currentProcess = Process.GetCurrentProcess();
            foreach (Process process in Process.GetProcessesByName(currentProcess.ProcessName))
            {
                // A process matches only if it has the same process name, a different id and the
                // same executable path. This excludes the current process and any same-named
                // program started from another folder.
                if (process.Id != currentProcess.Id
                        && currentProcess.MainModule.FileName == process.MainModule.FileName)
                {
                    return process;
                }
            }
            return null;
        }
        /// <summary>
        /// Kept in a field so the mutex stays referenced, and its name stays claimed, for as long
        /// as the App object lives.
        /// </summary>
        private Mutex mutex;
        public const int WM_COPYDATA = 0x004A;//Windows系统中定义的WM_COPYDATA消息值，用于C#跨进程传递数据使用。
        /// <summary>
        /// Shared by the constructor, GetBaseUrl, OnStartup and InitURL; the logger name
        /// "Application" selects the log4net settings that apply.
        /// </summary>
        ILog logger = LogManager.GetLogger("Application");
        /// <summary>
        /// HasRtmp must be set before GetBaseUrl runs, because GetBaseUrl keeps liveRtmp only when
        /// HasRtmp is true. Both flags become false unless the config value is "true" in any letter
        /// case, so a missing PushAndSave key overrides its default of true.
        /// </summary>
        public App()
        {
        
            try
            {
                string HasRtmpStr = ConfigurationManager.AppSettings["HasRtmp"];
                if (!string.IsNullOrEmpty(HasRtmpStr) && HasRtmpStr.ToLower() == "true")
                {
                    HasRtmp = true;
                }
                else
                {
                    HasRtmp = false;
                }
                string PushAndSaveStr = ConfigurationManager.AppSettings["PushAndSave"];
                if (!string.IsNullOrEmpty(PushAndSaveStr) && PushAndSaveStr.ToLower() == "true")
                {
                    PushAndSave = true;
                }
                else
                {
                    PushAndSave = false;
                }
                GetBaseUrl();
            }
            catch (Exception e)
            {
                logger.Error("获取BaseUrl失败", e);
            }

        }


        /// <summary>
        /// Example: the first argument is the prefix followed by
        /// "baseUrl=A&amp;role=20&amp;liveType=B/". The prefix and the trailing slash are removed,
        /// the rest is parsed, and the result is BASE_URL = "A", userRole = 20 and App.liveType =
        /// "B". With no argument, every field keeps its default.
        /// </summary>
        private void GetBaseUrl()
        {
            try
            {
                string[] args = Environment.GetCommandLineArgs();
                string splitStr = null;
                logger.Info("启动参数:" + string.Join(" ", args));
                if (args.Length > 1)
                {
                    string preffixe = startpreffixe;
                    splitStr = args[1];
                    //先移除bztcloud://

                    if (splitStr.StartsWith(preffixe))
                    {
                        // When nothing follows the prefix, indexing the empty string throws. The
                        // outer catch logs it, and none of the fields are set.
                        splitStr = splitStr.Substring(preffixe.Length);
                        //移除最后的"/"
                        if (splitStr[splitStr.Length - 1] == '/')
                        {
                            splitStr = splitStr.Substring(0, splitStr.Length - 1);
                        }
                    }
                    // Values that are empty or start with "undefined" are ignored for baseUrl,
                    // httpsUrl and role, so the defaults survive placeholders from the launching
                    // page.
                    var col = HttpUtility.ParseQueryString(splitStr);
                    string baseUrl = col["baseUrl"];
                    if (!string.IsNullOrEmpty(baseUrl)
                        && !baseUrl.StartsWith("undefined"))
                    {
                        BASE_URL = baseUrl;
                    }

                    string httpsUrl = col["httpsUrl"];
                    if (!string.IsNullOrEmpty(httpsUrl)
                        && !httpsUrl.StartsWith("undefined"))
                    {
                        HTTPS_URL = httpsUrl;
                    }

                    // Assigned without checks, so a missing key sets the field to null, which
                    // replaces the default "0" for isOne.
                    isOne = col["isOne"];
                    isFamous = col["isFamous"];


                    if (HasRtmp)
                    {
                        liveRtmp = col["liveRtmp"];
                    }
                    else
                    {
                        liveRtmp = "";
                    }

                    string role = col["role"];
                    if (!string.IsNullOrEmpty(role)
                        && !role.StartsWith("undefined"))
                    {
                        // A non-numeric role makes Convert.ToInt32 throw. The catch below then
                        // skips the remaining steps, including setting liveType.
                        userRole = Convert.ToInt32(role);
                    }

                    // This local shadows the static field of the same name, hence the App.liveType
                    // qualification when storing it.
                    string liveType = col["liveType"];
                    if (string.IsNullOrEmpty(liveType) || liveType.StartsWith("undefined"))
                    {
                        logger.Error("启动参数错误：liveType字段缺失,liveType:" + liveType);
                        // liveType is the one required parameter. Without it the user is told the
                        // launch failed and the application is asked to shut down.
                        MessageBox.Show("启动参数缺失，启动失败，请重新进入", "提示", MessageBoxButton.OK);
                        this.Shutdown();
                    }
                    else
                    {
                        App.liveType = liveType;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("GetBaseUrl" + ex.Message, ex);
            }
        }


        /// <summary>
        /// InitURL runs before the single-instance check, so config overrides apply even in a
        /// process that is about to exit.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            InitURL();
            var process = RuningInstance();
            if (process != null)
            {
                logger.Info("已有启动程序");
                HandleRunningInstance(process);
                if (System.IO.File.Exists(WINDOWHANDLE_PATH))
                {
                    // The earlier instance's window handle is read as decimal text and parsed into
                    // an IntPtr. An empty file is only logged, and nothing is sent.
                    string str=File.ReadAllText(WINDOWHANDLE_PATH);
                    if(!string.IsNullOrEmpty(str)){
                        IntPtr Handle = new IntPtr(long.Parse(str));
                        string baseConfig = GetBaseConfig();
                        logger.Info("第二次启动参数"+baseConfig);
                        // Forwards this launch's argument string to the earlier instance, so it
                        // can act on the new parameters.
                        SendMessage(Handle, baseConfig);
                    }else{
                        logger.Error("读取程序句柄错误");
                    }

                }
        
                // Reached whenever another instance was found, whether or not the handle file
                // existed, so a second process never shows its own UI.
                Environment.Exit(0);
            }
        }
        /// <summary>
        /// Each URL override applies only when its config value is non-empty; otherwise the value
        /// compiled into the field stays in place.
        /// </summary>
        private void InitURL()
        {
            try
            {
                //文件上传地址
                string appSetting = ConfigurationManager.AppSettings["UpLoadUrl"];
                if (!string.IsNullOrEmpty(appSetting) )
                {
                 
                        URL_UPLOAD = appSetting;

                }
                //直播上传截图
                 appSetting = ConfigurationManager.AppSettings["LiveResUrl"];
                if (!string.IsNullOrEmpty(appSetting))
                {
                  
                        URL_LIVE_RES = appSetting;
                }

                //直播上传截图
                appSetting = ConfigurationManager.AppSettings["ChunkedInfoUrl"];
                if (!string.IsNullOrEmpty(appSetting))
                {

                    URL_CHECKED_INFO = appSetting;
                }



                // Assigned directly, so IS_GREEN becomes null when the IsGreen key is missing.
                IS_GREEN = ConfigurationManager.AppSettings["IsGreen"];

                //截屏时长配置
                try
                {
                    // Config holds seconds, and the field holds milliseconds: "45" becomes 45000.
                    // A missing key becomes 0 through Convert.ToInt32(null). Only a non-numeric or
                    // out-of-range value reaches the catch and restores 60000.
                    screenStop = Convert.ToInt32(ConfigurationManager.AppSettings["ScreenStop"])*1000;
                }
                catch(Exception ex)
                {
                    screenStop = 60000;
                    logger.Error("读取定时时间错误" + ex.Message, ex);
                }
            }
            catch (Exception ex)
            {
                logger.Error("从config读取URL异常", ex);
            }
        }
        /// <summary>
        /// Does nothing for a null message or a zero handle. The call is synchronous, so it waits
        /// until the receiving window has handled WM_COPYDATA, and its return value is ignored.
        /// </summary>
        public static  void SendMessage(IntPtr hwnd, string strMsg)//新进程调用此函数，向已经运行的进程发送行参字符串。
        {
            if (strMsg == null)
                return;
            if (hwnd != IntPtr.Zero)
            {
                CopyDataStruct cds;

                cds.dwData = IntPtr.Zero;

                cds.lpData = strMsg;

                // The byte count in the system ANSI code page, plus 1 for the terminating null:
                // "ab" gives 3.
                cds.cbData = System.Text.Encoding.Default.GetBytes(strMsg).Length + 1;

                int wparam = 0;

                SendMessage(hwnd, WM_COPYDATA, wparam, ref cds);

            }
        }

        /// <summary>
        /// Performs the same prefix and trailing-slash stripping as GetBaseUrl, but returns the
        /// remaining text unparsed. It returns the literal text "null", never a null reference,
        /// when there is no argument or on any exception, so SendMessage still sends something in
        /// those cases.
        /// </summary>
        private string GetBaseConfig()
        {
            try
            {
                string[] args = Environment.GetCommandLineArgs();
                string result="null";
                if (args.Length > 1)
                {
                    string preffixe = startpreffixe;
                    result = args[1];
                    //先移除bztcloud://

                    if (result.StartsWith(preffixe))
                    {
                        result = result.Substring(preffixe.Length);
                        //移除最后的"/"
                        if (result[result.Length - 1] == '/')
                        {
                            result = result.Substring(0, result.Length - 1);
                        }
                    }
                    return result;
                }
                else
                {
                    return "null";
                }
            }
            catch
            {
                return "null";
            }
        }
    }
}
