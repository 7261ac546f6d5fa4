/*
 * Holds shared settings for the client: relative server API paths, local folder paths, code values
 * that are compared with server or UI data, and a few mutable static fields. All members are
 * static, so any class can read them without creating an instance. The mutable fields near the top
 * are shared process-wide state, and any assignment is seen by every reader. The numeric codes
 * reuse the same values across groups; for example, 10 is a teacher role, a live mode and a PC
 * device type. Compare a code only with constants from its own group.
 */
using System;
using System.IO;
using System.Windows.Controls;
using System.Drawing;

namespace jaltatro.Common
{
    public class Const
    {
        /// <summary>
        /// These are relative paths with no scheme or host. Each one starts with "/".
        /// </summary>
        public static readonly string URL_USER_LIST = "/evnevex/live/api/room/online/user/list";
        public static readonly string URL_CHAT_HISTORY = "/evnevex/live/api/room/chat/history";
        public static readonly string URL_CALL_EXP = "/evnevex/live/api/room/export/checkIn";
        public static readonly string URL_FORCE_OFFLINE = "/evnevex/live/api/room/force/offline";
        public static readonly string URL_CREATE_RECORD = "/evnevex/live/api/room/create/live/record";
        public static readonly string URL_UPDATE_PUSHTIME = "/evnevex/live/api/room/update/push/stream/time";
        public static readonly string START_BROADCAST = "/evnevex/live/api/room/start/broadcast";
        public static readonly string PUSH_STREAM = "/evnevex/live/api/room/get/push/stream";
        public static readonly string ROOM_INFO = "/evnevex/live/api/room/get/id";
        public static readonly string ROOM_FINISH = "/evnevex/live/api/room/finish";
        public static readonly string ROOM_AUTHENTICATION = "/evnevex/live/api/message/chat/room/authentication";
        public static readonly string PULL_STREAM = "/evnevex/live/api/room/get/pull/stream";
        public static readonly string UPLOAD_FILE = "/evnevex/live/web/upload/file";
        public static readonly string COURSE_UPLOAD_BUILD = "/evnevex/live/api/upload/build";
        public static readonly string COURSE_UPLOAD_LIST = "/evnevex/live/api/upload/list";
        public static readonly string COURSE_UPLOAD_DELETE = "/evnevex/live/api/upload/delete";
        public static readonly string COURSE_CANVAS_ADD = "/evnevex/live/api/room/drawing/board/insert";
        public static readonly string CHAT_URL = "/web/index.html#/chatRoom";
        public static readonly string TECHERHOMEWORK_URL = "/client4pc/assignHomework.html#/";
        public static readonly string STUDENTHOMEWORK_URL = "/client4pc/doHomework.html#/";
        public static readonly string SHOWSTUDENTHOMEWORK_URL = "/client4pc/doHomework.html#/previewResult";
        /// <summary>
        /// These are const rather than static readonly, so the compiler copies their values into
        /// every caller. Changing one means recompiling the assemblies that use it.
        /// </summary>
        public const string URL_QUESTION_REPORT = "/evnevex/live/api/questionset/report";
        public const string URL_GET_QUESTIONSET = "/evnevex/live/api/questionset/get/questionset";
        public const string URL_GET_SMS_CAPTCHA = "/evnevex/live/web/public/sms/captcha";
        public const string URL_GET_ROOM_LIST = "/evnevex/live/web/public/select/room";
        public const string URL_ROOM_JOIN_CODE_DETAIL = "/evnevex/live/api/message/chat/room/joinCode/detail";
        public const string URL_TIM_CHAT_ROOM_CHECK = "/evnevex/live/api/message/chat/room/check";
        public const string MEETING_USER_LIST_URL = "/evnevex/live/api/room/online/user/list/V3";
        public const string URL_UPLOAD = "/videoConv/uploadFile/upload/local";
        public const string URL_CHECKED_INFO = "/videoConv/uploadFile/chunkedInfoQuery";
        public const string URL_LIVE_RES = "/resorg/uploadLiveRes/saveMedia";

        public static readonly string DOWNLOAD_FILE = "/assetsView";

        /// <summary>
        /// The path is computed once, when the type is initialized. It ends with a slash, so a file
        /// name can be appended directly. Windows accepts the forward slashes mixed with the
        /// backslashes returned by GetFolderPath.
        /// </summary>
        public static readonly string SAVE_PATH = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "/JaltaTro/down/";
        public static readonly string WINDOWHANDLE_PATH = AppDomain.CurrentDomain.BaseDirectory + "handle.dat";
        /// <summary>
        /// These fields are writable and shared by all code that uses Const.
        /// </summary>
        public static string CourseUrl = "";
        public static string CameraUrl = "";
        public static int DeviceMicFlow = 0;
        public static int DeviceSpkFlow = 1;
        /// <summary>
        /// USER_ROLE_INSPECTOR is a const, so cf can refer to it even though it is declared further
        /// down. cf starts at 16.
        /// </summary>
        public static int cw = 250, ch = 188, cf = USER_ROLE_INSPECTOR;
        public static float boost = 20;

        /// <summary>
        /// These are result codes: 1 means success, 0 means error and 4 means not logged in.
        /// </summary>
        public const int RESULT_SUCCESS = 1;
        public const int RESULT_ERROR = 0;
        public const int RESULT_NOT_LOGIN = 4;

        public const string COURSE_TYPE_PPT = "PPT";
        public const string COURSE_TYPE_AUDIO = "Audio";
        public const string COURSE_TYPE_VIDEO = "Video";
        public const string COURSE_TYPE_PDF = "PDF";
        public const string COURSE_TYPE_IMAGE = "Image";
        public const string COURSE_TYPE_WHITEBOARD = "Whiteboard";
        /// <summary>
        /// This is the display name that goes with COURSE_TYPE_WHITEBOARD.
        /// </summary>
        public const string COURSE_TYPE_WHITEBOARDNAME = "白板";

        /// <summary>
        /// These are resource status codes from 0 to 3.
        /// </summary>
        public const int RES_STATUS = 0;
        public const int RES_STATUS_ADD = 1;
        public const int RES_STATUS_DELETE = 2;
        public const int RES_STATUS_DOWN = 3;

        /// <summary>
        /// These are image sending permission codes from 1 to 3.
        /// </summary>
        public const int IMAGE_SEND_PERMISSIONS_ALL_NO = 1;
        public const int IMAGE_SEND_PERMISSIONS_STU_NO = 2;
        public const int IMAGE_SEND_PERMISSIONS_ALL_YES = 3;

        public const string WIN_TYPE_ACTIVE = "WindowActive";
        public const string WIN_TYPE_SIZE = "WindowSize";
        public const string WIN_TYPE_VISIBLE = "WindowVisible";

        public const string TOAST_MESSAGE_TYPE_ERROR = "error";
        public const string TOAST_MESSAGE_TYPE_WARNING = "warning";
        public const string TOAST_MESSAGE_TYPE_SUCCESS = "success";
        public const string TOAST_MESSAGE_TYPE_INFORMATION = "information";

        public const int WATERMARK_POSTION_LEFT_TOP = 1;
        public const int WATERMARK_POSTION_RIGHT_TOP = 2;
        public const int WATERMARK_POSTION_LEFT_BOTTOM = 3;
        public const int WATERMARK_POSTION_RIGHT_BOTTOM = 4;

        /// <summary>
        /// The role codes are not consecutive: 10, 15, 16 and 20.
        /// </summary>
        public const int USER_ROLE_TEACHER = 10;
        public const int USER_ROLE_ASSISTANT = 15;
        public const int USER_ROLE_INSPECTOR = 16;
        public const int USER_ROLE_STUDENT = 20;
        public const int LIVE_MODE_LIVE = 10;
        public const int LIVE_MODE_MEETING = 30;

        public const int MENU_FROM_CHAT = 1;
        public const int MENU_FROM_ONLINE_USER = 2;

        public const string CHAT_MSG_TYPE_RTF = "rtf";
        public const string CHAT_MSG_TYPE_IMAGE = "image";

        /// <summary>
        /// If TEMP is unset, GetEnvironmentVariable returns null, and the path then starts with a
        /// bare separator. For example, with TEMP=C:\Temp the result is C:\Temp\JaltaTro.
        /// </summary>
        public static readonly string TEMP_DIR = System.Environment.GetEnvironmentVariable("TEMP") + Path.DirectorySeparatorChar + "JaltaTro";
        /// <summary>
        /// Static readonly initializers run in the order they are written. TEMP_DIR must stay above
        /// CACHE_DIR, and CACHE_DIR above PHOTOCACHE_DIR, or these fields would read null. Only
        /// PHOTOCACHE_DIR ends with a separator.
        /// </summary>
        public static readonly string CACHE_DIR = TEMP_DIR+Path.DirectorySeparatorChar+"Cache";
        public static readonly string PHOTOCACHE_DIR = CACHE_DIR + Path.DirectorySeparatorChar + "_photocache" + Path.DirectorySeparatorChar;

        /// <summary>
        /// Both limits are in milliseconds. ElementUIUtils.LimitButtonClick keeps elements disabled
        /// for CLICK_LIMIT_TIME.
        /// </summary>
        public const int CLICK_LIMIT_TIME = 3000;
        public const int SEND_CHAT_MSG_LIMIT_TIME = 5000;

        /// <summary>
        /// Device type codes are not in numeric order; MAC (12) and H5 (32) come last.
        /// </summary>
        public const int DEVICE_TYPE_PC = 10;
        public const int DEVICE_TYPE_WINDOWS = 11;
        public const int DEVICE_TYPE_ANDROID = 30;
        public const int DEVICE_TYPE_IOS = 31;
        public const int DEVICE_TYPE_TV = 40;
        public const int DEVICE_TYPE_MINI_PROGRAM = 50;
        public const int DEVICE_TYPE_MAC = 12;
        public const int DEVICE_TYPE_H5 = 32;

        public const int WARM_FIELD_TYPE_IMAGE_AUDIO = 21;
        public const int WARM_FIELD_TYPE_VIDEO = 30;
        public const int CAMERA_RATE_TYPE_4_3 = 0;
        public const int CAMERA_RATE_TYPE_16_9 = 1;
        public const string MESSAGE_SEND_TYPE_GROUP = "group";
        public const string MESSAGE_SEND_TYPE_SINGLE = "single";
        public const int CAMERA_DEFINITION_TYPE_SMOOTH = 0;
        public const int CAMERA_DEFINITION_TYPE_STANDARD = 1;
        public const int CAMERA_DEFINITION_TYPE_HIGH = 2;
        /// <summary>
        /// The values do not follow the split count: two-way is 20 and three-way is 10.
        /// </summary>
        public const int SCREEN_MODE_SPLIT_TWO = 20;
        public const int SCREEN_MODE_SPLIT_THREE = 10;
        public const string SUGGESTION_TEXT_PASS = "pass";
        public const string SUGGESTION_TEXT_BLOCK="block";
        /// <summary>
        /// An answer card is 20 when submitted and 10 when not submitted.
        /// </summary>
        public const int ANSWER_CARD_SUMBIT = 20;
        public const int ANSWER_CARD_UNSUMBIT = 10;
    }
}
