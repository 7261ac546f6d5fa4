/*
 * Gathers the shared constants of a live-room client: relative HTTP paths for room, message,
 * question, exercise and upload calls, plus result codes, course and media type strings, status
 * numbers, roles, toast and window labels, a download folder and a volume gain. Nothing here runs
 * logic except SAVE_PATH, which is built once during type initialization by appending a fixed
 * subfolder with forward slashes and a trailing slash to LocalApplicationData, so a file name can
 * be added directly and Windows accepts the mixed separators. RESULT_SUCCESS, RESULT_ERROR and
 * RESULT_NOT_LOGIN are 1, 0 and 4, so any other code, such as 2, equals none of them. Download
 * task states run from RES_STATUS 0 to RES_STATUS_DOWN_ERROR 4, video player states run from -1 to
 * 6 with no 3, and CLICK_LIMIT_TIME of 3000 ms is three seconds.
 */
using System;

namespace LorvoTix.Common
{
    /// <summary>
    /// Most members are const, and C# copies a const value into every compiled caller, so editing
    /// one requires rebuilding callers in other assemblies. URL_UPLOAD, URL_LIVE_RES,
    /// URL_CHECKED_INFO, URL_PATH_LOGIN and boost are plain static fields: any code can reassign
    /// them at runtime, and every later reader sees the new value. SAVE_PATH is static readonly,
    /// fixed after initialization.
    /// </summary>
    public class TeacherConst
    {
        /// <summary>
        /// Static rather than const, so this path can be reassigned at runtime, as can URL_LIVE_RES
        /// and URL_CHECKED_INFO below. It sits under "/videoConv", as does URL_CHECKED_INFO, and
        /// URL_LIVE_RES sits under "/resorg", instead of the "/evnevex/live" prefix most endpoints
        /// use.
        /// </summary>
        public static string URL_UPLOAD = "/videoConv/uploadFile/upload/local";
        /// <summary>
        /// 直播间资源上传
        /// </summary>
        public static string URL_LIVE_RES = "/resorg/uploadLiveRes/saveMedia";
        /// <summary>
        /// 分片上传检查文件是否重复
        /// </summary>
        public static string URL_CHECKED_INFO = "/videoConv/uploadFile/chunkedInfoQuery";

        /// <summary>
        /// Also static and reassignable; its "/public" prefix sets it apart from the room and
        /// message endpoints.
        /// </summary>
        public static string URL_PATH_LOGIN = "/public/login";

        /// <summary>
        /// Like every endpoint here, this path starts with '/' and has no host, so it has to be
        /// joined to a base address; a base that also ends in '/' would produce a double slash.
        /// Most room calls share the "/evnevex/live/api/room" prefix.
        /// </summary>
        public const string URL_USER_LIST = "/evnevex/live/api/room/online/user/list";


        /// <summary>
        /// This is the URL_USER_LIST path plus a trailing "/V2" segment. Both constants stay
        /// defined, so each endpoint is reached on its own.
        /// </summary>
        public const string URL_USER_LIST_V2 = "/evnevex/live/api/room/online/user/list/V2";

        /// <summary>
        /// 黑名单
        /// </summary>
        public const string URL_BLACK_USER_LIST = "/evnevex/live/api/room/black/list";

        /// <summary>
        /// 聊天记录
        /// </summary>
        public const string URL_CHAT_HISTORY = "/evnevex/live/api/room/chat/history";

        /// <summary>
        /// Private-chat counterpart of URL_CHAT_HISTORY, differing only by the "private" segment.
        /// </summary>
        public const string URL_PRIVATE_CHAT_HISTORY = "/evnevex/live/api/room/private/chat/history";

        /// <summary>
        /// 点到结束
        /// </summary>
        public const string URL_CALL_EXP = "/evnevex/live/api/room/report/export/checkIn";

        /// <summary>
        /// 保存点到名单
        /// </summary>
        public const string URL_CALL_CHECK = "/evnevex/live/api/room/report/check/checkIn";

        /// <summary>
        /// Push-stream path for a mic connection. PULL_MIC_STREAM further down is its pull-side
        /// counterpart, and PUSH_STREAM is the path without the mic segment.
        /// </summary>
        public const string PUSH_MIC_STREAM = "/evnevex/live/api/room/get/mic/connect/push/stream";

        /// <summary>
        /// 获取全班问答解析文档URL
        /// </summary>
        public const string CLASS_ALL_NAME = "/evnevex/live/api/room/export/turnover";

        /// <summary>
        /// 强制退出房间
        /// </summary>
        public const string URL_FORCE_OFFLINE = "/evnevex/live/api/room/force/offline";

        /// <summary>
        /// 录播
        /// </summary>
        public const string URL_CREATE_RECORD = "/evnevex/live/api/room/create/live/record";

        /// <summary>
        /// 更新拉取流时间
        /// </summary>
        public const string URL_UPDATE_PUSHTIME = "/evnevex/live/api/room/update/push/stream/time";

        /// <summary>
        /// 开始广播
        /// </summary>
        public const string START_BROADCAST = "/evnevex/live/api/room/start/broadcast";

        /// <summary>
        /// 获取个人推流信息
        /// </summary>
        public const string PUSH_STREAM = "/evnevex/live/api/room/get/push/stream";

        /// <summary>
        /// 获取房间信息
        /// </summary>
        public const string ROOM_INFO = "/evnevex/live/api/room/get/id";

        /// <summary>
        /// 结束上课
        /// </summary>
        public const string ROOM_FINISH = "/evnevex/live/api/room/finish";

        /// <summary>
        /// 刷新聊天室token
        /// </summary>
        public const string ROOM_AUTHENTICATION = "/evnevex/live/api/message/chat/room/authentication";

        /// <summary>
        /// 获取拉流地址
        /// </summary>
        public const string PULL_STREAM = "/evnevex/live/api/room/get/pull/stream";

        /// <summary>
        /// 获取拉流地址
        /// </summary>
        public const string PULL_MIC_STREAM = "/evnevex/live/api/room/get/mic/connect/pull/stream";

        /// <summary>
        /// 接口用来关闭台上学生推流
        /// </summary>
        public const string CLOSE_MIC_CONNECT = "/evnevex/live/api/room/close/mic/connect";

        /// <summary>
        /// 获取台上人物列表
        /// </summary>
        public const string MIC_CONNECT_LIST = "/evnevex/live/api/room/mic/connect/list";

        /// <summary>
        /// 课件上传
        /// </summary>
        public const string UPLOAD_FILE = "/evnevex/live/web/upload/file";

        /// <summary>
        /// 资源上传
        /// </summary>
        public const string COURSE_UPLOAD_BUILD = "/evnevex/live/api/upload/build";

        /// <summary>
        /// 获取上传文件列表
        /// </summary>
        public const string COURSE_UPLOAD_LIST = "/evnevex/live/api/upload/list";

        /// <summary>
        /// 删除资源文件
        /// </summary>
        public const string COURSE_UPLOAD_DELETE = "/evnevex/live/api/upload/delete";

        /// <summary>
        /// 添加画布接口
        /// </summary>
        public const string COURSE_CANVAS_ADD = "/evnevex/live/api/room/drawing/board/insert";

        /// <summary>
        /// 上课公告
        /// </summary>
        public const string UPDATE_NOTICE = "/evnevex/live/api/room/update/notice";

        /// <summary>
        /// 创建课堂随测
        /// </summary>
        public const string QUESTION_CREATE = "/evnevex/live/api/questionset/create";

        /// <summary>
        /// 创建课堂随测
        /// </summary>
        public const string URL_MSG_API_QUESTIONSET_CREATE_V2 = "/evnevex/live/api/message/V2/questionset/create";

        /// <summary>
        /// 结束课堂随测
        /// </summary>
        public const string QUESTION_FINISH = "/evnevex/live/api/questionset/finish";

        /// <summary>
        /// 保存随堂测数据接口
        /// </summary>
        public const string QUESTION_REPORT = "/evnevex/live/api/questionset/report";

        /// <summary>
        /// Completes the questionset group with QUESTION_CREATE, QUESTION_FINISH and
        /// QUESTION_REPORT, all under "/evnevex/live/api/questionset".
        /// </summary>
        public const string QUESTION_GETSET = "/evnevex/live/api/questionset/get/questionset";

        /// <summary>
        /// 获取网络状况列表
        /// </summary>
        public const string URL_GET_STUDENT_NETWORK = "/evnevex/live/api/room/get/student/network";

        /// <summary>
        /// 获取TIM Sig
        /// </summary>
        public const string URL_GET_TIM_USER_SIG = "/evnevex/live/api/message/tencent/get/sig";

        /// <summary>
        /// TIM在线状态
        /// </summary>
        public const string URL_TIM_ONLINE = "/evnevex/live/api/message/onLine";

        /// <summary>
        /// 取用户session
        /// </summary>
        public const string URL_GET_USER_SESSION = "/evnevex/live/api/message/get/user/session";

        /// <summary>
        /// 确认在线
        /// </summary>
        public const string URL_CONFIRM_ONLINE = "/evnevex/live/api/room/confirm/online";

        /// <summary>
        /// 获取最大序号
        /// </summary>
        public const string URL_GET_MESSAGE_SEQUENCE = "/evnevex/live/api/message/get/messageSequence";

        /// <summary>
        /// 获取连麦拉流地址(URL)
        /// </summary>
        public const string URL_GET_MIC_RETWEET_URL = "/evnevex/live/api/room/get/mic/retweet/url";

        /// <summary>
        /// 混流通知
        /// </summary>
        public const string URL_ROOM_FUSE = "/evnevex/live/api/room/fuse";

        /// <summary>
        /// 获取二维码
        /// </summary>
        public const string URL_SETTING_USER_GET_CODE = "/evnevex/live/api/setting/user/get/code";

        /// <summary>
        /// 刷新房间Code
        /// </summary>
        public const string URL_ROOM_JOINCODE_AUTHENTICATION = "/evnevex/live/api/message/chat/room/joinCode/authentication";

        /// <summary>
        /// 已发布课堂检测列表
        /// </summary>
        public const string TEACHER_MYLIST = "/evnevex/live/api/exercise/teacher/mylist";

        /// <summary>
        /// 获取题型
        /// </summary>
        public const string QUESTIONTYPE_LIST = "/evnevex/live/api/exercise/question/questiontype/list";

        /// <summary>
        /// 课堂检测创建
        /// </summary>
        public const string EXERCISE_CREATE = "/evnevex/live/api/exercise/create";

        /// <summary>
        /// 学生列表
        /// </summary>
        public const string STUDENT_EXERCISE = "/evnevex/live/api/exercise/student/exercise";

        /// <summary>
        /// 题目保存
        /// </summary>
        public const string QUESTION_SAVEQUESTIONLIST = "/evnevex/live/api/exercise/question/saveQuestionList";

        /// <summary>
        /// 题目删除
        /// </summary>
        public const string QUESTION_DELETE = "/evnevex/live/api/exercise/question/delete";

        /// <summary>
        /// 题目列表
        /// </summary>
        public const string EXERCISE_QUESTIONLIST = "/evnevex/live/api/exercise/questionList";

        /// <summary>
        /// 检测信息(课堂检测、课堂检测题列表)
        /// </summary>
        public const string EXERCISE_CHECK = "/evnevex/live/api/exercise/exercise/check";

        /// <summary>
        /// 课堂检测发布
        /// </summary>
        public const string EXERCISE_PUBLISH = "/evnevex/live/api/exercise/exercise/publish";

        /// <summary>
        /// 课堂检测结束
        /// </summary>
        public const string UPDATE_STATUS = "/evnevex/live/api/exercise/update/status";

        /// <summary>
        /// 课堂检测名称修改
        /// </summary>
        public const string UPDATE_EXERCISE = "/evnevex/live/api/exercise/update/exercise";

        /// <summary>
        /// 课堂检测串行结果返回
        /// </summary>
        public const string EXERCISE_STUDENTS = "/evnevex/live/api/exercise/exercise/students";

        /// <summary>
        /// Points at "/exercise/delete", whereas QUESTION_DELETE points at
        /// "/exercise/question/delete"; the two are separate endpoints.
        /// </summary>
        public const string DELETE_EXERCISE = "/evnevex/live/api/exercise/delete";

        /// <summary>
        /// Ends in "questions", a different path from EXERCISE_QUESTIONLIST, which ends in
        /// "questionList".
        /// </summary>
        public const string EXERCISE_QUESTIONS = "/evnevex/live/api/exercise/questions";


        /// <summary>
        /// Message endpoints follow. Nearly all include a "/V2" segment after "message"; OFF_MIC,
        /// HAND_UP and LIVE_STATUS are the exceptions.
        /// </summary>
        public const string URL_MSG_API_SCREEN_SWITCH_V2 = "/evnevex/live/api/message/V2/screen/switch";
        public const string URL_MSG_API_ALLOW_CHAT_V2 = "/evnevex/live/api/message/V2/allow/chat";
        public const string URL_MSG_API_ANSWER_MACHIN_STOP_V2 = "/evnevex/live/api/message/V2/answer/machin/stop";
        public const string URL_MSG_API_CHAT_V2 = "/evnevex/live/api/message/V2/chat";
        public const string URL_MSG_API_CLASS_WATCH_V2 = "/evnevex/live/api/message/V2/class/watch";
        public const string URL_MSG_API_DEVICE_V2 = "/evnevex/live/api/message/V2/device";
        public const string URL_MSG_API_MESSAGE_FORBID_V2 = "/evnevex/live/api/message/V2/forbid";
        /// <summary>
        /// No "/V2" segment here: the path is "/message/force/off/mic", unlike its neighbours.
        /// </summary>
        public const string OFF_MIC = "/evnevex/live/api/message/force/off/mic";
        /// <summary>
        /// HAND_UP has no "/V2" segment, while URL_MSG_API_HAND_UP_CALL_V2 on the next line adds
        /// "/call" under "/message/V2/hand/up".
        /// </summary>
        public const string HAND_UP = "/evnevex/live/api/message/hand/up";
        public const string URL_MSG_API_HAND_UP_CALL_V2 = "/evnevex/live/api/message/V2/hand/up/call";
        public const string URL_MSG_API_INVITE_OPEN_CAMERA_V2 = "/evnevex/live/api/message/V2/invite/open/camera";
        public const string URL_MSG_API_KICK_OUT_V2 = "/evnevex/live/api/message/V2/kick/out";
        /// <summary>
        /// The third endpoint in this block without "/V2".
        /// </summary>
        public const string LIVE_STATUS = "/evnevex/live/api/message/live/status";
        public const string URL_MSG_API_MIC_CONNECT_V2 = "/evnevex/live/api/message/V2/mic/connect";
        public const string URL_MSG_API_MIC_INVITE_V2 = "/evnevex/live/api/message/V2/mic/invite";
        public const string URL_MSG_API_MIC_INVITE_CALL_V2 = "/evnevex/live/api/message/V2/mic/invite/call";
        public const string URL_MSG_API_NOTICE_V2 = "/evnevex/live/api/message/V2/notice";
        /// <summary>
        /// The name keeps ROOL while the path segment is "roll/call", so callers must use the name
        /// exactly as written.
        /// </summary>
        public const string URL_MSG_API_ROOL_CALL_V2 = "/evnevex/live/api/message/V2/roll/call";
        public const string URL_MSG_API_SCREEN_LOCK_V2 = "/evnevex/live/api/message/V2/screen/lock";
        public const string URL_MSG_API_CAMERA_STATUS_V2 = "/evnevex/live/api/message/V2/update/camera/status";
        public const string URL_MSG_API_CLASS_STATUS_V2 = "/evnevex/live/api/message/V2/update/class/status";
        public const string URL_MSG_API_MIC_STATUS_V2 = "/evnevex/live/api/message/V2/update/mic/status";
        public const string URL_MSG_API_UPDATE_MICLINK_STATUS_V2 = "/evnevex/live/api/message/V2/update/micLink/status";
        public const string URL_MSG_API_USER_FREE_V2 = "/evnevex/live/api/message/V2/user/free";

        public const string URL_MSG_API_COURSEWARE_CHANGE_V2 = "/evnevex/live/api/message/V2/courseware/change";
        public const string URL_MSG_API_FOR_HELP_V2 = "/evnevex/live/api/message/V2/help";
        public const string URL_MSG_API_INVITE_OPEN_CAMERA_RESPONSE_V2 = "/evnevex/live/api/message/V2/invite/open/camera/response";
        /// <summary>
        /// Names in this group use the MST prefix instead of MSG, but the paths still begin with
        /// "/evnevex/live/api/message/V2".
        /// </summary>
        public const string URL_MST_API_CAMERA_IMG_V2 = "/evnevex/live/api/message/V2/cameraImg";
        /// <summary>
        /// The name and path differ: the path ends in "imageSendPermissions".
        /// </summary>
        public const string URL_MST_API_SETTINGS_CHANGE = "/evnevex/live/api/message/V2/imageSendPermissions";
        /// <summary>
        /// Holds the same path as URL_MSG_API_COMMON_GROUP_MESSAGE_V2, so both names reach one
        /// endpoint. Editing one without the other would send the two names to different places.
        /// </summary>
        public const string URL_MST_API_GROUP_V2 = "/evnevex/live/api/message/V2/group/message";
        /// <summary>
        /// Holds the same path as URL_MSG_API_COMMON_SINGLE_MESSAGE_V2, and the same pairing rule
        /// applies as for the group constant above.
        /// </summary>
        public const string URL_MST_API_SINGLE_V2 = "/evnevex/live/api/message/V2/single/message";
        public const string URL_MST_API_MEETING_MODE = "/evnevex/live/api/message/V2/switch/meeting/mode";
        public const string URL_MSG_API_COMMON_SINGLE_MESSAGE_V2 = "/evnevex/live/api/message/V2/single/message";
        public const string URL_MSG_API_COMMON_GROUP_MESSAGE_V2 = "/evnevex/live/api/message/V2/group/message";

        /// <summary>
        /// 上课聊天界面
        /// </summary>
        public const string CHAT_URL = "/web/index.html#/chatRoom";

        /// <summary>
        /// 作业收取界面
        /// </summary>
        public const string HOMEWORK_URL = "/web/index.html#/chatRoom";

        /// <summary>
        /// 下载文件路径
        /// </summary>
        public const string DOWNLOAD_FILE = "/assetsView";
        /// <summary>
        /// 请求成功
        /// </summary>
        public const int RESULT_SUCCESS = 1;
        /// <summary>
        /// 请求失败
        /// </summary>
        public const int RESULT_ERROR = 0;
        /// <summary>
        /// 未登陆
        /// </summary>
        public const int RESULT_NOT_LOGIN = 4;
        /// <summary>
        /// 课件类型ppt
        /// </summary>
        public const string COURSE_TYPE_PPT = "PPT";
        /// <summary>
        /// 音频课件类型
        /// </summary>
        public const string COURSE_TYPE_AUDIO = "Audio";
        /// <summary>
        /// 视频课件类型
        /// </summary>
        public const string COURSE_TYPE_VIDEO = "Video";
        /// <summary>
        /// PDF-空白课件类型
        /// </summary>
        public const string COURSE_TYPE_PDF = "PDF";
        /// <summary>
        /// 图片空白课件类型
        /// </summary>
        public const string COURSE_TYPE_IMAGE = "Image";

        /// <summary>
        /// Course types are plain strings with fixed casing ("PPT", "Audio", "Video", "PDF",
        /// "Image", "Whiteboard"), so an ordinal comparison with "whiteboard" would not match.
        /// </summary>
        public const string COURSE_TYPE_WHITEBOARD = "Whiteboard";

        /// <summary>
        /// A label string kept apart from the type code COURSE_TYPE_WHITEBOARD; the two are not
        /// interchangeable in comparisons.
        /// </summary>
        public const string COURSE_TYPE_WHITEBOARD_NAME = "白板";

        /// <summary>
        /// 正常下载
        /// </summary>
        public const int RES_STATUS = 0;
        /// <summary>
        /// 新添任务
        /// </summary>
        public const int RES_STATUS_ADD = 1;
        /// <summary>
        /// 需要删除
        /// </summary>
        public const int RES_STATUS_DELETE = 2;
        /// <summary>
        /// 正在下载
        /// </summary>
        public const int RES_STATUS_DOWN = 3;
        /// <summary>
        /// 下载错误
        /// </summary>
        public const int RES_STATUS_DOWN_ERROR = 4;


        /// <summary>
        /// 点击时间限制(毫秒)
        /// </summary>
        public const int CLICK_LIMIT_TIME = 3000;

        /// <summary>
        /// WINDOW模式
        /// </summary>
        public const string WIN_TYPE_ACTIVE = "WindowActive";

        /// <summary>
        /// WIN_TYPE_ACTIVE, WIN_TYPE_SIZE and WIN_TYPE_VISIBLE are distinct strings, so a switch
        /// over them can tell the three apart.
        /// </summary>
        public const string WIN_TYPE_SIZE = "WindowSize";

        public const string WIN_TYPE_VISIBLE = "WindowVisible";

        /// <summary>
        /// TOAST:错误
        /// </summary>
        public const string TOAST_MESSAGE_TYPE_ERROR = "error";

        /// <summary>
        /// TOAST:警告
        /// </summary>
        public const string TOAST_MESSAGE_TYPE_WARNING = "warning";

        /// <summary>
        /// TOAST:通知
        /// </summary>
        public const string TOAST_MESSAGE_TYPE_SUCCESS = "success";

        /// <summary>
        /// TOAST:信息
        /// </summary>
        public const string TOAST_MESSAGE_TYPE_INFORMATION = "information";

        /// <summary>
        /// 水印位置 左上
        /// </summary>
        public const int WATERMARK_POSTION_LEFT_TOP = 1;

        /// <summary>
        /// 水印位置 右上
        /// </summary>
        public const int WATERMARK_POSTION_RIGHT_TOP = 2;

        /// <summary>
        /// 水印位置 左下
        /// </summary>
        public const int WATERMARK_POSTION_LEFT_BOTTOM = 3;

        /// <summary>
        /// 水印位置 右下
        /// </summary>
        public const int WATERMARK_POSTION_RIGHT_BOTTOM = 4;

        /// <summary>
        /// 教师
        /// </summary>
        public const int USER_ROLE_TEACHER = 10;

        /// <summary>
        /// 助教
        /// </summary>
        public const int USER_ROLE_ASSISTANT = 15;

        /// <summary>
        /// 巡课
        /// </summary>
        public const int USER_ROLE_INSPECTOR = 16;

        /// <summary>
        /// 学生
        /// </summary>
        public const int USER_ROLE_STUDENT = 20;

        /// <summary>
        /// 标识当前直播平台
        /// </summary>
        public const string JALTATRO = "10";


        /// <summary>
        /// 标识当前是标识云
        /// </summary>
        public const string BJY_LIVE = "20";

        /// <summary>
        /// 聊天消息的消息类型是rtf富文本模式
        /// </summary>
        public const string CHAT_MSG_TYPE_RTF = "rtf";

        /// <summary>
        /// 聊天消息的消息类型是image图片类型
        /// </summary>
        public const string CHAT_MSG_TYPE_IMAGE = "image";

        /// <summary>
        /// 课件操作状态：无操作
        /// </summary>
        public const int COURSE_OPERATION_NONE = -1;

        /// <summary>
        /// 课件操作状态：新建课件
        /// </summary>
        public const int COURSE_OPERATION_NEW = 0;

        /// <summary>
        /// 课件操作状态：切换课件
        /// </summary>
        public const int COURSE_OPERATION_SELECT = 1;

        /// <summary>
        /// 课件操作状态：删除并切换课件
        /// </summary>
        public const int COURSE_OPERATION_DELETE_SELECTED = 2;

        /// <summary>
        /// 课件操作状态：删除课件
        /// </summary>
        public const int COURSE_OPERATION_DELETE = 3;

        #region 视频文件流状态 枚举
        /// <summary>
        /// 视频播放状态：错误
        /// </summary>
        public const int VIDEO_PLAYER_STATE_ERROR = -1;
        /// <summary>
        /// 视频播放状态：无媒体文件
        /// </summary>
        public const int VIDEO_PLAYER_STATE_NO_FILE = 0;
        /// <summary>
        /// 视频播放状态：已打开
        /// </summary>
        public const int VIDEO_PLAYER_STATE_OPENED = 1;
        /// <summary>
        /// 视频播放状态：播放中
        /// </summary>
        public const int VIDEO_PLAYER_STATE_PLAYING = 2;
        /// <summary>
        /// 视频播放状态：暂停中
        /// </summary>
        public const int VIDEO_PLAYER_STATE_PAUSE = 4;
        /// <summary>
        /// 视频播放状态：关闭中
        /// </summary>
        public const int VIDEO_PLAYER_STATE_CLOSED = 5;
        /// <summary>
        /// 视频播放状态：打开中
        /// </summary>
        public const int VIDEO_PLAYER_STATE_OPENING = 6;
        #endregion


        /// <summary>
        /// An int constant in the 49152–65535 dynamic/private port range.
        /// </summary>
        public const int DELAY_LINK_MIC_LOCAL_PORT = 51234;
        /// <summary>
        /// 开启摄像头标识
        /// </summary>
        public const string SCREEN_SWITCH_TYPE_CAMERA = "cam";
        /// <summary>
        /// 开启屏幕共享标识
        /// </summary>
        public const string SCREEN_SWITCH_TYPE_SCREEN = "screen";
        /// <summary>
        /// 下载文件本地保存路径
        /// </summary>
        public readonly static String SAVE_PATH = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/JaltaTro/down/";
        /// <summary>
        /// 音量增幅
        /// </summary>
        public static float boost = 20f;

    }
}
