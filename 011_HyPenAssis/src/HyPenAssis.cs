/*
 * Connects a digital pen through the native DigitNoteController library and turns its real-time
 * samples into Windows mouse input or events. GetHyPenAssis returns the single instance; Init
 * registers the connect and sample callbacks, StartTimer polls every two seconds to connect or
 * reconnect, and Dispose stops polling and disconnects. Every sample enters
 * ProgressCallbackForRealTimePenDatasCSharp, which drops it while IsClose is true. Otherwise,
 * chosen by the static ChangeType, it scales the pen page onto a screen area, converts pixels to
 * the 0–65536 range and calls MouseMove, MouseLeftDown or MouseLeftUp, or it raises events. The
 * static fields are shared state set by callers: target areas, the visible band of the page,
 * calibration lists and the last pressure. In wrapai mode CreateCanvasPic finds feature points,
 * the user taps each one, and InitializePosition fits the WacomApi mapping that later samples go
 * through.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using HyPenAssis.Helper;
namespace HyPenAssis
{
    /// <summary>
    /// Singleton whose instance members manage the connection and whose static members hold the
    /// mapping state and the sample handler; the static handler reaches the instance only through
    /// _this, so Init must run before any sample is processed.
    /// </summary>
    public class HyPenAssis
    {
        #region 从C++端得到的数据
        /// <summary>
        /// Each delegate type matches a function pointer handed to the native controller library
        /// and uses the stdcall convention, so its parameter list must match the native side
        /// exactly.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void ProgressCallbackForConnectDeviceSuccess(string deviceBleMac, string deviceBleName);

        /// <summary>
        /// Carries one real-time sample: pen coordinates on the pen page, scaled by
        /// PEN_CANVAS_WIDTH and PEN_CANVAS_HEIGHT, and a pressure that the handler compares against
        /// 30 to find pen-down and pen-up.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void ProgressCallbackForRealTimePenDatas(int x, int y, int preasure);

        /// <summary>
        /// The search and upload callback types go with the matching setters below; Init registers
        /// only the connect-success and real-time callbacks.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void ProgressCallbackForSearchDevice(string deviceBleMac, string deviceBleName, int rssi);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void ProgressCallbackForUploadFilePenData(int x, int y, int preasure);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void ProgressCallbackForUploadFileStatus(int speed, int percentage, int totalSize);
        #endregion

        #region 全局及赋值
        /// <summary>
        /// 定义实时获取的数据
        /// </summary>
        private static ProgressCallbackForRealTimePenDatas stProgressCallbackForRealTimePenDatas;
        /// <summary>
        /// Raised once per scroll when a wrap or wrapai sample falls outside the visible band, with
        /// Top set to that sample's fraction of the pen page height.
        /// </summary>
        public static event PenLocationChangedEventHandler OnPenLocationChange;
        public static event PenLocationChangedEventHandler OnPenLocationLeftChange;
        /// <summary>
        /// Raised on the first pen-down of calibrated wrapai drawing after HasAILocate was set; the
        /// handler clears HasAILocate first, so it fires once per locate.
        /// </summary>
        public static event FirstMouseDownAfterAiLoacteHandler OnFirstMouseDownAfterAiLoacte;
        /// <summary>
        /// 定义连接设备成功的回调
        /// </summary>
        private static ProgressCallbackForConnectDeviceSuccess stProgressCallbackForConnectDeviceSuccess;

        private TStyleCallBack styleCallBack;

        /// <summary>
        /// Pen page extent in raw device units; every mode divides a raw coordinate by these to get
        /// a page fraction, e.g. x = 10500 is half of 21000.
        /// </summary>
        public static readonly int PEN_CANVAS_WIDTH = 21000;
        public static readonly int PEN_CANVAS_HEIGHT = 29700;

        /// <summary>
        /// _this is the instance the static sample handler reads IsClose and ScrollEnd from and is
        /// set only by Init, while hypenAssis is the lazily created singleton.
        /// </summary>
        private static HyPenAssis _this = null;
        private static HyPenAssis hypenAssis = null;
        /// <summary>
        /// Reconnect timer; null means polling is stopped, and ConnectTimerInvoker checks this
        /// under the lock, so a tick that starts after DisTimer or Dispose does nothing.
        /// </summary>
        public System.Threading.Timer timer;

        /// <summary>
        /// Starts true, so the real-time handler drops every sample until a caller sets it to
        /// false.
        /// </summary>
        public bool IsClose { get; set; } = true;

        /// <summary>
        /// Rotation used only in auto mode with Direction "horizontal"; at -π/2, cos is about 0 and
        /// sin is -1, so a normalized point (tx, ty) becomes about (ty, 65536 − tx).
        /// </summary>
        public static double AngleHude = -Math.PI / 2.0;//绑定笔横竖画布的弧度
        /// <summary>
        /// Raised on connect and disconnect; ConnectTimerInvoker raises it on a thread-pool thread,
        /// so handlers that touch UI must marshal to the UI thread.
        /// </summary>
        public event PenStatusChangedEventHandler OnPenStatusChange;
        /// <summary>
        /// Raised only in answer mode with isInkCanvas false, carrying the point in answer-area
        /// pixels and Status 1 for pen-down, -1 for pen-up and 0 otherwise.
        /// </summary>
        public static event PointStatusChangedEventHandler OnPointStatusChange;
        /// <summary>
        /// Only "horizontal" changes behavior, and only in auto mode; any other value uses the
        /// unrotated mapping.
        /// </summary>
        public static string Direction = "vertical";//画布方向
        /// <summary>
        /// Matched by exact string in the sample handler; a value other than auto, wrapai, wrap,
        /// wrapwhite, answer or answerimg makes the handler ignore every sample.
        /// </summary>
        public static string ChangeType = "wrap";//转换模式：auto自动模式，wrap/wrapai换行模式，answer/answerimg题目模式
        /// <summary>
        /// Receives raw pen points, after OffsetX and OffsetY in wrap modes, that arrive while
        /// ScrollEnd is false; those points produce no mouse input.
        /// </summary>
        public static List<Point> PointLst = new List<Point>();//存储过滤完后的有效点
        /// <summary>
        /// Read only in answer mode: true drives the mouse, false raises OnPointStatusChange
        /// instead.
        /// </summary>
        public static bool isInkCanvas = true;//保证后面的点转换与前面的一致
        /// <summary>
        /// When non-empty, Connect targets this address with connectDeviceByMac; when empty it
        /// calls connectDevice.
        /// </summary>
        public static string MacAddr = "";//存储当前设备的压感笔mac地址
        /// <summary>
        /// Added to the raw pen coordinates before anything else, and only in wrap and wrapwhite
        /// modes.
        /// </summary>
        public static int OffsetX = 0;
        public static int OffsetY = 0;
        public static int MoveSkipX = 0;
        public static int MoveSkipY = 0;
        public static string AiType = "";//智能定位方式：one按课件原图定位，其余按屏幕截图定位
        public static bool HasAILocate = false;//智能定位已完成，尚未落笔
        /// <summary>
        /// Applied in CreateCanvasPic only to feature points found in a supplied picture, never to
        /// points found in the screenshot.
        /// </summary>
        public static double scalSize = 1;//课件原图到屏幕的缩放比例

        #region dll函数
        /// <summary>
        /// 设置连接设备成功的获取数据回调函数
        /// </summary>
        /// <param name="stProgressCallbackForConnectDeviceSuccess">连接成功回调函数指针</param>
        [DllImport("DigitNoteController.dll")]
        public static extern void SetCallBackForConnectDeviceSuccess(
            [MarshalAs(UnmanagedType.FunctionPtr)] ProgressCallbackForConnectDeviceSuccess stProgressCallbackForConnectDeviceSuccess);

        /// <summary>
        /// 设置实时获取数据回调函数
        /// </summary>
        /// <param name="stProgressCallbackForRealTimePenDatas">实时笔数据回调函数指针</param>
        [DllImport("DigitNoteController.dll")]
        public static extern void SetCallBackForRealTimePenDatas(
            [MarshalAs(UnmanagedType.FunctionPtr)] ProgressCallbackForRealTimePenDatas stProgressCallbackForRealTimePenDatas);


        /// <summary>
        /// 设置下载文件状态回调函数
        /// </summary>
        /// <param name="stProgressCallbackForUploadFileStatus">下载文件状态回调函数指针</param>
        [DllImport("DigitNoteController.dll")]
        public static extern void SetCallBackForUploadFileStatus(
            [MarshalAs(UnmanagedType.FunctionPtr)] ProgressCallbackForUploadFileStatus stProgressCallbackForUploadFileStatus);


        /// <summary>
        /// 设置下载文件点数据回调函数
        /// </summary>
        /// <param name="stProgressCallbackForUploadFilePenData">下载文件笔数据回调函数指针</param>
        [DllImport("DigitNoteController.dll")]
        public static extern void SetCallBackForUploadFilePenData(
            [MarshalAs(UnmanagedType.FunctionPtr)] ProgressCallbackForUploadFilePenData stProgressCallbackForUploadFilePenData);

        /// <summary>
        ///设置搜索设备回调函数
        /// </summary>
        /// <param name="stProgressCallbackForSearchDevice">搜索回调函数指针</param>
        [DllImport("DigitNoteController.dll")]
        public static extern void SetCallBackForSearchDevice(
            [MarshalAs(UnmanagedType.FunctionPtr)] ProgressCallbackForSearchDevice stProgressCallbackForSearchDevice);

        /// <summary>
        /// 打开连接
        /// </summary>
        /// <returns> =0/
        /// < 0</returns>
        [DllImport("DigitNoteController.dll")]

        public static extern int openPort();

        /// <summary>
        /// 切换到实时模式
        /// </summary>
        /// <returns>/=0/< 0</returns>
        [DllImport("DigitNoteController.dll")]
        public static extern int switchToRealTimeMode();
        /// <summary>
        /// 切换到文件传输模式
        /// </summary>
        /// <returns> /
        /// = 0/< 0</returns>
        [DllImport("DigitNoteController.dll")]
        public static extern int switchToUploadMode();
        /// <summary>
        /// 传输设备里最老的文件
        /// </summary>
        /// <returns> < 0 /
        /// = 0 /
        /// > 0</returns>
        [DllImport("DigitNoteController.dll")]
        public static extern int transferOldestFile();
        /// <summary>
        /// 查询设备文件个数
        /// </summary>
        /// <param name="fileConut">设备文件个数文件大小</param>
        /// <returns>/= 0/< 0</returns>
        [DllImport("DigitNoteController.dll")]
        public static extern int queryFileConut(ref int fileConut);




        /// <summary>
        /// 传输最新的文件
        /// </summary>
        /// <returns>/= 0/< 0</returns>
        [DllImport("DigitNoteController.dll")]
        public static extern int transferNewestFile();

        /// <summary>
        /// 获取一个传输完成的文件长度和时间
        /// </summary>
        /// <param name="fileSize">文件文件大小</param>
        /// <param name="fileDateTime">文件每个点的时间</param>
        /// <returns> = 0/< 0</returns>
        [DllImport("DigitNoteController.dll")]
        public static extern int getUploadFileInfo(ref int fileSize, ref int fileDateTime);
        /// <summary>
        /// 停止传输
        /// </summary>
        /// <returns>/= 0/< 0</returns>
        [DllImport("DigitNoteController.dll")]
        public static extern int stopTransfer();
        /// <summary>
        /// 设备开始传输
        /// </summary>
        /// <returns>/= 0/< 0</returns>
        [DllImport("DigitNoteController.dll")]
        public static extern int GetUploadFile();
        /// <summary>
        /// 删除一个新文件
        /// </summary>
        /// <returns>/= 0/< 0</returns>
        [DllImport("DigitNoteController.dll")]
        public static extern int deleteUploadFile();

        //设备信息
        /// <summary>
        /// 获取设备绑定信息（两种方式取决于利用的蓝牙klib还是D2XX)
        /// </summary>
        /// <param name="dgBleName">设备绑定名称</param>
        /// <param name="dgBleMac">设备绑定Mac</param>
        /// <returns>= 0/< 0</returns>
        [DllImport("DigitNoteController.dll")]
        public static extern int getDGBleInfo(
            ref byte dgBleName,
            ref byte dgBleMac);
        /// <summary>
        /// 获取设备版本信息
        /// </summary>
        /// <param name="dgVersion">设备版本信息</param>
        /// <returns> = 0/< 0</returns>
        [DllImport("DigitNoteController.dll")]
        public static extern int getDGVersion(ref byte dgVersion);

        /// <summary>
        /// 设置蓝牙名称
        /// </summary>
        /// <param name="deBleName">蓝牙名称</param>
        /// <returns> = 0/< 0</returns>
        [DllImport("DigitNoteController.dll")]
        public static extern int setDGBleName(ref byte deBleName);

        /// <summary>
        /// 连接搜到的第一个设备
        /// </summary>
        /// <returns> >= 0/< 0</returns>
        [DllImport("DigitNoteController.dll")]
        public static extern int connectDevice();

        [DllImport("DigitNoteController.dll")]
        public static extern int disconnectDevice(ref byte deviceBleMac, ref byte deviceBleName);


        /// <summary>
        /// 获取设备绑定的蓝牙信息（两种方式取决于利用的蓝牙klib还是D2XX)
        /// </summary>
        /// <param name="deviceBleMac">设备mac地址</param>
        /// <param name="deviceBleName">设备名称</param>
        /// <returns> >= 0/
        /// < 0</returns>
        [DllImport("DigitNoteController.dll")]
        public static extern int getDeviceBleInfo(
            ref byte deviceBleMac,
            ref byte deviceBleName);


        /// <summary>
        /// 获取设备的系统时间
        /// </summary>
        /// <param name="deviceDataTime">设备的系统时间（秒）</param>
        /// <returns>/= 0/< 0</returns>
        [DllImport("DigitNoteController.dll")]
        public static extern int getDeviceDataTimeWithSecond(ref int deviceDataTime);

        /// <summary>
        /// 获取设备的设备名称
        /// </summary>
        /// <param name="deviceName">设备名称 长度为48个字节</param>
        /// <returns>/= 0/< 0</returns>
        [DllImport("DigitNoteController.dll")]
        public static extern int getDeviceName(ref byte deviceName);


        /// <summary>
        /// 获取设备的蓝牙固件和mcu固件版本信息
        /// </summary>
        /// <param name="bleVersion">蓝牙固件版本</param>
        /// <param name="mcuVersion">mcu固件版本</param>
        /// <returns>/= 0/< 0</returns>
        [DllImport("DigitNoteController.dll")]
        public static extern int getDeviceFirmwareVersion(ref byte bleVersion, ref byte mcuVersion);



        /// <summary>
        /// 获取的电池状态
        /// </summary>
        /// <param name="batteryPercentage"> 电池状态信息（0 到 100）</param>
        /// <param name="batteryState">充电状态信息（0-4）</param>
        /// <returns>/= 0/< 0</returns>
        [DllImport("DigitNoteController.dll")]
        public static extern int getDeviceBatteryState(ref int batteryPercentage, ref int batteryState);
        /// <summary>
        /// 设置设备的系统时间
        /// </summary>
        /// <param name="dataTimeWithSeconde">设置的系统时间（秒）</param>
        [DllImport("DigitNoteController.dll")]
        public static extern int setDeviceDateTimeWithSecond(int dataTimeWithSeconde);

        /// <summary>
        /// 设置设备的设备名称
        /// </summary>
        /// <param name="deviceName">设备名称 长度为48个字节</param>
        [DllImport("DigitNoteController.dll")]
        public static extern int setDeviceName(ref byte deviceName);

        /// <summary>
        /// 设备复位
        /// </summary>
        /// <returns>/= 0/< 0</returns>
        [DllImport("DigitNoteController.dll")]
        public static extern int hardwareReset();
        /// <summary>
        /// 设备出厂复位
        /// </summary>
        /// <returns>/= 0/< 0</returns>
        [DllImport("DigitNoteController.dll")]
        public static extern int factoryReset();
        //文件加密
        /// <summary>
        /// 打开设备的加密功能
        /// </summary>
        /// <param name="key">设置密钥，每次传输的文件数据都会和密钥进行XOR运算</param>
        /// <returns>/= 0/< 0</returns>
        [DllImport("DigitNoteController.dll")]
        public static extern int openFileEncryptionWithKey(ref byte key);
        /// <summary>
        /// 关闭加密
        /// </summary>
        /// <param name="key">密钥（与开启加密时设置的一致）</param>
        /// <returns>/= 0/< 0</returns>
        [DllImport("DigitNoteController.dll")]
        public static extern int closeFileEncryptionByKey(ref byte key);

        /// <summary>
        /// 验证密钥（下载已加密的文件需要验证）
        /// </summary>
        /// <param name="key">密钥（与开启加密时设置的一致）</param>
        /// <returns>/= 0/< 0</returns>
        [DllImport("DigitNoteController.dll")]
        public static extern int verifyFileEncryptionByKey(ref byte key);
        /// <summary>
        /// 查询设备加密状态
        /// </summary>
        /// <param name="FileEncryptStatus">设备加密状态(未加密/
        ///  已加密）</param>
        /// <returns>/= 0/< 0</returns>
        [DllImport("DigitNoteController.dll")]
        public static extern int queryFileEncryptionStatus(ref int FileEncryptStatus);

        //蓝牙连接
        /// <summary>
        /// 连接一个mac指定的
        /// </summary>
        /// <param name="macAddr">mac地址</param>
        /// <returns> >= 0/< 0</returns>
        [DllImport("DigitNoteController.dll")]
        public static extern int connectDeviceByMac(ref byte macAddr);

        /// <summary>
        /// 开启搜索设备（同时清空当前搜索的设备列表）
        /// </summary>
        /// <returns> >= 0/< 0</returns>
        [DllImport("DigitNoteController.dll")]
        public static extern int searchDevice();

        //获取设备的SN
        /// <summary>
        /// 获取设备的SN
        /// </summary>
        /// <param name="deviceSN">设备的SN 长度为4个字节</param>
        /// <returns< 0</returns>
        [DllImport("DigitNoteController.dll")]
        public static extern int getDeviceSN(
            ref byte deviceSN);



        /// <summary>
        /// 设置设备的SN,最高位为0非法。
        /// </summary>
        /// <param name="deviceSN">设备的SN 长度为4个字节</param>
        /// <returns>/= 0/< 0</returns>
        [DllImport("DigitNoteController.dll")]
        public static extern int setDeviceSN(ref byte deviceSN);
        #endregion
        #endregion

        #region 笔连接

        /// <summary>
        /// 判断压感笔是否连接
        /// </summary>
        public bool IsPenConnected { set; get; }

        /// <summary>
        /// Scroll gate for wrap modes: set false when a sample leaves the visible band and true
        /// again once an in-band sample meets one of the reset conditions; while false, in-band
        /// samples are buffered rather than drawn.
        /// </summary>
        public bool ScrollEnd = true;

        /// <summary>
        /// Serializes timer ticks, since System.Threading.Timer can start a new callback while the
        /// previous one is still running.
        /// </summary>
        object locker = new object();
        public static bool IsBeforeAnswerConnected { set; get; } = false;

        /// <summary>
        /// 构造
        /// </summary>
        private HyPenAssis()
        {

        }

        /// <summary>
        /// 获取单例对象
        /// </summary>
        /// <returns></returns>
        public static HyPenAssis GetHyPenAssis()
        {
            // Created on the first call and reused afterwards; construction registers nothing, so
            // callers still need Init.
            if (hypenAssis == null)
            {
                hypenAssis = new HyPenAssis();
            }
            return hypenAssis;
        }

        /// <summary>
        /// Sets _this before registering, so the static handler finds it set once the native side
        /// can call back. The delegates are kept in static fields so they stay reachable while
        /// native code holds their function pointers; a delegate referenced only by native code can
        /// be garbage-collected.
        /// </summary>
        public void Init()
        {
            _this = this;
            stProgressCallbackForConnectDeviceSuccess = ProgressCallbackForConnectDeviceSuccesskCSharp;
            SetCallBackForConnectDeviceSuccess(stProgressCallbackForConnectDeviceSuccess);
            stProgressCallbackForRealTimePenDatas = ProgressCallbackForRealTimePenDatasCSharp;
            SetCallBackForRealTimePenDatas(stProgressCallbackForRealTimePenDatas);
        }

        /// <summary>
        /// Stops reconnect polling without disconnecting the pen; StartTimer can create a new timer
        /// afterwards.
        /// </summary>
        public void DisTimer()
        {
            timer?.Dispose();
            timer = null;
        }

        /// <summary>
        /// 开始尝试连笔
        ///
        /// 开启程序后即开始连笔(包括断开重连)
        /// </summary>
        public void StartTimer()
        {
            if (timer == null)
            {
                // First tick after 100 ms, then every 2000 ms on a thread-pool thread; calling
                // StartTimer while a timer already exists does nothing.
                timer = new System.Threading.Timer(ConnectTimerInvoker, null, 100, 2000);
            }
        }

        /// <summary>
        /// 首次连接压感笔
        ///
        /// 连接成功							返回true
        ///
        /// 连接失败							返回false
        /// </summary>
        public bool FirstConnectHyPen()
        {
            // Only Connect's result 1 counts as success; -1, -2 and -3 all give false, and no
            // OnPenStatusChange is raised here.
            int result = Connect();

            if (result == 1)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Each tick either tries to connect when not connected, or probes a connected pen by
        /// querying its battery state and reconnects when that query fails. Any exception ends the
        /// tick quietly and the next tick tries again.
        /// </summary>
        public void ConnectTimerInvoker(object obj)
        {
            lock (locker)
            {
                try
                {
                    // DisTimer or Dispose may have nulled the timer after this tick was queued;
                    // returning here keeps a stopped poller from reconnecting.
                    if (timer == null)
                    {
                        return;
                    }

                    if (!IsPenConnected)
                    {
                        int res = Connect();
                        if (res == 1)
                        {
                            OnPenStatusChange?.Invoke(new OnPenStatusChangeEventArgs()
                            {
                                Connected = true
                            });
                        }
                    }
                    else
                    {
                        // The battery query serves as a liveness probe; if it succeeds the
                        // connection is left as it is.
                        bool getpenstate = getPenDevState();
                        if (!getpenstate)
                        {
                            // Captured before Connect because Connect sets IsPenConnected to false
                            // first; in this branch it is true, so a failed reconnect raises
                            // Connected = false while a successful one raises nothing.
                            bool isConnectNow = IsPenConnected;
                            int res = Connect();
                            //通知UI断开
                            if (isConnectNow && res != 1)
                            {
                                OnPenStatusChange?.Invoke(new OnPenStatusChangeEventArgs()
                                {
                                    Connected = false
                                });
                            }
                        }
                    }
                }
                catch (Exception e) { }
            }
        }

        /// <summary>
        /// 连接压感笔
        /// 压感笔不存在(-2)
        /// 连接压感笔失败(-1)
        /// 压感笔状态异常(-3)
        /// 连接压感笔成功(1)
        /// </summary>
        public int Connect()
        {
            // Cleared first so the flag is false on every failure path; only the success path sets
            // it back to true.
            IsPenConnected = false;
            if (openPort() < 0) return -2;//无压感笔
            int ret = -1;
            if (!string.IsNullOrEmpty(MacAddr))
            {
                // Sends the address as bytes in the system default encoding with a trailing NUL;
                // passing the first element by ref hands the native side a pointer to the start of
                // that buffer.
                ret = connectDeviceByMac(ref System.Text.Encoding.Default.GetBytes(MacAddr + "\0")[0]);
            }
            else
            {
                ret = connectDevice();
            }
            // A negative result from either connect call maps to -1; a pen that connects but then
            // fails the battery query maps to -3.
            if (ret < 0) return -1;//连笔失败
            if (getPenDevState())
            {
                IsPenConnected = true;
                // Switches the device to real-time mode so samples reach
                // ProgressCallbackForRealTimePenDatasCSharp; its return code is not checked.
                switchToRealTimeMode();
                return 1;				//连接压感笔成功
            }
            return -3;					//压感笔连接失败
        }

        /// <summary>
        /// Sets the static target area used by auto and wrap mapping and by EndSetPoint: p0 is its
        /// top-left in screen pixels, width and height its size. Although it is an instance method,
        /// it changes state shared by all callers.
        /// </summary>
        public void ChangeArea(Point _p, int _width, int _height)
        {
            p0 = _p;
            width = _width;
            height = _height;
        }

        #endregion

        #region 获取任意时刻压感笔状态
        /// <summary>
        /// 判断电源管理信息是否正常
        /// </summary>
        /// <returns></returns>
        public bool getPenDevState()
        {
            // Reports only whether the native battery query returns a non-negative code; the
            // percentage and charge state it fills in are discarded.
            int batteryPercentage = 0;
            int batteryState = 0;
            if (getDeviceBatteryState(ref batteryPercentage, ref batteryState) >= 0) return true;
            return false;
        }
        #endregion

        #region 实时获取数据

        /// <summary>
        /// Top-left of the answer area in screen pixels, added in answer mode when isInkCanvas is
        /// true.
        /// </summary>
        public static Point p1 = new Point(0, 0);
        /// <summary>
        /// Top-left of the answer-image area, added in answerimg mode.
        /// </summary>
        public static Point pimg = new Point(0, 0);

        public static int DoubleScreenwidth = 0;
        public static int DoubleScreenheight = 0;

        //屏幕尺寸
        public static int Screenwidth = GetSystemMetrics(0);
        /// <summary>
        /// GetSystemMetrics(0) and (1) give the primary screen's width and height in pixels, read
        /// once at type initialization; every mode divides by Screenwidth and Screenheight to turn
        /// pixels into the 0–65536 range passed to the mouse functions.
        /// </summary>
        public static int Screenheight = GetSystemMetrics(1);

        //题目inkcanvas尺寸
        public static int Answerwidth = GetSystemMetrics(0);
        /// <summary>
        /// Answer area size in pixels; it stays at the screen size until a caller sets it.
        /// </summary>
        public static int Answerheight = GetSystemMetrics(1);

        //题目image尺寸
        public static int AnswerImgwidth = GetSystemMetrics(0);
        public static int AnswerImgheight = GetSystemMetrics(1);

        //绑定区域 注意：绑定区域高尺寸按比例进行转换，以宽为准
        public static int width = GetSystemMetrics(0);
        /// <summary>
        /// Size in pixels of the area the pen page maps onto in auto and wrap modes, full screen by
        /// default. ViewAreaTop and ViewAreaBottom below are fractions of the pen page height that
        /// bound the visible band in wrap modes.
        /// </summary>
        public static int height = GetSystemMetrics(1);

        //上区域占用比
        public static double ViewAreaTop = (double)0;
        //下区域占用比
        public static double ViewAreaBottom = (double)0;
        //左区域占用比
        public static double ViewAreaLeft = (double)0;
        //右区域占用比
        public static double ViewAreaLeftBottom = (double)0;
        //绑定区域的左上角
        public static Point p0 = new Point(0, 0);

        //是否设置图片位置
        public static bool isSetting = false;
        /// <summary>
        /// 输入点的坐标
        /// </summary>
        public static List<POINT> tabletPts = new List<POINT>();
        /// <summary>
        /// 输入点的个数
        /// </summary>
        public static int tabletPtsCount = 0;
        /// <summary>
        /// 输出点的坐标
        /// </summary>
        public static List<POINT> screenPts = new List<POINT>();
        /// <summary>
        /// drawPreP holds the previous sample's pressure and is shared by every mode: a sample
        /// counts as pen-down when pressure rises above 30 from 30 or below, as pen-up when it
        /// falls to 30 or below from above 30, and as a move otherwise.
        /// </summary>
        private static int drawPreX = 0;
        private static int drawPreY = 0;
        private static int drawPreP = 0;
        private static int drawCurrX = 0;
        private static int drawCurrY = 0;
        private static int drawCurrP = 0;
        /// <summary>
        /// Scratch values for the horizontal auto rotation: tempx and tempy are the normalized pen
        /// point, x0 and y0 the rotated one.
        /// </summary>
        private static double tempx = 0;
        private static double tempy = 0;
        private static double x0;
        private static double y0;
        /// <summary>
        /// Running sums and sample count that average one calibration stroke into a single tablet
        /// point.
        /// </summary>
        private static double xSum = 0;
        private static double ySum = 0;
        private static double ptCount = 0;
        /// <summary>
        /// 签字区域的图片 png格式
        /// </summary>
        private static string canvasPath = AppDomain.CurrentDomain.BaseDirectory + "canvasImg.png";
        /// <summary>
        /// Screen rectangle of the signing area in pixels: CreateCanvasPic captures it, and
        /// calibrated wrapai drawing adds imgLeft and imgTop to mapped points and uses imgHeight to
        /// turn band shifts into pixels.
        /// </summary>
        public static int imgWidth = 0;
        public static int imgHeight = 0;
        public static int imgTop = 0;
        public static int imgLeft = 0;
        /// <summary>
        /// 签字区域上区域占比
        /// </summary>
        public static double SignViewAreaTop = 0;
        /// <summary>
        /// 签字区域下区域占比
        /// </summary>
        public static double SignViewAreaBottom = 0;

        /// <summary>
        /// 签字区域缩放 默认为1 不缩放
        /// </summary>
        public static double SignSize = 1;


        /// <summary>
        /// 输出点的坐标
        /// </summary>
        public static int curPtTop = 0;
        /// <summary>
        /// Screen position of the calibration marker, reported through OnScreenPointChange.
        /// </summary>
        public static int curPtLeft = 0;

        /// <summary>
        /// The type values raised here are 0 when calibration ends or is cancelled, 1 for the first
        /// marker, 2 for each following marker and 3 for the offset report from EndSetPoint.
        /// </summary>
        public static event ScreenPointChangedEventHandler OnScreenPointChange;
        /// <summary>
        /// Raised after a successful calibration with the image rectangle, both point lists and the
        /// signing band, so the caller can store them.
        /// </summary>
        public static event SavePointChangedEventHandler OnSavePointChange;

        /// <summary>
        /// Native callback for every real-time sample. Each ChangeType branch maps (x, y) into
        /// screen pixels of its own target area, divides by the screen size to get the 0–65536
        /// range, and emits mouse input or events from the pressure change against drawPreP.
        /// </summary>
        public static void ProgressCallbackForRealTimePenDatasCSharp(int x, int y, int preasure)
        {
            #region 是否释放资源的判断
            // While IsClose is true, its initial value, every sample is dropped and drawPreP stays
            // unchanged.
            if (_this != null && _this.IsClose)
                return;
            #endregion
            #region 自动转换
            if (ChangeType == "auto")
            {
                if (Direction == "horizontal")
                {
                    // Integer arithmetic: x * 65536 / 21000 truncates before assignment, so tempx
                    // is a whole number, and x = 21000 gives exactly 65536.
                    tempx = x * 65536 / PEN_CANVAS_WIDTH;
                    tempy = y * 65536 / PEN_CANVAS_HEIGHT;

                    x0 = (tempx - 32768) * Math.Cos(AngleHude) - (tempy - 32768) * Math.Sin(AngleHude) + 32768;
                    y0 = (tempx - 32768) * Math.Sin(AngleHude) + (tempy - 32768) * Math.Cos(AngleHude) + 32768;

                    // The cast applies to x0 alone, so the rest is integer math; the bound area's
                    // origin is scaled into the same 0–65536 range and added. With width equal to
                    // Screenwidth and p0 at (0, 0) the rotated value passes through unchanged.
                    drawCurrX = (int)x0 * width / Screenwidth + (p0.X * 65536 / Screenwidth);
                    drawCurrY = (int)y0 * height / Screenheight + (p0.Y * 65536 / Screenheight);
                }
                else
                {
                    // Page fraction times area size plus origin gives a pixel, e.g. x = 10500,
                    // width = 1920 and p0.X = 0 give 960; then 960 * 65536 / 1920 = 32768 on a
                    // 1920-pixel-wide screen.
                    int tmp = (int)(((x * 1d) * width / PEN_CANVAS_WIDTH) + p0.X);
                    int tmp1 = (int)(((y * 1d) * height / PEN_CANVAS_HEIGHT) + p0.Y);
                    drawCurrX = (int)(tmp * 65536 / Screenwidth);
                    drawCurrY = (int)(tmp1 * 65536 / Screenheight);
                }

                drawCurrP = preasure;

                // On pen-down the cursor is moved first so the press lands at the new point and
                // not at the last move.
                if (drawCurrP > 30 && drawPreP <= 30)//down
                {
                    MouseMove(drawCurrX, drawCurrY, 1);
                    MouseLeftDown(drawCurrX, drawCurrY, 1);
                }
                else if (drawCurrP <= 30 && drawPreP > 30)//up
                {
                    MouseLeftUp(drawCurrX, drawCurrY, 1);
                }
                else
                {
                    MouseMove(drawCurrX, drawCurrY, 1);
                }

                drawPreP = drawCurrP;
            }

            #endregion

            #region 换行转换
            else if (ChangeType == "wrapai")
            {
                //翻页功能
                double mun = (double)y / PEN_CANVAS_HEIGHT;
                // mun is y as a page fraction, e.g. y = 8910 gives 0.3. Outside the band from
                // ViewAreaTop to ViewAreaBottom, the first sample clears ScrollEnd and raises
                // OnPenLocationChange once, and later out-of-band samples only go to PointLst.
                // With both fractions at their default 0, any y above 0 falls outside.
                if (mun > HyPenAssis.ViewAreaBottom || mun < HyPenAssis.ViewAreaTop)//视线范围外
                {
                    if (_this.ScrollEnd)
                    {
                        _this.ScrollEnd = false;
                        OnPenLocationChange?.Invoke(new OnPenLocationChangeEventArgs()
                        {
                            Top = mun
                        });
                    }
                    else
                    {
                        Point pt = new Point()
                        {
                            X = x,
                            Y = y
                        };
                        PointLst.Add(pt);
                    }
                }
                else
                {
                    // ScrollEnd is restored when the band reaches the page bottom (ViewAreaBottom
                    // == 1), sits near the top (ViewAreaTop < 0.1), or the pen is lifted (pressure
                    // 0); otherwise in-band samples stay buffered until one of these holds.
                    if (ViewAreaBottom == 1 || ViewAreaTop < 0.1 || preasure == 0)
                    {
                        _this.ScrollEnd = true;
                    }
                    if (_this.ScrollEnd)
                    {
                        drawCurrP = preasure;
                        // Calibration: each stroke becomes one tablet point, the average of all
                        // its samples from pen-down through pen-up inclusive, rounded by adding
                        // 0.5 before truncation; e.g. samples (100,200), (102,202) and (104,204)
                        // give (102,202).
                        if (isSetting)
                        {
                            if (drawCurrP > 30 && drawPreP <= 30)//down
                            {
                                xSum = x;
                                ySum = y;
                                ptCount = 1;
                            }
                            else if (drawCurrP <= 30 && drawPreP > 30)//up
                            {
                                xSum += x;
                                ySum += y;
                                ptCount++;
                                tabletPts.Add(new POINT()
                                {
                                    x = (int)((xSum / ptCount) + 0.5),
                                    y = (int)((ySum / ptCount) + 0.5)
                                });
                            }
                            else
                            {
                                xSum += x;
                                ySum += y;
                                ptCount++;
                            }
                            // Checked on every sample, but tabletPts grows only on pen-up, so this
                            // fires on the pen-up that completes the last point, when both lists
                            // have the same length.
                            if (tabletPts.Count >= screenPts.Count)//acquired required points
                            {
                                // Fits the mapping from the paired lists, then clears isSetting
                                // and reports the offset before the result is checked, so a failed
                                // fit still ends calibration.
                                bool res = InitializePosition();
                                //将笔迹显示
                                curPtTop = (int)(curPtTop + imgHeight / (SignViewAreaBottom - SignViewAreaTop) * ViewAreaTop);
                                OnScreenPointChange?.Invoke(new OnScreenPointChangeEventArgs()
                                {
                                    curPtTop = curPtTop,
                                    curPtLeft = curPtLeft,
                                    type = 0
                                });
                                isSetting = false;
                                EndSetPoint();
                                if (!res)
                                {
                                    // MessageBox.Show blocks this callback until the user closes
                                    // the box.
                                    MessageBox.Show("定位失败，请重新定位！", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                }
                                else
                                {
                                    try
                                    {
                                        //保存
                                        OnSavePointChange?.Invoke(new OnSavePointChangeEventArgs()
                                        {
                                            imgHeight = imgHeight,
                                            imgWidth = imgWidth,
                                            imgTop = imgTop,
                                            imgLeft = imgLeft,
                                            screenPts = screenPts,
                                            tabletPts = tabletPts,
                                            SignViewAreaBottom = SignViewAreaBottom,
                                            SignViewAreaTop = SignViewAreaTop
                                        });
                                    }
                                    catch (Exception)
                                    {
                                        throw;
                                    }
                                }
                            }
                            else if (tabletPts.Count > tabletPtsCount)
                            {
                                // Moves the marker to the next screen point: tabletPts.Count is
                                // now the index of the point still to be tapped, and
                                // tabletPtsCount follows it so the marker moves once per completed
                                // stroke.
                                tabletPtsCount++;//显示笔迹
                                POINT pos = screenPts[tabletPts.Count];
                                curPtTop = pos.y;
                                // Shifts the marker by SignViewAreaTop converted to pixels with
                                // the same imgHeight ratio.
                                curPtTop = (int)(curPtTop + imgHeight / (SignViewAreaBottom - SignViewAreaTop) * SignViewAreaTop);
                                curPtLeft = pos.x;
                                OnScreenPointChange?.Invoke(new OnScreenPointChangeEventArgs()
                                {
                                    curPtTop = curPtTop,
                                    curPtLeft = curPtLeft,
                                    type = 2
                                });
                            }
                        }
                        else
                        {
                            // Calibrated drawing: the raw pen point goes through
                            // WacomApi.GetDestionPoint by ref, and the value read back is used as
                            // a point relative to the signing image.
                            POINT pc = new POINT()
                            {
                                x = x,
                                y = y
                            };
                            WacomApi.GetDestionPoint(ref pc);
                            Point pt = new Point(pc.x, pc.y);
                            //坐标转换
                            pt.X += imgLeft;
                            // Subtracts how far the visible band has moved since calibration, in
                            // pixels: e.g. imgHeight 600 over a 0.5 signing band is 1200 px per
                            // page, so ViewAreaTop 0.25 with SignViewAreaTop 0 moves the point up
                            // 300 px, then imgTop is added.
                            pt.Y = (int)(pt.Y - imgHeight / (SignViewAreaBottom - SignViewAreaTop) * (ViewAreaTop - SignViewAreaTop)) + imgTop;
                            drawCurrX = (int)(pt.X * 65536 / Screenwidth);
                            drawCurrY = (int)(pt.Y * 65536 / Screenheight);
                            // Here the press goes straight to drawCurrX and drawCurrY with no move
                            // beforehand.
                            if (drawCurrP > 30 && drawPreP <= 30)//down
                            {
                                MouseLeftDown(drawCurrX, drawCurrY, 1);
                                if (HasAILocate)
                                {
                                    HasAILocate = false;
                                    OnFirstMouseDownAfterAiLoacte?.Invoke();
                                }
                            }
                            else if (drawCurrP <= 30 && drawPreP > 30)//up
                            {
                                MouseLeftUp(drawCurrX, drawCurrY, 1);
                            }
                            else
                            {
                                if (_this.ScrollEnd)
                                    MouseMove(drawCurrX, drawCurrY, 1);
                            }
                        }
                        // Updated only when a sample is mapped; buffered samples leave drawPreP
                        // unchanged, so the first mapped sample after a scroll is compared with
                        // the pressure from before it.
                        drawPreP = drawCurrP;

                    }
                    else
                    {
                        Point pt = new Point()
                        {
                            X = x,
                            Y = y
                        };
                        PointLst.Add(pt);
                    }
                }
            }
            #endregion

            #region 换行转换
            else if (ChangeType == "wrap" || ChangeType == "wrapwhite")
            {
                // Offsets are applied before the band test, so they shift both the scroll decision
                // and the buffered points.
                x = x + OffsetX;
                y = y + OffsetY;

                //翻页功能
                double mun = (double)y / PEN_CANVAS_HEIGHT;
                if (mun > HyPenAssis.ViewAreaBottom || mun < HyPenAssis.ViewAreaTop)//视线范围外
                {
                    if (_this.ScrollEnd)
                    {
                        _this.ScrollEnd = false;
                        OnPenLocationChange?.Invoke(new OnPenLocationChangeEventArgs()
                        {
                            Top = mun
                        });
                    }
                    else
                    {
                        Point pt = new Point()
                        {
                            X = x,
                            Y = y
                        };
                        PointLst.Add(pt);
                    }
                }
                else
                {
                    if (ViewAreaBottom == 1 || ViewAreaTop < 0.1 || preasure == 0)
                    {
                        _this.ScrollEnd = true;
                    }
                    if (_this.ScrollEnd)
                    {
                        int tmp = (int)(((x * 1d) * width / PEN_CANVAS_WIDTH) + p0.X);

                        // Within the band, tmt is y measured from the band top and tmA is the band
                        // height, both in pen units; e.g. band 0.2–0.5 and y = 8910 give tmt =
                        // 2970 and tmA = 8910, so a 1080-pixel area puts the point 360 px below
                        // p0.Y. Horizontal mapping uses the full page width.
                        float tmt = y - (float)(ViewAreaTop * (float)PEN_CANVAS_HEIGHT);
                        float tmA = PEN_CANVAS_HEIGHT * (float)(HyPenAssis.ViewAreaBottom - HyPenAssis.ViewAreaTop);
                        int tmp1 = (int)(((tmt * 1d) * height / tmA) + p0.Y);
                        drawCurrX = (int)(tmp * 65536 / Screenwidth);
                        drawCurrY = (int)(tmp1 * 65536 / Screenheight);
                        drawCurrP = preasure;

                        if (drawCurrP > 30 && drawPreP <= 30)//down
                        {
                            MouseLeftDown(drawCurrX, drawCurrY, 1);
                        }
                        else if (drawCurrP <= 30 && drawPreP > 30)//up
                        {
                            MouseLeftUp(drawCurrX, drawCurrY, 1);
                        }
                        else
                        {
                            if (_this.ScrollEnd)
                                MouseMove(drawCurrX, drawCurrY, 1);
                        }
                        drawPreP = drawCurrP;
                    }
                    else
                    {
                        Point pt = new Point()
                        {
                            X = x,
                            Y = y
                        };
                        PointLst.Add(pt);
                    }
                }
            }
            #endregion

            #region 题目转换(原转换方式)
            else if (ChangeType == "answer")
            {
                // With isInkCanvas true, the pen page maps onto the answer area at p1 and drives
                // the mouse; both answer paths return, so nothing after this region runs for
                // answer samples.
                if (isInkCanvas)
                {
                    int tmp = (int)(((x * 1d) * Answerwidth / PEN_CANVAS_WIDTH) + p1.X);
                    int tmp1 = (int)(((y * 1d) * Answerheight / PEN_CANVAS_HEIGHT) + p1.Y);
                    drawCurrX = (int)(tmp * 65536 / Screenwidth);
                    drawCurrY = (int)(tmp1 * 65536 / Screenheight);
                    drawCurrP = preasure;

                    if (drawCurrP > 30 && drawPreP <= 30)//down
                    {
                        MouseMove(drawCurrX, drawCurrY, 1);
                        MouseLeftDown(drawCurrX, drawCurrY, 1);
                    }
                    else if (drawCurrP <= 30 && drawPreP > 30)//up
                    {
                        MouseLeftUp(drawCurrX, drawCurrY, 1);
                    }
                    else
                    {
                        MouseMove(drawCurrX, drawCurrY, 1);
                    }
                    drawPreP = drawCurrP;
                    return;
                }
                // Without isInkCanvas, the point stays in answer-area pixels with no p1 offset and
                // goes out through OnPointStatusChange instead of mouse input; the doubles in
                // System.Windows.Point hold already truncated whole pixels.
                int tmpx = (int)(((x * 1d) * Answerwidth / PEN_CANVAS_WIDTH));
                int tmpy = (int)(((y * 1d) * Answerheight / PEN_CANVAS_HEIGHT));
                drawCurrP = preasure;
                System.Windows.Point pt = new System.Windows.Point()
                {
                    X = tmpx,
                    Y = tmpy
                };
                if (drawCurrP > 30 && drawPreP <= 30)//down
                {
                    OnPointStatusChange?.Invoke(new OnPointStatusChangeEventArgs()
                    {
                        Point = pt,
                        Status = 1
                    });
                }
                else if (drawCurrP <= 30 && drawPreP > 30)//up
                {
                    OnPointStatusChange?.Invoke(new OnPointStatusChangeEventArgs()
                    {
                        Point = pt,
                        Status = -1
                    });
                }
                else
                {
                    OnPointStatusChange?.Invoke(new OnPointStatusChangeEventArgs()
                    {
                        Point = pt,
                        Status = 0
                    });
                }
                drawPreP = drawCurrP;
                return;
            }
            #endregion

            #region 题目转换(虚拟题目转换方式)
            else if (ChangeType == "answerimg")
            {
                // Same mapping and mouse sequence as the ink-canvas answer path, but onto the
                // AnswerImg area at pimg.
                int tmp = (int)(((x * 1d) * AnswerImgwidth / PEN_CANVAS_WIDTH) + pimg.X);
                int tmp1 = (int)(((y * 1d) * AnswerImgheight / PEN_CANVAS_HEIGHT) + pimg.Y);
                drawCurrX = (int)(tmp * 65536 / Screenwidth);
                drawCurrY = (int)(tmp1 * 65536 / Screenheight);
                drawCurrP = preasure;
                if (drawCurrP > 30 && drawPreP <= 30)//down
                {
                    MouseMove(drawCurrX, drawCurrY, 1);
                    MouseLeftDown(drawCurrX, drawCurrY, 1);
                }
                else if (drawCurrP <= 30 && drawPreP > 30)//up
                {
                    MouseLeftUp(drawCurrX, drawCurrY, 1);
                }
                else
                {
                    MouseMove(drawCurrX, drawCurrY, 1);
                }
                drawPreP = drawCurrP;
            }
            #endregion
        }

        //定位
        public static bool InitializePosition()
        {
            // Reached only when both lists have the same length, so screenPts.Count pairs each
            // screen point with the tablet point tapped for it, in order.
            return WacomApi.InitializeEx(screenPts.ToArray(), tabletPts.ToArray(), screenPts.Count);
        }

        /// <summary>
        /// 连接成功
        /// </summary>
        /// <param name="deviceBleMac"></param>
        /// <param name="deviceBleName"></param>
        public void ProgressCallbackForConnectDeviceSuccesskCSharp(string deviceBleMac, string deviceBleName)
        {
            // Called by the native library on a successful connect, so real-time mode is requested
            // each time; the event is raised only on the change from not connected to connected.
            switchToRealTimeMode();
            if (!IsPenConnected)
            {
                OnPenStatusChange?.Invoke(new OnPenStatusChangeEventArgs()
                {
                    Connected = true
                });
                IsPenConnected = true;
            }
        }

        /// <summary>
        /// 关闭连接
        /// </summary>
        public void Dispose()
        {
            // Nulls the timer first, so ticks that start afterwards return without reconnecting;
            // the two zeroed 50-byte buffers are passed to the native call and not read
            // afterwards.
            timer?.Dispose();
            timer = null;
            byte[] bmac = new byte[50];
            byte[] name = new byte[50];
            disconnectDevice(ref bmac[0], ref name[0]);
            IsPenConnected = false;
        }

        /// <summary>
        /// 取消定位
        /// </summary>
        public static void OverSetPoint()
        {
            // Cancels calibration without fitting; points already collected stay in tabletPts
            // until the next CreateCanvasPic clears them.
            isSetting = false;
            OnScreenPointChange?.Invoke(new OnScreenPointChangeEventArgs()
            {
                curPtTop = curPtTop,
                curPtLeft = curPtLeft,
                type = 0
            });
        }

        /// <summary>
        /// 结束定位
        /// </summary>
        public static void EndSetPoint()
        {
            // Maps the fixed pen point (10000, 10000) through the calibrated wrapai mapping and
            // through the uncalibrated wrap formula, and reports the difference in screen pixels
            // as offsetX and offsetY with type 3. It depends on the fit from InitializePosition
            // and on the current area and band settings.
            float left = 0;
            //坐标转换
            POINT pc = new POINT()
            {
                x = 10000,
                y = 10000
            };
            WacomApi.GetDestionPoint(ref pc);
            Point pt = new Point(pc.x, pc.y);
            //坐标转换
            pt.X += imgLeft;
            pt.Y = (int)(pt.Y - imgHeight / (SignViewAreaBottom - SignViewAreaTop) * (ViewAreaTop - SignViewAreaTop)) + imgTop;
            // xx and left carry the calibrated x and y; tmp and tmp1 are the uncalibrated ones,
            // and tmp1 stays a float here rather than being truncated as in wrap mode.
            float xx = pt.X;
            left = pt.Y;

            int tmp = (int)(((10000 * 1d) * width / PEN_CANVAS_WIDTH) + p0.X);

            float tmt = 10000f - (float)(ViewAreaTop * (float)PEN_CANVAS_HEIGHT);
            float tmA = PEN_CANVAS_HEIGHT * (float)(HyPenAssis.ViewAreaBottom - HyPenAssis.ViewAreaTop);
            float tmp1 = (float)(((tmt * 1d) * height / tmA) + p0.Y);
            // Rounded to three decimals; a positive value means the calibrated point lies right of
            // or below the uncalibrated one.
            float x = (float)Math.Round(xx - tmp, 3);

            float y = (float)Math.Round(left - tmp1, 3);
            OnScreenPointChange?.Invoke(new OnScreenPointChangeEventArgs()
            {
                offsetX = x,
                offsetY = y,
                type = 3
            });
        }

        /// <summary>
        /// 将选择区域进行图片生成
        /// </summary>
        /// <param name="picPath">课件原图，为空时截取选择区域</param>
        /// <returns>0表示失败 -1正在定位 -2截图失败 》0成功</returns>
        public static int CreateCanvasPic(string picPath = null)
        {
            // Returns -1 while a calibration is running.
            if (!isSetting)
            {
                if (string.IsNullOrEmpty(picPath))
                {
                    // Captures the signing rectangle at imgLeft, imgTop with size imgWidth ×
                    // imgHeight and overwrites canvasImg.png in the application base directory.
                    Bitmap bitmap = GetScreenSnapshot(imgTop, imgLeft, imgWidth, imgHeight);
                    if (bitmap == null) return -2;
                    using (FileStream file = File.Open(canvasPath, FileMode.Create))
                    {
                        bitmap.Save(file, System.Drawing.Imaging.ImageFormat.Png);
                    }
                    // Pauses half a second after the file is written, before the feature search
                    // reads it.
                    System.Threading.Thread.Sleep(500);
                    // Turns an empty string into null, so the scaling below, which tests picPath
                    // != null, applies only to a supplied picture.
                    picPath = null;
                }
                //计算点位置
                screenPts.Clear();
                // screenPts was cleared before the search, so a failed search returning 0 also
                // leaves it empty. The search fills up to 9 points and its return value is the
                // count used.
                POINT[] pts = new POINT[9];
                int ret = WacomApi.GetFeaturePoints(picPath ?? canvasPath, pts, 9);
                if (ret > 0)
                {
                    for (int i = 0; i < ret; i++)
                    {
                        if (picPath != null)//原图上的点按缩放比例转到屏幕
                        {
                            // e.g. scalSize 0.5 turns (800, 600) into (400, 300); the cast drops
                            // fractions.
                            pts[i].x = (int)(pts[i].x * scalSize);
                            pts[i].y = (int)(pts[i].y * scalSize);
                        }
                        screenPts.Add(pts[i]);
                    }
                    //通知显示完成
                    tabletPts.Clear();
                    // Arms calibration: from now on the wrapai handler averages strokes into
                    // tabletPts until there is one for every screen point.
                    isSetting = true;
                    tabletPtsCount = 0;
                    POINT pos = screenPts.First();
                    curPtTop = pos.y;
                    // The first marker adds ViewAreaTop converted to pixels.
                    curPtTop = (int)(curPtTop + imgHeight / (SignViewAreaBottom - SignViewAreaTop) * ViewAreaTop);
                    curPtLeft = pos.x;
                    OnScreenPointChange?.Invoke(new OnScreenPointChangeEventArgs()
                    {
                        curPtTop = curPtTop,
                        curPtLeft = curPtLeft,
                        type = 1
                    });
                    return ret;
                }
                return 0;
            }
            else
                return -1;
        }

        /// <summary>
        /// 截图
        /// </summary>
        public static Bitmap GetScreenSnapshot(int top, int left, int width, int height)
        {
            // Any failure, including a zero or negative size that the Bitmap constructor rejects,
            // returns null, which CreateCanvasPic reports as -2.
            try
            {
                Rectangle rect = new Rectangle(left, top, width, height);
                Bitmap fullImage = new Bitmap(rect.Width, rect.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                using (Graphics g = Graphics.FromImage(fullImage))
                {
                    // Copies the screen region starting at (left, top) to the bitmap's origin.
                    g.CopyFromScreen(rect.X, rect.Y, 0, 0, rect.Size, CopyPixelOperation.SourceCopy);
                }
                return fullImage;
            }
            catch (Exception)
            {
                return null;
            }

        }
        #endregion

        #region dll函数

        //鼠标移动
        [DllImport("EvnevexApiHelper.dll")]
        public static extern int MouseMove(int x, int y, int flag);

        // MouseLeftDown
        [DllImport("EvnevexApiHelper.dll")]
        public static extern int MouseLeftDown(int x, int y, int flag);

        // MouseLeftUp
        [DllImport("EvnevexApiHelper.dll")]
        public static extern int MouseLeftUp(int x, int y, int flag);

        /// <returns>返回当前电脑的显示器数量，0表示不正常</returns>
        [DllImport("EvnevexApiHelper.dll")]
        public static extern uint GetPcMonitors();
        #endregion

        #region 获取手写板支持的最大分辨率
        [DllImport("user32.dll")]
        private static extern int GetDC(int hwnd);

        [DllImport("user32.dll", ExactSpelling = true)]
        public static extern int ReleaseDC(int handle, int hObject);

        /// <summary>
        /// GetSystemMetrics is called from the static field initializers above, so it runs during
        /// type initialization.
        /// </summary>
        [DllImport("user32")]
        public static extern int GetSystemMetrics(int nIndex);
        #endregion
    }

    #region 笔交互事件参数
    /// <summary>
    /// Top is the page fraction of the sample that triggered the scroll, taken from the sample
    /// handler's band test.
    /// </summary>
    public class OnPenLocationChangeEventArgs : EventArgs
    {
        public double Top { set; get; }
    }

    /// <summary>
    /// Connected is true after a successful connect and false when a reconnect after a failed
    /// battery probe does not succeed.
    /// </summary>
    public class OnPenStatusChangeEventArgs : EventArgs
    {
        public bool Connected { set; get; }
    }
    #endregion
}
