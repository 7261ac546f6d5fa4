/*
 * Reports whether the process was started with any command-line arguments, logging the full
 * argument list through log4net first.
 */
using log4net;
using System;
using System.Linq;
using System.Windows.Forms;

namespace LorvoTix.Help
{
    public static class UrlHelp
    {
        private static log4net.ILog logger = log4net.LogManager.GetLogger("UrlHelp");

        /// <summary>
        /// 获取启动参数(获取传参)
        /// </summary>
        public static bool GetBaseUrl()
        {
            try
            {
                string[] args = Environment.GetCommandLineArgs();
                logger.Info("启动参数:" + string.Join(" ", args));

                // Element 0 is the program itself, so a length of 1 or less means no arguments
                // were passed.
                if (args.Length <= 1)
                    return false;

                return true;
            }
            catch (Exception exc)
            {
                // Any exception is logged and reported as false.
                logger.Error("GetBaseUrl" + exc.Message, exc);
                return false;
            }
        }

    }
}
