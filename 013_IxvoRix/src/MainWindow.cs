/*
 * Starts and ends a tutoring session by posting form data to the server and reading a JSON reply
 * whose code field equals 1 on success. Both methods first attach the city session cookie,
 * fetching and caching it in App the first time. Opening stores the returned onlineRecordId, tells
 * the live platform over the websocket and starts the heartbeat thread. Ending posts the question
 * id and then clears the in-class quiz state, whatever the server replied.
 */
using log4net;
using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using System.Web;
using HyPenAssis;
using IxvoRix.Helper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using Timer = System.Threading.Timer;
using System.Diagnostics.Contracts;
using System.Media;

using System.Windows.Controls;

using System.Windows;
using System.Windows.Media.Effects;
using System.Windows.Forms;
using MessageBox = System.Windows.MessageBox;
using ComboBox = System.Windows.Controls.ComboBox;
using Systemform=System.Windows.Forms;

using System.Runtime.CompilerServices;
using System.Windows.Media.Animation;
using System.Windows.Interop;


namespace IxvoRix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Any exception, whether from the request, the JSON parse or the reply fields, is logged
        /// and swallowed, so callers get no failure signal.
        /// </summary>
        private void OpenAssist()
        {
            try
            {

                HttpUtilize HU = new HttpUtilize();

                NameValueCollection headers = new NameValueCollection();

                // The env header is added whenever IS_GREEN holds any non-empty text, not only a
                // particular value.
                if (!string.IsNullOrEmpty(App.IS_GREEN))
                {
                    headers.Add("env", "green");
                }
                string url = App.BASE_URL + App.cityPath + App.URL_STARTTUTOR;
                // The cookie is fetched only once and cached in App.CITY_TOKEN_SESSIONID4CITY, so
                // later calls in either method reuse it without another token request.
                if (!string.IsNullOrEmpty(App.CITY_TOKEN_SESSIONID4CITY))
                {
                    headers.Add(App.cookieKey, App.CITY_TOKEN_SESSIONID4CITY);
                }
                else
                {
                    HttpHelper httpHelper = new HttpHelper(App.BASE_URL);
                    App.CITY_TOKEN_SESSIONID4CITY = "_sessionid4city_=" + httpHelper.CityToken();

                    headers.Add(App.cookieKey, App.CITY_TOKEN_SESSIONID4CITY);
                }
                // With liveInfoId 7 and no record id the body is "liveInfoId=7"; after an earlier
                // successful open returned 42 it becomes "liveInfoId=7&onlineRecordId=42".
                string postDataStr = "liveInfoId=" + App.liveInfoId;
                if (!String.IsNullOrEmpty(App.onlineRecordId))
                {
                    postDataStr = "liveInfoId=" + App.liveInfoId + "&onlineRecordId=" + App.onlineRecordId;
                }
                dynamic DATA0 = JsonConvert.DeserializeObject(HU.Post_WebClient(url, postDataStr, headers));
                // A null parse result, such as from an empty reply, sends no websocket message and
                // does not start the heartbeat.
                if (null != DATA0)
                {
                    // Only a code of exactly 1 counts as success; any other value takes the
                    // failure branch.
                    if (1 == DATA0.code)
                    {
                        logger.Info("开启辅导成功" + DATA0.msg);
                        //获取到了onlineRecordId
                        App.onlineRecordId = DATA0.data.onlineRecordId;
                        //通过websocket通知智播平台
                        string msg = "{\"type\":\"tutor\",\"state\":\"opened\"}";
                        // This is sent after onlineRecordId is stored, so the record id is already
                        // set by the time the platform learns the session opened.
                        SendWsMessage(msg);

                        // The heartbeat loop reads this flag, so it must be set before the thread
                        // starts.
                        OtoIsHeart = true;
                        try
                        {
                            // A new thread is created only when the previous one has finished,
                            // which keeps repeated opens from running two heartbeat loops.
                            if (!otoTeartThead.IsAlive) {

                                otoTeartThead = new Thread(OtoSendHeartBeat);
                                otoTeartThead.Start();
                                logger.Info("otoTeartThead.Start");
                            }
                        }
                        catch (Exception ex)
                        {
                            // After a failed start the check and start are tried once more after
                            // 200 ms; an exception here reaches the outer catch.
                            logger.Info("otoTeartThead.Start err"+ex.Message,ex);
                            Thread.Sleep(200);
                            if (!otoTeartThead.IsAlive)
                            {
                                otoTeartThead = new Thread(OtoSendHeartBeat);
                                otoTeartThead.Start();
                                logger.Info("otoTeartThead.Start");
                            }

                        }
                        
                    }
                    else
                    {
                        // The platform is told of the failure, but no heartbeat is started and
                        // onlineRecordId keeps its earlier value.
                        string msg = "{\"type\":\"tutor\",\"state\":\"failed\"}";
                        SendWsMessage(msg);
                        logger.Error("开启辅导失败" + DATA0.msg);
                    }
                }

            }
            catch (Exception ex)
            {
                logger.Error("开启辅导失败" + ex.Message, ex);
            }
        }
        /// <summary>
        /// Also clears the in-class quiz state after the request block, so that cleanup runs even
        /// when the request throws or the server reports failure.
        /// </summary>
        private void EndAssist()
        {
            try
            {
                HttpUtilize HU = new HttpUtilize();

                NameValueCollection headers = new NameValueCollection();
                if (!string.IsNullOrEmpty(App.IS_GREEN))
                {
                    headers.Add("env", "green");
                }
                string url = App.BASE_URL + App.cityPath + App.URL_ENDTUTOR;
                if (!string.IsNullOrEmpty(App.CITY_TOKEN_SESSIONID4CITY))
                {
                    headers.Add(App.cookieKey, App.CITY_TOKEN_SESSIONID4CITY);
                }
                else
                {
                    HttpHelper httpHelper = new HttpHelper(App.BASE_URL);
                    App.CITY_TOKEN_SESSIONID4CITY = "_sessionid4city_=" + httpHelper.CityToken();

                    headers.Add(App.cookieKey, App.CITY_TOKEN_SESSIONID4CITY);
                }
                // Ending sends only the question id; onlineRecordId appears only in the success
                // log.
                string postDataStr = "questionId=" + App.questionId;
                dynamic DATA0 = JsonConvert.DeserializeObject(HU.Post_WebClient(url, postDataStr, headers));

                if (null != DATA0)
                {
                    if (1 == DATA0.code)
                    {
                        logger.Info("结束提问成功onlineRecordId:" + App.onlineRecordId);
                    }
                    else
                    {
                        logger.Error("结束提问失败" + DATA0.msg);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("结束提问失败" + ex.Message, ex);

            }
            //清理随堂测
            clearBjyCom();
        }
    }
}
