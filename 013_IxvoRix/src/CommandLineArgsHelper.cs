/*
 * Reads the launch link passed as the first command-line argument and copies its query-style
 * parameters into static fields on App. ParseCommandLineArgs checks that argument for
 * App.startpreffixe, strips the prefix and any trailing slashes, and hands the rest to
 * ParseStartupArgs. Every parameter read goes through Value, so a missing or empty value, or one
 * beginning with "undefined", leaves the App field as it was.
 */
using System;
using System.Collections.Specialized;
using System.Web;

namespace IxvoRix
{
    /// <summary>
    /// 解析启动链接（bztcloud://a=1&amp;b=2/）到App的静态字段
    /// </summary>
    public static class CommandLineArgsHelper
    {
        public static void ParseCommandLineArgs()
        {
            string[] args = Environment.GetCommandLineArgs();
            // Index 0 is the executable path, so only the first real argument is examined; a
            // launch without the prefix changes nothing.
            if (args.Length > 1 && args[1].StartsWith(App.startpreffixe))
            {
                ParseStartupArgs(args[1].Substring(App.startpreffixe.Length).TrimEnd('/'));
            }
        }

        /// <summary>
        /// 只取有值且不是undefined的参数
        /// </summary>
        public static void ParseStartupArgs(string args)
        {
            NameValueCollection col = HttpUtility.ParseQueryString(args);
            string role = Value(col, "role");
            if (role != null)
            {
                // A non-numeric role makes Convert.ToInt32 throw before any of the fields below
                // are assigned.
                App.userRole = Convert.ToInt32(role);
            }
            App.BASE_URL = Value(col, "baseUrl") ?? App.BASE_URL;
            App.HTTPS_URL = Value(col, "httpsUrl") ?? App.HTTPS_URL;
            App.CITY_HPST_URL = Value(col, "cityHost") ?? App.CITY_HPST_URL;
            App.liveType = Value(col, "liveType") ?? App.liveType;
            App.liveCourseCode = Value(col, "liveCourseCode") ?? App.liveCourseCode;
            App.resName = Value(col, "resName") ?? App.resName;
            App.areaCode = Value(col, "areaCode") ?? App.areaCode;
            App.cityPath = Value(col, "cityPath") ?? App.cityPath;
            App.isOne = Value(col, "isOne") ?? App.isOne;
            App.isFamous = Value(col, "isFamous") ?? App.isFamous;
            App.cookieVal = Value(col, "cookieVal") ?? App.cookieVal;
            App.loginAccount = Value(col, "loginAccount") ?? App.loginAccount;
            App.useCode = Value(col, "useCode") ?? App.useCode;
            App.subjectCode = Value(col, "teacherSubjectCode") ?? App.subjectCode;
            // liveRtmp is taken only when App.HasRtmp is true; otherwise it is set to an empty
            // string whatever the link says.
            App.liveRtmp = App.HasRtmp ? Value(col, "liveRtmp") ?? App.liveRtmp : "";
        }

        public static string GetLiveTypeFromStartupArgs(string args)
        {
            return Value(HttpUtility.ParseQueryString(args), "liveType");
        }

        private static string Value(NameValueCollection col, string key)
        {
            string value = col[key];
            // For example, "" and "undefinedX" both become null, so the callers' ?? keeps the old
            // value.
            return string.IsNullOrEmpty(value) || value.StartsWith("undefined") ? null : value;
        }
    }
}
