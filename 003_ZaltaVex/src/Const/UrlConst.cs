/*
 * Holds the relative request paths for login, class start, class end, screenshot records, play
 * logs and image upload, with one private set of paths for each of three platforms. InitUrlConst
 * copies one platform's set into the six public static fields. These fields are mutable state
 * shared across the whole process, so InitUrlConst has to run before any of them is read. Until it
 * runs, and for platforms with no case, the fields keep their initial values.
 */
namespace ZaltaVex.Const {
    /// <summary>
    /// url常量类
    /// </summary>
    public class UrlConst {
        #region 机构ID列表

        /// <summary>
        /// The private sets are grouped by suffix: InitUrlConst uses the DRAMERO paths for XSJY,
        /// the GALNEVEL paths for XTYK and the ZENDALIA paths for YJZS, and nothing else reads
        /// them.
        /// </summary>
        private const string URL_LOGIN_DRAMERO = "/public/login";

        private const string URL_START_CLASS_STATE_DRAMERO = "/live/public/callback/saveLiveCourseOperate";

        /// <summary>
        /// Class start and class end share one path in this set, as they also do in the GALNEVEL
        /// set.
        /// </summary>
        private const string URL_END_CLASS_STATE_DRAMERO = "/live/public/callback/saveLiveCourseOperate";

        private const string URL_SCREENSHOT_SAVE_DRAMERO = "/live/screenshot/save";

        private const string URL_COURE_PLAY_LOG_DRAMERO = "/live/public/operate/saveLiveCoursePlayLog";

        private const string URL_SCREENSHOT_UPLOAD_DRAMERO = "/dataDepot/chunkedDiskUpload.shtml";

        private const string URL_LOGIN_GALNEVEL = "/public/login";

        private const string URL_START_CLASS_STATE_GALNEVEL = "/live/public/callback/saveLiveCourseOperate";

        private const string URL_END_CLASS_STATE_GALNEVEL = "/live/public/callback/saveLiveCourseOperate";

        private const string URL_SCREENSHOT_SAVE_GALNEVEL = "/live/class/record/teacher/screenshot";

        private const string URL_COURE_PLAY_LOG_GALNEVEL = "/live/public/operate/saveLiveCoursePlayLog";

        private const string URL_SCREENSHOT_UPLOAD_GALNEVEL = "/mvc/upload/";

        /// <summary>
        /// The ZENDALIA set differs most, because its paths sit under /manage and class start and
        /// class end go to separate endpoints.
        /// </summary>
        private const string URL_LOGIN_ZENDALIA = "/manage/public/login";

        private const string URL_START_CLASS_STATE_ZENDALIA = "/manage/activityLive/begin";

        private const string URL_END_CLASS_STATE_ZENDALIA = "/manage/activityLive/break";

        private const string URL_SCREENSHOT_SAVE_ZENDALIA = "";

        private const string URL_COURE_PLAY_LOG_ZENDALIA = "/manage/activityLive/saveLiveCoursePlayLog";

        private const string URL_SCREENSHOT_UPLOAD_ZENDALIA = "/mvc/upload/";

        #endregion 机构ID列表

        #region

        /// <summary>
        /// 登录
        /// </summary>
        public static string URL_LOGIN = "/public/login";

        /// <summary>
        /// 开始上课
        /// </summary>
        public static string URL_START_CLASS_STATE = "/live/public/callback/saveLiveCourseOperate";

        /// <summary>
        /// 下课
        /// </summary>
        public static string URL_END_CLASS_STATE = "/live/public/callback/saveLiveCourseOperate";

        /// <summary>
        /// 创建截图记录
        /// </summary>
        public static string URL_SCREENSHOT_SAVE = "/live/class/record/teacher/screenshot";

        /// <summary>
        /// 保存操作播放日志
        /// </summary>
        public static string URL_COURE_PLAY_LOG = "/live/public/operate/saveLiveCoursePlayLog";

        /// <summary>
        /// 图片上传
        /// </summary>
        public static string URL_SCREENSHOT_UPLOAD = "/mvc/upload/";

        #endregion /

        /// <summary>
        /// Overwrites all six public paths with the chosen platform's set, and a later call
        /// replaces them again. For example, InitUrlConst(BusinessPlatform.YJZS) sets URL_LOGIN to
        /// "/manage/public/login" and URL_END_CLASS_STATE to "/manage/activityLive/break".
        /// </summary>
        public static void InitUrlConst(BusinessPlatform platform) {
            switch (platform) {
                case BusinessPlatform.XSJY:
                    URL_LOGIN = URL_LOGIN_DRAMERO;
                    URL_START_CLASS_STATE = URL_START_CLASS_STATE_DRAMERO;
                    URL_END_CLASS_STATE = URL_END_CLASS_STATE_DRAMERO;
                    URL_SCREENSHOT_SAVE = URL_SCREENSHOT_SAVE_DRAMERO;
                    URL_COURE_PLAY_LOG = URL_COURE_PLAY_LOG_DRAMERO;
                    URL_SCREENSHOT_UPLOAD = URL_SCREENSHOT_UPLOAD_DRAMERO;
                    break;

                case BusinessPlatform.XTYK:
                    URL_LOGIN = URL_LOGIN_GALNEVEL;
                    URL_START_CLASS_STATE = URL_START_CLASS_STATE_GALNEVEL;
                    URL_END_CLASS_STATE = URL_END_CLASS_STATE_GALNEVEL;
                    URL_SCREENSHOT_SAVE = URL_SCREENSHOT_SAVE_GALNEVEL;
                    URL_COURE_PLAY_LOG = URL_COURE_PLAY_LOG_GALNEVEL;
                    URL_SCREENSHOT_UPLOAD = URL_SCREENSHOT_UPLOAD_GALNEVEL;
                    break;

                case BusinessPlatform.YJZS:
                    URL_LOGIN = URL_LOGIN_ZENDALIA;
                    URL_START_CLASS_STATE = URL_START_CLASS_STATE_ZENDALIA;
                    URL_END_CLASS_STATE = URL_END_CLASS_STATE_ZENDALIA;
                    URL_SCREENSHOT_SAVE = URL_SCREENSHOT_SAVE_ZENDALIA;
                    URL_COURE_PLAY_LOG = URL_COURE_PLAY_LOG_ZENDALIA;
                    URL_SCREENSHOT_UPLOAD = URL_SCREENSHOT_UPLOAD_ZENDALIA;
                    break;

                // EVTEMEX, OBBENIA and any undefined enum value change nothing. The fields then
                // keep either their initial values, which equal the GALNEVEL set, or the values
                // from an earlier call.
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// 业务平台枚举
    /// </summary>
    public enum BusinessPlatform {
        /// <summary>
        /// The declared order fixes the numeric values 0 to 4 (XSJY is 0), so reordering the
        /// members changes the number behind each name.
        /// </summary>
        XSJY,

        XTYK,

        YJZS,

        EVTEMEX,

        OBBENIA,
    }
}
