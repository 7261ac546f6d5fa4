/*
 * Embeds an externally created native window in a WPF layout and defines the COPYDATASTRUCT layout
 * used for WM_COPYDATA. BjyHwndHost injects a script through SetJsCode, creates an off-screen
 * borderless form as its child window, and hands that form's handle to OpenAirPlay. A later
 * UM_PROGRESS message carries the external window's handle in lParam; WndProc then restyles and
 * reparents that window, reads its DPI and sizes it to the host, and each WM_WINDOWPOSCHANGING
 * resizes it again with the stored dpiScale. bjyHandle is shared by the resize, close, liveness
 * and destroy paths and stays zero until UM_PROGRESS arrives. TaskEx starts an action as a task.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows;
using System.Windows.Threading;

using log4net;
using System.Windows.Controls;
using System.Windows.Markup;
using HyPenAssis;
using System.Threading.Tasks;
using System.Net.Sockets;
using System.Configuration;
using System.Windows.Interop;

namespace IxvoRix
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Mirrors the native COPYDATASTRUCT, so the field order must stay dwData, cbData, lpData;
        /// lpData is marshalled as a null-terminated ANSI string.
        /// </summary>
        public struct CopyDataStruct
        {
            public IntPtr dwData;
            public int cbData;
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpData;
        }
    }

    public class OnRecordChangeEventArgs : EventArgs
    {
        public string Type { get; set; }
    }

    public class OnRtmpChangeEventArgs : EventArgs
    {
        public string Type { get; set; }
    }

    public class BjyHwndHost : HwndHost
    {
        private const int GWL_STYLE = -16;
        private const int WS_POPUP = unchecked((int)0x80000000);
        private const int WS_CHILD = 0x40000000;
        private const int WS_VISIBLE = 0x10000000;
        private const int WS_CLIPCHILDREN = 0x02000000;
        private const int WS_CLIPSIBLINGS = 0x04000000;
        private const int WS_CAPTION = 0x00C00000;
        private const int WM_CLOSE = 0x0010;
        private const int WM_WINDOWPOSCHANGING = 0x0046;
        private const int UM_PROGRESS = 0x04C1;

        /// <summary>
        /// The intermediate form becomes the hosted child window, and the external window is later
        /// parented under it.
        /// </summary>
        public BackForm _form;
        public IntPtr bjyHandle;
        public string bjyParam;

        public double bjyWidth;
        public double bjyHeight;
        private ILog logger = LogManager.GetLogger("BjyHwndHost");
        /// <summary>
        /// A fixed 1970 reference that BuildWindowCore subtracts from the local now to get a
        /// seconds count for the script URL.
        /// </summary>
        private DateTime old = new DateTime(1970, 1, 1);

        [DllImport("Libcef.dll", CharSet = CharSet.Unicode)]
        public static extern int OpenAirPlay(IntPtr hWndParent, string param);
        [DllImport("Libcef.dll", CharSet = CharSet.Unicode)]
        public static extern void SetJsCode(string param);

        [DllImport("user32.dll")]
        public static extern int GetDpiForWindow(IntPtr hwnd);

        [DllImport("Libcef.dll", CharSet = CharSet.Unicode)]
        public static extern int GetWindowDpi(IntPtr hwnd);

        /// <summary>
        /// Physical pixels per WPF unit for the external window. It stays 1.0 until UM_PROGRESS
        /// reads the DPI, so earlier resizes use unscaled sizes.
        /// </summary>
        private float dpiScale = 1.0f;
        private int dpi = -1;
        // hwndParent 父窗口的句柄
        // 在此方法中创建子窗口
        protected override HandleRef BuildWindowCore(HandleRef hwndParent)
        {
            try
            {
                // Whole seconds since 1970, appended to the script URL so the URL differs from one
                // build to the next.
                int k = Convert.ToInt32((DateTime.Now - old).TotalSeconds);

                var urlParam = "port=" + LauncherWindow.WS_PORT;
                string jsParam = "";
                // Builds the statement var js_path="<HTTPS_URL><scriptUrl
                // setting><k>&port=<WS_PORT>"; which is placed in front of the script file's text.
                var js = "var js_path=\"" + App.HTTPS_URL + ConfigurationManager.AppSettings["scriptUrl"] + k + "&" + urlParam + "\";";
                logger.Info("MainWindow_App.JS_PATH" + js);
                // When the script file is missing, only the error is logged and SetJsCode still
                // receives an empty string.
                if (File.Exists(App.JS_PATH))
                {
                    jsParam = js + File.ReadAllText(App.JS_PATH);
                }
                else
                {
                    logger.Error(App.JS_PATH + "文件不存在");
                }

                logger.Info("加载js" + jsParam);
                SetJsCode(jsParam);//加载js
            }
            catch (Exception e)
            {
                // An injection failure shows a message box, but window creation continues below.
                MessageBox.Show("注入JS异常:" + e.Message + ", \n" + e.StackTrace, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
            }


            _form = new BackForm();

            // The form is minimized, borderless and placed at -4000,-4000 so it is not seen as a
            // top-level window before SetParent makes it a child.
            _form.Top = -4000;
            _form.Left = -4000;
            _form.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            _form.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;

            // Style bits are only added to the old style, read as a 32-bit value; HwndHost
            // requires the returned window to be a child of hwndParent, hence WS_CHILD.
            var oldStyle = ((IntPtr)NativeMethods.GetWindowLongPtr(_form.Handle, GWL_STYLE)).ToInt32();
            NativeMethods.SetWindowLongPtr(
                _form.Handle,
                GWL_STYLE,
                (IntPtr)(oldStyle | WS_CHILD | WS_VISIBLE | WS_CLIPCHILDREN | WS_CLIPSIBLINGS));

            NativeMethods.SetParent(_form.Handle, hwndParent.Handle);

            // OpenAirPlay gets the form handle and bjyParam; the external window's own handle
            // comes back later through UM_PROGRESS.
            OpenAirPlay(_form.Handle, bjyParam);
            Window.GetWindow(this).Activate();
            return new HandleRef(this, _form.Handle);
        }

        #region 窗口消息事件处理
        protected override IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Base handling runs first and its result is returned unchanged; the branches below
            // only add side effects.
            IntPtr result = base.WndProc(hwnd, msg, wParam, lParam, ref handled);
            if (msg == WM_WINDOWPOSCHANGING) //WindowChange
            {
                double h = this.ActualHeight;
                double w = this.ActualWidth;
                var main_form = Window.GetWindow(this);
                var curPointWindow = this.TranslatePoint(new Point(0, 0), main_form);

                // The resize is queued on the dispatcher with sizes captured now; 800 by 600 units
                // with dpiScale 1.5 moves the window to 0,0 at 1200 by 900 pixels.
                Action a = new Action(() =>
                {
                    w *= dpiScale;
                    h *= dpiScale;
                    int ww = (int)w, hh = (int)h;

                    NativeMethods.MoveWindow(bjyHandle, 0, 0, ww, hh, true);
                });
                Application.Current.Dispatcher.BeginInvoke(a);
            }
            else if (msg == UM_PROGRESS)
            {
                bjyHandle = lParam;

                int oldBjyStyle = ((IntPtr)NativeMethods.GetWindowLongPtr(bjyHandle, GWL_STYLE)).ToInt32();
                // Popup and caption bits are cleared before the child bits are added, which turns
                // the external top-level window into a frameless child.
                int newBjyStyle = oldBjyStyle & (~WS_POPUP) & (~WS_CAPTION);
                NativeMethods.SetWindowLongPtr(bjyHandle, GWL_STYLE, (IntPtr)(newBjyStyle | WS_CHILD | WS_VISIBLE | WS_CLIPCHILDREN | WS_CLIPSIBLINGS));
 
                // Parents the external window under the hosted window that received this message.
                int setParent = NativeMethods.SetParent(bjyHandle, hwnd);
                logger.Debug("Bjy SetParent: " + setParent);
                try
                {
                    // The DPI comes from the native library; if the call throws, 96 is assumed for
                    // a scale of 1.0, while 144 would give 1.5.
                    dpi = GetWindowDpi(bjyHandle);
                    logger.Debug("bjyHandle dpi=" + dpi);
                }
                catch (Exception e)
                {
                    dpi = 96;
                    logger.Error("Bjy:GetDpiForWindow Error:" + e.Message + "\n" + e.StackTrace);
                }
                dpiScale = dpi / 96.0f;
                logger.Debug("Bjy UM_PROGRESS:dpi=" + dpi + ", dpiScale=" + dpiScale);

                double h = this.ActualHeight * dpiScale;
                double w = this.ActualWidth * dpiScale;
                // The pixel size is also kept in the public bjyWidth and bjyHeight fields.
                bjyHeight = h;
                bjyWidth = w;

                logger.Debug(String.Format("Bjy UM_PROGRESS: ActualWidth={0}, ActualHeight={1}, w={2}, h={3}", this.ActualWidth, this.ActualHeight, w, h));
                var main_form = Window.GetWindow(this);
                var curPointWindow = this.TranslatePoint(new Point(0, 0), main_form);

                NativeMethods.MoveWindow(bjyHandle, 0, 0, (int)w, (int)h, true);

            }
            return result;
        }
        #endregion

        // 释放窗口资源的方法，此处释放所创建的窗口
        protected override void DestroyWindowCore(HandleRef hwnd)
        {
            try
            {
                // The external window is destroyed first and the intermediate form is disposed
                // after it; errors are logged rather than thrown out of WPF teardown.
                NativeMethods.DestroyWindow(bjyHandle);
                if (_form != null)
                {
                    _form.Dispose();
                }
            }
            catch (Exception e)
            {
                logger.Error("Bjy DestroyWindowCore:" + e.Message + "\n" + e.StackTrace);
            }
        }

        public int CloseBjyHwnd()
        {
            // Sends WM_CLOSE synchronously and returns the window's reply.
            return NativeMethods.SendMessage(bjyHandle, WM_CLOSE, 0, 0);
        }

        public bool IsBjyWindowOpen()
        {
            // True only while bjyHandle names an existing window, so it is false while the handle
            // is still zero.
            return NativeMethods.IsWindow(bjyHandle) != 0;
        }
    }

    public class TaskEx : Task
    {
        public TaskEx(Action a) : base(a) { }

        /// <summary>
        /// Starts the action on the default scheduler but returns no task, so callers cannot wait
        /// on it or observe its exceptions.
        /// </summary>
        public static void Run(Action a)
        {
            new Task(a).Start();
        }
    }
}
