/*
 * Runs the microphone step of the device test as a modal window. It fills a combo box with capture
 * devices from the shared capture API, shows a live input level, and hands the user's choice back
 * through DialogResult and isResult. The constructor subscribes to the API's events. Loaded fills
 * the list and then prefers the device the API reports as in use. A selection change pushes the
 * chosen id into the API, CurrentDevices and MicrophoneSettings, and the mic field remembers it so
 * a repeat selection of the same id is ignored. CloseBefore has to run before the window closes,
 * because it saves the choice and detaches the handlers.
 */
using jaltatro.Entity;
using jaltatro.Entity.Com;
using jaltatro.Help;
using jaltatro.ThemeDictionary;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace jaltatro.CommonWindow.TestWindow
{
    /// <summary>
    /// MicrophoneWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MicrophoneWindow : Window
    {
        private ILog logger = LogManager.GetLogger("MicrophoneWindow");
        [DllImport("EvnevexCapture.dll", CharSet = CharSet.Unicode)]
        public static extern int SetDefaultAudioSource();

        /// <summary>
        /// Set by CloseBefore so that a second click during closing returns early instead of saving
        /// and unsubscribing twice.
        /// </summary>
        private bool isClosing = false;
        /// <summary>
        /// TestHelp reads this only when DialogResult is true: true moves on to the result step,
        /// false goes back to the speaker step.
        /// </summary>
        public bool isResult = false;//默认值false，重试

        private EvnevexCaptureApi evnevexCatureApi;
        private CurrentDevices currentDevice;
        private Action fnSave;
        private MicrophoneSettings microphoneSettings;

        /// <summary>
        /// 上次更新音频的时间
        /// </summary>
        DateTime lastMicVolumeTime = DateTime.Now;

        /// <summary>
        /// Key is the device id that is matched against the API, CurrentDevices and devId; Value is
        /// the text the combo box shows.
        /// </summary>
        List<ComEntity> microphoneList = new List<ComEntity>();
        /// <summary>
        /// Id of the microphone in use; it stays null until a device is selected and is reset to
        /// null when the list comes back empty.
        /// </summary>
        string mic = null;

        public MicrophoneWindow(EvnevexCaptureApi evnevexCatureApi, CurrentDevices currentDevice,MicrophoneSettings microphoneSettings, Action fnSave)
        {
            InitializeComponent();
            this.evnevexCatureApi = evnevexCatureApi;
            this.currentDevice = currentDevice;
            this.fnSave = fnSave;
            this.microphoneSettings = microphoneSettings;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // All three subscriptions are removed again in CloseBefore.
            this.evnevexCatureApi.MicValume += OnMicValume;
            this.evnevexCatureApi.IsConnectionMic += EvnevexCatureApi_IsConnectionMic;
            this.evnevexCatureApi.OnDefaultDeviceChanged += EvnevexCatureApi_OnDefaultDeviceChanged;
            IsAllowClick(false);
            this.Loaded += WindowX_Loaded;
        }

        /// <summary>
        /// Follows a default-device change reported by the API. The selection changes only when the
        /// list is not empty, devId differs from the current selection and devId is found in the
        /// list; otherwise nothing happens.
        /// </summary>
        private void EvnevexCatureApi_OnDefaultDeviceChanged(int deviceFlow, string devId)
        {
            try
            {
                if (deviceFlow == 1)//录音设备
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (this.microphoneList.Count > 0 && (this.cbo_audiocapital.SelectedValue == null || !cbo_audiocapital.SelectedValue.ToString().Equals(devId)))
                        {
                            int i = this.microphoneList.FindIndex(s => s.Key == devId);
                            if (i >= 0)
                            {
                                // Setting the index raises cbo_audiocapital_SelectionChanged,
                                // which stores the id and calls SetMicDevice.
                                this.cbo_audiocapital.SelectedIndex = i;
                                //在服务端改变不需要触发bztCatureApi.SetDefaultAudioDevice
                            }
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                this.logger.Error("OnDefaultDeviceChanged Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// The list is loaded first and may select the saved device. mic is then replaced with the
        /// path the API reports, so the device the API actually uses wins.
        /// </summary>
        private void WindowX_Loaded(object sender, RoutedEventArgs e)
        {
            LoadMicrophoneList();
            mic = evnevexCatureApi.GetPath();
            {
                if (mic == null)
                {
                    // With no path, an error dialog opens and the combo box keeps whatever
                    // LoadMicrophoneList selected.
                    EvnevexMessageBox.ShowDialog("麦克风打开失败", this, "确认");
                }
                else if (mic != null)
                {
                var current = this.microphoneList.FirstOrDefault(s => s.Key == mic);
                    if (current != null)
                    {
                        // Selecting by display text raises the selection handler, which skips
                        // SetMicDevice when the new value equals mic.
                        this.cbo_audiocapital.Text = current.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Level callback, throttled to at most one UI update every 500 ms; readings in between are
        /// dropped. A positive reading is doubled and capped at 106 before it is shown: 40 becomes
        /// 80, and 60 becomes 120, which is shown as 106. Zero or a negative reading passes through
        /// unchanged.
        /// </summary>
        private void OnMicValume(int v)
        {
            try
            {
                TimeSpan ts = DateTime.Now - lastMicVolumeTime;
                if (ts.TotalMilliseconds >= 500)
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (v > 0)
                            v = v * 2;
                        this.automix.Value = v < 106 ? v : 106;
                    }));
                    // The timestamp is taken on the calling thread right after queuing, not when
                    // the UI update runs.
                    lastMicVolumeTime = DateTime.Now;
                }
            }
            catch (Exception)
            {

            }
        }

        private void EvnevexCatureApi_IsConnectionMic(bool isConnect, string mic)
        {
        }

        /// <summary>
        /// 获取麦克风列表
        /// </summary>
        private void GetMicrophoneList()
        {
            // Empties the previous list instance, which may still be bound as ItemsSource, before
            // the field is replaced by the API's new list.
            microphoneList.Clear();
            microphoneList = evnevexCatureApi.GetMicrophoneList();
        }

        /// <summary>
        /// Rebuilds the combo box and switches between the found and not-found panels. It also
        /// records in the static TestHelp.MicIsUse whether any microphone exists, which
        /// TestResultWindow reads later. Any exception is logged, and the panels keep their
        /// previous state.
        /// </summary>
        private void LoadMicrophoneList()
        {
            try
            {
                this.GetMicrophoneList();
                if (microphoneList.Count > 0)
                {
                    // Nulling ItemsSource first forces a rebind; a selection change raised while
                    // it is null resets the level bar and returns.
                    cbo_audiocapital.ItemsSource = null;
                    cbo_audiocapital.ItemsSource = microphoneList;

                    if (currentDevice.CurrentMicrophone != null)
                    {
                        // If the saved id is not in the list, FirstOrDefault yields null and no
                        // item is selected.
                        cbo_audiocapital.SelectedItem = microphoneList.FirstOrDefault(q => q.Key == currentDevice.CurrentMicrophone);
                    }
                    else
                    {
                        cbo_audiocapital.SelectedIndex = 0;
                    }
                    this.gdNo.Visibility = Visibility.Hidden;
                    this.gdYes.Visibility = Visibility.Visible;
                    TestHelp.MicIsUse = true;
                }
                else
                {
                    this.gdYes.Visibility = Visibility.Hidden;
                    this.gdNo.Visibility = Visibility.Visible;
                    TestHelp.MicIsUse = false;
                    // With no devices, mic is cleared, so CloseBefore stores null as the current
                    // microphone.
                    mic = null;
                }
            }
            catch (Exception ex)
            {
                logger.Error("LoadMicrophone:" + ex.Message);
            }

        }
        /// <summary>
        /// Forward button: DialogResult true with isResult true makes TestHelp open the result
        /// window.
        /// </summary>
        private void ButYanCheng_Click(object sender, RoutedEventArgs e)
        {
          
                try
                {
                    if (isClosing)
                        return;
                    this.CloseBefore();
                    isResult = true;
                    this.DialogResult = true;
                    this.Close();
                }
                catch (Exception ex)
                {
                    logger.Error("btnFinish_Click:" + ex.Message);
                }
            
        }

        /// <summary>
        /// Sends a newly chosen device to the API and to both stored settings. Choosing the id
        /// already held in mic does nothing, so a programmatic reselect does not call SetMicDevice
        /// again.
        /// </summary>
        private void cbo_audiocapital_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (cbo_audiocapital.ItemsSource == null)
                {
                    this.automix.Value = 0;
                    return;
                }

                var cbo = sender as ComboBox;

                if (cbo.SelectedValue != null)
                {
                    if (mic != null && cbo.SelectedValue.ToString().Equals(mic))
                    {
                        return;
                    }
                    mic = cbo.SelectedValue.ToString();
                    currentDevice.CurrentMicrophone = mic;
                    microphoneSettings.MicId = mic;

                    evnevexCatureApi.SetMicDevice(mic);
                }
            }
            catch (Exception ex)
            {
                logger.Error("cbo_audiocapital_SelectionChanged:" + ex.Message);
            }
        }

        public void IsAllowClick(bool flag)
        {
        }
        /// <summary>
        /// isClosing is set first to block re-entry. Then the final mic id is saved and fnSave
        /// runs, and the handlers are detached so later API events no longer reach this window.
        /// SetMic(null) comes last.
        /// </summary>
        public void CloseBefore()
        {
            isClosing = true;
            currentDevice.CurrentMicrophone = mic;
            fnSave?.Invoke();
            evnevexCatureApi.IsConnectionMic -= EvnevexCatureApi_IsConnectionMic;
            evnevexCatureApi.OnDefaultDeviceChanged -= EvnevexCatureApi_OnDefaultDeviceChanged;
            evnevexCatureApi.MicValume -= OnMicValume;
            evnevexCatureApi.SetMic(null);
        }

        /// <summary>
        /// Back button: DialogResult true with isResult false sends TestHelp back to the speaker
        /// step.
        /// </summary>
        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            if (isClosing)
                return;
            this.CloseBefore();
            isResult = false;
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Close button: DialogResult false makes TestHelp end the whole test.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isClosing)
                    return;
                this.CloseBefore();
                this.DialogResult = false;
                this.Close();
            }
            catch (Exception ex)
            {
                logger.Error("btnClose_Click:" + ex.Message);
            }
        }

        /// <summary>
        /// Calls the native SetDefaultAudioSource from EvnevexCapture.dll; an exception from the
        /// call is logged.
        /// </summary>
        private void lblc_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                SetDefaultAudioSource();
            }
            catch (Exception ex)
            {
                logger.Error("lblc_PreviewMouseLeftButtonUp:" + ex.Message);
            }


        }

        /// <summary>
        /// Lets the title area drag the window, except when the press started on the close button.
        /// </summary>
        private void Title_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)// 用来判断是否按下鼠标左键
            {
                if (e.OriginalSource != this.btnClose)
                    DragMove();
            }
        }
    }
}
