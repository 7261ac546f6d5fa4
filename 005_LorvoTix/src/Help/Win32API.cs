/*
 * Declares the user32 and kernel32 entry points, structures and show-window constants used to
 * place windows and send messages between them, plus a helper that sends a string to another
 * window as WM_COPYDATA. The helper fills a CopyDataStruct and passes it to the IntPtr SendMessage
 * overload. FindWindow returns an int handle, which fits the int overload.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace LorvoTix.Help
{
    /// <summary>
    /// user32/kernel32 调用
    /// </summary>
    public class Win32API
    {
        public const int WM_COPYDATA = 0x004A;

        /// <summary>
        /// Sequential layout matches the native left, top, right, bottom order that GetWindowRect
        /// fills.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        /// <summary>
        /// WM_COPYDATA 传递的数据
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct CopyDataStruct
        {
            public IntPtr dwData;
            public int cbData;
            /// <summary>
            /// The string is marshalled as a null-terminated ANSI buffer, so cbData has to cover
            /// its bytes plus the terminator.
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpData;
        }

        public static class WinAPIFlg
        {
            public const int SW_HIDE = 0;
            public const int SW_SHOWNORMAL = 1;
            public const int SW_SHOWMINIMIZED = 2;
            public const int SW_SHOWMAXIMIZED = 3;
            public const int SW_SHOW = 5;
            public const int SW_RESTORE = 9;
        }

        [DllImport("User32.dll", EntryPoint = "SendMessage")]
        public static extern int SendMessage(int hWnd, int msg, int wParam, ref CopyDataStruct lParam);

        [DllImport("User32.dll", EntryPoint = "SendMessage")]
        public static extern int SendMessage(IntPtr hWnd, int msg, int wParam, ref CopyDataStruct lParam);

        [DllImport("User32.dll", EntryPoint = "FindWindow")]
        public static extern int FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        public static extern bool MoveWindow(IntPtr hWnd, int x, int y, int nWidth, int nHeight, bool bRepaint);

        [DllImport("user32.dll")]
        public static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd, ref RECT lpRect);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool IsWow64Process(IntPtr hProcess, out bool wow64Process);

        /// <summary>
        /// 以 WM_COPYDATA 向窗口发送字符串消息
        /// </summary>
        public static int SendMessage(IntPtr hWnd, string strMsg)
        {
            // A zero handle or null text returns 0 without sending anything.
            if (hWnd == IntPtr.Zero || strMsg == null)
                return 0;
            CopyDataStruct cds;
            cds.dwData = IntPtr.Zero;
            cds.lpData = strMsg;
            // For example, "abc" gives 3 bytes under Encoding.Default plus 1 for the terminating
            // null, so cbData is 4.
            cds.cbData = Encoding.Default.GetBytes(strMsg).Length + 1;
            // SendMessage blocks until the target window has processed the message, then returns
            // that window's result.
            return SendMessage(hWnd, WM_COPYDATA, 0, ref cds);
        }
    }
}
