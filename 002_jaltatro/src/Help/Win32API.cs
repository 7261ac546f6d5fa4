/*
 * Wraps user32 and kernel32 imports for finding, moving, showing and focusing windows and for the
 * WOW64 check, and sends text to another process's window with WM_COPYDATA. The string helper
 * fills a CopyDataStruct and passes it to the IntPtr overload of SendMessage, which does not
 * return until the receiving window has handled the message.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace jaltatro.Help
{
    /// <summary>
    /// user32/kernel32 调用与进程间 WM_COPYDATA 消息
    /// </summary>
    public class Win32API
    {
        public const int WM_COPYDATA = 0x004A;

        /// <summary>
        /// Laid out sequentially to match the native COPYDATASTRUCT; lpData is marshaled as a
        /// null-terminated ANSI string, so cbData has to count those ANSI bytes plus the
        /// terminator.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct CopyDataStruct
        {
            public IntPtr dwData;
            public int cbData;
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpData;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [DllImport("User32.dll", EntryPoint = "SendMessage")]
        public static extern int SendMessage(int hWnd, int Msg, int wParam, ref CopyDataStruct lParam);

        [DllImport("User32.dll", EntryPoint = "SendMessage")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, ref CopyDataStruct lParam);

        [DllImport("User32.dll", EntryPoint = "FindWindow")]
        public static extern int FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        public static extern bool MoveWindow(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint);

        [DllImport("user32.dll")]
        public static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool IsWow64Process(IntPtr hProcess, out bool wow64Process);

        /// <summary>
        /// 以 WM_COPYDATA 把文本发给另一个窗口
        /// </summary>
        public static int SendMessage(IntPtr hWnd, string msg)
        {
            CopyDataStruct cds;
            cds.dwData = IntPtr.Zero;
            cds.lpData = msg;
            // The length is the byte count in the system default code page plus one for the
            // terminating null that LPStr marshaling appends; for "abc" that is 3 + 1 = 4.
            cds.cbData = Encoding.Default.GetBytes(msg).Length + 1;
            return SendMessage(hWnd, WM_COPYDATA, 0, ref cds);
        }
    }
}
