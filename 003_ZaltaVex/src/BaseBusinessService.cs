using ZaltaVex.Const;
using ZaltaVex.ParamEntity;
using log4net;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using jaltatro.HelpWindows;

namespace ZaltaVex
{
    public class BaseBusinessService
    {
        protected string baseUrl;
        protected BusinessPlatform platform;
        private ILog logger = LogManager.GetLogger("BaseBusinessService");
        public BaseBusinessService(BusinessPlatform platform, string baseUrl)
        {
            this.platform = platform;
            this.baseUrl = baseUrl;
            UrlConst.InitUrlConst(platform);
        }

        /// <summary>
        /// 免密登录
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public async Task<string> Login(LoginParams param, BusinessPlatform platform = BusinessPlatform.XTYK)
        {
            return await Task.Run(() =>
            {
                try
                {
                    HttpUtilize httpUtil = new HttpUtilize();
                    string paramStr = GetParamString4Login(param);
                    string url = baseUrl + UrlConst.URL_LOGIN;
                    string respStr = httpUtil.PostLogin_WebClient(url, paramStr, null, null);
                    if (respStr != null)
                    {
                        string cookie = "_sessionid4web_=" + respStr;
                        if (platform == BusinessPlatform.YJZS || this.platform == BusinessPlatform.YJZS)
                        {
                            cookie = "longlifesessionid4managepad=" + respStr;
                        }
                        logger.Info("免密登录成功");
                        return cookie;
                    }
                    logger.Error("免密登录失败");
                }
                catch (Exception ex)
                {
                    logger.Error("免密登录错误:" + ex.Message, ex);
                    return null;
                }
                return null;
            });
        }

        private string GetParamString4Login(LoginParams param)
        {
            string token;
            DateTime startTime = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            var timestamp = (long)(DateTime.UtcNow - startTime).TotalMilliseconds;
            string text = param.loginAccount + param.tokenKey + timestamp;
            token = new string(new MD5CryptoServiceProvider().ComputeHash(Encoding.UTF8.GetBytes(text)).SelectMany(x => x.ToString("X2")).ToArray()).ToLower();
            switch (platform)
            {
                case BusinessPlatform.XSJY:
                    return $"loginAccount={param.loginAccount}&token={token}&timestamp={timestamp}";
                case BusinessPlatform.XTYK:
                    return $"loginAccount={param.loginAccount}&token={token}&timestamp={timestamp}";
                case BusinessPlatform.YJZS:
                    return $"loginAccount={param.loginAccount}&token={token}&timestamp={timestamp}";
            }
            return "";
        }

        /// <summary>
        /// 保存直播课播放日志(上课开始和结束)
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public async Task<string> SaveLiveCoursePlayLog(SavePlayLogParams param)
        {
            return await Task.Run(() =>
            {
                try
                {
                    HttpUtilize httpUtil = new HttpUtilize();
                    NameValueCollection headerColl = new NameValueCollection();
                    string paramStr = "";
                    string url = "";

                    url = baseUrl + UrlConst.URL_COURE_PLAY_LOG;
                    headerColl.Add(param.cookieKey, param.cookieVal);
                    paramStr = GetParamString4SaveLiveCoursePlayLog(param);
                    logger.Info("SaveLiveCoursePlayLog start: url=" + url + ", param=" + paramStr);

                    string respStr = httpUtil.Post_WebClient(url, paramStr, headerColl, null);
                    logger.Info("SaveLiveCoursePlayLog Resp:" + respStr);

                    return respStr;
                }
                catch (Exception ex)
                {
                    logger.Error("SaveLiveCoursePlayLog Error:" + ex.Message, ex);
                    return null;
                }
            });
        }

        private string GetParamString4SaveLiveCoursePlayLog(SavePlayLogParams param)
        {
            switch (platform)
            {
                case BusinessPlatform.XSJY:
                    return $"liveCourseCode={param.liveCourseCode}&playType=10&operateType={param.operateType}&userCode={param.userCode}";
                case BusinessPlatform.XTYK:
                    return $"liveCourseCode={param.liveCourseCode}&playType=10&operateType={param.operateType}&userCode={param.userCode}";
                case BusinessPlatform.YJZS:
                    return $"activityCode={param.activityCode}&activityDetailCode={param.activityDetailCode}&operateType={param.operateType}&{param.cookieVal}";
            }
            return "";
        }
    }
}
