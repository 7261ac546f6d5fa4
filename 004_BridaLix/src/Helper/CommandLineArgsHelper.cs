/*
 * Turns the launch arguments into LorvoTix.AppParams and BizParams. GetRealArgs takes the link
 * from the second argument and strips the prefix and trailing slashes. ReadAppParams parses the
 * rest as a URL query string, requires roomId and copies the named values. It also reads an
 * optional window handle from the third argument. Any failure is logged and yields null.
 */
using BridaLix.Entity;
using log4net;
using System;
using System.Collections.Specialized;
using System.Web;
using ZaltaVex.Const;

namespace BridaLix.Helper
{
    public static class CommandLineArgsHelper
    {
        private static ILog logger = LogManager.GetLogger("CommandLineArgsHelper");

        /// <summary>
        /// 启动链接前缀
        /// </summary>
        public const string START_PREFIX = "bztcloud://";

        /// <summary>
        /// 取出启动链接（"&lt;链接&gt;" "&lt;窗口句柄&gt;"）中的参数串：去掉前缀和最后的"/"，没有链接返回null
        /// </summary>
        public static string GetRealArgs(string[] args)
        {
            // args[0] is the executable path from Environment.GetCommandLineArgs, so the link is
            // args[1]. Fewer than two entries, or an empty link, gives null.
            if (args == null || args.Length < 2 || string.IsNullOrEmpty(args[1]))
            {
                return null;
            }
            string argsLine = args[1];
            if (argsLine.StartsWith(START_PREFIX))
            {
                argsLine = argsLine.Substring(START_PREFIX.Length);
            }
            return argsLine.TrimEnd('/');
        }

        /// <summary>
        /// 启动链接："bztcloud://baseUrl=..&amp;cityHost=..&amp;cookieVal=..&amp;role=..//" "窗口句柄"；没有链接或房间号时返回null
        /// </summary>
        public static LorvoTix.AppParams ReadAppParams(string[] args, out BizParams bizParams)
        {
            // bizParams is set to null first, so every early return and the catch leave the out
            // value defined.
            bizParams = null;
            try
            {
                string argsLine = GetRealArgs(args);
                if (string.IsNullOrEmpty(argsLine))
                {
                    logger.Error("启动参数错误：没有启动链接");
                    return null;
                }
                // ParseQueryString URL-decodes each value and returns null for absent keys, so
                // missing optional fields become null properties.
                NameValueCollection col = HttpUtility.ParseQueryString(argsLine);
                if (string.IsNullOrEmpty(col["roomId"]))
                {
                    logger.Error("启动参数错误：没有房间号");
                    return null;
                }
                bizParams = new BizParams
                {
                    famousCode = col["isFamous"],
                    cityPath = col["cityPath"],
                    cityHost = col["cityHost"],
                    areaCode = col["areaCode"]
                };
                // Convert.ToInt32 turns a missing role into 0. A non-numeric role throws and ends
                // in the catch, so the whole result is null.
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
                // LiveMode is assigned only when present; otherwise it keeps whatever default
                // AppParams gives it.
                if (!string.IsNullOrEmpty(col["liveMode"]))
                {
                    appParams.LiveMode = Convert.ToInt32(col["liveMode"]);
                }
                if (args.Length > 2)
                {
                    // The third argument is parsed as a 64-bit integer and wrapped as a window
                    // handle. A non-numeric value throws, and the whole result becomes null.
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
