/*
 * Wraps the HTTP and window-message calls behind the courseware, heartbeat and messaging parts of
 * the main window. Requests to the Bjy host share one signing scheme. Each method builds a
 * dictionary of its parameters plus a seconds timestamp, GetSign turns it into an MD5 signature
 * stored in the static App.sign, and the same values then go into the form body. clearBjyCom lists
 * the room's documents and deletes each through BjyDeleteDoc, while BjyUploadImg compresses and
 * uploads one image, and SaveBlockLog posts a check result to the app server. OtoSendHeartBeat is
 * a polling loop that posts a heartbeat every ten seconds, calls ResOpenAssist when the server
 * reports no teacher status, and opens a question session when a new question id appears;
 * SendMessage passes a string to another window through WM_COPYDATA.
 */
using IxvoRix.Entity;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System.Web;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using jaltatro.Common;


namespace IxvoRix
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Posts a file path and a third-party check result to the app server's saveBlockLog
        /// endpoint as a URL-encoded form; any failure is logged and swallowed, so callers never
        /// see an exception.
        /// </summary>
        private void SaveBlockLog(string filePath, string thirdPartyCheckResult)
        {
            try
            {
                HttpUtilize httpUtilize = new HttpUtilize();
                NameValueCollection header = new NameValueCollection();
                String reqUrl = App.BASE_URL + "/apps/check/content/saveBlockLog";
                // The cookie header is added only when both key and value are set; otherwise the
                // request goes out without it.
                if (!string.IsNullOrEmpty(App.cookieKey) && !string.IsNullOrEmpty(App.cookieVal))
                {
                    header.Add(App.cookieKey, App.cookieVal);
                }
                // Null inputs become empty strings and both values pass through
                // Uri.EscapeDataString, so an & or = inside a path cannot split the form fields,
                // e.g. "a&b" is sent as "a%26b".
                String httpParams = "filePath=" + Uri.EscapeDataString(filePath ?? "") + "&thirdPartyCheckResult=" + Uri.EscapeDataString(thirdPartyCheckResult ?? "");
                logger.Info("鉴黄记录日志reqUrl：" + reqUrl);
                string resp = httpUtilize.Post_WebClient(reqUrl, httpParams, header, null, null, null);
                logger.Info("鉴黄记录日志resp：" + resp);
            }
            catch (Exception exception)
            {
                this.logger.Error("鉴黄记录日志err" + exception.Message, exception);
            }
        }
        /// <summary>
        /// 清空百家云课件
        /// </summary>
        public void clearBjyCom()
        {
            // Lists the documents in App.roomId and deletes them one by one; a non-zero code is
            // only logged, while any exception, including one from a single delete, is rethrown
            // and stops the remaining deletions.
            try
            {
                // Subtracting the Unix epoch, converted to local time, from the local now gives
                // time since the epoch; the cast to long applies to the milliseconds before the
                // integer division, so 1,700,000,000,999 ms truncates to 1,700,000,000 s.
                DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
                long timestamp = (long)(DateTime.Now - startTime).TotalMilliseconds / 1000;
                Dictionary<String, Object> dic = new Dictionary<String, Object>();
                dic.Add("timestamp", timestamp);
                dic.Add("partner_id", App.partner_id);
                dic.Add("room_id", App.roomId);

                // GetSign must run before the headers and body are built, because it hands its
                // result back only through the static App.sign that the next lines read.
                GetSign(dic, timestamp);
                var http = new HttpUtilize();
                NameValueCollection header = new NameValueCollection();
                header.Add("partner_id", App.partner_id);
                header.Add("room_id", App.roomId);
                header.Add("timestamp", timestamp.ToString());
                header.Add("sign", App.sign);
                // The form body carries the same partner_id, room_id and timestamp that were
                // signed, plus the signature itself.
                var param = String.Format("partner_id={0}&room_id={1}&timestamp={2}&sign={3}", App.partner_id, App.roomId, timestamp, App.sign);

                String reqUrl = App.BJY_HOST + App.URL_ROOMDOC;
                var resp = http.Post_WebClient(reqUrl.ToString(), param);
                BjyReq req = JsonHelper.ToObject<BjyReq>(resp);
                // Only code 0 counts as success; each listed fid then goes to BjyDeleteDoc, which
                // makes its own signed request with a fresh timestamp.
                if (req.code == 0)
                {
                    List<DocInfo> list = req.data.list;
                    foreach (DocInfo doc in list)
                    {
                        BjyDeleteDoc(doc.fid);
                    }
                }
                else
                {
                    this.logger.Error("删除课件失败");
                }
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// 删除课件
        /// </summary>
        /// <param name="fid"></param>
        private void BjyDeleteDoc(int fid)
        {
            // Deletes one document by fid; fid is part of the signed dictionary, so every document
            // gets its own signature.
            try
            {
                DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
                long timestamp = (long)(DateTime.Now - startTime).TotalMilliseconds / 1000;
                Dictionary<String, Object> dic = new Dictionary<String, Object>();
                dic.Add("timestamp", timestamp);
                dic.Add("partner_id", App.partner_id);
                dic.Add("room_id", App.roomId);
                dic.Add("fid", fid);

                GetSign(dic, timestamp);

                var http = new HttpUtilize();
                NameValueCollection header = new NameValueCollection();
                header.Add("partner_id", App.partner_id);
                header.Add("room_id", App.roomId);
                header.Add("ppt_animation", "0");
                header.Add("timestamp", timestamp.ToString());
                header.Add("sign", App.sign);
                var param = String.Format("partner_id={0}&room_id={1}&timestamp={2}&fid={3}&sign={4}", App.partner_id, App.roomId, timestamp, fid, App.sign);

                String reqUrl = App.BJY_HOST + App.URL_DELETEDOC;

                var resp = http.Post_WebClient(reqUrl.ToString(), param);
                int result = JsonHelper.ToObject<BjyReq>(resp).code;
            }
            catch (Exception)
            {
                throw;
            }

        }
        /// <summary>
        /// 上传图片到百家云
        /// </summary>
        private void BjyUploadImg()
        {
            // Uploads the tutor A4 image. A compressed copy is tried first, and the upload falls
            // back to the uncompressed temp file when no compressed file exists.
            try
            {
                // Compression has its own try, so a failure there is only logged and the upload
                // below still runs.
                try
                {
                    // Compression runs only when the temp image exists; the upload continues
                    // either way.
                    if (File.Exists(App.tutorA4TmpPath))
                    {
                        Int64 iSize = 40;
                        jaltatro.Common.ImageUtils.CompressJpgImage(App.tutorA4TmpPath, App.tutorA4UploadPath, (int)iSize);
                    }
                }
                catch (Exception ex)
                {
                    this.logger.Error("压缩图片错误" + ex.Message, ex);
                }
                this.logger.Info("课件: " + App.tutorA4TmpPath + "开始上传");

                DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
                long timestamp = (long)(DateTime.Now - startTime).TotalMilliseconds / 1000;
                Dictionary<String, Object> dic = new Dictionary<String, Object>();
                dic.Add("timestamp", timestamp);
                dic.Add("partner_id", App.partner_id);
                dic.Add("room_id", App.roomId);
                // ppt_animation is signed as the number 0 and sent in the header as "0";
                // string.Format in GetSign renders both the same way, so the two agree.
                dic.Add("ppt_animation", 0);

                GetSign(dic, timestamp);

                var http = new HttpUtilize();
                NameValueCollection header = new NameValueCollection();
                header.Add("partner_id", App.partner_id);
                header.Add("room_id", App.roomId);
                header.Add("ppt_animation", "0");
                header.Add("timestamp", timestamp.ToString());
                header.Add("sign", App.sign);
                var url = App.BJY_HOST + App.URL_UPLOADDOC;
                string path = App.tutorA4TmpPath;
                // The compressed file is preferred whenever it exists on disk.
                if (File.Exists(App.tutorA4UploadPath))
                {
                    path = App.tutorA4UploadPath;
                }
                // The response is read as dynamic JSON; code 0 is only logged, other codes pass
                // silently, and exceptions from the upload or parsing fall to the outer catch.
                dynamic rep = JsonConvert.DeserializeObject(http.EvnetecUploadFileImg(url, path, 0, null, header, Encoding.UTF8));
                if (rep.code == 0)
                {
                    this.logger.Error("上传课件到百家云成功" + path);
                }
            }
            catch (Exception error)
            {
                this.logger.Error("上传课件到百家云错误" + error.Message, error);
            }
        }

        /// <summary>
        /// sign生成
        /// </summary>
        /// <param name="myDictionary"></param>
        /// <param name="timestamp"></param>
        private void GetSign(Dictionary<String, Object> myDictionary, long timestamp)
        {
            // 字典升序
            var dic = (from objDic in myDictionary orderby objDic.Key ascending select objDic).ToDictionary(o => o.Key, p => p.Value);
            // The entries are sorted by key in ascending order before joining, so the signature
            // does not depend on the order in which callers added them.
            string key = App.partner_key;
            string stringA = "";
            foreach (KeyValuePair<String, Object> kvp in dic)
            {
                // Each pair is rendered as key=value&, so {timestamp:5, partner_id:"p",
                // room_id:"r"} becomes "partner_id=p&room_id=r&timestamp=5&".
                stringA = stringA + string.Format("{0}={1}&", kvp.Key, kvp.Value);
            }
            // The partner key closes the string, e.g. "...&timestamp=5&partner_key=k"; the key
            // itself is never sent, only the hash.
            stringA = stringA + "partner_key=" + key;
            MD5CryptoServiceProvider provider = new MD5CryptoServiceProvider();
            MainWindow.GetMD5(stringA);
            // The MD5 of the UTF-8 bytes is written as two lowercase hex digits per byte, giving a
            // 32-character signature stored in the static App.sign.
            App.sign = new string((from x in provider.ComputeHash(Encoding.UTF8.GetBytes(stringA)) select x.ToString("x2")).SelectMany<string, char>(delegate(string x) {
                return x.ToArray();
            }).ToArray());
        }

        /// <summary>
        /// Returns the MD5 of the string's UTF-8 bytes as 32 lowercase hex characters; text starts
        /// as null, but concatenating a string onto null yields that string.
        /// </summary>
        public static string GetMD5(string myString)
        {
            MD5CryptoServiceProvider md5CryptoServiceProvider = new MD5CryptoServiceProvider();
            byte[] bytes = Encoding.UTF8.GetBytes(myString);
            byte[] array = md5CryptoServiceProvider.ComputeHash(bytes);
            string text = null;
            for (int i = 0; i < array.Length; i++)
            {
                text += array[i].ToString("x2");
            }

            return text;
        }
        //获取时间戳  
        public static long GetTimeStamp()
        {
            // Seconds since the Unix epoch in UTC; Convert.ToInt64 rounds to the nearest whole
            // number with ties to even instead of truncating, so 10.6 s becomes 11.
            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds);
        }
        /// <summary>
        /// 老师创建问题通知webSocket
        /// </summary>
        public static void TeacherCreatQuestion()
        {
            // Sends a fixed JSON message with type tutor and state teacher over the launcher
            // window's websocket; the heartbeat calls it when a new question id arrives.
            string createQuestion = "{\"type\":\"tutor\",\"state\":\"teacher\"}";
            LauncherWindow.MainWindow.SendWsMessage(createQuestion);
        }
        /// <summary>
        /// Runs until the static OtoIsHeart flag turns false. It wakes every second and posts a
        /// heartbeat once ten seconds have passed since otoCurrentDateTime, so clearing the flag
        /// ends the loop within about a second.
        /// </summary>
        private static void OtoSendHeartBeat()
        {
            try
            {
                while (OtoIsHeart)
                {
                    if ((DateTime.Now - otoCurrentDateTime).TotalSeconds >= 10.0)
                    {
                        try
                        {
                            HttpUtilize httpUtilize = new HttpUtilize();

                            NameValueCollection header = new NameValueCollection();
                            // The env header is added for any non-empty App.IS_GREEN value.
                            if (!string.IsNullOrEmpty(App.IS_GREEN))
                            {
                                header.Add("env", "green");
                            }
                            string reqUrl = App.BASE_URL + App.cityPath + App.URL_TUTORHRART;

                            // The city session cookie is cached in App.CITY_TOKEN_SESSIONID4CITY;
                            // when it is empty, it is fetched, prefixed with _sessionid4city_= and
                            // stored, so later heartbeats and ResOpenAssist reuse it.
                            if (!string.IsNullOrEmpty(App.CITY_TOKEN_SESSIONID4CITY))
                            {
                                header.Add(App.cookieKey, App.CITY_TOKEN_SESSIONID4CITY);
                            }
                            else
                            {
                                IxvoRix.Helper.HttpHelper httpHelper = new IxvoRix.Helper.HttpHelper(App.BASE_URL);
                                App.CITY_TOKEN_SESSIONID4CITY = "_sessionid4city_=" + httpHelper.CityToken(null);
                                header.Add(App.cookieKey, App.CITY_TOKEN_SESSIONID4CITY);
                            }
                            string resp = httpUtilize.Post_HttpWeb_0(reqUrl, header);
                            var data = JsonHelper.ToObject<HeartBeatEntity>(resp);
                            // A null parse result skips all handling; code 1 is success and any
                            // other code is only logged.
                            if (data != null)
                            {
                                if (data.code == 1)
                                {
                                    // A missing teacherOnlineStatus makes ResOpenAssist start the
                                    // session again.
                                    if (data.data.teacherOnlineStatus == null)
                                    {
                                        //重启助手
                                        ResOpenAssist();
                                    }
                                    else
                                    {
                                        // The question changes only when none is held yet or the
                                        // server reports a different non-null id. If A is held and
                                        // B is reported, it switches to B; if A is held and null
                                        // is reported, it keeps A. When nothing is held, the
                                        // reported value is copied even if null.
                                        if (App.questionId == null || (data.data.teacherOnlineStatus.questionId != null && App.questionId != data.data.teacherOnlineStatus.questionId))
                                        {
                                            App.questionId = data.data.teacherOnlineStatus.questionId;
                                            App.userName = data.data.teacherOnlineStatus.userName;
                                            // A new non-null question notifies the websocket and
                                            // gets a fresh whiteboard folder named by the current
                                            // time as 14 digits (yyyyMMddHHmmss) with a trailing
                                            // backslash.
                                            if (App.questionId != null)
                                            {
                                                TeacherCreatQuestion();
                                                App.WHITEBOARD_SAVE_TIMER = DateTime.Now.ToString("yyyyMMddHHmmss");
                                                App.WHITEBOARD_SAVE_PATH = App.WHITEBOARD_BASE_SAVE_PATH + App.WHITEBOARD_SAVE_TIMER + @"\";
                                                if (!System.IO.Directory.Exists(App.WHITEBOARD_SAVE_PATH))
                                                {
                                                    System.IO.Directory.CreateDirectory(App.WHITEBOARD_SAVE_PATH);
                                                }
                                            }
                                        }
                                    }
                                    MainWindow.staticLogger.Info("辅助心跳正常App.onlineRecordId:" + App.onlineRecordId + "App.questionId:" + App.questionId);
                                }
                                else
                                {
                                    MainWindow.staticLogger.Error("code=0:开启辅导失败OtoSendHeartBeat" + data.msg);
                                }
                            }
                        }
                        catch (System.Net.WebException ex)
                        {
                            // Web errors go to the shared logging helper and other exceptions are
                            // logged below; neither ends the loop.
                            jaltatro.HelpWindows.HttpUtilize.WebExceptionLogger(staticLogger, ex, "catch开启辅导失败OtoSendHeartBeat");
                        }
                        catch (Exception error)
                        {
                            MainWindow.staticLogger.Error("catch开启辅导失败OtoSendHeartBeat" + error.Message, error);

                        }



                        // The timer resets after every attempt, successful or not, so a failing
                        // server is retried every ten seconds rather than every second.
                        otoCurrentDateTime = DateTime.Now;
                    }
                    System.Threading.Thread.Sleep(1000);
                }
            }
            catch (Exception error)
            {
                // Only an exception escaping the inner handlers reaches here, and it ends the
                // loop.
                MainWindow.staticLogger.Error("catchSendHeartBeat:" + error.Message);
            }
        }
        /// <summary>
        /// Asks the app server to start the tutoring session again for App.liveInfoId, adding
        /// onlineRecordId when one is known. It reuses or fetches the cached city cookie as the
        /// heartbeat does and logs every outcome instead of throwing.
        /// </summary>
        private static void ResOpenAssist()
        {
            try
            {
                HttpUtilize httpUtilize = new HttpUtilize();
                NameValueCollection header = new NameValueCollection();
                if (!string.IsNullOrEmpty(App.IS_GREEN))
                {
                    header.Add("env", "green");
                }
                String reqUrl = App.BASE_URL + App.cityPath + App.URL_STARTTUTOR;

                if (!string.IsNullOrEmpty(App.CITY_TOKEN_SESSIONID4CITY))
                {
                    header.Add(App.cookieKey, App.CITY_TOKEN_SESSIONID4CITY);
                }
                else
                {
                    IxvoRix.Helper.HttpHelper httpHelper = new IxvoRix.Helper.HttpHelper(App.BASE_URL);
                    App.CITY_TOKEN_SESSIONID4CITY = "_sessionid4city_=" + httpHelper.CityToken(null);
                    header.Add(App.cookieKey, App.CITY_TOKEN_SESSIONID4CITY);
                }
                String httpParams = "liveInfoId=" + App.liveInfoId;
                if (!string.IsNullOrEmpty(App.onlineRecordId))
                {
                    httpParams = "liveInfoId=" + App.liveInfoId + "&onlineRecordId=" + App.onlineRecordId;
                }
                dynamic res = JsonConvert.DeserializeObject(httpUtilize.Post_WebClient(reqUrl, httpParams, header));
                // code 1 means success, as in the heartbeat reply.
                if (res.code == 1)
                {
                    MainWindow.staticLogger.Info("重连开启辅导成功" + res.msg);
                }
                else
                {
                    MainWindow.staticLogger.Error("重新开启辅导失败" + res.msg);
                }
            }
            catch (Exception ex)
            {
                MainWindow.staticLogger.Error("重新开启辅导失败" + ex.Message, ex);
            }
        }
        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="hwnd">要发送到的进程的句柄</param>
        /// <param name="strMsg">发送的内容</param>
        public static void SendMessage(nint hwnd, string strMsg)
        {
            // A null message or a zero handle makes the call a no-op.
            if (strMsg == null)
            {
                return;
            }
            if (hwnd != IntPtr.Zero)
            {
                //初始化
                CopyDataStruct cds;
                //dwData一般未用
                cds.dwData = IntPtr.Zero;
                //数据块内容
                cds.lpData = strMsg;
                //长度
                cds.cbData = System.Text.Encoding.Default.GetBytes(strMsg).Length + 1;
                // cbData, set above, counts the bytes in the system default ANSI encoding plus one
                // for the terminating null, matching the LPStr marshalling of lpData; "abc" gives
                // 4. wParam is the sender-window argument of WM_COPYDATA and is passed as 0.
                int wParam = 0;
                //开始发送
                SendMessage(hwnd, WM_COPYDATA, wParam, ref cds);
            }
        }
    }
}
