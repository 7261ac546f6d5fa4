/*
 * Models one meeting participant for WPF binding: identity, role, device, join time, window state
 * and a camera snapshot. Most setters raise PropertyChanged only when the value actually changes.
 * Setting ScreenshotUrl to a new non-empty value starts a background download of the image to a
 * temp file. When the latest download finishes, ScreenshotLocalPath and IsCameraOpen = true are set on
 * the UI thread; an empty URL clears both at once. The file from the previous download, tracked in
 * lastSaveFilePath, is deleted before each new download.
 */
using jaltatro.Common;
using jaltatro.Help;
using jaltatro.Help.HttpHelper;
using log4net;
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using static jaltatro.Help.HttpHelper.HttpHelper;

namespace jaltatro.Entity.Meeting
{
    /// <summary>
    /// 音视频会议用户数据结构
    /// </summary>
    public class MeetingOnlineUserVo : INotifyPropertyChanged
    {
        private int index;
        private string userName;
        private int deviceType = 10;//  用户设备类型 10=platform 11=Android 12=iOS
        private int userRole;
        private string screenshotUrl = "";
        private string screenshotLocalPath;//截图完成显示到远程摄像头
        private string enterTime = "";
        private bool isCameraOpen;//用于判断是否需要到MediaControl显示截图
        private bool isMax;
        private WriteableBitmap cameraSource;
        /// <summary>
        /// Logger for download failures and for errors while updating the UI after a download.
        /// </summary>
        private log4net.ILog logger = log4net.LogManager.GetLogger("MeetingOnlineUserVo");
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary> 是否会议主持人 </summary>
        public bool IsMeetingMaster { get; set; }
        /// <summary> 序号，自己的固定值是-1 </summary>
        public int Index
        {
            get { return index; }
            set
            {
                bool isChange = index != value;
                index = value;
                if (isChange)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Index"));
                }
            }
        }
        /// <summary>
        /// 用户ID
        /// </summary>
        public string UserCode
        {
            get
            {
                // This value is derived with no setter and stays null until UserEntity is
                // assigned.
                return UserEntity == null ? null : UserEntity.userCode;
            }
        }
        /// <summary>
        /// 用户的名称
        /// </summary>
        public string UserName
        {
            get { return userName; }
            set
            {
                bool isChange = userName != value;
                userName = value;
                if (isChange)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("UserName"));
                }
            }
        }
        /// <summary> 用户设备类型 10=platform 11=Android 12=iOS </summary>
        public int DeviceType
        {
            get { return deviceType; }
            set
            {
                bool isChange = deviceType != value;
                deviceType = value;
                if (isChange)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DeviceType"));
                }
            }
        }
        /// <summary>
        /// 用户角色标识 0=普通学员，1=教师，2=助教
        /// </summary>
        public int UserRole
        {
            get { return userRole; }
            set
            {
                bool isChange = userRole != value;
                userRole = value;
                if (isChange)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("UserRole"));
                }
            }
        }
        /// <summary>
        /// 用户摄像头截图URL
        /// </summary>
        public string ScreenshotUrl
        {
            get
            {
                return screenshotUrl;
            }
            set
            {
                bool isChange = screenshotUrl != value;
                screenshotUrl = value;
                if (isChange)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ScreenshotUrl"));
                    // The download starts after the notification, so listeners see the new URL
                    // first. The call returns at once because the download itself runs
                    // asynchronously.
                    StartDownloadSnapshotImage(screenshotUrl);
                }
            }
        }
        /// <summary>
        /// 用户摄像头截图保存到本地路径
        /// </summary>
        public string ScreenshotLocalPath
        {
            get
            {
                return screenshotLocalPath;
            }
            set
            {
                bool isChange = screenshotLocalPath != value;
                screenshotLocalPath = value;
                if (isChange)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ScreenshotLocalPath"));
                }
            }
        }
        /// <summary>
        /// 发送消息时间,格式 2021-01-28 11:20:57
        /// </summary>
        public string EnterTime
        {
            get
            {
                return enterTime;
            }
            set
            {
                bool isChange = enterTime != value;
                enterTime = value;
                if (isChange)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("EnterTime"));
                }
            }
        }
        /// <summary>
        /// Shows only the clock part: for "2021-01-28 11:20:57", Substring(11, 5) takes characters
        /// 11 to 15 and yields "11:20".
        /// </summary>
        public string EnterTimeStr
        {
            get
            {
                if (!string.IsNullOrEmpty(enterTime) && enterTime.Length > 11)
                {
                    return enterTime.Substring(11, 5);
                }
                return enterTime;
            }
            set
            {
                bool isChange = enterTime != value;
                if (!string.IsNullOrEmpty(value))
                {
                    enterTime = value.Length >= 16 ? value.Substring(11, 5) : value;
                }
                if (isChange)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("EnterTimeStr"));
                }
            }
        }
        /// <summary>
        /// Within this class, a finished snapshot download sets this to true and an emptied URL
        /// sets it to false.
        /// </summary>
        public bool IsCameraOpen
        {
            get { return isCameraOpen; }
            set
            {
                bool isChange = isCameraOpen != value;
                isCameraOpen = value;
                if (isChange)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsCameraOpen"));
                }
            }
        }
        public bool IsMax
        {
            get { return isMax; }
            set
            {
                bool isChange = isMax != value;
                isMax = value;
                if (isChange)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsMax"));
                }
            }
        }
        public WriteableBitmap CameraSource
        {
            get { return cameraSource; }
            set
            {
                // This is a reference comparison: assigning the same bitmap instance again raises
                // nothing, even if its pixels changed.
                bool isChange = cameraSource != value;
                cameraSource = value;
                if (isChange)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CameraSource"));
                }
            }
        }
        /// <summary>
        /// Backs UserCode; since this is a plain property, replacing it raises no notification for
        /// UserCode.
        /// </summary>
        public MeetingUserEntity UserEntity { get; set; }
        /// <summary>
        /// 开始下载截图
        /// </summary>
        /// <param name="imgUrl"></param>
        private void StartDownloadSnapshotImage(string imgUrl)
        {
            int version = Interlocked.Increment(ref downloadVersion);
            // An empty URL means there is no snapshot. The path is cleared and the camera marked
            // closed synchronously, on the calling thread.
            if (string.IsNullOrEmpty(imgUrl))
            {
                ScreenshotLocalPath = null;
                IsCameraOpen = false;
                return;
            }
            // The delay and the network transfer run on a thread-pool thread, so the ScreenshotUrl
            // setter does not block.
            Task.Run(() =>
            {
                try
                {
                    //随机延迟1秒内开始下载推送的图片
                    Random random = new Random();
                    // Random.Next(1000) returns 0 to 999, so the wait is under one second.
                    int delayTime = random.Next(1000);
                    Thread.Sleep(delayTime);
                    //清除上一张截图
                    if (!string.IsNullOrEmpty(lastSaveFilePath) && File.Exists(lastSaveFilePath))
                    {
                        // Delete failures are swallowed so a locked or already removed old file
                        // does not stop the new download.
                        try
                        {
                            File.Delete(lastSaveFilePath);
                        }
                        catch (Exception) { }
                    }
                    // Each call builds a fresh timestamped name, which keeps the new file apart
                    // from the one a view may still show.
                    string saveFilePath = GetSaveFilePath();
                    using (CustomWebClient wc = new CustomWebClient())
                    {
                        wc.DownloadFile(imgUrl, saveFilePath);
                    }
                    // The properties that drive bindings are set on the WPF dispatcher.
                    // BeginInvoke queues that work without waiting.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {

                        try
                        {
                            if (version != downloadVersion)
                            {
                                try
                                {
                                    File.Delete(saveFilePath);
                                }
                                catch (Exception) { }
                                return;
                            }
                            ScreenshotLocalPath = saveFilePath;
                            IsCameraOpen = true;
                            // This is recorded only for the download that is shown, so a failed or
                            // superseded attempt keeps the old value; the File.Exists check
                            // tolerates it if it is already gone.
                            lastSaveFilePath = saveFilePath;
                        }
                        catch (Exception ex)
                        {
                            logger.Error("StartDownloadSnapshotImage更新UI错误：" + ex.Message, ex);
                        }
                    }));
                }
                catch (WebException ex)
                {
                    // Errors are logged here or in the catch below, and neither reaches the
                    // caller. A failed download leaves ScreenshotLocalPath and IsCameraOpen
                    // unchanged.
                    HttpHelper.LogWebException(logger, ex, "StartDownloadSnapshotImage Error");
                }
                catch (Exception ex)
                {
                    logger.Error("StartDownloadSnapshotImage Error:" + ex.Message, ex);
                }
            });
        }
        /// <summary>
        /// Path of this instance's last shown snapshot. The UI thread writes it, and the
        /// next download reads it to delete the old file.
        /// </summary>
        string lastSaveFilePath;
        private int downloadVersion;
        /// <summary>
        /// 获取保存截图的路径
        /// </summary>
        /// <returns></returns>
        private string GetSaveFilePath()
        {
            // Snapshots go into a Snapshot subfolder of Const.TEMP_DIR, which is created on first
            // use.
            string tempdir = Const.TEMP_DIR + Path.DirectorySeparatorChar + "Snapshot";
            if (!Directory.Exists(tempdir))
            {
                Directory.CreateDirectory(tempdir);
            }
            // The user name becomes part of the file name. A null name is treated as empty, and
            // every character invalid in file names becomes '_', so "a/b" turns into "a_b".
            string nick = userName == null ? "" : userName;
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                nick = nick.Replace(c, '_');
            }
            // The result takes the form tempdir, separator, name + "_snapshot_" + timestamp +
            // ".jpg".
            string file_path = string.Format("{0}{1}{2}_snapshot_{3}.jpg", tempdir, Path.DirectorySeparatorChar, nick, DateTimeUtils.GetTimestamp(DateTime.Now));
            return file_path;
        }
    }
}
