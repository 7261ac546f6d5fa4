/*
 * Sends the teacher client's classroom actions to the web backend as form-encoded HTTP POSTs and
 * reads back JSON replies. Each public method builds a URL from the base address and attaches a
 * session cookie. It turns its parameters into a query-style body through a matching private
 * builder, posts it with a fresh HttpUtilize and logs what came back. In city mode, the
 * screenshot, answer-status and online-status calls switch to city paths and send Sessionid4City
 * as their cookie, so callers must assign that property first if those requests need a session. No
 * method lets an exception reach the caller: failures are logged and end as null, an unchanged
 * return or nothing at all.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Specialized;
using jaltatro.HelpWindows;
using Newtonsoft.Json;
using System.Text;
using ZaltaVex.ParamEntity;
using Newtonsoft.Json.Linq;
using log4net;
using jaltatro.Entity.Room;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using BridaLix.Helper;

namespace BridaLix.Services
{
    /// <summary>
    /// Holds only the endpoint settings given at construction plus Sessionid4City. Each request
    /// creates its own HttpUtilize, so calls share no connection state and may run concurrently.
    /// </summary>
    public class TeacherBusinessServices
    {
        /// <summary>
        /// Prefix for the login, token, play-log and class-state URLs, and for the non-city
        /// variants of the other calls.
        /// </summary>
        private string baseUrl;
        /// <summary>
        /// When true, screenshot, answer-status and online-status requests use city paths and the
        /// Sessionid4City cookie instead of the caller's cookie.
        /// </summary>
        private bool isCity;
        private string cityPath;
        /// <summary>
        /// Sent under App.cookieKey in city mode; when null or empty those requests go out with no
        /// cookie at all.
        /// </summary>
        public string Sessionid4City { get; set; }
        private ILog logger = log4net.LogManager.GetLogger("TeacherBusinessServices");

        public TeacherBusinessServices(string baseUrl, bool isCity, string cityPath)
        {
            this.baseUrl = baseUrl;
            this.isCity = isCity;
            this.cityPath = cityPath;
        }

        /// <summary>
        /// 修改上下课状态
        /// </summary>
        public void ChangeClassState(ChangeClassStateParams param)
        {
            // Runs on the thread pool and the method returns at once, so the caller never learns
            // the outcome; success or failure shows up only in the log.
            Task.Run(() =>
            {
                try
                {
                    HttpUtilize _httpUtilize = new HttpUtilize();
                    NameValueCollection cookieHeader = new NameValueCollection();
                    string url = this.baseUrl + "/live/public/callback/saveLiveCourseOperate";

                    if (param.state == "end")
                    {
                        url = this.baseUrl + "/live/public/callback/saveLiveCourseOperate";
                    }
                    cookieHeader.Add(param.cookieKey, param.cookieVal);
                    var paramStr = GetParamString4ChangeClassState(param);
                    logger.Info("ChangeClassState start: url=" + url+", param="+paramStr);
                    var respStr = _httpUtilize.Post_WebClient(url, paramStr, cookieHeader);
                    logger.Info("ChangeClassState respStr:" + respStr);
                    // Any exception, including a response that isn't valid JSON, is caught below
                    // and only logged.
                    dynamic obj = JsonConvert.DeserializeObject(respStr);

                    // Counts as success when either the success flag is true or code equals 1; a
                    // reply with success false but code 1 is still logged as success.
                    if (obj.success == true || obj.code == 1)
                    {
                        logger.Info("ChangeClassState " + param.state + " Success");
                    }
                    else
                    {
                        logger.Info("ChangeClassState " + param.state + " Failed");
                    }
                }
                catch (Exception ex)
                {
                    logger.Error("ChangeClassState " + param.state + " Error:" + ex.Message, ex);
                }
            });
        }

        private string GetParamString4ChangeClassState(ChangeClassStateParams param)
        {
            // Only roomId and state vary; the other fields are fixed literals sent unchanged.
            // Values are concatenated without URL encoding, so a value containing & or = would
            // split into extra fields.
            return ("room_id=" + param.roomId + "&op=" + param.state + "&op_time=1&qid=1&timestamp=1&sign=1&room_type=10");
        }

        public async Task<string> CreateScreenShotRecord(CreateScreenShotRecordParams param)
        {
            // The whole request runs on the thread pool; awaiting it yields a record identifier or
            // null and never throws.
            return await Task.Run<string>(() =>
            {
                string ssId = null;
                try
                {
                    HttpUtilize _httpUtilize = new HttpUtilize();
                    var cookieHeader = new NameValueCollection();
                    string url=null;
                    if (isCity)
                    {
                        if (!string.IsNullOrEmpty(Sessionid4City))
                        {
                            cookieHeader.Add(App.cookieKey, Sessionid4City);
                        }
                        url = baseUrl+ App.BizParams.cityPath + "/live4city/screenshot/save";
                    }
                    else
                    {
                        url = baseUrl + "/live/screenshot/save";
                        cookieHeader.Add(param.cookieKey, param.cookieVal);
                    }

                    var paramStr = GetParamString4CreateScreenShotRecord(param);
                    logger.Info("CreateScreenShotRecord start: url=" + url + ", param=" + paramStr);
                    var respStr = _httpUtilize.Post_WebClient(url, paramStr, cookieHeader);
                    dynamic obj = JsonConvert.DeserializeObject(respStr);
                    logger.Info("CreateScreenShotRecord Resp:" + respStr);
                    if (obj.success == true)
                    {
                        // Prefers data.screenshotId; when the reply lacks it, data.screenshotBatch
                        // is returned instead, which may itself be null.
                        ssId = obj.data.screenshotId;
                        if (ssId != null)
                        {
                            return ssId;
                        }

                        string ssBatch = obj.data.screenshotBatch;
                        return ssBatch;
                    }
                    else
                    {
                        logger.Error("CreateScreenShotRecord失败");
                    }
                }
                catch (Exception ex)
                {
                    logger.Error("CreateScreenShotRecord失败" + ex.Message, ex);
                }
                // Reached after a false success flag or any exception, so callers must treat null
                // as failure.
                return null;
            });
        }




        private string GetParamString4CreateScreenShotRecord(CreateScreenShotRecordParams param)
        {
            return ("liveCourseCode=" + param.liveCourseCode);
        }

        /// <summary>
        /// 登录
        /// </summary>
        public async System.Threading.Tasks.Task<string> Login(LoginParams param)
        {
            // No cookie is sent; the signed form built by GetParamString4Login proves the account
            // instead of a password.
            return await System.Threading.Tasks.Task.Run<string>(() =>
            {
                try
                {
                    var _httpUtilize = new HttpUtilize();
                    var paramStr = GetParamString4Login(param);
                    var url = this.baseUrl+"/public/login";
                    var respStr = _httpUtilize.PostLogin_WebClient(url, paramStr, null);
                    // A non-null reply from PostLogin_WebClient is taken as the session value and
                    // wrapped as a "_sessionid4web_=" cookie string; null, or any exception,
                    // yields null.
                    if(respStr != null)
                    {
                        var cookieVal = "_sessionid4web_=" + respStr;
                        logger.Info("免密登录成功");
                        return cookieVal;
                    }
                    else
                    {
                        logger.Error("免密登录失败");
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    logger.Error("免密登录错误:" + ex.Message, ex);
                    return null;
                }
            });
        }

        private string GetParamString4Login(LoginParams param)
        {
            // Subtracting the UTC epoch from UTC now gives the milliseconds elapsed since the Unix
            // epoch regardless of the machine's time-zone offset or daylight saving.
            var startTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            var time = Convert.ToInt64((DateTime.UtcNow - startTime).TotalMilliseconds);
            // Signature input is account, token key and timestamp joined with no separator; for
            // example account t1, key k and time 12345 give the string "t1k12345". The same time
            // value is sent in the form so the server can rebuild the hash.
            var md5Str = param.loginAccount + param.tokenKey + time;

            MD5 _md5 = new MD5CryptoServiceProvider();
            var hash = _md5.ComputeHash(Encoding.UTF8.GetBytes(md5Str));
            // Each of the 16 hash bytes becomes two uppercase hex digits, giving 32 characters
            // that are lowered before sending.
            var sbuilder = new string(hash.SelectMany(x => x.ToString("X2")).ToArray());

            var result = string.Format(@"loginAccount={0}&token={1}&timestamp={2}", param.loginAccount, sbuilder.ToLower(), time);

            // areaCode is appended only when supplied; an empty string is treated like null and
            // left out.
            if(!string.IsNullOrEmpty(param.areaCode))
            {
                result += "&areaCode=" + param.areaCode;
            }
            return result;
        }

        /// <summary>
        /// 保存课程播放状态日志
        /// </summary>
        public async Task<string> SaveLiveCoursePlayLog(SavePlayLogParams param)
        {
            // Returns the raw response text without parsing, so the caller decides whether it
            // means success; null means an exception was logged.
            var result = await Task.Run<string>(() =>
            {
                try
                {
                    HttpUtilize _httpUtilize = new HttpUtilize();
                    var cookieHeader = new NameValueCollection();
                    string url = this.baseUrl + "/live/public/operate/saveLiveCoursePlayLog";
                    cookieHeader.Add(param.cookieKey, param.cookieVal);
                    var paramStr = GetParamString4SaveLiveCoursePlayLog(param);
                    logger.Info("SaveLiveCoursePlayLog start: url=" + url + ", param=" + paramStr);
                    var respStr = _httpUtilize.Post_WebClient(url, paramStr, cookieHeader);
                    logger.Info("SaveLiveCoursePlayLog Resp:" + respStr);
                    return respStr;
                }
                catch (Exception ex)
                {
                    logger.Error("SaveLiveCoursePlayLog Error:" + ex.Message, ex);
                    return null;
                }
            });
            return result;
        }

        private string GetParamString4SaveLiveCoursePlayLog(SavePlayLogParams param)
        {
            // playType is a fixed literal; the course code, operation type and user code come
            // straight from param without encoding.
            return string.Format("liveCourseCode={0}&playType=10&operateType={1}&userCode={2}", 
                param.liveCourseCode,
                param.operateType,
                param.userCode);
        }

        /// <summary>
        /// Unlike the other calls this runs synchronously on the caller's thread, blocking it for
        /// the whole HTTP round trip, and reports its outcome only through the log.
        /// </summary>
        public void ChangeAnswerStatus(string status, LorvoTix.AppParams appParams)
        {
            try
            {
                var _httpUtilize = new HttpUtilize();
                var cookieHeader = new NameValueCollection();
                string url;
                if (isCity)
                {
                    if (!string.IsNullOrEmpty(Sessionid4City))
                    {
                        cookieHeader.Add(App.cookieKey, Sessionid4City);
                    }
                    url = baseUrl + App.BizParams.cityPath + "/live4city/course/doubt/changeDoubtStatus";
                }
                else
                {
                    url = this.baseUrl + "/live/course/doubt/changeDoubtStatus";
                    // Non-city mode always uses appParams.CookieVal under App.cookieKey, not a
                    // cookie from a parameter object.
                    cookieHeader.Add(App.cookieKey, appParams.CookieVal);
                    
                }
                
                // status is passed through unchanged; no check limits it to particular values.
                var paramStr = @"liveCourseCode=" + appParams.LiveCourseCode + @"&doubtStatus=" + status;
                var respStr = _httpUtilize.Post_WebClient(url, paramStr, cookieHeader);
                dynamic obj = JsonConvert.DeserializeObject(respStr);
                if (obj != null)
                {
                    // When the reply carries a success field, it is overwritten by whether code
                    // equals 1, so code decides; for example success true with code 0 is logged as
                    // a failure.
                    if (obj.success != null)
                    {
                        if (obj.code == 1)
                        {
                            obj.success = true;
                        }
                        else
                        {
                            obj.success = false;
                        }

                    }
                    if (obj.success == false)
                    {
                        logger.Error("修改答疑状态失败 data.success == false");
                    }
                }
                else
                {
                    logger.Error("修改答疑状态失败 data=null");
                }
            }
            catch (System.Net.WebException ex1)
            {
                // Web-level failures go to the shared helper for logging; every other exception is
                // logged directly below.
                jaltatro.Help.HttpHelper.HttpHelper.LogWebException(logger, ex1, "修改答疑状态失败Web Error");
            }
            catch (Exception ex)
            {
                logger.Error("修改答疑状态失败Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 保存用户在线状态
        /// </summary>
        /// <param name="isOnline">是否在线</param>
        /// <param name="user">用户信息</param>
        /// <param name="appParams">课程参数</param>
        public void SaveUserOnlineStatus(bool isOnline, OnlineUserEntity user, LorvoTix.AppParams appParams)
        {
            // Fire-and-forget like ChangeClassState: the method returns immediately and errors
            // stay inside the task.
            Task.Run(() =>
            {
                try
                {
                    HttpUtilize _httpUtilize = new HttpUtilize();
                    var cookieHeader = new NameValueCollection();
                    var url = "";
                    if (isCity)
                    {
                        // In city mode the host is App.BizParams.cityHost plus a sub-center path
                        // derived from the platform code inside the user's code, so each user's
                        // status goes to that user's own sub-center rather than to baseUrl.
                        var subCenterPath= SubCenterHelper.GetSubCenterPathByPlatformCode(SubCenterHelper.GetPlatformCodeFromUserCode(user.userCode));
                        url = App.BizParams.cityHost+subCenterPath + "/live/public/saveLiveCoursePlayingUser";
                        if (!string.IsNullOrEmpty(Sessionid4City))
                        {
                            cookieHeader.Add(App.cookieKey, Sessionid4City);
                        }
                    }
                    else
                    {
                        url = this.baseUrl + "/live/public/saveLiveCoursePlayingUser";
                        cookieHeader.Add(App.cookieKey, appParams.CookieVal);
                    }
                    // The server receives 1 for online and 0 for offline.
                    var onlineStatus = isOnline ? 1 : 0;
                    
                    
                    var paramStr = string.Format(@"liveCourseCode={0}&userCode={1}&onlineStatus={2}&deviceType={3}",
                        appParams.LiveCourseCode, user.userCode, onlineStatus, user.deviceType);
                    logger.Info("SaveUserOnlineStatus start: url=" + url + ", param=" + paramStr);
                    var respStr = _httpUtilize.Post_WebClient(url, paramStr, cookieHeader);
                    logger.Info("SaveUserOnlineStatus respStr:" + respStr);
                    dynamic obj = JsonConvert.DeserializeObject(respStr);

                    // Same success rule as ChangeClassState: success true or code 1 is enough.
                    if (obj.success == true || obj.code==1)
                    {
                        logger.Info("SaveUserOnlineStatus Success");
                    }
                    else
                    {
                        logger.Info("SaveUserOnlineStatus Failed");
                    }
                }
                catch (Exception ex)
                {
                    logger.Error("SaveUserOnlineStatus Error:" + ex.Message, ex);
                }
            });
        }

        /// <summary>
        /// 获取分中心的市级token
        /// 请求/authorization/token并带上创建课程权限的cookie进行获取
        /// 返回:
        /// <pre>
        /// {
        ///  "success":true,
        ///  "data":{
        ///             "token":"...",
        ///             "userCode":"...",
        ///             "userName":"..."
        ///          }
        /// }
        /// </pre>
        /// </summary>
        /// <param name="cookieVal">老师创建课程的cookie</param>
        /// <returns></returns>
        public async Task<string> GetCityToken(string cookieVal)
        {
            // Authenticates with the cookieVal argument, not Sessionid4City. On success it yields
            // the reply's data.token, and otherwise null; a false flag and any exception both end
            // there.
            var result = await Task.Run(() =>
            {
                try
                {
                    HttpUtilize _httpUtilize = new HttpUtilize();
                    var cookieHeader = new NameValueCollection();
                    cookieHeader.Add(App.cookieKey, cookieVal);
                    var url = baseUrl + "/authorization/token";
                    logger.Debug("获取分中心的市级token:参数:" + url);
                    // Uses this class's empty-body POST helper rather than HttpUtilize, since the
                    // request carries no form data.
                    var respStr = Post_HttpWeb_0(url, cookieHeader);
                    logger.Debug("获取分中心的市级token:已返回");
                    dynamic obj = JsonConvert.DeserializeObject(respStr);
                    if (obj.success == true)
                    {
                        return obj.data.token;
                    }
                    else
                    {
                        return null;
                    }
                }
                catch (System.Net.WebException ex1)
                {
                    jaltatro.Help.HttpHelper.HttpHelper.LogWebException(logger, ex1, "获取token 错误");
                    return null;
                }
                catch (Exception ex)
                {
                    logger.Error("获取token 错误ex:" + ex.Message, ex);
                    return null;
                }
            });
            return result;
        }


        /// <summary>
        /// Sends a POST with an empty body and optional headers and returns the whole response body
        /// read as UTF-8. Exceptions from GetResponse, including the WebException raised for error
        /// status codes, are not caught here and propagate to the caller.
        /// </summary>
        public string Post_HttpWeb_0(string url, NameValueCollection headers = null)
        {
            string html = "";

            HttpWebRequest hp = (HttpWebRequest)HttpWebRequest.Create(url);
            // ServicePointManager.ServerCertificateValidationCallback is static, so this
            // assignment governs every later HTTPS request in the process, not only this one.
            System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);

            if (headers != null)
            {
                // Copies each name/value pair into the request headers; GetCityToken passes its
                // cookie this way.
                hp.Headers.Add(headers);
            }

            hp.Method = "POST";
            hp.ContentLength = 0; //上传http body的长度，也就是post内容的长度
            using (System.IO.StreamReader reader = new System.IO.StreamReader(hp.GetResponse().GetResponseStream(), System.Text.Encoding.UTF8))
            {
                html = reader.ReadToEnd();
            }
            return html;
        }

        private static bool CheckValidationResult(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        {
            // Accepts the server certificate only when validation reported no errors at all; any
            // name mismatch or chain problem rejects it.
            return errors == System.Net.Security.SslPolicyErrors.None;
        }

    }
}
