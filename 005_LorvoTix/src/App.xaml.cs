/*
 * Starts the live-classroom client from launch parameters and keeps the session's shared state in
 * static fields. GetInstance builds one App, and its constructor copies an AppParams object into
 * those statics, reads local settings and picks the IM SDK app id. OnStartup must run after that.
 * It first ends the process if another copy of the same executable is running. It then lets only
 * teacher or assistant roles reach StartupMain, which creates the IM client, fetches an optional
 * logo and opens the launcher window. Failures along the way are logged and close the application.
 */
using ZaltaVex.Const;
using LorvoTix.CommonInfo;
using LorvoTix.Help;
using Win32API = LorvoTix.Help.Win32API;
using LorvoTix.Service;
using jaltatro.CommonWindow;
using jaltatro.Entity.Room;
using jaltatro.Help;
using jaltatro.Help.Upload;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Threading;
using SelveVia.Entity;
using SelveVia.BWebSocket;
using LorvoTix.Business;

namespace LorvoTix
{
    /// <summary>
    /// Not itself a WPF Application: Current and Shutdown forward to Application.Current, so a WPF
    /// application object must already exist when they are used.
    /// </summary>
    public class App
    {

        /// <summary>  
        /// 捕获到异常信息  
        /// </summary>  
        /// <param name="message"></param>  
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate void ExceptionMessage(string message);

        private static log4net.ILog logger = log4net.LogManager.GetLogger("App");

        public static string IS_GREEN;
        public static BusinessPlatform Platform;
        /// <summary>
        /// 是否保存服务器直播播放日志
        /// </summary>
        public static bool SaveLiveCoursePlayLog;
        /// <summary>
        /// 是否在桌面截图消息时通知老师端展示
        /// </summary>
        public static bool MessageClassWatch;

        #region IM参数
        public const int TIM_SDK_APP_ID_PRODUCT = 0;//生产环境
        public const int TIM_SDK_APP_ID_TEST = 0;//测试环境
        /// <summary>
        /// Set only in the constructor, from AppParams.IsProduct; keeps its default when no
        /// parameters were passed.
        /// </summary>
        public static int TimSdkAppId { get; private set; }

        #endregion
        /// <summary>
        /// 同屏控件初始化大小
        /// 作用第三方定制化界面用于初始化同屏控件大小
        /// </summary>
        public static int hypenAssiswidth = 0;
        public static int hypenAssisheight = 0;
        public static System.Drawing.Point hypenAssisp0 = new System.Drawing.Point();
        public static int hypenAssisScreenwidth = 0;
        public static int hypenAssisScreenheight = 0;

        /// <summary>
        /// 切换类型（首页、专栏详情页）
        /// </summary>
        public static string hypenAssisChangeType;

        /// <summary>
        /// Because of the UnmanagedFunctionPointer attribute, a delegate stored here can be
        /// marshalled to native code as a stdcall callback taking a UTF-16 string. It has to stay
        /// referenced for as long as native code may call it, or the garbage collector can reclaim
        /// it.
        /// </summary>
        public ExceptionMessage exceptionMessage;

        /// <summary>
        /// Copied from AppParams; IntPtr.Zero when the caller supplied no handle.
        /// </summary>
        public static IntPtr ThirdPartyWindowHandle = IntPtr.Zero;
        //程序数据地址
        public static string APP_DATA_PATH;
        //Visual2.0功能新添加的数据地址
        public static string COURSEWARE_PATH;
        //InfoMessage消息存储地址
        public static string BASE_MESSAGE_INFO_PATH;
        //例如名称等临时数据
        public static string TEMP_PATH;
        //存放消息队列
        public static Dictionary<string, string> lstWsMessage;
        public static int WhiteBoardCount = 0;
        //摄像头麦克风是否开启
        public static bool MicCameraOpenStatus;
        //摄像头是否已初始化
        public static bool CamIsInit = false;
        /// <summary>
        /// PPT打开的大小
        /// </summary>
        public static int currentPdfSize;
        public static double scalSize;//全屏下比例因子
        //记录直播课型
        public static uint GopThreshold;
        //记录图片是否有权限；0有权限 -1无权限
        public static int imageSendPermissions;
        public static double DPI;
        public static float dpiScale;
        public static bool isHaMic;
        public static bool isHaCam;

        public static Win32API.RECT programRECT = new Win32API.RECT();
        // 关闭GPU编码器
        public static bool IsCloseGpuEncoder = false;
        //新增登录信息
        public static string baseUrl;
        public static string cookieKey;
        public static string cookieVal;
        public static string loginAccount;
        public static string partnerId;
        public static string liveCourseCode;
        public static string liveCode;
        //专栏详情code
        public static string activityDetailCode;
        //专栏code
        public static string activityCode;
        public static string userName;
        public static string userCode;
        public static string avatar;
        public static string appKey;
        public static string roomId;
        public static string authSessionId;
        public static string timGroupId;
        public static Int64 messageSequence;
        //房间号显示名称
        public static string roomName;
        //原有appurl
        public static string bizData;
        public static string tokenKey;
        public static int userRole;
        public static int deviceType;
        public static string joinCode;
        public static string serverUrl;
        public static string cdnUrl;
        public static string screenUrl;
        public static string cammaUrl;

        public static int checkInId;
        //延时进入直播间
        public static bool isDelayLivingRoom;
        public static bool canRoomFusing;
        public static int screenMode;//视频分享权限
        public static bool IsSwitchRoom = false;
        public static bool NeedStartClassAfterSwitch = false;

        /// <summary>
        /// IM客户端
        /// </summary>
        public static SelveVia.Interface.ImClientInterface ImClient;
        /// <summary>
        /// Per-instance rather than static, but GetInstance ensures only one App exists.
        /// </summary>
        public BusinessCallbacks BusinessCallbacks = new BusinessCallbacks();

        /// <summary>
        /// The same object the caller passed to GetInstance; InitAppParams may overwrite its
        /// TeacherName and StudentName from the config file.
        /// </summary>
        public static AppParams AppParams;

        private static App thisApp;

        /// <summary>
        /// Starts true and is cleared when parameters are missing or InitAppParams fails; OnStartup
        /// reads it to decide between starting and showing the parameter error.
        /// </summary>
        private bool isArgsRight = true;

        /// <summary>  
        /// 获取单例实例  
        /// </summary>  
        /// <param name="appParams">启动参数</param>
        public static App GetInstance(AppParams appParams = null)
        {
            // Created lazily on the first call. appParams only matters on that call, and later
            // calls return the same object whatever they pass.
            if (thisApp == null)
            {
                thisApp = new App(appParams);
            }
            return thisApp;
        }
        /// <summary>
        /// Private so that the only way to build an App is through GetInstance.
        /// </summary>
        private App(AppParams appParams)
        {
            try
            {
                if (appParams != null)
                {
                    // Must be assigned before InitAppParams runs, because InitAppParams writes the
                    // config-file names into this static AppParams.
                    AppParams = appParams;
                    isArgsRight = InitAppParams(appParams);
                    // IsProduct defaults to true in AppParams, so the product id is used unless
                    // the caller clears it.
                    if (appParams.IsProduct)
                    {
                        TimSdkAppId = TIM_SDK_APP_ID_PRODUCT;
                    }
                    else
                    {
                        TimSdkAppId = TIM_SDK_APP_ID_TEST;
                    }
                }
                else
                {
                    // With no parameters, OnStartup later shows the parameter error and shuts
                    // down.
                    isArgsRight = false;
                }
            }
            catch (Exception ex)
            {
                // The exception is only logged here; isArgsRight keeps whatever value it had when
                // the exception was thrown.
                logger.Error("获取BaseUrl失败", ex);
            }

        }

        #region Application

        public void OnStartup(StartupEventArgs e)
        {
            try
            {
                // Runs before the argument check. If another copy is running, it ends this process
                // and nothing below executes. Its notification message is built from the statics
                // the constructor filled.
                CheckOldWindow();
                //解析命令行参数

                if (isArgsRight)
                {
                    // UserRoleEnum turns any role number other than Teacher or Assistant into
                    // None, which falls to the else branch.
                    if (UserRoleEnum == jaltatro.Common.UserRole.Teacher || UserRoleEnum == jaltatro.Common.UserRole.Assistant)
                    {
                        StartupMain();
                    }
                    else
                    {
                        logger.Error($"用户角色错误：userRole={userRole}");
                        EvnevexMessageBox.ShowDialog("用户角色与本客户端不匹配，请使用主讲或者助教身份登录！");
                        Shutdown();
                    }
                }
                else
                {
                    var args = System.Environment.GetCommandLineArgs();
                    EvnevexMessageBox.ShowDialog("启动参数错误，请重新选择课程进入直播间！");
                    //启动参数检验未通过
                    Shutdown();
                }
            }
            catch (Exception ex)
            {
                logger.Error("App OnStartup Error:" + ex.Message, ex);
                MessageBox.Show("启动时发生错误，程序将退出！");
                Shutdown();
            }
        }

        /// <summary>
        /// async void, so OnStartup does not wait for it and control returns there at the first
        /// await. Exceptions cannot reach a caller, which is why the whole body is wrapped in
        /// try/catch.
        /// </summary>
        async void StartupMain()
        {
            try
            {
                logger.Info(string.Format("参数?roomId={0}&userCode={1}&partnerId={2}&appKey={3}", roomId, userCode, partnerId, appKey));
                // Reuses an IM client that already exists instead of replacing it.
                if (ImClient == null)
                {
                    ImClient = new EvnevexTimClient();
                }

                var roomService = new RoomService(serverUrl);
                // Queried with the partner id and the join code from the launch parameters against
                // serverUrl.
                SettingLogoEntity settingLogo = await roomService.GetSettingLogo(partnerId, AppParams.JoinCode);
                // If the request fails or returns no data, LogoUri is left as it was and the
                // launcher still opens.
                if (settingLogo != null && settingLogo.success && settingLogo.data != null)
                {
                    if (settingLogo.data.flagAllowLogo == 1)
                    {
                        // For example, a logoURL of "/img/a.png" becomes "/assetsView/img/a.png"
                        // before the CDN helper builds the full address.
                        string tURL = $"/assetsView{settingLogo.data.logoURL}";
                        string finalUrl = CdnUrlHelper.GetAuthorizedCdnUrl(serverUrl, settingLogo.data.acceleratedDomain, tURL);
                        logger.Info("获得logoUrl=" + finalUrl);
                        //初始化下载LOGO
                        string localFilePath = HttpUploadDown.DownLoadFileByFullUrl(finalUrl, roomId, settingLogo.data.logoURL);
                        // An empty path or a file that is not on disk counts as a failed download,
                        // and LogoUri is cleared.
                        if (!string.IsNullOrEmpty(localFilePath) && File.Exists(localFilePath))
                        {
                            InteractiveInfo.LogoUri = localFilePath;
                            logger.Info("初始化下载logo文件成功：url=" + finalUrl + ", filepath=" + localFilePath);
                        }
                        else
                        {
                            InteractiveInfo.LogoUri = null;
                            logger.Info("初始化下载logo文件失败：url=" + finalUrl);
                        }
                    }
                    else
                    {
                        InteractiveInfo.LogoUri = null;
                    }
                }

                // Shown whatever happened with the logo; only an exception prevents it.
                LauncherWindow launcherWindow = new LauncherWindow();
                launcherWindow.Show();

            }
            catch (Exception e)
            {
                // Only the message is logged here, without the exception object that OnStartup
                // passes to the logger.
                logger.Error("StartupMain:" + e.Message);
                MessageBox.Show("启动时发生错误，程序将退出！");
                Shutdown();
            }
        }

        /// <summary>
        /// Forwards to the WPF application, so Application.Current must not be null when this is
        /// called.
        /// </summary>
        public void Shutdown()
        {
            Application.Current.Shutdown();
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
        }

        /// <summary>
        /// Builds the IM parameter object from the current static values. Fields changed afterwards
        /// are not reflected in an object built earlier, so call this after InitAppParams has
        /// filled them.
        /// </summary>
        public static SelveVia.Entity.AppImParam GetAppParamIm()
        {
            return new AppImParam()
            {
                appKey = App.appKey,
                avatar = App.avatar,
                partnerId = App.partnerId,
                roomId = App.roomId,
                serverUrl = App.serverUrl,
                userCode = App.userCode,
                userName = App.userName,
                userRole = App.userRole,
                deviceType = App.deviceType,
                authSessionId = App.authSessionId,
                groupId = App.timGroupId,
                messageSequence = App.messageSequence,
                joinCode = joinCode
            };
        }

        /// <summary>
        /// 获取当前的应用入口
        /// </summary>
        public static Application Current
        {
            get
            {
                return Application.Current;
            }
        }

        public static jaltatro.Common.UserRole UserRoleEnum
        {
            get
            {
                // Maps the raw userRole number to the enum; any value that is neither Teacher nor
                // Assistant yields None.
                switch (userRole)
                {
                    case (int)jaltatro.Common.UserRole.Teacher:
                        return jaltatro.Common.UserRole.Teacher;
                    case (int)jaltatro.Common.UserRole.Assistant:
                        return jaltatro.Common.UserRole.Assistant;
                    default:
                        return jaltatro.Common.UserRole.None;
                }
            }
        }

        #endregion

        #region 初始化

        /// <summary>
        /// 初始化参数
        /// </summary>
        private bool InitAppParams(AppParams appParams)
        {
            try
            {
                // Every data folder sits under the user's local application data directory;
                // TEMP_PATH and COURSEWARE_PATH are subfolders of APP_DATA_PATH.
                APP_DATA_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "JaltaTro");
                COURSEWARE_PATH = Path.Combine(APP_DATA_PATH, "courseware");
                TEMP_PATH = Path.Combine(APP_DATA_PATH, "temp");
                // Must come before the camera lines below, which read Settings.CameraSettings.
                InteractiveInfo.Settings = SettingsHelper.Read(isCreate: true);
                InteractiveInfo.Settings4NoMoreShow = SettingsHelper.ReadNoMoreShowSettings();
                // Each boolean camera setting is stored as 1 when set and 0 when not.
                InteractiveInfo.CamHor = InteractiveInfo.Settings.CameraSettings.IsHorizontal ? 1 : 0;
                InteractiveInfo.CamVer = InteractiveInfo.Settings.CameraSettings.IsVertical ? 1 : 0;
                InteractiveInfo.Beauty = InteractiveInfo.Settings.CameraSettings.HasBeauty ? 1 : 0;
                InteractiveInfo.CamHighPush = InteractiveInfo.Settings.CameraSettings.HasHighPush ? 1 : 0;
                InteractiveInfo.Rate = InteractiveInfo.Settings.CameraSettings.RateType;
                // Only rate type 1 changes CameraPushHeight; any other rate leaves its current
                // value in place.
                if (InteractiveInfo.Rate == 1)
                {
                    InteractiveInfo.CameraPushHeight = jaltatro.Entity.CurrentDevices.RateSixHeight;
                }

                #region 教师助教名称设置
                // A non-empty app.config value replaces the default name. This also changes the
                // window title that CheckOldWindow searches for.
                var teacherName = System.Configuration.ConfigurationManager.AppSettings["TeacherName"];
                if (!String.IsNullOrEmpty(teacherName))
                {
                    AppParams.TeacherName = teacherName;
                }

                var studentName = System.Configuration.ConfigurationManager.AppSettings["StudentName"];
                if (!String.IsNullOrEmpty(studentName))
                {
                    AppParams.StudentName = studentName;
                }
                #endregion

                // Copies the launch parameters into the statics that the rest of the client reads,
                // including CheckOldWindow and GetAppParamIm.
                Platform = appParams.Platform;
                baseUrl = appParams.BaseUrl;
                serverUrl = appParams.ServerUrl;
                liveCourseCode = appParams.LiveCourseCode;
                userCode = appParams.UserCode;
                roomId = appParams.RoomId;
                roomName = appParams.RoomName;
                liveCode = appParams.LiveCode;
                avatar = appParams.Avatar;
                userRole = appParams.UserRole;
                partnerId = appParams.PartnerId;
                userName = appParams.UserName;
                appKey = appParams.AppKey;
                cookieVal = appParams.CookieVal;
                loginAccount = appParams.LoginAccount;
                bizData = appParams.BizData;
                ThirdPartyWindowHandle = appParams.ThirdPartyWindowHandle;
                joinCode = appParams.JoinCode;
                SaveLiveCoursePlayLog = appParams.FlagSaveLiveCoursePlayLog;
                MessageClassWatch = appParams.FlagDesktopWatch;
                activityDetailCode = appParams.ActivityDetailCode;
                activityCode = appParams.ActivityCode;
                return true;
            }
            catch (Exception ex)
            {
                // Returning false makes the constructor clear isArgsRight, so OnStartup shows the
                // parameter error and exits.
                logger.Error("InitAppParams: " + ex.Message, ex);
                return false;
            }

        }

        /// <summary>
        /// 从字符串中提取出数字。
        /// </summary>
        /// <param name="str">字符串</param>
        /// <returns>提取出来的数字，提取不到返回为0</returns>
        public static long GetNumber(string str)
        {
            // Removes every character that is not an ASCII digit, so "V2.10" becomes "210".
            string resultstr = Regex.Replace(str, @"[^0-9]", "");
            Regex re = new Regex(@"^\d+$");
            // After the replace the string is either all digits or empty, so this check only fails
            // for the empty case, for example "abc", which returns 0.
            if (re.IsMatch(resultstr))
            {
                // A run of digits too large for a long makes Convert.ToInt64 throw an
                // OverflowException, which this method does not catch. A null input makes
                // Regex.Replace throw before this point.
                return Convert.ToInt64(resultstr);
            }
            return 0;
        }
        #endregion

        private void CheckOldWindow()
        {
            // Looks for another process started from the same executable file.
            var instance = RunningInstance();
            Win32API.CopyDataStruct cds = default(Win32API.CopyDataStruct);
            if (instance != null)
            {
                logger.Info("找到已有进程, pId=" + instance.Id);
                cds.dwData = (IntPtr)100;
                //pId+roomId+userName+appKey+userCode
                //这样写为了防止拿到错误的信息无法回复，通过加入固定的东西用于验证
                cds.lpData = partnerId + "," + roomId + "," + userName + "," + appKey + "," + userCode + "," + userRole + ",1213";
                // Byte length of the text in the system default encoding, plus one for a
                // terminating null byte.
                cds.cbData = Encoding.Default.GetBytes(cds.lpData).Length + 1;
                // The title is built from AppParams.TeacherName, so it depends on the name chosen
                // in InitAppParams. A return of 0 means no matching window was found.
                var otherHandle = Win32API.FindWindow(null, string.Format("空中课堂{0}端", AppParams.TeacherName));//注意：因为我们要找主窗体的句柄
                                                                                                          //如果进程没有窗口
                if (instance.MainWindowHandle.ToInt32() == 0)
                {
                    MessageBox.Show("程序已打开并托盘化，或进程中还存在！");
                    // The notification is only attempted when a window with that title was found.
                    if (otherHandle != 0)
                    {
                        // SendMessage waits for the other window to process WM_COPYDATA. A result
                        // of 0 is treated here as a failed notification and is only logged.
                        int result = Win32API.SendMessage(otherHandle, Win32API.WM_COPYDATA, 0, ref cds);
                        if (0.Equals(result))
                        {
                            logger.Error("OnStartup：通知消息发送失败！");
                        }
                    }

                    Shutdown();
                    // Environment.Exit ends the process at once, so OnStartup never goes on to
                    // StartupMain for this second copy.
                    Environment.Exit(0);
                }
                //处理已打开进程
                else
                {
                    // Restores the existing window and brings it to the front before this copy
                    // exits.
                    HandleRunningInstance(instance);
                    if (otherHandle != 0)
                    {
                        MessageBox.Show("已打开了另一个直播，无法重复打开");
                        int result = Win32API.SendMessage(otherHandle, Win32API.WM_COPYDATA, 0, ref cds);
                        if (0.Equals(result))
                        {
                            logger.Error("OnStartup：通知消息发送失败！");
                        }
                    }
                    Shutdown();
                    Environment.Exit(0);
                }
            }
            else
            {
                logger.Info("未找到已有进程");
            }
        }

        private static Process RunningInstance()
        {
            Process current = Process.GetCurrentProcess();
            // Processes with the same name are only candidates; the loop below skips the current
            // process and checks the executable path.
            Process[] processes = Process.GetProcessesByName(current.ProcessName);
            foreach (Process process in processes)
            {
                //确保不是当前进程还通过名字能匹配上，确保全路径匹配
                if (process.Id != current.Id)
                {
                    // Returns the first other process whose main module has the same full file
                    // path, so a same-named program in another folder is not counted.
                    if (process.MainModule.FileName ==
                        current.MainModule.FileName)
                    {
                        return process;
                    }
                }
            }
            return null;
        }

        private static void HandleRunningInstance(Process instance)
        {
            // Show command 1 is the Win32 value that restores the window and shows it normally,
            // then the window is moved to the foreground.
            Win32API.ShowWindowAsync(instance.MainWindowHandle, 1);
            Win32API.SetForegroundWindow(instance.MainWindowHandle);
        }
    }

    /// <summary>
    /// Plain carrier for launch parameters. InitAppParams copies it into App's static fields, and
    /// its defaults apply to any property the caller does not set.
    /// </summary>
    public class AppParams
    {
        public BusinessPlatform Platform { get; set; }
        public string BaseUrl { get; set; }
        public string ServerUrl { get; set; }
        public string LiveCourseCode { get; set; }
        public string UserCode { get; set; }
        public string RoomId { get; set; }
        public string RoomName { get; set; }
        public string LiveCode { get; set; }
        public string Avatar { get; set; }
        public int UserRole { get; set; }
        public string PartnerId { get; set; }
        public string UserName { get; set; }

        public string AppKey { get; set; }
        public bool IsProduct { get; set; } = true;
        public string CookieVal { get; set; }
        public string LoginAccount { get; set; }
        public IntPtr ThirdPartyWindowHandle { get; set; } = IntPtr.Zero;
        public int LiveMode { get; set; } = 10;
        public string BizData { get; set; }

        public string JoinCode { get; set; }
        /// <summary>
        /// 是否保存服务器直播播放日志
        /// </summary>
        public bool FlagSaveLiveCoursePlayLog { get; set; } = true;
        /// <summary>
        /// 是否在桌面截图消息时通知老师端展示
        /// </summary>
        public bool FlagDesktopWatch { get; set; } = true;
        /// <summary>
        /// 教师名称
        /// </summary>
        public string TeacherName { get; set; } = "教师";
        /// <summary>
        /// 学生名称
        /// </summary>
        public string StudentName { get; set; } = "学生";
        /// <summary>
        /// 专栏详情code
        /// </summary>
        public string ActivityDetailCode { get; set; }

        /// <summary>
        /// 专栏code
        /// </summary>
        public string ActivityCode { get; set; }
    }
}
