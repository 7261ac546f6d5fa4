/*
 * Starts the teacher client. It logs the raw command line and parses it into LorvoTix app
 * parameters and business parameters, publishing both as statics. It then gives the cookie header
 * key to LorvoTix, creates the LorvoTix app and lets that app run its own startup.
 */
using BridaLix.Business;
using BridaLix.Entity;
using BridaLix.Helper;
using log4net;
using System;
using System.Windows;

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
            AppParams = CommandLineArgsHelper.ReadAppParams(args, out BizParams);
            LorvoTix.App.cookieKey = cookieKey;

            LorvoTix.App teacherApp = LorvoTix.App.GetInstance(AppParams);
            // ReadAppParams returns null for a bad or missing link. In that case no BusinessWorker
            // is created, but the LorvoTix app is still obtained and started.
            if (AppParams != null)
            {
                businessWorker = new BusinessWorker(teacherApp);
            }
            teacherApp.OnStartup(e);
        }
    }
}
