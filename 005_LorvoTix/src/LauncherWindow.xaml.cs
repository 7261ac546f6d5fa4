/*
 * Runs the startup sequence for the client: it updates the check list and progress bar, may
 * replace the program with a newer package, then authenticates and opens the main window. On
 * Loaded it reads DPI, config and the default speaker, then DoCheck works on pool threads and
 * sends every UI change through the dispatcher. When App.baseUrl is set, a cached package (a temp
 * folder named by the CachMd5 setting) or a server XML decides through StartUpdate whether to
 * prompt, download, extract and launch an updater. Otherwise, or once no update is needed,
 * CheckedToDo checks the OS and native DLLs and calls GetAuthentication. The fields updateInfo,
 * updateFileDir and update carry state between these steps. A local WebSocket server that only
 * logs runs while the window is open.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using System.Diagnostics;
using ICSharpCode.SharpZipLib.Zip;
using LorvoTix.Help;
using LorvoTix.Service;
using System.Configuration;
using jaltatro.HelpWindows;
using System.Threading.Tasks;
using System.Management;
using System.Windows.Media;
using jaltatro.CommonWindow;
using System.Windows.Interop;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using LorvoTix.CommonInfo;
using System.Reflection;
using System.Security.Cryptography;
using jaltatro.Common;
using WebSocketSharp.Server;
using SelveVia.WebSocketServer;
using SelveVia.WebSocketServer.Behavior;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace LorvoTix
{
    /// <summary>
    /// LauncherWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LauncherWindow : Window
    {
        /// <summary>
        /// 日志记录
        /// </summary>
        private log4net.ILog logger = log4net.LogManager.GetLogger("LauncherWindow");

        /// <summary>
        /// Created in the Loaded handler before DoCheck starts, so CheckedToDo can append to it;
        /// the OS and DLL checks add a message here when they fail.
        /// </summary>
        private List<string> lstErrMsg;//错误内容记录

        private bool isRealClose = false;//界面是否真的关闭
        public int VerType { get; set; }//1=在线检查器版本，2=本地检查器（离线）
        /// <summary>
        /// Shared update description, set by CheckUpdateStatus from the cache or from the server
        /// XML and read by DoCheck, Update_Button_Click and OnMd5CheckError; LocalUpdateCheck and
        /// StartUpdate work on their own local or parameter of the same name instead.
        /// </summary>
        public UpdateInfo updateInfo { get; set; }//在线检检查器更新信息
        public bool CheckStatus { get; set; }//检查完成状态，true为检查完成
        /// <summary>
        /// Set to true when the user starts the download and back to false on the UI thread once
        /// the download has been verified and copied.
        /// </summary>
        public bool UploadStatus { get; set; }//更新、检查完成状态（true已处于检查状态）
        public bool rtmpIsAdd { get; set; }

        /// <summary>
        /// 后台启动路径
        /// </summary>
        string rootDir = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Checked after each chunk in the download loop; when true, reading stops and the partial
        /// temp file is hashed as it is.
        /// </summary>
        bool isBreak = false;

        /// <summary>
        /// Temp folder of the update package, written by CheckUpdateStatus, LocalUpdateCheck and
        /// StartUpdate; Update_Button_Click passes it to StartUpdateProcess.
        /// </summary>
        public string updateFileDir { get; set; } = "";

        /// <summary>
        /// Holds what StartUpdate or LocalUpdateCheck found: type "check" with the info when the
        /// current version is below the required minimum, or type "prompt" with the download URL
        /// and target folder, which Download_Button_Click later reads.
        /// </summary>
        public UpdateClass update = new UpdateClass();

        /// <summary>
        /// Built in the constructor; its step events drive check3, and CheckedToDo resets its
        /// ForceCount to 1 before each authentication run.
        /// </summary>
        Help.AuthenticationHelper authHelper;

        /// <summary>
        /// Small holder for a nullable bool that starts as false; each UpdateClass creates one as
        /// bRes.
        /// </summary>
        public class DialogResult
        {
            public bool? result = false;
        }
        public class UpdateClass
        {
            public DialogResult bRes { get; set; } = new DialogResult();
            public string type { get; set; }
            public UpdateInfo updateInfo { get; set; }
            public string updateurl { get; set; }
            public string updateFileDir { get; set; }
        }
        public System.Windows.Forms.ContextMenuStrip menu = new System.Windows.Forms.ContextMenuStrip();

        /// <summary>
        /// Bindable window title. Its default is replaced in GetShowVersion by the "showtitle" app
        /// setting, and AffectsArrange makes layout run again when the value changes.
        /// </summary>
        public static readonly DependencyProperty ShowTitleProperty = DependencyProperty.Register(
                 "ShowTitle", typeof(string), typeof(LauncherWindow),
                 new FrameworkPropertyMetadata(
                     "空中课堂",
                     FrameworkPropertyMetadataOptions.AffectsArrange,
                     ShowTitleChanged)
             );
        public string ShowTitle
        {
            get { return (string)GetValue(ShowTitleProperty); }
            set
            {
                SetValue(ShowTitleProperty, value);
            }
        }
        private static void ShowTitleChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Bindable version label. GetShowVersion sets it to "V" plus the "showversion" app
        /// setting, so "2.1.0" becomes "V2.1.0".
        /// </summary>
        public static readonly DependencyProperty ShowVersionProperty = DependencyProperty.Register(
              "ShowVersion", typeof(string), typeof(LauncherWindow),
              new FrameworkPropertyMetadata(
                  "V0.0.0.0",
                  FrameworkPropertyMetadataOptions.AffectsArrange,
                  ShowVersionChanged)
          );
        public string ShowVersion
        {
            get { return (string)GetValue(ShowVersionProperty); }
            set
            {
                SetValue(ShowVersionProperty, value);
            }
        }
        private static void ShowVersionChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// 构造 
        /// </summary>
        public LauncherWindow()
        {
            // Both texts put App.AppParams.TeacherName into the window title and into the fixed
            // "version too old" message that DoCheck shows when StartUpdate returns -1.
            InitializeComponent();

            this.Title = string.Format("空中课堂{0}端启动中...", App.AppParams.TeacherName);
            this.tblInfo.Text = $"当前版本过低，无法支持在线升级，请前往官网下载空中课堂{App.AppParams.TeacherName}端2.0.0";

            // The whole check sequence starts from Loaded, so it runs only after the XAML elements
            // exist and the window has a handle for the DPI query.
            this.Loaded += LauncherWindow_Loaded;
            this.MouseDown += new MouseButtonEventHandler(MessageBox_MouseDown);
            this.Closed += LauncherWindow_Closed;
            // The step handler uses Dispatcher.Invoke, so it works no matter which thread the
            // helper raises OnAuthenticationStepChanged on.
            authHelper = new AuthenticationHelper(this);
            authHelper.OnAuthenticationStepChanged += AuthHelper_OnAuthenticationStepChanged;

            // RelativeOrAbsolute accepts either form of LogoUri; with no logo set, the image from
            // the XAML stays.
            if (!string.IsNullOrEmpty(CommonInfo.InteractiveInfo.LogoUri))
            {
                imgLogo.Source = new BitmapImage(new Uri(CommonInfo.InteractiveInfo.LogoUri, UriKind.RelativeOrAbsolute));
            }
        }

        /// <summary>
        /// 窗口关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LauncherWindow_Closed(object sender, EventArgs e)
        {
            // Stops the local WebSocket server when the window closes; an error is logged so it
            // cannot escape the Closed event.
            try
            {
                CloseLocalWebSocketServer();
            }
            catch (Exception err)
            {
                logger.Error("LauncherWindow_Closed Error:" + err.Message, err);
            }
        }

        /// <summary>
        /// 窗口加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LauncherWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Has to be created before DoCheck below, because CheckedToDo appends to it from a
            // worker thread.
            this.lstErrMsg = new List<string>();

            var instance = new ReadDatabase();
            instance.Read();

            //获取dpi
            try
            {
                // GetWindowDpi comes from EvnevexApiHelper.dll, which CheckDllFile only checks
                // later; if the DLL or the call fails, the catch falls back to 96 DPI.
                App.DPI = GetWindowDpi(new WindowInteropHelper(this).Handle);
                logger.Info("LauncherWindow dpi=" + App.DPI);
            }
            catch (Exception excep)
            {
                App.DPI = 96;
                logger.Error("Bjy:GetDpiForWindow Error:" + excep.Message + "\n" + excep.StackTrace);
            }

            // The cast to float keeps the fraction: 144 DPI gives 1.5 and 120 gives 1.25, where
            // int division would give 1.
            App.dpiScale = (float)App.DPI / 96;

            //捕获接口
            InteractiveInfo.EvnevexCatureApi = new jaltatro.Help.EvnevexCaptureApi();

            // 读取系统配置，是否禁止Gpu编码器
            bool IsCloseGpuEncoder = jaltatro.Help.ConfigHelper.GetAppSettings4Boolean("IsCloseGpuEncoder", false);
            // Reads the "IsCloseGpuEncoder" app setting, which defaults to false when absent, and
            // stores it globally for later use.
            App.IsCloseGpuEncoder = IsCloseGpuEncoder;
            logger.Info(string.Format("读取系统配置：IsCloseGpuEncoder={0}", IsCloseGpuEncoder));

            //初始化当前扬声器设置
            try
            {
                // The stored speaker id is replaced only when the query returns a non-empty value
                // that differs from it; failures are logged and the stored id stays.
                string spkInfo = InteractiveInfo.EvnevexCatureApi.GetDefaultAudioDeviceSafe(0);
                if (!string.IsNullOrEmpty(spkInfo) && spkInfo != InteractiveInfo.liveEntity.SpkId)
                {
                    InteractiveInfo.liveEntity.SpkId = spkInfo;
                }
            }
            catch (Exception exp)
            {
                logger.Error("LauncherWindow_Loaded get default spk Error:" + exp.Message, exp);
            }

            //获取更新版本信息和程序标题（EXE参数供onlyOne.exe使用）
            this.GetShowVersion();

            //从认证开始
            this.DoCheck();

            //启动WebSocket服务
            OpenLocalWebSocketServer();
        }

        /// <summary>
        /// Win32 ShowCursor changes a display counter and returns the new value, and the cursor
        /// shows while the counter is at least 0. Starting from c, the true call gives c+1, and
        /// when that is above 0 the false call brings it back to c. So a counter of 0 or more ends
        /// unchanged, while a negative one rises by one on each mouse move until it reaches 0 and
        /// the cursor shows again.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (ShowCursor(true) > 0)
            {
                ShowCursor(false);
            }
        }

        /// <summary>
        /// DragMove may only be called while the left button is down, hence the check before moving
        /// the borderless window.
        /// </summary>
        private void MessageBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                this.DragMove();
        }

        /// <summary>
        /// Pool-thread driver for the update stage. The Sleep calls pace the visible steps, and
        /// every control change goes through the dispatcher. With no App.baseUrl it goes straight
        /// to CheckedToDo. Otherwise it tries the cached package, then the server check, and then
        /// either prompts, stops, or continues to CheckedToDo. Exceptions are logged and end the
        /// sequence with the window left as it is.
        /// </summary>
        private void DoCheck()
        {
            Task.Run(() =>
            {
                try
                {
                    DispatcherExtension.BeginInvokeLogged(Application.Current.Dispatcher, new Action(() =>
                    {
                        progress.ProValue = 0.1;
                        check1.IsCheckStatus = 1;
                    }));
                    System.Threading.Thread.Sleep(1000);

                    //启动之前需要先判断课堂端是否需要更新
                    if (!string.IsNullOrEmpty(App.baseUrl))
                    {
                        //本地检查
                        bool flag = LocalUpdateCheck();

                        // A true result means a verified cached package was found and its updater
                        // launched; nothing further is started then, and the window stays on its
                        // current step.
                        if (!flag)
                        {
                            DispatcherExtension.BeginInvokeLogged(Application.Current.Dispatcher, new Action(() =>
                            {
                                progress.ProValue = 0.2;
                                check1.IsCheckStatus = 1;
                            }));
                            System.Threading.Thread.Sleep(500);

                            Action start = () =>
                            {
                                // StartUpdateProcess sets UpdateFinished once it has launched an
                                // updater; that blocks the online check here.
                                if (!UpdateFinished)//线程未完成会 继续执行下面代码
                                {
                                    // Returns -1 when the XML fetch or parse failed, 1 for fresh
                                    // server info and 0 when cached info was kept. Only 1 goes on
                                    // to StartUpdate; -1 and 0 both continue to CheckedToDo.
                                    int res = CheckUpdateStatus();

                                    DispatcherExtension.BeginInvokeLogged(Application.Current.Dispatcher, new Action(() =>
                                    {
                                        progress.ProValue = 0.3;
                                        check1.IsCheckStatus = 3;
                                    }));

                                    //检查出需要重新下载最新文件
                                    if (res == 1)
                                    {
                                        // StartUpdate returns -1 (below RequiredMinVersion: show
                                        // the fixed message panel), 0 (already current: continue),
                                        // 1 (download needed: show the prompt with Download) or 2
                                        // (a matching local zip was found and its updater
                                        // launched). For 2 no branch below runs.
                                        var errmsg = StartUpdate(updateInfo);
                                        //当前版本过低，无法在线升级
                                        if (errmsg == -1)
                                        {
                                            DispatcherExtension.BeginInvokeLogged(Application.Current.Dispatcher, new Action(() =>
                                            {
                                                this.gdUpdateOne.Visibility = Visibility.Visible;

                                                this.gdPrompt.Visibility = Visibility.Visible;
                                                this.gdUpdate.Visibility = Visibility.Hidden;
                                                this.gdProgress.Visibility = Visibility.Hidden;
                                            }));
                                        }
                                        else if (errmsg == 0)
                                        {
                                            // 不用更新 
                                            CheckedToDo();
                                        }
                                        else if (errmsg == 1)
                                        {
                                            DispatcherExtension.BeginInvokeLogged(Application.Current.Dispatcher, new Action(() =>
                                            {
                                                this.gdUpdateOne.Visibility = Visibility.Visible;

                                                this.gdUpdate.Visibility = Visibility.Visible;
                                                this.gdProgress.Visibility = Visibility.Hidden;
                                                this.tblMsg.Text = $"需要升级到空中课堂{updateInfo.AppVersion}才可以继续使用，是否立即升级？";
                                                if (updateInfo.Force > 0)
                                                {
                                                    this.tblMsg.Text = $"需要升级到空中课堂{updateInfo.AppVersion}才可以继续使用，是否立即升级？";
                                                }
                                            }));
                                        }
                                    }
                                    else
                                    {
                                        CheckedToDo();
                                    }
                                }
                            };
                            // The check runs on a second pool task, so the outer task ends here
                            // while this one goes on.
                            Task.Run(start);
                        }
                    }
                    else
                    {
                        logger.Info("本地打开不需要更新");
                        this.CheckedToDo();
                    }
                }
                catch (Exception exp)
                {
                    logger.Error("检查器发生未知错误：" + exp.Message, exp);
                }
            });
        }

        /// <summary>
        /// 鉴权过程状态
        /// </summary>
        /// <param name="step"></param>
        private void AuthHelper_OnAuthenticationStepChanged(AuthenticationStep step)
        {
            // Only three steps touch the UI: room info and IM connection success mark check3 as 3,
            // and IM failure marks it as 2. These are the same status values CheckedToDo uses for
            // success and failure, with 1 meaning in progress. Invoke is synchronous, so the
            // helper waits until the mark has been set.
            switch (step)
            {
                case AuthenticationStep.NONE:
                    break;
                case AuthenticationStep.GetTimSigSuccess:
                    break;
                case AuthenticationStep.GetLoginInfoSuccess:
                    break;
                case AuthenticationStep.GetJoinCodeSuccess:
                    break;
                case AuthenticationStep.GetRoomInfoSuccess:
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.check3.IsCheckStatus = 3;//准备收集直播间信息
                    }));
                    break;
                case AuthenticationStep.ConnectImSuccess:
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.check3.IsCheckStatus = 3;//准备连接聊天室
                    }));
                    break;
                case AuthenticationStep.ConnectImFailed:
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.check3.IsCheckStatus = 2;
                    }));
                    break;
                case AuthenticationStep.ConnectVideoSuccess:
                    break;
                case AuthenticationStep.All:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// （注意重复调用会导致多个直播间）
        /// 使用认证接口获取joincode，通过relayclient进入房间
        /// </summary>
        private async void GetAuthentication()
        {
            try
            {
                // Runs the helper's whole authentication and yields its result code together with
                // the server's ErrorCode and ErrorMsg, which the dialogs below show.
                AuthenticationResultInfo authResInfo = await authHelper.StartAuthentication();
                AuthenticationResult AuthenticationResult = authResInfo.Result;
                string meetingText = "主讲老师";
                // The wording of the conflict question depends on the mode: meeting mode names the
                // host role, any other mode names the lead teacher.
                if (App.AppParams.LiveMode == Const.LIVE_MODE_MEETING)
                {
                    meetingText = "主持人";
                }

                //需要强制重新登录
                if (AuthenticationResult == AuthenticationResult.AuthStatusError_Logined)
                {
                    // Someone already holds the room. On OK the helper is asked to force them
                    // offline, and on success the whole authentication starts again. On Cancel the
                    // result becomes Exit, which ends the process below. If forcing fails, the
                    // result stays AuthStatusError_Logined and ends in the retry dialog with code
                    // A000008.
                    MessageBoxResult msgRes = EvnevexMessageBox.ShowDialog($"该房间已经有{meetingText}，进入将导致原{meetingText}退出教室，您要继续进入吗？",
                        "友情提示", MessageBoxButton.OKCancel, this);
                    if (msgRes == MessageBoxResult.OK)
                    {
                        // Post-increment: the call gets the current count (1 after CheckedToDo's
                        // reset) and the next forced attempt gets 2.
                        bool res = await authHelper.WaitForceOffline(authHelper.ForceCount++);
                        if (res)
                        {
                            try
                            {
                                // Blocks for five seconds whichever thread resumed after the
                                // await. The return stops this call from also running the result
                                // handling below, because the recursive call does that itself.
                                System.Threading.Thread.Sleep(5000);
                                logger.Info("重新鉴权进入");
                                this.GetAuthentication();
                                return;
                            }
                            catch (Exception err)
                            {
                                logger.Info("强制踢人后重新鉴权Error：" + err.Message);
                                logger.Error("强制踢人后重新鉴权Error：" + err.Message, err);
                                AuthenticationResult = AuthenticationResult.OtherError;
                            }
                        }
                    }
                    else
                    {
                        //不进入直播间
                        logger.Info("鉴权之后房间有人，不进入");
                        AuthenticationResult = AuthenticationResult.Exit;
                    }
                }

                // Maps each failure to the code shown in the generic retry dialog. Success and
                // Exit fall to the default but never reach that dialog.
                string errCode = "";
                switch (AuthenticationResult)
                {
                    case AuthenticationResult.AuthFailed:
                        errCode = "A000001";
                        break;
                    case AuthenticationResult.GetTimSigError:
                        errCode = "A000002";
                        break;
                    case AuthenticationResult.ImConnectFailed:
                        errCode = "A000003";
                        break;
                    case AuthenticationResult.GetRoomInfoError:
                        errCode = "A000004";
                        break;
                    case AuthenticationResult.ImConnectFailed_TimLogin:
                        errCode = "A000005";
                        break;
                    case AuthenticationResult.ImConnectFailed_JoinGroup:
                        errCode = "A000006";
                        break;
                    case AuthenticationResult.OtherError:
                        errCode = "A000007";
                        break;
                    case AuthenticationResult.AuthStatusError_Logined:
                        errCode = "A000008";
                        break;
                    case AuthenticationResult.JoinCodeExpire:
                        errCode = "A000009";
                        break;
                    case AuthenticationResult.EntryTimeError:
                        errCode = "A000010";
                        break;
                    case AuthenticationResult.SystemTimeError:
                        errCode = "A000011";
                        break;
                    default:
                        errCode = "A900009";
                        break;
                }
                // All dialogs and window changes below run synchronously on the UI thread.
                // Environment.Exit ends the process at once, without closing windows in order.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (AuthenticationResult == AuthenticationResult.Exit)
                    {
                        //已进入直播间直接退出课堂端
                        Environment.Exit(0);
                    }
                    else if (AuthenticationResult == AuthenticationResult.Success)
                    {
                        //鉴权完成
                        this.check4.IsCheckStatus = 3;
                        //认证成功,进入直播间
                        DispatcherExtension.BeginInvokeLogged(Application.Current.Dispatcher, new Action(() =>
                        {
                            //检查完成，开始进入直播间
                            logger.Info("准备进入直播间");
                            // Meeting mode wins over the user role. For a role that is neither
                            // teacher nor assistant, MainWindow is left as it was before Show is
                            // called.
                            this.Hide();
                            if(App.AppParams.LiveMode == Const.LIVE_MODE_MEETING)
                            {
                                Application.Current.MainWindow = new LorvoTix.Views.MeetingWindow();
                            }
                            else if (App.userRole == EnumUrlIdenty.Teacher)
                            {
                                Application.Current.MainWindow = new HomePageWindow();
                            }
                            else if (App.userRole == EnumUrlIdenty.Assistant)
                            {
                                Application.Current.MainWindow = new AssistantWindow();
                            }
                            Application.Current.MainWindow.Show();
                            // Closing after the new window is shown raises Closed, which stops the
                            // local WebSocket server.
                            this.Close();
                        }));
                    }
                    else if (AuthenticationResult == AuthenticationResult.JoinCodeExpire)
                    {
                        //其他端进入直播间退出课堂端
                        string msg = $"出错了，错误编码：{authResInfo.ErrorCode}，{authResInfo.ErrorMsg}";
                        EvnevexMessageBox.ShowDialog(msg, this);
                        Environment.Exit(0);
                    }
                    else if (AuthenticationResult == AuthenticationResult.EntryTimeError)
                    {
                        //未到开始时间限制用户进入
                        string msg = "未到开始时间限制用户进入";
                        EvnevexMessageBox.ShowDialog(msg, this);
                        Environment.Exit(0);
                    }
                    else if (AuthenticationResult == AuthenticationResult.SystemTimeError)
                    {
                        //时间效验失败
                        string msg = $"出错了，错误编码：{authResInfo.ErrorCode}，{authResInfo.ErrorMsg}";
                        EvnevexMessageBox.ShowDialog(msg, this);
                        Environment.Exit(0);
                    }
                    else
                    {
                        string dlgMsg = "进入直播间时发生错误（" + errCode + "），是否重试？";
                        // This one ErrorCode ends the program with the server's message and offers
                        // no retry. Int32.Equals(object) matches only when ErrorCode holds an int
                        // of this value.
                        if (700300010.Equals(authResInfo.ErrorCode))
                        {
                            dlgMsg = $"出错了，错误编码：{authResInfo.ErrorCode}，{authResInfo.ErrorMsg}";
                            EvnevexMessageBox.ShowDialog(dlgMsg, this);
                            Environment.Exit(0);
                            return;
                        }
                        // Marks the authentication step failed. For AuthFailed with a server
                        // message, that message replaces the generic code text in the retry
                        // question.
                        this.check4.IsCheckStatus = 2;
                        if (AuthenticationResult == AuthenticationResult.AuthFailed && !string.IsNullOrEmpty(authResInfo.ErrorMsg))
                        {
                            dlgMsg = $"出错了，错误编码：{authResInfo.ErrorCode}，{authResInfo.ErrorMsg}\n是否重试？";
                        }
                        MessageBoxResult dlgRet = EvnevexMessageBox.ShowDialog(dlgMsg, "提示", MessageBoxButton.OKCancel, this);
                        if (dlgRet == MessageBoxResult.OK)
                        {
                            // Retrying starts GetAuthentication again from a pool thread.
                            // ForceCount is not reset, so a later forced takeover passes the count
                            // reached so far.
                            Action start = () =>
                            {
                                this.GetAuthentication();
                            };
                            Task.Run(start);
                        }
                        else
                        {
                            logger.Error("进入直播间错误，不再重试");
                            Environment.Exit(0);
                        }
                    }
                }));
            }
            catch (Exception err)
            {
                logger.Error("GetAuthentication:" + err.Message, err);
            }
        }

        /// <summary>
        /// 检查系统版本号
        /// </summary>
        /// <returns></returns>
        private bool CheckSystemVersion()
        {
            // Windows 7 reports 6.1, so 6.1 and later, or any major version above 6, passes. For
            // example 10.0 gives true, 6.1 true, 6.0 false and 5.1 false.
            var version = Environment.OSVersion.Version;
            var mainVersion = version.Major;
            if (mainVersion > 6)
                return true;

            if (mainVersion == 6)
            {
                var subVersion = version.Minor;
                if (subVersion >= 1)
                    return true;
                else
                    return false;
            }
            else
                return false;
        }

        /// <summary>
        /// 检查依赖库文件是否齐全
        /// </summary>
        /// <returns></returns>
        private bool CheckDllFile()
        {
            // The &= keeps checking and logging all five files after one is missing, and the
            // result is true only when every file exists. The path is plain concatenation, so it
            // relies on rootDir ending in a separator, as the base directory does.
            bool result = true;
            string[] dllFile = new string[] {
                "EvnevexApiHelper.dll",
                "EvnevexPlayer.dll",
                "EvnevexCapture.dll",
                "EvnevexTIM.dll",
                "imsdk.dll"
            };
            foreach (var dllName in dllFile)
            {
                var filePath = rootDir + dllName;
                var isExist = File.Exists(filePath);
                result &= isExist;
                logger.Info($"CheckDllFile: {filePath} {isExist}");
            }
            return result;
        }

        /// <summary>
        /// Native DPI query from the helper DLL; the Loaded handler calls it inside try/catch
        /// because the DLL may be absent at that point.
        /// </summary>
        [DllImport("EvnevexApiHelper.dll", CharSet = CharSet.Unicode, EntryPoint = "GetWindowDpi")]
        public static extern int GetWindowDpi(IntPtr hwnd);

        /// <summary>
        /// Win32 ShowCursor returns the new display counter after changing it, which OnMouseMove
        /// uses to undo its own increment.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, EntryPoint = "ShowCursor")]
        public static extern int ShowCursor(bool bShow);

        /// <summary>
        /// Puts the text into the TextBlock on the UI thread without waiting, so worker threads can
        /// call it. The Failed and Suss variants also color the text red or blue.
        /// </summary>
        private void UpdateMessageNormal(TextBlock text, string msg)
        {
            DispatcherExtension.BeginInvokeLogged(App.Current.Dispatcher, new Action(() =>
            {
                text.Text = msg;
            }));
        }
        private void UpdateMessageFailed(TextBlock text, string msg)
        {
            DispatcherExtension.BeginInvokeLogged(App.Current.Dispatcher, new Action(() =>
            {
                text.Text = msg;
                text.Foreground = new SolidColorBrush(Colors.Red);
            }));
        }
        private void UpdateMessageSuss(TextBlock text, string msg)
        {
            DispatcherExtension.BeginInvokeLogged(App.Current.Dispatcher, new Action(() =>
            {
                text.Text = msg;
                text.Foreground = new SolidColorBrush(Colors.Blue);
            }));
        }

        /// <summary>
        /// 判断端口是否占用
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        private bool PortInUse(int port)
        {
            // Looks only at listening TCP sockets on any local address, not at established
            // connections, and stops at the first port match.
            bool inUse = false;
            IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
            IPEndPoint[] ipEndPoints = ipGlobalProperties.GetActiveTcpListeners();
            foreach (IPEndPoint endPoint in ipEndPoints)
            {
                if (endPoint.Port == port)
                {
                    inUse = true;
                    break;
                }
            }
            return inUse;
        }

        private void GetShowVersion()
        {
            string showVersion = ConfigurationManager.AppSettings["showversion"];
            if (string.IsNullOrEmpty(showVersion))
            {
                showVersion = "0.0.0.0";
            }
            showVersion = "V" + showVersion;
            this.ShowVersion = showVersion;
            try
            {
                // AppSettings returns null for a missing key, so the title then becomes null
                // instead of keeping its default. Any exception here is swallowed.
                string showTitle = ConfigurationManager.AppSettings["showtitle"];
                this.ShowTitle = showTitle;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shell interop. ILCreateFromPathW builds an item ID list from a path,
        /// SHOpenFolderAndSelectItems opens the parent folder with that item selected, and ILFree
        /// releases the list.
        /// </summary>
        [DllImport("shell32.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr ILCreateFromPathW(string pszPath);

        [DllImport("shell32.dll", ExactSpelling = true)]
        private static extern int SHOpenFolderAndSelectItems(IntPtr pidlList, uint cild, IntPtr children, uint dwFlags);

        [DllImport("shell32.dll", ExactSpelling = true)]
        private static extern void ILFree(IntPtr pidlList);

        /// <summary>
        /// Does nothing for a path that does not exist. A directory is opened through explorer's
        /// /select switch, and a file through the shell call, whose failing HRESULT becomes an
        /// exception. The ID list is freed in finally, even on that exception.
        /// </summary>
        private void ExplorerFile(string filePath)
        {
            if (!File.Exists(filePath) && !Directory.Exists(filePath))
                return;

            if (Directory.Exists(filePath))
            {
                Process.Start("explorer.exe", "/select,\"" + filePath + "\"");
            }
            else
            {
                IntPtr pidlList = ILCreateFromPathW(filePath);
                if (pidlList != IntPtr.Zero)
                {
                    try
                    {
                        Marshal.ThrowExceptionForHR(SHOpenFolderAndSelectItems(pidlList, 0, IntPtr.Zero, 0));
                    }
                    finally
                    {
                        ILFree(pidlList);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the URL, info and folder that StartUpdate stored in update when it returned 1.
        /// </summary>
        private void Download_Button_Click(object sender, RoutedEventArgs e)
        {
            progress.Text = "下载中...";
            UploadStatus = true;
            DownLoadFile(update.updateInfo, update.updateurl, update.updateFileDir);
        }

        /// <summary>
        /// Close alone would leave the process running with background tasks, so Environment.Exit
        /// follows and ends it.
        /// </summary>
        private void Exit_Button_Click(object sender, RoutedEventArgs e)
        {
            isRealClose = true;
            Close();
            Environment.Exit(0);
        }

        /// <summary>
        /// Closes only this window; the Closed handler stops the WebSocket server, and the process
        /// is not exited here.
        /// </summary>
        private void No_Click(object sender, RoutedEventArgs e)
        {
            isRealClose = true;
            Close();
        }

        /// <summary>
        /// 点击安装更新
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Update_Button_Click(object sender, RoutedEventArgs e)
        {
            // Extracts and launches the updater from the package already in updateFileDir;
            // StartUpdateProcess returns quietly if the zip is not there.
            this.StartUpdateProcess(updateInfo, this.updateFileDir);
        }

        #region 更新器部分

        /// <summary>
        /// 更新进行完成
        /// </summary>
        public bool UpdateFinished { get; set; }

        public bool IsCancel { get; set; }

        /// <summary>
        /// 检查更新状态（向服务端检查）
        /// </summary>
        /// <returns>-1异常，1成功，0不需要更新</returns>
        public int CheckUpdateStatus()
        {
            // A cached info file is kept only when StartUpdate reports it newer (1 or 2).
            // StartUpdate may launch the updater and also resets updateFileDir. Kept info makes
            // this method return 0, so DoCheck moves on to CheckedToDo. A missing or unreadable
            // cache, or one that is not newer, clears updateInfo and leads to a fresh server
            // fetch.
            string remoteUrl = RemoteUrl;
            //如果是本地更新的则不需再操作了
            if (CachMd5 != null)
            {
                try
                {
                    updateFileDir = Path.Combine(Path.GetTempPath(), CachMd5);
                    using (FileStream fs = File.Open(Path.Combine(updateFileDir, "updateInfo.data"), FileMode.Open))
                    {
                        updateInfo = ReadUpdateInfoData(fs);
                    }
                    if (StartUpdate(updateInfo) < 1)
                        updateInfo = null;
                }
                catch (Exception e)
                {
                    logger.Error("CheckUpdateStatus: " + e.Message + "\n" + e.StackTrace);
                    updateInfo = null;
                }
            }

            //寻找更新
            if (updateInfo == null)
            {
                // AppName, Desc, UpdateFile, UpdateJSFile and Md5 must exist, or the
                // NullReferenceException turns into -1. The three versions become null when absent
                // or empty, and a bad version string also gives -1. Force defaults to 1 when
                // absent, so only an explicit <Force>0</Force> makes the update optional.
                WebClient webClient = new WebClient();
                byte[] bytes = null;
                try
                {
                    bytes = webClient.DownloadData(remoteUrl);
                    using (MemoryStream stream = new MemoryStream(bytes))
                    {
                        XDocument doc = XDocument.Load(stream);
                        //存放更新信息的update的实例
                        updateInfo = new UpdateInfo();
                        //获得XMl的根节点
                        XElement root = doc.Element("UpdateInfo");

                        updateInfo.AppName = root.Element("AppName").Value;
                        updateInfo.AppVersion = root.Element("AppVersion") == null || string.IsNullOrEmpty(root.Element("AppVersion").Value) ? null : new System.Version(root.Element("AppVersion").Value);
                        updateInfo.JSAppVersion = root.Element("JSAppVersion") == null || string.IsNullOrEmpty(root.Element("JSAppVersion").Value) ? null : new System.Version(root.Element("JSAppVersion").Value);
                        updateInfo.RequiredMinVersion = root.Element("RequiredMinVersion") == null || string.IsNullOrEmpty(root.Element("RequiredMinVersion").Value) ? null : new Version(root.Element("RequiredMinVersion").Value);
                        updateInfo.Force = root.Element("Force") == null ? 1 : Convert.ToInt32(root.Element("Force").Value);
                        updateInfo.Desc = root.Element("Desc").Value;
                        updateInfo.UpdateFile = root.Element("UpdateFile").Value;
                        updateInfo.UpdateJSFile = root.Element("UpdateJSFile").Value;
                        updateInfo.MD5 = root.Element("Md5").Value;
                    }
                }
                catch (Exception e)
                {
                    logger.Error("CheckUpdateStatus XML: " + e.Message + ", url=" + remoteUrl + "\n" + e.StackTrace);
                    return -1;
                }
                // Fresh info from the server; nothing is written to the cache until a download
                // passes its MD5 check.
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// 本地是否需要更新
        /// </summary>
        /// <returns></returns>
        public bool LocalUpdateCheck()
        {
            // This local hides the updateInfo property, so only update and updateFileDir change
            // here. No CachMd5, no updateInfo.data, a version below the minimum, an up-to-date
            // version, a hash mismatch or any exception (such as a missing zip) all return false.
            // Only a matching hash launches the updater and returns true.
            UpdateInfo updateInfo = null;
            if (CachMd5 != null)
            {
                try
                {
                    updateFileDir = Path.Combine(Path.GetTempPath(), CachMd5);
                    if (!File.Exists(Path.Combine(updateFileDir, "updateInfo.data")))
                        return false;
                    using (FileStream fs = File.Open(Path.Combine(updateFileDir, "updateInfo.data"), FileMode.Open))
                    {
                        updateInfo = ReadUpdateInfoData(fs);
                    }

                    if (updateInfo.RequiredMinVersion != null && CurrentVersion < updateInfo.RequiredMinVersion)
                    {
                        update.type = "check";
                        update.updateInfo = updateInfo;
                        return false;
                    }

                    // Equal versions count as current: 2.1.0 against a cached 2.1.0 returns false
                    // and leaves the decision to the online check.
                    if (CurrentVersion >= updateInfo.AppVersion)
                    {
                        return false;
                    }

                    // BitConverter gives uppercase pairs joined by dashes, such as "0A-1B", which
                    // become "0a1b" after the dashes are removed and the text is lowercased. The
                    // expected MD5 is lowercased too, so the comparison ignores case.
                    byte[] fileMd5;
                    using (FileStream file = new FileStream(Path.Combine(updateFileDir, updateInfo.UpdateFile), FileMode.Open))
                    {
                        MD5 md5 = new MD5CryptoServiceProvider();
                        fileMd5 = md5.ComputeHash(file);
                    }
                    if (BitConverter.ToString(fileMd5).Replace("-", "").ToLower() == updateInfo.MD5.ToLower())
                    {
                        StartUpdateProcess(updateInfo, updateFileDir);
                        return true;
                    }
                    else
                        return false;
                }
                catch (Exception e)
                {
                    logger.Error("LocalUpdateCheck: " + e.Message + "\n" + e.StackTrace);
                }
            }
            return false;
        }

        /// <summary>
        /// 开始更新的准备，-1不能更新，0已经是最新，1需要下载更新包，2本地文件已经存在
        /// </summary>
        /// <param name="updateInfo"></param>
        /// <returns></returns>
        public int StartUpdate(UpdateInfo updateInfo)
        {
            // Below the minimum, update gets type "check" and -1 comes back, so DoCheck shows the
            // fixed message panel instead of a download.
            if (updateInfo.RequiredMinVersion != null && CurrentVersion < updateInfo.RequiredMinVersion)
            {
                update.type = "check";
                update.updateInfo = updateInfo;
                return -1;
            }

            if (CurrentVersion >= updateInfo.AppVersion)
                return 0;

            // Each package gets its own temp subfolder named after its MD5, so a re-check of the
            // same package finds the earlier download again.
            updateFileDir = Path.GetTempPath();
            if (!Directory.Exists(updateFileDir))
            {
                Directory.CreateDirectory(updateFileDir);
            }
            updateFileDir = Path.Combine(updateFileDir, updateInfo.MD5);
            if (!Directory.Exists(updateFileDir))
            {
                Directory.CreateDirectory(updateFileDir);
            }

            // A zip already in the folder whose hash matches launches the updater and returns 2. A
            // mismatch is only logged and falls through to the download prompt, and the download
            // later deletes that zip before copying the new one.
            if (File.Exists(Path.Combine(updateFileDir, updateInfo.UpdateFile)))
            {
                byte[] fileMd5;
                using (FileStream file = new FileStream(Path.Combine(updateFileDir, updateInfo.UpdateFile), FileMode.Open))
                {
                    MD5 md5 = new MD5CryptoServiceProvider();
                    fileMd5 = md5.ComputeHash(file);
                }
                if (BitConverter.ToString(fileMd5).Replace("-", "").ToLower() == updateInfo.MD5.ToLower())
                {
                    StartUpdateProcess(updateInfo, updateFileDir);
                    return 2;
                }
                else
                logger.Info("本地文件md5验证不通过");
            }

            // UpdateFile is resolved relative to RemoteUrl, so a base ending in
            // ".../app/update.xml" with "pkg.zip" gives ".../app/pkg.zip", and an absolute
            // UpdateFile replaces the base entirely.
            Uri uri = new Uri(new Uri(RemoteUrl), updateInfo.UpdateFile);
            update.type = "prompt";
            update.updateInfo = updateInfo;
            update.updateurl = uri.AbsoluteUri;
            update.updateFileDir = updateFileDir;
            return 1;
        }

        /// <summary>
        /// 检查系统环境和依赖文件，然后开始鉴权
        /// </summary>
        private void CheckedToDo()
        {
            // Runs on a worker thread, and the Sleep calls only pace the display. A failed OS or
            // DLL check marks its step red and records a message, but the sequence still goes on
            // to authentication. check2 is the OS check, check3 the DLL check and check4
            // authentication, while the progress bar moves from 0.4 to 0.8.
            DispatcherExtension.BeginInvokeLogged(Application.Current.Dispatcher, new Action(() =>
            {
                progress.ProValue = 0.4;
                check2.IsCheckStatus = 1;
            }));
            System.Threading.Thread.Sleep(500);

            var isEnoughVersion = CheckSystemVersion();
            if (!isEnoughVersion)
            {
                this.lstErrMsg.Add($"您的系统版本过低，空中课堂{App.AppParams.TeacherName}端需要Windows 7及以上操作系统");
                logger.Error($"您的系统版本过低，空中课堂{App.AppParams.TeacherName}端需要Windows 7及以上操作系统");

                DispatcherExtension.BeginInvokeLogged(Application.Current.Dispatcher, new Action(() =>
                {
                    progress.ProValue = 0.5;
                    check2.IsCheckStatus = 2;
                }));
            }
            else
            {
                DispatcherExtension.BeginInvokeLogged(Application.Current.Dispatcher, new Action(() =>
                {
                    progress.ProValue = 0.5;
                    check2.IsCheckStatus = 3;
                }));
            }

            System.Threading.Thread.Sleep(2000);

            DispatcherExtension.BeginInvokeLogged(Application.Current.Dispatcher, new Action(() =>
            {
                progress.ProValue = 0.6;
                check3.IsCheckStatus = 1;
            }));
            System.Threading.Thread.Sleep(1000);

            var isDllFileExist = CheckDllFile();
            if (!isDllFileExist)
            {
                this.lstErrMsg.Add("部分文件丢失，请重新下载安装");
                logger.Error("部分文件丢失，请重新下载安装");

                DispatcherExtension.BeginInvokeLogged(Application.Current.Dispatcher, new Action(() =>
                {
                    progress.ProValue = 0.7;
                    check3.IsCheckStatus = 2;
                }));
            }
            else
            {
                DispatcherExtension.BeginInvokeLogged(Application.Current.Dispatcher, new Action(() =>
                {
                    progress.ProValue = 0.7;
                    check3.IsCheckStatus = 3;
                }));
            }

            DispatcherExtension.BeginInvokeLogged(Application.Current.Dispatcher, new Action(() =>
            {
                progress.ProValue = 0.8;
                check4.IsCheckStatus = 1;
            }));
            System.Threading.Thread.Sleep(800);

            // Resets the force-offline counter so that the first takeover in this run passes 1.
            authHelper.ForceCount = 1;
            this.GetAuthentication();
        }

        /// <summary>
        /// 开始调动外部程序完成更新
        /// </summary>
        /// <param name="updateInfo">从服务端获取的最新包信息</param>
        /// <param name="updateFileDir">在服务端下载更新包保存在用户系统的缓存文件夹</param>
        public void StartUpdateProcess(UpdateInfo updateInfo, string updateFileDir)
        {

            // Extracts the package next to itself and launches the first .exe found. It returns
            // without launching when the zip is missing or holds no usable .exe. Any failure shows
            // a message asking the user to start again from the web page.
            try
            {
                string zipFilePath = Path.Combine(updateFileDir, updateInfo.UpdateFile);
                if (!File.Exists(zipFilePath))
                    return;

                string updateIteamPath = null;
                // The trailing separator keeps a sibling folder whose name merely begins with this
                // one from passing the prefix test below.
                string baseDir = Path.GetFullPath(updateFileDir);
                if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    baseDir += Path.DirectorySeparatorChar;
                using (ZipFile zipFile = new ZipFile(zipFilePath))
                {
                    foreach (ZipEntry entry in zipFile)
                    {
                        if (entry.IsDirectory)
                            continue;

                        // Only entries whose folder name starts with "update" are extracted.
                        // "update/bin/a.dll" gives "update\bin" and is kept, while a root-level
                        // "readme.txt" gives "" and is skipped.
                        String dirName = Path.GetDirectoryName(entry.Name);
                        if (dirName?.StartsWith("update") == false)
                            continue;

                        // An entry whose full path resolves outside the package folder, for
                        // example through "..", is skipped.
                        string path = Path.GetFullPath(Path.Combine(updateFileDir, entry.Name));
                        if (!path.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                            continue;

                        var ext = Path.GetExtension(entry.Name)?.ToLower();
                        // The first .exe among the kept entries, in archive order, becomes the
                        // program to launch; later .exe entries are still extracted.
                        if (updateIteamPath == null)
                        {
                            if (ext == ".exe")
                            {
                                updateIteamPath = entry.Name;
                            }
                        }
                        if (!string.IsNullOrEmpty(path))
                        {
                            // A failure to create the folder is only logged, so File.Create then
                            // throws, and the outer catch shows the relaunch message. File.Create
                            // overwrites any existing file.
                            try
                            {
                                if (!Directory.Exists(Path.GetDirectoryName(path)))
                                {
                                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                                }
                            }
                            catch (Exception err)
                            {
                                logger.Error("创建" + path + "失败,原因：" + err.Message);
                            }

                            using (Stream fileStream = zipFile.GetInputStream(entry))
                            {
                                using (FileStream targetStream = File.Create(path))
                                {
                                    fileStream.CopyTo(targetStream);
                                }
                            }
                        }
                    }
                }

                if (string.IsNullOrEmpty(updateIteamPath))
                    return;

                //启动更新包中的更新程序
                string exePath = Path.Combine(updateFileDir, updateIteamPath);

                // Element 0 of the command line is the program path, so Args[1] is the first real
                // argument, passed on to the updater; it is empty when none was given.
                string[] Args = Environment.GetCommandLineArgs();
                string mySelf = "";
                if (Args.Length > 1) mySelf = Args[1];

                Process proc = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo(exePath);
                startInfo.UseShellExecute = true;
                // Four quoted arguments: this process id, the zip path, the passed-on argument and
                // the target version. A null AppVersion makes ToString throw, which lands in the
                // catch.
                startInfo.Arguments = string.Format("\"{0}\" \"{1}\" \"{2}\" \"{3}\"",
                    Process.GetCurrentProcess().Id, zipFilePath, mySelf, updateInfo.AppVersion.ToString());
                proc.StartInfo = startInfo;
                proc.Start();
                // Launching does not exit this process. The flag only stops DoCheck's online check
                // if that check has not started yet.
                UpdateFinished = true;
            }
            catch (Exception ex)
            {
                MessageBoxResult dlgRet = EvnevexMessageBox.ShowDialog("下载文件完成，请从网页再次启动！", this);
                logger.Error("StartUpdateProcess异常：" + ex.Message + "\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Downloads on a pool thread into "&lt;UpdateFile&gt;.tmp", resuming an earlier partial
        /// file. The finished file is hashed, copied to the zip name and recorded in the cache, and
        /// the updater starts at once. A hash mismatch deletes the temp file and goes to
        /// OnMd5CheckError. Network errors offer to retry, which resumes from the temp file.
        /// </summary>
        private void DownLoadFile(UpdateInfo updateInfo, string updateurl, string updateFileDir)
        {
            Task.Run(() =>
            {
                long downLoadFileLength = 0;
                byte[] fileMd5 = new byte[0];
                string tempFilePath = Path.Combine(updateFileDir, updateInfo.UpdateFile + ".tmp");
                string zipFilePath = Path.Combine(updateFileDir, updateInfo.UpdateFile);
                if (File.Exists(tempFilePath))
                {
                    FileInfo fileInfo = new FileInfo(tempFilePath);
                    if (fileInfo.Length > 0)
                    {
                        // Resume starts one byte early: a 1000-byte temp file requests from offset
                        // 999 and is written from position 999, so the last stored byte is written
                        // again.
                        downLoadFileLength = fileInfo.Length - 1;
                    }
                }
                try
                {
                    HttpWebRequest httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(updateurl);
                    httpWebRequest.AddRange(downLoadFileLength);
                    // One hour, in milliseconds: 3600 × 1000 = 3,600,000.
                    httpWebRequest.Timeout = 3600 * 1000;
                    byte[] bArr = new byte[4096];
                    using (Stream stream = httpWebRequest.GetResponse().GetResponseStream())
                    {
                        // OpenOrCreate keeps the existing bytes instead of truncating; writing
                        // then continues from the seek position.
                        using (FileStream _fStream = new FileStream(tempFilePath, FileMode.OpenOrCreate))
                        {
                            // ContentLength is the length of this response only, so after a resume
                            // the bar tracks the remaining part, not the whole file.
                            long contentLength = httpWebRequest.GetResponse().ContentLength;
                            _fStream.Seek(downLoadFileLength, SeekOrigin.Begin);
                            int length = stream.Read(bArr, 0, bArr.Length);
                            int readLength = length;
                            while (length > 0)
                            {
                                _fStream.Write(bArr, 0, length);
                                length = stream.Read(bArr, 0, bArr.Length);
                                readLength += length;
                                // The UI update is synchronous once per 4096-byte chunk, so each
                                // chunk waits for the dispatcher; a 10 MB file makes about 2560
                                // calls.
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    gdPrompt.Visibility = Visibility.Collapsed;
                                    gdUpdate.Visibility = Visibility.Collapsed;
                                    gdProgress.Visibility = Visibility.Visible;
                                    gdUpdateOne.Visibility = Visibility.Collapsed;
                                    checkall.Visibility = Visibility.Collapsed;
                                    progress.ProValue = readLength * 1.0 / contentLength;
                                }));
                                if (isBreak)
                                    break;
                            }
                            // The hash covers the whole temp file from the start, including bytes
                            // kept from earlier attempts.
                            _fStream.Seek(0, SeekOrigin.Begin);
                            MD5 md5 = new MD5CryptoServiceProvider();
                            fileMd5 = md5.ComputeHash(_fStream);
                        }
                    }
                    logger.Error("开始filemd5验证");
                    // On a match, any old zip is deleted and the temp file copied to the zip name;
                    // the temp file stays. updateInfo.data is then rewritten and CachMd5 saved,
                    // which lets later runs find this folder through LocalUpdateCheck.
                    if (BitConverter.ToString(fileMd5).Replace("-", "").ToLower() == updateInfo.MD5.ToLower())
                    {
                        logger.Error("filemd5验证成功");
                        try
                        {
                            logger.Error("Move(tempFilePath：" + tempFilePath + "zipFilePath" + zipFilePath);
                            if (File.Exists(zipFilePath))
                            {
                                File.Delete(zipFilePath);
                            }
                            System.Threading.Thread.Sleep(500);
                            File.Copy(tempFilePath, zipFilePath);
                            logger.Error("Copy完成");
                            try
                            {
                                logger.Error("准备打开updateFileDir 验证MD5" + Path.Combine(updateFileDir, "updateInfo.data"));
                                using (FileStream fs = File.Open(Path.Combine(updateFileDir, "updateInfo.data"), FileMode.Create))
                                {
                                    WriteUpdateInfoData(fs, updateInfo);
                                    // Stored lowercased; the folder was named with the case given
                                    // by the server, and Windows paths ignore case, so the two
                                    // still match.
                                    CachMd5 = updateInfo.MD5.ToLower();
                                }
                            }
                            catch (Exception err)
                            {
                                logger.Error("打开updateFileDir 验证MD5 错误", err);
                            }
                        }
                        catch (Exception err)
                        {
                            logger.Error("filemd5验证成功完成Move(tempFilePath, zipFilePath)", err);
                            MessageBoxResult dlgRet = EvnevexMessageBox.ShowDialog("下载文件完成，请从网页再次启动！", this);
                            // 强制关闭
                            Environment.Exit(0);
                            return;
                        }

                        System.Threading.Thread.Sleep(500);

                        // Shows the completed state and the Update button, then calls
                        // StartUpdateProcess at once on the UI thread; the button can start it
                        // again later.
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            this.gdPrompt.Visibility = Visibility.Collapsed;
                            this.gdUpdate.Visibility = Visibility.Collapsed;
                            this.gdProgress.Visibility = Visibility.Visible;
                            this.progress.Text = "下载已完成";
                            this.Title = "";
                            UploadStatus = false;
                            this.btnUpdateNow.Visibility = Visibility.Visible;
                            this.gdUpdateOne.Visibility = Visibility.Collapsed;
                            this.checkall.Visibility = Visibility.Collapsed;

                            //最后强更一次
                            this.StartUpdateProcess(updateInfo, updateFileDir);
                        }));
                    }
                    else
                    {
                        // The bad temp file is removed so the next attempt downloads from zero;
                        // OnMd5CheckError then runs asynchronously on the UI thread.
                        logger.Error("filemd5验证失败");
                        if (File.Exists(tempFilePath))
                        {
                            File.Delete(tempFilePath);
                        }
                        DispatcherExtension.BeginInvokeLogged(this.Dispatcher, new Action(() =>
                        {
                            OnMd5CheckError();
                        }));
                    }
                }
                catch (Exception exp)
                {
                    logger.Error("下载文件异常", exp);
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        // OK starts DownLoadFile again, which resumes from whatever the temp file
                        // holds; Cancel closes the window and ends the process.
                        string msg = "下载文件失败，请检查网络后重试。\n确定：重新下载\n取消：退出程序";
                        MessageBoxResult result = EvnevexMessageBox.ShowDialog(msg, "提示", MessageBoxButton.OKCancel, this);
                        if (result == MessageBoxResult.OK)
                        {
                            DownLoadFile(updateInfo, updateurl, updateFileDir);
                        }
                        else
                        {
                            Close();
                            Environment.Exit(0);
                        }
                    }));
                }
            });
        }

        /// <summary>
        /// Reads Force from the updateInfo property set by CheckUpdateStatus. A forced update ends
        /// the program after the message. An optional one lets the user skip the upgrade and
        /// continue with the normal checks on a pool thread, because CheckedToDo blocks with Sleep.
        /// </summary>
        private void OnMd5CheckError()
        {
            //强制更新，文件校验失败  退出程序
            if (updateInfo.Force > 0)
            {
                string msg = $"下载文件验证错误，未完成升级，请稍后再试，若多次出现请卸载后重新安装，或联系客服节解决！";
                EvnevexMessageBox.ShowDialog(msg, this);
                Close();
                Environment.Exit(0);
                return;
            }

            //非强制继续off_line教室启动
            String promptMsg = $"下载文件验证错误，未完成升级，是否先跳过本次升级？\n确定：跳过升级\n取消：退出程序";
            MessageBoxResult result = EvnevexMessageBox.ShowDialog(promptMsg, "提示", MessageBoxButton.OKCancel, this);
            if (result == MessageBoxResult.OK)
            {
                this.gdUpdateOne.Visibility = Visibility.Collapsed;
                checkall.Visibility = Visibility.Visible;
                progress.Text = "启动中...";
                Action start = () =>
                {
                    CheckedToDo();
                };
                Task.Run(start);
            }
            else
            {
                Close();
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// 读取缓存的更新信息
        /// </summary>
        private static UpdateInfo ReadUpdateInfoData(Stream stream)
        {
            // VersionConverter reads the Version fields from their string form, such as "2.1.0",
            // matching what WriteUpdateInfoData wrote.
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                return JsonConvert.DeserializeObject<UpdateInfo>(reader.ReadToEnd(), new VersionConverter());
            }
        }

        /// <summary>
        /// 写入缓存的更新信息
        /// </summary>
        private static void WriteUpdateInfoData(Stream stream, UpdateInfo info)
        {
            // Writes the JSON as UTF-8 into the stream; the caller opens it with FileMode.Create,
            // so earlier content is replaced.
            byte[] data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(info, new VersionConverter()));
            stream.Write(data, 0, data.Length);
        }
        #endregion


        #region 获取本地信息

        /// <summary>
        /// 获取当前版本信息
        /// </summary>
        public virtual Version CurrentVersion
        {
            get
            {
                // Opens the exe config again on each read, so a changed file is seen; a missing
                // "version" key throws, and the update checks catch it.
                Configuration config = ConfigurationManager.OpenExeConfiguration(Assembly.GetEntryAssembly().Location);
                return new Version(config.AppSettings.Settings["version"].Value);
            }
        }
        /// <summary>
        /// 获取JS当前版本信息
        /// </summary>
        public virtual Version CurrentJSVersion
        {
            get
            {
                // Same pattern for the "setjsversion" key.
                Configuration config = ConfigurationManager.OpenExeConfiguration(Assembly.GetEntryAssembly().Location);
                return new Version(config.AppSettings.Settings["setjsversion"].Value);
            }
        }
        /// <summary>
        /// 获取在线检查器更新配置文件地址
        /// </summary>
        public static string RemoteUrl
        {
            get
            {
                // Plain string concatenation: App.baseUrl needs its trailing slash, or the
                // UpdateUrl setting a leading one, for the two to join into a valid address.
                Configuration config = ConfigurationManager.OpenExeConfiguration(Assembly.GetEntryAssembly().Location);
                return App.baseUrl + config.AppSettings.Settings["UpdateUrl"].Value;
            }
        }

        /// <summary>
        /// 获取 应用所在的目录地址
        /// </summary>
        public virtual string CurrentApplicationDirectory
        {
            get
            {
                // Folder of the entry executable, taken from its location.
                string assemblyDirctory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                return assemblyDirctory;
            }
        }

        /// <summary>
        /// 获取 获取本地MD5值
        /// </summary>
        public static string CachMd5
        {
            get
            {
                // Returns null when the key is absent, which makes both update checks skip the
                // cache entirely.
                Configuration config = ConfigurationManager.OpenExeConfiguration(Assembly.GetEntryAssembly().Location);
                return config.AppSettings.Settings["CachMd5"]?.Value;
            }
            set
            {
                // Adds the key on first use, otherwise updates it, then saves changed entries back
                // into the exe's config file, where the getter reads them on its next access.
                Configuration config = ConfigurationManager.OpenExeConfiguration(Assembly.GetEntryAssembly().Location);
                if (config.AppSettings.Settings["CachMd5"] == null)
                    config.AppSettings.Settings.Add("CachMd5", value);
                else
                    config.AppSettings.Settings["CachMd5"].Value = value;
                config.Save(ConfigurationSaveMode.Modified);
            }
        }



        #endregion

        /// <summary>
        /// 窗口标题条 关闭按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Closes the window and ends the process outright, stopping any download or check
            // still running.
            this.Close();
            Environment.Exit(0);
        }

        /// <summary>
        /// 窗口标题条 最小化按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnMin_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        #region WebSocket本地服务端
        /// <summary>
        /// Fixed port; if it is already taken, Start throws, the error is logged and the launcher
        /// runs on without the server.
        /// </summary>
        private const int WS_PORT = 31460;
        private WebSocketServer localWsServer = null;

        /// <summary>
        /// 打开本地WebSocket服务
        /// </summary>
        private void OpenLocalWebSocketServer()
        {
            // Runs after the checks have started. Every new connection on path "/" gets its own
            // behavior, and the initializer wires that behavior's events to the logging handlers
            // below.
            try
            {
                //地址绑定：指定端口
                localWsServer = new WebSocketServer(WS_PORT);
                //空闲等待5s
                localWsServer.WaitTime = TimeSpan.FromSeconds(5);
                //允许转发请求
                localWsServer.AllowForwardedRequest = true;
                //启动服务
                localWsServer.Start();

                logger.Info("启动WebSocket服务成功：port=" + WS_PORT);

                //挂载新的路由与处理行为（path=/）
                localWsServer.AddWebSocketService<AssistantWsBehavior>("/",
                    behavior =>
                    {
                        behavior.OnWsOpen += Behavior_OnWsOpen;
                        behavior.OnWsMessage += Behavior_OnWsMessage;
                        behavior.OnWsError += Behavior_OnWsError;
                        behavior.OnWsClose += Behavior_OnWsClose;
                    });
            }
            catch (Exception excep)
            {
                logger.Error($"启动WebSocket服务异常 port={WS_PORT}, {excep.Message}", excep);
            }
        }

        /// <summary>
        /// Setting the field to null after Stop makes a second call only log and do nothing else;
        /// errors are logged rather than thrown.
        /// </summary>
        public void CloseLocalWebSocketServer()
        {
            try
            {
                logger.Info("CloseLocalWebSocketServer: websocket=" + (localWsServer != null));
                localWsServer?.Stop();
                localWsServer = null;
            }
            catch (Exception excep)
            {
                logger.Error("CloseLocalWebSocketServer异常:" + excep.Message, excep);
            }
        }

        /// <summary>
        /// Logs the new connection; there is no per-client state.
        /// </summary>
        private void Behavior_OnWsOpen(EvnevexWebSocketEventArgs args)
        {
            logger.Info("LocalWsServer: OnWsOpen连接成功");
        }

        /// <summary>
        /// Logs the disconnect only.
        /// </summary>
        private void Behavior_OnWsClose(WsCloseEventArgs args)
        {
            logger.Info("LauWebSocket Close");
        }

        /// <summary>
        /// Logs the error message and exception from the wrapped event arguments.
        /// </summary>
        private void Behavior_OnWsError(SelveVia.WebSocketServer.WsErrorEventArgs args)
        {
            logger.Error("LocalWsServer发生错误" + args.Args.Message, args.Args.Exception);
        }

        /// <summary>
        /// Logs the raw message text; no message is parsed or answered.
        /// </summary>
        private void Behavior_OnWsMessage(WsMessageEventArgs args)
        {
            logger.Info("LocalWsServer：收到WS消息，" + args.Args.Data);
        }

        #endregion
    }
}
