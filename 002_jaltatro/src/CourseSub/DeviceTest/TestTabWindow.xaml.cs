/*
 * Hosts the device test tabs in a dialog and coordinates them. The constructor hands the shared
 * capture API, current devices, the matching section of the settings object and the fnSave
 * callback to each child view. It then sets the authority tab from imageSendPermissions and hides
 * tabs by live mode, role and config. Switching tabs stops the device of the tab being left,
 * starts the one being entered and saves the settings in the background, while closing stops every
 * view and saves synchronously. Clicks in the authority view reach OnStuImgAuthorityClick
 * subscribers as true or false.
 */
using jaltatro.Common;
using jaltatro.CourseSub.DeviceTest;
using jaltatro.CourseSub.DeviceTest.DeviceUserControl;
using jaltatro.Entity;
using jaltatro.Entity.CommonParams;
using jaltatro.Help;
using jaltatro.ThemeDictionary;
using log4net;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace jaltatro.CourseSub.DeviceTest
{
    /// <summary>
    /// TestTabWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TestTabWindow : Window
    {
        /// <summary>
        /// Raised with true from the authority view's open button and with false from its close
        /// button.
        /// </summary>
        public delegate void OnStuImgAuthorityClickHandle(bool isOpen);
        public event OnStuImgAuthorityClickHandle OnStuImgAuthorityClick;
        /// <summary>
        /// 是否主讲老师
        /// </summary>
        public static bool IsMainTeacher = true;
        private ILog logger = LogManager.GetLogger("TestTabWindow");
        /// <summary>
        /// Name of the tab whose device is active; it starts as tabCamera and is compared with
        /// TabItem.Name, so these strings must match the names of the tab items.
        /// </summary>
        private string lastSelectTab = "tabCamera";
        /// <summary>
        /// Passed to every SettingsHelper.Save call made here.
        /// </summary>
        public bool IsTeacher4Settings { get; set; } = true;
        public int LiveMode { get; private set; } = 10;

        private bool isStartClass;
        private EvnevexCaptureApi evnevexCatureApi;
        private CurrentDevices currentDevice;
        private Action fnSave;
        private StartCameraParams cameraParam;
        private string camDefUri;
        private SettingParametersEntity settings;
        private int userRole = 10;

        private bool hasLocalRecordFromSetting = true;
        private bool _hasLocalRecordManual = true;

        public TestTabWindow(bool isStartClass, EvnevexCaptureApi evnevexCatureApi, CurrentDevices currentDevice, StartCameraParams cameraParam, string camDefUri, SettingParametersEntity settings,
            Action fnSave, int imageSendPermissions, int userRole, int liveMode)
        {
            InitializeComponent();

            this.isStartClass = isStartClass;
            this.evnevexCatureApi = evnevexCatureApi;
            this.currentDevice = currentDevice;
            this.cameraParam = cameraParam;
            this.camDefUri = camDefUri;
            this.settings = settings;
            this.fnSave = fnSave;
            this.userRole = userRole;
            LiveMode = liveMode;

            // Every view shares the same capture API, but each gets only its own settings section;
            // otherView gets no device list or save callback.
            cameraView.InitParams(isStartClass, this.evnevexCatureApi, this.currentDevice, this.cameraParam, this.camDefUri, this.settings.CameraSettings,
                this.fnSave);
            speakerView.InitParams(isStartClass, this.evnevexCatureApi, this.currentDevice, this.settings.SpeakerSettings, this.fnSave);
            microphoneView.InitParams(isStartClass, this.evnevexCatureApi, this.currentDevice, this.settings.MicrophoneSettings, this.fnSave);
            otherView.InitParams(isStartClass, this.evnevexCatureApi, this.settings.OtherSettings);

            // Value 1 disables the authority tab and sets IsOpen false, 2 sets IsOpen false but
            // keeps the tab usable, and any other value, such as 0, sets IsOpen true.
            if (imageSendPermissions == 1)
            {
                tabAuthority.IsEnabled = false;
            }
            authorityView.IsOpen = imageSendPermissions == 1 || imageSendPermissions == 2 ? false : true;

            // The HasLocalRecord app setting, false when absent, overwrites the saved value. It
            // must be read before SetUiByRoleAndMode, which hides the local record tab when it is
            // false.
            hasLocalRecordFromSetting = ConfigHelper.GetAppSettings4Boolean("HasLocalRecord", false);
            this.settings.LocalRecordSettings.HasLocalRecord = hasLocalRecordFromSetting;

            SetUiByRoleAndMode();
        }

        /// <summary>
        /// Meeting mode hides the authority and local record tabs for every role. Otherwise an
        /// assistant loses local record, and a student or inspector loses both. The config check
        /// runs last, so a false HasLocalRecord hides local record in any mode.
        /// </summary>
        private void SetUiByRoleAndMode()
        {
            if (LiveMode == Const.LIVE_MODE_MEETING)
            {
                tabAuthority.Visibility = Visibility.Collapsed;
                tabLocalRecord.Visibility = Visibility.Collapsed;
            }
            else
            {
                if (userRole == Const.USER_ROLE_ASSISTANT)
                {
                    tabLocalRecord.Visibility = Visibility.Collapsed;
                }
                if (userRole == Const.USER_ROLE_STUDENT || userRole == Const.USER_ROLE_INSPECTOR)
                {
                    tabLocalRecord.Visibility = Visibility.Collapsed;
                    tabAuthority.Visibility = Visibility.Collapsed;
                }
            }

            if (!hasLocalRecordFromSetting)
            {
                tabLocalRecord.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Uses the same mapping as the constructor for IsOpen. Any value but 1 re-enables the tab
        /// and shows stpImageSendPermissions, while 1 only collapses that panel and leaves
        /// IsEnabled as it was.
        /// </summary>
        public void ChangeAuthorityStuImg(int imageSendPermissions)
        {
            authorityView.IsOpen = imageSendPermissions == 1 || imageSendPermissions == 2 ? false : true;
            if (imageSendPermissions != 1)
            {
                tabAuthority.IsEnabled = true;
                authorityView.stpImageSendPermissions.Visibility = Visibility.Visible;
            }
            else
            {
                authorityView.stpImageSendPermissions.Visibility = Visibility.Collapsed;
            }
        }

        public void InitParams4LocalRecord(LocalRecordSettings recordSettings)
        {
            localRecordView.InitParams(recordSettings);
        }

        /// <summary>
        /// Stops devices in order: camera, speaker, then microphone recording if its tab was
        /// active, then the microphone. Only after that is microphoneView.hasStop read; it picks
        /// the dialog result, false when the microphone reports stopped and true otherwise.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                cameraView.Close(true);
                speakerView.Close();
                if ("tabMicrophone".Equals(lastSelectTab))
                {
                    microphoneView.StopRecord();
                }
                microphoneView.Close();
                if (microphoneView.hasStop)
                {
                    this.DialogResult = false;
                }
                else
                {
                    this.DialogResult = true;
                }
                // Saved on the UI thread before Close, unlike the background save on tab changes;
                // an exception in any earlier step is logged and skips both the save and Close.
                SettingsHelper.Save(settings, IsTeacher4Settings);
                this.Close();
            }
            catch (Exception ex)
            {
                logger.Error("关闭窗口Error:" + ex.Message, ex);
            }

        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                //防止子控件的选择触发TabControl的changed
                if (!(e.OriginalSource is TabControl)) return;
                // Getting here means the TabControl itself raised the event, so SelectedItem is
                // the newly chosen TabItem.
                TabItem ti = (sender as TabControl).SelectedItem as TabItem;
                // Re-selecting the current tab does nothing, which keeps a running device from
                // being stopped and restarted.
                if (ti.Name.Equals(lastSelectTab)) return;
                logger.Info("TabControl_SelectionChanged" + ti.Name);
                // Releases whatever the previous tab was using; leaving any other tab releases
                // nothing.
                if (lastSelectTab == "tabMicrophone")
                {
                    microphoneView.StopRecord();
                }
                else if (lastSelectTab == "tabCamera")
                {
                    cameraView.Close(false);
                }
                else if ("tabSpeaker".Equals(lastSelectTab))
                {
                    speakerView.Close();
                }

                // Only the microphone and camera tabs start a device on entry.
                if ("tabMicrophone".Equals(ti.Name))
                {
                    microphoneView.StartRecord();
                }
                else if ("tabCamera".Equals(ti.Name))
                {
                    cameraView.InitializationCam();
                }
                // Stops once more a microphone that is still running when neither the old nor the
                // new tab is the microphone tab.
                if (!"tabMicrophone".Equals(ti.Name) && !"tabMicrophone".Equals(lastSelectTab) && !microphoneView.hasStop)
                {
                    logger.Info("再次关闭麦克风检测");
                    microphoneView.StopRecord();
                }
                // Updated before the save so the next switch compares against this tab.
                lastSelectTab = ti.Name;
                //保存设置
                Task.Run(() =>
                {
                    SettingsHelper.Save(settings, IsTeacher4Settings);
                });
            }
            catch (Exception ex)
            {
                logger.Error("TabControl_SelectionChanged Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// A left press starts a window drag unless the press came from btnClose.
        /// </summary>
        private void Title_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && e.OriginalSource != btnClose)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// Acts only when the press lands on tabMicrophone itself, not on an element inside it.
        /// While microphoneView.hasStop is false, the press is marked handled so the tab item does
        /// not receive it.
        /// </summary>
        private void TabMicrophone_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.OriginalSource != tabMicrophone)
                {
                    return;
                }
                if (!microphoneView.hasStop)
                {
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                logger.Error("TabMicrophone_PreviewMouseDown Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Relays the click as true; the close handler below relays false. Exceptions from
        /// subscribers are logged here, not rethrown.
        /// </summary>
        private void authorityView_OpenStuImgClick(object sender, RoutedEventArgs e)
        {
            try
            {
                OnStuImgAuthorityClick?.Invoke(true);
            }
            catch (Exception ex)
            {
                logger.Error("TabMicrophone_authorityView_OpenStuImgClick Error:" + ex.Message, ex);
            }
        }

        private void authorityView_CloseStuImgClick(object sender, RoutedEventArgs e)
        {
            try
            {
                OnStuImgAuthorityClick?.Invoke(false);
            }
            catch (Exception ex)
            {
                logger.Error("TabMicrophone_authorityView_CloseStuImgClick Error:" + ex.Message, ex);
            }
        }
    }
}
