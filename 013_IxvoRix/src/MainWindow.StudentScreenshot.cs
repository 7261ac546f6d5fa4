/*
 * Handles requests from local WebSocket clients and several window and housekeeping tasks. Login
 * and screenshot requests arrive as dynamic messages, and each answer is a hand-built JSON string
 * passed to SendWsMessage, which writes it to every open connection in lstWsBehavior. A student
 * screenshot runs on a background task that posts a record to the server through
 * CreateScreenShotRecord and reports start, then success or failure. The remaining methods track
 * window geometry for the pen helper, warn about low disk space, write the pending video's upload
 * metadata to a temp file, and upload saved whiteboard images once the last one has been produced.
 */
using IxvoRix.BWebSocket.Behavior;
using IxvoRix.Entity;
using IxvoRix.Helper;
using HyPenAssis;
using log4net;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using jaltatro.Common;

namespace IxvoRix
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// 处理登录WS消息
        /// {"state": "start"}
        /// </summary>
        /// <param name="message"></param>
        private void HandleLoginWsMessage(dynamic message)
        {
            try
            {
                // Only state "start" triggers a login, and App.loginAccount is passed as both
                // arguments. An exception during login is turned into a failed result, so the
                // client still gets a reply.
                if (message.state == "start")
                {
                    HttpHelper httpHelper = new HttpHelper(App.BASE_URL);
                    LoginEntity loginResult = null;
                    try
                    {
                        // 使用免密登录
                        loginResult = httpHelper.LoginWithoutPassword(App.loginAccount, App.loginAccount);
                    }
                    catch (Exception ex)
                    {
                        logger.Error("免密登录时错误", ex);
                        loginResult = new LoginEntity() { Success = false };
                    }
                    string result = "";
                    // A successful reply carries SessionId4Pad and App.HTTPS_URL inside data. A
                    // failed one sends state "false" with an empty data object.
                    if (loginResult.Success)  //登录成功
                    {
                        //若教师移动端学生移动端登录流程输入的服务器地址为https则需要传递https的域名,ws不用加s
                        result = "{\"type\":\"login\",\"state\":\"true\",\"data\":{\"sessionid4pad\":\"" + loginResult.SessionId4Pad + "\",\"host\": \"" + App.HTTPS_URL + "\"}}";
                    }
                    else
                    {
                        result = "{\"type\":\"login\",\"state\":\"false\",\"data\":{}}";
                    }
                    this.SendWsMessage(result);
                }
            }
            catch (Exception ex)
            {
                logger.Error("处理登录WS消息时错误", ex);
            }
        }

        /// <summary>
        /// 处理截屏WS消息
        /// {"state": "start"}
        /// </summary>
        /// <param name="message"></param>
        private void HandleScreenShotWsMessage(dynamic message)
        {
            try
            {
                // Any other state is ignored. "start" hands off to DoStudentScreenShot, which
                // returns as soon as its task has started.
                if (message.state == "start")  // 开始截屏
                {
                    this.DoStudentScreenShot();
                }
            }
            catch (Exception ex)
            {
                logger.Error("处理截屏消息错误", ex);
            }
        }

        private void SendWsMessage(string msg)
        {
            // Only the logged copy is masked, and msg itself is sent unchanged. For example,
            // {"sessionid4pad":"abc123"} is logged as {"sessionid4pad":"***"}.
            string logMsg = msg == null ? null : System.Text.RegularExpressions.Regex.Replace(msg, "\"sessionid4pad\":\"[^\"]*\"", "\"sessionid4pad\":\"***\"");
            if (lstWsBehavior != null && lstWsBehavior.Count > 0)
            {
                // Each connection has its own try, so one failing send does not stop the rest.
                // Connections that are not Open are skipped with a warning. A null or empty list
                // only logs an error.
                foreach (var wsBehavior in lstWsBehavior)
                {
                    try
                    {
                        if (wsBehavior.State == WebSocketSharp.WebSocketState.Open)
                        {
                            logger.Info("ID=" + wsBehavior.ID + "发送WS消息" + logMsg);
                            wsBehavior.OnSend(msg);
                        }
                        else
                        {
                            logger.Warn("发送WS消息" + logMsg + "--存在非open的链接，ID=" + wsBehavior.ID);
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Error("发送WS消息错误" + logMsg + "--ID=" + wsBehavior.ID, ex);
                    }
                }
            }
            else
            {
                logger.Error("发送WS消息错误:" + logMsg + "--无可用连接this.lstWsBehavio为空");
            }
        }

        private void DoStudentScreenShot()
        {
            try
            {
                // The HTTP call runs on a Task, so the caller is not blocked. Clients first
                // receive "start", then "success" or "failed" depending on the record call.
                Task task = new Task(() =>
                {
                    // 通知开始截屏
                    string result = "{\"type\":\"screenshot\",\"state\":\"start\"}";
                    this.SendWsMessage(result);
                    // 创建截屏记录
                    if (this.CreateScreenShotRecord())
                    {
                        result = "{\"type\":\"screenshot\",\"state\":\"success\"}";
                        this.SendWsMessage(result);
                    }
                    else
                    {
                        result = "{\"type\":\"screenshot\",\"state\":\"failed\"}";
                        this.SendWsMessage(result);
                    }

                });
                task.Start();
            }
            catch (WebException ex)
            {
                jaltatro.HelpWindows.HttpUtilize.WebExceptionLogger(logger, ex, "进行学生截屏时网络请求异常");
                string result = "{\"type\":\"screenshot\",\"state\":\"failed\"}";
                this.SendWsMessage(result);
            }
            catch (Exception ex)
            {
                logger.Error("进行学生截屏时异常", ex);
                string result = "{\"type\":\"screenshot\",\"state\":\"failed\"}";
                this.SendWsMessage(result);
            }
        }

        private bool CreateScreenShotRecord()
        {
            string result = null;
            try
            {
                HttpUtilize httpUtilize = new HttpUtilize();

                // Headers depend on the environment. env=green is added whenever App.IS_GREEN is
                // non-empty. The city path sends the city session token under App.cookieKey only
                // if that token is non-empty. Otherwise App.cookieKey and App.cookieVal are always
                // sent.
                NameValueCollection headerCol = new NameValueCollection();
                bool isCityEnv = App.isFamous == App.LIVE_TYPE_CITY;
                if (!string.IsNullOrEmpty(App.IS_GREEN))
                {
                    headerCol.Add("env", "green");
                }

                string url = App.BASE_URL + "/live/screenshot/save";
                if (isCityEnv)//按环境进行接口调用
                {
                    if (!string.IsNullOrEmpty(App.CITY_TOKEN_SESSIONID4CITY))
                    {
                        headerCol.Add(App.cookieKey, App.CITY_TOKEN_SESSIONID4CITY);
                    }
                    // For a city live the endpoint becomes BASE_URL + cityPath +
                    // "/live4city/screenshot/save". Otherwise it stays BASE_URL +
                    // "/live/screenshot/save".
                    url = App.BASE_URL + App.cityPath + "/live4city/screenshot/save";
                }
                else
                {
                    headerCol.Add(App.cookieKey, App.cookieVal);
                }

                string param = "liveCourseCode=" + App.liveCourseCode;
                result = httpUtilize.Post_WebClient(url, param, headerCol, null, null, null);

                // The body is the form field liveCourseCode. The result is true only when the
                // parsed response reports success, and bizCode and bizMsg are logged otherwise.
                BaseEntity entity = JsonHelper.ToObject<BaseEntity>(result);
                if (entity.success)
                {
                    return true;
                }
                else
                {
                    logger.Error("创建截屏记录失败：code=" + entity.bizCode + ", msg=" + entity.bizMsg);
                    return false;
                }
            }
            catch (WebException ex)
            {
                // Only WebException is turned into false here. Other exceptions leave this method
                // and surface inside the screenshot task.
                jaltatro.HelpWindows.HttpUtilize.WebExceptionLogger(logger, ex, "创建截屏记录");
                return false;
            }
        }

        // 关闭所有服务（点击退出的时候在做）
        public void CloseAllService()
        {
            try
            {
                // Removes the "/teacher" service before releasing the server reference, then
                // disposes the pen helper if one exists. Any exception is logged and does not
                // propagate.
                this.websocket.RemoveWebSocketService("/teacher");
                this.websocket = null;
                if (this.hypenAssis != null)
                {
                    this.hypenAssis.Dispose();
                }
            }
            catch (Exception ex)
            {
                logger.Error("CloseAllService异常", ex);
            }
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            // The point (messageLeft, messageTop) on bjyHost._form is converted to screen
            // coordinates. It is then shifted by the smallest working-area left and top across all
            // screens. Example: with working areas starting at x = -1920 and x = 0, a screen X of
            // 100 becomes 2020. The result is stored in HyPenAssis.p0.
            System.Drawing.Point point = bjyHost._form.PointToScreen(new System.Drawing.Point(messageLeft, messageTop));
            App.workingAreaLeft = System.Windows.Forms.Screen.AllScreens.Min(x => x.WorkingArea.Left);
            App.workingAreaTop = System.Windows.Forms.Screen.AllScreens.Min(x => x.WorkingArea.Top);
            point.X -= App.workingAreaLeft;
            point.Y -= App.workingAreaTop;
            HyPenAssis.HyPenAssis.p0 = point;
            App.mainTop = 0;
            // The main window's left, width and height are recorded on App, while mainTop is
            // always stored as 0.
            App.mainLeft = this.Left;
            App.mainWidth = this.ActualWidth;
            App.mainHeight = this.ActualHeight;
            logger.Info("this.ActualHeight:" + this.ActualHeight + ",MainScreenheight:" + mainScreenheight);

        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            // 支持答题功能，在答题进入后需要最大化显示
            if (IsAnswer)
            {
                // While answering, a restore to Normal is forced back to Maximized and nothing
                // else runs. A change to Minimized is left as it is.
                if (this.WindowState == System.Windows.WindowState.Normal)
                {
                    this.WindowState = System.Windows.WindowState.Maximized;
                }
                return;
            }
            // Outside answering, the host is collapsed and made visible again in one action queued
            // at Render priority. The 100 ms Sleep blocks the UI thread between the two steps.
            Action action = () =>
            {
                this.bjyHost.Visibility = Visibility.Collapsed;
                System.Threading.Thread.Sleep(100);
                this.bjyHost.Visibility = Visibility.Visible;
            };
            this.Dispatcher.BeginInvoke(action, System.Windows.Threading.DispatcherPriority.Render);
        }

        // 检查程序所在磁盘的剩余空间是否低于300M或1G
        private void CheckFreeSpace()
        {
            // The drive letter is the first character of the base directory, so "d:\app\" gives
            // "D". A base directory that does not start with a drive letter matches no drive and
            // yields -1.
            string drive = System.AppDomain.CurrentDomain.BaseDirectory.Substring(0, 1).ToUpper();
            string driveStr = drive + "盘";
            long freeSpace = this.GetHardDiskFreeSpace(drive);
            // A negative result only logs a warning. Below 300 MB a warning dialog is shown, and
            // below 1024 MB an information dialog. For example, 500 MB shows the 1 GB message.
            if (freeSpace < 0)
            {
                logger.Warn("检查磁盘(" + driveStr + ")空间失败");
            }
            else if (freeSpace < 300)
            {
                MessageBox.Show("您的" + driveStr + "磁盘空间已不满300MB，会严重影响录播视频的保存，建议立即清理磁盘空间！",
                        "警告", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else if (freeSpace < 1024)
            {
                MessageBox.Show("您的" + driveStr + "磁盘空间已不满1GB，磁盘空间不足会影响录播视频的保存，请注意！",
                        "警告", MessageBoxButton.OK, MessageBoxImage.Information);
            }

        }
        /*
          * 获取硬盘可用空间
          * 传入的参数格式为 "C"
          * 返回以 MB 为单位的容量大小
          */
        private long GetHardDiskFreeSpace(string hardDiskName)
        {
            long freeSpace = -1;
            // Appends ":\" so "C" matches DriveInfo.Name "C:\". If no drive matches, the result
            // stays -1.
            hardDiskName = hardDiskName + ":\\";
            System.IO.DriveInfo[] drives = System.IO.DriveInfo.GetDrives();
            foreach (System.IO.DriveInfo drive in drives)
            {
                if (drive.Name == hardDiskName)
                {
                    // TotalFreeSpace is in bytes and is integer-divided down to whole megabytes.
                    // For example, 1,610,612,736 bytes gives 1536.
                    freeSpace = drive.TotalFreeSpace / (1024 * 1024);
                    break;
                }
            }
            return freeSpace;
        }

        // 是否点关闭按钮真正关闭本窗口(关机、退出应用程序等非手动关闭都不算，只有手动点关闭按钮则算)
        public void RealClose()
        {
            // The flag is set before Close, so it is already true while the close runs.
            this.isRealClose = true;
            this.Close();
        }

        /// <summary>
        /// 往临时文件夹内生成一个视频信息
        /// </summary>
        private VideoInfoEntity SaveVideoInfo()
        {
            // For a city live that both pushes and saves with a usable RTMP address, the file to
            // register is fixed to BASE_VIDEO_RECODE_PATH + ".mp4". In every other case the
            // current outFilePath is used.
            if (App.PushAndSave && this.isRtmpUrlOK && !string.IsNullOrEmpty(App.liveRtmp) && !App.liveRtmp.StartsWith("undefined") && App.isFamous == App.LIVE_TYPE_CITY)
            {
                //市级推流并且保存的文件
                this.outFilePath = App.BASE_VIDEO_RECODE_PATH + ".mp4";
                logger.Info("市级推流的本地文件MP4" + this.outFilePath);
            }
            if (File.Exists(this.outFilePath))
            {
                try
                {
                    logger.Info("开始保存到临时文件夹内，存在文件" + this.outFilePath);
                    VideoInfoEntity item = new VideoInfoEntity()
                    {
                        OutFilePath = this.outFilePath,
                        LiveCourseCode = App.liveCourseCode,
                        ResName = App.resName,
                        VideoName = App.resName,
                        TimeOrder = DateTime.Now.ToString("HHmmss"),
                        TeacherName = this.teacherName,
                        UploadProgress = 0,
                        CreatTime = this.rectime.ToString("MM/dd HH:mm:ss"),
                        EslipsTime = this.eslipsTime,
                        VideoTime = this.time,
                        Length = new FileInfo(this.outFilePath).Length,
                        CookieKey = App.cookieKey,
                        CookieVal = App.cookieVal,
                        LoginAccount = App.loginAccount,
                        BaseUrl = App.BASE_URL,
                        CITY_HPST_URL = App.CITY_HPST_URL,
                        IsFamous = App.isFamous,
                        CityPath = App.cityPath,
                        SubjectCode = App.subjectCode,//版本学段
                        UpLoadUrl = ConfigurationManager.AppSettings["UpLoadUrl"],
                        LiveResUrl = ConfigurationManager.AppSettings["LiveResUrl"],  // 直播视频记录API
                        ChunkedInfoUrl = ConfigurationManager.AppSettings["ChunkedInfoUrl"],//上传前检测
                        IsUploading = false,
                        IsEnd = false,
                        FileType = "collect"
                    };
                    // City lives replace the cookie value with the city session token.
                    if (App.isFamous == App.LIVE_TYPE_CITY) // 市级
                    {
                        item.CookieVal = App.CITY_TOKEN_SESSIONID4CITY;
                    }
                    // When isOne is "1", the record API becomes App.URL_SAVEIMAGE and QuestionId
                    // is set. Both names also get ":" plus the user name appended, so "Lesson"
                    // becomes "Lesson:name".
                    if (App.isOne == "1")
                    {
                        // 替换直播视频记录API
                        item.LiveResUrl = App.URL_SAVEIMAGE;
                        item.QuestionId = App.questionId;
                        item.ResName += ":" + App.userName;
                        item.VideoName += ":" + App.userName;
                    }

                    VideosInfo data = new VideosInfo();
                    data.Videolist.Add(item);
                    string dataJson = JsonHelper.ToJson(data);
                    // The temp info file is overwritten with a list holding just this one video.
                    File.WriteAllText(App.BASE_VIDEO_TMPINFO_PATH, dataJson);
                    logger.Info("保存视频信息成功" + this.outFilePath);
                    return item;
                }
                catch (Exception ex)
                {
                    logger.Error("保存视频信息失败:", ex);
                }
            }
            else
            {
                logger.Info(this.outFilePath + "百家云录制的文件不存在");
            }
            // This line is reached both when the file is missing and when writing the info fails.
            // Either way the method returns null.
            logger.Info("SaveVideoInfo录制视频已被删除");
            return null;

        }


        private void UpdateWhiteBoard()
        {
            logger.Info("开始上传板书");

            Task.Factory.StartNew(() =>
            {
                // The task waits one second, then polls isWaitCreateImg once a second until it
                // clears. Only after that are the saved images read.
                Thread.Sleep(1000);
                while (this.isWaitCreateImg)
                {
                    logger.Info("在等待最后一张板书生成");
                    Thread.Sleep(1000);
                }
                try
                {
                    logger.Info("生成完开始上传板书");
                    DirectoryInfo boardDirectory = new DirectoryInfo(App.WHITEBOARD_SAVE_PATH);
                    // Both lists are replaced on every run. Only the top level of
                    // WHITEBOARD_SAVE_PATH is scanned, and a missing directory throws into the
                    // catch below.
                    this.whiteBoardUploadList = new List<WhiteBoardUploadEntity>();
                    this.whiteBoardInfoList = new List<WhiteBoardInfoEntity>();

                    logger.Info("遍历板书的路径" + boardDirectory.FullName.ToString() + "时间：" + DateTime.Now);
                    foreach (FileInfo item in boardDirectory.GetFiles())
                    {
                        WhiteBoardUploadEntity wbItemupload = new WhiteBoardUploadEntity();
                        wbItemupload.ChunkFile = item.FullName;
                        // FileName drops the extension, while Ext keeps its leading dot. For
                        // example, "a_1.png" gives "a_1" and ".png".
                        wbItemupload.FileName = Path.GetFileNameWithoutExtension(item.Name);
                        wbItemupload.Ext = item.Extension;
                        logger.Info("上传的板书文件名称" + item.Name);
                        this.whiteBoardUploadList.Add(wbItemupload);
                    }

                    // Nothing is uploaded when the directory is empty. Otherwise the images are
                    // uploaded first, and the batch update runs after that.
                    if (this.whiteBoardUploadList.Count > 0)
                    {
                        // 上传白板
                        this.UploadWhiteBoardImg(this.whiteBoardUploadList);
                        // 批量更新白板
                        this.UploadAllWhiteBoardImg();
                    }
                }
                catch (Exception ex)
                {
                    logger.Error("上传板书失败" + ex.Message, ex);
                }
            });
        }
    }
}
