/*
 * Static helpers for building avatar URLs and for finding and ending processes by name. GetAvatar
 * turns an empty, absolute or relative avatar path into a usable address. KillProcess escalates
 * from Process.Kill to taskkill for anything still running, and checks the result by looking the
 * name up again.
 */
using jaltatro.Common;
using System;
using System.Diagnostics;

namespace LorvoTix.Help
{
    public class CommonHelper
    {
        private static log4net.ILog logger = log4net.LogManager.GetLogger("CommonHelper");

        /// <summary>
        /// 头像地址：相对路径补全为服务器文件地址，没有头像时用默认头像
        /// </summary>
        /// <param name="avatar">头像路径</param>
        /// <param name="userCode">用户编码</param>
        /// <param name="serverUrl">服务器地址，为空时用App.serverUrl</param>
        /// <param name="defaultAvatar">没有头像时的地址</param>
        public static string GetAvatar(string avatar, string userCode, string serverUrl = null, string defaultAvatar = null)
        {
            // With no avatar, defaultAvatar is returned as is, which is null when the caller gives
            // none.
            if (string.IsNullOrEmpty(avatar))
            {
                return defaultAvatar;
            }
            // Absolute http or https addresses are returned unchanged, without any server prefix.
            if (avatar.StartsWith("http://") || avatar.StartsWith("https://"))
            {
                return avatar;
            }
            if (string.IsNullOrEmpty(serverUrl)) serverUrl = App.serverUrl;
            // A leading slash is added first, so "a/b.png" and "/a/b.png" produce the same
            // address.
            if (!avatar.StartsWith("/")) avatar = "/" + avatar;
            // A path that already starts with Const.DOWNLOAD_FILE gets only the server prefix, so
            // the download segment is never doubled.
            if (avatar.StartsWith(Const.DOWNLOAD_FILE))
            {
                return serverUrl + avatar;
            }
            return serverUrl + Const.DOWNLOAD_FILE + avatar;
        }

        /// <summary>
        /// 通过程序名判断指定程序是否在运行，并返回同名进程列表
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static Process[] IsExeExistByName(string name)
        {
            // Returns null rather than an empty array when no process matches, so callers must
            // check for null.
            Process[] processes = System.Diagnostics.Process.GetProcessesByName(name);
            if (processes == null || processes.Length == 0)
            {
                return null;
            }
            else
            {
                return processes;
            }
        }

        /// <summary>
        /// 关闭进程
        /// </summary>
        public static bool KillProcess(string name)
        {
            Process[] procs = Process.GetProcessesByName(name);
            // Each Kill is followed by a one-second pause before the next, so killing three
            // processes blocks the calling thread for at least three seconds.
            foreach (var process in procs)
            {
                try
                {
                    process.Kill();  // 需要进程管理权限才能关闭
                    System.Threading.Thread.Sleep(1000);
                }
                catch (Exception exp)
                {
                    logger.Error("KillProcess p.Kill Error, p.Name=" + name, exp);
                }
            }

            // A fresh lookup decides whether escalation is needed; processes that exited after
            // Kill no longer appear.
            procs = Process.GetProcessesByName(name);
            if (procs == null || procs.Length == 0)
            {
                return true;
            }
            else
            {
                foreach (var process in procs)
                {
                    try
                    {
                        // Failures here are logged per process and do not stop the loop.
                        KillProcessForce(process.Id);
                        System.Threading.Thread.Sleep(500);
                    }
                    catch (Exception exp)
                    {
                        logger.Error("KillProcess KillProcessFocus Error, p.Name=" + name, exp);
                    }
                }
            }
            // The final lookup alone decides the result: true only when no process with that name
            // remains.
            procs = Process.GetProcessesByName(name);
            if (procs == null || procs.Length == 0)
            {
                return true;
            }
            return false;
        }

        private static void KillProcessForce(int pid)
        {
            // Runs taskkill.exe with /F for the given PID, with no window, waiting at most 2000
            // ms. The exit code is not checked; KillProcess relies on its later lookup instead.
            using (Process process = new Process())
            {
                ProcessStartInfo startInfo = new ProcessStartInfo("taskkill.exe");
                startInfo.UseShellExecute = false;
                startInfo.CreateNoWindow = true;
                startInfo.Arguments = string.Format("/F /PID {0}", pid);
                process.StartInfo = startInfo;
                process.Start();
                process.WaitForExit(2000);
            }
        }
    }
}
