/*
 * Gathers Win32 constants and P/Invoke declarations for window styles, layered transparency,
 * custom window regions, reparenting and positioning, touch registration, redraw and DWM
 * thumbnails. The class holds no state; callers pass their own window handles. SetWindowLongPtr
 * and GetWindowLongPtr check IntPtr.Size on each call, then route to the 64-bit Ptr entry points
 * or to the 32-bit GetWindowLongW/SetWindowLongW ones. This is needed because user32 exports the
 * Ptr variants only in 64-bit builds.
 */
using System;
using System.Runtime.InteropServices;

namespace IxvoRix
{
    public class NativeMethods
    {
        /// <summary>
        /// WS_EX_ values belong in the extended style read and written through GWL_EXSTYLE; WS_
        /// values belong in GWL_STYLE.
        /// </summary>
        public const int WS_EX_TRANSPARENT = 0x00000020;
        public const int WS_CAPTION = 0x00C00000;
        /// <summary>
        /// The window has a window menu on its title bar. The WS_CAPTION style must also be specified.
        /// </summary>
        public const int WS_SYSMENU = 0x00080000;
        /// <summary>
        /// The extended style must include WS_EX_LAYERED before SetLayeredWindowAttributes has any
        /// effect on a window. It has the same numeric value as WS_SYSMENU but lives in the other
        /// style word.
        /// </summary>
        public const int WS_EX_LAYERED = 0x00080000;
        /// <summary>
        /// Flags for SetLayeredWindowAttributes: LWA_ALPHA applies the alpha byte, and LWA_COLORKEY
        /// makes pixels of colorKey transparent. Combined with OR they give 3, and both apply.
        /// </summary>
        public const int LWA_ALPHA = 0x2;
        public const int LWA_COLORKEY = 0x1;
        /// <summary>
        /// Negative offsets passed as the index to GetWindowLong, SetWindowLong and their Ptr
        /// wrappers to select the style or extended-style word.
        /// </summary>
        public const int GWL_STYLE = -16;
        public const int GWL_EXSTYLE = -20;
        public const int WM_NCHITTEST = 0x0084;
        public const int UM_PROGRESS = 1217;


        /// <summary>
        /// Declared void, so the previous style value is discarded; SetWindowLongPtr below returns
        /// it instead.
        /// </summary>
        [DllImport("User32.DLL", EntryPoint = "SetWindowLong")]
        public static extern void SetWindowLong(IntPtr handle, int oldStyle, int newStyle);

        [DllImport("User32.DLL", EntryPoint = "GetWindowLong")]
        public static extern int GetWindowLong(IntPtr handle, int style);

        /// <summary>
        /// 重置窗体区域
        /// </summary>
        /// <param name="handle">句柄</param>
        /// <param name="handleRegion">矩形区域</param>
        /// <param name="regraw"></param>
        /// <returns></returns>
        [DllImport("User32.DLL", EntryPoint = "SetWindowRgn")]
        public static extern int SetWindowRgn(IntPtr handle, IntPtr handleRegion, bool regraw);
        //参数1：窗口的句柄，参数2：修改后的窗口区域[矩形]

        /// <summary>
        /// 创建矩形区域
        /// </summary>
        /// <param name="x1">做上角x坐标</param>
        /// <param name="y1">左上角y坐标</param>
        /// <param name="x2">右下角x坐标</param>
        /// <param name="y2">右下角y坐标</param>
        /// <param name="width">横向椭圆直径</param>
        /// <param name="height">纵向椭圆直径</param>
        /// <returns></returns>
        [DllImport("gdi32.dll", EntryPoint = "CreateRoundRectRgn")]
        public static extern IntPtr CreateRoundRectRgn(int x1, int y1, int x2, int y2, int width, int height);
        //参数1：左上角x坐标，参数2：左上角y坐标，参数3：右下角x坐标，参数4：右下角y坐标，
        //参数5：横向椭圆直径，参数6：纵向椭圆直径。

        [DllImport("User32.DLL", EntryPoint = "SetLayeredWindowAttributes")]
        public static extern bool SetLayeredWindowAttributes(IntPtr handle, uint colorKey, byte alpha, int flags);

        [DllImport("user32.dll", EntryPoint = "FindWindowEx")]
        public static extern IntPtr FindWindowEx(IntPtr parentHWnd,
               IntPtr childAfterHWnd, string className, string windowTitle);

        /// <summary>
        /// Window-procedure signature for the lpPrevWndFunc argument of CallWindowProc.
        /// </summary>
        public delegate long SubWndProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", EntryPoint = "CallWindowProc")]
        public static extern IntPtr CallWindowProc(SubWndProc lpPrevWndFunc, IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);



        /// <summary>
        /// In a 64-bit process IntPtr.Size is 8, and SetWindowLongPtrW is called with the full
        /// pointer. In a 32-bit process the value is narrowed with ToInt32 and passed to
        /// SetWindowLongW. Either way the previous value is returned, widened to long.
        /// </summary>
        public static long SetWindowLongPtr(IntPtr hwnd, int index, IntPtr dwNewLong)
        {
            if (IntPtr.Size == 8)
                return SetWindowLongPtr64(hwnd, index, dwNewLong).ToInt64();
            return SetWindowLong32(hwnd, index, dwNewLong.ToInt32());
        }

        [DllImport("user32.dll", EntryPoint = "SetWindowLongW")]
        private static extern int SetWindowLong32(IntPtr hwnd, int index, int dwNewLong);

        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtrW")]
        private static extern IntPtr SetWindowLongPtr64(IntPtr hwnd, int index, IntPtr dwNewLong);


        /// <summary>
        /// GetWindowLongPtr
        /// </summary>
        /// <param name="hWnd">窗口句柄</param>
        /// <param name="nIndex">offset to value to get</param>
        /// <returns>value at given offset</returns>
        public static IntPtr GetWindowLongPtr(IntPtr hWnd, int nIndex)
        {
            // Same size check as SetWindowLongPtr. GetWindowLong32 is declared to return IntPtr,
            // so both branches yield a pointer-sized result.
            return IntPtr.Size == 8 ? GetWindowLongPtr64(hWnd, nIndex) : GetWindowLong32(hWnd, nIndex);
        }

        [DllImport("user32.dll", EntryPoint = "GetWindowLongW")]
        private extern static IntPtr GetWindowLong32(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", EntryPoint = "GetWindowLongPtrW")]
        private extern static IntPtr GetWindowLongPtr64(IntPtr hWnd, int nIndex);

        [DllImport("user32")]
        public static extern bool IsTouchWindow(IntPtr hWnd,
                                        out uint ulFlags);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr GetParent(IntPtr hWnd);

        /// <summary>
        /// hWndInsertAfter is an int, so special placement values such as -1 can be passed directly
        /// rather than as handles.
        /// </summary>
        [DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern int SetWindowPos(IntPtr hWnd, int hWndInsertAfter, int x, int y, int Width, int Height, int flags);

        [DllImport("user32.dll")]
        public static extern int MoveWindow(IntPtr hwnd, int x, int y, int nWidth, int nHeight, bool bRepaint);

        //设置窗体父子
        [DllImport("user32.dll")]
        public static extern int SetParent(IntPtr hWndChild, IntPtr hWndParent);

        [DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        public static extern IntPtr CreateWindowExW(int dwExStyle, string lpClassName, string lpWindowName, int dwStyle, int x, int y, int nWidth, int nHeight, IntPtr hWndParent, int hMenu, int hInstance, ref int lpParam);

        [DllImport("user32")]
        public static extern bool RegisterTouchWindow(IntPtr hWnd, int flags);

        /// <summary>
        /// Plain integer-parameter overload, separate from the CopyDataStruct overload that App
        /// uses for WM_COPYDATA.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hwnd, int wMsg, int wParam, int lParam);

        /// <summary>
        /// Returns an HRESULT, where 0 means success. The thumb handle it outputs is what
        /// DwmUpdateThumbnailProperties expects as its first argument.
        /// </summary>
        [DllImport("dwmapi.dll", SetLastError = true)]
        public static extern int DwmRegisterThumbnail(IntPtr dest, IntPtr src, out IntPtr thumb);

        [DllImport("dwmapi.dll")]
        public static extern int DwmUpdateThumbnailProperties(IntPtr hThumbnail, ref DWM_THUMBNAIL_PROPERTIES props);
        /// <summary>
        /// Sequential layout mirrors the native struct. dwFlags selects which of the following
        /// fields DWM applies, and fVisible and fSourceClientAreaOnly are ints because the native
        /// fields are 4-byte BOOLs.
        /// </summary>
        [StructLayoutAttribute(LayoutKind.Sequential)]
        public struct DWM_THUMBNAIL_PROPERTIES
        {
            public int dwFlags;
            public RECT rcDestination;
            public RECT rcSource;
            public byte opacity;
            public int fVisible;
            public int fSourceClientAreaOnly;
        }

        [StructLayoutAttribute(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [DllImport("user32")]
        public static extern bool DestroyWindow(System.IntPtr hndw);

        [DllImport("user32.dll")]
        public static extern bool InvalidateRect(IntPtr hWnd, IntPtr lpRect, bool bErase);

        [DllImport("user32.dll")]
        public static extern bool RedrawWindow(IntPtr hWnd, IntPtr lprcUpdate, IntPtr hrgnUpdate, int flags);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool UpdateWindow(IntPtr hWnd);


        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int IsWindow(IntPtr hWnd);

        /// <summary>
        /// This overload takes a COMRECT class, which is marshalled by reference, so passing null
        /// asks for the whole window to be redrawn.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        public static extern bool RedrawWindow(
           IntPtr hwnd,
           COMRECT rcUpdate,
           IntPtr hrgnUpdate,
           int flags
         );
        /// <summary>
        /// A reference-type rectangle for the RedrawWindow overload above. The parameterless
        /// constructor leaves all four edges at 0.
        /// </summary>
        [StructLayoutAttribute(LayoutKind.Sequential)]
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
    }
}
