/*
 * Reports the OS version number and a description with 64位 or 32位 appended, depending on whether
 * the operating system, not the process, is 64-bit.
 */
using System;
using System.Runtime.InteropServices;

namespace jaltatro.Common
{
    public class OsHelper
    {
        /// <summary>
        /// 操作系统版本号与名称
        /// </summary>
        public static void GetOSInfo(out string version, out string name)
        {
            version = Environment.OSVersion.Version.ToString();
            name = RuntimeInformation.OSDescription + " " + (Environment.Is64BitOperatingSystem ? "64位" : "32位");
        }
    }
}
