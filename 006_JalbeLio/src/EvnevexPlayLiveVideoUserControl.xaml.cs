    /*
     * Wraps a native video player in a WPF control and shows its decoded frames in an Image.
     * OpenRtmpFile or OpenRtmpAssisFile closes any current player handle, creates a new one, sets
     * the volume and opens the stream. Status messages from the player arrive in BztprintfMessage
     * and are handled on the UI thread. When id 30 arrives, PlayEx sizes a WriteableBitmap,
     * registers the frame callback and starts playback. Frames then come to BzttWPFCallBack, which
     * copies them and writes them into the bitmap on the dispatcher. The isClosing flag is shared
     * by open, stop and both callbacks, so data from a player being torn down is dropped.
     */
    using System;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;
    using log4net;

    namespace JalbeLio
    {
        /// <summary>
        /// EvnevexPlayLiveVideoUserControl.xaml 的交互逻辑
        /// </summary>
        public partial class EvnevexPlayLiveVideoUserControl : UserControl
        {
            /// <summary>
            /// The logger name is a fixed string, so log lines from every instance of this control
            /// share one category.
            /// </summary>
            private ILog logger = LogManager.GetLogger("EvnevexPlayLiveVideoUserControl");

            /// <summary>
            /// Handle of the native player passed to every EvnevexPlayerApi call; zero means no
            /// player was created, and each open replaces it with a new handle.
            /// </summary>
            public IntPtr videoHandle = new IntPtr(0);//用于播放视频
            public IntPtr WindowHane = new IntPtr(0);//用于播放视频
            /// <summary>
            /// Held in a field for the control's lifetime so the delegate handed to native code in
            /// CreatePlayer stays referenced while the player can still call it.
            /// </summary>
            public TPrintfMessage printfMessage;

            /// <summary>
            /// Same as printfMessage: one delegate instance, created in the constructor, is reused
            /// for every player that PlayEx registers it with.
            /// </summary>
            public TWPFCallBack tWPFCallBack;//回调显示数据
            /// <summary>
            /// Width and height start at 300 and are overwritten by VideoWHEx; they set the bitmap
            /// size, the WritePixels rectangle and the size sent to ShowVideoBackCallProcEx.
            /// </summary>
            private int cw = 300;//视频宽
            private int ch = 300;//视频高

            /// <summary>
            /// Recreated by VideoWHEx and StopEx and written by the frame callback; it stays null
            /// until one of those runs.
            /// </summary>
            private WriteableBitmap writeableBitmap;//显示的位图
            /// <summary>
            /// True while a player is being replaced or after StopEx; only a completed open sets it
            /// back to false.
            /// </summary>
            private bool isClosing = false;//是否正在关闭，true关闭；false没有关闭
            public string camFilePath = "";//视频地址
            /// <summary>
            /// Last opened path, stored by both open methods so ReOpenRtmpAssisFile can reopen it
            /// without arguments.
            /// </summary>
            public string currAssiScreenPath = "";//辅助视频地址
            public EvnevexPlayLiveVideoUserControl()
            {
                try
                {
                    InitializeComponent();//窗口初始化
                    // Both delegates are built before any player exists; construction errors are
                    // logged and not rethrown, so the control can exist with null delegates.
                    printfMessage = new TPrintfMessage(BztprintfMessage);//接收播放器消息
                    tWPFCallBack = new TWPFCallBack(BzttWPFCallBack);//设置回调函数                                                              
                }
                catch (Exception ex)
                {
                    logger.Error("EvnevexCamViewUserControl" + ex.Message, ex);
                }
            }
            //创建播放器
            [HandleProcessCorruptedStateExceptions]
            [SecurityCritical]
            private void CreatePlayer()
            {
                // Replaces videoHandle with a fresh player and rethrows any failure, so the
                // calling open method skips OpenLiveFileEx/OpenAssiFileEx and goes straight to its
                // catch.
                try
                {
                    logger.Info($"创建视频播放器BztPlayerApi.CreateEvnevexPlayerEx");
                    ///创建视频播放器
                    videoHandle = EvnevexPlayerApi.CreateEvnevexPlayerEx(printfMessage);
                    logger.Info($"创建摄像头播放器this.videoHandle:" + videoHandle.ToString());
                }
                catch (Exception ex)
                {
                    logger.Error("InitEvnevexPlay:" + ex.Message);
                    throw;
                }
            }
            /// <summary>
            /// Only detaches the bitmap from the Image; the writeableBitmap field is kept, so later
            /// frames go into a bitmap that is not shown until VideoWHEx or StopEx assigns a new
            /// Source.
            /// </summary>
            public void ClearImgCa()
            {
                EvnevexVideoImg.Source = null;
            }
            //打开摄像头视频
            [HandleProcessCorruptedStateExceptions]
            [SecurityCritical]
            public void OpenRtmpFile(string currAssiScreenPath, IntPtr func)
            {
                // The order matters: raise isClosing, close the old player, create a new one, set
                // volume, open the stream, lower isClosing. Rendering does not start here; it
                // waits for the id 30 message.
                try
                {
                    logger.Info($"OpenRtmpFile开始");
                    ///视频路径
                    this.currAssiScreenPath = currAssiScreenPath;
                    // Set before the old player is closed so any frame or id 30 still posted by it
                    // is ignored.
                    isClosing = true;
                    /// 有视频播放的先关掉
                    if (videoHandle != IntPtr.Zero)
                    {
                        logger.Info($"this.videoHandle != IntPtr.Zero:CloseEvnevexPlayerEx开始");
                        EvnevexPlayerApi.CloseEvnevexPlayerEx(videoHandle);
                        // Cleared right away so that, if CreatePlayer throws, no closed handle is
                        // left behind for later calls.
                        videoHandle = IntPtr.Zero;
                        logger.Info($"this.videoHandle != IntPtr.Zero:CloseEvnevexPlayerEx完成");
                    }
                    ///创建视频播放器
                    CreatePlayer();
                    // Per the API's own comment the volume range is 0–255, so 128 is about half
                    // volume; it must come after CreatePlayer because VolumeEx ignores a zero
                    // handle.
                    VolumeEx(128);
                    logger.Info($"EvnevexPlayerApi.OpenLiveFileEx开始");
                    //打开视频文件
                    int OpenRep = EvnevexPlayerApi.OpenLiveFileEx(videoHandle, this.currAssiScreenPath);
                    logger.Info($"EvnevexPlayerApi.OpenLiveFileEx完成");
                    // Reached only if every earlier step succeeded; after an exception isClosing
                    // stays true, so id 30 messages are ignored until a later open completes.
                    isClosing = false;
                    logger.Info($"OpenRtmpFile完成");
                    logger.Info($"打开视频播放文件 this.Screenhandle:{videoHandle.ToString()}this.currScreenPath:{this.currAssiScreenPath}OpenRep:{OpenRep}");
                }
                catch (Exception ex)
                {
                    logger.Error("OpenFile:" + ex.Message, ex);
                }
            }
            //打开摄像头视频(辅助)
            [HandleProcessCorruptedStateExceptions]
            [SecurityCritical]
            public void OpenRtmpAssisFile(string currAssiScreenPath, IntPtr func)
            {
                // Same replace-and-open sequence as OpenRtmpFile, but it opens the path through
                // OpenAssiFileEx and logs less.
                try
                {
                    this.currAssiScreenPath = currAssiScreenPath;
                    isClosing = true;
                    ///   有视频播放的先关掉
                    if (videoHandle != IntPtr.Zero)
                    {
                        EvnevexPlayerApi.CloseEvnevexPlayerEx(videoHandle);
                        videoHandle = IntPtr.Zero;
                    }
                    ///创建视频播放器
                    CreatePlayer();
                    VolumeEx(128);
                    //打开视频文件
                    int OpenRep =  EvnevexPlayerApi.OpenAssiFileEx(videoHandle, this.currAssiScreenPath);
                    isClosing = false;
                    logger.Info($"打开辅助视频播放文件 this.Screenhandle:{videoHandle.ToString()}this.currScreenPath:{this.currAssiScreenPath}OpenRep:{OpenRep}");
                }
                catch (Exception ex)
                {
                    logger.Error($"打开{ex.Message}ex:{ex}");
                }
            }
            /// <summary>
            /// 设置扬声器
            /// </summary>
            [HandleProcessCorruptedStateExceptions]
            [SecurityCritical]
            public int  SetSpeaker(String speakerName)
            {
                // Returns the native result, or 0 if the call threw, so a 0 from here cannot tell
                // a native failure from an exception.
                try
                {
                    int isSetSpeakOK = EvnevexPlayerApi.SetAudioDeviceEx(videoHandle, speakerName);
                    return isSetSpeakOK;
                }
                catch (Exception ex)
                {
                    logger.Error("SetSpeaker:" + ex.Message, ex);
                }
                return 0;
            }
            //断线后重连辅助
            [HandleProcessCorruptedStateExceptions]
            [SecurityCritical]
            public void ReOpenRtmpAssisFile()
            {
                // Reuses the current handle and stored path without closing, recreating or
                // touching isClosing, so it assumes a player from an earlier open still exists.
                try
                {
                    int OpenRep = EvnevexPlayerApi.OpenAssiFileEx(videoHandle, currAssiScreenPath);
                    logger.Info($"打开辅助视频播放文件 this.Screenhandle:{videoHandle.ToString()}this.currScreenPath:{currAssiScreenPath}OpenRep:{OpenRep}");
                }
                catch (Exception ex)
                {
                    logger.Error($"打开{ex.Message}ex:{ex}");
                }
            }
       
            //设置视频播放器窗口位置
            [HandleProcessCorruptedStateExceptions]
            [SecurityCritical]
            private void VideoWHEx()
            {
                // The native call packs both sizes into one UInt32: width in the high 16 bits,
                // height in the low 16. For example, 0x07800438 gives cw = 1920 and ch = 1080.
                try
                {
                    logger.Info($"VideoWHEx开始");
                    UInt32 WH = EvnevexPlayerApi.GetVideoWHEx(videoHandle);
                    ch = (int)WH & 0X0000FFFF;//低16位为高
                    cw = (int)(WH >> 16);     //高位为宽
                    logger.Info($"ch:{ch} cw:{cw}");
                    int while_times = 0;
                    ///多循环的视频不防止ch cw获取的为0
                    while (ch == 0 || cw == 0)
                    {
                        while_times++;
                        WH = EvnevexPlayerApi.GetVideoWHEx(videoHandle);
                        ch = (int)WH & 0X0000FFFF;//低16位为高
                        cw = (int)(WH >> 16);     //高位为宽
                        if (while_times >= 4 || ch > 0)
                        {
                            logger.Info($"VideoWHEx 循环多次  ch:{ch}cw:{cw}");
                            break;
                        }
                        Thread.Sleep(500);
                    }
                    // If a size is still zero, the bitmap falls back to the control's current
                    // layout size, but cw and ch keep the values read and are what ProcEx and the
                    // frame callback use.
                    if ((ch == 0 || cw == 0))
                    {
                        logger.Info(string.Format("VideoWHEx 最终： ch={0}, cw={1}", ch, cw));
                        ///离屏渲染输出使用，图像大小，使用视频的界面UC大小，
                        writeableBitmap = new WriteableBitmap((int)this.ActualWidth, (int)this.ActualHeight, 96, 96, PixelFormats.Bgr32, null);
                        EvnevexVideoImg.Source = writeableBitmap;
                    }
                    else
                    {
                        logger.Info("writeableBitmap = new WriteableBitmap开始");
                        // Bgr32 means 4 bytes per pixel, so a 1920×1080 frame needs a stride of
                        // 7680 bytes.
                        writeableBitmap = new WriteableBitmap(cw, ch, 96, 96, PixelFormats.Bgr32, null);
                        EvnevexVideoImg.Source = writeableBitmap;
                        logger.Info("writeableBitmap = new WriteableBitmap完成");
                    }
                    logger.Info("VideoWHEx完成");
                }
                catch (Exception ex)
                {
                    logger.Error("VideoWHEx:" + ex.Message);
                }
            }
            //渲染视频位图
            [HandleProcessCorruptedStateExceptions]
            [SecurityCritical]
            private void ProcEx()
            {
                // Registers the frame callback with the current cw and ch; it runs after VideoWHEx
                // so the sizes and the bitmap are ready before the first frame arrives.
                try
                {
                    logger.Info($"ProcEx,EvnevexPlayerApi.ShowVideoBackCallProcEx开始");
                    EvnevexPlayerApi.ShowVideoBackCallProcEx(videoHandle, tWPFCallBack, cw, ch);
                    logger.Info($"ProcEx,EvnevexPlayerApi.ShowVideoBackCallProcEx完成");
                }
                catch (Exception ex)
                {
                    logger.Error("设置离屏渲染视频播放ProcEx:" + ex.Message);
                }
            }
            //播放视频
            [HandleProcessCorruptedStateExceptions]
            [SecurityCritical]
            public void PlayEx(string type = "play")
            {
                // Called from the id 30 handler, so it runs on the UI thread and can block there
                // during VideoWHEx's retries. Each call rebuilds the bitmap and re-registers the
                // callback; the type argument is only logged.
                try
                {
                    //　设置播放器窗口位置
                    VideoWHEx();
                    //渲染视频位图
                    ProcEx();
                    //设置播放速度1为正常速度 2为倍数速度
                    EvnevexPlayerApi.SetPlaySpeedEx(videoHandle, 1);
                    // 设置播放视频中的音频
                    EvnevexPlayerApi.SetMusicFn(EvnevexPlayerApi.GetRealMusiNumFn());
                    logger.Info($"PlayEx->SetMusicFn");

                    //播放视频
                    logger.Info($"LiveVideoPlayer EvnevexPlayerApi.PlayEx开始");
                    // Started only after the bitmap, callback, speed and mixer are set up.
                    EvnevexPlayerApi.PlayEx(videoHandle);
                    logger.Info($"LiveVideoPlayer EvnevexPlayerApi.PlayEx完成");

                    logger.Info($"LiveVideoPlayer 播放PlayEx,this.videoHandle:" + videoHandle.ToString() + "类型type"+type);
                }
                catch (Exception ex)
                {
                    logger.Error("播放PlayEx:" + ex.Message, ex);
                }
            }
            //停止视频
            [HandleProcessCorruptedStateExceptions]
            [SecurityCritical]
            public void StopEx()
            {
                try
                {
                    // Left true after stopping, so later frames and id 30 messages are dropped
                    // until the next open.
                    isClosing = true;
                    ///停止视频播放
                    if (videoHandle != IntPtr.Zero)
                    {
                        EvnevexPlayerApi.StopEx(videoHandle);
                    }
                    ///窗口恢复黑色
                    this.Dispatcher.BeginInvoke(new Action(() => {

                        //视频大小要大于0,小于0使用界面大小改变
                        if (cw > 0 && ch > 0)
                        {
                            writeableBitmap = new WriteableBitmap(cw, ch, 96, 96, PixelFormats.Bgr32, null);
                            EvnevexVideoImg.Source = writeableBitmap;
                            return;
                        }

                        writeableBitmap = new WriteableBitmap((int)this.ActualWidth, (int)this.ActualHeight, 96, 96, PixelFormats.Bgr32, null);
                        EvnevexVideoImg.Source = writeableBitmap;
                    }), null);
                }
                catch (Exception ex)
                {
                    logger.Error("停止:" + ex.Message, ex);
                }
            }
            //停止
            [HandleProcessCorruptedStateExceptions]
            [SecurityCritical]
            public void StopEx_Click(object sender, RoutedEventArgs e)
            {
                try
                {
                    // Unlike StopEx, it neither sets isClosing nor blanks the bitmap, and it
                    // passes the handle even when it is zero.
                    EvnevexPlayerApi.StopEx(videoHandle);
                }
                catch (Exception ex)
                {
                    logger.Error("停止:" + ex.Message, ex);
                }
            }
            //设置音量
            [HandleProcessCorruptedStateExceptions]
            [SecurityCritical]
            public void VolumeEx(int vol)
            {
                try
                {
                    // Skipped when no player exists, so setting the volume before an open has no
                    // effect.
                    if (videoHandle != IntPtr.Zero)
                    {
                        EvnevexPlayerApi.SetPlayVolumeEx(videoHandle, vol);
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(" 设置音量大小:" + ex.Message, ex);
                }
            }
            //摄像头的当前状态
            [HandleProcessCorruptedStateExceptions]
            [SecurityCritical]
            public int StateEx(object sender, RoutedEventArgs e)
            {
                try
                {
                    // Returns -1 only when the call throws; other values come straight from the
                    // native player.
                    return EvnevexPlayerApi.GetEvnevexPlayerStateEx(videoHandle);
                }
                catch (Exception ex)
                {
                    logger.Error(" 获取视频播放器当前状态:" + ex.Message, ex);
                    return -1;
                }
            }
            //设置视频播放倍速
            [HandleProcessCorruptedStateExceptions]
            [SecurityCritical]
            public void SpeedEx(int speed = 1)
            {
                try
                {
                    // PlayEx resets the speed to 1 whenever it runs, so a speed set here is
                    // overwritten at the next id 30 message.
                    EvnevexPlayerApi.SetPlaySpeedEx(videoHandle, speed);
                }
                catch (Exception ex)
                {
                    logger.Error(" 设置视频播放倍速:" + ex.Message, ex);
                }
            }
            //获取视频播放时间长度
            [HandleProcessCorruptedStateExceptions]
            [SecurityCritical]
            public TimeSpan TimeEx(object sender, RoutedEventArgs e)
            {
                // Stays zero if the native call throws.
                TimeSpan alltime = new TimeSpan(0);
                try
                {
                    //播放时长毫秒数
                    int millisec = EvnevexPlayerApi.GetAVFileTotalTimeEx(videoHandle);
                    // The native value is in milliseconds; for example, 90500 becomes 1 minute
                    // 30.5 seconds, and a negative value gives a negative TimeSpan.
                    alltime = new TimeSpan(0, 0, 0, 0, millisec);
                    return alltime;
                }
                catch (Exception ex)
                {
                    logger.Error(" 获取视频播放中时间长度:" + ex.Message, ex);
                    return alltime;
                }
            }
            //静音
            [HandleProcessCorruptedStateExceptions]
            [SecurityCritical]
            public void MuteEx(int tag)
            {
                try
                {
                    // Per the API comment, 1 mutes and 0 unmutes; the value is passed through
                    // unchecked.
                    EvnevexPlayerApi.SetPlayMuteEx(videoHandle, tag);
                }
                catch (Exception ex)
                {
                    logger.Error("是否静音1 静音0不静音:" + ex.Message, ex);
                }
            }
            //定位
            [HandleProcessCorruptedStateExceptions]
            [SecurityCritical]
            public void SeekEx(int miliTime)
            {
                try
                {
                    // Position is in milliseconds and is passed unchanged to the native player.
                    EvnevexPlayerApi.SeekEx(videoHandle, miliTime);
                }
                catch (Exception ex)
                {
                    logger.Error(" 定位 视频播放时间点毫秒:" + ex.Message, ex);
                }
            }

            /// <summary>
            /// Called by the native player on its own thread; all handling is posted to the
            /// dispatcher so PlayEx and event handlers run on the UI thread. Ids ≤ 0 are errors,
            /// except -3, which is not logged. Ids 1, 30, 31, 34 and 35 are handled; other positive
            /// ids are ignored.
            /// </summary>
            private void BztprintfMessage(int id, String message)
            {
                Action action = () =>
                {
                    //大于0视频播放器正常的状态，小于0则异常
                    if (id <= 0)
                    {
                        //等于-3为视频文件不存在，不记录
                        if (id != -3)
                        {
                            logger.Error($"Video Player(Name={this.Name}) Error id={id}, message={message}");
                        }
                    }
                    else
                    {
                        ///正在播放为1，将会区重复状态信息，关掉可以注释
                        if (id == 1)
                        {
                            logger.Info($"LiveVideoPlayer({this.Name}): id=1, {message}");
                        }
                        //有视频数据回来了，扣过几次id有重复，id=30也是正常状态，30过来视频回调当前id=1
                        else if (id == 30)
                        {

                            try
                            {
                                // Checked on the UI thread when the posted action runs, so an id
                                // 30 from a player being replaced or stopped does not restart
                                // rendering.
                                if (isClosing)
                                {
                                    logger.Info($"LiveVideoPlayer id=30: isClosing=true");
                                    return;
                                }
                                PlayEx("id30");
                                // Listeners first get "open" and then the stream-break event with
                                // its default false.
                                playStatus?.Invoke("open");
                                IsStreamBreak?.Invoke();
                            }
                            catch (Exception ex)
                            {
                                logger.Error("LiveVideoPlayer id=30:" + ex.Message, ex);
                            }
                        }
                        //记录是否有播放
                        else if (id == 31)
                        {
                            // Ids 31 and 30 both raise the stream-break event with false; only id
                            // 35 raises it with true.
                            playStatus?.Invoke("play");
                            IsStreamBreak?.Invoke();
                        }
                        //播放暂停状态
                        else if (id == 34)
                        {
                            logger.Info($"PlayLiveVideoPlayerid=34");
                            playStatus?.Invoke("pause");
                        }
                        //播放结束
                        else if (id == 35)
                        {
                            logger.Info($"LiveVideoPlayer id=35");
                            //通知主界面关闭播放窗口
                            playStatus?.Invoke("end");
                            // End of stream is the only case that reports a break with true.
                            IsStreamBreak?.Invoke(true);
                        }
                    }
                };
                this.Dispatcher.BeginInvoke(action);
            }
            /// <summary>
            /// The default false lets handlers distinguish normal data (false) from end of stream
            /// (true).
            /// </summary>
            public delegate void StreamBreak(bool isBreak = false);

            public event StreamBreak IsStreamBreak;

            public delegate void PlayStatus(string playStatus);

            public event PlayStatus playStatus;

            //渲染视频位图,2
            [HandleProcessCorruptedStateExceptions]
            [SecurityCritical]
            private int BzttWPFCallBack(IntPtr pic, int bufferSize, int stride)
            {
                // Runs on the native caller's thread. It returns 0 while closing and stride
                // otherwise, including after an exception.
                try
                {
                    if (isClosing) return 0;
                    // The pixels are copied into a managed array right away so the later UI-thread
                    // write does not read native memory after this callback has returned.
                    byte[] frame = new byte[bufferSize];
                    Marshal.Copy(pic, frame, 0, bufferSize);
                    Action action = () =>
                    {
                        try
                        {
                            // Checked again because isClosing may have changed between posting and
                            // running.
                            if (isClosing) return;
                            // The rectangle uses cw and ch, not the bitmap's size, so the array
                            // must hold at least stride × ch bytes; for 1920×1080 Bgr32 that is
                            // 7680 × 1080 = 8,294,400 bytes.
                            Int32Rect pRect = new Int32Rect(0, 0, cw, ch);
                            writeableBitmap.WritePixels(pRect, frame, stride, 0);
                        }
                        catch (Exception ex)
                        {
                            logger.Error("Cam：BzttWPFCallBack：" + ex.Message, ex);
                        }
                    };
                    this.Dispatcher.BeginInvoke(action);
                    return stride;
                }
                catch (Exception ex)
                {
                    logger.Error("Cam：BzttWPFCallBack：" + ex.Message, ex);
                    return stride;
                }
            }
            //渲染视频位图
            [HandleProcessCorruptedStateExceptions]
            [SecurityCritical]
            private void WritePixelsOnCallback(Int32Rect int32Rect, IntPtr pic, int bufferSize, int stride)
            {
                // Writes straight from the native pointer with no managed copy; like any
                // WriteableBitmap access, it must run on the bitmap's dispatcher thread, and
                // failures are logged rather than rethrown.
                try
                {
                    //writeableBitmap  应该是显示的空间
                    writeableBitmap.WritePixels(int32Rect, pic, bufferSize, stride);
                }
                catch (Exception ex)
                {
                    logger.Error("BzttWPFCallBack WritePixels Error:" + ex.Message, ex);
                }
            }

        }
    }
