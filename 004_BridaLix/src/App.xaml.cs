using BridaLix.Business;
using BridaLix.Entity;
using BridaLix.Helper;
using log4net;
using System;
using System.Collections.Specialized;
using System.Web;
using System.Windows;
using ZaltaVex.Const;

namespace BridaLix
{
    /// <summary>
    /// 教师端入口：解析启动链接，创建LorvoTix的App和业务处理BusinessWorker
    /// </summary>
    public partial class App : Application
    {
        private static ILog logger = LogManager.GetLogger("BridaLix.App");

        /// <summary>
        /// 请求头中会话cookie的key
        /// </summary>
        public const string cookieKey = "Cookie";
        /// <summary>
        /// 免密登录token的key
        /// </summary>
        public const string tokenKey = "tokenKey";

        public static LorvoTix.AppParams AppParams;
        public static BizParams BizParams;

        private BusinessWorker businessWorker;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            string[] args = Environment.GetCommandLineArgs();
            logger.Info("启动参数:" + string.Join(" ", args));
            AppParams = ReadAppParams(args);
            LorvoTix.App.cookieKey = cookieKey;

            LorvoTix.App teacherApp = LorvoTix.App.GetInstance(AppParams);
            if (AppParams != null)
            {
                businessWorker = new BusinessWorker(teacherApp);
            }
            teacherApp.OnStartup(e);
        }

        /// <summary>
        /// 启动链接："bztcloud://baseUrl=..&amp;cityHost=..&amp;cookieVal=..&amp;role=..//" "窗口句柄"
        /// </summary>
        private static LorvoTix.AppParams ReadAppParams(string[] args)
        {
            try
            {
                string argsLine = CommandLineArgsHelper.GetRealArgs(args);
                if (string.IsNullOrEmpty(argsLine))
                {
                    logger.Error("启动参数错误：没有启动链接");
                    return null;
                }
                NameValueCollection col = HttpUtility.ParseQueryString(argsLine);
                BizParams = new BizParams
                {
                    famousCode = col["isFamous"],
                    cityPath = col["cityPath"],
                    cityHost = col["cityHost"],
                    areaCode = col["areaCode"]
                };
                var appParams = new LorvoTix.AppParams
                {
                    Platform = BusinessPlatform.XSJY,
                    BaseUrl = col["baseUrl"],
                    ServerUrl = col["serverUrl"],
                    LiveCourseCode = col["liveCourseCode"],
                    CookieVal = col["cookieVal"],
                    LoginAccount = col["loginAccount"],
                    UserCode = col["userCode"],
                    UserName = col["userName"],
                    UserRole = Convert.ToInt32(col["role"]),
                    Avatar = col["avatar"],
                    RoomId = col["roomId"],
                    RoomName = col["roomName"],
                    LiveCode = col["liveCode"],
                    PartnerId = col["partnerId"],
                    AppKey = col["appKey"],
                    JoinCode = col["joinCode"],
                    BizData = col["bizData"],
                    ActivityCode = col["activityCode"],
                    ActivityDetailCode = col["activityDetailCode"]
                };
                if (!string.IsNullOrEmpty(col["liveMode"]))
                {
                    appParams.LiveMode = Convert.ToInt32(col["liveMode"]);
                }
                if (args.Length > 2)
                {
                    appParams.ThirdPartyWindowHandle = new IntPtr(Convert.ToInt64(args[2]));
                }
                return appParams;
            }
            catch (Exception ex)
            {
                logger.Error("启动参数错误:" + ex.Message, ex);
                return null;
            }
        }
    }
}
