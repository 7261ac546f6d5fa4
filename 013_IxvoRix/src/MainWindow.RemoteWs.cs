/*
 * Receives string commands from companion processes through WM_COPYDATA and connects the window to
 * remote message servers. OnSourceInitialized installs WndProc as a hook once the window handle
 * exists. WndProc dispatches on the command prefix of the copied string: it stores peer window
 * handles, replays device settings to the recording window, and drives the answer and pen-helper
 * flows. DoRoomAuth authenticates the room over HTTP and, depending on the city flag, stores the
 * returned URL and opens either the branch socket client or the city one. Both clients pass binary
 * frames through their message delegates into HandlerRemoteWsMessage, which parses the JSON body
 * and reacts to screenshot requests for the current course.
 */
using IxvoRix.Entity;
using IxvoRix.Helper;

using HyPenAssis;
using System;
using System.CodeDom;
using System.Data;
using System.Diagnostics;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;



using IxvoRix;

using IxvoRix.Helper.BWebSocket;
using Newtonsoft.Json;
using System.Text;
using IxvoRix.Helper.BWebSocket.Entity;
using log4net;
using System.Windows.Interop;
using IxvoRix.HelpWindows;
using System.Reflection.Emit;
using System.Data.OleDb;

namespace IxvoRix
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Device names and levels are held here so WndProc can replay them to the recording window
        /// each time it reports startRtmp. Null or empty values are not sent.
        /// </summary>
        public static string CurrentMicrophone = null;

        public static string CurrentMicrophoneValue = null;

        public static string CurrentSpeaker = null;

        public static string CurrentSpeakerValue = null;

        private static ILog staticLogger = LogManager.GetLogger("MainWindow");

      
        /// <summary>
        /// 录屏进程
        /// </summary>

        public static nint RecordWindowHandle = IntPtr.Zero;

        /// <summary>
        /// 微直播进程
        /// </summary>
        public static nint LivingWindowHandle = IntPtr.Zero;


        private static bool IsSave = false;
        /// <summary>
        /// The thread object is created together with the class, but it runs only after something
        /// calls Start on it.
        /// </summary>
        private static Thread otoTeartThead = new Thread(OtoSendHeartBeat);
        private static bool OtoIsHeart = false;
        private static DateTime otoCurrentDateTime = DateTime.Now;




        /// <summary>
        /// Only WM_COPYDATA is handled, and every other message falls through. lpData is read as a
        /// comma-separated command whose leading text selects the branch. Because StartsWith is
        /// tested in order, the first matching prefix wins.
        /// </summary>
        private nint WndProc(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
        {
            if (msg == WM_COPYDATA)
            {
                // UI 线程
                CopyDataStruct cds = (CopyDataStruct)Marshal.PtrToStructure(lParam, typeof(CopyDataStruct));
                logger.Info("msg=" + cds.lpData);
                if (cds.lpData.StartsWith("startRtmp"))
                {
                    // Dispatcher.Invoke is synchronous, so RecordWindowHandle is already set when
                    // the settings below are sent to it. Example: "startRtmp,655362" stores handle
                    // 655362. A missing second field, or one that is not a number, throws from the
                    // index or from long.Parse.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        rectime = DateTime.Now;
                        string record = cds.lpData.Split(',')[1];
                        logger.Info("startRtmp=" + cds.lpData);

                        RecordWindowHandle = new IntPtr(long.Parse(record));
                        logger.Info("RecordWindowHandle=" + record);
                    }));
                    // Each setting goes out with its own prefix and only when it is non-empty, so
                    // the recording window receives whichever devices and levels are currently
                    // held in the static fields.
                    if (!String.IsNullOrEmpty(CurrentMicrophone))
                    {
                        logger.Info("CurrentMicrophone=" + CurrentMicrophone);
                        MainWindow.SendMessage(RecordWindowHandle, "inimicrop," + CurrentMicrophone);
                    }
                    if (!String.IsNullOrEmpty(CurrentSpeaker))
                    {
                        logger.Info("CurrentSpeaker=" + CurrentSpeaker);
                        MainWindow.SendMessage(RecordWindowHandle, "inispeaker," + CurrentSpeaker);
                    }

                    if (!String.IsNullOrEmpty(CurrentMicrophoneValue))
                    {
                        logger.Info("CurrentMicrophoneValue=" + CurrentMicrophoneValue);
                        MainWindow.SendMessage(RecordWindowHandle, "micropvalueinit," + CurrentMicrophoneValue);
                    }
                    if (!String.IsNullOrEmpty(CurrentSpeakerValue))
                    {
                        logger.Info("CurrentSpeakerValue=" + CurrentSpeakerValue);

                        MainWindow.SendMessage(RecordWindowHandle, "speakervalueinit," + CurrentSpeakerValue);
                    }
                }
                else if (cds.lpData.StartsWith("stopRtmp"))
                {
                    // stopRtmp acts only for a city-level live with a usable RTMP address:
                    // isRtmpUrlOK must be set, and liveRtmp must be non-empty and must not begin
                    // with "undefined". Listeners get a "close" event on the UI thread before
                    // EndRtmp runs.
                    if (isRtmpUrlOK && !String.IsNullOrEmpty(App.liveRtmp) && !App.liveRtmp.StartsWith("undefined")
                    && App.isFamous == App.LIVE_TYPE_CITY)
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {
                            logger.Info("录屏进程启动异常返回stopRtmp" + CurrentSpeakerValue);
                            OnRtmpChange?.Invoke(new OnRtmpChangeEventArgs() { Type = "close" });
                        }));
                        EndRtmp();
                    }
                }
                else if (cds.lpData.StartsWith("changedmp4"))
                {
                    
                    // changedmp4 is ignored unless App.PushAndSave is set.
                    if (App.PushAndSave)
                    {
                        logger.Info("收到changedmp4");
                        CmdToMp4();
                    }
                }
                else if (cds.lpData.StartsWith("hidden"))
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        logger.Info("RecordWindowhidden");
                        OnRtmpChange?.Invoke(new OnRtmpChangeEventArgs() { Type = "hidden" });
                    })); 
                }
                else if (cds.lpData.StartsWith("startselect"))
                {
                    
                    // startselect carries the answer window's handle as its second field. The
                    // haveanswer replies below are sent to this AnswerQuestionHandle.
                    string AnswerHandleString = cds.lpData.Split(',')[1];
                    AnswerQuestionHandle = new IntPtr(long.Parse(AnswerHandleString));
                }

                else if (cds.lpData.StartsWith("startanswer"))
                {

                    //startanswer,courseCode,sessionId,classStateId,sceneId,testTime
                    try
                    {
                        // Fields are taken by position after the command name: courseCode,
                        // sessionId, classStateId, sceneId, testTime. A message with fewer than
                        // six fields throws IndexOutOfRangeException, which the catch logs, and
                        // StartAnswer is not called.
                        string courseCode = cds.lpData.Split(',')[1];
                        string sessionId = cds.lpData.Split(',')[2];
                        string classStateId = cds.lpData.Split(',')[3];
                        string sceneId = cds.lpData.Split(',')[4];
                        string testTime = cds.lpData.Split(',')[5];
                        StartAnswer(courseCode, sessionId, classStateId, sceneId, testTime);
                    }
                    catch(Exception ex) {
                        logger.Error("答疑窗口句柄传递错误" + ex.Message, ex);
                    }
                }
                else if (cds.lpData.StartsWith("answeropenhypen"))
                {

                    Dispatcher.Invoke(new Action(() =>
                    {
                        // A new SetHypenWindow is built for each request. Its Closed event is
                        // wired to SetHypenWindow_Closed before ShowWindow is called with this
                        // window.
                        setHypenWindow = new SetHypenWindow();
                        setHypenWindow.Closed += SetHypenWindow_Closed;
                        setHypenWindow.ShowWindow(this);
                    }));
                }
                else if (cds.lpData.StartsWith("answerclosehypen"))
                {
                    // The helper's timer is stopped and IsClose is set before Dispose. After that,
                    // each open local WebSocket connection is sent the desktopclose board state.
                    hypenAssis.DisTimer();
                    hypenAssis.IsClose = true;
                    hypenAssis.Dispose();
                    string closeMsg = "{\"type\":\"board\",\"state\":\"desktopclose\"}";
                    SendWsMessage(closeMsg);
                }
                else if (cds.lpData.StartsWith("haveanswer"))
                {
                    // Two replies are sent in this order. The first is openedbefore or
                    // closedbefore, depending on HyPenAssis.IsBeforeAnswerConnected. The second is
                    // haveanswer1, which is sent in every case.
                    if (HyPenAssis.HyPenAssis.IsBeforeAnswerConnected)
                    {

                        MainWindow.SendMessage(AnswerQuestionHandle, "openedbefore");
                    }
                    else
                    {

                        MainWindow.SendMessage(AnswerQuestionHandle, "closedbefore");
                    }
                    MainWindow.SendMessage(AnswerQuestionHandle, "haveanswer1");
                }
                else if (cds.lpData.StartsWith("endanswer"))
                {
                    EndAnswerQuestion();
                }

            }
            return hwnd;
        }
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The HwndSource exists only once the source is initialized, so the hook is attached
            // here. From then on, WM_COPYDATA sent to this window reaches WndProc.
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            if (source != null)
            {
                IntPtr handle = source.Handle;
                source.AddHook(new HwndSourceHook(WndProc));
            }
        }

        /// <summary>
        /// Authenticates liveCourseCode with the given session id. On success it stores the
        /// returned socket URL in App.WS_URL_CITY or App.WS_URL, chosen by isCity, and connects the
        /// matching client. A rejected authentication shows bizCode and bizMsg. Network and other
        /// exceptions, including any from the city connect, end in a generic error dialog.
        /// </summary>
        private void DoRoomAuth(string sessionid,bool isCity)
        {
            try
            {
                AuthService authService = new AuthService(App.BASE_URL,isCity);
                RoomAuthenticationEntity roomAuthenticationEntity = authService.RoomAuthentication(App.liveCourseCode, sessionid);
                if (roomAuthenticationEntity.success)
                {
                    if (isCity)
                    {
                        App.WS_URL_CITY = roomAuthenticationEntity.data.url;
                        logger.Debug("evnevex ws utl=" + App.WS_URL_CITY);
                        DoConnectRemoteWsServer4City(App.WS_URL_CITY);
                    }
                    else
                    {
                        App.WS_URL = roomAuthenticationEntity.data.url;
                        logger.Debug("evnevex ws utl=" + App.WS_URL);
                        DoConnectRemoteWsServer(App.WS_URL);
                    }
                }
                else
                {
                    logger.Error("消息服务签权失败(" + roomAuthenticationEntity.bizCode + "):" + roomAuthenticationEntity.bizMsg);
                    System.Windows.MessageBox.Show("消息服务签权失败(" + roomAuthenticationEntity.bizCode + "):" + roomAuthenticationEntity.bizMsg, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (WebException we)
            {
                jaltatro.HelpWindows.HttpUtilize.WebExceptionLogger(logger, we, "消息服务签权异常");
                System.Windows.MessageBox.Show("消息服务签权失败", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception ee)
            {
                logger.Error("消息服务签权异常", ee);
                System.Windows.MessageBox.Show("消息服务签权失败", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Replaces the branch client. The previous instance is stopped, and the calling thread
        /// waits one second before a new SelveVia is created and connected. All failures are logged
        /// and reported in a dialog.
        /// </summary>
        private void DoConnectRemoteWsServer(string url)
        {
            try
            {
                if (remoteWsClient != null)
                {
                    remoteWsClient.StopWebSocket();
                    Thread.Sleep(1000);
                }
                remoteWsClient = new SelveVia();
                remoteWsClient.WS_URL = url;
                if (remoteWsClient.ConnectWebSocket())
                {
                    logger.Info("连接消息服务成功：" + url);
                    // The handler is attached only after a successful connect. On failure,
                    // remoteWsClient still refers to the new instance that did not connect.
                    remoteWsClient.MessageDelegate += SelveVia_MessageDelegate;
                }
                else
                {
                    logger.Info("连接消息服务失败");
                    System.Windows.MessageBox.Show("连接消息服务失败", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ee)
            {
                logger.Info("连接消息服务失败" + ee.Message, ee);
                System.Windows.MessageBox.Show("连接消息服务失败", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Follows the same replace, wait and connect sequence as DoConnectRemoteWsServer, but for
        /// the city client and without its own try/catch. Exceptions therefore reach the caller,
        /// which in DoRoomAuth is the general catch.
        /// </summary>
        private void DoConnectRemoteWsServer4City(string url)
        {
            if (remoteWsClient4City != null)
            {
                remoteWsClient4City.StopWebSocket();
                Thread.Sleep(1000);
            }
            remoteWsClient4City = new SelveVia();
            remoteWsClient4City.WS_URL = url;
            if (remoteWsClient4City.ConnectWebSocket())
            {
                remoteWsClient4City.MessageDelegate += RemoteWsClient4City_MessageDelegate;
                logger.Info("市级消息服务连接成功");
            }
            else
            {
                logger.Error("连接消息服务失败");
                System.Windows.MessageBox.Show("连接消息服务失败", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// City frames are decoded by MessageHelp.DeSerialize, their body is read as UTF-8, and the
        /// text is handed to the shared handler. Any failure is logged here and not rethrown.
        /// </summary>
        private void RemoteWsClient4City_MessageDelegate(byte[] message)
        {
            try
            {
                Message msg = MessageHelp.DeSerialize(message);

                string jsonBody = Encoding.UTF8.GetString(msg.body);
                logger.Debug("收到市级WS消息：" + jsonBody);
                HandlerRemoteWsMessage(jsonBody);
            }
            catch (Exception ee)
            {
                logger.Error("市级消息处理异常", ee);
            }
        }

        /// <summary>
        /// Branch frames follow the same decode path as the city ones, so both servers drive
        /// identical handling in HandlerRemoteWsMessage.
        /// </summary>
        private void SelveVia_MessageDelegate(byte[] message)
        {
            try
            {
                Message msg = MessageHelp.DeSerialize(message);

                string jsonBody = Encoding.UTF8.GetString(msg.body);
                logger.Debug("收到分中心WS消息：" + jsonBody);
                HandlerRemoteWsMessage(jsonBody);
            }
            catch (Exception ee)
            {
                logger.Error("分中心消息处理异常", ee);
            }
        }

        private void HandlerRemoteWsMessage(string jsonBody)
        {
            if (!String.IsNullOrEmpty(jsonBody))
            {
                // The body is parsed into a dynamic JSON object. An absent field reads as null, so
                // neither branch runs when messageType is missing, and converting a missing id to
                // int throws. Those exceptions are logged by the calling delegate.
                dynamic rmt = JsonConvert.DeserializeObject(jsonBody);
                string messageType = rmt.messageType;
                //截屏消息
                if ("live_course_screenshot_student" == messageType)
                {
                    //判断是否是自已的截屏
                    string rmtLiveCourseCode = rmt.liveCourseCode;
                    int rmtScreenshotId = rmt.screenshotId;
                    logger.Info("截屏信息：rmtLiveCourseCode：" + rmtLiveCourseCode + ",rmtScreenshotId:" + rmtScreenshotId);
                    // A screenshot request acts only when it names this course, and others are
                    // just logged. A matching request sends a busy state to the local clients,
                    // then calls DisScreenTimer before StartScreenTimer.
                    if (rmtLiveCourseCode == App.liveCourseCode)
                    {
                        string msg1 = "{\"type\":\"screenshot\",\"state\":\"busy\"}";
                        logger.Info("发送截屏等待消息，学生正在上传中：" + msg1);
                        SendWsMessage(msg1);
                        DisScreenTimer();
                        StartScreenTimer();
                    }
                }//疑问回复
                else if ("live_course_answered_student" == messageType)
                {
                    // Answered-question messages are only logged, and nothing else changes.
                    string rmtLiveCourseCode = rmt.liveCourseCode;
                    int rmtDoubtId = rmt.doubtId;
                    string rmtQuestionContent = rmt.questionContent;
                    logger.Info("问题被回答信息：rmtLiveCourseCode：" + rmtLiveCourseCode + ",doubtId:" + rmtDoubtId);
                }
            }

        }

        private void ChangeClassState(string type)
        {

        }
    }
}
