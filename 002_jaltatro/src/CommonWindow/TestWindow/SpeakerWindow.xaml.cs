/*
 * Runs the speaker step of the device test as a modal window. It lists playback devices from the
 * shared capture API, plays a bundled test file through a native player on the chosen device, lets
 * the user set the volume and shows the live output level. Loaded checks for Data/test.mp3, fills
 * the list, creates the player and opens the file; after that the player's message callback drives
 * playback on the UI thread. A selection change saves the device id and routes output to it in
 * both the player and the capture API. CloseBefore saves, detaches the API events, stops the
 * capture speaker and closes the player; it runs from a button or from the Closed event.
 */
using JalbeLio;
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
    /// SpeakerWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SpeakerWindow : Window
    {
        /// <summary>
        /// Full path of the test audio, built from the application base directory in the
        /// constructor.
        /// </summary>
        private string musicPath;

        private ILog logger = LogManager.GetLogger("SpeakerWindow");

        [DllImport("EvnevexCapture.dll", CharSet = CharSet.Unicode)]
        public static extern int SetDefaultAudioSource();

        /// <summary>
        /// Volume passed to VolumeEx. It is 128 until Loaded replaces it with
        /// CurrentDevices.SpeakerVolume, and it then follows the slider so that Play can reapply
        /// it.
        /// </summary>
        private int currVol = 128;

        private bool isClosing = false;

        /// <summary>
        /// Id of the selected playback device; it is written back to CurrentDevices and passed to
        /// SetSpk when the window closes.
        /// </summary>
        private string spk = null;

        public bool isResult = false;

        /// <summary>
        /// Native player handle. It stays IntPtr.Zero until InitEvnevexPlay runs, and every wrapper
        /// in the player region passes it through.
        /// </summary>
        private IntPtr playerHandle = IntPtr.Zero;
        /// <summary>
        /// Kept in a field so the delegate handed to the native player stays reachable as long as
        /// the window does, since native code may call it after CreateEvnevexPlayerEx returns.
        /// </summary>
        private TPrintfMessage printfMessage;

        private EvnevexCaptureApi evnevexCatureApi;
        private CurrentDevices currentDevice;
        private Action fnSave;
        private SpeakerSettings spkSettings;

        private List<ComEntity> speakerList = new List<ComEntity>();

        /// <summary>
        /// 上次更新音频的时间
        /// </summary>
        DateTime lastSpkVolumeTime = DateTime.Now;

        public SpeakerWindow(EvnevexCaptureApi evnevexCatureApi, CurrentDevices currentDevice, SpeakerSettings spkSettings, Action fnSave)
        {
            InitializeComponent();

            this.evnevexCatureApi = evnevexCatureApi;
            this.currentDevice = currentDevice;
            this.fnSave = fnSave;
            this.spkSettings = spkSettings;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            printfMessage = new TPrintfMessage(BztprintfMessage);
            this.evnevexCatureApi.IsConnectionSpk += EvnevexCatureApi_IsConnectionSpk;
            this.evnevexCatureApi.SpkValume += EvnevexCatureApi_SpkValume;
            this.evnevexCatureApi.OnDefaultDeviceChanged += EvnevexCatureApi_OnDefaultDeviceChanged;

            musicPath = AppDomain.CurrentDomain.BaseDirectory + "Data/test.mp3";
            this.Loaded += SpeakerWindow_Loaded;
            // Covers closes that skip the three buttons. When a button has already run
            // CloseBefore, isClosing turns this into a no-op.
            this.Closed += (s, e) =>
            {
                try
                {
                    if (!isClosing)
                        this.CloseBefore();
                }
                catch (Exception ex)
                {
                    logger.Error("SpeakerWindow_Closed:" + ex.Message);
                }
            };
        }
        /// <summary>
        /// Empties the previous list instance before the field is replaced with the API's new list.
        /// </summary>
        private void GetSpeakerList()
        {
            speakerList.Clear();
            speakerList = evnevexCatureApi.GetSpeakerList();
        }

        private void SpeakerWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // A missing file shows a notice, keeps the saved speaker id in spk so CloseBefore
            // writes back the same value, and returns without loading devices or creating the
            // player.
            if (!System.IO.File.Exists(musicPath))
            {
                EvnevexMessageBox.ShowDialog("播放文件不存在，需要下载", this);
                spk = currentDevice.CurrentSpeaker;
                return;
            }
            LoadSpeakList();
            // The player handle must exist before OpenFile uses it, so InitEvnevexPlay runs first.
            InitEvnevexPlay();
            OpenFile(musicPath);
            this.currVol = currentDevice.SpeakerVolume;
            // Setting the slider raises sliderV_ValueChanged when the value changes, which applies
            // the volume to the player and stores it again.
            this.sliderSpaker.Value = currVol;
        }

        /// <summary>
        /// A device was connected or removed, so the list is rebuilt on the UI thread; the device
        /// argument is not used.
        /// </summary>
        private void EvnevexCatureApi_IsConnectionSpk(bool isConnect, string mic)
        {

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.LoadSpeakList();
            }), null);
        }

        /// <summary>
        /// Mirrors a default playback-device change. It returns early when the combo box already
        /// shows devId, selects the matching item when there is one, and only logs when devId is
        /// missing from a non-empty list.
        /// </summary>
        private void EvnevexCatureApi_OnDefaultDeviceChanged(int deviceFlow, string devId)
        {
            try
            {
                if (deviceFlow == 0)//播放设备
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (this.cboSpeaker.SelectedValue != null && this.cboSpeaker.SelectedValue.ToString().Equals(devId))
                        {
                            return;
                        }
                        if (this.speakerList.Count > 0)
                        {
                            int i = this.speakerList.FindIndex(s => s.Key == devId);
                            if (i >= 0)
                            {
                                if (this.cboSpeaker.SelectedIndex != i)
                                {
                                    // The new index raises cboSpeaker_SelectionChanged, which
                                    // updates spk and the saved settings.
                                    this.cboSpeaker.SelectedIndex = i;
                                    //在服务端改变不需要触发bztCatureApi.SetDefaultAudioDevice
                                }
                            }
                            else
                            {
                                this.logger.Info("默认设备改变时列表没有找到设备");
                            }
                        }
                    }), null);
                }
            }
            catch (Exception ex)
            {
                this.logger.Error("OnDefaultDeviceChanged Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Rebuilds the combo box and switches between the found and not-found panels. It sets the
        /// static TestHelp.SpkIsUse, which TestResultWindow reads later, and clears spk when no
        /// device exists.
        /// </summary>
        private void LoadSpeakList()
        {
            try
            {
                this.GetSpeakerList();
                if (speakerList.Count > 0)
                {
                    // Nulling ItemsSource first forces a rebind, and the selection handler ignores
                    // changes while it is null.
                    cboSpeaker.ItemsSource = null;
                    cboSpeaker.ItemsSource = speakerList;
                    if (currentDevice.CurrentSpeaker != null)
                    {
                        // A saved id that is not in the list leaves nothing selected.
                        cboSpeaker.SelectedItem = speakerList.FirstOrDefault(q => q.Key == currentDevice.CurrentSpeaker);
                    }
                    else
                    {
                        cboSpeaker.SelectedIndex = 0;
                    }
                    this.gdNo.Visibility = Visibility.Hidden;
                    this.gdYes.Visibility = Visibility.Visible;
                    TestHelp.SpkIsUse = true;
                }
                else
                {
                    this.gdYes.Visibility = Visibility.Hidden;
                    this.gdNo.Visibility = Visibility.Visible;
                    TestHelp.SpkIsUse = false;
                    spk = null;
                }
            }
            catch (Exception ex)
            {
                logger.Error("LoadSpeak:" + ex.Message);
            }

        }

        /// <summary>
        /// Callback from the native player, which may arrive off the UI thread, so the work is
        /// queued to the Dispatcher. isClosing is checked both before queuing and inside the queued
        /// action, because the window can start closing in between. Id 30 starts playback through
        /// Play, id 35 opens the test file again, and other ids are ignored.
        /// </summary>
        private void BztprintfMessage(int id, string message)
        {
            try
            {
                if (isClosing)
                    return;
                Action act = new Action(() =>
                {
                    try
                    {
                        if (isClosing)
                            return;
                        if (id == 30)
                            this.Play();
                        else if (id == 35)
                        {
                            if (isClosing)
                                return;
                            this.OpenFile(musicPath);
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Error("BztprintfMessage:" + ex.Message, ex);
                    }
                });
                this.Dispatcher.BeginInvoke(act);
            }
            catch(Exception ex)
            {
                logger.Error("BztprintfMessage:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Applies a newly chosen playback device; reselecting the id already in spk does nothing.
        /// </summary>
        private void cboSpeaker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cboSpeaker.ItemsSource == null)
                return;
            ComboBox cbo = sender as ComboBox;
            if ((cbo.SelectedValue != null))
            {
                if (spk != null && cbo.SelectedValue.ToString().Equals(spk))
                {
                    return;
                }
                spk = cbo.SelectedValue.ToString();

                currentDevice.CurrentSpeaker = spk;
                spkSettings.SpkId = spk;

                // The player's SetSpeaker takes the display name (Value), while StartSpk and
                // SetDefaultAudioDeviceSafe take the id (Key). If the id is not in speakerList,
                // the settings are still updated but no device call is made.
                var com = speakerList.FirstOrDefault(s => s.Key == spk);
                if (com != null)
                {
                    string spkName = com.Value;
                    this.SetSpeaker(spkName);
                    evnevexCatureApi.StartSpk(spk);
                    evnevexCatureApi.SetDefaultAudioDeviceSafe(spk);//防止阻塞UI
                }
            }
        }

        public void Pause()
        {
            this.PauseEx();
        }
        /// <summary>
        /// Reapplies state before starting: it resets the slider, routes the player to the current
        /// device by name, sets the volume and only then calls PlayEx.
        /// </summary>
        public void Play()
        {
            this.sliderSpaker.Value = currVol;
            var com = speakerList.FirstOrDefault(s => s.Key == spk);
            if (com != null)
            {
                string spkName = com.Value;
                this.SetSpeaker(spkName);
            }
            this.VolumeEx(currVol);
            this.PlayEx();
        }
        /// <summary>
        /// isClosing goes first so that queued player messages stop. Next the speaker id is saved,
        /// fnSave runs and SetSpk receives the final id. Then the three API handlers are detached
        /// and capture speaker output is stopped. The native player is closed last.
        /// </summary>
        public void CloseBefore()
        {
            isClosing = true;
            currentDevice.CurrentSpeaker = spk;
            fnSave?.Invoke();
            if (evnevexCatureApi != null)
            {
                evnevexCatureApi.SetSpk(spk);
            }
            evnevexCatureApi.IsConnectionSpk -= EvnevexCatureApi_IsConnectionSpk;
            evnevexCatureApi.SpkValume -= EvnevexCatureApi_SpkValume;
            evnevexCatureApi.OnDefaultDeviceChanged -= EvnevexCatureApi_OnDefaultDeviceChanged;
            evnevexCatureApi.StopSpk();
            this.ClosePlayer();
        }

        private void sliderV_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                // The slider value is truncated toward zero (127.8 becomes 127) before it is
                // applied and stored in CurrentDevices.
                int vol = (int)e.NewValue;
                currVol = vol;//缓存当前值，以防万一。
                this.VolumeEx(vol);
                currentDevice.SpeakerVolume = vol;
            }
            catch (Exception ex)
            {
                logger.Error("sliderV_ValueChanged:" + ex.Message);
            }
        }

        /// <summary>
        /// 音频更新
        /// </summary>
        /// <param name="v"></param>
        private void EvnevexCatureApi_SpkValume(int v)
        {
            try
            {
                // Throttles level updates to one every 500 ms and drops the readings in between;
                // the timestamp is updated on the calling thread after queuing.
                TimeSpan ts = DateTime.Now - lastSpkVolumeTime;
                if (ts.TotalMilliseconds >= 500)
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.spkVolume.SetVolume(v);
                    }), null);
                    lastSpkVolumeTime = DateTime.Now;
                }
            }
            catch (Exception)
            {

            }
        }
        //刷新Capture对象，使设备连接/断开时立刻生效，以便触发 OnDeviceChanged 事件
        private void lblSpeaker_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                SetDefaultAudioSource();
            }
            catch (Exception ex)
            {
                logger.Error("lblSpeaker_PreviewMouseLeftButtonUp:" + ex.Message);
            }
            
        }
        /// <summary>
        /// Close button: DialogResult false makes TestHelp end the test.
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
        /// Back button: DialogResult true with isResult false returns TestHelp to the camera step.
        /// </summary>
        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isClosing)
                    return;
                this.CloseBefore();
                isResult = false;
                this.DialogResult = true;
                this.Close();
            }
            catch (Exception ex)
            {
                logger.Error("btnPrevious_Click:" + ex.Message);
            }
        }

        /// <summary>
        /// Next button: DialogResult true with isResult true moves TestHelp on to the microphone
        /// step.
        /// </summary>
        private void btnNext_Click(object sender, RoutedEventArgs e)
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
                logger.Error("btnNext_Click:" + ex.Message);
            }
        }


        #region 播控引擎

        /// <summary>
        /// On .NET Framework this attribute lets the catch block receive corrupted-state
        /// exceptions, such as access violations raised inside the native player, which managed
        /// catch blocks do not otherwise get. Every wrapper in this region uses it and logs the
        /// failure instead of rethrowing.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public void InitEvnevexPlay()
        {
            try
            {
                // Registers printfMessage as the player's callback; the returned handle is used by
                // every later player call.
                playerHandle = EvnevexPlayerApi.CreateEvnevexPlayerEx(this.printfMessage);
            }
            catch (Exception ex)
            {
                logger.Error("InitEvnevexPlay:" + ex.Message, ex);
            }
        }

        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public void OpenFile(string filePath)
        {
            try
            {
                EvnevexPlayerApi.OpenAVFileEx(playerHandle, filePath);
            }
            catch (Exception ex)
            {
                logger.Error("OpenFile:" + ex.Message, ex);
            }
        }

        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public int SetSpeaker(string speakerName)
        {
            try
            {
                // Returns the native result, or 0 when the call throws.
                return EvnevexPlayerApi.SetAudioDeviceEx(playerHandle, speakerName);
            }
            catch (Exception ex)
            {
                logger.Error("SetSpeaker:" + ex.Message, ex);
                return 0;
            }
        }

        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public void VolumeEx(int vol)
        {
            try
            {
                EvnevexPlayerApi.SetPlayVolumeEx(playerHandle, vol);
            }
            catch (Exception ex)
            {
                logger.Error("VolumeEx:" + ex.Message, ex);
            }
        }

        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public void PauseEx()
        {
            try
            {
                EvnevexPlayerApi.PauseEx(playerHandle);
            }
            catch (Exception ex)
            {
                logger.Error("PauseEx:" + ex.Message, ex);
            }
        }

        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public void PlayEx()
        {
            try
            {
                EvnevexPlayerApi.PlayEx(playerHandle);
            }
            catch (Exception ex)
            {
                logger.Error("PlayEx:" + ex.Message, ex);
            }
        }

        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public void StopEx()
        {
            try
            {
                EvnevexPlayerApi.StopEx(playerHandle);
            }
            catch (Exception ex)
            {
                logger.Error("StopEx:" + ex.Message, ex);
            }
        }

        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public void CloseFile()
        {
            try
            {
                EvnevexPlayerApi.CloseAVFileEx(playerHandle);
            }
            catch (Exception ex)
            {
                logger.Error("CloseFile:" + ex.Message, ex);
            }
        }

        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public void ClosePlayer()
        {
            try
            {
                // Runs as the final step of CloseBefore.
                EvnevexPlayerApi.CloseEvnevexPlayerEx(playerHandle);
            }
            catch (Exception ex)
            {
                logger.Error("ClosePlayer:" + ex.Message, ex);
            }
        }
        #endregion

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
