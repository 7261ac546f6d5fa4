/*
 * Lets the user pick a capture device from the list the capture API reports and preview it in
 * cameraView, then records that choice when the window closes. The constructor hands the API,
 * device state and parameters to cameraView and subscribes to the window's Loaded event and the
 * API's plug/unplug event, and both of these rebuild the list through LoadCameraList. Selecting an
 * item calls Open, which starts the preview for that device name. Every way out of the window runs
 * CloseBefore exactly once, guarded by isClosing. CloseBefore writes cam into currentDevice and
 * cameraSettings, detaches from the API, closes the preview if it was opened, and calls fnSave.
 */
using jaltatro.Common;
using jaltatro.CourseSub;
using jaltatro.Entity;
using jaltatro.Entity.CommonParams;
using jaltatro.Help;
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace jaltatro.CommonWindow.TestWindow
{
    /// <summary>
    /// 摄像头设置窗口逻辑
    /// </summary>
    public partial class CameraWindow : Window
    {
        private ILog logger = LogManager.GetLogger(nameof(CameraWindow));
        /// <summary>
        /// Name of the device now previewed. It is null when no device is listed, is compared on
        /// each selection to skip reopening, and is saved by CloseBefore.
        /// </summary>
        private string cam;
        /// <summary>
        /// Set after the first Open attempt, even one that returned false, so CloseBefore only
        /// calls CloseCameraAndPush when a preview may be running.
        /// </summary>
        private bool isOpened;
        /// <summary>
        /// Set by CloseBefore. The Closed handler checks it so that a close through a button does
        /// not run CloseBefore a second time.
        /// </summary>
        private bool isClosing;
        /// <summary>
        /// bzt接口调用
        /// </summary>
        private EvnevexCaptureApi evnevexCatureApi;
        /// <summary>
        /// Bound to cboCamera and refilled in place on every reload.
        /// </summary>
        public ObservableCollection<string> cameraList = new ObservableCollection<string>();
        /// <summary>
        /// 当前设备信息
        /// </summary>
        private CurrentDevices currentDevice;
        private Action fnSave;
        private string camDefUri;
        /// <summary>
        /// 摄像头参数
        /// </summary>
        private StartCameraParams cameraParam;
        private CameraSettings cameraSettings;

        /// <summary>
        /// 摄像头窗口构造
        /// </summary>
        /// <param name="evnevexCatureApi">bzt接口调用</param>
        /// <param name="currentDevice">当前设备信息</param>
        /// <param name="cameraParam">摄像头参数</param>
        /// <param name="camDefUri">当前默认摄像头uri</param>
        /// <param name="fnSave">保存设置配置方法</param>
        public CameraWindow(EvnevexCaptureApi evnevexCatureApi, CurrentDevices currentDevice,
            StartCameraParams cameraParam, string camDefUri, CameraSettings cameraSettings, Action fnSave)
        {
            InitializeComponent();
            this.evnevexCatureApi = evnevexCatureApi;
            this.currentDevice = currentDevice;
            this.cameraParam = cameraParam;
            this.camDefUri = camDefUri;
            this.fnSave = fnSave;
            this.cameraSettings = cameraSettings;
            // cameraView receives the same API and device objects, so the preview and this window
            // share device state.
            this.cameraView.InitParams(this.evnevexCatureApi, this.currentDevice, this.cameraParam, this.camDefUri);
            Loaded += Camera_Loaded;
            // The API holds this handler until CloseBefore removes it.
            this.evnevexCatureApi.IsConnectionCamera += EvnevexCatureApi_IsConnectionCamera;
            // Covers closes that do not come through btnClose or btnNext. In that case isClosing
            // is still false, so the settings are saved and the preview is closed here.
            this.Closed += (s, e) =>
            {
                try
                {
                    if (!isClosing)
                        CloseBefore();
                }
                catch (Exception ex)
                {
                    logger.Error("CameraWindow_Closed:" + ex.Message);
                }
            };
        }

        /// <summary>
        /// 摄像头接口设备插拔回调
        /// </summary>
        /// <param name="isConnect">摄像头是否连接</param>
        /// <param name="cam">摄像头名称</param>
        private void EvnevexCatureApi_IsConnectionCamera(bool isConnect, string cam)
        {
            // The reload is queued on the application dispatcher because LoadCameraList touches
            // controls. isConnect and cam are ignored, and every plug or unplug rereads the whole
            // list.
            DispatcherExtension.BeginInvokeLogged(Application.Current.Dispatcher, new Action(() =>
            {
                LoadCameraList();
            }), null);
        }

        /// <summary>
        /// 加载窗口
        /// </summary>
        private void Camera_Loaded(object sender, RoutedEventArgs e)
        {
            LoadCameraList();
        }

        /// <summary>
        /// 获取摄像头列表
        /// </summary>
        private void GetCameraList()
        {
            // A null or empty result leaves the list empty, which LoadCameraList shows as the
            // no-camera panel.
            cameraList.Clear();
            List<string> clist = evnevexCatureApi.GetCameraList();
            if (clist != null && clist.Count > 0)
            {
                foreach (var item in clist)
                {
                    cameraList.Add(item);
                }
            }
        }

        /// <summary>
        /// 加载摄像头列表
        /// </summary>
        private void LoadCameraList()
        {
            try
            {
                GetCameraList();
                cboCamera.Visibility = Visibility.Visible;
                if (cameraList.Count > 0)
                {
                    gdNo.Visibility = Visibility.Collapsed;
                    gdYes.Visibility = Visibility.Visible;
                    cameraView.Visibility = Visibility.Visible;
                    // Clearing ItemsSource first makes the ComboBox rebind, even though the same
                    // collection instance is assigned again.
                    cboCamera.ItemsSource = null;
                    cboCamera.ItemsSource = cameraList;
                    if (currentDevice.CurrentCamera != null)
                    {
                        // If the saved camera is no longer listed, FirstOrDefault gives null and
                        // no item is selected.
                        cboCamera.SelectedItem = cameraList.FirstOrDefault(q => q == currentDevice.CurrentCamera);
                    }
                    else
                    {
                        // With no saved camera the first device is selected, which opens it
                        // through cboCamera_SelectionChanged.
                        cboCamera.SelectedIndex = 0;
                    }
                    TestHelp.CamIsUse = true;
                }
                else
                {
                    gdYes.Visibility = Visibility.Collapsed;
                    gdNo.Visibility = Visibility.Visible;
                    cameraView.usbCamera.Source = null;
                    TestHelp.CamIsUse = false;
                    // Clearing cam makes a device that reappears count as a new selection, so it
                    // is opened again.
                    cam = null;
                }
            }
            catch (Exception ex)
            {
                logger.Error("Camera_Loaded:" + ex.Message);
            }
        }

        /// <summary>
        /// 摄像头选择好刷新画面
        /// </summary>
        private void cboCamera_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                var cb = sender as System.Windows.Controls.ComboBox;
                if (cb.SelectedValue != null)
                {
                    cameraView.Visibility = Visibility.Visible;
                    // A list rebuilt after a plug event selects the saved device again. For
                    // example, if "A" is reselected while cam is "A", the method returns and the
                    // preview is not restarted.
                    if (cam != null && cb.SelectedValue.ToString().Equals(cam))
                        return;

                    cam = cb.SelectedValue.ToString();
                    bool resultstart = Open();
                }
            }
            catch (Exception ex)
            {
                logger.Error("cboCamera_SelectionChanged:" + ex.Message);
            }
        }

        /// <summary>
        /// 调用打开摄像头
        /// </summary>
        /// <returns></returns>
        public bool Open()
        {
            try
            {
                // Without a device name, no open is attempted and the result is false.
                if (!string.IsNullOrEmpty(cam))
                {
                    //这里设置成false，否则会直接轮询取状态
                    currentDevice.CameraIsOpen = false;

                    // The device name comes from cboCamera's selected value.
                    bool result = cameraView.OpenCameraAndPush(null, cam);
                    isOpened = true;
                    return result;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                logger.Error("Open:" + ex.Message);
                return false;
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CloseBefore();
                // False here and true in btnNext_Click let the caller tell cancel from continue.
                this.DialogResult = false;
                this.Close();
            }
            catch (Exception ex)
            {
                logger.Error("btnClose_Click:" + ex.Message);
            }
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CloseBefore();
                this.DialogResult = true;
                this.Close();
            }
            catch (Exception ex)
            {
                logger.Error("btnNext_Click:" + ex.Message);
            }
        }

        private void CloseBefore()
        {
            // The steps run in this order so that the chosen id is stored before fnSave persists
            // it, and the API stops calling back before the preview is shut.
            isClosing = true;
            //记录设置的摄像头ID
            currentDevice.CurrentCamera = cam;
            //记录调用参数
            cameraSettings.CameraId = cam;

            evnevexCatureApi.IsConnectionCamera -= EvnevexCatureApi_IsConnectionCamera;

            if (isOpened)
            {
                cameraView.CloseCameraAndPush();
            }

            fnSave?.Invoke();
        }

        private void Title_MouseDown(object sender, MouseButtonEventArgs e)
        {
            //拖动窗口
            if (e.LeftButton == MouseButtonState.Pressed && e.OriginalSource != btnClose)
                DragMove();
        }
    }
}
