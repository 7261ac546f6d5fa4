/*
 * Connects the teacher client's window and class callbacks to business web calls and to a separate
 * answer-question helper process. The constructor reads app-wide parameters, derives the live-test
 * and city flags, builds the service client and subscribes the handlers; each handler logs,
 * returns early for test courses where it checks, and writes exceptions to the log. Loading the
 * home page or assistant window starts a timer that posts play logs once a minute, while class
 * start and end post a state change; these posts log in first when no cookie value is held yet.
 * The answer-question process is started with arguments taken from this process's command line and
 * talks back through WM_COPYDATA messages, and the window handle it reports is stored and tested
 * with IsWindow. Closing the home page window stops the timer and asks that process to close;
 * ending a class also asks it to close.
 */
using jaltatro.CommonWindow;
using jaltatro.Help;
using log4net;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using BridaLix.Entity;
using BridaLix.Helper;
using BridaLix.Services;
using Process = System.Diagnostics.Process;
using WinHelp = LorvoTix.Help.WinHelp;

namespace BridaLix.Business
{
    /// <summary>
    /// State is per instance: window references are set on load and cleared on close, and the
    /// handlers reach the windows through null-conditional calls so that business responses
    /// arriving after a window has closed do nothing.
    /// </summary>
    public class BusinessWorker
    {
        private ILog logger = LogManager.GetLogger("BusinessWorker");
        /// <summary>
        /// Set when the home page window loads, or on class start or end if it is still null;
        /// cleared when that window closes.
        /// </summary>
        private LorvoTix.HomePageWindow homepageWindow = null;
        /// <summary>
        /// Set when the assistant window loads and cleared when it closes; it receives screenshot
        /// batches and live-type notifications alongside the home page window.
        /// </summary>
        private LorvoTix.AssistantWindow assistantWindow = null;

        private LorvoTix.App teacherApp = null;
        private TeacherBusinessServices bizServices = null;
        private LorvoTix.AppParams appParams = null;
        private BizParams bizParams = null;
        /// <summary>
        /// True only when the business params' famous code equals the string "40"; it turns on the
        /// city login step and turns off desktop monitoring.
        /// </summary>
        private bool isCity = false;
        /// <summary>
        /// True when no live course code was supplied; the online status, screenshot, local record,
        /// timer and start-answer paths return early in that case.
        /// </summary>
        private bool isLiveTest = false;
        /// <summary>
        /// The invoker checks this for null inside the lock, so disposing and nulling it makes a
        /// tick that is already queued return without posting.
        /// </summary>
        public Timer saveClassStatusTimer = null;
        /// <summary>
        /// Starts at 0, so the first tick posts operate type 0; after that it stays 1 and every
        /// later tick posts 1. It is only set at that one place, so restarting the timer does not
        /// send 0 again.
        /// </summary>
        private int operateType = 0;

        /// <summary>
        /// Windows message id for WM_COPYDATA, used both to recognise data sent in by other
        /// processes and to send strings out to them.
        /// </summary>
        public const int WM_COPYDATA = 0x4A;
        /// <summary>
        /// Serialises the timer ticks, which arrive on thread-pool threads.
        /// </summary>
        private object lockerClassStatus = new object();
        /// <summary>
        /// Window handle of the answer-question process, parsed from its startselect message and
        /// zero until then. Liveness is checked with IsWindow, so a handle whose window is gone
        /// counts as closed.
        /// </summary>
        public IntPtr answerQuestionHandle = IntPtr.Zero;
        private bool isAnswer = false;
        /// <summary>
        /// Records whether desktop sharing was already on when answering started; the value is
        /// handed to the home page window when answering ends.
        /// </summary>
        private bool isBeforeShare;

        /// <summary>
        /// Returns non-zero when the handle names an existing window; used to decide whether the
        /// answer-question process is still running.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "IsWindow", CharSet = CharSet.Auto)]
        public static extern int IsWindow(IntPtr hWnd);

        /// <summary>
        /// Parameters are read from App statics rather than from the passed app, so they must be
        /// set before construction. The app is used only to subscribe callbacks; when it is null an
        /// error is logged and no handler is attached.
        /// </summary>
        public BusinessWorker(LorvoTix.App app)
        {
            this.teacherApp = app;
            this.appParams = App.AppParams;
            bizParams = App.BizParams;
            // Example: an empty or null LiveCourseCode makes isLiveTest true.
            this.isLiveTest = string.IsNullOrEmpty(appParams.LiveCourseCode);
            this.isCity = bizParams.famousCode == "40";
            // The service client gets the base URL, the city flag and the city path, and later
            // holds the city session value set by Login4City.
            bizServices = new TeacherBusinessServices(appParams.BaseUrl, isCity, bizParams.cityPath);

            if (teacherApp != null)
            {
                teacherApp.BusinessCallbacks.OnHomePageWindowCreate += BusinessCallbacks_OnHomePageWindowCreate;
                teacherApp.BusinessCallbacks.OnHomePageWindowLoaded += BusinessCallbacks_OnHomePageWindowLoaded;
                teacherApp.BusinessCallbacks.OnLiveClassStarted += BusinessCallbacks_OnLiveClassStarted;
                teacherApp.BusinessCallbacks.OnLiveClassEnded += BusinessCallbacks_OnLiveClassEnded;
                teacherApp.BusinessCallbacks.OnCreateScreenShotRecord += BusinessCallbacks_OnCreateScreenShotRecord;
                teacherApp.BusinessCallbacks.OnHomePageWindowClosed += BusinessCallbacks_OnHomePageWindowClosed; ;
                teacherApp.BusinessCallbacks.OnReceiveWindowMessage += BusinessCallbacks_OnReceiveWindowMessage;
                teacherApp.BusinessCallbacks.OnHypenConnectChanged += BusinessCallbacks_OnHypenConnectChanged;
                teacherApp.BusinessCallbacks.OnUserOnlineStatusChanged += BusinessCallbacks_OnUserOnlineStatusChanged;
                teacherApp.BusinessCallbacks.OnLocalRecordStatusChanged += BusinessCallbacks_OnLocalRecordStatusChanged;

                teacherApp.BusinessCallbacks.OnAssistantWindowLoaded += BusinessCallbacks_OnAssistantWindowLoaded;
                teacherApp.BusinessCallbacks.OnAssistantWindowClosed += BusinessCallbacks_OnAssistantWindowClosed;
             }
            else
            {
                logger.Error("BusinessWorker: LorvoTixApp is null");
              }
        }

        /// <summary>
        /// Forwards a user's online status change to the service, skipping test courses. The user
        /// is read in the log line first, so a null user throws there and ends in the catch below.
        /// </summary>
        private void BusinessCallbacks_OnUserOnlineStatusChanged(LorvoTix.HomePageWindow window, bool isOnline, jaltatro.Entity.Room.OnlineUserEntity user)
        {
            try
            {
                logger.Info(string.Format("BusinessCallbacks OnUserOnlineStatusChanged: isOnline={0}, userName={1}, userCode={2}",
                    isOnline, user.userName, user.userCode));

                if (isLiveTest)
                {
                    logger.Info("BusinessCallbacks OnUserOnlineStatusChanged: 测试直播课");
                    return;
                }

                //仅保存学生在线状态。老师端登录时的在线状态，暂时不给后台发送
                if (user.userRole == 20)
                {
                    bizServices.SaveUserOnlineStatus(isOnline, user, this.appParams);
                }
            }
            catch (Exception ex)
            {
                logger.Error("BusinessCallbacks_OnUserOnlineStatusChanged Error:" + ex.Message, ex);
            }
        }


        /// <summary>
        /// The connection state is relayed on to the answer-question process, if one has reported
        /// its handle.
        /// </summary>
        private void BusinessCallbacks_OnHypenConnectChanged(LorvoTix.HomePageWindow window, bool isConnected)
        {
            try
            {
                logger.Info(string.Format("BusinessCallbacks OnHypenConnectChanged: isConnected={0}", isConnected));
                HypenConnectChanged(isConnected);
            }
            catch (Exception ex)
            {
                logger.Error("BusinessCallbacks_OnHypenConnectChanged Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Only WM_COPYDATA is acted on. The structure is copied out of lParam during this call,
        /// because WM_COPYDATA data is valid only while the message is being processed; the window
        /// work is then queued on the window's dispatcher.
        /// </summary>
        private void BusinessCallbacks_OnReceiveWindowMessage(LorvoTix.HomePageWindow window, IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            try
            {
                if (msg == BusinessWorker.WM_COPYDATA)
                {
                    jaltatro.Help.Win32API.CopyDataStruct cds = (jaltatro.Help.Win32API.CopyDataStruct)Marshal.PtrToStructure(lParam, typeof(jaltatro.Help.Win32API.CopyDataStruct));

                    this.logger.Info("BusinessCallbacks_OnReceiveWindowMessage, 收到窗口消息：" + cds.lpData);
                    string wndData = cds.lpData;

                    // Messages with the LiveAssist::Main:: prefix drive the main window;
                    // everything else goes to the answer-question handler. Example:
                    // "LiveAssist::Main::savepath:D:\rec" becomes "savepath:D:\rec", and "D:\rec"
                    // is passed to the window as the local record save path.
                    if (wndData.StartsWith("LiveAssist::Main::"))
                    {
                        wndData = wndData.Replace("LiveAssist::Main::", "");
                        window.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            window.Activate();
                            if (wndData.StartsWith("savepath:"))
                            {
                                var path = wndData.Replace("savepath:", "");
                                window.UpdateLocalRecordSavePath(path);
                            }
                            else if (wndData.StartsWith("showactived"))
                            {
                                window.Show();
                                // Activating again in a second queued call runs after Show has
                                // been processed, so the window is brought forward once it is
                                // visible.
                                window.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    window.Activate();
                                }));
                            }
                        }));
                    }
                    else
                    {
                        //回答问题进程发送消息 LiveAssist::Answer::startselect
                        window.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // Answer-question messages are parsed on the UI thread because several
                            // of their branches touch the window.
                            HandleAnswerQuestionWinMsg(window, cds.lpData);
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("BusinessCallbacks_OnReceiveWindowMessage Error:" + ex.Message, ex);
            }
        }
        /// <summary>
        /// Adds the question-and-answer button when the window is created, before it has loaded.
        /// </summary>
        private void BusinessCallbacks_OnHomePageWindowCreate(LorvoTix.HomePageWindow homePageWin)
        {
            try
            {
                logger.Info("BusinessWorker OnHomePageWindowCreate...");

                //自定义按钮，回答
                InitCustomButton(homePageWin);
            }
            catch (Exception ex)
            {
                logger.Error("BusinessCallbacks_OnHomePageWindowCreate Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Keeps the window reference, starts play-log reporting when the flag allows it, sends the
        /// window handle to a third-party window if one was given, then starts a login. The login
        /// runs asynchronously; the first timer tick comes 5 seconds later and logs in again on its
        /// own if no cookie value is held by then.
        /// </summary>
        private void BusinessCallbacks_OnHomePageWindowLoaded(LorvoTix.HomePageWindow homePageWin)
        {
            logger.Info("BusinessWorker OnHomePageWindowLoaded...");
            this.homepageWindow = homePageWin;
            try
            {
                if (appParams.FlagSaveLiveCoursePlayLog)
                {
                    StartSaveClassStatusTimer();
                }
                else
                {
                    logger.Info("直播课课程日志保存未开启 FlagSaveLiveCoursePlayLog=false");
                }

                if (appParams.ThirdPartyWindowHandle != IntPtr.Zero)
                {
                    //发送窗口句柄
                    IntPtr hwnd = new System.Windows.Interop.WindowInteropHelper(homePageWin).Handle;
                    // The handle goes out as decimal text, e.g. "handle:132456", wrapped by the
                    // helper with the "Teacher::" prefix.
                    string str = WinHelp.CreateWndMsg("Teacher::", string.Format("handle:{0}", hwnd.ToInt32()));
                    SendMessage(appParams.ThirdPartyWindowHandle, str);
                }

                Login();
            }
            catch (Exception ex)
            {
                logger.Error("BusinessCallbacks_OnHomePageWindowLoaded Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// The answer-question process is asked to close before the timer is stopped and the window
        /// reference dropped.
        /// </summary>
        private void BusinessCallbacks_OnHomePageWindowClosed(bool isReload)
        {
            try
            {
                logger.Info("BusinessWorker _OnHomePageWindowClosed...");
                ExitAnswerQuestion();
                DisSaveClassStatusTimer();
                homepageWindow = null;
            }
            catch (Exception ex)
            {
                logger.Error("BusinessCallbacks_OnHomePageWindowClosed Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Adopts the given window only when none is stored. The state change is posted on a pool
        /// thread so the UI callback does not wait on the network.
        /// </summary>
        private void BusinessCallbacks_OnLiveClassStarted(LorvoTix.HomePageWindow homePageWin)
        {
            try
            {
                logger.Info("BusinessWorker OnLiveClassStarted...");
                if (homepageWindow == null)
                {
                    this.homepageWindow = homePageWin;
                }
                Task.Run(() =>
                {
                    ChangeClassState("start");
                });

            }
            catch (Exception ex)
            {
                logger.Error("BusinessCallbacks_OnLiveClassStarted Error:" + ex.Message, ex);
            }

        }

        /// <summary>
        /// The answer-question process is asked to close first, then "end" is posted in the
        /// background.
        /// </summary>
        private void BusinessCallbacks_OnLiveClassEnded(LorvoTix.HomePageWindow homePageWin)
        {
            try
            {
                logger.Info("BusinessWorker OnLiveClassEnded...");
                if (this.homepageWindow == null)
                {
                    this.homepageWindow = homePageWin;
                }
                ExitAnswerQuestion();

                Task.Run(() =>
                {
                    ChangeClassState("end");
                });
            }

            catch (Exception ex)
            {
                logger.Error("BusinessCallbacks_OnLiveClassEnded Error:" + ex.Message, ex);
             }
        }

        /// <summary>
        /// 调用业务接口创建桌面监控批次号
        /// </summary>
        private async void BusinessCallbacks_OnCreateScreenShotRecord()
        {  
            // This is async void, so exceptions must be caught here. On an exception both windows
            // receive null as the batch, while an empty response is only logged and the windows
            // receive nothing.
            try
            {
                logger.Info("BusinessWorker OnCreateScreenShotRecord...");

                if (isLiveTest)
                {
                    logger.Info("BusinessCallbacks_OnCreateScreenShotRecord: 测试直播课不调用");
                    return;
                }

                if (isCity)
                {
                    logger.Info("BusinessCallbacks_OnCreateScreenShotRecord 市级直播课不开放桌面监控");
                    return;
                }

                // The request is built from the app cookie key, the current cookie value and the
                // live course code.
                string res = await bizServices.CreateScreenShotRecord(new ZaltaVex.ParamEntity.CreateScreenShotRecordParams
                {
                    cookieKey = App.cookieKey,
                    cookieVal = appParams.CookieVal,
                    liveCourseCode = appParams.LiveCourseCode
                });
                if (!string.IsNullOrEmpty(res))
                {
                    logger.Info("BusinessCallbacks_OnCreateScreenShotRecord 调用业务接口获得截屏批次：" + res);
                    // Both windows may be open at once; each one that exists receives the same
                    // batch.
                    homepageWindow?.ReceiveScreenshotBatchFromBusiness(res);
                    assistantWindow?.ReceiveScreenshotBatchFromBusiness(res);
                }
                else
                {
                    logger.Info("BusinessCallbacks_OnCreateScreenShotRecord 调用业务接口获得截屏批次--失败");
                }
            }
            catch (Exception ex)
            {
                logger.Error("创建桌面监控批次号错误:" + ex.Message, ex);
                homepageWindow?.ReceiveScreenshotBatchFromBusiness(null);
                assistantWindow?.ReceiveScreenshotBatchFromBusiness(null);
            }
        }

        /// <summary>
        /// Tells the third-party window when local recording starts or ends; the end message
        /// carries the file path, e.g. "endrecord:C:\v.mp4". SendMessage ignores a zero handle, so
        /// with no third-party window nothing is sent.
        /// </summary>
        private void BusinessCallbacks_OnLocalRecordStatusChanged(LorvoTix.HomePageWindow window, bool isStart, string filePath, long time)
        {
            try
            {
                logger.Info(string.Format("BusinessCallbacks OnLocalRecordStatusChanged...isStart={0}, filepath={1}", isStart, filePath));
                if (this.isLiveTest)
                {
                    logger.Info(string.Format("BusinessCallbacks OnLocalRecordStatusChanged：直播测试课，不处理录播, isStart={0}", isStart));
                    return;
                }

                if (isStart)
                {
                    string str = WinHelp.CreateWndMsg("Teacher::", "startrecord");
                    //发送窗口句柄
                    SendMessage(appParams.ThirdPartyWindowHandle, str);
                }
                else
                {
                    string str = WinHelp.CreateWndMsg("Teacher::", string.Format("endrecord:{0}", filePath));
                    //发送窗口句柄
                    SendMessage(appParams.ThirdPartyWindowHandle, str);
                }
            }
            catch (Exception ex)
            {
                logger.Error("BusinessCallbacks_OnLocalRecordStatusChanged Error:" + ex.Message, ex);
            }  
        }


        #region
        /// <summary>
        /// Closing the assistant window stops the timer in the same way the home page close does.
        /// </summary>
        private void BusinessCallbacks_OnAssistantWindowClosed(bool isReload)
        {
            try
            {
                logger.Info("BusinessWorker OnAssistantWindowClosed...");
                DisSaveClassStatusTimer();
                this.assistantWindow = null;
            }
            catch (Exception ex)
            {
                this.logger.Error("BusinessCallbacks_OnAssistantWindowClosed Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Starts the timer without checking FlagSaveLiveCoursePlayLog, unlike the home page load
        /// path.
        /// </summary>
        private void BusinessCallbacks_OnAssistantWindowLoaded(LorvoTix.AssistantWindow assistantWindow)
        {
            try
            {
                this.logger.Info("BusinessWorker OnAssistantWindowLoaded...");
                this.assistantWindow = assistantWindow;
                StartSaveClassStatusTimer();
            }
            catch (Exception ex)
            {
                this.logger.Error("BusinessCallbacks_OnAssistantWindowLoaded Error:" + ex.Message, ex);
            }
        }
        #endregion


        #region 上课状态、停课状态
        /// <summary>
        /// Any existing timer is disposed first, so calling this again restarts the schedule
        /// instead of adding a second timer. The new timer fires after 5 seconds and then every 60
        /// seconds (1000 * 60 ms).
        /// </summary>
        public void StartSaveClassStatusTimer()
        {
            if (isLiveTest)
            {
                this.logger.Info("StartSaveClassStatusTimer: 测试直播课不调用");
                return;
            }
            DisSaveClassStatusTimer();

            if (saveClassStatusTimer == null)
            {
                this.saveClassStatusTimer = new Timer(this.SaveClassStatusTimerInvoker, null, 5000, 1000 * 60);
            }
        }
        /// <summary>
        /// The lock keeps ticks from overlapping, but SaveLiveCoursePlayLog is async void, so the
        /// lock covers only the part of it that runs before its first await.
        /// </summary>
        public void SaveClassStatusTimerInvoker(object obj)
        {
            lock (this.lockerClassStatus)
            {
                try
                {
                    if (saveClassStatusTimer == null)
                        return;

                    try
                    {
                        // Example: the first tick sends 0 and switches the field to 1; the second
                        // tick onward sends 1.
                        if (this.operateType == 0)
                        {
                            this.SaveLiveCoursePlayLog(this.operateType);
                            this.operateType = 1;
                        }
                        else
                        {
                            this.SaveLiveCoursePlayLog(1);
                        }
                    }
                    catch (Exception tex)
                    {
                        this.logger.Error("StartSaveClassStatusTimerInvoker" + tex.Message, tex);
                    }
                }
                catch (Exception ex)
                {
                    this.logger.Error("CheckUsertimer" + ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Does nothing when no timer exists. After it runs, a tick still in flight sees null and
        /// returns.
        /// </summary>
        public void DisSaveClassStatusTimer()
        {
            if (saveClassStatusTimer != null)
            {
                saveClassStatusTimer.Dispose();
                saveClassStatusTimer = null;
            }
        }

        /// <summary>
        /// Logs in first when no cookie value is held and stops if that fails. When the response
        /// reports success, a liveCourseType that is present and not "10" makes both windows run
        /// OnLiveTypeChanged. For example, "20" triggers it, while "10" or a missing field does
        /// not.
        /// </summary>
        private async void SaveLiveCoursePlayLog(int operateType = 1)
        {
            try
            {
                if (this.appParams.CookieVal == null)
                {
                    bool lret = await Login();
                    if (!lret)
                    {
                        logger.Error("SaveLiveCoursePlayLog 免密登录失败");
                        return;
                    }
                }

                string respStr = await bizServices.SaveLiveCoursePlayLog(new ZaltaVex.ParamEntity.SavePlayLogParams
                {
                    cookieKey = App.cookieKey,
                    cookieVal = appParams.CookieVal,
                    liveCourseCode = appParams.LiveCourseCode,
                    operateType = operateType,
                    userCode = appParams.UserCode,
                    activityCode = appParams.ActivityCode,
                    activityDetailCode = appParams.ActivityDetailCode
                });
                logger.Info("SaveLiveCoursePlayLog respStr=" + respStr);

                if (!string.IsNullOrEmpty(respStr))
                {
                    // The response is parsed dynamically. success is compared with true, so a
                    // false or missing value goes to the failure log.
                    dynamic resultData = JsonConvert.DeserializeObject(respStr);
                    if (resultData == null)
                    {
                        return;
                    }
                    //成功
                    if (resultData.success == true)
                    {
                        string liveCourseType = (string)resultData.data.liveCourseType;
                        if (liveCourseType != null && liveCourseType != "10")
                        {
                            homepageWindow?.OnLiveTypeChanged();
                            assistantWindow?.OnLiveTypeChanged();
                        }
                    }
                    else
                    {
                        logger.Error("SaveLiveCoursePlayLog failed: " + respStr);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("SaveLiveCoursePlayLog Exception:" + ex.Message, ex);
            }
            #endregion
        }

        #region 登录
        /// <summary>
        /// 调用业务接口免密登录
        /// </summary>
        /// <returns></returns>
        private async Task<bool> Login()
        {
            // Exchanges the login account and the app token for a cookie value, which is stored in
            // appParams where every later request reads it. For city courses a city token is
            // fetched next; a failure there is only logged and the result stays true.
            try
            {
                string cookieVal = await bizServices.Login(new ZaltaVex.ParamEntity.LoginParams
                {
                    loginAccount = appParams.LoginAccount,
                    tokenKey = App.tokenKey,
                    areaCode = bizParams.areaCode
                });
                if (!string.IsNullOrEmpty(cookieVal))
                {
                    appParams.CookieVal = cookieVal;
                    logger.Info("调用业务接口：免密登录，成功");
                    if (isCity)
                    {
                        logger.Info("调用业务接口：开始市级登录");

                        await Login4City(cookieVal);
                    }
                    return true;
                }
                logger.Info("调用业务接口：免密登录，登录失败");
            }
            catch (Exception ex)
            {
                logger.Error("免密登录错误:" + ex.Message, ex);
            }
            return false;
        }

        private async Task<bool> Login4City(string cookieVal)
        {
            // Stores the token on the service client as a cookie-style pair, e.g. token "abc"
            // gives "_sessionid4city_=abc"; an empty token leaves it unset and returns false.
            string token = await bizServices.GetCityToken(cookieVal);
            if (!string.IsNullOrEmpty(token))
            {
                bizServices.Sessionid4City = "_sessionid4city_=" + token;
                logger.Info("请求市级Token成功");
                return true;
            }
            logger.Error("获取市级Token失败");
            return false;
        }

        /// <summary>
        /// 改变课堂状态
        /// </summary>
        /// <param name="state"></param>
        private async void ChangeClassState(string state)
        {
            // Started through Task.Run with "start" or "end" from the class callbacks. It uses the
            // same login guard as the play log, and because it is async void the caller cannot
            // observe when it finishes.
            try
            {
                if (appParams.CookieVal == null)
                {
                    bool lret = await Login();
                    if (!lret)
                    {
                        logger.Error("ChangeClassState 免密登录失败");
                        return;
                    }
                }
                logger.Info("ChangeClassState Start...");

                bizServices.ChangeClassState(new ZaltaVex.ParamEntity.ChangeClassStateParams
                {
                    cookieKey = App.cookieKey,
                    cookieVal = appParams.CookieVal,
                    roomId = appParams.RoomId,
                    state = state,
                    activityCode = appParams.ActivityCode,
                    activityDetailCode = appParams.ActivityDetailCode
                });
            }
            catch (Exception ex)
            {
                logger.Error("ChangeClassState Error:" + ex.Message, ex);
            }
        }
        #endregion

        #region 互动答疑请求
        /// <summary>
        /// 窗体创建之后初始化自定义按钮
        /// </summary>
        /// <param name="homepageWin"></param>
        private void InitCustomButton(LorvoTix.HomePageWindow homepageWin)
        {
            //新客户端资源调用方式
            string icon = "pack://application:,,,/LorvoTix;component/Images/CustomButton/icon_quiz.png";
            // The icon is a pack URI into the LorvoTix assembly's resources; the button is added
            // to the home page window with the click handler below.
            string btnText = "问答";
            jaltatro.ThemeDictionary.EvnevexThemeSubButton btn = CreateCustomButton(icon, btnText);
            btn.Click += AnswerQuestion_Click;
            homepageWin.AddCustomButton(btn);
        }

        /// <summary>
        /// 回答按钮点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AnswerQuestion_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                logger.Info("点击自定义按钮：回答");
                DoAnswerQustion();
            }
            catch (Exception ex)
            {
                logger.Error("点击自定义按钮--问答Error：" + ex.Message, ex);
            }
        }
        /// <summary>
        /// 创建自定义按钮
        /// </summary>
        /// <param name="icon"></param>
        /// <param name="btnText"></param>
        /// <returns></returns>
        private jaltatro.ThemeDictionary.EvnevexThemeSubButton CreateCustomButton(string icon, string btnText)
        {
            // Fixed 108 by 29 size with a 12-wide image, centred, with a hand cursor.
            jaltatro.ThemeDictionary.EvnevexThemeSubButton btn = new jaltatro.ThemeDictionary.EvnevexThemeSubButton
            {
                Width = 108,
                Height = 29,
                ImageWidth = 12,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                Cursor = System.Windows.Input.Cursors.Hand,
                ImageSource = icon,
                Content = btnText
            };

            return btn;
        }

        /// <summary>
        /// 进入问答
        /// </summary>
        private void DoAnswerQustion()
        {
            //上课之后才可启动问答
            if (!LorvoTix.CommonInfo.InteractiveInfo.IsStartClass)
            {
                this.homepageWindow?.ShowToast("请先点击上课", "information");
                return;
            }

            if (homepageWindow == null)
            {
                logger.Error("启动问答时，主页窗口不存在！！");
                EvnevexMessageBox.ShowOk("启动问答时出现错误", null, true);
                return;
            }
            // When the stored handle no longer names a window, any leftover AnswerQuestion
            // processes are killed and a new one is started with the home page handle as its reply
            // target. Otherwise the running instance is sent "haveanswer1".
            if (IsAnswerQuestionClosed())
            {
                bool killRet = false;
                logger.Info("启动问答：清理残留进程");
                Process[] oldAnswerProcess = LorvoTix.Help.CommonHelper.IsExeExistByName("AnswerQuestion");
                if (oldAnswerProcess != null && oldAnswerProcess.Length > 0)
                {
                    killRet = LorvoTix.Help.CommonHelper.KillProcess("AnswerQuestion");
                    logger.Info("清理上次残留程序End:" + killRet.ToString());
                }

                // The handle is passed as decimal text so the child can send WM_COPYDATA back to
                // this window.
                IntPtr hwnd = new System.Windows.Interop.WindowInteropHelper(homepageWindow).Handle;
                InvokeAnswerQuestionClient(hwnd.ToString());
            }
            else
            {
                //发送到AnswerQuestion，激活窗口
                SendMessage(this.answerQuestionHandle, "haveanswer1");
            }
        }

        /// <summary>
        /// 启动AnswerQuestion客户端
        /// </summary>
        private void InvokeAnswerQuestionClient(string winHandle)
        {
            // Arguments come from this process's command line. A null result here makes the
            // argument string below throw, which is caught and shown as an error box.
            AnswerBaseArgument abaTemp = AnalysisAnswerBaseArguments(winHandle);
            try
            {

                Process proc = new Process();
                string startupPath = System.AppDomain.CurrentDomain.BaseDirectory;
                // Example: with a base directory of "C:\App\bin\", the first GetParent yields
                // "C:\App\bin" because of the trailing separator, the second yields "C:\App", and
                // the client path becomes "C:\App\AnswerQuestion.exe".
                DirectoryInfo dir = System.IO.Directory.GetParent(System.IO.Directory.GetParent(startupPath).FullName);
                //客户端路径
                string answerClientPath = dir.FullName + "\\AnswerQuestion.exe";
                logger.Info("启动问答客户端：" + answerClientPath);
                if (!System.IO.File.Exists(answerClientPath))
                {
                    EvnevexMessageBox.ShowOk("问答程序损坏，建议重新安装程序再试！", this.homepageWindow, true);
                    return;
                }

                // The file is started directly without the shell. The arguments are twelve
                // positional, double-quoted values ending with a fixed literal, so their order
                // matters to the child. A null field becomes an empty quoted string, cookieKey
                // stays "Cookie", and IsBeforeAnswerConnected is sent as "False", since the parser
                // sets neither.
                ProcessStartInfo sInfo = new ProcessStartInfo(answerClientPath)
                {
                    UseShellExecute = false,
                    Arguments = "\"" + abaTemp.liveCourseCode + "\" \"" + abaTemp.cookieKey + "\" \"" + abaTemp.cookieVal
                    + "\" \"" + abaTemp.BASE_URL + "\" \"" + abaTemp.isFamous + "\" \"" + abaTemp.areaCode + "\" \"" + abaTemp.CITY_HPST_URL
                    + "\" \"" + abaTemp.bztHandle + "\" \"" + abaTemp.IsBeforeAnswerConnected.ToString()
                    + "\" \"" + abaTemp.cityPath + "\" \"" + abaTemp.loginAccount
                    + "\" \"" + "xsjylive" + "\""
                };

                proc.StartInfo = sInfo;
                proc.Start();
            }
            catch (Exception ex)
            {
                logger.Error("启动问答客户端错误:" + ex.Message, ex);
                MessageBox.Show("打开答疑窗口错误,请重试。", "错误", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// AnalysisAnswerBaseArguments
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>
        private AnswerBaseArgument AnalysisAnswerBaseArguments(string handle)
        {
            // The helper's result is treated as a query string and parsed with ParseQueryString,
            // which URL-decodes values; keys that are absent become null. Example:
            // "liveCourseCode=L1&cityPath=a%2Fb" gives liveCourseCode "L1", cityPath "a/b", and
            // null for the rest.
            try
            {
                AnswerBaseArgument answerBaseArgument = new AnswerBaseArgument();
                string argsLine = CommandLineArgsHelper.GetRealArgs(Environment.GetCommandLineArgs());
                if (string.IsNullOrEmpty(argsLine))
                {
                    logger.Error("启动问答：命令行参数错误");
                    return null;
                }
                NameValueCollection argsNv = HttpUtility.ParseQueryString(argsLine);

                answerBaseArgument.BASE_URL = argsNv["baseUrl"];
                answerBaseArgument.CITY_HPST_URL = argsNv["cityHost"];
                answerBaseArgument.cookieVal = argsNv["cookieVal"];
                answerBaseArgument.liveCourseCode = argsNv["liveCourseCode"];
                answerBaseArgument.areaCode = argsNv["areaCode"];
                answerBaseArgument.isFamous = argsNv["isFamous"];
                answerBaseArgument.cityPath = argsNv["cityPath"];
                answerBaseArgument.loginAccount = argsNv["loginAccount"];
                answerBaseArgument.bztHandle = handle;

                return answerBaseArgument;
            }
            catch (Exception ex)
            {
                logger.Error("启动问答：处理参数时错误，" + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// 判断AnswerQuestion.exe客户端是否退出
        /// </summary>
        /// <returns></returns>
        private bool IsAnswerQuestionClosed()
        {
            // IsWindow on a zero handle returns 0, so before any startselect message the process
            // counts as closed.
            return IsWindow(answerQuestionHandle) == 0;
        }

        /// <summary>
        /// Sends "closeanswerwindow" only when the stored handle still names a window; an exception
        /// from sending is logged.
        /// </summary>
        private void ExitAnswerQuestion()
        {
            try
            {
                if (!IsAnswerQuestionClosed())
                {
                    SendMessage(answerQuestionHandle, "closeanswerwindow");
                }
            }
            catch (Exception ex)
            {
                logger.Error("ExitAnswerQuestion Error:" + ex.Message, ex);
            }
        }
        #endregion

        #region 答疑操作
        /// <summary>
        /// Dispatches answer-question messages by their leading keyword; the comma-separated fields
        /// after it are positional. Example: "startanswer,1151,374,41,71,2" gives handle "1151",
        /// width "374", height "41", x "71", and y "2".
        /// </summary>
        public void HandleAnswerQuestionWinMsg(LorvoTix.HomePageWindow window, string lpData)
        {
            //记录答疑窗口句柄，供在Launcher启动失败时跳转至教师端使用
            if (lpData.StartsWith("startselect"))
            {
                logger.Info("startanswer=" + lpData);
                // Example: "startselect,65890" stores handle 65890, which IsWindow checks and
                // later messages use.
                string handleStr = lpData.Split(new char[] { ',' })[1];
                this.answerQuestionHandle = new IntPtr(long.Parse(handleStr));
            }
            //点击 开始答疑 后  LiveAssist::Answer::startanswer,1151,374,41,71,2
            else if (lpData.StartsWith("startanswer"))
            {
                window.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        //开始分享桌面
                        if (!LorvoTix.CommonInfo.InteractiveInfo.IsShare)
                        {
                            // Sharing is started only if it was off, and isBeforeShare records
                            // which case applied so EndAnswer can pass it on.
                            isBeforeShare = false;
                            window.StartDesktopShare();
                        }
                        else
                        {
                            isBeforeShare = true;
                        }

                        string[] strArray = lpData.Split(new char[] { ',' });
                        string handleStr = strArray[1];
                        string hyCanvasWidth = strArray[2];
                        string hyCanvasHeight = strArray[3];
                        string hyCanvasP1X = strArray[4];
                        string hyCanvasP1Y = strArray[5];

                        StartAnswer(window, hyCanvasWidth, hyCanvasHeight, hyCanvasP1X, hyCanvasP1Y);
                    }
                    catch (Exception ex)
                    {
                        logger.Error("答疑窗口句柄传递错误" + ex.Message, ex);
                    }
                }));
            }
            else if (lpData.StartsWith("answeropenhypen"))
            {
                // The answer process asks the main window to open or close its Hypen tools, and
                // these messages do that.
                jaltatro.Common.DispatcherExtension.BeginInvokeLogged(window.Dispatcher, new Action(() =>
                {
                    window.ShowHypenSetWindow();
                }), null);
            }
            else if (lpData.StartsWith("answerclosehypen"))
            {
                jaltatro.Common.DispatcherExtension.BeginInvokeLogged(window.Dispatcher, new Action(() =>
                {
                    window.CloseHypenAssis();
                }), null);
            }

            //结束答疑 LiveAssist::Answer::endanswer
            else if (lpData.StartsWith("endanswer"))
            {
                // Runs directly on the current thread, which is already the window's dispatcher
                // thread because the whole handler was queued there.
                EndAnswer(window);
            }
        }
        /// <summary>
        /// 开始答疑，初始化画板
        /// </summary>
        /// <param name="canvasWidth"></param>
        /// <param name="canvasHeight"></param>
        /// <param name="p1X"></param>
        /// <param name="p1Y"></param>
        public void StartAnswer(LorvoTix.HomePageWindow homeWin, string canvasWidth, string canvasHeight, string p1X, string p1Y)
        {
            // Test courses skip both the status change and the canvas setup. The four canvas
            // values stay strings and are handed to the window as they were received.
            try
            {
                if (isLiveTest)
                {
                    logger.Info("开始答疑：测试直播课不调用");
                    return;
                }
                isAnswer = true;
                //设置画板状态-开始答疑
                bizServices.ChangeAnswerStatus("10", appParams);
                homeWin.SetHypenArea4Answer(canvasWidth, canvasHeight, p1X, p1Y);
            }
            catch (Exception ex)
            {
                logger.Error("开始答疑后画板保存状态" + ex.Message, ex);
            }
        }
        /// <summary>
        /// 结束答疑
        /// </summary>
        /// <param name="win"></param>
        public void EndAnswer(LorvoTix.HomePageWindow win)
        {
            // Runs without the test-course check that StartAnswer has, and passes the
            // isBeforeShare value recorded by the matching start.
            isAnswer = false;
            //答疑结束时设置画板状态-结束答疑
            bizServices.ChangeAnswerStatus("20", appParams);
            win.EndAnswerQuestion4Biz(isBeforeShare);
        }
        #endregion



        #region 画板网络中断事件

        /// <summary>
        /// Relayed only after the answer process has reported its handle; with a zero handle
        /// nothing is sent.
        /// </summary>
        private void HypenConnectChanged(bool isConnected)
        {
            if (answerQuestionHandle != IntPtr.Zero)
            {
                if (isConnected)
                {
                    SendMessage(answerQuestionHandle, "hypenconnect");
                }
                else
                {
                    SendMessage(answerQuestionHandle, "hypendisconnect");
                }
            }
        }

        #endregion

        #region WindowMessageHelper
        /// <summary>
        /// Null strings and zero handles are ignored. cbData counts the bytes in the system default
        /// encoding plus one for the terminating null; for example, "hypenconnect" is 12 bytes, so
        /// cbData is 13.
        /// </summary>
        public void SendMessage(IntPtr hwnd, string strMsg)
        {
            if (strMsg == null)
                return;

            //获取句柄并发送消息 
            if (hwnd != IntPtr.Zero)
            {
                Win32API.CopyDataStruct cds;
                cds.dwData = (IntPtr)(0);
                cds.lpData = strMsg;
                cds.cbData = Encoding.Default.GetBytes(strMsg).Length + 1;
                int result = 0;
                Win32API.SendMessage(hwnd, BusinessWorker.WM_COPYDATA, result, ref cds);
            }
        }

        #endregion

        /// <summary>
        /// Holds the values for the answer-question command line; defaults fill the fields the
        /// parser leaves unset.
        /// </summary>
        public class AnswerBaseArgument
        {
            public string BASE_URL = "";
            public string CITY_HPST_URL = "";
            public string cookieVal;
            public string liveCourseCode;
            /// <summary>
            /// The parser never assigns this field, so the default "Cookie" is what the child
            /// receives.
            /// </summary>
            public string cookieKey = "Cookie";
            public string loginAccount;

            public string areaCode;
            public string isFamous;
            /// <summary>
            /// Overwritten with the home page handle when the arguments are built.
            /// </summary>
            public string bztHandle = "0";
            /// <summary>
            /// The parser leaves this false, so the child receives "False".
            /// </summary>
            public bool IsBeforeAnswerConnected;

            public string cityPath;
        }
    }
}
