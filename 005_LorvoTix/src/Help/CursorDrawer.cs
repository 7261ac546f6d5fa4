/*
 * Reads the system cursor width and height in pixels through the Win32 GetSystemMetrics call.
 */
using System.Runtime.InteropServices;

namespace LorvoTix.Help
{
    /// <summary>
    /// 鼠标光标
    /// </summary>
    public static class CursorDrawer
    {
        /// <summary>
        /// Win32 GetSystemMetrics indexes for cursor width (13) and height (14).
        /// </summary>
        private const int SM_CXCURSOR = 13;
        private const int SM_CYCURSOR = 14;

        [DllImport("user32.dll")]
        private static extern int GetSystemMetrics(int nIndex);

        /// <summary>
        /// 系统光标的宽高（像素）
        /// </summary>
        public static void GetCursorSize(out int width, out int height)
        {
            width = GetSystemMetrics(SM_CXCURSOR);
            height = GetSystemMetrics(SM_CYCURSOR);
        }
    }
}
