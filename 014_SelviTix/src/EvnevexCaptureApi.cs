/*
 * Wraps a native capture library for microphone, speaker and screen capture, volume control and
 * stream output, and turns its text reports into UI and event updates. Load registers
 * PrintfMessageCallback with the library. Each report is matched by prefix and either switches the
 * main window's mic or speaker status icons through the dispatcher, or is parsed into levels for
 * the MicValum and SpkValume events. Endpoint lists come back as newline-separated text, which
 * GetDevices parses into id-to-name dictionaries stored in InteractiveInfo. SetMic and SetSpk read
 * those dictionaries when given a null id, so GetDevices() must run before that. The capture start
 * methods run the native call on a new thread and return at once.
 */
using SelviTix;
using jaltatro.Entity.Com;
using JalbeLio;
using log4net;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;

namespace SelviTix
{
    public class EvnevexCaptureApi
    {
        /// <summary>
        /// The library path is relative, so it is resolved from the process's DLL search locations
        /// and a "Recoder" subfolder must exist there.
        /// </summary>
        [DllImport(@"Recoder\EvnevexCapture.dll", CharSet = CharSet.Unicode)]
        public static extern void SetVideoInfo(int f, int vw, int vh);

        [DllImport("Recoder\\EvnevexCapture.dll", CharSet = CharSet.Ansi)]
        public static extern void Set_CaptureCallBack(TPrintfMessage printfMessage);

        [DllImport("Recoder\\EvnevexCapture.dll", CharSet = CharSet.Unicode)]
        public static extern float GetDeviceVolume(int flow, string deviceID);

        [DllImport("Recoder\\EvnevexCapture.dll", CharSet = CharSet.Unicode)]
        public static extern float GetMicBoost(string deviceID);

        /// <summary>
        /// Writes newline-separated lines into the caller's buffer for the given flow; the callers
        /// below pass a 1024-capacity builder and parse each line with a regex.
        /// </summary>
        [DllImport("Recoder\\EvnevexCapture.dll", CharSet = CharSet.Unicode)]
        public static extern void GetEndpointNames(int flow, StringBuilder deviceNames);

        [DllImport("Recoder\\EvnevexCapture.dll", CharSet = CharSet.Unicode)]
        public static extern bool SetDeviceVolume(int flow, float level, float boost, string deviceID);

        [DllImport("Recoder\\EvnevexCapture.dll", CharSet = CharSet.Unicode)]
        public static extern bool StartMMNotificationClient();

        [DllImport("Recoder\\EvnevexCapture.dll", CharSet = CharSet.Unicode)]
        public static extern int StartMicCapture(string lpMic_wszId);

        [DllImport("Recoder\\EvnevexCapture.dll", CharSet = CharSet.Unicode)]
        public static extern bool StopMicCapture();

        [DllImport("Recoder\\EvnevexCapture.dll", CharSet = CharSet.Unicode)]
        public static extern bool StopMMNotificationClient();

        [DllImport("Recoder\\EvnevexCapture.dll", CharSet = CharSet.Unicode)]
        public static extern int StartSpkCapture(string lpSpk_wszId);

        [DllImport("Recoder\\EvnevexCapture.dll", CharSet = CharSet.Unicode)]
        public static extern bool StopSpkCapture();

        [DllImport("Recoder\\EvnevexCapture.dll", CharSet = CharSet.Unicode)]
        public static extern bool SetSessionVolume(int flow, float level, string pwszID);

        [DllImport("Recoder\\EvnevexCapture.dll", CharSet = CharSet.Unicode)]
        public static extern int StartVideoCapture(IntPtr hWnd, int x, int y, int w, int h, int f);

        [DllImport("Recoder\\EvnevexCapture.dll", CharSet = CharSet.Unicode)]
        public static extern bool StopVideoCapture();

        [DllImport("Recoder\\EvnevexCapture.dll", CharSet = CharSet.Unicode)]
        public static extern void SetMicphInfo(string lpMic_wszId);

        [DllImport("Recoder\\EvnevexCapture.dll", CharSet = CharSet.Unicode)]
        public static extern void SetSpeakInfo(string lpSpk_wszId);

        /// <summary>
        /// Copies the current microphone id into the caller's buffer, limited by size.
        /// </summary>
        [DllImport("Recoder\\EvnevexCapture.dll", CharSet = CharSet.Unicode)]
        public static extern int GetMicphInfo(StringBuilder lpMic_wszId, int size);

        [DllImport("Recoder\\EvnevexCapture.dll", CharSet = CharSet.Unicode)]
        public static extern int GetSpeakInfo(StringBuilder lpSpk_wszId, int size);

        /// <summary>
        /// Strings for this import and ConvertFlv2Mp4File are marshalled as ANSI, unlike the
        /// Unicode imports around them, so file paths go across in the system code page.
        /// </summary>
        [DllImport("Recoder\\EvnevexCapture.dll", CharSet = CharSet.Ansi)]
        public static extern int StartPushStream(int f, int vw, int vh, string outFileName, string tempFile = null);

        [DllImport("Recoder\\EvnevexCapture.dll", CharSet = CharSet.Unicode)]
        public static extern void StopPushStream();

        [DllImport("Recoder\\EvnevexCapture.dll", CharSet = CharSet.Ansi)]
        public static extern long ConvertFlv2Mp4File(string flvFile, string mp4File, long skips);

        [DllImport("Recoder\\EvnevexCapture.dll", CharSet = CharSet.Unicode)]
        public static extern void SetMicSpkThreshold(uint t);

        /// <summary>
        /// Fills w, h and f through the ref parameters for the named device and also returns a
        /// native pointer.
        /// </summary>
        [DllImport("Recoder\\EvnevexCapture.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr GetBestCameraPara(ref int w, ref int h, ref int f, string device);
        public delegate void TCaptureCallback(int id, string message);
        /// <summary>
        /// Keeps the delegate handed to Set_CaptureCallBack referenced so the garbage collector
        /// cannot reclaim it while native code may still call it.
        /// </summary>
        public TPrintfMessage printfMessage;

        public delegate void TMicValume(int v);

        /// <summary>
        /// Raised with the microphone level parsed from a level report.
        /// </summary>
        public event TMicValume MicValum;

        public delegate void TSpkValume(int v);

        /// <summary>
        /// Raised with the speaker level parsed from the same report as MicValum.
        /// </summary>
        public event TSpkValume SpkValume;

        public event TIsConnectMic IsConnectionMic;

        public delegate void TIsConnectMic(bool isConnect);

        public event TIsConnectSpk IsConnectionSpk;
        public delegate void TIsConnectSpk(bool isConnect);
        /// <summary>
        /// Shared by StartVideoCapture1, StartMic and StartSpk, and each overwrites it, so it only
        /// refers to the thread started last.
        /// </summary>
        private Thread _recordThread;

        private log4net.ILog logger = LogManager.GetLogger("EvnevexCaptureApi");
        public EvnevexCaptureApi()
        {
        }
        /// <summary>
        /// 结束
        /// </summary>
        public void StopMMNotification()
        {
            StopMMNotificationClient();
        }

        public void SetMicSpkThresholds(uint t)
        {
            SetMicSpkThreshold(t);
        }

        /// <summary>
        /// Must run before the library can deliver reports; the delegate is stored in the field
        /// before registration so it outlives this call.
        /// </summary>
        public void Load()
        {
            printfMessage = PrintfMessageCallback;
            Set_CaptureCallBack(printfMessage);

        }

        /// <summary>
        /// Receives every report the library sends. The checks are separate ifs rather than
        /// else-ifs, so each prefix is tested on its own. Every message is logged at warning level
        /// before any check.
        /// </summary>
        public void PrintfMessageCallback(int id, string message)
        {
            String ls_micsk = "mic and spk level is";
            logger.Warn($"id:{id}message:{message}");
            // A null message is logged and then ignored, so StartsWith is never called on null.
            if (message == null) return;
            if (message.StartsWith("start capture Micphone"))
            {
                ChangeMicStatus(1);
            }

            if (message.StartsWith("cann't open capture_mic"))
            {
                ChangeMicStatus(0);
            }

            if (message.StartsWith("cann't open capture_spk"))
            {
                ChangeSpkStatus(0);
            }

            if (message.StartsWith("start capture speaker"))
            {
                ChangeSpkStatus(1);
            }
            // Example: "mic and spk level is 35,12" matches with groups "35" and "12", so MicValum
            // gets 35 and SpkValume gets 12; the space before the digits is optional.
            if (message?.StartsWith(ls_micsk) == true)
            {
                Regex re = new Regex("mic and spk level is\\s?(\\d+),(\\d+)");
                var match = re.Match(message);
                if (match.Success)
                {

                    // The groups contain only digits, so conversion succeeds unless the number
                    // exceeds the int range, in which case Convert.ToInt32 throws an
                    // OverflowException.
                    MicValum?.Invoke(Convert.ToInt32(match.Groups[1].Value));

                    SpkValume?.Invoke(Convert.ToInt32(match.Groups[2].Value));
                }
            }



        }

        /// <summary>
        /// A type of 1 shows the "open" icon and hides the error icon; any other value does the
        /// reverse. Dispatcher.Invoke is synchronous, so the calling thread waits until the UI is
        /// updated. Nothing happens when Application.Current is null or the main window is not a
        /// MainWindow.
        /// </summary>
        public void ChangeMicStatus(int type)
        {
            Action action = () =>
            {
                if (Application.Current.MainWindow is MainWindow && Application.Current.MainWindow is MainWindow)
                {
                    var w = (MainWindow)Application.Current.MainWindow;
                    // Re-reads the device list through the static InteractiveInfo.EvnevexCatureApi
                    // instance, which must already be set. The label shows the fallback text when
                    // CurrentMicrophone matches no endpoint.
                    w.micName.Content = InteractiveInfo.EvnevexCatureApi.GetDevices(0, InteractiveInfo.CurrentMicrophone);
                    logger.Info($"麦克风名{w.micName.Content}");
                    if (type == 1)
                    {
                        w.micOpen.Visibility = Visibility.Visible;
                        w.micOpenErr.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        w.micOpenErr.Visibility = Visibility.Visible;
                        w.micOpen.Visibility = Visibility.Hidden;
                    }
                }
            };
            Application.Current?.Dispatcher.Invoke(action);
        }

        /// <summary>
        /// Mirrors ChangeMicStatus for the speaker icons and label, looking up CurrentSpeaker in
        /// the speaker flow.
        /// </summary>
        public void ChangeSpkStatus(int type)
        {
            Action action = () =>
            {
                if (Application.Current.MainWindow is MainWindow)
                {
                    var w = (MainWindow)Application.Current.MainWindow;
                    w.spkName.Content = InteractiveInfo.EvnevexCatureApi.GetDevices(1, InteractiveInfo.CurrentSpeaker);
                    logger.Info($"扬声器{w.spkName.Content}");
                    if (type == 1)
                    {
                        w.spkOpen.Visibility = Visibility.Visible;
                        w.spkOpenErr.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        w.spkOpenErr.Visibility = Visibility.Visible;
                        w.spkOpen.Visibility = Visibility.Hidden;
                    }
                }
            };
            Application.Current?.Dispatcher.Invoke(action);
        }

        /// <summary>
        /// Rebuilds both device dictionaries from scratch. The regex takes a quoted name followed
        /// by an id in parentheses: for example, the line "Speakers" (id1) becomes key "id1" with
        /// value "Speakers". Lines without that shape are skipped. A repeated id makes
        /// Dictionary.Add throw, and this method does not catch that.
        /// </summary>
        public void GetDevices()
        {
            Dictionary<string, string> spkDic = new Dictionary<string, string>();
            Dictionary<string, string> micDic = new Dictionary<string, string>();
            Regex rgx = new Regex("\"(.+?)\"\\s?\\(+(.+?)\\)+");
            StringBuilder names = new StringBuilder(1024);
            GetEndpointNames(Const.DeviceSpkFlow, names);
            string[] ls_arrSpk = names.ToString().Split('\n');
            foreach (var spk in ls_arrSpk)
            {
                var m = rgx.Match(spk);
                if (m.Success)
                {
                    spkDic.Add(m.Groups[2].Value, m.Groups[1].Value);
                }
            }
            // The same builder is passed again for the microphone flow, so the microphone parse
            // depends on what the native call leaves in that buffer.
            GetEndpointNames(Const.DeviceMicFlow, names);
            string[] ls_arrMic = names.ToString().Split('\n');
            foreach (var mic in ls_arrMic)
            {
                var m = rgx.Match(mic);
                if (m.Success)
                {
                    micDic.Add(m.Groups[2].Value, m.Groups[1].Value);
                }
            }

            // Dictionary has no == overload, so this compares references. A freshly built
            // dictionary never equals the stored one, which means the assignment always happens.
            if (InteractiveInfo.MicDic != micDic)
            {
                InteractiveInfo.MicDic = micDic;
            }

            if (InteractiveInfo.SpkDic != spkDic)
            {
                InteractiveInfo.SpkDic = spkDic;
            }

        }

        /// <summary>
        /// A type equal to Const.DeviceSpkFlow (1) searches speakers, and any other value searches
        /// microphones. The method returns the name of the last line whose id equals guid, or the
        /// fallback text if none does. The local dictionaries are discarded, but Add still throws
        /// on a repeated id.
        /// </summary>
        public string GetDevices(int type, string guid)
        {
            Dictionary<string, string> spkDic = new Dictionary<string, string>();
            Dictionary<string, string> micDic = new Dictionary<string, string>();
            string micName = "暂无";
            Regex rgx = new Regex("\"(.+?)\"\\s?\\(+(.+?)\\)+");
            StringBuilder names = new StringBuilder(1024);
            if (type == Const.DeviceSpkFlow)
            {
                GetEndpointNames(Const.DeviceSpkFlow, names);
                string[] ls_arrSpk = names.ToString().Split('\n');
                foreach (var spk in ls_arrSpk)
                {
                    var m = rgx.Match(spk);
                    if (m.Success)
                    {
                        if (m.Groups[2].Value == guid)
                        {
                            micName = m.Groups[1].Value;
                        }
                        spkDic.Add(m.Groups[2].Value, m.Groups[1].Value);
                    }
                }

                return micName;
            }
            else
            {
                GetEndpointNames(Const.DeviceMicFlow, names);
                string[] ls_arrMic = names.ToString().Split('\n');
                foreach (var mic in ls_arrMic)
                {
                    var m = rgx.Match(mic);
                    if (m.Success)
                    {
                        if (m.Groups[2].Value == guid)
                        {
                            micName = m.Groups[1].Value;
                        }
                        micDic.Add(m.Groups[2].Value, m.Groups[1].Value);

                    }
                }

                return micName;
            }
        }

        /// <summary>
        /// Returns the native result, or -1 when the managed call throws, for example because the
        /// DLL or entry point cannot be loaded.
        /// </summary>
        public int StartRecordStream(int f, int vw, int vh, string outFileName, string tempFile = null)
        {
            try
            {
                return StartPushStream(f, vw, vh, outFileName, tempFile);
            }
            catch (Exception ex)
            {
                logger.Error("开始视频推流错误" + ex.Message, ex);
            }
            return -1;
        }

        /// <summary>
        /// Exceptions are logged and swallowed, so callers get no signal that stopping failed.
        /// </summary>
        public void StopRecordStream()
        {
            try
            {
                logger.Info("结束推流");
                StopPushStream();
            }
            catch (Exception)
            {
                logger.Error("结束推流失败");
            }
        }

        /// <summary>
        /// The Action is invoked on the calling thread, so this only creates and starts the worker.
        /// The native return value is discarded, and errors inside the worker are logged rather
        /// than rethrown. The thread is a foreground thread by default, so it keeps the process
        /// alive until the native call returns.
        /// </summary>
        public void StartVideoCapture1(IntPtr hWnd, int x, int y, int w, int h, int f)
        {
            try
            {

                new Action(() =>
                    {
                        _recordThread = new Thread(() =>
                        {
                            try
                            {
                                StartVideoCapture(hWnd, x, y, w, h, f);
                            }
                            catch (Exception e)
                            {
                                logger.Error("StartVideoCapture错误" + e.Message, e);
                            }
                        });
                        _recordThread.Start();
                    }
                ).Invoke();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// 开始麦克风采集
        /// </summary>
        public void StartMic(string micID)
        {
            // The native call runs on a highest-priority thread and this method returns before it
            // finishes. The capture result is only logged, so callers must rely on the callback's
            // status messages.
            try
            {
                _recordThread = new Thread(() =>
                {
                    try
                    {
                        logger.Info("StartMic");
                        int n = StartMicCapture(micID);
                        logger.Info("EndStartMic:" + n);
                    }
                    catch (Exception e)
                    {
                        logger.Error("StartMic错误" + e.Message, e);
                    }
                });
                _recordThread.Priority = ThreadPriority.Highest;
                _recordThread.Start();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// 结束麦克风采集
        /// </summary>
        public void StopMic()
        {
            // Exceptions from the native stop are rethrown to the caller, unlike StopRecordStream.
            try
            {
                StopMicCapture();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 开始扬声器采集
        /// </summary>
        public void StartSpk(string spkID)
        {
            // Works like StartMic, but a failure inside the worker also shows a message box from
            // that worker thread before it is logged.
            try
            {
                _recordThread = new Thread(() =>
                {
                    try
                    {
                        logger.Info("StartSpk");
                        int n = StartSpkCapture(spkID);
                        logger.Info("EndStartSpk:" + n);
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.Message);
                        logger.Error("StartSpk错误" + e.Message, e);
                    }
                });
                _recordThread.Priority = ThreadPriority.Highest;
                _recordThread.Start();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 结束扬声器采集
        /// </summary>
        public void StopSpk()
        {
            // Exceptions are rethrown, as in StopMic.
            try
            {
                StopSpkCapture();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 设置指定设备为录制器
        /// </summary>
        public bool SetMic(string micID)
        {
            // With a null id, the first key the MicDic enumeration yields is used. It returns
            // false when MicDic is empty, and also when MicDic is still null, because the Count
            // access throws and is caught. A non-null id is passed through without checking that
            // it exists.
            try
            {
                if (micID == null)
                {
                    if (InteractiveInfo.MicDic.Count > 0)
                    {
                        foreach (KeyValuePair<string, string> item in InteractiveInfo.MicDic)
                        {
                            SetMicphInfo(item.Key);
                            break;
                        }
                    }
                    else
                        return false;
                }
                else
                    SetMicphInfo(micID);
                return true;
            }
            catch (Exception ex)
            {
                logger.Error("SetMic错误" + ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// 设置指定设备为录制器
        /// </summary>
        public bool SetSpk(string spkID)
        {
            // Same selection rules as SetMic, but using SpkDic and SetSpeakInfo.
            try
            {
                if (spkID == null)
                {
                    if (InteractiveInfo.SpkDic.Count > 0)
                    {
                        foreach (KeyValuePair<string, string> item in InteractiveInfo.SpkDic)
                        {
                            SetSpeakInfo(item.Key);
                            break;
                        }
                    }
                    else
                        return false;
                }
                else
                    SetSpeakInfo(spkID);
                return true;
            }
            catch (Exception ex)
            {
                logger.Error("SetSpk" + ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Returns 0 when the native call throws, so a failure looks the same as a real zero
        /// volume.
        /// </summary>
        public float GetDeviceV(int flow, string deviceID)
        {
            try
            {
                return GetDeviceVolume(flow, deviceID);
            }
            catch (Exception)
            {
            }
            return 0;
        }

        /// <summary>
        /// A null or empty id returns 0 without calling native code; exceptions from GetMicBoost
        /// are not caught here.
        /// </summary>
        public float GetMicB(string deviceId)
        {
            if (!string.IsNullOrEmpty(deviceId))
            {
                return GetMicBoost(deviceId);
            }

            return 0;
        }

        /// <summary>
        /// A null or empty id returns false without calling native code; otherwise the native
        /// result is returned unchanged.
        /// </summary>
        public bool SetDeviceV(int flow, float level, float boost, string deviceID)
        {
            if (!string.IsNullOrEmpty(deviceID))
            {
                return SetDeviceVolume(flow, level, boost, deviceID);
            }

            return false;
        }
    }
}
