/*
 * P/Invoke declarations and constants for user32, gdi32 and dwmapi, used to restyle, reparent,
 * size, message and inspect native windows, plus the structs those calls take. GetWindowLong,
 * GetWindowLongPtr and SetWindowLongPtr are managed wrappers over private imports. The
 * pointer-sized wrappers call the 64-bit entry point when IntPtr.Size is 8 and the 32-bit one
 * otherwise. The class holds no state; every member is a constant, a static method or a nested
 * type.
 */
using System;
using System.Runtime.InteropServices;

namespace ElreVio
{
   public class NativeMethods
    {
        public const Int32 WS_EX_TRANSPARENT = 0x00000020;
        public const Int32 WS_CAPTION = 0xC00000;
        public const Int32 WS_SYSMENU = 0x80000;
        public const Int32 WS_EX_LAYERED = 0x00080000;
        public const Int32 LWA_ALPHA = 0x00000002;
        public const Int32 LWA_COLORKEY = 0x00000001;
        /// <summary>
        /// Index arguments for the GetWindowLong/SetWindowLong family: GWL_STYLE selects the window
        /// style word and GWL_EXSTYLE selects the extended style word.
        /// </summary>
        public const Int32 GWL_STYLE = -16;
        public const Int32 GWL_EXSTYLE = -20;
        public const Int32 WM_NCHITTEST = 0x0084;
        // 自定义消息，当OpenPPTPlay成功后，将Pptiewer的Hwnd作为lParam传递给主进程
        // 主进程将pptview的子父关系调整好以后再搬到正确的位置上
        public const int UM_PROGRESS = 0x0400 + 0xC1;

        /// <summary>
        /// Declared void, so the previous value that the API returns is discarded; SetWindowLongPtr
        /// below is the variant that reports it.
        /// </summary>
        [DllImport("User32.dll")]
        public static extern void SetWindowLong(IntPtr handle, Int32 oldStyle, Int32 newStyle);
        [DllImport("User32.dll", EntryPoint = "GetWindowLong")]
        private static extern Int32 GetWindowLong32(IntPtr handle, Int32 style);
        /// <summary>
        /// Widens the signed 32-bit result through UInt32 so it is never negative. For example, a
        /// style word of -1 comes back as 4294967295.
        /// </summary>
        public static Int64 GetWindowLong(IntPtr handle, Int32 style)
        {
            return (UInt32)GetWindowLong32(handle, style);
        }
        [DllImport("User32.dll")]
        public static extern Int32 SetWindowRgn(IntPtr handle, IntPtr handleRegion, Boolean regraw);
        /// <summary>
        /// Returns a region handle for SetWindowRgn; width and height are the dimensions of the
        /// ellipse that rounds the corners.
        /// </summary>
        [DllImport("gdi32.dll")]  //画圆角矩形
        public static extern IntPtr CreateRoundRectRgn(Int32 x1, Int32 y1, Int32 x2, Int32 y2, Int32 width, Int32 height);
        /// <summary>
        /// With LWA_COLORKEY, pixels of colorKey become transparent; with LWA_ALPHA, the alpha byte
        /// sets opacity (0 clear, 255 opaque). The window must carry WS_EX_LAYERED for this to
        /// apply.
        /// </summary>
        [DllImport("User32.dll")]
        public static extern Boolean SetLayeredWindowAttributes(IntPtr handle, UInt32 colorKey, Byte alpha, Int32 flags);

        /// <summary>
        /// Searches the children of parentHWnd after childAfterHWnd, starting at the first when
        /// that is IntPtr.Zero. A null class or title matches any window, and IntPtr.Zero comes
        /// back when nothing matches.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr FindWindowEx(IntPtr parentHWnd, IntPtr childAfterHWnd, string className, string windowTitle);

        /// <summary>
        /// Passes a message on to a previous window procedure given as a SubWndProc delegate. That
        /// delegate must stay referenced for as long as native code may call it.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr CallWindowProc(SubWndProc lpPrevWndFunc, IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll", EntryPoint = "SetWindowLongW")]
        private static extern Int32 SetWindowLong32(IntPtr hwnd, int index, IntPtr dwNewLong);
        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtrW")]
        private static extern IntPtr SetWindowLongPtr64(IntPtr hwnd, int index, IntPtr dwNewLong);
        /// <summary>
        /// In a 64-bit process (IntPtr.Size 8), calls SetWindowLongPtrW and widens its IntPtr
        /// result; otherwise calls SetWindowLongW, whose Int32 result is sign-extended to Int64.
        /// Either way, the return is the previous value.
        /// </summary>
        public static Int64 SetWindowLongPtr(IntPtr hwnd, int index, IntPtr dwNewLong)
        {
            if (IntPtr.Size == 8)
                return SetWindowLongPtr64(hwnd, index, dwNewLong).ToInt64();
            return SetWindowLong32(hwnd, index, dwNewLong);
        }
        [DllImport("user32.dll", EntryPoint = "GetWindowLongW")]
        private static extern IntPtr GetWindowLongPtr32(IntPtr hWnd, int nIndex);
        [DllImport("user32.dll", EntryPoint = "GetWindowLongPtrW")]
        private static extern IntPtr GetWindowLongPtr64(IntPtr hWnd, int nIndex);
        /// <summary>
        /// Uses the same size test as SetWindowLongPtr but returns the raw pointer-sized value;
        /// callers that need an int narrow it themselves.
        /// </summary>
        public static IntPtr GetWindowLongPtr(IntPtr hWnd, int nIndex)
        {
            return IntPtr.Size == 8 ? GetWindowLongPtr64(hWnd, nIndex) : GetWindowLongPtr32(hWnd, nIndex);
        }

        [DllImport("user32")]
        public static extern bool IsTouchWindow(IntPtr hWnd, out UInt32 ulFlags);
        public delegate Int64 SubWndProc(IntPtr hWnd, Int32 msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report why a zero handle came back.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr GetParent(IntPtr hWnd);


        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern Int32 SetWindowPos(IntPtr hWnd, Int32 hWndInsertAfter, Int32 x, Int32 y, Int32 Width, Int32 Height, Int32 flags);

        // 设置子窗口的大小，位置
        [DllImport("user32.dll")]
        public static extern Int32 MoveWindow(IntPtr hwnd, Int32 x, Int32 y, Int32 nWidth, Int32 nHeight, Boolean bRepaint);

        // 设置子父关系
        [DllImport("user32.dll")]
        public static extern Int32 SetParent(IntPtr hWndChild, IntPtr hWndParent);

        // 创建一个窗体
        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]

        public static extern IntPtr CreateWindowExW(

            Int32 dwExStyle,

            String lpClassName,

            String lpWindowName,

            Int32 dwStyle,

            Int32 x,

            Int32 y,

            Int32 nWidth,

            Int32 nHeight,

            IntPtr hWndParent,

            Int32 hMenu,

            Int32 hInstance,

            ref Int32 lpParam);

        [DllImport("user32")]
        public static extern bool RegisterTouchWindow(IntPtr hWnd, int flags);
        /// <summary>
        /// SendMessage blocks until the target window's thread has processed the message, so it
        /// waits as long as that thread does. PostMessage below only queues the message and returns
        /// at once, nonzero on success.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hwnd, int wMsg, int wParam, int lParam);

        [DllImport("user32.dll")]
        public static extern int PostMessage(IntPtr hwnd, int wMsg, int wParam, int lParam);

        /// <summary>
        /// DwmRegisterThumbnail links a destination window to a live image of a source window and
        /// returns the link in thumb. DwmUpdateThumbnailProperties then applies the struct below to
        /// it. Both return an HRESULT, zero on success.
        /// </summary>
        [DllImport("dwmapi.dll", SetLastError = true)]
        public static extern int DwmRegisterThumbnail(IntPtr dest, IntPtr src, out IntPtr thumb);

        [DllImport("dwmapi.dll")]
        public static extern int DwmUpdateThumbnailProperties(IntPtr hThumbnail, ref DWM_THUMBNAIL_PROPERTIES props);

        /// <summary>
        /// A sequential-layout class, so it is marshalled by reference and fits where a RECT
        /// pointer is expected, as in the second RedrawWindow overload.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class COMRECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;

            public COMRECT()
            {
            }

            public COMRECT(int left, int top, int right, int bottom)
            {
                this.left = left;
                this.top = top;
                this.right = right;
                this.bottom = bottom;
            }
        }
        /// <summary>
        /// Field order must match the native DWM_THUMBNAIL_PROPERTIES layout. dwFlags says which of
        /// the following fields are applied, and fVisible and fSourceClientAreaOnly are 0/1 BOOL
        /// values.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct DWM_THUMBNAIL_PROPERTIES
        {
            public int dwFlags;
            public RECT rcDestination;
            public RECT rcSource;
            public byte opacity;
            public int fVisible;
            public int fSourceClientAreaOnly;
        }
        /// <summary>
        /// 矩形窗口
        /// </summary>
        public struct RECT
        {
            /// <summary>
            /// Edges in pixels. C# structs default to sequential layout, so this matches the native
            /// RECT without an attribute.
            /// </summary>
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [DllImport("user32")]
        public static extern bool DestroyWindow(IntPtr hndw);

        // 令整个窗口无效，必须被重绘
        [DllImport("user32.dll")]
        public static extern bool InvalidateRect(IntPtr hWnd, IntPtr lpRect, bool bErase);

        // 刷新指定窗口的客户区
        [DllImport("user32.dll")]
        public static extern bool RedrawWindow(IntPtr hWnd, IntPtr lprcUpdate, IntPtr hrgnUpdate, int flags);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool UpdateWindow(IntPtr hWnd);

        /// <summary>
        /// Returns nonzero when hWnd names an existing window and 0 otherwise, including for
        /// IntPtr.Zero; PPTHwndHost.IsCLosePpt relies on this.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern Int32 IsWindow(IntPtr hWnd);

        [DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
        public static extern bool RedrawWindow(IntPtr hwnd, COMRECT rcUpdate, IntPtr hrgnUpdate, int flags);

    }
}
