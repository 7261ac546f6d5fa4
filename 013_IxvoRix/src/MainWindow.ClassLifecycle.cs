/*
 * Registers the "/teacher" WebSocket service on the launcher's server, captures screen and DPI
 * data once the window loads, and reacts to the page's class and device messages. A class "start"
 * begins question polling, may launch the RTMP recorder with a reconnect timer, and authenticates
 * with the message service using a cached or newly fetched session id; "end" tears these down
 * again. Closing the window stops every timer, clears the tutoring heartbeat flag and shuts the
 * services down. The remaining helpers post to the server with cookie headers, most of them built
 * by CityHeaders, to close tutoring, submit an image for content review and change the answer
 * status.
 */
using IxvoRix.BWebSocket;
using IxvoRix.BWebSocket.Behavior;
using IxvoRix.Helper;
using jaltatro.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace IxvoRix
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// 在启动器的本地服务上注册页面使用的 /teacher
        /// </summary>
        private void InitialWebSocket()
        {
            try
            {
                // The service is added to the server the launcher already owns, so no second
                // listener is created here.
                websocket = LauncherWindow.WebSocket;
                // The initializer runs for each behavior instance the server creates. It hooks the
                // message handler and adds the instance to lstWsBehavior, whose Count other
                // methods check before sending to the page.
                websocket.AddWebSocketService<AssistantWsBehavior>("/teacher", behavior =>
                {
                    behavior.OnWsMessage += Behavior_OnWsMessage;
                    // wslocker guards lstWsBehavior because the server may create behaviors on its
                    // own threads.
                    lock (wslocker)
                    {
                        lstWsBehavior.Add(behavior);
                    }
                });
            }
            catch (Exception e)
            {
                // Failures are only logged, so the window keeps running without a working
                // "/teacher" endpoint.
                logger.Error("WebSocket服务设置异常", e);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The native handle is read after load; StartRtmp later passes it to the recorder as a
            // command-line argument.
            LivingWindowHandle = new WindowInteropHelper(this).Handle;
            currScreen = System.Windows.Forms.Screen.FromHandle(LivingWindowHandle);
            // Formats as "X,Y,Width,Height", for example "0,0,1920,1080" for a primary 1080p
            // monitor, and is passed verbatim to the recorder.
            screenInfo = currScreen.Bounds.X + "," + currScreen.Bounds.Y + "," + currScreen.Bounds.Width + "," + currScreen.Bounds.Height;
            dpi = (int)VisualTreeHelper.GetDpi(this).PixelsPerInchX;
            // 96 DPI is the 100% baseline, so a 144 DPI monitor gives dpiScale 1.5.
            dpiScale = dpi / 96.0f;
        }

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            // The null-conditional calls cover closing before any class started and created these
            // timers.
            titleTimer?.Stop();
            timer?.Dispose();
            timer = null;
            DisQuestionTimer();
            DisScreenTimer();
            OtoIsHeart = false;
            CloseAllService();
        }

        /// <summary>
        /// 上课消息：start开始录屏推流、问题数轮询和消息服务，end结束
        /// </summary>
        private void HandleClassWsMessage(dynamic message)
        {
            if (message.state == "start")
            {
                isNorEnd = false;
                StartQuestionTimer();
                // RTMP pushing starts only when a push URL is present, does not begin with
                // "undefined", and the live type is the city type.
                if (!string.IsNullOrEmpty(App.liveRtmp) && !App.liveRtmp.StartsWith("undefined") && App.isFamous == App.LIVE_TYPE_CITY)
                {
                    // The recording "end" handler and SaveFailInfo read isRtmpUrlOK to decide
                    // whether the city push-and-save path applies.
                    isRtmpUrlOK = true;
                    StartRtmp();
                    Dispatcher.Invoke(() => OnRtmpChange?.Invoke(new OnRtmpChangeEventArgs() { Type = "start" }));
                    // ConnectTimerInvoker first fires after 10 seconds and then every 5 seconds
                    // until "end" or window close disposes the timer.
                    timer = new System.Threading.Timer(ConnectTimerInvoker, null, 10000, 5000);
                }
                try
                {
                    HttpHelper httpHelper = new HttpHelper(App.BASE_URL);
                    if (App.isFamous == App.LIVE_TYPE_CITY)
                    {
                        // ?? keeps a session id from an earlier class, so the token request
                        // happens only while the cached value is null.
                        App.sessionid4city = App.sessionid4city ?? httpHelper.CityToken();
                        DoRoomAuth(App.sessionid4city, true);
                    }
                    else
                    {
                        App.sessionid4web = App.sessionid4web ?? httpHelper.LoginWhithOutPassword2Web();
                        DoRoomAuth(App.sessionid4web, false);
                    }
                }
                catch (Exception ex)
                {
                    // A login failure is only logged; polling and recording already started keep
                    // running.
                    logger.Error("上课时登录消息服务异常", ex);
                }
            }
            else if (message.state == "end")
            {
                isNorEnd = true;
                timer?.Dispose();
                timer = null;
                DisQuestionTimer();
                // IsLiveRtmp is set by StartRtmp, so EndRtmp is called only when this window
                // launched the recorder.
                if (IsLiveRtmp)
                {
                    EndRtmp();
                }
            }
        }

        /// <summary>
        /// 设备消息：记下麦克风、扬声器及音量，并告诉录屏程序
        /// </summary>
        private void HandleDeviceWsMessage(dynamic message)
        {
            dynamic data = message.data;
            if (message.state == "microphone")
            {
                CurrentMicrophone = data.name;
                CurrentMicrophoneValue = data.value;
                // The recorder receives comma-separated command strings through its window handle:
                // first the device name, then its volume value. Any other state is ignored.
                SendMessage(RecordWindowHandle, "inimicrop," + CurrentMicrophone);
                SendMessage(RecordWindowHandle, "micropvalueinit," + CurrentMicrophoneValue);
            }
            else if (message.state == "speaker")
            {
                CurrentSpeaker = data.name;
                CurrentSpeakerValue = data.value;
                SendMessage(RecordWindowHandle, "inispeaker," + CurrentSpeaker);
                SendMessage(RecordWindowHandle, "speakervalueinit," + CurrentSpeakerValue);
            }
        }

        private NameValueCollection CityHeaders()
        {
            NameValueCollection headers = new NameValueCollection();
            if (!string.IsNullOrEmpty(App.IS_GREEN))
            {
                headers.Add("env", "green");
            }
            // The city token is fetched once and cached as a cookie string
            // "_sessionid4city_=<token>"; later calls reuse it. This cache is separate from
            // App.sessionid4city used in HandleClassWsMessage.
            if (string.IsNullOrEmpty(App.CITY_TOKEN_SESSIONID4CITY))
            {
                App.CITY_TOKEN_SESSIONID4CITY = "_sessionid4city_=" + new HttpHelper(App.BASE_URL).CityToken();
            }
            headers.Add(App.cookieKey, App.CITY_TOKEN_SESSIONID4CITY);
            return headers;
        }

        /// <summary>
        /// 关闭辅导：停心跳，closeToturing，通知页面
        /// </summary>
        private void CloseAssist(string type)
        {
            logger.Info("关闭辅导:" + type);
            // The heartbeat flag is cleared before the request, so the heartbeat stops even when
            // the close call fails.
            OtoIsHeart = false;
            try
            {
                string postDataStr = "liveInfoId=" + App.liveInfoId + "&onlineRecordId=" + App.onlineRecordId;
                dynamic data = JsonConvert.DeserializeObject(new HttpUtilize().Post_WebClient(App.BASE_URL + App.cityPath + App.URL_CLOSETUTOR, postDataStr, CityHeaders()));
                // Only code 1 counts as success; onlineRecordId is cleared and the page receives a
                // tutor "closed" message.
                if (data != null && data.code == 1)
                {
                    App.onlineRecordId = null;
                    SendWsMessage("{\"type\":\"tutor\",\"state\":\"closed\"}");
                }
                else
                {
                    logger.Error("关闭辅导失败" + (data == null ? "" : data.msg));
                }
            }
            catch (Exception ex)
            {
                logger.Error("关闭辅导失败" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 上传学生图片做内容审核：1通过，-1含敏感信息，0失败
        /// </summary>
        private int EvnevexUploadImg()
        {
            try
            {
                // uploadTag is the uppercase hex MD5 of the file's CRC32 string, so it is always
                // 32 characters and the same image always yields the same tag.
                string crc = new CRC().getCRC32(App.tutorDownImgPath);
                NameValueCollection form = new NameValueCollection();
                form.Add("chunkFile", App.tutorDownImgPath);
                form.Add("needCompress", "false");
                form.Add("uploadTag", string.Concat(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(crc)).Select(x => x.ToString("X2"))));
                form.Add("ext", Path.GetExtension(App.tutorDownImgPath));
                string url = App.BASE_URL + App.cityPath + App.URL_NEWUPLOAD;
                dynamic d = JsonConvert.DeserializeObject(new HttpUtilize().UploadFileImg(url, App.tutorDownImgPath, 0, CityHeaders(), form, Encoding.UTF8));
                // An upload flag of true means the image passed review; no further fields are
                // read.
                if (d.upoadFlag == true)
                {
                    return 1;
                }
                // A review suggestion other than "pass" is logged through SaveBlockLog with the
                // item id. Any other response shape returns 0, and a missing field or empty data
                // array throws and also ends in 0.
                if (d.data != null && d.data[0].checkRes != null && d.data[0].checkRes.suggestion != "pass")
                {
                    SaveBlockLog((string)d.data[0].id, JsonHelper.ToJson(d.data[0]));
                    return -1;
                }
                return 0;
            }
            catch (Exception ex)
            {
                logger.Error("上传课件图片失败" + ex.Message, ex);
                return 0;
            }
        }

        /// <summary>
        /// 修改答疑状态（10开始，20结束）
        /// </summary>
        private void ChangeAnswerStaus(string status)
        {
            try
            {
                NameValueCollection headers = new NameValueCollection();
                string url = App.BASE_URL + App.URL_QUESTION_STATUS;
                // The city branch uses the city endpoint and adds the cached city cookie only if
                // one exists. Unlike CityHeaders, it never fetches a token.
                if (App.isFamous == App.LIVE_TYPE_CITY)
                {
                    if (!string.IsNullOrEmpty(App.CITY_TOKEN_SESSIONID4CITY))
                        headers.Add(App.cookieKey, App.CITY_TOKEN_SESSIONID4CITY);
                    url = App.BASE_URL + App.cityPath + App.URL_QUESTION_STATUS_LIVE4CITY;
                }
                else
                {
                    headers.Add(App.cookieKey, App.cookieVal);
                }
                dynamic obj = JsonConvert.DeserializeObject(new HttpUtilize().Post_WebClient(url, "liveCourseCode=" + App.liveCourseCode + "&doubtStatus=" + status, headers));
                // Either response shape counts as success: success == true or code == 1. Anything
                // else is only logged.
                if (obj == null || !(obj.success == true || obj.code == 1))
                {
                    logger.Error("修改答疑状态失败" + status);
                }
            }
            catch (Exception ex)
            {
                logger.Error("修改答疑状态失败" + ex.Message, ex);
            }
        }
    }
}
