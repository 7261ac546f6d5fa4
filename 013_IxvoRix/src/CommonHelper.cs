/*
 * Wraps the user32 GetSystemMetrics call, with SM_CXSCREEN and SM_CYSCREEN as its screen-size
 * indices, and a running-process lookup that returns null instead of an empty array.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace IxvoRix
{
    public static class CommonHelper
    {
        public const int SM_CXSCREEN = 0;
        public const int SM_CYSCREEN = 1;

        [DllImport("user32", EntryPoint = "GetSystemMetrics")]
        public static extern int GetSystemMetrics(int nIndex);

        /// <summary>
        /// 按进程名查找，没有时返回null
        /// </summary>
        public static Process[] IsExeExistByName(string name)
        {
            Process[] processes = Process.GetProcessesByName(name);
            return processes.Length == 0 ? null : processes;
        }
    }
}
