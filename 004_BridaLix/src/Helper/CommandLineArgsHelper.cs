using System;

namespace BridaLix.Helper
{
    public static class CommandLineArgsHelper
    {
        /// <summary>
        /// 启动链接前缀
        /// </summary>
        public const string START_PREFIX = "bztcloud://";

        /// <summary>
        /// 取出启动链接（"&lt;链接&gt;" "&lt;窗口句柄&gt;"）中的参数串：去掉前缀和最后的"/"，没有链接返回null
        /// </summary>
        public static string GetRealArgs(string[] args)
        {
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
    }
}
