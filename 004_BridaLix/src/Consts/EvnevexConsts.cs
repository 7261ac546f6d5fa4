namespace BridaLix.Consts {
    public class EvnevexConsts {
        #region url
        /// <summary>
        /// 登录
        /// </summary>
        public const string URL_LOGIN = "/public/login";

        /// <summary>
        /// 开始上课状态
        /// </summary>
        public const string URL_START_CLASS_STATE = "/live/public/callback/saveLiveCourseOperate";

        /// <summary>
        /// 结束上课状态
        /// </summary>
        public const string URL_END_CLASS_STATE = "/live/public/callback/saveLiveCourseOperate";

        /// <summary>
        /// 保存截屏
        /// </summary>
        public const string URL_SCREENSHOT_SAVE = "/live/screenshot/save";

        /// <summary>
        /// 保存截屏大城市
        /// </summary>
        public const string URL_SCREENSHOT_SAVE_CITY = "/live4city/screenshot/save";
        /// <summary>
        /// 保存课程播放地址log
        /// </summary>
        public const string URL_COURE_PLAY_LOG = "/live/public/operate/saveLiveCoursePlayLog";

        /// <summary>
        ///上传截图 
        /// </summary>
        public const string URL_SCREENSHOT_UPLOAD = "/dataDepot/chunkedDiskUpload.shtml";

        /// <summary>
        /// 修改答题状态
        /// </summary>
        public const string URL_CHANGE_ANSWER_QUESTION_STATUS = "/live/course/doubt/changeDoubtStatus";

        /// <summary>
        /// 保存课程播放人员状态
        /// </summary>
        public const string URL_SAVE_LIVE_COURSE_PLAYING_USER = "/live/public/saveLiveCoursePlayingUser";

        /// <summary>
        /// 修改答题状态
        /// </summary>
        public const string URL_CHANGE_ANSWER_QUESTION_STATUS_CITY = "/live4city/course/doubt/changeDoubtStatus";

        /// <summary>
        /// 保存城市Token
        /// </summary>
        public const string URL_CITY_TOKEN = "/authorization/token";
        #endregion


        /// <summary>
        /// 自有直播
        /// </summary>
        public const string JALTATRO = "10";

        /// <summary>
        /// 百家云直播
        /// </summary>
        public const string BJY_LIVE = "20";


        #region 问题状态
        /// <summary>
        /// 开始答题    
        /// </summary>
        public const string ANSWER_BEGIN = "10";

        /// <summary>
        /// 关闭答题
        /// </summary>
        public const string ANSWER_END = "20";
        #endregion

        #region 直播类型
        public const string LIVE_TYPE_FAMOUS_CITY = "40";
        #endregion
    }
}
