/*
 * Keeps the list of local lesson recordings, shows it in a grid, and runs the per-row upload,
 * stop, trim, preview and delete actions. All state lives in basevideolist, which is loaded from
 * the JSON file at App.BASE_VIDEO_INFO_PATH on Loaded and written back in full after every change.
 * CollectVideo and Timer_Tick work as a pair: a new recording is polled every 3 seconds and is
 * marked "ready" once its write time stops moving. Uploads run on worker threads and then hop back
 * to the Dispatcher to save and redraw. Closing and minimizing only move the window off-screen;
 * RealClose is the one path that really closes it.
 */
namespace IxvoRix
{
    using log4net;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Media3D;
    using jaltatro.Common;

    public partial class ReUploadVideoWindow : Window
    {
        private ILog logger = LogManager.GetLogger("ReUploadVideoWindow");
        /// <summary>
        /// In-memory copy of the saved list. The grid collections hold these same entry objects, so
        /// a row's button Tag edits the entry inside this list directly.
        /// </summary>
        public VideosInfo basevideolist = new VideosInfo();
        /// <summary>
        /// Started only by CollectVideo and stopped by Timer_Tick. Its interval and Tick handler
        /// are set in ReUploadVideoWindow_Loaded.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// Last write time seen for the file being collected. The 1970 value is replaced by
        /// CollectVideo before the timer ever runs.
        /// </summary>
        public DateTime ChangeTime = new DateTime(1970, 1, 1);
        public bool IsHidden;
        private bool isRealClose;
        public FileInfo fileInfo;
        /// <summary>
        /// Number of consecutive ticks on which the write time did not change.
        /// </summary>
        public int CollectCount = 0;
        /// <summary>
        /// The entry currently being collected. Only one is tracked at a time, and a new
        /// CollectVideo call replaces it.
        /// </summary>
        public VideoInfoEntity _videoInfo = new VideoInfoEntity();

        /// <summary>
        /// Raised with ShowMenuVideo = false whenever the window hides itself on close or minimize.
        /// </summary>
        public event ShowMenuVideoStatusChangedEventHandler OnShowMenuVideoStatusChange;

        public ReUploadVideoWindow()
        {
            InitializeComponent();
            Loaded += ReUploadVideoWindow_Loaded;
            // The window is created parked off-screen rather than hidden, so it stays alive until
            // ShowWindow moves it back.
            HiddenWindow();
        }
        /// <summary>
        /// Loads the saved list, prunes it, saves the pruned list, fills the grid, shows the disk
        /// status and prepares the collection timer without starting it.
        /// </summary>
        private void ReUploadVideoWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (App.isOne=="1")//一对一
            {
                this.Title = "一对一辅导上传列表";
            }
            if (File.Exists(App.BASE_VIDEO_INFO_PATH))
            {
                String filejson = File.ReadAllText(App.BASE_VIDEO_INFO_PATH);
                if (!String.IsNullOrEmpty(filejson))
                {
                    // An empty or missing file leaves the default empty VideosInfo in place.
                    basevideolist = JsonHelper.ToObject<VideosInfo>(filejson);
                }
            }
            // DelVideo removes expired and missing entries but does not save. The write a few
            // lines below persists both passes.
            DelVideo();
            //清除文件列表里不存在的文件
            try
            {
                // Walks from the end so that a Remove does not shift entries not yet visited. With
                // 3 entries, indexes 2, 1 and 0 are visited in that order.
                for (int i = this.basevideolist.Videolist.Count; i >= 1; i--)//倒序循环
                {
                    if (!File.Exists(this.basevideolist.Videolist[i - 1].OutFilePath))
                    {
                        this.basevideolist.Videolist.Remove(this.basevideolist.Videolist[i - 1]);
                        continue;
                    }
                    else
                    {
                        // A "collect" state found at start-up means collection was cut off, so the
                        // entry becomes uploadable again.
                        if (this.basevideolist.Videolist[i - 1].FileType == "collect")  //如果是收集失败的视频，重置为待上传
                        {
                            this.basevideolist.Videolist[i - 1].FileType = "ready";
                        }
                    }
                }
                String fileJsonString = JsonHelper.ToJson(this.basevideolist); //转换成json字符串
                File.WriteAllText(App.BASE_VIDEO_INFO_PATH, fileJsonString);

            }
            catch (Exception ex)
            {
                this.logger.Error("删除不存在的文件错误" + ex.Message);
            }



            // The radio choice picks between the full list and the not-yet-uploaded list.
            if (this.RadioBtn.IsChecked == true)
            {
                ShowAllVideolist();
            }
            else
            {
                ShowWaitVideolist();
            }

            // 检查磁盘剩余空间
            this.CheckFreeSpace();


            // Together with the two-tick rule in Timer_Tick, a file must stay unchanged for about
            // 6 seconds before it counts as finished.
            timer.Interval = TimeSpan.FromSeconds(3.0);
            timer.Tick += Timer_Tick;
        }
        /// <summary>
        /// Compares the file's write time with the one from the previous tick. Example:
        /// CollectVideo stores T; the first tick sees T and sets the count to 1; the second tick
        /// sees T again and sets it to 2, so the file is marked ready. A different time at any tick
        /// stores the new time and resets the count to 0.
        /// </summary>
        void Timer_Tick(object sender, EventArgs e)
        {
            fileInfo.Refresh();
            logger.Info($"视频名称：{_videoInfo.OutFilePath}修改时间：{fileInfo.LastWriteTime}");
            try
            {
                //和上次数据进行对比
                if (this.ChangeTime == fileInfo.LastWriteTime)
                {
                    this.CollectCount++;
                    //录屏软件停止录制
                    if (this.CollectCount >= 2)
                    {
                        // The new state reaches disk only because _videoInfo is an element of
                        // basevideolist, which is what gets serialized here.
                        _videoInfo.FileType = "ready";
                        string filejson = JsonHelper.ToJson(this.basevideolist);
                        File.WriteAllText(App.BASE_VIDEO_INFO_PATH, filejson);
                        timer?.Stop();
                        this.logger.Info("视频收集完成" + _videoInfo.ResName);
                        App.LauncherWindow.notifyIcon.ShowBalloonTip(1000, "温馨提示", _videoInfo.ResName + "视频已加入到列表，请选择上传", System.Windows.Forms.ToolTipIcon.None);

                        // In one-to-one mode a finished recording starts uploading at once instead
                        // of waiting for the user.
                        if (App.isOne == "1")//一对一
                        {
                            logger.Info("：Upload_File--" + _videoInfo.ResName );
                            App.LauncherWindow.notifyIcon.ShowBalloonTip(1000, "温馨提示", _videoInfo.ResName + "视频正在上传", System.Windows.Forms.ToolTipIcon.None);
                            this.Upload_File(_videoInfo);
                        }

                       
                    }
                }
                else
                {
                    //刷新信息 
                    this.ChangeTime = fileInfo.LastWriteTime;
                    // A changed write time means recording is still going on, so the stability
                    // count starts over.
                    this.CollectCount = 0;
                }
            }
            catch (Exception ex)
            {
                this.logger.Error($"{"计时异常"}:{ex.Message}\n{ex.StackTrace}");
            }
        }

        /// <summary>
        /// Starts watching vi's output file. The current write time becomes the baseline, so the
        /// first tick can already count as unchanged.
        /// </summary>
        public void CollectVideo(VideoInfoEntity vi )
        {
            this.CollectCount = 0;
            this.fileInfo = new FileInfo(vi.OutFilePath);
            ChangeTime = fileInfo.LastWriteTime;
            logger.Info($"开始收集视频信息--视频名称：{vi.OutFilePath}。创建时间：{this.fileInfo.CreationTime}修改时间：{fileInfo.LastWriteTime}");
            timer.Tag = vi;
            _videoInfo = vi;
            timer?.Start();
        }
        /// <summary>
        /// Prunes basevideolist in place. Entries whose output file is gone are dropped. "collect"
        /// entries go back to "ready". Fully uploaded entries whose SussTime is 3 or more days old
        /// have their original and output files deleted and are removed. One try covers the whole
        /// loop, so an exception ends pruning for the remaining entries.
        /// </summary>
        private void DelVideo()
        {
            try
            {
                for (int i = this.basevideolist.Videolist.Count; i >= 1; i--)//倒序循环
                {
                    if (!File.Exists(this.basevideolist.Videolist[i - 1].OutFilePath))
                    {
                        this.basevideolist.Videolist.Remove(this.basevideolist.Videolist[i - 1]);
                        continue;
                    }
                    else
                    {
                        if (this.basevideolist.Videolist[i - 1].FileType == "collect")  //如果是收集失败的视频，重置为待上传
                        {
                            this.basevideolist.Videolist[i - 1].FileType = "ready";
                        }
                        else if (this.basevideolist.Videolist[i - 1].UploadProgress == 100) //如果大于3天则删除
                        {
                            // SussTime is parsed with the current culture's date rules.
                            DateTime OldTime = Convert.ToDateTime(this.basevideolist.Videolist[i - 1].SussTime);
                            TimeSpan Ts = new TimeSpan();
                            Ts = DateTime.Now - OldTime;
                            // Example: an upload finished 3 days and 1 hour ago gives 3.04 and is
                            // deleted. One finished 2 days and 23 hours ago gives 2.96 and is
                            // kept.
                            if (Ts.TotalDays >= 3)//删除超过保留时间的视频
                            {
                                if (File.Exists(this.basevideolist.Videolist[i - 1].OriginalVideoInfo.OriginalFilePath))
                                {
                                    File.Delete(this.basevideolist.Videolist[i - 1].OriginalVideoInfo.OriginalFilePath);
                                }

                                if (File.Exists(this.basevideolist.Videolist[i - 1].OutFilePath))
                                {
                                    File.Delete(this.basevideolist.Videolist[i - 1].OutFilePath);
                                }

                                // The continue below skips to the next index, because the entry at
                                // i - 1 no longer exists.
                                this.basevideolist.Videolist.Remove(this.basevideolist.Videolist[i - 1]);
                                continue;
                            }
                        }


                    }
                }

            }
            catch (Exception ex)
            {
                this.logger.Error("删除过期视频错误" + ex.Message);
            }
        }

        // display
        public void HiddenWindow()
        {
            // The window is moved far off-screen instead of being hidden, and IsHidden records
            // that state.
            this.Top = -5000.0;
            this.Left = -5000.0;
            this.IsHidden = true;
        }

        [DllImport("user32", EntryPoint = "GetSystemMetrics")]
        public static extern int GetSystemMetrics(int nIndex);
        /// <summary>
        /// SM_CXSCREEN and SM_CYSCREEN give the primary screen size. They are read once when the
        /// type is initialized.
        /// </summary>
        public static int Screenwidth = GetSystemMetrics(0);
        public static int Screenheight = GetSystemMetrics(1);

        /// <summary>
        /// Centers the window using its 830 by 340 size. On a 1920 by 1080 screen this gives Left
        /// 545 and Top 370.
        /// </summary>
        public void ShowWindow()
        {
            this.Top = (Screenheight- 340) / 2;
            this.Left = (Screenwidth - 830) / 2;
            this.Show();
            this.IsHidden = false;
            this.Activate();
        }

        /// <summary>
        /// Unless RealClose set the flag, a close request is cancelled and turned into
        /// hide-and-notify.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                if (!this.isRealClose)
                {
                    this.HiddenWindow();
                    if (OnShowMenuVideoStatusChange != null)
                    {
                        var args = new OnShowMenuVideoStatusChangeEventArgs
                        {
                            ShowMenuVideo = false
                        };
                        OnShowMenuVideoStatusChange(args);
                    }
                    // Cancelling keeps the window object, and the list it holds, alive for later
                    // ShowWindow calls.
                    e.Cancel = true;
                }
            }
            catch (Exception ex)
            {
                this.logger.Error("close-错误" + ex.Message);
            }

        }

        //获取非100%上传的视频列表
        public ObservableCollection<VideoInfoEntity> NoUploadFileList()
        {
            // Entries below 100 percent, which includes failed, paused and never-started uploads.
            var list = new ObservableCollection<VideoInfoEntity>(from v in basevideolist.Videolist where v.UploadProgress != 100 select v);
            return list;
        }

        //显示全部文件列表
        public void ShowAllVideolist()
        {
            // Sorts by CreatTime descending, then by UploadProgress ascending. The second sort is
            // stable, so unfinished uploads come first and each progress level stays newest-first.
            // CreatTime is compared as text.
            var list = new ObservableCollection<VideoInfoEntity>(from item in basevideolist.Videolist orderby item.CreatTime descending select item);
            list = new ObservableCollection<VideoInfoEntity>(from item in list orderby item.UploadProgress select item);
            dgUpload.ItemsSource = list;
        }
        //显示待上传的视频列表
        public void ShowWaitVideolist()
        {
            // Keeps entries under 100 percent, then orders them by CreatTime text, newest first.
            var list = new ObservableCollection<VideoInfoEntity>(from v in basevideolist.Videolist where v.UploadProgress != 100 select v);
            list = new ObservableCollection<VideoInfoEntity>(from item in list orderby item.CreatTime descending select item);
            dgUpload.ItemsSource = list;
        }
        //刷新视频列表
        public void RefreshDataGrid()
        {
            // Redraws the grid using whichever filter the radio buttons currently select.
            if (this.RadioBtn.IsChecked == true)
            {
                ShowAllVideolist();
            }
            else
            {
                ShowWaitVideolist();
            }
        }
        /// <summary>
        /// Builds the status line from the drive's free megabytes and the summed byte Length of
        /// every listed video. A negative result means the drive was not found, under 300 MB is the
        /// severe warning, and under 1024 MB is the mild one. Example: 2560 MB free shows as 2.50G.
        /// </summary>
        public void CheckFreeSpace()
        {
            double count_File = 0;
            string strResult = "";
            string heardiskname = App.HEAHDISK_NAME + "盘";

            long nfreeSpace = GetHardDiskFreeSpace(App.HEAHDISK_NAME);//空闲空间
            if (nfreeSpace < 0)
            {
                strResult = "检查磁盘(" + heardiskname + ")空间失败";
            }
            else if (nfreeSpace < 300)
            {
                strResult = heardiskname + "磁盘空间已不满300MB，会严重影响录播视频的保存，建议立即清理磁盘空间或修改视频保存目录！";
            }
            else if (nfreeSpace < 1024)
            {
                strResult = heardiskname + "磁盘空间已不满1GB，会影响录播视频的保存，请注意清理磁盘空间或修改视频保存目录！";
            }
            else
            {
                strResult = heardiskname + "磁盘剩余空间：" + (nfreeSpace / 1024.00).ToString("f2") + "G，";
            }

            // Sums bytes for every entry in the list, including uploaded entries kept during their
            // 3-day window.
            foreach (VideoInfoEntity item in basevideolist.Videolist)
            {
                count_File += item.Length;
            }

            string str_texton = "";
            // Below 1 GiB the total is shown in MB. Example: 524288000 bytes shows as 500.00M.
            if (count_File < 1.073741824E9)
            {
                str_texton = ((double)((double)count_File / 1024.00 / 1024.00)).ToString("f2") + "M";
            }
            else
            {
                str_texton = ((double)((double)count_File / 1024.00 / 1024.00 / 1024.00)).ToString("f2") + "G";
            }
            this.info.Text = strResult + "视频文件总占用：" + str_texton + "。";
        }
        /// <summary>
        /// 检查硬盘大小,返回剩余空间大小（M单位）
        /// </summary>
        /// <returns></returns>
        public static long GetHardDiskFreeSpace(string hardDiskName)
        {
            // -1 is returned when no drive matches or when listing drives throws.
            long freeSpace = -1;

            try
            {
                // A drive letter such as "D" becomes "D:\", the form DriveInfo.Name uses.
                hardDiskName += @":\";

                System.IO.DriveInfo[] drives = System.IO.DriveInfo.GetDrives();

                foreach (System.IO.DriveInfo drive in drives)
                {
                    if (drive.Name == hardDiskName)
                    {
                        // Integer division gives whole megabytes, rounded down.
                        freeSpace = drive.TotalFreeSpace / (1024 * 1024);
                        break;
                    }
                }

                return freeSpace;
            }
            catch (Exception)
            {
                return freeSpace;
            }
        }
        #region 视频列表里按钮操作

        //上传
        public void Upload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button button = sender as Button;
                // The Tag is bound to the row's entry object, so _v is the same instance stored in
                // basevideolist.
                VideoInfoEntity _v = button.Tag as VideoInfoEntity;
                if (_v == null)
                {
                    this.logger.Error("Upload_Click：绑定参数错误");
                    return;
                }
                this.logger.Info("Upload_Click：" + _v.OutFilePath);
                if (File.Exists(_v.OutFilePath))
                {
                    // The upload runs on its own thread, named after the file, so the window stays
                    // responsive.
                    Thread UpdateFileThread4 = new Thread(new ThreadStart(delegate
                    {
                        this.logger.Info("Upload_Click：开始上传");
                        // The Dispatcher is passed in so that UploadFile can reach the UI thread.
                        // A false result skips the save and the refresh.
                        bool flag = _v.UploadFile(this.Dispatcher);
                        this.logger.Info("Upload_Click：上传结束，flag=" + flag);
                        if (flag)
                        {
                            Action action = delegate ()
                            {
                                String fileJsonString = JsonHelper.ToJson(this.basevideolist); //转换成json字符串
                                File.WriteAllText(App.BASE_VIDEO_INFO_PATH, fileJsonString);
                                this.CheckFreeSpace();
                                if (this.RadioBtn.IsChecked == true)
                                {
                                    ShowAllVideolist();
                                }
                                else
                                {
                                    ShowWaitVideolist();
                                }
                            };
                            // Saving and redrawing run back on the UI thread, because the grid and
                            // info text belong to it.
                            base.Dispatcher.BeginInvoke(action, System.Windows.Threading.DispatcherPriority.Background, new object[0]);
                        }
                    }))
                    {
                        Name = "UpdateFileThread4Click-" + Path.GetFileNameWithoutExtension(_v.OutFilePath)
                    };
                    UpdateFileThread4.Start();
                }
                else
                {
                    MessageBox.Show("视频文件已丢失或被改名，无法上传！", "错误", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            catch (Exception ex)
            {
                this.logger.Error("点击上传异常", ex);
            }

        }
        /// <summary>
        /// Does the same upload as Upload_Click but takes the entry directly. Timer_Tick calls it
        /// in one-to-one mode, and a missing file is logged as well as shown.
        /// </summary>
        public void Upload_File(VideoInfoEntity _v)
        {
            //上传第一个视频
            this.logger.Info("Upload_File:" + _v.OutFilePath);
            if (File.Exists(_v.OutFilePath))
            {
                Thread UpdateFileThread4 = new Thread(new ThreadStart(delegate
                {
                    bool flag = _v.UploadFile(this.Dispatcher);
                    if (flag)
                    {
                        Action action = delegate ()
                        {
                            String filejson = JsonHelper.ToJson(this.basevideolist); //转换成json字符串
                            File.WriteAllText(App.BASE_VIDEO_INFO_PATH, filejson);
                            this.CheckFreeSpace();
                            this.RefreshDataGrid();
                        };
                        base.Dispatcher.BeginInvoke(action, System.Windows.Threading.DispatcherPriority.Background, new object[0]);
                    }
                }))
                {
                    Name = "UpdateFileThread-" + Path.GetFileNameWithoutExtension(_v.OutFilePath)
                };
                UpdateFileThread4.Start();
            }
            else
            {
                this.logger.Error("视频文件(" + _v.OutFilePath + ")已丢失或被改名，无法上传");
                MessageBox.Show("视频文件已丢失或被改名，无法上传！", "错误", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Hands the row's entry to StopUpload. No save or refresh is done here.
        /// </summary>
        private void Stop_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            VideoInfoEntity _v = button.Tag as VideoInfoEntity;
            this.logger.Info("Stop_Click" + _v.OutFilePath);
            _v.StopUpload(this.Dispatcher);
        }

        private void Cut_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            VideoInfoEntity _v = button.Tag as VideoInfoEntity;
            this.logger.Info("Cut_Click" + _v.OutFilePath);
            if (File.Exists(_v.OutFilePath))
            {
                try
                {
                    // Opens the editor modally. Only a true dialog result together with a
                    // non-empty CutFilePath changes the entry.
                    VideoEditWindow _w = new VideoEditWindow(_v);
                    _w.Activate();
                    bool? tab = _w.ShowDialog();
                    if (tab.HasValue && tab.Value)
                    {
                        if (!string.IsNullOrEmpty(_w.CutFilePath))
                        {
                            // The original is recorded only on the first trim. Later trims keep
                            // pointing at the very first source, so expiry and delete also remove
                            // it.
                            if (string.IsNullOrEmpty(_v.OriginalVideoInfo.OriginalFilePath))
                            {
                                _v.OriginalVideoInfo = new OriginalVideoInfo()
                                {
                                    OriginalFilePath = _v.OutFilePath,
                                    EslipsTime = _v.EslipsTime,
                                    VideoName = _v.VideoName,
                                    VideoTime = _v.VideoTime,
                                    Length = _v.Length,
                                    CreatTime = _v.CreatTime
                                };
                            }
                            _v.OutFilePath = _w.CutFilePath;
                            _v.EslipsTime = _w.EslipsTime;
                            _v.VideoTime = _w.VideoTime;
                            // The size is read from the new file on disk rather than taken from
                            // the editor.
                            _v.Length = new FileInfo(_w.CutFilePath).Length;
                            _v.CreatTime = DateTime.Now.ToString("MM/dd HH:mm:ss");
                            String filejson = JsonHelper.ToJson(this.basevideolist); //转换成json字符串
                            File.WriteAllText(App.BASE_VIDEO_INFO_PATH, filejson);
                            this.RefreshDataGrid();
                        }
                    }
                    else
                    {
                        this.logger.Info("取消剪切:" + _v.OutFilePath);
                    }
                }
                catch (Exception ex)
                {
                    this.logger.Error("Cut_Click ERR:" + _v.OutFilePath + ex.Message, ex);
                }

            }
            else
            {
                this.logger.Error("视频文件(" + _v.OutFilePath + ")已丢失或被改名，无法剪切");
                MessageBox.Show("视频文件已丢失或被改名，无法剪切！", "错误", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Removes the entry and refreshes the grid before deleting files, so the row disappears
        /// even if a delete fails. Each file failure is reported separately, and the list is saved
        /// afterward.
        /// </summary>
        private void Del_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("删除之后无法恢复，是否删除？", "提示", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                Button button = sender as Button;
                VideoInfoEntity _v = button.Tag as VideoInfoEntity;
                this.logger.Info("Del_Click" + _v.OutFilePath);
                basevideolist.Videolist.Remove(_v);
                this.RefreshDataGrid(); //刷新视频列表
                if (File.Exists(_v.OutFilePath))
                {
                    try
                    {
                        File.Delete(_v.OutFilePath);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("删除文件：" + _v.OutFilePath + "错误，错误提示：" + ex.Message + "。", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        logger.Error("删除文件错误");
                    }
                }
                if (File.Exists(_v.OriginalVideoInfo.OriginalFilePath))
                {
                    try
                    {
                        File.Delete(_v.OriginalVideoInfo.OriginalFilePath);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("删除文件：" + _v.OriginalVideoInfo.OriginalFilePath + "错误，错误提示：" + ex.Message + "。", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        logger.Error("删除文件错误");
                    }
                }

                String fileJsonString = JsonHelper.ToJson(this.basevideolist); //转换成json字符串
                File.WriteAllText(App.BASE_VIDEO_INFO_PATH, fileJsonString);
            }

            // Runs whether or not the user confirmed the delete.
            this.CheckFreeSpace();
        }

        private void Show_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            // This button's Tag is bound to OutFilePath, not to the entry.
            String show = button.Tag as String;
            this.logger.Info("Show_Click" + show);
            if (File.Exists(show))
            {
                Process p = new Process();
                p.StartInfo.FileName = show;//说明文件名称
                p.StartInfo.Arguments = "rundll32.exe C://WINDOWS//system32//shimgvw.dll,ImageView_Fullscreen";//参数
                // The shell opens the file with the program registered for its type. If none is
                // set, Start throws and the catch shows the message.
                p.StartInfo.UseShellExecute = true;//true调用操作系统shell启动
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;//启动进程的窗口状态为隐藏。
                try
                {
                    p.Start(); //启动
                }
                catch (Exception ex)
                {
                    MessageBox.Show("启动试看异常,请确认本机视频文件是否选择了默认播放方式！", "错误", MessageBoxButton.OK, MessageBoxImage.Hand);
                    this.logger.Error("启动试看异常", ex);
                }
                // Close frees this Process object's resources. It does not end the player that was
                // started.
                p.Close();
            }
            else
            {
                this.logger.Error("视频文件(" + show + ")已丢失或被改名，无法观看");
                MessageBox.Show("视频文件已丢失或被改名，无法观看！", "错误", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        #endregion

        #region 上传任务执行
        public void Check_Upload()
        {
        }
        #endregion

        #region 隐藏显示
        /// <summary>
        /// Saves the auto-upload setting as the text "true", creating BASE_VIDEO_PATH first so the
        /// write has a folder to land in.
        /// </summary>
        private void check_Checked(object sender, RoutedEventArgs e)
        {
            this.logger.Info("check_Checked:true");
            //生成存储网盘信息的文件夹
            try
            {
                if (!Directory.Exists(App.BASE_VIDEO_PATH))
                {
                    Directory.CreateDirectory(App.BASE_VIDEO_PATH);
                }
                // The whole file is replaced with the setting text.
                File.WriteAllText(App.BASE_VIDEO_INFOSETTING_PATH, "true");
            }
            catch (Exception ex)
            {
                this.logger.Error("自动上传CheckBox Checked异常", ex);
            }
        }

        private void check_Unchecked(object sender, RoutedEventArgs e)
        {
            this.logger.Info("check_Checked:false");
            try
            {
                if (!Directory.Exists(App.BASE_VIDEO_PATH))
                {
                    Directory.CreateDirectory(App.BASE_VIDEO_PATH);
                }
                File.WriteAllText(App.BASE_VIDEO_INFOSETTING_PATH, "false");
            }
            catch (Exception ex)
            {
                this.logger.Error("自动上传CheckBox Unchecked异常", ex);
            }
        }
        #endregion

        /// <summary>
        /// Each radio button rebuilds the grid through its own filter when it becomes checked.
        /// </summary>
        private void rb_Checked(object sender, RoutedEventArgs e)
        {
            this.logger.Info("rb_Checked:all");

            ShowAllVideolist();
        }

        private void rb1_Checked(object sender, RoutedEventArgs e)
        {
            this.logger.Info("rb_Checked:wait");

            ShowWaitVideolist();
        }
        /// <summary>
        /// Sets the flag so that Window_Closing lets the close go through.
        /// </summary>
        public void RealClose()
        {
            this.logger.Info("RealClose:true");
            this.isRealClose = true;
            this.Close();
        }

        /// <summary>
        /// Minimizing is turned into the same off-screen hide that closing uses.
        /// </summary>
        private void Window_StateChanged(object sender, EventArgs e)
        {
            if (this.WindowState == WindowState.Minimized)
            {
                // The state goes back to Normal first, so a later ShowWindow brings back a
                // normal-size window.
                this.WindowState = WindowState.Normal;
                this.HiddenWindow();
                if (OnShowMenuVideoStatusChange != null)
                {
                    var args = new OnShowMenuVideoStatusChangeEventArgs
                    {
                        ShowMenuVideo = false
                    };
                    OnShowMenuVideoStatusChange(args);
                }

            }
        }
    }
}
