/*
 * Runs the main window's polling and cooldown timers, refreshes its title for a short period, and
 * handles window closing. The question poll hands each tick to a background task, which posts the
 * course code to the doubt-map endpoint and sends the count to websocket clients as an
 * answer/questioncount message. Any exception in the poll disposes the question timer, so polling
 * stops until it is recreated. The screenshot timer is a cooldown that fires once, sends a restart
 * message and disposes itself. The process timer watches for the recorder helper, and closing
 * either hides the embedded host window or shuts everything down.
 */
using IxvoRix.BWebSocket.Behavior;
using IxvoRix.Helper;
using IxvoRix.Helper.BWebSocket;
using log4net;
using log4net.Config;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Configuration;
using System.IO.Pipes;
using System.Net;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using CheckBox = System.Windows.Controls.CheckBox;
using Control = System.Windows.Forms.Control;
using Form = System.Windows.Forms.Form;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using KeyEventHandler = System.Windows.Input.KeyEventHandler;
using Label = System.Windows.Controls.Label;
using TextBox = System.Windows.Controls.TextBox;

namespace IxvoRix
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Timer callback that passes the work to TaskEx.Run so the timer thread returns at once;
        /// questionLocker makes overlapping ticks run one after another instead of sending requests
        /// side by side.
        /// </summary>
        private void ConnectQuestionTimerInvoker(object obj)
        {
            TaskEx.Run(new Action(() =>
            {
                lock (questionLocker)
                {
                    try
                    {
                        // The null check sits inside the lock, so a tick that was already queued
                        // when DisQuestionTimer ran exits without sending a request.
                        if (questionTimer == null)//如果已经关闭，直接退出
                            return;
                        string query = "liveCourseCode=" + App.liveCourseCode;

                        const string TEACHER_URL = "/live/course/doubt/getDoubtMap";
                        const string CITY_TEACHER_URL = "/live4city/course/doubt/getDoubtMap";

                        HttpUtilize util = new HttpUtilize();

                        System.Collections.Specialized.NameValueCollection myHttpReqHead = new System.Collections.Specialized.NameValueCollection();
                        if (!string.IsNullOrEmpty(App.IS_GREEN))
                            myHttpReqHead.Add("env", "green");
                        //获取观看数接口
                        string url = App.BASE_URL + TEACHER_URL;
                        // City courses add the city session token only when one is cached and use
                        // the city path, so the URL becomes BASE_URL + cityPath +
                        // "/live4city/course/doubt/getDoubtMap"; all other courses send
                        // App.cookieVal under the same cookie key.
                        if (App.isFamous == App.LIVE_TYPE_CITY)//同城直播
                        {
                            if (!string.IsNullOrEmpty(App.CITY_TOKEN_SESSIONID4CITY))
                                myHttpReqHead.Add(App.cookieKey, App.CITY_TOKEN_SESSIONID4CITY);
                            url = App.BASE_URL + App.cityPath + CITY_TEACHER_URL;
                        }
                        else
                            myHttpReqHead.Add(App.cookieKey, App.cookieVal);

                        string result = util.Post_WebClient(url, query, myHttpReqHead);
                        dynamic oJs = Newtonsoft.Json.JsonConvert.DeserializeObject(result);
                        if (oJs != null)
                        {
                            // Replies may carry either a success flag or a numeric code; when
                            // success is missing, code 1 maps to true and any other code to false,
                            // so the branch below only has to check one shape.
                            if (oJs.success == null)
                            {
                                if (oJs.code == 1)
                                    oJs.success = true;
                                else
                                    oJs.success = false;
                            }
                            if (oJs.success == true)
                            {
                                dynamic data = oJs.data;
                                // A message is sent only while at least one websocket behavior is
                                // registered; doubtNum 3, for example, gives
                                // {"type":"answer","state":"questioncount","data":{"count":3}}.
                                if (lstWsBehavior.Count > 0)
                                {
                                    string wsInfo = "{\"type\":\"answer\",\"state\":\"questioncount\",\"data\":{\"count\":" + Convert.ToInt32(data.doubtNum) + "}}";
                                    SendWsMessage(wsInfo);
                                }
                            }
                            else
                            {
                                // An unsuccessful reply still pushes a count of 0, so clients do
                                // not keep showing an earlier count.
                                if (lstWsBehavior.Count > 0)
                                {
                                    string wsInfo = "{\"type\":\"answer\",\"state\":\"questioncount\",\"data\":{\"count\":" + 0 + "}}";
                                    SendWsMessage(wsInfo);
                                }
                            }
                        }
                        else
                        {
                            // A null parse result, such as from an empty body, is also reported as
                            // 0.
                            if (lstWsBehavior.Count > 0)
                            {
                                string wsInfo = "{\"type\":\"answer\",\"state\":\"questioncount\",\"data\":{\"count\":" + 0 + "}}";
                                SendWsMessage(wsInfo);
                            }
                        }
                    }
                    catch (WebException e)
                    {
                        // A network error stops polling for good, because later ticks see a null
                        // timer; WebExceptions go through the shared web-exception logger.
                        DisQuestionTimer();
                        jaltatro.HelpWindows.HttpUtilize.WebExceptionLogger(logger, e, "查询问题数异常");
                    }
                    catch (Exception e)
                    {
                        DisQuestionTimer();
                        logger.Error("查询问题数异常", e);
                    }
                }
            }));
        }
        /// <summary>
        /// Disposes the question timer and sets it to null; the null is what queued ticks check,
        /// and a second call only sets null again.
        /// </summary>
        private void DisQuestionTimer()
        {
            try
            {
                if (questionTimer != null)
                    questionTimer.Dispose();
                questionTimer = null;
            }
            catch (Exception e)
            {
                logger.Error("释放问题数计时器失败" + e.Message, e);
            }
        }
        /// <summary>
        /// Only one cooldown runs at a time, so calling this again while a timer exists does not
        /// restart the countdown. The first callback fires after App.screenStop milliseconds, and
        /// 6000 ms is the repeat period.
        /// </summary>
        public void StartScreenTimer()
        {
            if (screenTimer == null)//如果已经关闭，直接退出
            {
                logger.Info("开始计时：" + "冷却时间" + App.screenStop);
                screenTimer = new System.Threading.Timer(new TimerCallback(ConnectScreenTimerInvoker), null, App.screenStop, 6000);
            }
        }
        /// <summary>
        /// Sets screentype to "yes", tells clients that screenshots may restart, and then disposes
        /// the timer so StartScreenTimer can create a new one.
        /// </summary>
        public void ConnectScreenTimerInvoker(object obj)
        {
            lock (screenLocker)
            {
                try
                {
                    screentype = "yes";
                    string wsInfo = "{\"type\":\"screenshot\",\"state\":\"restart\"}";
                    logger.Info("截屏冷却结束：" + wsInfo);
                    SendWsMessage(wsInfo);
                    // Disposal comes after the send; if SendWsMessage throws, this line is skipped
                    // and the timer fires again 6000 ms later.
                    DisScreenTimer();
                }
                catch (Exception e)
                {
                    logger.Error("发送截图命令异常", e);
                }
            }
        }
        private void DisScreenTimer()
        {
            try
            {
                if (screenTimer != null)
                    screenTimer.Dispose();
                screenTimer = null;
            }
            catch (Exception e)
            {
                logger.Error("释放问题数计时器失败" + e.Message, e);
            }
        }

        /// <summary>
        /// Checks whether the RecoderAssist process exists; if it is gone and the session did not
        /// end normally (isNorEnd false), asks the user whether to start recording again.
        /// </summary>
        public void ConnectTimerInvoker(object obj)
        {
            lock (locker)
            {
                try
                {
                    if (timer == null) return;

                    if (CommonHelper.IsExeExistByName("RecoderAssist") == null)
                    {
                        if (!this.isNorEnd)
                        {
                            // The timer is stopped before the dialog opens, so further ticks
                            // cannot stack more prompts; any answer other than Yes leaves process
                            // monitoring off.
                            timer.Dispose();
                            timer = null;
                            var rest = System.Windows.MessageBox.Show("检测到直播助手录屏程序意外退出，是否重新开启录屏？", "询问", MessageBoxButton.YesNo, MessageBoxImage.Question);
                            if (rest != MessageBoxResult.Yes)
                                return;
                            StartRtmp();
                        }
                    }
                }
                catch (Exception e)
                {
                    logger.Error("检查RecoderAssist进程异常", e);
                }
            }
        }

        #region 标题相关

        /// <summary>
        /// Builds the title in one of two formats chosen by App.isOne. With an existing title "A",
        /// version "1.2", resName "R" and teacherName "T", the second format gives "A v1.2 -
        /// 直播课程：R（T）". Each call adds another Tick handler to titleTimer.
        /// </summary>
        public void SetTitle()
        {
            string ver = ConfigurationManager.AppSettings["showversion"];
            if (App.isOne == "1")
            {
                this.Title = "教师端";
                if (!string.IsNullOrEmpty(ver)) this.Title = this.Title + " v" + ver;
                if (!string.IsNullOrEmpty(App.resName)) this.Title = this.Title + " " + App.resName;
            }
            else
            {
                if (!string.IsNullOrEmpty(ver)) this.Title = this.Title + " v" + ver;
                if (!string.IsNullOrEmpty(App.resName)) this.Title = this.Title + " - " + "直播课程：" + App.resName;
                if (!string.IsNullOrEmpty(teacherName)) this.Title = this.Title + "（" + this.teacherName + "）";
            }
            // myTitle holds the text that each tick puts back.
            this.myTitle = this.Title;
            this.titleTimer.Interval = TimeSpan.FromSeconds(1);
            this.titleTimer.Tick += new EventHandler(TitleTimer_Tick);
            this.titleTimer.Start();
        }
        /// <summary>
        /// Clearing the title and then setting it again forces it to be reapplied every second.
        /// With titleCount starting at 0, ticks 1–30 raise it to 30, and tick 31 reapplies the
        /// title, then stops the timer and sets it to null.
        /// </summary>
        private void TitleTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                if (this.titleTimer == null) return;
                this.Title = "";
                this.Title = myTitle;
                if (this.titleCount >= 30)
                {
                    this.titleTimer.Stop();
                    this.titleTimer = null;
                    return;
                }
                this.titleCount++;
            }
            catch (Exception ex)
            {
                this.logger.Error("重新设置标题异常", ex);
            }
        }
        #endregion

        /// <summary>
        /// Refuses to close while a Q&amp;A session is active (IsAnswer). Otherwise, unless
        /// isRealClose is set, it only asks the embedded host to close its window and cancels the
        /// close while that window is still open. A real close disposes the host form and stops
        /// both websocket clients, logging any exception without cancelling.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            if (IsAnswer)
            {
                System.Windows.MessageBox.Show("请先结束答疑再关闭直播！", "警告", MessageBoxButton.OK, MessageBoxImage.Warning);
                e.Cancel = true;
                return;
            }
            if (!isRealClose)
            {
                bjyHost.CloseBjyHwnd();
                e.Cancel = bjyHost.IsBjyWindowOpen();
            }
            else
            {
                //正式关闭程序
                try
                {
                    bjyHost._form.Close();
                    bjyHost._form.Dispose();
                    App.IS_BREAK = true;
                    if (remoteWsClient != null)
                        remoteWsClient.StopWebSocket();
                    if (remoteWsClient4City != null)
                        remoteWsClient4City.StopWebSocket();
                }
                catch (Exception ex)
                {
                    logger.Error("真的关闭MainWindow异常", ex);
                }
            }
        }
    }
}
