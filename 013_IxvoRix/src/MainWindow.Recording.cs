/*
 * Handles the page's recording messages and drives the external RecoderAssist process used for
 * RTMP pushing. "start" notes the start time and output path and stores its folder; "end" computes
 * the duration and saves video info unless the city push-and-save case applies; "modifyPath"
 * changes the base folder. StartRtmp takes a named mutex and launches RecoderAssist.exe with
 * quoted, escaped positional arguments. EndRtmp releases the mutex and, when no running
 * RecoderAssist process is found, rescues the .flv through SaveDamageVideoFile and SaveFailInfo,
 * which overwrite the temporary info file with one entry. CmdToMp4 converts .flv to .mp4 through a
 * helper process and saves once, either at 100% progress or through a 3-second fallback, guarded
 * by IsSave.
 */
using IxvoRix;
using IxvoRix.Helper;
using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using jaltatro.Common;

namespace IxvoRix
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        private void HandleRecordWsMessage(dynamic message)
        {
            //开始录屏
            if (message.state == "start") {
                rectime = DateTime.Now;
                outFilePath = message.data.path;
                // Each doubled backslash in the page's path becomes a single backslash.
                outFilePath = outFilePath.Replace(@"\\", "\\");
                // The first character is taken as the drive letter, so "d:\rec\a.mp4" gives "D".
                App.HEAHDISK_NAME = outFilePath.Substring(0, 1).ToUpper();
                // The path must contain a backslash; otherwise LastIndexOf returns -1 and
                // Substring throws. The folder is everything before the last backslash, and it is
                // written to the path-setting file.
                string write = outFilePath.Substring(0, outFilePath.LastIndexOf("\\"));
                App.BASE_WEBVIDEO_PATH = write;
                File.WriteAllText(App.BASE_VIDEO_PATHSETTING_PATH, write);
                isRecodering = true;
                this.Dispatcher.Invoke(() => {
                    OnRecordChange?.Invoke(new OnRecordChangeEventArgs() { Type= "start" });
                });
            }
            else if (message.state == "end") {

                // An "end" without an earlier "start" does nothing.
                if (isRecodering) {

                    //存储用时
                    time = (DateTime.Now - rectime).ToString(@"hh\:mm\:ss");
                    eslipsTime = (DateTime.Now - rectime).TotalMilliseconds;

                    // In the city push-and-save case the handler returns early. isRecodering stays
                    // true and no "end" event is raised here, so saving is left to the recorder's
                    // callback.
                    if(App.PushAndSave && isRtmpUrlOK && !string.IsNullOrEmpty(App.liveRtmp) && !App.liveRtmp.StartsWith("undefined") && App.isFamous == App.LIVE_TYPE_CITY) {
                        logger.Info("App.PushAndSave 为true等待录播回调来保存");
                        return;
                    }
                    logger.Info("App.PushAndSave 为false直接去找百家云视频");


                    //存储模块
                    Thread.Sleep(200);
                    SaveVideoInfo();


                    // isRecodering is cleared only after SaveVideoInfo, and the UI is told on the
                    // dispatcher thread.
                    isRecodering = false;
                    this.Dispatcher.Invoke(() => {
                        OnRecordChange?.Invoke(new OnRecordChangeEventArgs() { Type = "end" });
                    });
                }
                
            }
            else if (message.state == "modifyPath") {
                string directory = message.data.path;
                directory = directory.Replace(@"\\", "\\");
                // modifyPath updates only the base folder and drive letter, rechecks free space on
                // the UI thread, and persists the folder.
                App.BASE_WEBVIDEO_PATH = directory;
                App.HEAHDISK_NAME = directory.Substring(0, 1).ToUpper();
                this.Dispatcher.Invoke(() => {
                    App.LauncherWindow.rw.CheckFreeSpace();
                });
                File.WriteAllText(App.BASE_VIDEO_PATHSETTING_PATH, directory);
            }



        }

        public void StartRtmp()
        {
            IsLiveRtmp = true;
            logger.Info("StartRtmp");
            // exeName serves both as the mutex name and as the recorder's first argument, so both
            // sides use the same name.
            string exeName = Path.GetFileName(Assembly.GetEntryAssembly().GetName().Name) + "_Recoder"; //当前执行exe名称
            //判断打开录屏动作
            iState = 1;
            this.Dispatcher.Invoke(() =>
            {
                bool ret = false;
                // With initiallyOwned true, ret is true only if this call created the mutex and
                // now owns it. If the name already exists, the launch still goes ahead after the
                // notice.
                mutex = new System.Threading.Mutex(true, exeName, out ret);
                isMutexOwned = ret;
                if (!ret)
                {
                    // This inner Invoke runs on the same dispatcher thread and executes
                    // synchronously.
                    this.Dispatcher.Invoke(() =>
                    {
                        logger.Error("打开录屏程序的令牌无效！");
                        MessageBox.Show("已清理上次残留的程序,若仍无法录屏请在任务管理器退出残留的程序！", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    });
                }
            });
            this.Dispatcher.Invoke(() =>
            {
                ProcessStartInfo psi = new ProcessStartInfo(AppDomain.CurrentDomain.BaseDirectory + "RecoderAssist.exe");
                psi.UseShellExecute = false;
                long handle = LivingWindowHandle.ToInt64();
                // The recording base name is the web video folder plus a 14-digit yyyyMMddHHmmss
                // timestamp without an extension. Later code appends ".flv" or ".mp4" to it.
                App.BASE_VIDEO_RECODE_PATH = App.BASE_WEBVIDEO_PATH + @"\" + DateTime.Now.ToString("yyyyMMddHHmmss");

                rtmpFilePath = App.BASE_VIDEO_RECODE_PATH;


                // The recorder reads 14 positional arguments, so their order must stay fixed. The
                // text values go through EscapeArgument and are wrapped in quotes; the numeric
                // dpiScale and handle are not escaped.
                psi.Arguments = "\"" + EscapeArgument(exeName) + "\" " + "\"" + EscapeArgument(App.liveCourseCode) + "\" " + "\"" + EscapeArgument(App.resName) + "\" " + "\"" + EscapeArgument(App.cookieKey) + "\"" + " \"" + EscapeArgument(App.cookieVal) + "\"" + " \"" + EscapeArgument(App.BASE_URL) + "\" \"" + EscapeArgument(screenInfo) + "\" \"" + EscapeArgument(teacherName) + "\" \"" + EscapeArgument(App.liveRtmp) + "\" \"" + EscapeArgument(App.useCode) + "\" \"" + EscapeArgument(App.moduelPath) + "\" \"" + dpiScale.ToString() + "\" \"" + handle.ToString() + "\"  \"" + EscapeArgument(rtmpFilePath) + "\"";
                recordProc.StartInfo = psi;
                recordProc.Start();
            });


        }

        /// <summary>
        /// True only when this instance created the recorder mutex. EndRtmp checks it because
        /// calling ReleaseMutex on a mutex this thread does not own throws.
        /// </summary>
        private bool isMutexOwned;

        //转义命令行参数中的引号和反斜杠
        private static string EscapeArgument(string value)
        {
            // Null or empty input is returned unchanged; concatenating null yields an empty quoted
            // argument.
            if (string.IsNullOrEmpty(value)) {
                return value;
            }
            StringBuilder sb = new StringBuilder();
            int backslashes = 0;
            foreach (char c in value) {
                // Backslashes are counted instead of copied, because their meaning depends on
                // whether a quote follows.
                if (c == '\\') {
                    backslashes++;
                    continue;
                }
                if (c == '"') {
                    // Before a quote, n backslashes become 2n+1, so the quote stays literal: a\"b
                    // becomes a\\\"b.
                    sb.Append('\\', backslashes * 2 + 1);
                }
                else {
                    // Backslashes not followed by a quote stay literal and are copied unchanged.
                    sb.Append('\\', backslashes);
                }
                sb.Append(c);
                backslashes = 0;
            }
            // Trailing backslashes are doubled because the caller adds a closing quote, so C:\dir\
            // becomes C:\dir\\.
            sb.Append('\\', backslashes * 2);
            return sb.ToString();
        }


        public void EndRtmp() {
            IsLiveRtmp = false;
            // The rescue runs when the RecoderAssist lookup returns null while iState shows that a
            // recorder was launched.
            if (CommonHelper.IsExeExistByName("RecoderAssist") == null && iState == 1) {
                logger.Info("录屏进程已经不存在！");
                SaveDamageVideoFile();
            }
            logger.Info("收到下课消息去关闭录屏！");
            this.Dispatcher.Invoke(() =>
            {
                // The mutex is released only if owned, then closed and cleared, so a later
                // StartRtmp can create it again.
                if (mutex != null)
                {
                    iState = 0;
                    if (isMutexOwned)
                    {
                        mutex.ReleaseMutex();
                        isMutexOwned = false;
                    }
                    mutex.Close();
                    mutex = null;
                    GC.Collect();
                }
            });
        }

        public void ShowOrHiddenRtmpWindow(bool show) {
            if (show)
            {
                // The recorder window is shown or hidden by sending it the plain command string
                // "show" or "hidden".
                SendMessage(RecordWindowHandle, "show");
            }
            else
            {
                SendMessage(RecordWindowHandle, "hidden");
            }
        }

        //判断是否存在录播视频
        private void SaveDamageVideoFile() {
            // The duration is computed on the UI thread from the rectime noted at "start".
            this.Dispatcher.Invoke(() => {
                //存储用时
                time = (DateTime.Now - rectime).ToString(@"hh\:mm\:ss");
                eslipsTime = (DateTime.Now - rectime).TotalMilliseconds;
            });
            // The recorder's output is expected at the base name plus ".flv"; if it is missing,
            // nothing is saved and no "end" event is raised.
            outFilePath = App.BASE_VIDEO_RECODE_PATH + ".flv";
            if (!File.Exists(outFilePath)) {
                logger.Error(outFilePath + "，flv文件不存在");
                return;
            }
            this.Dispatcher.Invoke(() => {
                logger.Info(outFilePath + "文件存在直接保存");
                SaveFailInfo();
                OnRecordChange?.Invoke(new OnRecordChangeEventArgs() { Type = "end" });
            });
        }


        
        //创建一个文件保存未上传到百家云的视频信息
        private VideoInfoEntity SaveFailInfo() {

            // In the city push-and-save case the path is forced to the .flv; otherwise the current
            // outFilePath is used as it stands.
            if (App.PushAndSave && isRtmpUrlOK && !string.IsNullOrEmpty(App.liveRtmp) && !App.liveRtmp.StartsWith("undefined") && App.isFamous == App.LIVE_TYPE_CITY)
            {
                outFilePath = App.BASE_VIDEO_RECODE_PATH + ".flv";
                logger.Info("市级推流的本地文件flv" + outFilePath);
            }
            if (File.Exists(outFilePath)) {
                try {
                    logger.Info("App.PushAndSave false 去收集视频信息");
                    VideoInfoEntity thisVideoInfo = new VideoInfoEntity()
                    {
                        OutFilePath = outFilePath,
                        LiveCourseCode = App.liveCourseCode,
                        ResName = App.resName,
                        VideoName = App.resName,
                        TimeOrder = DateTime.Now.ToString("HHmmss"),
                        TeacherName = teacherName,
                        UploadProgress = 0,
                        CreatTime = rectime.ToString("MM/dd HH:mm:ss"),
                        EslipsTime = eslipsTime,
                        VideoTime = time,
                        Length = new FileInfo(outFilePath).Length,

                        CookieKey = App.cookieKey,
                        CookieVal = App.cookieVal,
                        LoginAccount = App.loginAccount,
                        BaseUrl = App.BASE_URL,
                        CITY_HPST_URL = App.CITY_HPST_URL,
                        IsFamous = App.isFamous,
                        CityPath = App.cityPath,
                        SubjectCode = App.subjectCode,
                        UpLoadUrl = System.Configuration.ConfigurationManager.AppSettings["UpLoadUrl"],
                        LiveResUrl = System.Configuration.ConfigurationManager.AppSettings["LiveResUrl"],
                        ChunkedInfoUrl = System.Configuration.ConfigurationManager.AppSettings["ChunkedInfoUrl"],
                        IsUploading = false,
                        IsEnd = false,
                        FileType = "ready"
                    };
                    // City courses store the city session cookie in place of the regular cookie
                    // value.
                    if (App.isFamous == App.LIVE_TYPE_CITY)
                    {
                        thisVideoInfo.CookieVal = App.CITY_TOKEN_SESSIONID4CITY;
                    }
                    
                    // A new list with a single entry is serialized, so any earlier content of the
                    // temporary info file is replaced.
                    VideosInfo videosInfo = new VideosInfo();
                    videosInfo.Videolist.Add(thisVideoInfo);
                    string videoInfoJson = JsonHelper.ToJson(videosInfo);
                    File.WriteAllText(App.BASE_VIDEO_TMPINFO_PATH, videoInfoJson);
                    logger.Info("保存视频信息成功" + outFilePath);
                    return thisVideoInfo;
                }
                catch (Exception ex) {
                    logger.Error("保存视频信息失败:", ex);
                }
            }
            else
            {
                logger.Info(outFilePath + "文件不存在");
            }
            logger.Info("SaveFailInfo录制视频已被删除");
            // null means the file was missing or writing failed.
            return null;

        }

        private void CmdToMp4() {
            //存储用时
            this.Dispatcher.Invoke(() => {
                time = (DateTime.Now - rectime).ToString(@"hh\:mm\:ss");
                eslipsTime = (DateTime.Now - rectime).TotalMilliseconds;
            });
            // If the .mp4 already exists, conversion is skipped and the info is saved at once.
            outFilePath = App.BASE_VIDEO_RECODE_PATH + ".mp4";
            if (!File.Exists(outFilePath)) {
                try {
                    string inputFlvPath = App.BASE_VIDEO_RECODE_PATH + ".flv";
                    // Without a .flv nothing is converted or saved, and no "end" event is raised.
                    if (File.Exists(inputFlvPath)) {
                        Process converterProc = new Process();
                        ProcessStartInfo psi = new ProcessStartInfo(AppDomain.CurrentDomain.BaseDirectory + @"Recoder\ConverterMap4.exe");
                        psi.RedirectStandardInput = true;
                        psi.RedirectStandardOutput = true;
                        psi.UseShellExecute = false;
                        psi.WindowStyle = ProcessWindowStyle.Hidden;
                        psi.CreateNoWindow = true;
                        converterProc.StartInfo = psi;
                        converterProc.OutputDataReceived += ConverterProc_OutputDataReceived;
                        converterProc.EnableRaisingEvents = true;
                        // The process disposes itself on exit, so nothing else may use
                        // converterProc afterwards.
                        converterProc.Exited += (s, args) => {
                            converterProc.WaitForExit();
                            converterProc.Dispose();
                        };
                        converterProc.Start();
                        converterProc.BeginOutputReadLine();
                        // The converter reads three lines from stdin: input path, output path,
                        // then "0".
                        converterProc.StandardInput.WriteLine(inputFlvPath);
                        string mp4Path = App.BASE_VIDEO_RECODE_PATH + ".mp4";
                        converterProc.StandardInput.WriteLine(mp4Path);
                        converterProc.StandardInput.WriteLine("0");
                        //防止网络传输问题导致无法保存视频信息
                        IsSave = false;
                        // After 3 seconds the info is saved anyway if progress has not reached
                        // 100. A null result resets IsSave so a later 100% report can retry,
                        // although "end" has already been raised.
                        System.Threading.Tasks.Task.Delay(3000).ContinueWith(_ => this.Dispatcher.Invoke(() => {
                            if (!IsSave) {
                                IsSave = true;
                                logger.Info("开始保存到文件中");
                                if (SaveVideoInfo() == null) {
                                    IsSave = false;
                                }
                                OnRecordChange?.Invoke(new OnRecordChangeEventArgs() { Type = "end" });
                            }
                        }));
                    }
                }
                catch (Exception ex) {

                    MessageBox.Show(ex.Message);
                }

            }
            else {
                this.Dispatcher.Invoke(() => {
                    logger.Info("文件存在直接保存");
                    SaveVideoInfo();
                    OnRecordChange?.Invoke(new OnRecordChangeEventArgs() { Type = "end" });
                });

            }
        }

        private void ConverterProc_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.Data)) {
                string strReadLine = e.Data;
                // Lines such as "Convert progress is 57" are parsed for the number. Values of 100
                // or more trigger the save once, and IsSave is set before the dispatcher call.
                if (strReadLine?.StartsWith("Convert progress is") == true) {
                    System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"Convert progress is\s?(\d+)");
                    System.Text.RegularExpressions.Match match = regex.Match(strReadLine);
                    if (match.Success) {
                        if (Convert.ToInt32(match.Groups[1].Value) >= 100) {
                            if (!IsSave) {
                                IsSave = true;
                                this.Dispatcher.Invoke(() => {
                                    logger.Info("转MP4完成开始保存到文件中");
                                    SaveVideoInfo();
                                    OnRecordChange?.Invoke(new OnRecordChangeEventArgs() { Type = "end" });
                                });
                            }
                        }
                    }
                }
            }
        }
    }
}
