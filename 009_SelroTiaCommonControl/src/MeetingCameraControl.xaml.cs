/*
 * Shows a live camera preview for a meeting view and can save a periodic JPEG snapshot of it.
 * InitParams must be called first to hand in the device settings and the capture API. OpenCamera
 * then picks a capture size, rebuilds the display bitmaps, registers CameraOsrRende as the frame
 * callback and starts the camera on a worker task. Each frame is copied out of native memory on
 * the callback thread and painted on the UI thread, and when HasSnapshot is on, a second bitmap
 * gets the same pixels at most once per SnapshotInterval and is saved to disk. The shared
 * isClosing flag makes the callback drop frames while the camera is being stopped or reconfigured,
 * and StartPushCamera and StopPushCamera handle streaming and the microphone separately.
 */
using jaltatro.Common;
using jaltatro.Entity;
using jaltatro.Entity.Com;
using jaltatro.Entity.CommonParams;
using jaltatro.Help;
using jaltatro.ThemeDictionary;
using SelroTia.Delegate;
using log4net;
using System;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SelroTia.CommonControl
{
    public partial class MeetingCameraControl : UserControl
    {
        /// <summary>
        /// 是否初始化了摄像头参数
        /// </summary>
        public static bool HasCameraInfoSetted = false;
        ILog logger = log4net.LogManager.GetLogger("MeetingCameraControl");
        public static readonly DependencyProperty IsCameraClosedProperty =
            DependencyProperty.Register("IsCameraClosed", typeof(bool), typeof(MeetingCameraControl), new PropertyMetadata(false));
        public static readonly DependencyProperty IsShowCameraButtonProperty =
            DependencyProperty.Register("IsShowCameraButton", typeof(bool), typeof(MeetingCameraControl), new PropertyMetadata(false));
        /// <summary>
        /// Defaults to true and is cleared only by Init when the capture API lists no camera.
        /// </summary>
        public static readonly DependencyProperty HasCameraProperty =
            DependencyProperty.Register("HasCamera", typeof(bool), typeof(MeetingCameraControl), new PropertyMetadata(true));
        /// <summary>
        /// 拉流相关资源
        /// </summary>
        EvnevexCaptureApi captureApi;
        /// <summary>
        /// Device settings shared with the caller: set by InitParams, then read and rewritten by
        /// the open, close and push methods, so the caller sees the cw, ch and cf chosen here and
        /// the open, push and microphone flags.
        /// </summary>
        CurrentDevices currentDevice;
        /// <summary>
        /// Bitmap shown in imgCameraView. It is replaced whenever a capture size is chosen, so it
        /// must not be cached across opens.
        /// </summary>
        WriteableBitmap writeableBitmap;
        /// <summary>
        /// Created once in Init and kept in this field so the same delegate instance is passed to
        /// SetCameraRender on every open.
        /// </summary>
        TCameraOsrRender cameraOsrRender;
        /// <summary>
        /// currRenderHeight is passed to FindCameraRatio as the target height, so the height chosen
        /// by one open becomes the target for the next one; the first open targets 480.
        /// </summary>
        int currRenderWidth = 640;
        int currRenderHeight = 480;

        /// <summary>
        /// Receives a frame only when a snapshot is due, and SaveSnapshot encodes from it instead
        /// of from the live display bitmap.
        /// </summary>
        private WriteableBitmap writeableBitmap4Snapshot;

        /// <summary>
        /// Returns whatever bitmap is current; holders should switch to the new one when
        /// OnCameraSourceBitmapChanged fires, because ReadyToOpenCamera replaces it.
        /// </summary>
        public WriteableBitmap CameraSourceBitmap { get { return writeableBitmap; } }
        public delegate void OnCameraSourceBitmapChangedHandler(WriteableBitmap newBitmap);
        public event OnCameraSourceBitmapChangedHandler OnCameraSourceBitmapChanged;
        /// <summary>
        /// Receives the saved snapshot path, or null when CloseCamera runs, which signals that
        /// there is no image.
        /// </summary>
        public event OnCameraSnapshotCreatedHandler OnCameraSnapshotCreated;


        /** 是否正在关闭 */
        private bool isClosing = false;
        /// <summary>
        /// 是否需要快照
        /// </summary>
        public bool HasSnapshot { get; set; }
        /// <summary>
        /// The same path is reused for later snapshots, so each save replaces the previous file; it
        /// changes only when deleting the old file fails, or when a failed save sets it to null and
        /// the next snapshot generates a new path.
        /// </summary>
        private string lastSaveFilePath;
        /// <summary>
        /// 快照间隔（单位：毫秒）
        /// </summary>
        public int SnapshotInterval { get; set; } = 30000; // 30秒
        private DateTime lastSnapshotTime = DateTime.Now; //上次文件截图时间

        /// <summary>
        /// Name passed to the last OpenCamera call that got past its checks; the open button uses
        /// it to reopen the same camera.
        /// </summary>
        string currCamera = null;

        public MeetingCameraControl()
        {
            InitializeComponent();
            Loaded += MeetingCameraControl_Loaded;
        }

        /// <summary>
        /// 是否摄像头已关闭
        /// </summary>
        public bool IsCameraClosed
        {
            get { return (bool)GetValue(IsCameraClosedProperty); }
            set { SetValue(IsCameraClosedProperty, value); }
        }
        /// <summary>
        /// 是否显示摄像头按钮
        /// </summary>
        public bool IsShowCameraButton
        {
            get { return (bool)GetValue(IsShowCameraButtonProperty); }
            set { SetValue(IsShowCameraButtonProperty, value); }
        }

        /// <summary>
        /// 是否有摄像头
        /// </summary>
        public bool HasCamera
        {
            get { return (bool)GetValue(HasCameraProperty); }
            set { SetValue(HasCameraProperty, value); }
        }
        private void MeetingCameraControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
        private void ImgCameraView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        /// <summary>
        /// 初始化
        /// </summary>
        void Init()
        {
            // In both branches the preview starts closed, so nothing is shown until OpenCamera
            // runs; only the tips text and HasCamera depend on whether a camera is listed.
            if (captureApi.CameraListCount > 0)
            {
                IsShowCameraButton = false;
                IsCameraClosed = true;
                lblTips.Text = "已关闭摄像头";
            }
            else
            {
                IsShowCameraButton = false;
                HasCamera = false;
                IsCameraClosed = true;
                lblTips.Text = "未安装摄像头";
            }

            // Both bitmaps use the device's current cw and ch in Bgr32, which takes 4 bytes per
            // pixel; for example, 640×480 gives a stride of 2560 and a buffer of 1,228,800 bytes.
            this.writeableBitmap = new WriteableBitmap(currentDevice.cw, currentDevice.ch, 96, 96, PixelFormats.Bgr32, null);
            this.writeableBitmap4Snapshot = new WriteableBitmap(currentDevice.cw, currentDevice.ch, 96, 96, PixelFormats.Bgr32, null);
            imgCameraView.Source = writeableBitmap;
            currRenderWidth = currentDevice.cw;
            currRenderHeight = currentDevice.ch;

            // Repeated InitParams calls keep the first delegate instead of making a new one.
            if (cameraOsrRender == null)
            {
                // 设置摄像头回调
                cameraOsrRender = new TCameraOsrRender(CameraOsrRende);
            }
        }
        /// <summary>
        /// 摄像头回调
        /// </summary>
        /// <param name="pic">图象信息</param>
        /// <param name="bufferSize">数据大小</param>
        /// <param name="stride">行数据量</param>
        /// <returns>回调数据</returns>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        private int CameraOsrRende(int pic, int bufferSize, int stride)
        {
            // Runs on the capture API's thread. pic is cast from int to an address, and bufferSize
            // bytes are copied into a managed array at once, so the UI work queued below does not
            // depend on the native buffer after this callback returns.
            try
            {
                // isClosing is checked both here and inside the queued work, because a close or
                // reopen can happen between queueing a frame and drawing it.
                if (isClosing)
                {
                    return 0;
                }
                byte[] frame = new byte[bufferSize];
                Marshal.Copy((System.IntPtr)pic, frame, 0, bufferSize);
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    // Pins the managed copy so WritePixels can take a pointer to it; the finally
                    // block frees the handle on every path, including the early return.
                    GCHandle frameHandle = GCHandle.Alloc(frame, GCHandleType.Pinned);
                    try
                    {
                        if (isClosing)
                        {
                            return;
                        }
                        System.IntPtr framePtr = frameHandle.AddrOfPinnedObject();
                        // The rectangle covers the whole current bitmap. If the frame's bufferSize
                        // or stride no longer fits it, for example after a size change,
                        // WritePixelsOnCallback logs the failure, returns false, and the frame is
                        // dropped.
                        Int32Rect int32Rect = new Int32Rect(0, 0, (int)writeableBitmap.Width, (int)writeableBitmap.Height);
                        WritePixelsOnCallback(int32Rect, framePtr, bufferSize, stride);
                        if (HasSnapshot)
                        {
                            var nowTime = DateTime.Now;
                            var k = nowTime - lastSnapshotTime;
                            // With the default interval of 30000, a frame arriving 30001 ms after
                            // the last snapshot triggers a new one, while a frame at 29999 ms does
                            // not.
                            if (k.TotalMilliseconds > SnapshotInterval)
                            {
                                // The snapshot bitmap is written only when a snapshot is due,
                                // right before SaveSnapshot encodes it.
                                WritePixelsOnCallback(int32Rect, framePtr, bufferSize, stride, writeableBitmap4Snapshot);
                                SaveSnapshot();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        logger.Error("CameraOsrRende Error:" + e.Message, e);
                    }
                    finally
                    {
                        frameHandle.Free();
                    }

                }));
                // Returns 0 as soon as the frame is queued, whatever happens when it is drawn; -1
                // is returned only if the copy or the queueing throws.
                return 0;
            }
            catch (Exception e)
            {
                logger.Error("CameraOsrRende Error:" + e.Message);
                return -1;
            }
        }

        /// <summary>
        /// WritePixels安全调用
        /// ***说明：Unity 和 WPF 引用导致的 WritePixels报错ref 错误   本问题的原因是因为 Unity的程序集也引用了WindowsBase的程序集，造成冲突* **
        /// 解决方法是 需要加 堆栈这俩行代码
        /// </summary>
        /// <returns></returns>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        private bool WritePixelsOnCallback(Int32Rect int32Rect, IntPtr pic, int bufferSize, int stride, WriteableBitmap wbmp = null)
        {
            // The two attributes let this catch handle corrupted-state exceptions on .NET
            // Framework, so a fault during the pixel copy is logged and reported as false. A null
            // wbmp means the display bitmap is the target.
            try
            {
                if (wbmp == null)
                {
                    writeableBitmap.WritePixels(int32Rect, pic, bufferSize, stride);
                }
                else
                {
                    wbmp.WritePixels(int32Rect, pic, bufferSize, stride);
                }
                return true;
            }
            catch (Exception ex)
            {
                logger.Error("BzttWPFCallBack WritePixels Error:" + ex.Message, ex);
                return false;
            }
        }


        /// <summary>
        /// 保存快照
        /// </summary>
        private void SaveSnapshot()
        {
            // The path is created lazily on the first snapshot and then kept.
            if (string.IsNullOrEmpty(lastSaveFilePath))
            {
                // 生成快照文件路径
                lastSaveFilePath = GetSaveFilePath();
            }

            if (!string.IsNullOrEmpty(lastSaveFilePath))
            {
                // The result is the same path, a new path if deleting the old file failed, or null
                // on error; storing null makes the next snapshot generate a fresh path.
                lastSaveFilePath = SaveWriteableBitmapToFiile(writeableBitmap4Snapshot, lastSaveFilePath);

                // Listeners are told only about a successful save.
                if (lastSaveFilePath != null)
                {
                    OnCameraSnapshotCreated?.Invoke(lastSaveFilePath);
                }

                // The time is updated even when the save failed, so a failing save is retried only
                // after another full interval.
                lastSnapshotTime = DateTime.Now;
            }
            else
            {
                // lastSnapshotTime is not updated here, so the next frame past the interval tries
                // again.
                logger.Error("SaveSnapshot：生成快照文件路径失败");
            }
        }
        /// <summary>
        /// 保存快照
        /// </summary>
        /// <param name="wtbBmp"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private string SaveWriteableBitmapToFiile(WriteableBitmap wtbBmp, string filePath)
        {
            // A null bitmap returns the path unchanged without writing anything.
            if (wtbBmp == null)
            {
                return filePath;
            }
            try
            {
                // 先删除旧的文件，失败了换下个地址
                try
                {
                    // The old file is removed first; if removal throws, a new timestamped path is
                    // used instead.
                    if (System.IO.File.Exists(filePath))
                    {
                        System.IO.File.Delete(filePath);
                    }
                }
                catch (Exception ex)
                {
                    logger.Error("删除文件失败, file=" + filePath + ", Error=" + ex.Message, ex);
                    filePath = GetSaveFilePath();
                }

                // The bitmap is drawn into a RenderTargetBitmap through a DrawingVisual and then
                // encoded as a JPEG at quality 70.
                var rtb = new RenderTargetBitmap(wtbBmp.PixelWidth, wtbBmp.PixelHeight, wtbBmp.DpiX, wtbBmp.DpiY, PixelFormats.Default);
                var dv = new DrawingVisual();
                using (var dc = dv.RenderOpen())
                {
                    dc.DrawImage(wtbBmp, new Rect(0, 0, wtbBmp.Width, wtbBmp.Height));
                }
                rtb.Render(dv);
                var pngEncoder = new JpegBitmapEncoder()
                {
                    QualityLevel = 70
                };
                pngEncoder.Frames.Add(BitmapFrame.Create(rtb));
                // The file is written only when nothing is at the path; an existing file is left
                // as it is, and its path is still returned.
                if (!System.IO.File.Exists(filePath))
                {
                    using (var fileStream = System.IO.File.OpenWrite(filePath))
                        pngEncoder.Save(fileStream);
                }
                return filePath;
            }
            catch (Exception ex)
            {
                // Any failure in rendering, encoding or writing gives null, which SaveSnapshot
                // treats as "no file".
                logger.Error("SaveWriteableBitmapToFiile Error:" + ex.Message, ex);
                return null;
            }
        }
        /// <summary>
        /// 获取路径快照的保存路径
        /// </summary>
        /// <returns></returns>
        private string GetSaveFilePath()
        {
            // Builds TEMP_DIR/Snapshot/snapshot_<timestamp>.jpg, creating the Snapshot folder when
            // it is missing.
            string pathTempDir = Const.TEMP_DIR;
            string pathSnapshot = pathTempDir + System.IO.Path.DirectorySeparatorChar + "Snapshot";
            if (!System.IO.Directory.Exists(pathSnapshot))
                System.IO.Directory.CreateDirectory(pathSnapshot);
            var pathFile = string.Format("{0}{1}snapshot_{2}.jpg"
                , pathSnapshot
                , System.IO.Path.DirectorySeparatorChar, DateTimeUtils.GetTimestamp(DateTime.Now));
            return pathFile;
        }

        /// <summary>
        /// 初始化摄像头
        /// </summary>
        /// <param name="currentDevice"></param>
        /// <param name="captureApi"></param>
        public void InitParams(CurrentDevices currentDevice, EvnevexCaptureApi captureApi)
        {
            // Must run before every other public method, because they all dereference
            // currentDevice and captureApi. Init also reads the device's cw and ch to size the
            // first bitmaps.
            this.currentDevice = currentDevice;
            this.captureApi = captureApi;
            Init();
        }


        /// <summary>
        /// 美颜调节
        /// </summary>
        /// <param name="isBeauty"></param>
        public void SettingBeauty(bool isBeauty)
        {
            // Denoise is switched both on and off, but captureApi.SettingBeauty is called only
            // when enabling; Beauty records 1 or 0 on the shared device settings.
            if (isBeauty)
            {
                currentDevice.Beauty = 1;
                captureApi.SettingDenoise(true);
                captureApi.SettingBeauty();
            }
            else
            {
                currentDevice.Beauty = 0;
                captureApi.SettingDenoise(false);
            }
        }

        #region 摄像头管理
        /// <summary>
        /// 打开摄像头
        /// </summary>
        /// <param name="camera"></param>
        public bool OpenCamera(string camera)
        {
            try
            {
                // An empty name returns false without touching the running camera.
                if (string.IsNullOrEmpty(camera))
                {
                    return false;
                }
                // 设置回调
                isClosing = true;
                // Detaches the frame callback and stops the camera before reconfiguring; isClosing
                // is already true, so frames still queued on the dispatcher are dropped.
                captureApi.SetCameraRender(null, currentDevice.cw, currentDevice.ch);
                captureApi.StopCamera();
                //获取摄像头默认尺寸
                var r9 = ReadyToOpenCamera(camera);
                // On failure the method returns with the camera stopped, the callback detached and
                // isClosing still true.
                if (!r9)
                {
                    return false;
                }
                if (!r9)
                {
                    return false;
                }
                // isClosing is cleared only after the new bitmaps exist, so no frame is drawn into
                // a bitmap of the old size.
                isClosing = false;

                // 设置回调
                captureApi.SetCameraRender(cameraOsrRender, currentDevice.cw, currentDevice.ch);

                // Moves the last snapshot time back so the first snapshot comes soon after
                // opening: with an interval of 30000 it is set 24000 ms in the past, so the first
                // frame after about 6000 ms passes the interval check.
                lastSnapshotTime = DateTime.Now.AddMilliseconds((-(SnapshotInterval - 6000)));

                // StartCamera runs on a worker task so the caller is not blocked. The method
                // returns true and marks the camera open without waiting for the result; only the
                // task sets CameraIsOpen back to false, when StartCamera returns 0 or less.
                Task.Run(() =>
                {
                    try
                    {
                        var p = new StartCameraParams() { IsUseWatermark = false, Watermark = null, WatermarkCameraPostion = 0, CamHor = currentDevice.CamHor, CamVer = currentDevice.CamVer };
                        logger.Info("StartCamera 开始");
                        currentDevice.CameraIsOpen = true;
                        // 开启摄像头
                        var ret = captureApi.StartCamera(currentDevice.cf, currentDevice.cw, currentDevice.ch, camera, p);
                        if (ret <= 0)
                        {
                            currentDevice.CameraIsOpen = false;
                        }

                        logger.Info("StartCamera 返回值：" + ret);
                    }
                    catch (Exception ex)
                    {
                        logger.Error("StartCameraErr：" + ex.Message, ex);
                    }

                });
                currCamera = camera;
                currentDevice.CameraIsOpen = true;

                // IsCameraClosed is a dependency property, so the change is queued on the
                // control's dispatcher.
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    IsCameraClosed = false;
                }));
                return true;
            }
            catch (Exception e)
            {
                logger.Error("OpenCameraAndPush:" + e.Message);
                return false;
            }
        }

        /// <summary>
        /// 询问本地摄像头相关参数
        /// </summary>
        /// <param name="camera"></param>
        /// <returns></returns>
        bool ReadyToOpenCamera(string camera)
        {
            // The target height is the last render height, and Rate chooses the ratio: 0 means 4:3
            // and anything else means 16:9. If that finds nothing, 720 at 16:9 is tried, and then
            // GetCameraOsrRender, which writes straight into currentDevice.
            FindCameraRatio(currRenderHeight, currentDevice.Rate, out int cw, out int ch, out int cf);
            if (cw <= 0)
            {
                logger.Info("SwitchCameraToMain: 1080P没有获得尺寸");
                FindCameraRatio(720, 1, out cw, out ch, out cf);

                if (cw <= 0)
                {
                    logger.Info("SwitchCameraToMain: 720P没有获得尺寸");
                    // 4:3 和 16:9 都找不到时，使用摄像头的默认尺寸
                    GetCameraOsrRender();
                    cw = currentDevice.cw;
                    ch = currentDevice.ch;
                    cf = currentDevice.cf;
                }
            }

            // 获取符合条件的视频参数
            var hViewCamera = captureApi.GetBestCamera(ref cw, ref ch, ref cf, camera);
            if (hViewCamera == IntPtr.Zero)
            {
                logger.Error(string.Format("ReadyToOpenCamera: 加载视频比例不对, cw={0}, ch={1}, cf={2}", cw, ch, cf));
                return false;
            }
            // cf is capped at 15, so a mode reporting 30 is stored and started as 15.
            if (cf > 15)
            {
                cf = 15;
            }
            this.currentDevice.cw = cw;
            this.currentDevice.ch = ch;
            this.currentDevice.cf = cf;
            logger.Info(string.Format("ReadyToOpenCamera: 获得摄像头参数cw={0}, ch={1}, cf={2}", cw, ch, cf));
            // 只设置一次摄像头参数
            if (!HasCameraInfoSetted)
            {
                HasCameraInfoSetted = true;
                captureApi.SetCameraInfoSafe(currentDevice.cf, currentDevice.cw, currentDevice.ch);
            }

            // New bitmaps of the chosen size replace the old ones, and the event lets holders of
            // the previous bitmap switch over before frames arrive.
            this.writeableBitmap = new WriteableBitmap(currentDevice.cw, currentDevice.ch, 96, 96, PixelFormats.Bgr32, null);
            this.writeableBitmap4Snapshot = new WriteableBitmap(currentDevice.cw, currentDevice.ch, 96, 96, PixelFormats.Bgr32, null);
            OnCameraSourceBitmapChanged?.Invoke(writeableBitmap);

            imgCameraView.Source = writeableBitmap;
            currRenderWidth = currentDevice.cw;
            currRenderHeight = currentDevice.ch;
            isClosing = false;
            return true;
        }
        /// <summary>
        /// 找出比例最接近的一套
        /// </summary>
        /// <param name="targetHeight"></param>
        /// <param name="type"></param>
        private void FindCameraRatio(int targetHeight, int type, out int cw, out int ch, out int cf)
        {
            // The target width follows from the height: 480 with type 0 gives 4*480/3 = 640, and
            // 720 with type 1 gives 16*720/9 = 1280.
            int targetWidth = 0;
            double tWidthRatio = 0;
            double tHeightRatio = 0;
            if (type == 0)
            {
                targetWidth = 4 * targetHeight / 3;
                tWidthRatio = 4;
                tHeightRatio = 3;
            }
            else
            {
                targetWidth = 16 * targetHeight / 9;
                tWidthRatio = 16;
                tHeightRatio = 9;
            }
            logger.Info(string.Format("FindCameraRatio: targetWidth={0}, targetHeight={1}", targetWidth, targetHeight));
            // Modes are sorted by width, then by avgTimePerFrame ascending, so among modes of
            // equal width the one with the highest cf is met first.
            var values = captureApi.GetCameraParams().ToList().OrderBy(c => c.width).ThenBy(c => c.avgTimePerFrame);
            int count = 0;
            int cw_ = -1, ch_ = -1, cf_ = -1;
            foreach (var item in values)
            {
                // Allows ±5 pixels of height: for a 640-wide mode at 4:3, tHeight is 480, so
                // heights from 475 to 485 are accepted.
                double tHeight = (item.width * tHeightRatio / tWidthRatio);
                if (tHeight <= item.height + 5 && tHeight >= item.height - 5) //测试发现摄像头返回的高度度大部分都会大3-5
                {
                    // Each matching mode at least as wide as the target overwrites the result. The
                    // loop stops at the first mode with cf of at least 15, otherwise the last
                    // match is kept; cf is 10000000 divided by avgTimePerFrame, so 333333 gives
                    // 30.
                    if (item.width >= targetWidth)
                    {
                        count++;
                        cw_ = item.width;
                        ch_ = item.height;
                        cf_ = (int)(10000000 / item.avgTimePerFrame);
                        logger.Info(string.Format("FindCameraRatio: type={0}，找出满足条件的第一个cw={1}, ch={2}, cf={3}", type == 0 ? "4:3" : "16:9", cw_, ch_, cf_));
                        if (cf_ >= 15)
                        {
                            break;
                        }
                    }
                }
            }
            // All three are -1 when no mode matched, which the caller detects with cw <= 0.
            cw = cw_;
            ch = ch_;
            cf = cf_;
            logger.Info(string.Format("FindCameraRatio: type={0}，结果：cw={1}, ch={2}, cf={3}", type == 0 ? "4:3" : "16:9", cw, ch, cf));
        }

        private void GetCameraOsrRender()
        {
            try
            {
                // Uses the same matching as FindCameraRatio, but the minimum width is
                // CurrentCameraCap and results go directly into currentDevice. If nothing matches,
                // currentDevice keeps its previous values, and ReadyToOpenCamera then uses them.
                IOrderedEnumerable<TDeviceOption> devicelist = captureApi.GetCameraParams().ToList().OrderBy(c => c.width).ThenBy(c => c.avgTimePerFrame);
                int j = 0;
                logger.Info("初始的时候Const.cw:" + currentDevice.cw + "----Const.ch:" + currentDevice.ch);
                if (currentDevice.Rate == 0)
                {
                    foreach (var item in devicelist)
                    {
                        if (item.width * 3.0 / 4 <= item.height + 5 && item.width * 3.0 / 4 >= item.height - 5)
                        {
                            if (item.width >= currentDevice.CurrentCameraCap)
                            {
                                j++;
                                currentDevice.cw = item.width;
                                currentDevice.ch = item.height;
                                currentDevice.cf = (int)(10000000 / item.avgTimePerFrame);
                                logger.Info("找出4：3的视频，找出满足条件的第一个Const.cw:" + currentDevice.cw + "----Const.ch:" + currentDevice.ch);
                                if (currentDevice.cf >= 15)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    // j counts the 4:3 matches; when there are none, the 16:9 pass runs with the
                    // same rules.
                    if (j == 0)
                    {
                        foreach (var item in devicelist)
                        {
                            if (item.width * 9.0 / 16 <= item.height + 5 && item.width * 9.0 / 16 >= item.height - 5)//测试发现摄像头返回的高度度大部分都会大3-5
                            {
                                if (item.width >= currentDevice.CurrentCameraCap)
                                {
                                    j++;
                                    currentDevice.cw = item.width;
                                    currentDevice.ch = item.height;
                                    currentDevice.cf = (int)(10000000 / item.avgTimePerFrame);
                                    logger.Info("没有找到4:3 的去找出16:9的视频，找出满足条件的第一个Const.cw:" + currentDevice.cw + "----Const.ch:" + currentDevice.ch);
                                    if (currentDevice.cf >= 15)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    foreach (var item in devicelist)
                    {
                        if (item.width * 9.0 / 16 <= item.height + 5 && item.width * 9.0 / 16 >= item.height - 5)//测试发现摄像头返回的高度度大部分都会大3-5
                        {
                            if (item.width >= currentDevice.CurrentCameraCap)
                            {
                                j++;
                                currentDevice.cw = item.width;
                                currentDevice.ch = item.height;
                                currentDevice.cf = (int)(10000000 / item.avgTimePerFrame);
                                logger.Info("找出16:9的视频，找出满足条件的第一个Const.cw:" + currentDevice.cw + "----Const.ch:" + currentDevice.ch);
                                if (currentDevice.cf >= 15)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
                logger.Info("经过匹配之后Const.cw:" + currentDevice.cw + "----Const.ch:" + currentDevice.ch);
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, leaving whatever values were already written to
                // currentDevice.
                logger.Error("找出比例最接近的一套err GetCameraOsrRender:" + e.Message, e);
            }
        }

        /// <summary>
        /// 关闭摄像头
        /// </summary>
        public bool CloseCamera()
        {
            try
            {
                // isClosing is set first so frames already queued stop drawing. lblTips is set
                // directly, so this method must be called on the UI thread.
                isClosing = true;
                lblTips.Text = "已关闭摄像头";
                // IsCameraClosed and the null snapshot notification are queued on the dispatcher,
                // so listeners see them after this method has returned.
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    IsCameraClosed = true;
                    // 生成摄像头关闭快照
                    OnCameraSnapshotCreated?.Invoke(null);
                }), null);
                // Detaching the callback before StopCamera keeps further frames from reaching
                // CameraOsrRende.
                captureApi.SetCameraRender(null, currentDevice.cw, currentDevice.ch);
                captureApi.StopCamera();


                currentDevice.CameraIsOpen = false;
                return true;
            }
            catch (Exception e)
            {
                logger.Error("CloseCamera:" + e.Message);
                return false;
            }

        }
        /// <summary>
        /// 推摄像头流
        /// </summary>
        /// <param name="pushUrl"></param>
        /// <returns></returns>
        public bool StartPushCamera(string pushUrl)
        {
            try
            {
                // Pushing requires the camera to be marked open, and it uses the cw, ch and cf
                // chosen when the camera was opened.
                if (!currentDevice.CameraIsOpen)
                {
                    return false;
                }
                captureApi.EvnevexSetSoundWay(1);
                // 设置噪音阀值
                captureApi.SetMicSpkThresholds(20);
                // 打开麦克风
                InitializationMic();
                // CameraIsPush keeps a repeated call from starting a second push, although the
                // microphone is started again on every call.
                if (!currentDevice.CameraIsPush)
                {
                    captureApi.StartCameraPushStream(currentDevice.cf, currentDevice.cw, currentDevice.ch, pushUrl);
                    currentDevice.CameraIsPush = true;
                }
                return true;
            }
            catch (Exception e)
            {
                logger.Error("StartPushCamera Error:" + e.Message, e);
                return false;
            }
        }
        private void InitializationMic()
        {
            // A null or empty microphone list marks the microphone closed, and the push goes on
            // without audio.
            var microphoneList = captureApi.GetMicrophoneList();
            if (microphoneList == null || microphoneList.Count == 0)
            {
                currentDevice.MicrophoneIsOpen = false;
                return;
            }

            // The configured microphone is used when one is set; otherwise the first listed
            // entry's Key is started and saved back to CurrentMicrophone for later calls.
            if (!string.IsNullOrEmpty(currentDevice.CurrentMicrophone))
            {
                logger.Info("Meeting:启动麦克风");
                captureApi.StartMic(currentDevice.CurrentMicrophone);
                currentDevice.MicrophoneIsOpen = true;
            }
            else
            {
                logger.Info("Meeting:启动默认麦克风");
                var name = microphoneList[0].Key;
                currentDevice.CurrentMicrophone = name;
                captureApi.StartMic(name);
                currentDevice.MicrophoneIsOpen = true;
            }
        }

        public bool StopPushCamera()
        {
            try
            {
                // Stops the microphone and the stream whether or not they were started; if either
                // call throws, the flags after it keep their old values.
                captureApi.StopMic();
                currentDevice.MicrophoneIsOpen = false;
                captureApi.StopCameraPushStream();
                currentDevice.CameraIsPush = false;
                return true;
            }
            catch (Exception e)
            {
                logger.Error("StopPushCamera Error:" + e.Message, e);
                return false;
            }
        }
        #endregion
        private void btnCameraOpen_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Reopens only the camera last passed to OpenCamera; before any such call
                // currCamera is null, and the click does nothing.
                if (!currentDevice.CameraIsOpen)
                {
                    if (!string.IsNullOrEmpty(currCamera))
                    {
                        OpenCamera(currCamera);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("btnCameraOpen_Click Error:" + ex.Message, ex);
            }
        }

        private void btnCameraClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // CloseCamera catches its own errors and returns false, so this catch only covers
                // failures outside it.
                CloseCamera();
            }
            catch (Exception ex)
            {
                logger.Error("btnCameraClose_Click Error:" + ex.Message, ex);
            }
        }



    }
}
