/*
 * Hosts a camera preview control that drives an EvnevexCaptureApi instance. It picks a capture
 * mode, draws captured frames into a WriteableBitmap, can start a push stream to the rtsp address,
 * and lets the user crop and upload a still image. InitParams must run first, because the camera
 * methods dereference the api, currentDevice and cameraParam it stores. Most open and switch paths
 * follow the same order: raise isClosing and detach the renderer, stop the camera, choose a size
 * with GetCameraOsrRender or FindCameraRatio and refine it with GetBestCamera, rebuild the bitmap,
 * reattach CameraOsrRende, start the push stream if none runs, and then run the capture call on a
 * thread-pool task. currentDevice is shared state: its cw/ch/cf sizes and its
 * CameraIsOpen/CameraIsPush flags are read and written by these paths and by the background tasks.
 */
using jaltatro.CommonWindow;
using jaltatro.Common;
using jaltatro.Entity;
using jaltatro.Entity.CommonParams;
using jaltatro.Help;
using jaltatro.Help.Upload;
using log4net;
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace jaltatro.CourseSub
{
    /// <summary>
    /// CameraView.xaml 的交互逻辑
    /// </summary>
    public partial class CameraView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// CamWSize and CamHSize give the 4:3 ratio that GetCameraOsrRender tests against. They are
        /// static, so changing them affects every CameraView.
        /// </summary>
        public static double CamWSize = 4;
        public static double CamHSize = 3;
        /// <summary>
        /// Static, so it is shared by all instances. The first of ReadyToPushCamera,
        /// OpenCameraOnlyShow or ShowMicLinkCamera to run calls SetCameraInfoSafe and clears the
        /// flag, and nothing here sets it back to true.
        /// </summary>
        public static bool CamIsInit = true;

        ILog logger = LogManager.GetLogger("CameraView");
        /// <summary>
        /// Init creates the render delegate once and keeps it in this field, so every
        /// SetCameraRender call passes the same instance and it stays reachable while registered.
        /// </summary>
        TCameraOsrRender cameraOsrRender = null;
        /// <summary>
        /// CameraOsrRende reads this gate both on the calling thread and inside the queued UI
        /// action. It is set true before a renderer is detached or the camera stopped, and set
        /// false once the new bitmap is bound, so frames that arrive during a switch or close are
        /// dropped instead of written.
        /// </summary>
        private bool isClosing = false;
        /// <summary>
        /// These mirror the size of the current WriteableBitmap; every path that rebuilds the
        /// bitmap updates both together.
        /// </summary>
        public int CurrRenderWidth { get; set; } = 640;
        public int CurrRenderHeight { get; set; } = 480;
        /// <summary>
        /// Sent with each image upload to HttpUploadDown.UploadImageFile.
        /// </summary>
        public string JoinCode { get; set; }
        private EvnevexCaptureApi EvnevexCatureApi;
        /// <summary>
        /// Holds mutable state (cw/ch/cf and the open/push flags) that is written both from the
        /// calling thread and from the thread-pool capture tasks.
        /// </summary>
        private CurrentDevices currentDevice;
        /// <summary>
        /// Supplies the watermark settings that are copied into each StartCameraParams built for a
        /// capture call.
        /// </summary>
        private StartCameraParams cameraParam;
        private string camDefUri;

        private DateTime lastRenderTime = DateTime.Now;

        public CameraView()
        {
            InitializeComponent();

        }

        /// <summary>
        /// Stores the server address and credentials that only the image upload path uses.
        /// btnSetImg_Click and btnReset_Click refuse to continue while serverUrl is null or empty.
        /// </summary>
        public void SetAppParams(string serverUrl, string appKey, string partnerId)
        {
            this.serverUrl = serverUrl;
            this.appKey = appKey;
            this.partnerId = partnerId;
        }

        /// <summary>
        /// Does nothing until InitParams has supplied the api. When CameraListCount is above zero
        /// it shows the closed tip with its icon; at zero it shows the not-installed tip without
        /// the icon. It then sizes the bitmap from currentDevice, which must already be non-null.
        /// </summary>
        private void Init()
        {
            if (this.EvnevexCatureApi == null)
            {
                return;
            }
            if (this.EvnevexCatureApi.CameraListCount > 0)
            {
                gdCameraTips.Visibility = Visibility.Visible;
                lblTips.Text = "已关闭摄像头";
                imgTip.Visibility = Visibility.Visible;
            }
            else
            {
                gdCameraTips.Visibility = Visibility.Visible;
                lblTips.Text = "未安装摄像头";
                imgTip.Visibility = Visibility.Collapsed;
            }

            // Bgr32 uses 4 bytes per pixel, so a 640x480 device gives rows of 2560 bytes, and
            // CameraOsrRende later writes frames laid out that way.
            this.writeableBitmap = new WriteableBitmap(this.currentDevice.cw, this.currentDevice.ch,
    96.0, 96.0, System.Windows.Media.PixelFormats.Bgr32, null);
            this.usbCamera.Source = this.writeableBitmap;
            this.CurrRenderWidth = this.currentDevice.cw;
            this.CurrRenderHeight= this.currentDevice.ch;

            // The guard makes repeated InitParams calls reuse one delegate rather than creating a
            // new one.
            if (this.cameraOsrRender == null)
            {
                this.cameraOsrRender = new TCameraOsrRender(this.CameraOsrRende);
            }
        }

        /// <summary>
        /// Must run before any camera method. It stores the collaborators and then calls Init,
        /// which reads the api and currentDevice.
        /// </summary>
        public void InitParams(EvnevexCaptureApi evnevexCatureApi, CurrentDevices currentDevice, StartCameraParams cameraParam, string camDefUri)
        {
            this.EvnevexCatureApi = evnevexCatureApi;
            this.currentDevice = currentDevice;
            this.cameraParam = cameraParam;
            this.camDefUri = camDefUri;
            this.Init();
        }

        /// <summary>
        /// CameraOsrRende writes into this bitmap. It is replaced, not resized, whenever the
        /// capture size changes, and each new instance is rebound to usbCamera.Source.
        /// </summary>
        public WriteableBitmap writeableBitmap { get; set; }

        /// <summary>
        /// Opens the camera and, with isPush true, also starts the push stream. It returns false on
        /// an empty camera id, when CameraIsOpen is set and isSwitchLeftClose is false (after
        /// showing the busy tip), when ReadyToPushCamera fails, or on any exception. A true result
        /// only means the capture task was queued, not that StartCamera succeeded.
        /// </summary>
        public bool OpenCameraAndPush(string rtsp, string camera, bool isPush = true, bool isSwitchLeftClose = false)
        {
            try
            {
                if (string.IsNullOrEmpty(camera))
                {
                    return false;
                }
                // With isSwitchLeftClose true, the busy check is skipped and the tip overlay is
                // left as it is, so a caller can reopen while CameraIsOpen is still set.
                if (!isSwitchLeftClose)
                {
                    if (this.currentDevice.CameraIsOpen)
                    {
                        this.lblTips.Text = "使用中，暂无法更改";
                        this.gdCameraTips.Visibility = Visibility.Visible;
                        return false;
                    }
                    this.gdCameraTips.Visibility = Visibility.Collapsed;
                }
                isClosing = true;
                // Detaching the renderer before resizing means no callback writes into the bitmap
                // that ReadyToPushCamera is about to replace.
                this.EvnevexCatureApi.SetCameraRender(null, this.currentDevice.cw, this.currentDevice.ch);
                var readyToPush = this.ReadyToPushCamera(rtsp, camera, isPush);
                // StopCamera runs after sizing whether or not sizing succeeded. On failure the
                // method returns with isClosing still true and no renderer attached.
                this.EvnevexCatureApi.StopCamera();
                if (!readyToPush)
                {
                    return false;
                }
                isClosing = false;
                // The renderer is reattached with the sizes ReadyToPushCamera chose, which match
                // the bitmap it just built.
                this.EvnevexCatureApi.SetCameraRender(cameraOsrRender, this.currentDevice.cw, this.currentDevice.ch);
                // StartCamera runs on a thread-pool task, and the task clears CameraIsOpen when
                // the call returns. An exception from it is logged and leaves the flag unchanged.
                Action action = () =>
                {
                    try
                    {
                        // A fresh StartCameraParams is built each time. Its watermark fields come
                        // from cameraParam, and CamHor/CamVer are read from currentDevice at the
                        // moment the task runs.
                        StartCameraParams startCameraParams = new StartCameraParams()
                        {
                            IsUseWatermark = cameraParam.IsUseWatermark,
                            Watermark = cameraParam.Watermark,
                            CamHor = this.currentDevice.CamHor,
                            CamVer = this.currentDevice.CamVer,
                            WatermarkCameraPostion = cameraParam.WatermarkCameraPostion,
                        };
                        var res=this.EvnevexCatureApi.StartCamera(this.currentDevice.cf, this.currentDevice.cw, this.currentDevice.ch, camera, startCameraParams);
                        this.currentDevice.CameraIsOpen = false;
                        this.logger.Info("StartCamera 返回值：" + res);
                    }
                    catch (Exception ex)
                    {
                        this.logger.Error("StartCameraErr：" + ex.Message, ex);
                    }
                };
                Task.Run(action);

                this.currentDevice.CameraIsOpen = true;
                return true;
            }
            catch (Exception e)
            {
                this.logger.Error("OpenCameraAndPush:" + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Chooses the capture size and prepares the push stream. LoadSize first resets cw/ch to
        /// 320x240, so if no listed mode matches, that baseline plus the old cf is what
        /// GetBestCamera refines. It returns false when GetBestCamera returns IntPtr.Zero, leaving
        /// currentDevice with the GetCameraOsrRender result.
        /// </summary>
        public bool ReadyToPushCamera(string rtsp, string camera, bool isPush)
        {
            this.LoadSize();
            this.GetCameraOsrRender();

            var _cw = this.currentDevice.cw;
            var _ch = this.currentDevice.ch;
            var _cf = this.currentDevice.cf;

            // GetBestCamera receives the preferred width, height and rate by ref, and a zero
            // pointer means failure. Whatever values it leaves in the locals are then copied into
            // currentDevice and used for the bitmap and the capture call.
            if (this.EvnevexCatureApi.GetBestCamera(ref _cw, ref _ch, ref _cf, camera) == IntPtr.Zero)
            {
                this.logger.Error("加载视频比例不对IntPtr.Zero");
                return false;
            }

            logger.Info("比例最接近的_cw:" + _cw + ",_ch:" + _ch + ",_cf:" + _cf);
            logger.Info("比例最接近的width:" + this.currentDevice.cw + ",height:" + this.currentDevice.ch + ",Const.cf：" + this.currentDevice.cf);
            this.currentDevice.cw = _cw;
            this.currentDevice.ch = _ch;
            this.currentDevice.cf = _cf;
            if (CameraView.CamIsInit)
            {

                CameraView.CamIsInit = false;
                // Runs only while CamIsInit is still true. It passes the same 15, 640 and
                // CameraPushHeight arguments that StartCameraPushStream receives below.
                this.EvnevexCatureApi.SetCameraInfoSafe(15, 640, this.currentDevice.CameraPushHeight);
            }

            #region  编辑模式渲染到外部Image控件
            this.writeableBitmap = new WriteableBitmap(this.currentDevice.cw, this.currentDevice.ch,
    96.0, 96.0, System.Windows.Media.PixelFormats.Bgr32, null);
            this.usbCamera.Source = this.writeableBitmap;
            this.CurrRenderWidth = this.currentDevice.cw;
            this.CurrRenderHeight = this.currentDevice.ch;
            #endregion

            // CameraIsPush prevents a second StartCameraPushStream call. The authorization string,
            // prefixed with "auth_key=", is set first only when Cameraauth is non-null. If a push
            // is already running, it keeps going and the flag stays true.
            if (isPush)
            {
                if (!this.currentDevice.CameraIsPush)
                {
                    if (this.currentDevice.Cameraauth != null)
                    {
                        this.EvnevexCatureApi.SetCamAuthorize("auth_key=" + this.currentDevice.Cameraauth);
                    }
                    this.EvnevexCatureApi.StartCameraPushStream(15, 640, this.currentDevice.CameraPushHeight, rtsp);
                }
                this.currentDevice.CameraIsPush = true;
            }
            logger.Info("EvnevexCatureApi:Const.cf" + this.currentDevice.cf + "cw:" + this.currentDevice.cw + ",height:" + this.currentDevice.ch);
            isClosing = false;
            return true;
        }

        /// <summary>
        /// 切换摄像头
        /// </summary>
        /// <param name="rtsp"></param>
        /// <param name="camera"></param>
        /// <returns></returns>
        public bool SwitchCameraOld(string rtsp, string camera, bool isRight, IntPtr hRightBitmap)
        {
            // Switch path used when CamHighPush is not 1. Unlike ReadyToPushCamera it does not
            // call LoadSize, so if no mode matches, GetCameraOsrRender keeps the previous size.
            // With isRight true it restarts capture with StartCamera; with false it calls
            // EvnevexPushCameraFrame with fixed 15, 640, 480 and hRightBitmap. It returns true
            // once the task is queued.
            try
            {
                isClosing = true;
                logger.Info("SetCameraRender开始");
                this.EvnevexCatureApi.SetCameraRender(null, this.currentDevice.cw, this.currentDevice.ch);
                logger.Info("SetCameraRender结束");
                this.EvnevexCatureApi.StopCamera();
                logger.Info("StopCamera结束");
                this.GetCameraOsrRender();

                #region 加载视频最接近的比例
                logger.Info("获取比例开始");
                var _cw = this.currentDevice.cw;
                var _ch = this.currentDevice.ch;
                var _cf = this.currentDevice.cf;
                if (this.EvnevexCatureApi.GetBestCamera(ref _cw, ref _ch, ref _cf, camera) == IntPtr.Zero)
                {
                    this.logger.Error("加载视频比例不对IntPtr.Zero");
                    return false;
                }
                this.currentDevice.cw = _cw;
                this.currentDevice.ch = _ch;
                this.currentDevice.cf = _cf;
                logger.Info("SwitchCameraToLeft比例最接近的width:" + this.currentDevice.cw + ",height:" + this.currentDevice.ch + ",Const.cf：" + this.currentDevice.cf);
                #endregion

                #region  编辑模式渲染到外部Image控件
                // A failure while creating or binding the bitmap is only logged. The previous
                // bitmap then stays bound while the renderer is given the new sizes.
                try
                {
                    this.writeableBitmap = new WriteableBitmap(this.currentDevice.cw, this.currentDevice.ch,
    96.0, 96.0, System.Windows.Media.PixelFormats.Bgr32, null);
                    this.usbCamera.Source = this.writeableBitmap;
                    this.CurrRenderWidth = this.currentDevice.cw;
                    this.CurrRenderHeight = this.currentDevice.ch;
                }
                catch (Exception e)
                {
                    logger.Error("usbCamera.Source = writeableBitmap err" + e.Message, e);
                }
                #endregion

                #region 渲染

                logger.Info(" this.EvnevexCatureApi.SetCameraRender(cameraOsrRender;开始");
                isClosing = false;
                this.EvnevexCatureApi.SetCameraRender(cameraOsrRender, this.currentDevice.cw, this.currentDevice.ch);
                logger.Info(".EvnevexCatureApi.SetCameraRender结束");
                #endregion

                // The push stream starts only when none is running. Here CameraIsPush is set
                // inside the branch, so the flag changes only when a start call was actually made.
                if (!this.currentDevice.CameraIsPush)
                {
                    if (this.currentDevice.Cameraauth != null)
                    {
                        this.EvnevexCatureApi.SetCamAuthorize("auth_key=" + this.currentDevice.Cameraauth);
                    }
                    this.EvnevexCatureApi.StartCameraPushStream(15, 640, this.currentDevice.CameraPushHeight, rtsp);
                    this.currentDevice.CameraIsPush = true;
                }

                Action action = () =>
                {
                    StartCameraParams startCameraParams = new StartCameraParams()
                    {
                        IsUseWatermark = cameraParam.IsUseWatermark,
                        Watermark = cameraParam.Watermark,
                        CamHor = this.currentDevice.CamHor,
                        CamVer = this.currentDevice.CamVer,
                        WatermarkCameraPostion = cameraParam.WatermarkCameraPostion,
                    };
                    // isRight selects the capture call. Both branches clear CameraIsOpen when
                    // their call returns, and both log exceptions without rethrowing them.
                    if (isRight)
                    {
                        try
                        {
                            logger.Info("从右边切换到左边isRight=true this.EvnevexCatureApi.StartCamera之前");
                            var res = this.EvnevexCatureApi.StartCamera(this.currentDevice.cf, this.currentDevice.cw, this.currentDevice.ch, camera, startCameraParams);
                            logger.Info("从右边切换到左边isRight=true this.EvnevexCatureApi.StartCamera之后：" + res);
                            this.currentDevice.CameraIsOpen = false;
                        }
                        catch (Exception ex)
                        {
                            logger.Error("切换StartCamera Err：" + ex.Message, ex);
                        }

                    }
                    else
                    {
                        try
                        {
                            logger.Info("从右边切换到左边isRight=false this.EvnevexCatureApi.EvnevexPushCameraFrame之前");
                            var res = this.EvnevexCatureApi.EvnevexPushCameraFrame(15, 640, 480, camera, startCameraParams, hRightBitmap);
                            logger.Info("从右边切换到左边isRight=false this.EvnevexCatureApi.EvnevexPushCameraFrame结束：" + res);
                            this.currentDevice.CameraIsOpen = false;
                        }
                        catch (Exception ex)
                        {
                            logger.Error("切换BztPushCameraFrame Error:" + ex.Message, ex);
                        }
                    }

                };
                Task.Run(action);
                this.currentDevice.CameraIsOpen = true;

                return true;
            }
            catch (Exception e)
            {
                logger.Error("SwitchCamera Error:" + e.Message, e);
                return false;
            }
        }

        /// <summary>
        /// Chooses between the two switch implementations. With CamHighPush equal to 1, isRight
        /// goes to SwitchCameraToRight and otherwise to SwitchCameraToMain, and CameraIsOpen is
        /// then set true whatever the result was. Any other CamHighPush value goes to
        /// SwitchCameraOld.
        /// </summary>
        public bool SwitchCamera(string rtsp, string camera, bool isRight, IntPtr hRightBitmap, bool isCaptureCamera = true)
        {
            try
            {
                bool result = false;
                logger.Info("SwitchCamera: CamHighPush=" + currentDevice.CamHighPush);
                if (currentDevice.CamHighPush == 1)
                {
                    if (isRight)
                    {
                        result = SwitchCameraToRight(rtsp, camera);
                    }
                    else
                    {
                        result = SwitchCameraToMain(rtsp, camera, hRightBitmap);
                    }
                    currentDevice.CameraIsOpen = true;
                }
                else
                {
                    result = SwitchCameraOld(rtsp, camera, isRight, hRightBitmap);
                }
                return result;
            }
            catch (Exception ex)
            {
                logger.Error("SwitchCamera Error:" + ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Follows the same steps as the isRight branch of SwitchCameraOld. The difference is that
        /// the task sets CameraIsOpen true just before StartCamera and false after it returns.
        /// </summary>
        private bool SwitchCameraToRight(string rtsp, string camera)
        {
            isClosing = true;
            logger.Info("SetCameraRender(null)开始");
            this.EvnevexCatureApi.SetCameraRender(null, this.currentDevice.cw, this.currentDevice.ch);
            logger.Info("SetCameraRender(null)结束");
            this.EvnevexCatureApi.StopCamera();
            logger.Info("StopCamera结束");
            this.GetCameraOsrRender();

            #region 加载视频最接近的比例
            logger.Info("获取比例开始");
            var _cw = this.currentDevice.cw;
            var _ch = this.currentDevice.ch;
            var _cf = this.currentDevice.cf;
            if (this.EvnevexCatureApi.GetBestCamera(ref _cw, ref _ch, ref _cf, camera) == IntPtr.Zero)
            {
                this.logger.Error("加载视频比例不对IntPtr.Zero");
                return false;
            }
            this.currentDevice.cw = _cw;
            this.currentDevice.ch = _ch;
            this.currentDevice.cf = _cf;
            logger.Info("SwitchCameraToLeft比例最接近的width:" + this.currentDevice.cw + ",height:" + this.currentDevice.ch + ",Const.cf：" + this.currentDevice.cf);
            #endregion

            #region  编辑模式渲染到外部Image控件
            try
            {
                this.writeableBitmap = new WriteableBitmap(this.currentDevice.cw, this.currentDevice.ch,
96.0, 96.0, System.Windows.Media.PixelFormats.Bgr32, null);
                this.usbCamera.Source = this.writeableBitmap;
                this.CurrRenderWidth = this.currentDevice.cw;
                this.CurrRenderHeight = this.currentDevice.ch;
            }
            catch (Exception e)
            {
                logger.Error("usbCamera.Source = writeableBitmap err" + e.Message, e);
            }
            #endregion

            #region 渲染

            logger.Info(" this.EvnevexCatureApi.SetCameraRender(cameraOsrRender;开始");
            isClosing = false;
            this.EvnevexCatureApi.SetCameraRender(cameraOsrRender, this.currentDevice.cw, this.currentDevice.ch);
            logger.Info("EvnevexCatureApi.SetCameraRender结束");
            #endregion

            if (!this.currentDevice.CameraIsPush)
            {
                if (this.currentDevice.Cameraauth != null)
                {
                    this.EvnevexCatureApi.SetCamAuthorize("auth_key=" + this.currentDevice.Cameraauth);
                }
                this.EvnevexCatureApi.StartCameraPushStream(15, 640, this.currentDevice.CameraPushHeight, rtsp);
                this.currentDevice.CameraIsPush = true;
            }

            Action action = () =>
            {
                StartCameraParams startCameraParams = new StartCameraParams()
                {
                    IsUseWatermark = cameraParam.IsUseWatermark,
                    Watermark = cameraParam.Watermark,
                    CamHor = this.currentDevice.CamHor,
                    CamVer = this.currentDevice.CamVer,
                    WatermarkCameraPostion = cameraParam.WatermarkCameraPostion,
                };
                try
                {
                    logger.Info("从右边切换到左边isRight=true this.EvnevexCatureApi.StartCamera之前");
                    currentDevice.CameraIsOpen = true;
                    var res = this.EvnevexCatureApi.StartCamera(this.currentDevice.cf, this.currentDevice.cw, this.currentDevice.ch, camera, startCameraParams);
                    this.currentDevice.CameraIsOpen = false;
                    logger.Info("从右边切换到左边isRight=true this.EvnevexCatureApi.StartCamera之后：" + res);
                }
                catch (Exception ex)
                {
                    logger.Error("切换StartCamera Err：" + ex.Message, ex);
                }
            };
            Task.Run(action);
            return true;
        }

        /// <summary>
        /// Chooses the size before stopping anything. It tries FindCameraRatio for 16:9 at height
        /// 1080, then at 720, and only when both find nothing falls back to GetCameraOsrRender
        /// through currentDevice. A GetBestCamera failure returns false with the running capture
        /// untouched. The chosen sizes stay in locals, so currentDevice.cw/ch/cf change only on the
        /// fallback path, while the bitmap and CurrRender sizes use the locals.
        /// </summary>
        bool SwitchCameraToMain(string rtsp, string camera, IntPtr hRightBitmap)
        {
            int cf, cw, ch;

            // Example: the 1080 search needs width at least 1920 and height within 5 of
            // width*9/16, so a listed 1920x1080 mode matches (1920*9/16 = 1080). A camera that
            // tops out at 1280x720 gets cw = -1 here and then matches on the 720 search, whose
            // width floor is 1280.
            FindCameraRatio(1080, 1, out cw, out ch, out cf);
            // FindCameraRatio reports "no match" as -1, which is why the test is cw <= 0.
            if (cw <= 0)
            {
                logger.Info("SwitchCameraToMain: 1080P没有获得尺寸");
                FindCameraRatio(720, 1, out cw, out ch, out cf);
                if (cw <= 0)
                {
                    logger.Info("SwitchCameraToMain: 720P没有获得尺寸");
                    GetCameraOsrRender();
                    cw = this.currentDevice.cw;
                    ch = this.currentDevice.ch;
                    cf = this.currentDevice.cf;
                }
            }

            if (this.EvnevexCatureApi.GetBestCamera(ref cw, ref ch, ref cf, camera) == IntPtr.Zero)
            {
                this.logger.Error($"SwitchCameraToRight: 加载视频比例不对, cw={cw}, ch={ch}, cf={cf}");
                return false;
            }

            // Here the camera is stopped before the renderer is detached. isClosing is raised
            // first, so CameraOsrRende drops any frames delivered in between.
            isClosing = true;
            this.EvnevexCatureApi.StopCamera();
            logger.Info("SwitchCameraToMain: StopCamera结束");
            logger.Info("SwitchCameraToMain: SetCameraRender(null)开始");
            this.EvnevexCatureApi.SetCameraRender(null, cw, ch);
            logger.Info("SwitchCameraToMain: SetCameraRender(null)结束");

            #region  编辑模式渲染到外部Image控件
            try
            {
                this.writeableBitmap = new WriteableBitmap(cw, ch, 96.0, 96.0, System.Windows.Media.PixelFormats.Bgr32, null);
                this.usbCamera.Source = this.writeableBitmap;
                this.CurrRenderWidth = cw;
                this.CurrRenderHeight = ch;
            }
            catch (Exception e)
            {
                logger.Error("usbCamera.Source = writeableBitmap err" + e.Message, e);
            }
            #endregion
            isClosing = false;
            #region 渲染

            logger.Info("SwitchCameraToRight: SetCameraRender开始");
            this.EvnevexCatureApi.SetCameraRender(cameraOsrRender, cw, ch);
            logger.Info("SwitchCameraToRight: SetCameraRender结束");
            #endregion

            if (!this.currentDevice.CameraIsPush)
            {
                if (this.currentDevice.Cameraauth != null)
                {
                    this.EvnevexCatureApi.SetCamAuthorize("auth_key=" + this.currentDevice.Cameraauth);
                }
                this.EvnevexCatureApi.StartCameraPushStream(15, 640, this.currentDevice.CameraPushHeight, rtsp);
                this.currentDevice.CameraIsPush = true;
            }

            // Pushes camera frames with hRightBitmap at the chosen cf/cw/ch rather than the fixed
            // 640x480 that SwitchCameraOld uses. Unlike the other tasks it never touches
            // CameraIsOpen; SwitchCamera sets that flag instead.
            Action action = () =>
            {
                try
                {
                    StartCameraParams startCameraParams = new StartCameraParams()
                    {
                        IsUseWatermark = cameraParam.IsUseWatermark,
                        Watermark = cameraParam.Watermark,
                        CamHor = this.currentDevice.CamHor,
                        CamVer = this.currentDevice.CamVer,
                        WatermarkCameraPostion = cameraParam.WatermarkCameraPostion,
                    };
                    logger.Info("从右边切换到左边isRight=false this.EvnevexCatureApi.EvnevexPushCameraFrame之前");
                    var res = this.EvnevexCatureApi.EvnevexPushCameraFrame(cf, cw, ch, camera, startCameraParams, hRightBitmap);
                    logger.Info("SwitchCameraToMain EvnevexPushCameraFrame End: res=" + res);
                }
                catch (Exception ex)
                {
                    logger.Error("切换BztPushCameraFrame Error:" + ex.Message, ex);
                }
            };
            Task.Run(action);
            return true;
        }

        /// <summary>
        /// 打开摄像头只做预览模式
        /// </summary>
        /// <param name="camera"></param>
        /// <returns></returns>
        public bool OpenCameraOnlyShow(string camera)
        {
            // Preview only. It uses the same sizing steps as ReadyToPushCamera but calls neither
            // StartCameraPushStream nor StopCamera. If SetCameraInfoSafe is still pending, it
            // receives 480 rather than CameraPushHeight. It returns false on an empty id, the busy
            // flag, a GetBestCamera failure or an exception.
            try
            {
                if (string.IsNullOrEmpty(camera))
                {
                    return false;
                }
                if (this.currentDevice.CameraIsOpen)
                {
                    this.lblTips.Text = "使用中，暂无法更改";
                    this.gdCameraTips.Visibility = Visibility.Visible;
                    return false;
                }
                this.gdCameraTips.Visibility = Visibility.Collapsed;
                isClosing = true;
                this.EvnevexCatureApi.SetCameraRender(null, this.currentDevice.cw, this.currentDevice.ch);
                this.LoadSize();
                this.GetCameraOsrRender();

                var _cw = this.currentDevice.cw;
                var _ch = this.currentDevice.ch;
                var _cf = this.currentDevice.cf;

                if (this.EvnevexCatureApi.GetBestCamera(ref _cw, ref _ch, ref _cf, camera) == IntPtr.Zero)
                {
                    this.logger.Error("加载视频比例不对IntPtr.Zero");
                    return false;
                }

                logger.Info("比例最接近的_cw:" + _cw + ",_ch:" + _ch + ",_cf:" + _cf);
                logger.Info("比例最接近的width:" + this.currentDevice.cw + ",height:" + this.currentDevice.ch + ",Const.cf：" + this.currentDevice.cf);
                this.currentDevice.cw = _cw;
                this.currentDevice.ch = _ch;
                this.currentDevice.cf = _cf;
                if (CameraView.CamIsInit)
                {
                    CameraView.CamIsInit = false;
                    this.EvnevexCatureApi.SetCameraInfoSafe(15, 640, 480);
                }
                #region  编辑模式渲染到外部Image控件
                this.writeableBitmap = new WriteableBitmap(this.currentDevice.cw, this.currentDevice.ch,
        96.0, 96.0, System.Windows.Media.PixelFormats.Bgr32, null);
                this.usbCamera.Source = this.writeableBitmap;
                this.CurrRenderWidth = this.currentDevice.cw;
                this.CurrRenderHeight = this.currentDevice.ch;
                #endregion


                // The renderer is attached before isClosing is lowered, so frames arriving in
                // between are dropped.
                this.EvnevexCatureApi.SetCameraRender(cameraOsrRender, this.currentDevice.cw, this.currentDevice.ch);
                isClosing = false;
                Action action = () =>
                {
                    try
                    {
                        StartCameraParams startCameraParams = new StartCameraParams()
                        {
                            IsUseWatermark = cameraParam.IsUseWatermark,
                            Watermark = cameraParam.Watermark,
                            CamHor = this.currentDevice.CamHor,
                            CamVer = this.currentDevice.CamVer,
                            WatermarkCameraPostion = cameraParam.WatermarkCameraPostion,
                        };
                        // The task sets CameraIsOpen true before StartCamera and false after it
                        // returns; this method also sets the flag true after queueing the task.
                        this.currentDevice.CameraIsOpen = true;
                        var res = this.EvnevexCatureApi.StartCamera(this.currentDevice.cf, this.currentDevice.cw, this.currentDevice.ch, camera, startCameraParams);
                        this.currentDevice.CameraIsOpen = false;
                        this.logger.Info("OpenCameraOnlyShowStartCamera 返回值：" + res);
                    }
                    catch (Exception ex)
                    {
                        this.logger.Error("StartCameraErr：" + ex.Message, ex);
                    }
                };
                Task.Run(action);
                this.currentDevice.CameraIsOpen = true;

                return true;
            }
            catch (Exception e)
            {
                this.logger.Error("OpenCameraOnlyShow:" + e.Message, e);
                return false;
            }
        }

        /// <summary>
        /// Stops capture but leaves any push stream running, unlike CloseCameraAndPush. It shows
        /// the closed tip first and then detaches the renderer before StopCamera, so the render
        /// callback is unregistered before capture stops.
        /// </summary>
        public bool CloseCameraOnlyShow(bool inBeginInvok = false)
        {
            try
            {
                isClosing = true;
                lblTips.Text = "已关闭摄像头";
                imgTip.Visibility = Visibility.Visible;
                gdCameraTips.Visibility = Visibility.Visible;
                this.EvnevexCatureApi.SetCameraRender(null, this.currentDevice.cw, this.currentDevice.ch);
                DateTime now = DateTime.Now;
                this.EvnevexCatureApi.StopCamera();
                this.currentDevice.CameraIsOpen = false;
                return true;
            }
            catch (Exception e)
            {
                this.logger.Error("CloseCameraOnlyShow:" + e.Message);
                return false;
            }
        }

        public void SettingBeauty()
        {
            // Beauty equal to 1 enables denoise and applies the beauty setting; any other value
            // makes only a SettingDenoise(false) call.
            if (this.currentDevice.Beauty == 1)
            {
                this.EvnevexCatureApi.SettingDenoise(true);
                this.EvnevexCatureApi.SettingBeauty();
            }
            else
            {
                this.EvnevexCatureApi.SettingDenoise(false);
            }
        }

        public bool ResumeCamera()
        {
            // Resets currentDevice to 320x240 through LoadSize before resuming. The api's own
            // result is returned, and an exception becomes false.
            try
            {
                this.LoadSize();
                var result = this.EvnevexCatureApi.ResumeCamera();
                return result;
            }
            catch (Exception e)
            {
                this.logger.Error("ResumeCamera:" + e.Message);
                return false;
            }
        }

        void LoadSize()
        {
            // Sets the 320x240 baseline for the size search and leaves cf as it is.
            // GetCameraOsrRender overwrites these values only when a mode matches.
            try
            {
                this.currentDevice.cw = 320;
                this.currentDevice.ch = 240;
            }
            catch (Exception e)
            {
                this.logger.Error("LoadSize:" + e.Message);
            }
        }

        void GetCameraOsrRender()
        {
            // Picks a mode from GetCameraParams, sorted by width ascending and then
            // avgTimePerFrame ascending, so within one width the highest frame rate comes first.
            // With Rate 0 it tries 4:3 and falls back to 16:9; otherwise it tries only 16:9. A
            // mode qualifies when its height is within 5 of the ratio height and its width is at
            // least CurrentCameraCap. The first qualifier at 15 fps or more wins; otherwise the
            // last qualifier stays; with none, currentDevice is unchanged.
            try
            {
                TDeviceOption[] cameraParams = this.EvnevexCatureApi.GetCameraParams();
                IOrderedEnumerable<TDeviceOption> sortDevices = from c in cameraParams.ToList<TDeviceOption>()
                                                                orderby c.width, c.avgTimePerFrame
                                                                select c;
                int counter = 0;
                logger.Info("初始的时候Const.cw:" + this.currentDevice.cw + "----Const.ch:" + this.currentDevice.ch);
                if (this.currentDevice.Rate == 0)
                {
                    foreach (TDeviceOption dev in sortDevices)
                    {
                        // Example of the 4:3 test: 640x480 gives 640*3/4 = 480, inside 475..485,
                        // so it qualifies when 640 is at least CurrentCameraCap. 1280x720 gives
                        // 960 and fails.
                        if (dev.width * CamHSize / CamWSize <= dev.height + 5
                            && dev.width * CamHSize / CamWSize >= dev.height - 5
                            && dev.width >= this.currentDevice.CurrentCameraCap)
                        {
                            counter++;
                            this.currentDevice.cw = dev.width;
                            this.currentDevice.ch = dev.height;
                            // Dividing 10,000,000 by avgTimePerFrame treats that value as
                            // 100-nanosecond units. For example, 333,333 gives 30, and 666,666
                            // gives 15, the lowest rate that ends the search.
                            this.currentDevice.cf = (int)(10000000.0 / dev.avgTimePerFrame);
                            logger.Info("找出4：3的视频，找出满足条件的第一个Const.cw:" + this.currentDevice.cw + "----Const.ch:" + this.currentDevice.ch);
                            if (this.currentDevice.cf >= 15)
                            {
                                break;
                            }
                        }
                    }

                    // counter stays 0 only when no 4:3 mode qualified, and that is what triggers
                    // the 16:9 pass.
                    if (counter == 0)
                    {
                        foreach (TDeviceOption dev in sortDevices)
                        {
                            // Example of the 16:9 test: 1280x720 gives 1280*9/16 = 720 and
                            // matches, while 640x480 gives 360 and fails.
                            if (dev.width * 9 / 16.0 <= dev.height + 5
                                && dev.width * 9 / 16.0 >= dev.height - 5
                                && dev.width >= this.currentDevice.CurrentCameraCap)
                            {
                                counter++;
                                this.currentDevice.cw = dev.width;
                                this.currentDevice.ch = dev.height;
                                this.currentDevice.cf = (int)(10000000.0 / dev.avgTimePerFrame);
                                logger.Info("没有找到4:3 的去找出16:9的视频，找出满足条件的第一个Const.cw:" + this.currentDevice.cw + "----Const.ch:" + this.currentDevice.ch);
                                if (this.currentDevice.cf >= 15)
                                {
                                    break;
                                }
                            }
                        }
                    }


                }
                else
                {
                    foreach (TDeviceOption dev in sortDevices)
                    {
                        if (dev.width * 9 / 16.0 <= dev.height + 5
                            && dev.width * 9 / 16.0 >= dev.height - 5
                            && dev.width >= this.currentDevice.CurrentCameraCap)
                        {
                            counter++;
                            this.currentDevice.cw = dev.width;
                            this.currentDevice.ch = dev.height;
                            this.currentDevice.cf = (int)(10000000.0 / dev.avgTimePerFrame);
                            logger.Info("找出16:9的视频，找出满足条件的第一个Const.cw:" + this.currentDevice.cw + "----Const.ch:" + this.currentDevice.ch);
                            if (this.currentDevice.cf >= 15)
                            {
                                break;
                            }
                        }
                    }
                }
                logger.Info("经过匹配之后Const.cw:" + this.currentDevice.cw + "----Const.ch:" + this.currentDevice.ch);
            }
            catch (Exception e)
            {
                logger.Error("找出比例最接近的一套err GetCameraOsrRender:" + e.Message, e);
            }
        }

        /// <summary>
        /// Returns the matching mode through out parameters without touching currentDevice. type 0
        /// means 4:3 and any other value 16:9. It uses the same sort, the same ±5 height tolerance
        /// and the same 15 fps stop as GetCameraOsrRender, but the width floor comes from
        /// targetHeight instead of CurrentCameraCap. All three outputs are -1 when nothing
        /// qualifies.
        /// </summary>
        private void FindCameraRatio(int targetHeight, int type, out int cw, out int ch, out int cf)
        {
            int targetWidth = 0;
            double wScale = 0;
            double hScale = 0;

            if (type == 0)
            {
                // This is integer division: 4*1080/3 = 1440 and 16*720/9 = 1280, while a height
                // not divisible by the ratio truncates, for example 16*1000/9 = 1777.
                targetWidth = 4 * targetHeight / 3;
                wScale = 4;
                hScale = 3;
            }
            else
            {
                targetWidth = 16 * targetHeight / 9;
                wScale = 16;
                hScale = 9;
            }

            logger.Info($"FindCameraRatio: targetWidth={targetWidth}, targetHeight={targetHeight}");

            TDeviceOption[] cameraParams = this.EvnevexCatureApi.GetCameraParams();
            IOrderedEnumerable<TDeviceOption> sortDevices = from c in cameraParams.ToList<TDeviceOption>()
                                                            orderby c.width, c.avgTimePerFrame
                                                            select c;
            int counter = 0;
            int matchWidth = -1;
            int matchHeight = -1;
            int matchFrame = -1;

            foreach (var dev in sortDevices)
            {
                if (dev.width * hScale / wScale <= dev.height + 5
                    && dev.width * hScale / wScale >= dev.height - 5
                    && dev.width >= targetWidth)
                {
                    counter++;
                    matchWidth = dev.width;
                    matchHeight = dev.height;
                    matchFrame = (int)(10000000.0 / dev.avgTimePerFrame);
                    logger.Info($"FindCameraRatio: type={(type == 0 ? "4:3" : "16:9")}，找出满足条件的第一个cw={matchWidth}, ch={matchHeight}, cf={matchFrame}");
                    if (matchFrame >= 15)
                    {
                        break;
                    }
                }
            }
            cw = matchWidth;
            ch = matchHeight;
            cf = matchFrame;
            logger.Info($"FindCameraRatio: type={(type == 0 ? "4:3" : "16:9")}，结果：cw={cw}, ch={ch}, cf={cf}");
        }

        /// <summary>
        /// Stops capture. With isPush true it also stops the push stream and clears CameraIsPush,
        /// so the next open or switch starts a new stream; with isPush false the stream and its
        /// flag are left alone.
        /// </summary>
        public bool CloseCameraAndPush(bool isPush = true, bool inBeginInvok = false)
        {
            try
            {
                isClosing = true;
                lblTips.Text = "已关闭摄像头";
                imgTip.Visibility = Visibility.Visible;
                gdCameraTips.Visibility = Visibility.Visible;
                this.EvnevexCatureApi.SetCameraRender(null, this.currentDevice.cw, this.currentDevice.ch);
                this.EvnevexCatureApi.StopCamera();
                this.currentDevice.CameraIsOpen = false;

                this.currentDevice.CameraIsOpen = false;
                if (isPush)
                {
                    this.EvnevexCatureApi.StopCameraPushStream();
                    this.currentDevice.CameraIsPush = false;
                }
                return true;
            }
            catch (Exception e)
            {
                this.logger.Error("CloseCameraAndPush:" + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Only toggles the tip overlay and does not touch the camera: true hides it, and false
        /// shows the closed message with its icon.
        /// </summary>
        public void CloseCamWhenPushStaticBmp(bool isOpen)
        {
            if (isOpen)
            {
                gdCameraTips.Visibility = Visibility.Collapsed;
            }
            else
            {
                lblTips.Text = "已关闭摄像头";
                imgTip.Visibility = Visibility.Visible;
                gdCameraTips.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// ShowMicLinkCamera calls this from its background task, so it marshals to the UI thread
        /// with a synchronous Dispatcher.Invoke. Exceptions from the update are logged.
        /// </summary>
        public void ShowStaticImg()
        {
            try
            {
                this.Dispatcher.Invoke(() =>
                {
                    lblTips.Text = "已关闭摄像头";
                    imgTip.Visibility = Visibility.Visible;
                    gdCameraTips.Visibility = Visibility.Visible;
                });
            }
            catch (Exception e)
            {
                this.logger.Error("PushStaticImg:" + e.Message);
            }
        }

        /// <summary>
        /// Reopens the camera for the link view, then either pushes the static bitmap (isStatic) or
        /// starts normal capture. Unlike the other paths, a GetBestCamera failure is only logged,
        /// and the values left in the locals are still copied into currentDevice. Returns true once
        /// the task is queued and false on an exception.
        /// </summary>
        public bool ShowMicLinkCamera(string rtsp, string camera, IntPtr staticBitmap, bool isStatic)
        {
            try
            {
                logger.Info("摄像头：ShowMicLinkCamera");
                isClosing = true;
                this.EvnevexCatureApi.SetCameraRender(null, this.currentDevice.cw, this.currentDevice.ch);
                this.EvnevexCatureApi.StopCamera();
                this.GetCameraOsrRender();

                var _cw = this.currentDevice.cw;
                var _ch = this.currentDevice.ch;
                var _cf = this.currentDevice.cf;

                if (this.EvnevexCatureApi.GetBestCamera(ref _cw, ref _ch, ref _cf, camera) == IntPtr.Zero)
                {
                    this.logger.Error("加载视频比例不对IntPtr.Zero");
                }

                this.currentDevice.cw = _cw;
                this.currentDevice.ch = _ch;
                this.currentDevice.cf = _cf;

                logger.Info("ShowMicLinkCamera比例最接近的width:" + this.currentDevice.cw + ",height:" + this.currentDevice.ch + ",Const.cf：" + this.currentDevice.cf);
                if (CameraView.CamIsInit)
                {
                    CameraView.CamIsInit = false;
                    this.EvnevexCatureApi.SetCameraInfoSafe(15, 640, 480);
                }
                #region  编辑模式渲染到外部Image控件
                this.writeableBitmap = new WriteableBitmap(this.currentDevice.cw, this.currentDevice.ch,
        96.0, 96.0, System.Windows.Media.PixelFormats.Bgr32, null);
                this.usbCamera.Source = this.writeableBitmap;
                this.CurrRenderWidth = this.currentDevice.cw;
                this.CurrRenderHeight = this.currentDevice.ch;
                #endregion
                isClosing = false;
                this.EvnevexCatureApi.SetCameraRender(cameraOsrRender, this.currentDevice.cw, this.currentDevice.ch);

                if (!this.currentDevice.CameraIsPush)
                {
                    if (this.currentDevice.Cameraauth != null)
                    {
                        this.EvnevexCatureApi.SetCamAuthorize("auth_key=" + this.currentDevice.Cameraauth);
                    }
                    this.EvnevexCatureApi.StartCameraPushStream(15, 640, this.currentDevice.CameraPushHeight, rtsp);
                    this.currentDevice.CameraIsPush = true;
                }

                Action action = () =>
                {
                    StartCameraParams startCameraParams = new StartCameraParams()
                    {
                        IsUseWatermark = cameraParam.IsUseWatermark,
                        Watermark = cameraParam.Watermark,
                        CamHor = this.currentDevice.CamHor,
                        CamVer = this.currentDevice.CamVer,
                        WatermarkCameraPostion = cameraParam.WatermarkCameraPostion,
                    };
                    // The static branch shows the closed overlay and pushes staticBitmap instead
                    // of starting capture; it does not change CameraIsOpen.
                    if (isStatic)
                    {
                        try
                        {
                            this.ShowStaticImg();
                            logger.Info("摄像头：开始推送静态图片");
                            int res = this.EvnevexCatureApi.EvnevexCamPushStaticImg(staticBitmap);
                            logger.Info("摄像头：推送静态图片结束， return=" + res);
                        }
                        catch (Exception ex)
                        {
                            logger.Error("ShowMicLinkCamera 推送静态图片Error:" + ex.Message, ex);
                        }
                    }
                    else
                    {
                        try
                        {
                            // The overlay is hidden on the UI thread before the capture call,
                            // because StartCamera then occupies this task until it returns.
                            this.Dispatcher.Invoke(() =>
                            {
                                this.imgTip.Visibility = Visibility.Collapsed;
                                this.gdCameraTips.Visibility = Visibility.Collapsed;
                            });
                            this.currentDevice.CameraIsOpen = true;

                            logger.Info("ShowMicLinkCamera 推送摄像头流开始");
                            var res = this.EvnevexCatureApi.StartCamera(this.currentDevice.cf, this.currentDevice.cw, this.currentDevice.ch, camera, startCameraParams);
                            this.currentDevice.CameraIsOpen = false;
                            logger.Info("ShowMicLinkCamera 推送摄像头流结束：" + res);
                        }
                        catch (Exception ex)
                        {
                            this.logger.Error("StartCameraErr：" + ex.Message, ex);
                        }
                    }
                };
                Task.Run(action);
                return true;
            }
            catch (Exception e)
            {
                this.logger.Error("OpenCameraOnlyShow:" + e.Message, e);
                return false;
            }
        }

        /// <summary>
        /// Starts the push stream without checking CameraIsPush and without setting authorization,
        /// then marks the stream as running.
        /// </summary>
        public void RePushCameraStream(string rtsp)
        {
            this.EvnevexCatureApi.StartCameraPushStream(15, 640, this.currentDevice.CameraPushHeight, rtsp);
            this.currentDevice.CameraIsPush = true;
        }

        #region 变量
        /// <summary>
        /// Holds the full URL of the last successful upload; it is set back to empty after a reset
        /// or a failed upload.
        /// </summary>
        string uploadImageUrl = "";
        private string appKey;
        /// <summary>
        /// A new crop dialog instance is created on every btnSetImg_Click.
        /// </summary>
        private ImageCutWindow imgCutWin;

        private string partnerId;
        private string serverUrl;

        /// <summary>
        /// 2M
        /// </summary>
        const long MAX_IMAGE_FILE_SIZE = 1024 * 1024 * 2;
        #endregion

        #region 依赖属性
        /// <summary>
        /// 是否允许上传图片
        /// </summary>
        public bool CanUploadImage
        {
            get { return (bool)GetValue(CanUploadImageProperty); }
            set { SetValue(CanUploadImageProperty, value); }
        }

        // Using a DependencyProperty as the backing store for CanUploadImage.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CanUploadImageProperty =
            DependencyProperty.Register("CanUploadImage", typeof(bool), typeof(CameraView), new PropertyMetadata(false));

        /// <summary>
        /// 是否目前正在显示图片
        /// </summary>
        public bool IsShowImage
        {
            // StartUploadImage sets this on the UI thread: true after a successful upload, false
            // after a reset or failure.
            get { return (bool)GetValue(IsShowImageProperty); }
            set { SetValue(IsShowImageProperty, value); }
        }

        // Using a DependencyProperty as the backing store for IsShowImage.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsShowImageProperty =
            DependencyProperty.Register("IsShowImage", typeof(bool), typeof(CameraView), new PropertyMetadata(false));

        /// <summary>
        /// 获取或设置当前图片链接
        /// </summary>
        public string ImageSource
        {
            get { return (string)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ImageSource.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource", typeof(string), typeof(CameraView), new PropertyMetadata(""));

        #endregion

        #region 打开上传图片弹窗
        private void BtnOpenUploadImage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opening the popup is the only action here; any failure is reported in a message
                // box owned by this control's window.
                this.popImage.IsOpen = true;
            }
            catch (Exception ex)
            {
                logger.Error("CameraView上传图片Error：" + ex.Message, ex);
                EvnevexMessageBox.ShowOk("打开文件时发生错误", System.Windows.Window.GetWindow(this), true);
            }
        }
        #endregion

        #region 压缩图片
        /// <summary>
        /// 压缩图片
        /// </summary>
        /// <param name="srcFile">源文件</param>
        /// <returns>新文件路径</returns>
        private string CompressImg(string srcFile)
        {
            try
            {
                // Writes a compressed copy into Const.PHOTOCACHE_DIR, named by the current
                // timestamp, and returns its path. On a false result or any exception it returns
                // srcFile, so the caller always gets a path to upload.
                if (!Directory.Exists(Const.PHOTOCACHE_DIR))
                {
                    Directory.CreateDirectory(Const.PHOTOCACHE_DIR);
                }

                FileInfo fileInfo = new FileInfo(srcFile);
                string fileExtension = "";
                // When FileType.GetFileType returns "png" or "jpg", that value sets the extension
                // whatever the file name says. Other results fall back to the file's lowercased
                // extension, so a name ending in .JPEG becomes ".jpeg" and still takes the JPEG
                // branch.
                switch (FileType.GetFileType(srcFile))
                {
                    case "png":
                    case "jpg": fileExtension = "." + FileType.GetFileType(srcFile); break;
                    default: fileExtension = fileInfo.Extension.ToLower(); break;
                }

                string targetFile = Const.PHOTOCACHE_DIR + DateTimeUtils.GetTimestamp(DateTime.Now) + fileExtension;
                bool ret = false;

                if (fileExtension == ".jpg" || fileExtension == ".jpeg")
                {
                    // The JPEG branch calls CompressJpgImage with 30 and counts it as success
                    // unconditionally.
                    ImageUtils.CompressJpgImage(srcFile, targetFile, 30);
                    ret = true;
                }
                else
                {
                    // Other formats go to GetPicThumbnail with 50 and 0.7 and the chosen
                    // extension, and its bool result decides whether the new path or srcFile is
                    // returned.
                    ret = ImageUtils.GetPicThumbnail(srcFile, targetFile, 50, fileExtension, 0.7);
                }

                if (ret)
                {
                    logger.Info("压缩图片完成：targetFile=" + targetFile);
                    return targetFile;
                }
                else
                {
                    logger.Info("压缩图片失败：srcFile=" + srcFile);
                    return srcFile;
                }

            }
            catch (Exception ex)
            {
                logger.Error("上传聊天图片时压缩图片Error：" + ex.Message, ex);
                return srcFile;
            }
        }
        #endregion

        #region 上传图片
        private void StartUploadImage(string filepath)
        {
            // An empty path means reset: the stored URL is cleared, the preview and IsShowImage
            // are cleared on the UI thread, and the completion event is raised with an empty
            // string.
            if (string.IsNullOrEmpty(filepath))
            {
                logger.Info("重置图片");
                uploadImageUrl = "";
                DispatcherExtension.BeginInvokeLogged(this.Dispatcher, new Action(() =>
                {
                    this.imgUpload.Url = "";
                    this.IsShowImage = false;
                    OnUploadCameraImageCompleted?.Invoke(this, "");
                }), null);
                return;
            }

            // The upload runs on a thread-pool task, and a response code of 1 counts as success.
            // UI updates go back through BeginInvokeLogged.
            Task.Run(() =>
            {
                var upload = HttpUploadDown.UploadImageFile(serverUrl, appKey, partnerId, filepath, JoinCode, null);

                if (upload != null && upload.code == 1)
                {
                    logger.Info("上传摄像头图片成功--" + upload.data);
                    // The preview uses serverUrl + "/assetsView" + data, while the event receives
                    // upload.data exactly as returned. For server S and data D, the preview shows
                    // S, then /assetsView, then D.
                    string imgPath = serverUrl + "/assetsView" + upload.data;
                    uploadImageUrl = imgPath;
                    DispatcherExtension.BeginInvokeLogged(this.Dispatcher, new Action(() =>
                    {
                        this.imgUpload.Url = imgPath;
                        this.IsShowImage = true;
                        OnUploadCameraImageCompleted?.Invoke(this, upload.data);
                    }), null);
                    return;
                }

                // On failure the preview is cleared but the event is not raised, so subscribers
                // hear only about successful uploads and resets.
                logger.Info("上传摄像头图片失败");
                uploadImageUrl = "";
                DispatcherExtension.BeginInvokeLogged(this.Dispatcher, new Action(() =>
                {
                    this.imgUpload.Url = "";
                    this.IsShowImage = false;
                }), null);
            });
        }
        #endregion

        /// <summary>
        /// 摄像头图片上传完成事件
        /// </summary>
        public event OnUploadCameraImageCompletedHandler OnUploadCameraImageCompleted;
        /// <summary>
        /// The handler receives the sending view and either the data path returned by the server or
        /// an empty string after a reset.
        /// </summary>
        public delegate void OnUploadCameraImageCompletedHandler(CameraView cameraView, string imgUrl);

        #region 按钮事件
        private void btnSetImg_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Needs serverUrl from SetAppParams. After the crop dialog returns true (false or
                // null means cancelled), the cropped BitmapSource is encoded as JPEG into the
                // cache directory, then compressed, then uploaded, in that order.
                if (string.IsNullOrEmpty(serverUrl))
                {
                    EvnevexMessageBox.ShowOk("未设置接口参数，无法上传图片！", System.Windows.Window.GetWindow(this), true);
                    return;
                }
                this.popImage.IsOpen = false;
                imgCutWin = new ImageCutWindow();
                var isok = imgCutWin.ShowDialog();
                if (isok == true)
                {
                    #region 压缩裁剪后图片
                    // The name is always given ".jpg", so CompressImg sees that extension unless
                    // GetFileType reports "png".
                    string path = Const.PHOTOCACHE_DIR + DateTimeUtils.GetTimestamp(DateTime.Now) + ".jpg";
                    JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(imgCutWin.imgView.Source as BitmapSource));
                    using (FileStream stream2 = new FileStream(path, FileMode.Create))
                    {
                        encoder.Save(stream2);
                    }
                    string newPath = CompressImg(path);
                    #endregion

                    StartUploadImage(newPath);
                }
            }
            catch (Exception ex)
            {
                logger.Error("上传图片时压缩图片Error：" + ex.Message, ex);
            }
        }

        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Uses the same serverUrl check as btnSetImg_Click, then takes the empty-path
                // reset branch of StartUploadImage.
                if (string.IsNullOrEmpty(serverUrl))
                {
                    EvnevexMessageBox.ShowOk("未设置接口参数，无法上传图片！", System.Windows.Window.GetWindow(this), true);
                    return;
                }
                this.popImage.IsOpen = false;
                StartUploadImage("");
            }
            catch (Exception ex)
            {
                logger.Error("上传图片时压缩图片Error：" + ex.Message, ex);
            }
        }
        #endregion

        /// <summary>
        /// Render callback handed to the api. It copies bufferSize bytes from pic into a managed
        /// array before returning, so the queued UI write never reads the pointer after the
        /// callback ends. Returns 0 when a frame is queued or dropped and -1 on an exception.
        /// HandleProcessCorruptedStateExceptions lets the catch also receive corrupted-state
        /// exceptions such as access violations from the copy.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        private int CameraOsrRende(int pic, int bufferSize, int stride)
        {
            try
            {
                // The first check drops frames on the calling thread while a switch or close is in
                // progress.
                if (isClosing)
                {
                    return 0;
                }
                byte[] frame = new byte[bufferSize];
                Marshal.Copy(new IntPtr(pic), frame, 0, bufferSize);
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        // Checked again on the UI thread, because isClosing may have been raised
                        // between queueing and execution.
                        if (isClosing)
                        {
                            return;
                        }
                        // The rectangle covers the whole current bitmap and stride comes from the
                        // callback, so frame must hold at least stride times the bitmap height.
                        // For example, 640x480 Bgr32 with stride 2560 needs 1,228,800 bytes.
                        Int32Rect int32Rect = new Int32Rect(0, 0, (int)writeableBitmap.Width, (int)writeableBitmap.Height);
                        writeableBitmap.WritePixels(int32Rect, frame, stride, 0);
                    }
                    catch (Exception e)
                    {
                        logger.Error("CameraOsrRende Error:" + e.Message, e);
                    }
                }), new object[0]);
                return 0;
            }
            catch (Exception e)
            {
                this.logger.Error("PauseCamera:" + e.Message);
                return -1;
            }
        }

        /// <summary>
        /// Writes straight from the pointer without a managed copy, so it must run on the bitmap's
        /// UI thread while pic is still valid; failures are only logged.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]

        private void WritePixelsOnCallback(Int32Rect int32Rect, IntPtr pic, int bufferSize, int stride)
        {
            try
            {
                writeableBitmap.WritePixels(int32Rect, pic, bufferSize, stride);
            }
            catch (Exception e)
            {
                logger.Error("BzttWPFCallBack WritePixels Error:" + e.Message, e);
            }
        }

        private void usbCamera_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Replaces any existing render transform with a 1.0 scale centred on the new size; for
            // example, 800x600 gives the centre (400, 300).
            usbCamera.RenderTransform = new System.Windows.Media.ScaleTransform(1.0, 1.0, e.NewSize.Width / 2, e.NewSize.Height / 2);
        }
    }
}
