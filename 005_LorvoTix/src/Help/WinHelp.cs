/*
 * Static helpers for process bitness and for framing window-message strings. CreateWndMsg puts the
 * shared head constant and a module name in front of a payload. GetWndMsg4Data strips that same
 * prefix on the receiving side, so sender and receiver must pass the same module string.
 */
using jaltatro.Common;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;

namespace LorvoTix.Help
{
    public class WinHelp
    {
        /// <summary>
        /// Returns true only for a native 64-bit process on a 64-bit OS. The process is looked up
        /// again by Id, so one that has exited or cannot be opened gives false, as does a process
        /// running under WOW64.
        /// </summary>
        public static bool IsWin64(Process process)
        {
            if (Environment.Is64BitOperatingSystem)
            {
                IntPtr handle;
                try
                {
                    handle = Process.GetProcessById(process.Id).Handle;
                }
                catch
                {
                    return false;
                }
                bool retVal;
                return Win32API.IsWow64Process(handle, out retVal) && !retVal;
            }
            return false;
        }

        /// <summary>
        /// 组装发给其他程序的窗口消息：JALTATRO::模块::内容
        /// </summary>
        public static string CreateWndMsg(string module, string msg)
        {
            // No separator is added here, so any delimiter must already be part of module or msg.
            return WndMsgConsts.WND_MSG_HEAD + module + msg;
        }

        /// <summary>
        /// 取出发给指定模块的窗口消息内容，不是该模块的返回null
        /// </summary>
        public static string GetWndMsg4Data(string data, string module)
        {
            string head = WndMsgConsts.WND_MSG_HEAD + module;
            // With data equal to head plus "ping", the result is "ping"; data that is null, empty
            // or carries another module gives null.
            if (string.IsNullOrEmpty(data) || !data.StartsWith(head))
                return null;
            return data.Substring(head.Length);
        }
    }
}
