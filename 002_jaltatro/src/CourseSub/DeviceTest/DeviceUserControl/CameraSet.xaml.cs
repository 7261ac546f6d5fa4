/*
 * A WPF panel for camera settings in a device test. InitParams hands it the capture API, the
 * shared device state, the start parameters, the saved CameraSettings and a save callback, and it
 * must run before Loaded because Loaded reads currentDevice. On Loaded, the panel either locks
 * itself as in use or fills the camera combo box from the capture API and copies the stored
 * beauty, aspect, flip and high-push values into the radio pairs. Each radio handler writes the
 * new value into both currentDevice and cameraSettings and stores it with ConfigHelper, and flip
 * and aspect changes then reopen the selected camera through the embedded camera control. Close
 * writes the chosen camera back, calls the save callback and detaches the two API events that
 * InitParams attached.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using jaltatro.Common;
using jaltatro.Entity;
using jaltatro.Entity.CommonParams;
using jaltatro.Help;
using log4net;

namespace jaltatro.CourseSub.DeviceTest.DeviceUserControl
{
    /// <summary>
    /// CameraSet.xaml 的交互逻辑
    /// </summary>
    public partial class CameraSet : UserControl
    {
        /// <summary>
        /// Named logger; every handler below catches its own exceptions and only logs the message,
        /// so UI errors never reach the caller.
        /// </summary>
        private readonly ILog logger = LogManager.GetLogger("CameraSet");

        /// <summary>
        /// Capture API supplied by InitParams; it provides the camera list and the connection and
        /// error events.
        /// </summary>
        EvnevexCaptureApi evnevexCatureApi;
        /// <summary>
        /// Shared device state; the handlers write to it directly, so changes made here are seen by
        /// every other holder of the same object.
        /// </summary>
        CurrentDevices currentDevice;
        StartCameraParams cameraParam;
        string camDefUri;
        CameraSettings cameraSettings;

        /// <summary>
        /// Name of the camera currently picked in the combo box; null means none is picked, and
        /// Close then saves nothing.
        /// </summary>
        string cam;
        /// <summary>
        /// Set to true only after this panel asks the camera control to open a camera; Loaded and
        /// Close both check it.
        /// </summary>
        bool isCameraOpen;
        bool isStartClass;//是否已经开启了课程,主教使用
        /// <summary>
        /// Set by Loaded when the parameters are locked; while it is true, connection events do not
        /// reload the camera list.
        /// </summary>
        bool isCameraInUse;
        /// <summary>
        /// 摄像头宽度值
        /// </summary>
        int CurrentCameraCap = 320;

        /// <summary>
        /// 摄像头列表
        /// </summary>
        public ObservableCollection<string> cameraList = new ObservableCollection<string>();

        /// <summary>
        /// Callback run by Close after the chosen camera has been written into currentDevice and
        /// cameraSettings.
        /// </summary>
        Action fnSave;
        #region 参数相关

        /// <summary>
        /// These flags mirror the radio pairs so that a Checked handler acts only when its value
        /// really changes; rateChecked is true for 4:3, which is Rate 0.
        /// </summary>
        private bool beautyChecked;
        private bool horiChecked;
        private bool verChecked;
        private bool rateChecked;
        private bool highChecked;
        #endregion
        /// <summary>初始化
        /// </summary>
        public CameraSet()
        {
            // Only the Loaded subscription is made here; the capture API events are attached
            // later, in InitParams.
            InitializeComponent();
            Loaded += CameraSet_Loaded;
        }

        public void InitParams(bool isStartClass, EvnevexCaptureApi evnevexCatureApi, CurrentDevices currentDevice, StartCameraParams cameraParam, string camDefUri, CameraSettings cameraSettings, Action fnSave)
        {
            this.isStartClass = isStartClass;
            this.evnevexCatureApi = evnevexCatureApi;
            this.currentDevice = currentDevice;
            this.cameraParam = cameraParam;
            this.camDefUri = camDefUri;
            this.cameraSettings = cameraSettings;
            this.fnSave = fnSave;
            // The embedded camera control gets the same API, device and parameters, so both
            // controls work on one shared state.
            camera.InitParams(evnevexCatureApi, currentDevice, cameraParam, camDefUri);
            // These handlers stay attached until Close removes them, so Close has to be called
            // once for each InitParams call.
            this.evnevexCatureApi.IsConnectionCamera += EvnevexCatureApi_IsConnectionCamera;
            //摄像头遇到问题时上报
            this.evnevexCatureApi.OnCameraCaptureErrorReturn += EvnevexCatureApi_OnCameraCaptureErrorReturn;
        }

        /// <summary>
        /// Connection changes arrive from the capture API; both arguments are ignored and the list
        /// is simply rebuilt.
        /// </summary>
        private void EvnevexCatureApi_IsConnectionCamera(bool isConnect, string cam)
        {
            // The work is sent to the UI dispatcher because LoadCameraList changes controls, which
            // may only be touched on the UI thread.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(delegate ()
            {
                try
                {
                    // A locked panel keeps its message and is not reset by a reconnect.
                    if (!isCameraInUse)
                        LoadCameraList();
                }
                catch (Exception ex)
                {
                    logger.Error("Camera_Loaded:" + ex.Message);
                }
            }));
        }
        /// <summary>
        /// 摄像头发生异常
        /// </summary>
        /// <param name="camera"></param>
        /// <param name="resultCode"></param>
        private void EvnevexCatureApi_OnCameraCaptureErrorReturn(string camera, int resultCode)
        {
            // Errors from the API hide the parameter grid and show the tip panel; nothing here
            // tries to recover.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                gdParameter.Visibility = Visibility.Hidden;
                this.camera.gdCameraTips.Visibility = Visibility.Visible;
                this.camera.lblTips.Text = "无法开启摄像头";
            }));
        }

        private void CameraSet_Loaded(object sender, RoutedEventArgs e)
        {
            //摄像头已开启、主教已上课、或非主教在连麦/请求连麦中，不可修改参数
            if (!isCameraOpen)
            {
                // && binds tighter than ||, so the panel locks when the camera is already open, or
                // a main teacher has started class, or a non-main teacher is linking the mic or
                // raising a hand. For example, IsMainTeacher false with IsHandUping true locks the
                // panel even while class has not started.
                if (currentDevice.CameraIsOpen || (TestTabWindow.IsMainTeacher && isStartClass || !TestTabWindow.IsMainTeacher && (currentDevice.IsMicLinking || currentDevice.IsHandUping)))
                {
                    camera.lblTips.Text = "使用中，暂无法更改";
                    // A main teacher in class with zero cameras gets the not-installed text in
                    // place of the in-use text.
                    if (TestTabWindow.IsMainTeacher && isStartClass && evnevexCatureApi.CameraListCount == 0)
                    {
                        camera.lblTips.Text = "未安装摄像头";
                    }
                    gdParameter.Visibility = Visibility.Hidden;
                    camera.imgTip.Visibility = Visibility.Hidden;
                    // Returning here skips the list load and the radio setup, so cam stays null
                    // and Close will not save a camera.
                    isCameraInUse = true;
                    return;
                }
            }

            isCameraInUse = false;
            gdParameter.Visibility = Visibility.Visible;
            // Filling the combo box can already fire SelectionChanged and open a camera, and this
            // happens before the radios below are set.
            LoadCameraList();
            if (currentDevice.Beauty == 1)
            {
                // Setting IsChecked raises the Checked handler at once, before the flag on the
                // next line is assigned, so the handler sees the flag's old value. With Beauty 1
                // and the initial false flag, the open handler runs, stores Beauty 1 again and
                // disables the button for a second.
                rbtnBeautyOpen.IsChecked = true;
                beautyChecked = true;
            }
            else
            {
                rbtnBeautyClose.IsChecked = true;
                beautyChecked = false;
            }

            // Rate 0 is shown as 4:3 and any other value as 16:9.
            if (currentDevice.Rate == 0)
            {
                rbtnRateFour.IsChecked = true;
                rateChecked = true;
            }
            else
            {
                rbtnRateSix.IsChecked = true;
                rateChecked = false;
            }

            if (currentDevice.CamHor == 1)
            {
                rbtnHoriFlipOpen.IsChecked = true;
                horiChecked = true;
            }
            else
            {
                rbtnHoriFlipClose.IsChecked = true;
                horiChecked = false;
            }

            if (currentDevice.CamVer == 1)
            {
                rbtnVerFlipOpen.IsChecked = true;
                // The flip and high-push pairs also uncheck the other button by hand, where the
                // beauty, aspect and horizontal pairs set only one side.
                rbtnVerFlipClose.IsChecked = false;
                verChecked = true;
            }
            else
            {
                rbtnVerFlipOpen.IsChecked = false;
                rbtnVerFlipClose.IsChecked = true;
                verChecked = false;
            }

            if (currentDevice.CamHighPush == 1)
            {
                rbtnHighPushStreamOpen.IsChecked = true;
                rbtnHighPushStreamClose.IsChecked = false;
                highChecked = true;
            }
            else
            {
                rbtnHighPushStreamOpen.IsChecked = false;
                rbtnHighPushStreamClose.IsChecked = true;
                highChecked = false;
            }
        }

        /// <summary>加载摄像头列表
        /// 
        /// </summary>
        private void GetCameraList()
        {
            // The list is cleared first, so a null or empty result from the API leaves the
            // collection empty.
            cameraList.Clear();
            var list = evnevexCatureApi.GetCameraList();
            if (list != null && list.Count > 0)
            {
                foreach (var item in list)
                {
                    cameraList.Add(item);
                }
            }
        }

        private void LoadCameraList()
        {
            try
            {
                GetCameraList();

                if (cameraList.Count > 0)
                {
                    gdParameter.Visibility = Visibility.Visible;
                    camera.gdCameraTips.Visibility = Visibility.Hidden;
                    camera.imgTip.Visibility = Visibility.Visible;
                    // Clearing ItemsSource before assigning it again makes the combo box rebind,
                    // even though the same collection instance is assigned each time.
                    cboCamera.ItemsSource = null;
                    cboCamera.ItemsSource = cameraList;

                    if (currentDevice.CurrentCamera != null)
                    {
                        // If the stored camera is no longer in the list, FirstOrDefault gives
                        // null, no item is selected and no camera is opened.
                        cboCamera.SelectedItem = cameraList.FirstOrDefault(q => q == currentDevice.CurrentCamera);
                    }
                    else
                    {
                        // Selecting index 0 raises SelectionChanged, which opens the first camera
                        // when the grid is visible.
                        cboCamera.SelectedIndex = 0;
                    }
                }
                else
                {
                    gdParameter.Visibility = Visibility.Hidden;
                    cboCamera.ItemsSource = null;
                    camera.gdCameraTips.Visibility = Visibility.Visible;
                    camera.lblTips.Text = "未安装摄像头";
                    camera.imgTip.Visibility = Visibility.Hidden;
                    // Resetting cam and isCameraOpen here means Close neither saves nor closes a
                    // camera while none is installed.
                    cam = null;
                    isCameraOpen = false;
                }
            }
            catch (Exception ex)
            {
                logger.Error("Camera_Loaded:" + ex.Message);
            }
        }

        private void cboCamera_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // This local cam hides the field of the same name, and the field is reached
                // through this.cam.
                ComboBox cam = sender as ComboBox;
                if (cam.SelectedValue != null)
                {
                    // Reselecting the camera that is already current returns early, so the same
                    // device is not reopened.
                    if (this.cam != null && cam.SelectedValue.ToString().Equals(this.cam))
                    {
                        return;
                    }
                    this.cam = cam.SelectedValue.ToString();
                    if (!string.IsNullOrEmpty(this.cam) && gdParameter.Visibility == Visibility.Visible)
                    {
                        // CameraIsOpen is cleared before the open call, and isCameraOpen is set
                        // afterwards without checking any result.
                        currentDevice.CameraIsOpen = false;
                        camera.OpenCameraAndPush(null, this.cam,false,false);
                        isCameraOpen = true;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("cboCamera_SelectionChanged:" + ex.Message);
            }
        }

        /// <summary>
        /// 模态关闭未打开摄像头情况复位
        /// </summary>
        public void InitializationCam()
        {
            // The reset runs only when a camera name is set, the grid is visible and this panel
            // has not opened a camera. It clears cam, so a later Close saves nothing.
            if (!string.IsNullOrEmpty(cam) && gdParameter.Visibility == Visibility.Visible && !isCameraOpen)
            {
                currentDevice.CameraIsOpen = false;
                isCameraOpen = false;
                cam = null;
            }
        }

        public void Close(bool isCloseCam)
        {
            // Saving needs both an editable grid and a picked camera, so in the locked or
            // no-camera cases only the events are detached.
            if (gdParameter.Visibility == Visibility.Visible && cam != null)
            {
                if (isCloseCam)
                {
                    // CloseCameraAndPush is called only when this panel opened the camera, and
                    // isCameraOpen is cleared either way.
                    if (isCameraOpen)
                    {
                        camera.CloseCameraAndPush(false, false);
                    }
                    isCameraOpen = false;
                }

                // The picked camera goes into both the device state and the settings before fnSave
                // runs, so the callback sees the new value.
                currentDevice.CurrentCamera = cam;
                cameraSettings.CameraId = cam;

                fnSave?.Invoke();
            }
            // The detach is outside the if, so it happens even when nothing was saved.
            evnevexCatureApi.IsConnectionCamera -= EvnevexCatureApi_IsConnectionCamera;
            evnevexCatureApi.OnCameraCaptureErrorReturn -= EvnevexCatureApi_OnCameraCaptureErrorReturn;
        }

        /// <summary>
        /// 打开美颜
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rbtnBeautyOpen_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!beautyChecked)
                {
                    // This inner try lets a failure while applying beauty still reach
                    // LimitButtonClick, so the button is re-enabled as usual.
                    try
                    {
                        currentDevice.Beauty = 1;
                        cameraSettings.HasBeauty = true;
                        beautyChecked = true;
                        // Beauty is applied through the camera control's SettingBeauty call, not
                        // by reopening the camera as the flip and aspect handlers do.
                        camera.SettingBeauty();
                        ConfigHelper.SaveAppSettinsItem("Beauty", "1");
                    }
                    catch (Exception ex)
                    {
                        logger.Error("rbtnBeautyOpen_Checked:" + ex.Message);
                    }
                }
                LimitButtonClick(rbtnBeautyOpen);
            }
            catch (Exception ex)
            {
                logger.Error("打开美颜Error:" + ex.Message, ex);
            }
        }
        /// <summary>
        /// 关闭美颜
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rbtnBeautyClose_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // The close handler acts only if beauty was on, so checking Close while it is
                // already off writes nothing.
                if (beautyChecked)
                {
                    try
                    {
                        currentDevice.Beauty = 0;
                        cameraSettings.HasBeauty = false;
                        beautyChecked = false;
                        camera.SettingBeauty();
                        ConfigHelper.SaveAppSettinsItem("Beauty", "0");
                    }
                    catch (Exception ex)
                    {
                        logger.Error("rbtnBeautyClose_Checked:" + ex.Message);
                    }
                }
                LimitButtonClick(rbtnBeautyClose);
            }
            catch (Exception ex)
            {
                logger.Error("关闭美颜Error:" + ex.Message, ex);
            }
        }
        /// <summary>
        /// 打开水平翻转
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rbtnHoriFlipOpen_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!horiChecked)
                {
                    currentDevice.CamHor = 1;
                    cameraSettings.IsHorizontal = true;
                    horiChecked = true;
                    ConfigHelper.SaveAppSettinsItem("CamHor", "1");

                    // The camera is reopened only when one is picked and the grid is visible, so a
                    // locked or errored panel still stores the value but leaves the device alone.
                    if (!string.IsNullOrEmpty(cam) && gdParameter.Visibility == Visibility.Visible)
                    {
                        // As in the selection handler, CameraIsOpen is cleared just before the
                        // reopen call.
                        currentDevice.CameraIsOpen = false;
                        camera.OpenCameraAndPush(null, cam,false,false);
                    }
                    logger.Info("rbtnHoriFlipOpen_Checked isOK");
                }
                LimitButtonClick(rbtnHoriFlipOpen);
            }
            catch (Exception ex)
            {
                logger.Error("打开水平翻转失败:" + ex.Message, ex);
            }
        }
        /// <summary>
        /// 关闭水平翻转
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rbtnHoriFlipClose_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (horiChecked)
                {
                    currentDevice.CamHor = 0;
                    cameraSettings.IsHorizontal = false;
                    horiChecked = false;
                    ConfigHelper.SaveAppSettinsItem("CamHor", "0");

                    // Same reopen rule as the open handler: a picked camera and a visible grid.
                    if (!string.IsNullOrEmpty(cam) && gdParameter.Visibility == Visibility.Visible)
                    {
                        currentDevice.CameraIsOpen = false;
                        camera.OpenCameraAndPush(null, cam,false,false);
                    }
                    logger.Info("rbtnHoriFlipClose_Checked isOK");
                }
                LimitButtonClick(rbtnHoriFlipClose);
            }
            catch (Exception ex)
            {
                logger.Error("关闭水平翻转失败：" + ex.Message, ex);
            }
        }
        /// <summary>
        /// 打开垂直翻转
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rbtnVerFlipOpen_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!verChecked)
                {
                    // A vertical flip is stored as CamVer 1 and RateType-style ints elsewhere; the
                    // bool in cameraSettings holds the same value for the saved settings.
                    currentDevice.CamVer = 1;
                    cameraSettings.IsVertical = true;
                    verChecked = true;
                    ConfigHelper.SaveAppSettinsItem("CamVer", "1");

                    if (!string.IsNullOrEmpty(cam) && gdParameter.Visibility == Visibility.Visible)
                    {
                        currentDevice.CameraIsOpen = false;
                        camera.OpenCameraAndPush(null, cam,false,false);
                    }
                    logger.Info("rbtnVerFlipOpen_Checked isOK");
                }
                LimitButtonClick(rbtnVerFlipOpen);
            }
            catch (Exception ex)
            {
                logger.Error("打开竖直翻转开失败:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 关闭垂直翻转
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rbtnVerFlipClose_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (verChecked)
                {
                    currentDevice.CamVer = 0;
                    cameraSettings.IsVertical = false;
                    verChecked = false;
                    ConfigHelper.SaveAppSettinsItem("CamVer", "0");

                    // Turning vertical flip off reopens the camera under the same condition as
                    // turning it on.
                    if (!string.IsNullOrEmpty(cam) && gdParameter.Visibility == Visibility.Visible)
                    {
                        currentDevice.CameraIsOpen = false;
                        camera.OpenCameraAndPush(null, cam,false,false);
                    }
                    logger.Info("rbtnVerFlipClose_Checked isOK");
                }
                LimitButtonClick(rbtnVerFlipClose);
            }
            catch (Exception ex)
            {
                logger.Error("关闭竖直翻转开失败:" + ex.Message, ex);
            }
        }
        /// <summary>
        /// 设置为4:3
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rbtnRateFour_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!rateChecked)
                {
                    currentDevice.Rate = 0;
                    cameraSettings.RateType = 0;
                    rateChecked = true;
                    ConfigHelper.SaveAppSettinsItem("Rate", "0");
                    // The push height comes from the 4:3 constant in CurrentDevices and is set
                    // before the reopen, so the reopened stream can use it.
                    currentDevice.CameraPushHeight = CurrentDevices.RateFourHeight;
                    if (!string.IsNullOrEmpty(cam) && gdParameter.Visibility == Visibility.Visible)
                    {
                        currentDevice.CameraIsOpen = false;
                        camera.OpenCameraAndPush(null, cam,false,false);
                    }
                    logger.Info("rbtnRateFour_Checked isOK");
                }
                LimitButtonClick(rbtnRateFour);
            }
            catch (Exception ex)
            {
                logger.Error("设置4:3异常:" + ex.Message, ex);
            }
        }
        /// <summary>
        /// 设置为16:9
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rbtnRateSix_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Here rateChecked true means 4:3 is active, so the switch to 16:9 runs only from
                // that state.
                if (rateChecked)
                {
                    currentDevice.Rate = 1;
                    cameraSettings.RateType = 1;
                    rateChecked = false;
                    ConfigHelper.SaveAppSettinsItem("Rate", "1");
                    // The 16:9 constant replaces the push height before the camera is reopened.
                    currentDevice.CameraPushHeight = CurrentDevices.RateSixHeight;
                    if (!string.IsNullOrEmpty(cam) && gdParameter.Visibility == Visibility.Visible)
                    {
                        currentDevice.CameraIsOpen = false;
                        camera.OpenCameraAndPush(null, cam,false,false);
                    }
                    logger.Info("rbtnRateSix_Checked isOK");
                }
                LimitButtonClick(rbtnRateSix);
            }
            catch (Exception ex)
            {
                logger.Error("设置16：9失败:" + ex.Message, ex);
            }
        }
        /// <summary>
        /// 打开高清推流
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rbtnHighPushStreamOpen_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!highChecked)
                {
                    // High-push changes only store the value: they neither reopen the camera nor
                    // call LimitButtonClick.
                    highChecked = true;
                    currentDevice.CamHighPush = 1;
                    cameraSettings.HasHighPush = true;
                    ConfigHelper.SaveAppSettinsItem("CamHighPush", "1");
                    logger.Info("rbtnHighPushStreamOpen isOK");
                }
            }
            catch (Exception ex)
            {
                logger.Error("打开高清推流Error:" + ex.Message, ex);
            }
        }
        /// <summary>
        /// 关闭高清推流
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rbtnHighPushStreamClose_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (highChecked)
                {
                    // Turning high-push off likewise only updates the device state, the settings
                    // and the config entry.
                    highChecked = false;
                    currentDevice.CamHighPush = 0;
                    cameraSettings.HasHighPush = false;
                    ConfigHelper.SaveAppSettinsItem("CamHighPush", "0");
                    logger.Info("rbtnHighPushStreamClose isOK");
                }
            }
            catch (Exception ex)
            {
                logger.Error("关闭高清推流Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// The given elements are disabled at once and enabled again about one second later. Each
        /// caller passes only the button it handles, so the other button of the pair stays usable.
        /// </summary>
        private void LimitButtonClick(params FrameworkElement[] elements)
        {
            foreach (var item in elements)
            {
                item.IsEnabled = false;
            }
            // The wait runs on a pool thread so the UI thread is not blocked, and enabling goes
            // back through the dispatcher because the elements belong to the UI thread.
            System.Threading.Tasks.Task.Run(() =>
            {
                System.Threading.Thread.Sleep(1000);
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    foreach (var item in elements)
                    {
                        item.IsEnabled = true;
                    }
                }), null);
            });
        }
    }
}
