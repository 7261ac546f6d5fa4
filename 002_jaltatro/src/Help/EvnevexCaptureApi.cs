/*
 * Wraps a native capture DLL through P/Invoke for screen recording, camera and audio capture, and
 * stream pushing, and adds managed wrappers that log errors and either swallow them, map them to
 * sentinel results or rethrow them. The constructor calls Init, which starts device notifications
 * and sets default thresholds and video size. Load then registers CaptureCallback with the native
 * side and fills the cached speaker, microphone and camera lists. CaptureCallback turns native ids
 * and text messages into level events, stream-break counting, hot-plug updates of the caches and
 * default-device events. Long-running native starts run on new threads, and each cached list is
 * guarded by its own lock and handed out as a copy.
 */
using JalbeLio;
using jaltatro.Common;
using jaltatro.Entity.CommonParams;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace jaltatro.Help
{
    /// <summary>
    /// 采集外部调用接口
    /// </summary>
    public class EvnevexCaptureApi
    {
        // 输出或平音频源
        public const int DEVICE_FLOW_SPEAKER = 0;
        // 输入或采集音频源
        public const int DEVICE_FLOW_MIC = 1;

        //重新计算分辨率，大于该值
        public int MaxTargetHeight { get; set; } = 1080;

        /// <summary>
        /// Every Start* method that spawns a thread assigns its new thread here, so the field only
        /// ever holds the most recently created thread, not every running one.
        /// </summary>
        private Thread _recordThread;

        /// <summary>
        /// Both prefixes are tested with StartsWith in CaptureCallback to recognise level reports;
        /// the number itself is then pulled out by a separate regex that repeats the same text.
        /// </summary>
        private const string pattenMic = "mic level is";
        private const string pattenSpk = "spk level is";
        /// <summary>
        /// CaptureCallback searches for this text with IndexOf; an id 3 message that contains it
        /// skips the hot-plug branch and raises OnCameraCaptureStart instead.
        /// </summary>
        private const string cameraStartCaptureText = "CameraCapturBegin";

        #region dll 导出方法及结构体定义

        /// <summary>
        /// These values are the argument of OnPushStreamBreak, so a handler can tell whether the
        /// screen stream or the camera stream crossed its break threshold.
        /// </summary>
        public const int   PUSH_STREAM_TYPE_MAIN = 0;    // 主屏幕推流类型
        public const int   PUSH_STREAM_TYPE_CAMERA = 1;  // 摄像头推流类型

        // 流相关错误码
        public const int    ERROR_CODE_PUSH_STREAM_VIDEO_ENCODE = -2;
        /// <summary>
        /// The start wrappers treat any native result &lt;= 0 as a failure and forward the raw code
        /// through OnPushStreamThreadReturnError, where it can be compared with these values.
        /// </summary>
        public const int    ERROR_CODE_PUSH_STREAM_AUDIO_ENCODE = -4;
        public const int    ERROR_CODE_PUSH_STREAM_NET_DISCONNECT = -6;
        public const int    ERROR_CODE_PUSH_STREAM_NET_WRITE_FAILED = -7;


        /// <summary>
        /// 推送单张图片
        /// </summary>
        /// <param name="hbm"></param>
        /// <returns></returns>
        [DllImport("EvnevexCapture.dll", EntryPoint = "PushBitMapFrame", CharSet = CharSet.Ansi)]
        public extern static int PushBitMapFrame(IntPtr hbm);

        /// <summary>
        /// 推送摄像头视频数据,当为静态图时,
        /// </summary>
        /// <param name="f"></param>
        /// <param name="w"></param>
        /// <param name="h"></param>
        /// <param name="lpCam"></param>
        /// <param name="lpPng"></param>
        /// <param name="vf"></param>
        /// <param name="hf"></param>
        /// <param name="pos">【0 】-- 左上</param>
        /// <param name="hbm"></param>
        /// <returns></returns>
        [DllImport("EvnevexCapture.dll", EntryPoint = "PushCameraFrame", CharSet = CharSet.Ansi)]
        public extern static int PushCameraFrame(int f, int w, int h, string lpCam, string lpPng, int vf, int hf, int pos, IntPtr hbm);
        
        /// <summary>
        /// Returns a raw native pointer; EvnevexGetPushMusic is the wrapper, and it maps a managed
        /// exception to IntPtr.Zero.
        /// </summary>
        [DllImport("EvnevexCapture.dll", EntryPoint = "GetPushMusic", CharSet = CharSet.Unicode)]
        public static extern IntPtr GetPushMusic();

        /// <summary>
        /// Reached through EvnevexSetSoundWay, which logs a failure and then rethrows it to the
        /// caller.
        /// </summary>
        [DllImport("EvnevexCapture.dll", EntryPoint = "SetSoundWay", CharSet = CharSet.Unicode)]
        public static extern void SetSoundWay(int flag);

        /// <summary>
        /// StartRecordScreen runs this through StartProgramSafe on a thread of its own and never
        /// waits for it; StopRecordScreen calls StopProgram to end the recording. The output name
        /// is marshalled as an ANSI string.
        /// </summary>
        [DllImport("EvnevexCapture.dll", EntryPoint = "StartProgram", CharSet = CharSet.Ansi)]
        public extern static int StartProgram(int x, int y, int w, int h, int f, IntPtr handle, int vw, int vh, string param);
        [DllImport("EvnevexCapture.dll", EntryPoint = "StopProgram", CharSet = CharSet.Ansi)]
        public extern static void StopProgram();
        /// <summary>
        /// 从一个flv中生成mp4并回传flv。不能同时创建两个任务
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="rtmpurl"></param>
        /// <param name="skips"></param>
        /// <param name="write_buffer"></param>
        /// <returns></returns>
        [DllImport("EvnevexCapture.dll", EntryPoint = "UploadMp4File", CharSet = CharSet.Ansi)]
        public extern static long UploadMp4File(string filename, string rtmpurl, long skips, Twrite_buffer write_buffer);

        /// <summary>
        /// The delegate handed over here is called later from native code, so it must stay
        /// reachable; Load keeps it in the printfMessage field, which holds a reference for the
        /// garbage collector.
        /// </summary>
        [DllImport("EvnevexCapture.dll", EntryPoint = "Set_CaptureCallBack", CharSet = CharSet.Ansi)]
        public extern static void Set_CaptureCallBack(TPrintfMessage printfMessage);

        [DllImport("EvnevexCapture.dll", EntryPoint = "StartCameraCapture", CharSet = CharSet.Ansi)]
        public extern static int StartCameraCapture(string param, string camera);

        /// <summary>
        /// Fills the caller-allocated builder with newline-separated camera names;
        /// GetDevices4CameraList passes a builder of capacity 1024 and splits the result on '\n'.
        /// </summary>
        [DllImport("EvnevexCapture.dll", EntryPoint = "GetCameraNames", CharSet = CharSet.Unicode)]
        public extern static void GetCameraNames(StringBuilder deviceNames);

        /// <summary>
        /// GetDeviceV wraps this call; it skips the native call and returns -90 for an empty id,
        /// and returns -99 when the call throws.
        /// </summary>
        [DllImport("EvnevexCapture.dll", EntryPoint = "GetDeviceVolume", CharSet = CharSet.Unicode)]
        public extern static float GetDeviceVolume(int flow, string deviceID);

        [DllImport("EvnevexCapture.dll", EntryPoint = "GetMicBoost", CharSet = CharSet.Unicode)]
        public extern static float GetMicBoost(string deviceID);

        /// <summary>
        /// Fills the builder with one endpoint per line, each parsed by devicesReg into a name and
        /// an id. GetDevices4SpeakerList passes flow 1 and GetDevices4MicrophoneList passes flow 0.
        /// </summary>
        [DllImport("EvnevexCapture.dll", EntryPoint = "GetEndpointNames", CharSet = CharSet.Unicode)]
        public extern static void GetEndpointNames(int flow, StringBuilder deviceNames);

        /// <summary>
        /// SetDeviceV wraps this and returns false without calling it when the id is null or empty.
        /// </summary>
        [DllImport("EvnevexCapture.dll", EntryPoint = "SetDeviceVolume", CharSet = CharSet.Unicode)]
        public extern static bool SetDeviceVolume(int flow, float level, float boost, string deviceID);

        /// <summary>
        /// Called once by Init during construction; StopMMNotification is the wrapper that ends it.
        /// </summary>
        [DllImport("EvnevexCapture.dll", EntryPoint = "StartMMNotificationClient", CharSet = CharSet.Unicode)]
        public extern static bool StartMMNotificationClient();

        /// <summary>
        /// StartMic calls this on its own thread through StartMicCaptureSafe; StopMic calls
        /// StopMicCapture to end the capture.
        /// </summary>
        [DllImport("EvnevexCapture.dll", EntryPoint = "StartMicCapture", CharSet = CharSet.Unicode)]
        public extern static int StartMicCapture(string lpMic_wszId);

        [DllImport("EvnevexCapture.dll", EntryPoint = "StopMicCapture", CharSet = CharSet.Unicode)]
        public extern static bool StopMicCapture();

        [DllImport("EvnevexCapture.dll", EntryPoint = "StopMMNotificationClient", CharSet = CharSet.Unicode)]
        public extern static bool StopMMNotificationClient();

        /// <summary>
        /// StartSpk calls this on its own thread through StartSpkCaptureSafe; StopSpk calls
        /// StopSpkCapture to end the capture.
        /// </summary>
        [DllImport("EvnevexCapture.dll", EntryPoint = "StartSpkCapture", CharSet = CharSet.Unicode)]
        public extern static int StartSpkCapture(string lpSpk_wszId);

        [DllImport("EvnevexCapture.dll", EntryPoint = "StopSpkCapture", CharSet = CharSet.Unicode)]
        public extern static bool StopSpkCapture();

        /// <summary>
        /// StartCapture runs this on a new thread through StartCaptureInvoker; PauseCapture,
        /// ResumeCapture and StopCapture wrap the pause, resume and stop calls and rethrow any
        /// exception.
        /// </summary>
        [DllImport("EvnevexCapture.dll", EntryPoint = "StartVideoCapture", CharSet = CharSet.Unicode)]
        public extern static int StartVideoCapture(IntPtr hWnd, int x, int y, int w, int h, int f);

        [DllImport("EvnevexCapture.dll", EntryPoint = "StopVideoCapture", CharSet = CharSet.Unicode)]
        public extern static bool StopVideoCapture();

        [DllImport("EvnevexCapture.dll", EntryPoint = "PauseVideoCapture", CharSet = CharSet.Unicode)]
        public extern static bool PauseVideoCapture();

        [DllImport("EvnevexCapture.dll", EntryPoint = "ResumeVideoCapture", CharSet = CharSet.Unicode)]
        public extern static bool ResumeVideoCapture();

        /// <summary>
        /// PushRecordStream is the wrapper; it always passes -1, -1 for the coordinates and deletes
        /// the bitmap after the call.
        /// </summary>
        [DllImport("EvnevexCapture.dll", EntryPoint = "PushVideoFrame", CharSet = CharSet.Unicode)]
        public extern static int PushVideoFrame(IntPtr hbm, int x, int y);

        /// <summary>
        /// SetMic and SetSpk pass a caller id through to these setters, or the Key of the first
        /// cached device when the id is null.
        /// </summary>
        [DllImport("EvnevexCapture.dll", EntryPoint = "SetMicphInfo", CharSet = CharSet.Unicode)]
        public extern static void SetMicphInfo(string lpMic_wszId);

        [DllImport("EvnevexCapture.dll", EntryPoint = "SetSpeakInfo", CharSet = CharSet.Unicode)]
        public extern static void SetSpeakInfo(string lpSpk_wszId);

        /// <summary>
        /// The caller supplies the buffer and its capacity in size; the int result comes straight
        /// from the native side.
        /// </summary>
        [DllImport("EvnevexCapture.dll", EntryPoint = "GetMicphInfo", CharSet = CharSet.Unicode)]
        public extern static int GetMicphInfo(StringBuilder lpMic_wszId, int size);

        [DllImport("EvnevexCapture.dll", EntryPoint = "GetSpeakInfo", CharSet = CharSet.Unicode)]
        public extern static int GetSpeakInfo(StringBuilder lpSpk_wszId, int size);

        /// <summary>
        /// Reached through SetWnd, which calls SetWndInfoSafe; each layer has its own catch that
        /// logs the error.
        /// </summary>
        [DllImport("EvnevexCapture.dll", EntryPoint = "SetWndInfo", CharSet = CharSet.Unicode)]
        public extern static void SetWndInfo(int x, int y, int w, int h);

        /// <summary>
        /// SetVideo calls this with the size returned by RecalcVideoSize, so the height received
        /// here never exceeds MaxTargetHeight.
        /// </summary>
        [DllImport("EvnevexCapture.dll", EntryPoint = "SetVideoInfo", CharSet = CharSet.Unicode)]
        public extern static void SetVideoInfo(int f, int vw, int vh);

        /// <summary>
        /// The native order puts localurl before lpPng; StartPushStreamSafe takes them the other
        /// way round and swaps them back for this call. Omitted defaults are marshalled as null
        /// pointers and a zero position.
        /// </summary>
        [DllImport("EvnevexCapture.dll", EntryPoint = "StartPushStream", CharSet = CharSet.Ansi)]
        public extern static int StartPushStream(int f, int vw, int vh, string outFileName, string localurl = null, string lpPng = null, int pos = 0);

        /// <summary>
        /// SetGopThreshold1 wraps this call, logs any failure and rethrows it.
        /// </summary>
        [DllImport("EvnevexCapture.dll", EntryPoint = "SetGopThreshold", CharSet = CharSet.Ansi)]
        public extern static void SetGopThreshold(uint g);

        [DllImport("EvnevexCapture.dll", EntryPoint = "StopPushStream", CharSet = CharSet.Unicode)]
        public extern static void StopPushStream();

        /// <summary>
        /// Init sets 20 during construction; SetMicSpkThresholds lets callers change the value
        /// later.
        /// </summary>
        [DllImport("EvnevexCapture.dll", EntryPoint = "SetMicSpkThreshold", CharSet = CharSet.Unicode)]
        public extern static void SetMicSpkThreshold(uint t);

        /// <summary>
        /// The native side writes width, height and frame rate back through the ref arguments and
        /// returns a pointer; GetBestCamera maps a managed exception to IntPtr.Zero.
        /// </summary>
        [DllImport("EvnevexCapture.dll", EntryPoint = "GetBestCameraPara", CharSet = CharSet.Unicode)]
        public extern static IntPtr GetBestCameraPara(ref int w, ref int h, ref int f, string device);

        /// <summary>
        /// Win32 call that writes the cursor position, in screen coordinates, into pt.
        /// </summary>
        [DllImport("User32.dll")]
        public static extern bool GetCursorPos(out POINT pt);
        /// <summary>
        /// Frees a GDI object. The frame-push wrappers call it on the bitmap right after handing it
        /// to the native side, so a caller must not use the handle once it has been pushed.
        /// </summary>
        [DllImport("Gdi32.dll")]
        public static extern bool DeleteObject(IntPtr handle);

        /// <summary>
        /// StartCameraPushStream runs this on a new thread; a result &lt;= 0 raises
        /// OnPushStreamThreadReturnError with CameraPushStream.
        /// </summary>
        [DllImport("EvnevexCapture.dll", EntryPoint = "StartPushCameraStream", CharSet = CharSet.Ansi)]
        public extern static int StartPushCameraStream(int cf, int cw, int ch, string lpParam);

        [DllImport("EvnevexCapture.dll", EntryPoint = "StopPushCameraStream", CharSet = CharSet.Ansi)]
        public extern static void StopPushCameraStream();

        /// <summary>
        /// StopCamera wraps this; PauseCamera and ResumeCamera wrap the two calls below it and
        /// return false on exception.
        /// </summary>
        [DllImport("EvnevexCapture.dll", EntryPoint = "StopCaptureCamera", CharSet = CharSet.Ansi)]
        public extern static void StopCaptureCamera();

        [DllImport("EvnevexCapture.dll", EntryPoint = "PauseCameraCapture", CharSet = CharSet.Unicode)]
        public extern static bool PauseCameraCapture();

        [DllImport("EvnevexCapture.dll", EntryPoint = "ResumeCameraCapture", CharSet = CharSet.Unicode)]
        public extern static bool ResumeCameraCapture();

        /// <summary>
        /// Writes TDeviceOption records into caller memory and returns how many it wrote;
        /// GetCameraParams sizes that memory for 256 records and passes null as the camera name.
        /// </summary>
        [DllImport("EvnevexCapture.dll", EntryPoint = "GetCameraParameters", CharSet = CharSet.Unicode)]
        public static extern int GetCameraParameters(IntPtr deviceOption, string lpCam);

        /// <summary>
        /// SetCameraRender wraps this and takes its arguments in the order callback, width, height.
        /// </summary>
        [DllImport("EvnevexCapture.dll", EntryPoint = "SetCameraRenderForOSR", CharSet = CharSet.Unicode)]
        public static extern bool SetCameraRenderForOSR(int w, int h, TCameraOsrRender cameraOsrRender);

        [DllImport("EvnevexCapture.dll", EntryPoint = "GetCurrentCamInfo", CharSet = CharSet.Ansi)]
        public extern static void GetCurrentCamInfo(out int pw, out int ph, out int pc);

        [DllImport("EvnevexCapture.dll", EntryPoint = "SetCameraRenderForWindow", CharSet = CharSet.Unicode)]
        public static extern bool SetCameraRenderForWindow(int w, int h, IntPtr hWnd);

        [DllImport("EvnevexCapture.dll", EntryPoint = "SetCameraInfo", CharSet = CharSet.Unicode)]
        public static extern int SetCameraInfo(int cf, int cw, int ch);

        [DllImport("EvnevexCapture.dll", EntryPoint = "SetEnableFilter", CharSet = CharSet.Unicode)]
        public extern static void SetEnableFilter(bool b);

        [DllImport("EvnevexCapture.dll", EntryPoint = "SetBrightnessValue", CharSet = CharSet.Unicode)]
        public extern static void SetBrightnessValue(float f);

        /// <summary>
        /// StartCamera calls this with the watermark path, or null when no watermark applies, plus
        /// the flip and position values from StartCameraParams.
        /// </summary>
        [DllImport("EvnevexCapture.dll", EntryPoint = "StartCaptureCamera", CharSet = CharSet.Ansi)]
        public extern static int StartCaptureCamera(int f, int w, int h, string lpCam, string lpPng, int vf, int hf, int position);

        /// <summary>
        /// SetScreenAuthorize wraps this call and rethrows failures; SetCamAuthorize does the same
        /// for the camera call below it.
        /// </summary>
        [DllImport("EvnevexCapture.dll", EntryPoint = "SetAuthorize", CharSet = CharSet.Ansi)]
        public extern static void SetAuthorize(string authorize);

        [DllImport("EvnevexCapture.dll", EntryPoint = "SetCameraAuthorize", CharSet = CharSet.Ansi)]
        public extern static void SetCameraAuthorize(string authorize);

        [DllImport("EvnevexCapture.dll", EntryPoint = "StartTestMic", CharSet = CharSet.Unicode)]
        public extern static int StartTestMic(string lpMic_wszId, string lpSpk_name);

        [DllImport("EvnevexCapture.dll", EntryPoint = "StopTestMic", CharSet = CharSet.Unicode)]
        public extern static bool StopTestMic();

        /// <summary>
        /// Writes the default device id into the builder; GetDefaultAudioDeviceSafe passes a
        /// builder of capacity 1024 and returns its text.
        /// </summary>
        [DllImport("EvnevexCapture.dll", EntryPoint = "GetDefaultAudioDevice", CharSet = CharSet.Unicode)]
        public static extern int GetDefaultAudioDevice(int flow, StringBuilder audioPwsdID);

        [DllImport("EvnevexCapture.dll", EntryPoint = "SetDefaultAudioDevice", CharSet = CharSet.Unicode)]
        public static extern int SetDefaultAudioDevice(string devID);

        [DllImport("EvnevexCapture.dll", EntryPoint = "SetAudioDeviceFormat", CharSet = CharSet.Unicode)]
        public static extern int SetAudioDeviceFormat(string devId, int rate);

        //创建一个线程，从flvFile中取数据，然后采用rtmp发送出去：
        //成功返回线程句柄，错误返回 0。
        //特别说明: rtmpFile为NULL，bRelay没有用，port为端口，范围为 10000-30000。
        //使用方法：
        //1.调用 RelayRtmpFile创建线程后，app程序立马返回，然后不断调用写接口SendPackets写入数据；
        //2.如果想暂停推流，调用PauseRtmpFile实现，然后调用ResumeRtmpFile回复推流。
        //3.要想停止推流，直接 CloseHandle(hThread) 结束推流。
        [DllImport("EvnevexCapture.dll", EntryPoint = "RelayRtmpFile", CharSet = CharSet.Ansi)]
        public extern static int RelayRtmpFile(string flvFile, string rtmpFile, int port, IntPtr bRelay);

        /// <summary>
        /// Per the usage notes above RelayRtmpFile, closing the handle that it returns is how that
        /// relay thread is ended.
        /// </summary>
        [DllImport("kernel32", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// SetGpuEncoder wraps this and copies the flag into IsUseGpuEncoder only when the native
        /// call returns without throwing.
        /// </summary>
        [DllImport("EvnevexCapture.dll", EntryPoint = "SetEnableGpuEncoder", CharSet = CharSet.Ansi)]
        public static extern void SetEnableGpuEncoder(bool bEnable);

        /// <summary>
        /// IsSupportGpuEncoderEx runs this on a task and gives up after about three seconds,
        /// returning false.
        /// </summary>
        [DllImport("EvnevexCapture.dll", EntryPoint = "IsSupportGpuEncoder", CharSet = CharSet.Ansi)]
        public static extern bool IsSupportGpuEncoder();

        /// <summary>
        /// ConvertFlv2Mp4 multiplies its skips argument by 1000 before this call and divides the
        /// result by 1000 afterwards, so the native side works in units a thousand times finer than
        /// the wrapper's.
        /// </summary>
        [DllImport("EvnevexCapture.dll", EntryPoint = "ConvertFlv2Mp4File", CharSet = CharSet.Ansi)]
        public static extern Int64 ConvertFlv2Mp4File(string flvFile, string mp4File, Int64 skips);

        [DllImport("EvnevexCapture.dll", EntryPoint = "StartTestMicEx", CharSet = CharSet.Unicode)]
        public extern static int StartTestMicEx(string lpMicId, string lpSpkId, string lpSpkName);

        /// <summary>
        /// Takes a raw function pointer rather than a delegate type, so the caller must build that
        /// pointer and keep its target alive.
        /// </summary>
        [DllImport("EvnevexCapture.dll", EntryPoint = "SetMusicFn", CharSet = CharSet.Unicode)]
        public extern static void SetMusicFn(IntPtr func);

        /// <summary>
        /// 获得当前播放音乐的当前EQ数据 ,
        /// 没有调用相关函数，返回 0
        /// 有调用相关函数，则返回一个指针，指向BzPlay.dll内部一个数组， （64* sizeof(int）） 空间，可以在调用SetGetRationFunc传入的回调函数里面对函数强行转换使用；
        /// </summary>
        /// <returns></returns>
        [DllImport("EvnevexPlayer.dll", EntryPoint = "GetRealMusiNumFn", CharSet = CharSet.Unicode)]
        public static extern IntPtr GetRealMusiNumFn();


        #endregion

        public delegate void TCaptureCallback(int id, string message);
        public delegate void TIsConnectCamera(bool isConnect, string cam);
        public delegate void TIsConnectMic(bool isConnect, string mic);
        public delegate void TIsConnectSpk(bool isConnect, string spk);
        /// <summary>
        /// Carries the parsed level and the callback id that reported it, which is 3 or 73 in
        /// CaptureCallback.
        /// </summary>
        public delegate void TMicValume(int v, int id);
        public delegate void TOpenFailCamera(bool isFail);
        public delegate void TSpkValume(int v);

        /// <summary>
        /// Holds the delegate that Load registers with Set_CaptureCallBack; keeping it in a field
        /// keeps it reachable while native code may still call it.
        /// </summary>
        public TPrintfMessage printfMessage;

        /// <summary>
        /// The three connect events are raised from CaptureCallback with an arrival or removal
        /// flag. Microphones and speakers pass the device id; cameras pass the name parsed from the
        /// message, and that event is raised on the WPF dispatcher thread.
        /// </summary>
        public event TIsConnectMic IsConnectionMic;
        public event TIsConnectMic IsConnectionSpk;
        public event TIsConnectMic IsConnectionCamera;
        /// <summary>
        /// MicValum and SpkValume carry the integer parsed from the level messages; OpenFailCamera
        /// is raised only with true.
        /// </summary>
        public event TMicValume MicValum;
        public event TOpenFailCamera OpenFailCamera;
        public event TSpkValume SpkValume;
        //记录5s内的断流次数，多的时候停止推流
        List<DateTime> lstPushStreamBreakTime = new List<DateTime>();
        //记录5s内摄像头推流断流次数，多的时候停止摄像头推流
        List<DateTime> lstCameraPushStreamBreakTime = new List<DateTime>();

        /// <summary>
        /// 主屏幕或摄像头断流事件
        /// </summary>
        /// <param name="pushType">0:主屏幕推流 1:摄像头推流</param>
        public delegate void OnPushStreamBreakHandler(int pushType);
        /// <summary>
        /// Raised at most once per burst: when more than 100 screen breaks (id 117) or more than
        /// 150 camera breaks (id 118) fall inside a 5-second window, the matching window is cleared
        /// and the event fires.
        /// </summary>
        public event OnPushStreamBreakHandler OnPushStreamBreak;

        /// <summary>
        /// log4net logger shared by every wrapper in this class; most native failures are only
        /// recorded here.
        /// </summary>
        log4net.ILog logger = log4net.LogManager.GetLogger("EvnevexCaptureApi");

        /// <summary>
        /// 麦克风有变化，刷新麦克列表
        /// </summary>
        /// <param name="lstMic"></param>
        public delegate void MicrophoneListRefreshHandler(List<Entity.Com.ComEntity> lstMic);
        /// <summary>
        /// 麦克风列表有变化，刷新麦克列表
        /// </summary>
        public event MicrophoneListRefreshHandler OnMicrophoneListRefresh;
        /// <summary>
        /// 扬声器有变化，刷新扬声器列表
        /// </summary>
        /// <param name="lstSpk"></param>
        public delegate void SpeakerListRefreshHandler(List<Entity.Com.ComEntity> lstSpk);
        /// <summary>
        /// 扬声器列表有变化，刷新扬声器列表
        /// </summary>
        public event SpeakerListRefreshHandler OnSpeakerListRefresh;
        /// <summary>
        /// 摄像头列表有变化
        /// </summary>
        /// <param name="lstCamera"></param>
        public delegate void CameraListRefreshHandler(List<string> lstCamera);
        /// <summary>
        /// 摄像头列表有变化，刷新摄像头列表
        /// </summary>
        public event CameraListRefreshHandler OnCameraListRefresh;
        /// <summary>
        /// 默认系统设备变化
        /// </summary>
        /// <param name="deviceFlow">0:扬声器，1：话筒</param>
        /// <param name="devId"></param>
        public delegate void DefaultDeviceChangedHandler(int deviceFlow, string devId);
        /// <summary>
        /// Raised only for ids that begin with the speaker endpoint prefix, always with
        /// DEVICE_FLOW_SPEAKER; default-device messages carrying other ids raise nothing.
        /// </summary>
        public event DefaultDeviceChangedHandler OnDefaultDeviceChanged;

        /// <summary>
        /// Each cache has its own lock object. Readers copy the list under that lock, while
        /// Refresh* and CaptureCallback change the contents under the same lock.
        /// </summary>
        object spk_locker = new object();
        List<Entity.Com.ComEntity> lstSpeaker = new List<Entity.Com.ComEntity>();
        object mic_locker = new object();
        List<Entity.Com.ComEntity> lstMic = new List<Entity.Com.ComEntity>();
        object cam_locker = new object();
        List<string> lstCamera = new List<string>();

        /// <summary>
        /// Group 1 is the text inside the first pair of double quotes and group 2 is the text
        /// inside the parentheses after them. For example "Speakers" (abc) gives name Speakers and
        /// id abc. Because \(+ and \)+ take repeated brackets, "Mic" ((id)) still yields id.
        /// </summary>
        Regex devicesReg = new Regex(@"""(.+?)""\s?\(+(.+?)\)+");

        /// <summary>
        /// Returns a snapshot copy so callers can enumerate it while CaptureCallback or
        /// RefreshSpeakerList change the cache on other threads.
        /// </summary>
        public List<Entity.Com.ComEntity> GetSpeakerList()
        {
            lock (spk_locker)
            {
                List<Entity.Com.ComEntity> lstSpk = new List<Entity.Com.ComEntity>(lstSpeaker);
                return lstSpk;
            }
        }

        /// <summary>
        /// The count is read under the same lock as the list, so it matches a consistent state of
        /// the cache.
        /// </summary>
        public int SpeakerListCount
        {
            get
            {
                lock (spk_locker)
                {
                    if (lstSpeaker == null)
                    {
                        return 0;
                    }
                    return lstSpeaker.Count;
                }
            }
        }

        /// <summary>
        /// Returns null for an empty id, an empty cache or an id that is not cached; when two
        /// entries share a Key, FirstOrDefault returns the first one's Value.
        /// </summary>
        public string GetSpeakerName(string spkId)
        {
            List<Entity.Com.ComEntity> listSpk = GetSpeakerList();
            if (string.IsNullOrEmpty(spkId) || listSpk == null || listSpk.Count == 0)
            {
                return null;
            }
            Entity.Com.ComEntity spkEntity = listSpk.FirstOrDefault(s => s.Key == spkId);
            if (spkEntity != null)
            {
                return spkEntity.Value;
            }
            return null;
        }

        /// <summary>
        /// Snapshot copy of the microphone cache taken under mic_locker, so later hot-plug changes
        /// do not affect the caller's list.
        /// </summary>
        public List<Entity.Com.ComEntity> GetMicrophoneList()
        {
            lock (mic_locker)
            {
                List<Entity.Com.ComEntity> lstMicrophone = new List<Entity.Com.ComEntity>(lstMic);
                return lstMicrophone;
            }
        }

        /// <summary>
        /// The microphone count is read under mic_locker, like the list itself.
        /// </summary>
        public int MicrophoneListCount
        {
            get
            {
                lock (mic_locker)
                {
                    if (lstMic == null)
                    {
                        return 0;
                    }
                    return lstMic.Count;
                }
            }
        }

        /// <summary>
        /// Snapshot copy of the camera names taken under cam_locker; camera hot-plug updates run on
        /// the UI dispatcher.
        /// </summary>
        public List<string> GetCameraList()
        {
            lock (cam_locker)
            {
                List<string> lstCam = new List<string>(lstCamera);
                return lstCam;
            }
        }

        /// <summary>
        /// The camera count is read under cam_locker, so it matches a consistent state of the list.
        /// </summary>
        public int CameraListCount
        {
            get
            {
                lock (cam_locker)
                {
                    if (lstCamera == null)
                    {
                        return 0;
                    }
                    return lstCamera.Count;
                }
            }
        }

        #region 交互

        /// <summary>
        /// 是否使用 GPU 编码
        /// </summary>
        public bool IsUseGpuEncoder { get; set; }

        /// <summary>
        /// 录制开始事件
        /// </summary>
        /// <param name="isStart"></param>
        public delegate void OnMicCaptureChangedHandler(bool isStart, string micId);
        /// <summary>
        /// 录制麦克风开始事件
        /// </summary>
        public event OnMicCaptureChangedHandler OnMicCaptureChanged;

        /// <summary>
        /// 录制开始事件
        /// </summary>
        /// <param name="isStart"></param>
        public delegate void OnSpkCaptureChangedHandler(bool isStart, string spkId);
        /// <summary>
        /// 录制扬声器开始事件
        /// </summary>
        public event OnSpkCaptureChangedHandler OnSpkCaptureChanged;

        /// <summary>
        /// 摄像头启动事件
        /// </summary>
        public delegate void OnCameraCaptureStartHandler();
        /// <summary>
        /// 录制摄像头开始事件
        /// </summary>
        public event OnCameraCaptureStartHandler OnCameraCaptureStart;

        /// <summary>
        /// 摄像头启动错误事件
        /// </summary>
        public delegate void OnCameraCaptureErrorReturnHandler(string camera, int resultCode);
        /// <summary>
        /// 录制摄像头启动错误事件
        /// </summary>
        public event OnCameraCaptureErrorReturnHandler OnCameraCaptureErrorReturn;

        /// <summary>
        /// 推流线程错误返回事件
        /// </summary>
        public delegate void OnPushStreamThreadReturnErrorHandler(PushStreamType pushStreamType, int returnCode);
        public event OnPushStreamThreadReturnErrorHandler OnPushStreamThreadReturnError;

        #endregion


        /// <summary>
        /// Construction calls into the native DLL right away through Init, but the message callback
        /// is not registered until Load is called.
        /// </summary>
        public EvnevexCaptureApi()
        {
            Init();
        }

        /// <summary>
        /// HandleProcessCorruptedStateExceptions lets the catch block on the .NET Framework receive
        /// faults such as access violations raised inside native code; the same pair of attributes
        /// guards every native wrapper below. Here an error is only logged, so the object is still
        /// created.
        /// </summary>
        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        private void Init()
        {
            try
            {
                StartMMNotificationClient();

                SetMicSpkThreshold(20);

                // With MaxTargetHeight at 1080, a height of 480 passes RecalcVideoSize unchanged,
                // so the native side receives 15, 640, 480.
                SetVideo(15, 640, 480);
            }
            catch (Exception ex)
            {
                logger.Error("Init Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns the native pointer as is, or IntPtr.Zero when the call throws.
        /// </summary>
        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        public IntPtr EvnevexGetPushMusic()
        {
            try
            {
                return GetPushMusic();
            }
            catch (Exception ex)
            {
                logger.Error("EvnevexGetPushMusic Error:" + ex.Message, ex);
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// 连麦时进行静态画面的摄像头推流
        /// </summary>
        /// <param name="hbm"></param>
        /// <returns></returns>
        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        public int EvnevexCamPushStaticImg(IntPtr hbm)
        {
            // Pushes the bitmap, then deletes it whatever the push returned, so the handle is
            // invalid after this call. If the push itself throws, -99 is returned and the delete
            // step is never reached.
            try
            {
                //推到服务器去
                int result = PushBitMapFrame(hbm);
                try
                {
                    logger.Info("连麦关闭摄像头 CloseHandle(hBitmap):" + hbm.ToString());
                    DeleteObject(hbm);
                }
                catch (Exception ex)
                {
                    logger.Error("连麦关闭摄像头 CloseHandle(hBitmap)" + ex.Message, ex);
                }

                return result;
            }
            catch (Exception ex)
            {
                logger.Error("连麦关闭摄像头BztCamPushStaticImg Error:" + ex.Message, ex);
                return -99;
            }
        }

        /// <summary>
        /// 连麦中进行摄像头推流
        /// </summary>
        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        public int EvnevexPushCameraFrame(int f, int w, int h, string lpCam, StartCameraParams param, IntPtr hbm)
        {
            try
            {
                // The watermark is used only when the flag is set, the path is not empty and the
                // file exists; otherwise null goes to the native call.
                string filepath = param.Watermark;
                if (!param.IsUseWatermark || string.IsNullOrEmpty(filepath) || !File.Exists(filepath))
                {
                    filepath = null;
                }
                else
                {
                    logger.Info("有图片开始处理水印");
                    // Scales the watermark to 20% of the frame width, capped at 180 pixels: for
                    // example w = 640 gives a 128-pixel target.
                    filepath = GetWatermarkThumbnail(filepath, w, 0.2);
                    logger.Info("有图片开始处理水印后");
                }

                // CamVer, CamHor and WatermarkCameraPostion are passed through unchanged as the
                // flip and position arguments.
                int result = PushCameraFrame(f, w, h, lpCam, filepath
                    , param.CamVer, param.CamHor, param.WatermarkCameraPostion, hbm);
                try
                {
                    logger.Info(" CloseHandle(hBitmap):" + hbm.ToString());
                    DeleteObject(hbm);

                }
                catch (Exception ex)
                {
                    logger.Error(" CloseHandle(hBitmap)" + ex.Message, ex);
                }

                return result;
            }
            catch (Exception ex)
            {
                logger.Error("EvnevexPushCameraFrame Error:" + ex.Message, ex);
                return -99;
            }
        }

        /// <summary>
        /// The frame rate is passed through unchanged, while the size is capped first: a 3840x2160
        /// request reaches the native side as 1920x1080.
        /// </summary>
        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        public void SetVideo(int f, int vw, int vh)
        {
            try
            {
                var videoSize = RecalcVideoSize(vw, vh);
                //计算视频缩放大小，减少cpu压力。
                SetVideoInfo(f, videoSize.Width, videoSize.Height);
            }
            catch (Exception ex)
            {
                logger.Error("EvnevexGetPushMusic Error:" + ex.Message, ex);
            }
        }

        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        public void StopMMNotification()
        {
            try
            {
                StopMMNotificationClient();
            }
            catch (Exception ex)
            {
                logger.Error("StopMMNotificationClient Error:" + ex.Message, ex);
            }
        }

        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        public void SetMicSpkThresholds(uint t)
        {
            try
            {
                SetMicSpkThreshold(t);
            }
            catch (Exception ex)
            {
                logger.Error("SetMicSpkThreshold Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// The callback is registered before the devices are enumerated, and Load must run before
        /// any level, hot-plug or stream-break event can fire.
        /// </summary>
        public void Load()
        {
            printfMessage = CaptureCallback;
            Set_CaptureCallBack(printfMessage);
            GetDevicesNew();
        }

        /// <summary>
        /// Each native message is routed to the first branch whose test matches, so the order of
        /// the branches matters. Any exception in a branch, such as a short message in Substring or
        /// an overflowing number, is caught and logged at the end.
        /// </summary>
        public void CaptureCallback(int id, string message)
        {
            try
            {
                // Ids at or below zero are only logged, except -125, which goes on to the later
                // branches so its text can still match the camera-open failure check.
                if (id <= 0 && id != -125)
                {
                    logger.Error(string.Format("CaptureCallback Error: id={0}, msg={1}", id, message));
                }
                else if (message.StartsWith("Couldn't open camera input stream"))
                {
                    OpenFailCamera?.Invoke(true);
                }
                else if (id == 117)
                {
                    //记录5s内的断流次数，多的时候停止推流

                    DateTime now = DateTime.Now;
                    // Sliding window: timestamps older than 5 seconds are dropped before the new
                    // one is added. With 101 breaks inside 5 seconds the count is 101 > 100, so
                    // the event fires and the window is cleared, and the next event needs another
                    // 101 breaks.
                    lstPushStreamBreakTime.RemoveAll(t => (now - t).TotalSeconds > 5);
                    lstPushStreamBreakTime.Add(now);

                    if (lstPushStreamBreakTime.Count > 100)
                    {
                        logger.Error("CaptureCallback:id == 117, 主屏幕推流断了");
                        lstPushStreamBreakTime.Clear();
                        OnPushStreamBreak?.Invoke(PUSH_STREAM_TYPE_MAIN);
                    }
                }
                else if (id == 118)
                {
                    // The camera window keeps the same 5-second span but needs more than 150
                    // breaks before it fires.
                    DateTime now = DateTime.Now;
                    lstCameraPushStreamBreakTime.RemoveAll(t => (now - t).TotalSeconds > 5);
                    lstCameraPushStreamBreakTime.Add(now);

                    if (lstCameraPushStreamBreakTime.Count > 150)
                    {
                        logger.Error("CaptureCallback:id == 118，摄像头推流断了");
                        lstCameraPushStreamBreakTime.Clear();
                        OnPushStreamBreak?.Invoke(PUSH_STREAM_TYPE_CAMERA);
                    }
                }

                else if (id == 3 && (message?.StartsWith(pattenSpk) ?? false))
                {
                    // Group 1 captures the digits: "spk level is 42" gives 42. A number too large
                    // for Int32 makes Convert throw, and the outer catch logs it.
                    Regex reg = new Regex(@"spk level is\s?(\d+)");
                    Match match = reg.Match(message);
                    if (match.Success)
                    {
                        SpkValume?.Invoke(Convert.ToInt32(match.Groups[1].Value));
                    }
                }
                else if ((id == 3 || id == 73) && (message?.StartsWith(pattenMic) ?? false))
                {
                    Regex reg = new Regex(@"mic level is\s?(\d+)");
                    Match match = reg.Match(message);
                    if (match.Success)
                    {
                        MicValum?.Invoke(Convert.ToInt32(match.Groups[1].Value), id);
                    }

                }
                //设备插拔
                else if (id == 3 && (message == null || message.IndexOf(cameraStartCaptureText) < 0))
                {
                    logger.Info("设备插拔：" + message);
                    if (message?.StartsWith(@"device {0.0.1.00000000}.") ?? false)
                    {
                        // The id is the 55 characters that follow "device "; a shorter message
                        // throws and ends in the outer catch.
                        string micId = message.Substring("device ".Length, 55);
                        // The last character of the message picks the action: 8 or 4 removes the
                        // device, 1 adds it, and any other ending does nothing.
                        if (message.EndsWith(@"8") || message.EndsWith(@"4"))
                        {
                            lock (mic_locker)
                            {
                                // The microphone removal event is raised even when the id was not
                                // in the cache, unlike the speaker branch below.
                                int index = lstMic.FindIndex(m => m.Key == micId);
                                if (index >= 0)
                                {
                                    lstMic.RemoveAt(index);
                                }
                            }
                            IsConnectionMic?.Invoke(false, micId);
                        }
                        else if (message.EndsWith(@"1"))
                        {
                            lock (mic_locker)
                            {
                                int index = lstMic.FindIndex(m => m.Key == micId);
                                // On arrival of an uncached id, the whole list is enumerated again
                                // from the native side under the lock rather than the id being
                                // inserted alone. OnMicrophoneListRefresh is not raised for this
                                // change.
                                if (index < 0)
                                {
                                    var micList = GetDevices4MicrophoneList();
                                    lstMic.Clear();
                                    lstMic.AddRange(micList);
                                }
                            }

                            IsConnectionMic?.Invoke(true, micId);
                        }
                    }
                    else if (message?.StartsWith(@"device {0.0.0.00000000}.") ?? false)
                    {
                        string spkId = message.Substring("device ".Length, 55);
                        if (message.EndsWith(@"8") || message.EndsWith(@"4"))
                        {
                            // The removed flag moves the event outside the lock and raises it only
                            // when a cached entry was actually removed.
                            bool removed = false;
                            lock (spk_locker)
                            {
                                int index = lstSpeaker.FindIndex(m => m.Key == spkId);
                                if (index >= 0)
                                {
                                    lstSpeaker.RemoveAt(index);
                                    removed = true;
                                }
                            }
                            if (removed)
                            {
                                IsConnectionSpk?.Invoke(false, spkId);
                            }
                        }
                        else if (message.EndsWith(@"1"))
                        {
                            lock (spk_locker)
                            {
                                int index = lstSpeaker.FindIndex(m => m.Key == spkId);
                                if (index < 0)
                                {
                                    // As with microphones, an unknown speaker id triggers a full
                                    // enumeration that replaces the cache contents under the lock.
                                    var spkList = GetDevices4SpeakerList();
                                    lstSpeaker.Clear();
                                    lstSpeaker.AddRange(spkList);
                                }
                            }

                            IsConnectionSpk?.Invoke(true, spkId);
                        }
                    }
                    else if (message?.StartsWith(@"usb camera is remove") ?? false)
                    {
                        // The camera name is the text after the "usb camera is remove:" prefix, up
                        // to the first CR or LF.
                        string camera = message.Substring("usb camera is remove:".Length).Split('\r', '\n')[0];

                        // The cache change and the event both run later on the WPF dispatcher, so
                        // handlers see them on the UI thread. List.Remove drops only the first
                        // matching name.
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            lock (cam_locker)
                            {
                                lstCamera.Remove(camera);
                            }
                            IsConnectionCamera?.Invoke(false, camera);
                        }));
                    }
                    //USB摄像头接入
                    else if (message?.StartsWith(@"usb camera is connected") ?? false)
                    {
                        // Here the name is parsed inside the dispatcher action. Add does not check
                        // for duplicates, so repeated connect notices give repeated entries.
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            string camera = message.Substring("usb camera is connected:".Length).Split('\r', '\n')[0];
                            lock (cam_locker)
                            {
                                lstCamera.Add(camera);
                            }
                            IsConnectionCamera?.Invoke(true, camera);
                        }));
                    }
                }
                else if (id == 4 && message != null && message.StartsWith("DefaultDevice"))
                {
                    // For example "DefaultDevice {0.0.0.00000000}.x" gives the id
                    // "{0.0.0.00000000}.x" after the 14-character prefix is cut off, which then
                    // matches the speaker test below.
                    string devID = message.Substring("DefaultDevice ".Length);

                    if (!string.IsNullOrEmpty(devID) && devID.StartsWith(@"{0.0.0.00000000}."))
                    {
                        OnDefaultDeviceChanged?.Invoke(DEVICE_FLOW_SPEAKER, devID);
                    }
                }
                else if (id == 3 && message.IndexOf(cameraStartCaptureText) >= 0)
                {
                    OnCameraCaptureStart?.Invoke();
                }
            }
            catch (Exception ex)
            {
                logger.Error("CaptureCallback:" + ex.Message, ex);
            }
        }



        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        public void GetDevices_OLD(bool isPageLoad = false)
        {
        }

        /// <summary>
        /// v2.2.1版本新增，返回设备列表
        /// </summary>
        public void GetDevicesNew()
        {
            // Refreshes speakers, then microphones, then cameras; each step raises its own refresh
            // event.
            RefreshSpeakerList();
            RefreshMicrophoneList();
            RefreshCameraList();
        }
        /// <summary>
        /// Enumeration runs before the lock is taken; the swap and the event then happen under the
        /// lock. Handlers receive the live cache, not a copy, and run while the lock is held.
        /// </summary>
        public void RefreshSpeakerList()
        {
            var spkList = GetDevices4SpeakerList();
            lock (spk_locker)
            {
                lstSpeaker.Clear();
                lstSpeaker.AddRange(spkList);
                OnSpeakerListRefresh?.Invoke(lstSpeaker);
            }
        }
        /// <summary>
        /// Same pattern for microphones: enumerate first, then replace the cache and raise
        /// OnMicrophoneListRefresh while holding mic_locker.
        /// </summary>
        public void RefreshMicrophoneList()
        {
            var micList = GetDevices4MicrophoneList();
            lock (mic_locker)
            {
                lstMic.Clear();
                lstMic.AddRange(micList);
                OnMicrophoneListRefresh?.Invoke(lstMic);
            }
        }
        /// <summary>
        /// Same pattern for cameras; handlers of OnCameraListRefresh receive the live lstCamera
        /// while cam_locker is held.
        /// </summary>
        public void RefreshCameraList()
        {
            var camList = GetDevices4CameraList();
            lock (cam_locker)
            {
                lstCamera.Clear();
                lstCamera.AddRange(camList);
                OnCameraListRefresh?.Invoke(lstCamera);
            }
        }

        /// <summary>
        /// Builds entries with Key = group 2 (id) and Value = group 1 (name). Lines that do not
        /// match devicesReg are dropped. On an exception the entries parsed so far are returned,
        /// possibly none.
        /// </summary>
        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        private List<Entity.Com.ComEntity> GetDevices4SpeakerList()
        {
            List<Entity.Com.ComEntity> lstSpk = new List<Entity.Com.ComEntity>();
            try
            {
                StringBuilder spkNames = new StringBuilder(1024); //扬声器
                GetEndpointNames(1, spkNames);
                var spkArray = spkNames.ToString().Split('\n');
                foreach(var item in spkArray)
                {
                   Match mime = devicesReg.Match(item);
                    if (mime.Success)
                    {//m.Groups[i]："i"是第几个左括弧
                        string key = mime.Groups[2].Value;
                        string value = mime.Groups[1].Value;
                        Entity.Com.ComEntity spkEntity = new Entity.Com.ComEntity(key,value);
                        lstSpk.Add(spkEntity);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("GetSpeakerList Error: " + ex.Message + "\n", ex);
            }

            return lstSpk;
        }

        /// <summary>
        /// Same parsing as the speaker list, with flow 0; the local lstMic here hides the field of
        /// the same name.
        /// </summary>
        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        private List<Entity.Com.ComEntity> GetDevices4MicrophoneList()
        {
            List<Entity.Com.ComEntity> lstMic = new List<Entity.Com.ComEntity>();
            try
            {
                StringBuilder micNames = new StringBuilder(1024); //麦克风
                GetEndpointNames(0, micNames);
                var micArray = micNames.ToString().Split('\n');
                foreach(var item in micArray)
                {
                    Match mime = devicesReg.Match(item);
                    if (mime.Success)
                    {//m.Groups[i]："i"是第几个左括弧
                        string key = mime.Groups[2].Value;
                        string value = mime.Groups[1].Value;
                        Entity.Com.ComEntity micEntity = new Entity.Com.ComEntity(key,value);
                        lstMic.Add(micEntity);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("GetMicrophoneList Error: " + ex.Message + "\n", ex);
            }

            return lstMic;
        }

        /// <summary>
        /// Names are taken line by line without regex parsing. The last segment after splitting is
        /// always removed, which expects a trailing '\n': "CamA\nCamB\n" gives CamA and CamB, and
        /// an empty buffer gives an empty list.
        /// </summary>
        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        private List<string> GetDevices4CameraList()
        {
            List<string> lstCam = new List<string>();
            try
            {
                //更新摄像头列表
                StringBuilder cameraNames = new StringBuilder(1024); //摄像头
                GetCameraNames(cameraNames);
                var cameraArray = cameraNames.ToString().Split('\n').ToList();
                cameraArray.RemoveAt(cameraArray.Count - 1);

                foreach (var item in cameraArray)
                {
                    lstCam.Add(item);
                }
            }
            catch (Exception ex)
            {
                logger.Error("GetCameraList Error: " + ex.Message + "\n", ex);
            }

            return lstCam;
        }


        #region 录屏、录制、推流

        /// <summary>
        /// Returns as soon as the thread is started; the native result is only logged and is not
        /// reported to the caller.
        /// </summary>
        public void StartCapture(IntPtr hWnd, int x, int y, int w, int h, int f)
        {
            try
            {
                _recordThread = new Thread(() =>
                {
                    logger.Info("StartCaptureInvoker Start");
                    var result = StartCaptureInvoker(hWnd, x, y, w, h, f);
                    logger.Info("StartCaptureInvoker End:" + result);
                });
                _recordThread.Start();

            }
            catch (Exception ex)
            {
                logger.Error("切换句柄" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Maps a managed exception from the native start to -99, which the thread then logs.
        /// </summary>
        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        private int StartCaptureInvoker(IntPtr hWnd, int x, int y, int w, int h, int f)
        {
            try
            {
                var result = StartVideoCapture(hWnd, x, y, w, h, f);
                return result;
            }
            catch (Exception ex)
            {
                logger.Error("切换句柄StartCaptureInvoker:" + ex.Message, ex);
                return -99;
            }
        }

        /// <summary>
        /// Adds a second catch around SetWndInfoSafe, which already catches and logs native
        /// failures.
        /// </summary>
        public void SetWnd(int x, int y, int w, int h)
        {
            try
            {
                SetWndInfoSafe(x, y, w, h);
            }
            catch (Exception ex)
            {
                logger.Error("设置重新设置录制窗口的区域" + ex.Message, ex);
            }
        }

        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        private void SetWndInfoSafe(int x, int y, int w, int h)
        {
            try
            {
                SetWndInfo(x, y, w, h);
            }
            catch (Exception ex)
            {
                logger.Error("SetWndInfo Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Unlike most wrappers here, pause, resume and stop log a failure and then rethrow it, so
        /// callers must handle the exception.
        /// </summary>
        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        public bool PauseCapture()
        {
            try
            {
                logger.Info("PauseVideoCapture");
                return PauseVideoCapture();
            }
            catch (Exception ex)
            {
                logger.Error("PauseVideoCapture Error:" + ex.Message, ex);
                throw ex;
            }
        }

        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        public bool ResumeCapture()
        {
            try
            {
                logger.Info("ResumeVideoCapture");
                return ResumeVideoCapture();
            }
            catch (Exception ex)
            {
                logger.Error("ResumeVideoCapture Error:" + ex.Message, ex);
                throw ex;
            }
        }

        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        public bool StopCapture()
        {
            try
            {
                logger.Info("StopVideoCapture");
                return StopVideoCapture();
            }
            catch (Exception ex)
            {
                logger.Error("StopCapture Error:" + ex.Message, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Two hops: Task.Run queues the action on the thread pool, which then creates and starts a
        /// dedicated thread for StartProgramSafe. The method returns before either runs, so
        /// _recordThread may not be set yet when it returns.
        /// </summary>
        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        public void StartRecordScreen(int x, int y, int w, int h, int f, IntPtr handle, int vw, int vh, string outFileName)
        {
            try
            {
                Action<int, int, int, int, int, IntPtr, int, int, string> action = new Action<int, int, int, int, int, IntPtr, int, int, string>((xx, yy, ww, hh, ff, handleOne, vwOne, vhOne, outFileNameOne) =>
                {
                    _recordThread = new Thread(() =>
                    {
                        try
                        {
                            StartProgramSafe(xx, yy, ww, hh, ff, handleOne, vwOne, vhOne, outFileNameOne);
                        }
                        catch (Exception ex)
                        {
                            logger.Error("StartRecordScreen" + ex.Message, ex);
                        }
                    });
                    _recordThread.Start();
                });
                System.Threading.Tasks.Task.Run(() => action(x, y, w, h, f, handle, vw, vh, outFileName));
            }
            catch (Exception ex)
            {
                logger.Error("StartRecordScreen" + ex.Message, ex);
            }
        }

        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        private void StartProgramSafe(int x, int y, int w, int h, int f, IntPtr handle, int vw, int vh, string outFileName)
        {
            try
            {
                StartProgram(x, y, w, h, f, handle, vw, vh, outFileName);
            }
            catch (Exception ex)
            {
                logger.Error("StartProgram Error:" + ex.Message, ex);
            }
        }


        /// <summary>
        /// The worker thread caps the size, prepares the watermark and then pushes. A result &lt;=
        /// 0 raises OnPushStreamThreadReturnError with MainPushStream on that worker thread.
        /// </summary>
        public void StartRecordStream(int f, int vw, int vh, string outFileName, string lpPng, int pos, string localurl = null)
        {
            try
            {
                _recordThread = new Thread(() =>
                {
                    try
                    {
                        // For example 2560x1440 exceeds 1080, so the ratio 1.777… gives 1920x1080
                        // for both the watermark and the push.
                        var videoSize = RecalcVideoSize(vw, vh);
                        logger.Info(string.Format("开始视频推流StartRecordStream:{0}*{1}", videoSize.Width, videoSize.Height));

                        string filepath = lpPng;
                        if (string.IsNullOrEmpty(filepath) || !File.Exists(filepath))
                        {
                            logger.Info("开始视频推流StartRecordStream:水印文件无效, lpPng=" + filepath);
                            filepath = null;
                        }
                        else
                        {
                            logger.Info("主屏幕：有水印图片开始处理水印--开始");
                            // The main-stream watermark uses 10% of the width, capped at 180, and
                            // a fixed target file that GetTempFilePath deletes and reuses on each
                            // start.
                            filepath = GetWatermarkThumbnail(filepath, videoSize.Width, 0.1,
                                Const.CACHE_DIR + Path.DirectorySeparatorChar + "temp_watermark_main.png");
                            logger.Info("主屏幕：有水印图片开始处理水印--结束");
                        }

                        logger.Info("开始视频推流StartRecordStream");
                        int result = StartPushStreamSafe(f, videoSize.Width, videoSize.Height, outFileName, filepath, pos, localurl);
                        logger.Info("结束视频推流StartRecordStream:" + result);
                        //推流异常
                        if (result <= 0)
                        {
                            OnPushStreamThreadReturnError?.Invoke(PushStreamType.MainPushStream, result);
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Error("StartRecordStream" + ex.Message, ex);
                    }
                });
                _recordThread.Start();
            }
            catch (Exception ex)
            {
                logger.Error("StartRecordStream" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Reorders lpPng and localurl into the native parameter order and maps a managed exception
        /// to -99.
        /// </summary>
        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        private int StartPushStreamSafe(int f, int vw, int vh, string outFileName, string lpPng, int pos, string localurl = null)
        {
            try
            {
                return StartPushStream(f, vw, vh, outFileName, localurl, lpPng, pos);
            }
            catch (Exception ex)
            {
                logger.Error("StartRecordStream Error: " + ex.Message, ex);
                return -99;
            }
        }

        //设置推送的信令序号间隔
        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        public void SetGopThreshold1(uint g)
        {
            // Unlike the swallowing wrappers, this one and the sound-way and camera-authorize
            // wrappers rethrow with throw, which keeps the original stack trace.
            try
            {
                SetGopThreshold(g);
            }
            catch (Exception ex)
            {
                logger.Error("SetGopThreshold Error: " + ex.Message, ex);
                throw;
            }
        }

        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        public void EvnevexSetSoundWay(int flag)
        {
            try
            {
                SetSoundWay(flag);
            }
            catch (Exception ex)
            {
                logger.Error("EvnevexSetSoundWay Error: " + ex.Message, ex);
                throw;
            }
        }

        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        public void SetScreenAuthorize(string auth)
        {
            try
            {
                logger.Info("SetAuthorize:" + auth);
                SetAuthorize(auth);
            }
            catch (Exception ex)
            {
                logger.Error("SetScreenAuthorize Error: " + ex.Message, ex);
                throw ex;
            }
        }

        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        public void SetCamAuthorize(string auth)
        {
            try
            {
                SetCameraAuthorize(auth);
            }
            catch (Exception ex)
            {
                logger.Error("SetCameraAuthorize Error: " + ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// 仅供连麦使用
        /// </summary>
        /// <param name="hbm"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        public int PushRecordStream(IntPtr hbm, int x, int y)
        {
            // The x and y arguments are not forwarded; the native call always receives -1, -1. The
            // bitmap is deleted on success and on exception alike, and 0 is returned when the push
            // throws.
            try
            {
                int result = PushVideoFrame(hbm, -1, -1);
                DeleteObject(hbm);
                return result;
            }
            catch (Exception ex)
            {
                logger.Error("PushRecordStream:" + ex.Message);
                DeleteObject(hbm);
                return 0;
            }
        }

        /// <summary>
        /// Stops the main push; the worker thread from StartRecordStream then logs its result and
        /// may raise the error event if that result is &lt;= 0.
        /// </summary>
        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        public void StopRecordStream()
        {
            try
            {
                logger.Info("结束视频推流StopRecordStream");
                StopPushStream();
            }
            catch (Exception ex)
            {
                logger.Error("结束视频推流" + ex.Message);
            }
        }
        #endregion

        #region 麦克风操作

        /// <summary>
        /// A null id selects the first cached microphone, and an empty cache returns false. A
        /// non-null id is passed on without checking the cache. True means only that no exception
        /// occurred.
        /// </summary>
        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        public bool SetMic(string micID)
        {
            try
            {
                if (micID == null)
                {
                    if (lstMic.Count > 0)
                    {
                        SetMicphInfo(lstMic[0].Key);
                    }
                    else
                        return false;
                }
                else
                {
                    SetMicphInfo(micID);
                }
                return true;
            }
            catch (Exception ex)
            {
                logger.Error("SetMic Error:" + ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// OnMicCaptureChanged(true) is raised on the new thread before the native capture begins;
        /// the capture result is only logged.
        /// </summary>
        public void StartMic(string micID)
        {
            try
            {
                _recordThread = new Thread(() =>
                {
                    try
                    {
                        logger.Info("开始录制麦克风");
                        OnMicCaptureChanged?.Invoke(true, micID);
                        int result = StartMicCaptureSafe(micID);
                        logger.Info("结束录制麦克风：" + result);
                    }
                    catch (Exception ex)
                    {
                        logger.Error("开始录制麦克风" + ex.Message, ex);
                    }
                });
                _recordThread.Start();
            }
            catch (Exception ex)
            {
                logger.Error("开始录制麦克风" + ex.Message, ex);
            }
        }

        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        private int StartMicCaptureSafe(string micID)
        {
            try
            {
                return StartMicCapture(micID);
            }
            catch (Exception ex)
            {
                logger.Error("开始录制麦克风Error:" + ex.Message, ex);
                return -99;
            }
        }

        /// <summary>
        /// Raises OnMicCaptureChanged(false, null) even when StopMicCapture reports false, so
        /// handlers cannot tell which device stopped.
        /// </summary>
        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        public void StopMic()
        {
            try
            {
                logger.Info("StopMicCapture");
                bool isSuccess = StopMicCapture();
                logger.Info(string.Format("StopMicCapture res={0}", isSuccess));
                OnMicCaptureChanged?.Invoke(false, null);
            }
            catch (Exception ex)
            {
                logger.Error("结束视频推流" + ex.Message, ex);
            }
        }
        #endregion

        #region 扬声器操作

        /// <summary>
        /// Same rules as SetMic: null selects the first cached speaker, an empty cache returns
        /// false, and any other id is passed through as given.
        /// </summary>
        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        public bool SetSpk(string spkID)
        {
            try
            {
                if (spkID == null)
                {
                    if (lstSpeaker.Count > 0)
                    {
                        SetSpeakInfo(lstSpeaker[0].Key);
                    }
                    else
                        return false;
                }
                else
                {
                    SetSpeakInfo(spkID);
                }

                return true;
            }
            catch (Exception ex)
            {
                logger.Error("设置扬声器 Error:" + ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// The event is raised on the new thread before the native capture begins; the capture
        /// result is only logged.
        /// </summary>
        public void StartSpk(string spkID)
        {
            try
            {
                _recordThread = new Thread(() =>
                {
                    if (OnSpkCaptureChanged != null)
                    {
                        OnSpkCaptureChanged(true, spkID);
                    }
                    logger.Info("StartSpkCapture Start");
                    int result = StartSpkCaptureSafe(spkID);
                    logger.Info("StartSpkCapture End:" + result);
                });
                _recordThread.Start();
            }
            catch (Exception ex)
            {
                logger.Error(" 开始录制扬声器:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns -1 on a managed exception, not the -99 used by the other start wrappers.
        /// </summary>
        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        private int StartSpkCaptureSafe(string spkID)
        {
            try
            {
                return StartSpkCapture(spkID);
            }
            catch (Exception ex)
            {
                logger.Error(" 开始录制扬声器Error:" + ex.Message, ex);
                return -1;
            }
        }

        /// <summary>
        /// Raises OnSpkCaptureChanged(false, null) after the stop call whatever it returned; only
        /// the result is logged.
        /// </summary>
        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        public void StopSpk()
        {
            try
            {
                logger.Info("StopSpkCapture");
                bool isSuccess = StopSpkCapture();
                logger.Info(string.Format("StopSpkCapture res={0}", isSuccess));
                OnSpkCaptureChanged?.Invoke(false, null);
            }
            catch (Exception ex)
            {
                logger.Error(" 停止录制扬声器Error:" + ex.Message, ex);
            }
        }
        #endregion

        /// <summary>
        /// Ends the recording started by StartRecordScreen; a failure is only logged.
        /// </summary>
        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        public void StopRecordScreen()
        {
            try
            {
                StopProgram();
            }
            catch (Exception ex)
            {
                logger.Error("结束录屏StopProgram Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Three outcomes: the native value, -90 for a null or empty id, or -99 when the call
        /// throws.
        /// </summary>
        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        public float GetDeviceV(int flow, string deviceID)
        {
            try
            {
                if (!string.IsNullOrEmpty(deviceID))
                {
                    return GetDeviceVolume(flow, deviceID);
                }
                return -90f;
            }
            catch (Exception ex)
            {
                logger.Error("GetDeviceV:" + ex.Message, ex);
                return -99f;
            }
        }

        /// <summary>
        /// Same sentinel values as GetDeviceV: -90 for an empty id and -99 on exception.
        /// </summary>
        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        public float GetMicB(string deviceId)
        {
            try
            {
                if (!string.IsNullOrEmpty(deviceId))
                {
                    return GetMicBoost(deviceId);
                }
                return -90f;
            }
            catch (Exception ex)
            {
                logger.Error("GetMicB:" + ex.Message, ex);
                return -99f;
            }
        }

        /// <summary>
        /// Returns false both for an empty id and on exception, so false does not say which of them
        /// happened.
        /// </summary>
        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        public bool SetDeviceV(int flow, float level, float boost, string deviceID)
        {
            try
            {
                if (!string.IsNullOrEmpty(deviceID))
                {
                    return SetDeviceVolume(flow, level, boost, deviceID);
                }
            }
            catch (Exception ex)
            {
                logger.Error("SetDeviceV:" + ex.Message, ex);
            }
            return false;
        }



        #region 摄像头
        /// <summary>
        /// 获得摄像头参数
        /// </summary>
        /// <returns></returns>
        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        public TDeviceOption[] GetCameraParams()
        {
            // Record i is read at base + i × SizeOf(TDeviceOption), and only the returned count of
            // records is copied. The result is logged as JSON, and an empty array is returned on
            // exception.
            try
            {
                IntPtr intPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(TDeviceOption)) * 256);
                int count = GetCameraParameters(intPtr, null);
                TDeviceOption[] arrayDeviceOption = new TDeviceOption[count];
                for (int i = 0; i < count; i++)
                {
                    IntPtr itemPtr = (IntPtr)((int)intPtr + i * Marshal.SizeOf(typeof(TDeviceOption)));
                    arrayDeviceOption[i] = (TDeviceOption)Marshal.PtrToStructure(itemPtr, typeof(TDeviceOption));
                }
                Marshal.FreeHGlobal(intPtr);
                logger.Info("摄像头参数" + jaltatro.Common.JsonHelper.ToJson(arrayDeviceOption));
                return arrayDeviceOption;
            }
            catch (Exception ex)
            {
                logger.Error(" 获得 摄像头 参数" + ex.Message, ex);
            }
            return new TDeviceOption[] { };
        }


        /// <summary>
        /// Runs synchronously, unlike the push starts. A result &lt;= 0 raises
        /// OnCameraCaptureErrorReturn and is also returned; an exception returns -99 without
        /// raising the event.
        /// </summary>
        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        public int StartCamera(int f, int vw, int vh, string camera, StartCameraParams param)
        {
            try
            {
                logger.Info(string.Format("StartCamera:f={0}, vw={1}, vh={2}, camera={3}", f, vw, vh, camera));

                string filepath = param.Watermark;
                if (!param.IsUseWatermark || string.IsNullOrEmpty(filepath) || !File.Exists(filepath))
                {
                    filepath = null;
                }
                else
                {
                    logger.Info("有图片开始处理水印");
                    // Same 20% rule as the in-call camera push, with the requested video width as
                    // the base.
                    filepath = GetWatermarkThumbnail(filepath, vw, 0.2);
                    logger.Info("有图片开始处理水印后");
                }

                logger.Info("打开摄像头："
                            + "InteractiveInfo.CamVer：" + param.CamVer
                            + "InteractiveInfo.CamHor:" + param.CamHor
                            + ", watermarkFilepath=" + filepath);
                int result = StartCaptureCamera(f, vw, vh, camera, filepath
                            , param.CamVer, param.CamHor, param.WatermarkCameraPostion);
                logger.Info("StartCaptureCamera End:" + result);
                if (result <= 0) //打开异常
                {
                    OnCameraCaptureErrorReturn?.Invoke(camera, result);
                }

                return result;
            }
            catch (Exception ex)
            {
                logger.Error(" 打开摄像" + ex.Message, ex);

                return -99;
            }
        }

        #region 处理水印的方法

        /// <summary>
        /// 按缩略图百分比获得水印文件，如果缩略图不小于原图则返回原图
        /// </summary>
        /// <param name="imgFile"></param>
        /// <param name="videoWidth"></param>
        /// <param name="percent"></param>
        /// <returns></returns>
        private string GetWatermarkThumbnail(string imgFile, double videoWidth, double percent, string tarFile = null)
        {
            // Target width = videoWidth × percent, capped at 180. An image no wider than the
            // target is returned unscaled; otherwise it is scaled by target / width into a
            // temporary file. For example 1920 × 0.1 = 192, capped to 180, with a 400-pixel image
            // gives ratio 0.45. Any failure returns the original path.
            try
            {
                int constMax = 180; //水印图片最大限制180
                double thumbnailWidth = videoWidth * percent;
                if (thumbnailWidth > constMax)
                {
                    thumbnailWidth = constMax;
                }
                int w, h;
                FileInfo fileInfo = new FileInfo(imgFile);
                string extension = fileInfo.Extension;

                //获得水印图片的原始大小
                Image image = Image.FromFile(imgFile);//原始水印图片坐标和大小
                w = image.Width;
                h = image.Height;
                image.Dispose();

                if (thumbnailWidth >= w)
                {
                    return imgFile;
                }

                string tempFilepath = GetTempFilePath(tarFile);
                double ratio = thumbnailWidth / w;
                bool isSuccess = Common.ImageUtils.GetPicThumbnail(imgFile, tempFilepath, 50, extension, ratio); //获得水印临时文件
                if (isSuccess)
                {
                    return tempFilepath;
                }
                else
                {
                    return imgFile;
                }
            }
            catch (Exception ex)
            {
                logger.Error("处理水印异常：" + ex.Message, ex);
                return imgFile;
            }
        }


        /// <summary>
        /// Picks a path that the thumbnail can be written to. A given tarFile is deleted and
        /// reused, or used as is when it does not exist yet. Without tarFile, slot 0 is tried, then
        /// slot 1, each deleted if present, and if both deletes fail a timestamped name is used.
        /// </summary>
        private string GetTempFilePath(string tarFile)
        {
            string filepath = tarFile;
            string tempFilepathNew = Const.CACHE_DIR + Path.DirectorySeparatorChar + "temp_watermark0.png";
            string tempFilepathNew2 = Const.CACHE_DIR + Path.DirectorySeparatorChar + "temp_watermark1.png";

            if (!Directory.Exists(Const.CACHE_DIR))
            {
                Directory.CreateDirectory(Const.CACHE_DIR);
            }
            bool isCreate = true;

            //先用渠道内部指定的临时目录（该文件不会被任何程序调用），好处是：不会造成不断删除文件和创建文件的问题
            if (!string.IsNullOrEmpty(filepath))
            {
                //判断是否存在原临时文件，有的话删除掉，开启新的文件处理，因为水印文件可能更新，要重新处理
                if (File.Exists(filepath))
                {
                    try
                    {
                        File.Delete(filepath);
                        // If deleting tarFile fails, isCreate stays true and the slot logic below
                        // runs with filepath still set to tarFile, so tarFile is replaced only
                        // when slot 0 is free or can be deleted.
                        isCreate = false;
                    }
                    catch (Exception ex)
                    {
                        logger.Error("GetTempFilePath:删除原有水印临时文件错误：" + ex.Message, ex);
                    }
                }
                else
                {
                    isCreate = false;
                }
            }

            //临时方案1，每次都会删除
            if (isCreate)
            {
                //判断是否存在原临时文件，有的话删除掉，开启新的文件处理，因为水印文件可能更新，要重新处理
                if (File.Exists(tempFilepathNew))
                {
                    try
                    {
                        File.Delete(tempFilepathNew);
                        filepath = tempFilepathNew;
                    }
                    catch (Exception ex)
                    {
                        logger.Error("GetWatermarkThumbnail:删除原有水印临时文件0错误：" + ex.Message, ex);
                    }
                }
                else
                {
                    filepath = tempFilepathNew;
                }

                //开启新的方案2
                if (filepath == null)
                {
                    if (File.Exists(tempFilepathNew2))
                    {
                        try
                        {
                            File.Delete(tempFilepathNew2);
                            filepath = tempFilepathNew2;
                        }
                        catch (Exception ex)
                        {
                            logger.Error("GetWatermarkThumbnail:删除原有水印临时文件1错误：" + ex.Message, ex);
                        }
                    }
                    else
                    {
                        filepath = tempFilepathNew2;
                    }
                }

                //彻底处理文件占用问题，万一两个文件都被删除了
                if (filepath == null)
                {
                    // Final fallback: a name built from the current time in milliseconds, so it
                    // does not clash with the two locked slot files.
                    string filepathTime = Const.CACHE_DIR + Path.DirectorySeparatorChar + string.Format("temp_watermark_{0}.png", Common.DateTimeUtils.GetTotalMilliseconds(DateTime.Now));
                    filepath = filepathTime;
                    logger.Info("GetWatermarkThumbnail:两个临时文件都被占用");
                }
            }

            return filepath;
        }
        #endregion


        /// <summary>
        /// The native push runs on a new thread, and a result &lt;= 0 raises
        /// OnPushStreamThreadReturnError with CameraPushStream on that thread.
        /// </summary>
        public void StartCameraPushStream(int f, int vw, int vh, string param)
        {
            try
            {
                _recordThread = new Thread(() =>
                {
                    logger.Info(" 摄像推流 阻塞StartCameraPushStream");
                    int result = StartPushCameraStreamSafe(f, vw, vh, param);
                    logger.Info(" 摄像推流 阻塞StartCameraPushStream result=" + result);

                    //推流异常
                    if (result <= 0)
                    {
                        OnPushStreamThreadReturnError?.Invoke(PushStreamType.CameraPushStream, result);
                    }
                });
                _recordThread.Start();
            }
            catch (Exception ex)
            {
                logger.Error(" StartCameraPushStream 摄像推流 阻塞" + ex.Message, ex);
            }
        }

        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        private int StartPushCameraStreamSafe(int f, int vw, int vh, string param)
        {
            try
            {
                return StartPushCameraStream(f, vw, vh, param);
            }
            catch (Exception ex)
            {
                logger.Error("摄像推流阻塞StartPushCameraStream Error:" + ex.Message, ex);
                return -99;
            }
        }

        /// <summary>
        /// Adds a second catch around StopPushCameraStreamSafe, which already logs native failures.
        /// </summary>
        public void StopCameraPushStream()
        {
            try
            {
                logger.Info("停止摄像推流");
                StopPushCameraStreamSafe();
            }
            catch (Exception ex)
            {
                logger.Error("停止摄像推流Error: " + ex.Message, ex);
            }
        }

        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        private void StopPushCameraStreamSafe()
        {
            try
            {
                logger.Info("StopPushCameraStream");
                StopPushCameraStream();
            }
            catch (Exception ex)
            {
                logger.Error("StopPushCameraStreamSafe Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns false on exception, unlike PauseCapture for the screen, which rethrows.
        /// </summary>
        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        public bool PauseCamera()
        {
            try
            {
                logger.Info("PauseCameraCapture");
                return PauseCameraCapture();
            }
            catch (Exception ex)
            {
                logger.Error("PauseCamera:" + ex.Message, ex);
                return false;
            }
        }

        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        public bool ResumeCamera()
        {
            try
            {
                logger.Info("ResumeCameraCapture");
                return ResumeCameraCapture();
            }
            catch (Exception ex)
            {
                logger.Error("ResumeCamera Error:" + ex.Message, ex);
                return false;
            }
        }

        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        public void StopCamera()
        {
            try
            {
                logger.Info("StopCaptureCamera");
                StopCaptureCamera();
            }
            catch (Exception ex)
            {
                logger.Error("StopCamera Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// The ref arguments carry whatever the native call wrote; IntPtr.Zero is returned when the
        /// call throws.
        /// </summary>
        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        public IntPtr GetBestCamera(ref int cw, ref int ch, ref int cf, string camera)
        {
            try
            {
                return GetBestCameraPara(ref cw, ref ch, ref cf, camera);
            }
            catch (Exception ex)
            {
                logger.Error("GetBestCamera Error:" + ex.Message, ex);
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Passes the callback on without storing it in a field of this class.
        /// </summary>
        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        public void SetCameraRender(TCameraOsrRender cameraOsrRender, int cw, int ch)
        {
            try
            {
                SetCameraRenderForOSR(cw, ch, cameraOsrRender);
            }
            catch (Exception ex)
            {
                logger.Error("SetCameraRenderForOSR Error:" + ex.Message, ex);
            }
        }

        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        public void SetCameraInfoSafe(int cf, int cw, int ch)
        {
            try
            {
                SetCameraInfo(cf, cw, ch);
            }
            catch (Exception ex)
            {
                logger.Error("SetCameraInfo2 Error:" + ex.Message, ex);
            }
        }

        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        public void SettingDenoise(bool isDenoise)
        {
            try
            {
                SetEnableFilter(isDenoise);
            }
            catch (Exception ex)
            {
                logger.Error("SettingDenoise Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Always sets the fixed brightness value 0.2; there is no parameter.
        /// </summary>
        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        public void SettingBeauty() //修饰
        {
            try
            {
                SetBrightnessValue(0.2f);
            }
            catch (Exception ex)
            {
                logger.Error("SettingBeauty Error: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// 设置 是否使用 GPU 编码
        /// </summary>
        /// <param name="bEnable"></param>
        /// <returns></returns>
        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        public void SetGpuEncoder(bool bEnable)
        {
            try
            {
                // IsUseGpuEncoder is updated only after the native call returns, so it keeps the
                // last request that did not throw.
                SetEnableGpuEncoder(bEnable);
                IsUseGpuEncoder = bEnable;
            }
            catch (Exception ex)
            {
                logger.Error("SetGpuEncoder Error: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// The probe runs on a pool task while this thread polls: a 100 ms sleep, then 500 ms steps
        /// until the task clears isWait or 3 seconds pass. In the worst case that is about 0.1 + 6
        /// × 0.5 = 3.1 seconds, after which the initial false is returned while the task may still
        /// finish later.
        /// </summary>
        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        public bool IsSupportGpuEncoderEx()
        {
            try
            {
                // 超时没有返回则默认不支持GPU编码
                bool isSupper = false;
                DateTime dt = DateTime.Now;
                bool isWait = true;
                System.Threading.Tasks.Task.Run(() =>
                {
                    isSupper = IsSupportGpuEncoder();
                    isWait = false;
                    logger.Debug(string.Format("IsSupportGpuEncoderEx {0}", isSupper));
                });

                Thread.Sleep(100);

                while (isWait == true)
                {
                    Thread.Sleep(500);
                    if ((DateTime.Now - dt).TotalSeconds >= 3)
                    {
                        logger.Error("IsSupportGpuEncoder 调用超时");
                        break;
                    }
                }

                return isSupper;

            }
            catch (Exception ex)
            {
                logger.Error("IsSupportGpuEncoderEx Error: " + ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// 将flv视频转换成mp4,跳过skips秒的视频
        /// </summary>
        /// <returns></returns>
        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        public Int64 ConvertFlv2Mp4(string flvFile, string mp4File, Int64 skips = 0)
        {
            try
            {
                skips = skips * 1000;
                Int64 sec = ConvertFlv2Mp4File(flvFile, mp4File, skips);
                return (sec / 1000);
            }
            catch (Exception ex)
            {
                logger.Error("ConvertFlv2Mp4 Error: " + ex.Message, ex);
                return 0;
            }
        }

        /// <summary>
        /// The native return code is ignored, so the result is whatever text the builder holds,
        /// possibly empty; null is returned only when the call throws.
        /// </summary>
        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        public string GetDefaultAudioDeviceSafe(int flow)
        {
            try
            {
                StringBuilder builder = new StringBuilder(1024);  //默认话筒扬声器
                GetDefaultAudioDevice(flow, builder);
                return builder.ToString();
            }
            catch (Exception ex)
            {
                logger.Error("GetDefaultAudioDeviceSafe Error: " + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the native result, or -1 when the call throws.
        /// </summary>
        public int SetDefaultAudioDeviceSafe(string devID)
        {
            try
            {
                return SetDefaultAudioDevice(devID);
            }
            catch (Exception ex)
            {
                logger.Error("SetDefaultAudioDeviceSafe Error: " + ex.Message, ex);
                return -1;
            }
        }
        #endregion
        #region private 方法
        /// <summary>
        /// A height at or below MaxTargetHeight keeps the size unchanged, including zero or
        /// negative values, which never reach the division. Otherwise the height becomes
        /// MaxTargetHeight and the width keeps the aspect ratio, truncated: 2880x1800 gives ratio
        /// 1.6 and returns 1728x1080.
        /// </summary>
        Size RecalcVideoSize(int vw, int vh)
        {
            if (vh <= MaxTargetHeight)
            {
                return new Size(vw, vh);
            }
            else
            {
                float ratio = vw / (float)vh;
                float newH = MaxTargetHeight;
                float newW = newH * ratio;
                return new Size((int)newW, (int)newH);
            }
        }
        #endregion
    }
}
