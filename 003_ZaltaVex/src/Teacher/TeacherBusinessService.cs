using log4net;
using System;
using System.Threading.Tasks;
using ZaltaVex.Const;
using ZaltaVex.ParamEntity;
using jaltatro.HelpWindows;
using Newtonsoft.Json;
using System.Collections.Specialized;

namespace ZaltaVex.Teacher
{
    public class TeacherBusinessService : BaseBusinessService
    {
        private ILog logger = LogManager.GetLogger("TeacherBusinessService");

        public TeacherBusinessService(BusinessPlatform platform, string baseUrl) : base(platform, baseUrl)
        {
        }
        /// <summary>
        /// 上课开始/下课
        /// </summary>
        /// <param name="param"></param>
        public void ChangeClassState(ChangeClassStateParams param)
        {
            Task.Run(() =>
            {
                try
                {
                    HttpUtilize httpUtil = new HttpUtilize();
                    NameValueCollection headerColl = new NameValueCollection();

                    string url = baseUrl + UrlConst.URL_START_CLASS_STATE;
                    if (param.state == "end")
                        url = baseUrl + UrlConst.URL_END_CLASS_STATE;
                    headerColl.Add(param.cookieKey, param.cookieVal);
                    string paramStr = GetParamString4ChangeClassState(param);
                    logger.Info("ChangeClassState start: url=" + url + ", param=" + paramStr);

                    string respStr = httpUtil.Post_WebClient(url, paramStr, headerColl, null);
                    logger.Info("ChangeClassState respStr:" + respStr);

                    dynamic resp = JsonConvert.DeserializeObject(respStr);
                    if (resp.success == true || resp.code == 1)
                    {
                        logger.Info("ChangeClassState Success");
                    }
                    else
                    {
                        logger.Info("ChangeClassState Failed");
                    }
                }
                catch (Exception ex)
                {
                    logger.Error("ChangeClassState Error:" + ex.Message, ex);
                }
            });
        }

        private string GetParamString4ChangeClassState(ChangeClassStateParams param)
        {
            switch (platform)
            {
                case BusinessPlatform.XSJY:
                    return "room_id=" + param.roomId + "&op=" + param.state + "&op_time=1&qid=1&timestamp=1&sign=1&room_type=10";
                case BusinessPlatform.XTYK:
                    return "room_id=" + param.roomId + "&op=" + param.state + "&op_time=1&qid=1&timestamp=1&sign=1";
                case BusinessPlatform.YJZS:
                    return "activityDetailCode=" + param.activityDetailCode + "&activityCode=" + param.activityCode;
            }
            return "";
        }

        /// <summary>
        /// 生成截图记录
        /// </summary>
        /// <param name="param"></param>
        public async Task<string> CreateScreenShotRecord(CreateScreenShotRecordParams param)
        {
            return await Task.Run(() =>
            {
                try
                {
                    HttpUtilize httpUtil = new HttpUtilize();
                    NameValueCollection headerColl = new NameValueCollection();
                    string url = baseUrl + UrlConst.URL_SCREENSHOT_SAVE;
                    headerColl.Add(param.cookieKey, param.cookieVal);
                    string paramStr = GetParamString4CreateScreenShotRecord(param);
                    logger.Info("CreateScreenShotRecord start: url=" + url + ", param=" + paramStr);

                    string respStr = httpUtil.Post_WebClient(url, paramStr, headerColl, null);
                    dynamic resp = JsonConvert.DeserializeObject(respStr);
                    logger.Info("CreateScreenShotRecord Resp:" + respStr);

                    if (resp.success == true)
                    {
                        string screenShotId = resp.data.screenshotId;
                        if (screenShotId != null)
                        {
                            return screenShotId;
                        }
                        else
                        {
                            string screenshotBatch = resp.data.screenshotBatch;
                            return screenshotBatch;
                        }
                    }
                    logger.Error("CreateScreenShotRecord失败");
                }
                catch (Exception ex)
                {
                    logger.Error("CreateScreenShotRecord失败" + ex.Message, ex);
                }
                return null;
            });
        }

        private string GetParamString4CreateScreenShotRecord(CreateScreenShotRecordParams param)
        {
            switch (platform)
            {
                case BusinessPlatform.XSJY:
                    return "liveCourseCode=" + param.liveCourseCode;
                case BusinessPlatform.XTYK:
                    return "liveCourseCode=" + param.liveCourseCode;
                case BusinessPlatform.YJZS:
                    return "";
            }
            return "";
        }
    }
}
