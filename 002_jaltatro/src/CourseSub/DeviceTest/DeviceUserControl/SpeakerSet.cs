/*
 * Lets the user pick the playback device and its volume, and try to repair the chosen device.
 * InitParams must run before the control loads, because the Loaded handler subscribes to the
 * capture API's device events and fills the combo box. Device events and LoadSpeakList feed the
 * combo box, and its SelectionChanged handler pushes each new choice to the API, the shared
 * CurrentDevices and the speaker settings. Close writes the last choice back, calls the save
 * callback and removes the event handlers.
 */
using jaltatro.Common;
using jaltatro.CommonWindow;
using jaltatro.CourseSub.DeviceTest.DeviceUserControl.UC;
using jaltatro.Entity;
using jaltatro.Help;
using log4net;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace jaltatro.CourseSub.DeviceTest.DeviceUserControl
{
    /// <summary>
    /// 扬声器设置
    /// </summary>
    public partial class SpeakerSet : UserControl
    {
        ILog logger = LogManager.GetLogger("SpeakerSet");
        public SpeakerSet()
        {
            this.InitializeComponent();
            this.Loaded += SpeakerSet_Loaded;
        }

        /// <summary>
        /// Id of the device last taken from the combo box. It is cleared when no devices are found,
        /// and Close and the repair button read it.
        /// </summary>
        string spk = null;
        private bool isStartClass;

        EvnevexCaptureApi evnevexCatureApi;
        CurrentDevices currentDevice;
        System.Collections.Generic.List<Entity.Com.ComEntity> speakerList = new System.Collections.Generic.List<Entity.Com.ComEntity>();
        Action fnSave;
        SpeakerSettings spkSettings;
        TestTabWindow parentWindow;

        /// <summary>
        /// Must be called before the Loaded event, which relies on evnevexCatureApi and
        /// currentDevice being set. The slider starts from the stored volume.
        /// </summary>
        public void InitParams(bool isStartClass, EvnevexCaptureApi evnevexCatureApi, CurrentDevices currentDevice, SpeakerSettings spkSettings, Action fnSave)
        {
            this.isStartClass = isStartClass;
            this.evnevexCatureApi = evnevexCatureApi;
            this.currentDevice = currentDevice;
            this.fnSave = fnSave;
            this.spkSettings = spkSettings;
            sliderSpaker.Value = currentDevice.SpeakerVolume;
        }

        /// <summary>
        /// Replaces speakerList with the list returned by the API, so later lookups use the newest
        /// device set.
        /// </summary>
        private void GetSpeakerList()
        {
            speakerList.Clear();
            speakerList = evnevexCatureApi.GetSpeakerList();
        }

        /// <summary>
        /// Both arguments are ignored; any connection change just reloads the list. BeginInvoke
        /// moves the reload onto the UI thread, since the combo box may only be touched there.
        /// </summary>
        private void EvnevexCatureApi_IsConnectionSpk(bool isConnect, string mic)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                LoadSpeakList();
            }), null);
        }

        /// <summary>
        /// Stays the live mode unless the hosting window is a TestTabWindow, whose LiveMode then
        /// replaces it. It takes part in deciding whether a new speaker is started.
        /// </summary>
        int liveMode = Const.LIVE_MODE_LIVE;
        /// <summary> 
        /// 窗体加载 
        /// </summary> 
        private void SpeakerSet_Loaded(object sender, RoutedEventArgs e)
        {
            // Handlers are removed before being added, so a control that loads more than once
            // keeps a single subscription to each event.
            evnevexCatureApi.IsConnectionSpk -= EvnevexCatureApi_IsConnectionSpk;
            evnevexCatureApi.OnDefaultDeviceChanged -= EvnevexCatureApi_OnDefaultDeviceChanged;

            evnevexCatureApi.IsConnectionSpk += EvnevexCatureApi_IsConnectionSpk;
            evnevexCatureApi.OnDefaultDeviceChanged += EvnevexCatureApi_OnDefaultDeviceChanged;

            Window parent = Window.GetWindow(this);
            if (parent != null && parent is TestTabWindow)
            {
                parentWindow = parent as TestTabWindow;
                this.liveMode = (parentWindow as TestTabWindow).LiveMode;
            }
            LoadSpeakList();
        }

        /// <summary>
        /// 默认设备改变时
        /// </summary>
        private void EvnevexCatureApi_OnDefaultDeviceChanged(int deviceFlow, string devId)
        {
            try
            {
                logger.Info(" 默认设备改变时deviceFlow：" + deviceFlow + "devId" + devId);

                //0：“eRender”设备为输出数据流的音频渲染设备,扬声器
                if (deviceFlow == 0)
                {
                    // The combo box is only touched on the UI thread.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        //现在选择的和说明的一致，无须在改变
                        if (cboSpeaker.SelectedValue != null && cboSpeaker.SelectedValue.ToString().Equals(devId))
                        {
                            return;
                        }

                        if (speakerList.Count > 0)
                        {
                            var spk = speakerList.FindIndex(s => s.Key == devId);
                            if (spk >= 0)
                            {
                                if (cboSpeaker.SelectedIndex != spk)
                                {
                                    // Changing SelectedIndex raises cboSpeaker_SelectionChanged,
                                    // which stores the device as the current speaker.
                                    cboSpeaker.SelectedIndex = spk;
                                }
                            }
                            else
                            {
                                logger.Info("默认设备改变时列表没有找到设备");
                            }
                        }
                    }));
                }

            }
            catch (Exception ex)
            {
                logger.Error("OnDefaultDeviceChanged Error:" + ex.Message, ex);
            }
        }


        /// <summary>
        /// With no devices the "none" panel is shown and spk is cleared. Otherwise the box is
        /// rebound, and the current speaker is selected if it is still in the list, else the first
        /// entry.
        /// </summary>
        private void LoadSpeakList()
        {
            try
            {
                GetSpeakerList();
                if (speakerList.Count == 0)
                {
                    spNo.Visibility = Visibility.Visible;
                    spYes.Visibility = Visibility.Collapsed;
                    spk = null;
                }
                else
                {
                    spNo.Visibility = Visibility.Collapsed;
                    spYes.Visibility = Visibility.Visible;
                    cboSpeaker.Visibility = Visibility.Visible;
                    // Setting ItemsSource to null first forces the box to rebind. The selection
                    // handler that this triggers returns at once, because ItemsSource is null.
                    cboSpeaker.ItemsSource = null;
                    cboSpeaker.ItemsSource = speakerList;
                    if (currentDevice.CurrentSpeaker != null)
                    {
                        cboSpeaker.SelectedItem = speakerList.FirstOrDefault(q => q.Key == currentDevice.CurrentSpeaker);
                        if (cboSpeaker.SelectedItem == null)
                        {
                            cboSpeaker.SelectedIndex = 0;
                        }
                    }
                    else
                    {
                        cboSpeaker.SelectedIndex = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("LoadSpeakList:" + ex.Message);
            }
        }

        #region cbo选择改变
        /// <summary>
        /// The chosen value is always kept in spk. The API, CurrentDevices and settings are only
        /// updated when it differs from the current speaker.
        /// </summary>
        private void cboSpeaker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cboSpeaker.ItemsSource == null)
            {
                return;
            }
            var cbo = cboSpeaker;
            if (cbo.SelectedIndex >= 0 && cbo.SelectedValue != null)
            {
                string _spk = cbo.SelectedValue.ToString();
                spk = _spk;//存储一下以便以后用

                if (currentDevice.CurrentSpeaker == spk)
                {
                    return;
                }

                currentDevice.CurrentSpeaker = spk;
                spkSettings.SpkId = spk;

                logger.Info("设置扬声器为：" + currentDevice.CurrentSpeaker);
                evnevexCatureApi.SetSpk(spk);

                // The speaker is only started right away in live mode, for the main teacher, once
                // class has started. Otherwise only SetSpk is called.
                if (this.liveMode == Const.LIVE_MODE_LIVE && TestTabWindow.IsMainTeacher && isStartClass)
                {
                    evnevexCatureApi.StartSpk(spk);
                }
                // Setting the system default is queued on the dispatcher, so it runs after the
                // selection change has finished.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    logger.Info("修改系统默认扬声器为：" + currentDevice.CurrentSpeaker);
                    evnevexCatureApi.SetDefaultAudioDeviceSafe(spk);
                }), null);
            }
        }
        #endregion

        /// <summary>
        /// Writes back spk even when it is null, which happens after an empty device list. It then
        /// saves and unsubscribes, so later API events no longer reach this control.
        /// </summary>
        public void Close()
        {
            currentDevice.CurrentSpeaker = spk;
            spkSettings.SpkId = spk;
            fnSave?.Invoke();
            evnevexCatureApi.IsConnectionSpk -= EvnevexCatureApi_IsConnectionSpk;
            evnevexCatureApi.OnDefaultDeviceChanged -= EvnevexCatureApi_OnDefaultDeviceChanged;
        }

        /// <summary>
        /// Static event, so its handlers receive volume changes from any SpeakerSet instance.
        /// </summary>
        public delegate void TSetSpkV(int v);
        public static event TSetSpkV SetSpkV;
        /// <summary> 
        /// 快捷切换扬声器音量 
        /// </summary> 
        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                // The slider value is truncated, so 37.8 is stored as 37.
                int v = (int)e.NewValue;
                currentDevice.SpeakerVolume = v;
                SetSpkV?.Invoke(currentDevice.SpeakerVolume);
            }
            catch (Exception ex)
            {
                logger.Error("sliderV_ValueChanged:" + ex.Message);
            }
        }
        public delegate void OnSpeakerRepairedHandler(string currSpkId, string currSpkName);
        public static event OnSpeakerRepairedHandler OnSpeakerRepaired;

        /// <summary>
        /// Does nothing when no speaker is selected. A return of 0 from SetAudioDeviceFormat is
        /// shown as a failed repair. Any other result raises OnSpeakerRepaired with the device id
        /// and the name found in speakerList.
        /// </summary>
        private void BtnRepair_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(spk))
                {
                    int re = EvnevexCaptureApi.SetAudioDeviceFormat(spk, 48000);
                    if (re == 0)
                    {
                        EvnevexMessageBox.ShowOk("修复失败", Window.GetWindow(this), true);
                    }
                    else
                    {
                        var spkblk = this.speakerList.Find(s => s.Key == spk);
                        if (spkblk != null)
                        {
                            OnSpeakerRepaired?.Invoke(spk, spkblk.Value);
                        }
                        else
                        {
                            logger.Info("BtnRepair_Click：无法在列表里找到" + spk + "的扬声器");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("尝试修复扬声器播放异常:" + ex.Message, ex);
            }
        }
    }
}
