/*
 * Microphone test panel that runs the chosen microphone through the capture API together with the
 * current speaker, shows its level on a meter and sets its volume from a slider. InitParams must
 * come first, supplying the API, the shared CurrentDevices and MicrophoneSettings objects and a
 * save callback. StartRecord frees the live microphone and speaker, subscribes to level and plug
 * events and loads both device lists. Choosing a microphone then runs the blocking StartTestMicEx
 * on a pool thread. StopMicTest waits on the hasStop flag shared with that thread. Close stops the
 * test, unsubscribes, saves and returns the devices to live use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using System.Runtime.ExceptionServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using jaltatro.CommonWindow;
using jaltatro.Common;
using jaltatro.Help;
using log4net;
using jaltatro.Entity;
using jaltatro.Entity.Com;

namespace jaltatro.CourseSub.DeviceTest.DeviceUserControl
{
    /// <summary>
    /// MicrophoneSet.xaml 的交互逻辑
    /// </summary>
    public partial class MicrophoneSet : UserControl
    {
        private ILog logger = LogManager.GetLogger("MicrophoneSet");
        /// <summary>
        /// Microphones as key and name pairs from the capture API. The list is replaced by a new
        /// one on each reload and bound as the combo's ItemsSource.
        /// </summary>
        List<ComEntity> microphoneList = new List<ComEntity>();
        /// <summary>
        /// Key of the selected microphone. It is seeded from currentDevice in InitParams and set to
        /// null when no microphone is found.
        /// </summary>
        private string currentMicrophone;

        private string currSpkName;
        /// <summary>
        /// Resolved speaker for the test; a null ID means there is no usable speaker, which stops
        /// or prevents any test.
        /// </summary>
        private string currSpkId;
        /// <summary>
        /// Shared with the background test task: it is false from StartMicTest until StartTestMicEx
        /// returns, and StopMicTest polls it to learn that the test has ended.
        /// </summary>
        public bool hasStop = true;
        /// <summary>
        /// Last level received from MicValum. It stays at -1 until the first callback and is used
        /// to drop repeated values.
        /// </summary>
        private int lastMicVolumn = -1;

        private bool isStartClass;
        private Help.EvnevexCaptureApi evnevexCatureApi;
        private CurrentDevices currentDevice;
        private Action fnSave;
        private MicrophoneSettings micSettings;
        public MicrophoneSet()
        {
            try
            {
                InitializeComponent();
                Loaded += MicrophoneSet_Loaded;
            }
            catch (Exception ex)
            {
                logger.Error("MicrophoneSet ctr Error " + ex.Message, ex);
            }
        }

        public void InitParams(bool isStartClass, Help.EvnevexCaptureApi evnevexCatureApi, CurrentDevices currentDevice, MicrophoneSettings micSettings, Action fnSave)
        {
            this.isStartClass = isStartClass;
            this.evnevexCatureApi = evnevexCatureApi;
            this.currentDevice = currentDevice;
            this.fnSave = fnSave;
            this.micSettings = micSettings;
            // Everything below and every handler dereference currentDevice and the API, so this
            // must run before Loaded.
            this.currentMicrophone = this.currentDevice.CurrentMicrophone;
            // Maps the stored 0–100 volume to the slider's scale, so 80 becomes 0.8. If the slider
            // value changes, sliderV_ValueChanged writes it back, but it does not reach the device
            // while microphoneList is still empty.
            this.sliderV.Value = this.currentDevice.MicrophoneVolume / 100.0;
        }

        private void GetMicList()
        {
            microphoneList.Clear();
            microphoneList = evnevexCatureApi.GetMicrophoneList();
        }

        private void MicrophoneSet_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                LoadCurrentSpk();
            }
            catch(Exception ex)
            {
                logger.Error("MicrophoneSet_Loaded:" + ex.Message, ex);
            }
        }

        private void LoadCurrentSpk()
        {
            // Looks up currentDevice.CurrentSpeaker by key in the API's speaker list. An empty
            // list or no match clears currSpkId and currSpkName and shows placeholder text.
            List<ComEntity> spkList = evnevexCatureApi.GetSpeakerList();
            if(spkList == null || spkList.Count == 0)
            {
                currSpkId = null;
                currSpkName = null;
                this.txtCurrSpkName.Text = "无扬声器";
                this.txtCurrSpkName.ToolTip = "";
                return;
            }

            ComEntity spk = spkList.FirstOrDefault(s => s.Key == this.currentDevice.CurrentSpeaker);
            if(spk != null)
            {
                currSpkId = spk.Key;
                currSpkName = spk.Value;
                this.txtCurrSpkName.Text = this.currSpkName;
                this.txtCurrSpkName.ToolTip = this.currSpkName;
            }
            else
            {
                currSpkId = null;
                currSpkName = null;
                this.txtCurrSpkName.Text = "无扬声器";
                this.txtCurrSpkName.ToolTip = "";
            }
        }

        /// <summary>
        /// 开始录制
        /// </summary>
        public void StartRecord()
        {
            try
            {
                // Releases the microphone from live use and, during class, the speaker too, so the
                // test can use them; Close restarts both.
                if (currentDevice.MicrophoneIsOpen)
                {
                    evnevexCatureApi.StopMic();
                }
                if (isStartClass)
                {
                   evnevexCatureApi.StopSpk();//关闭已有的扬声器
                }
                // These handlers are removed again in StopRecord and in Close.
                evnevexCatureApi.MicValum += EvnevexCatureApi_MicValum;
                evnevexCatureApi.IsConnectionMic += EvnevexCatureApi_IsConnectionMic;
                evnevexCatureApi.IsConnectionSpk += EvnevexCatureApi_IsConnectionSpk;

                this.LoadCurrentSpk();
                // Selecting an item while loading raises cboMicList_SelectionChanged, which
                // applies the microphone and starts the test when a speaker is set.
                this.LoadMicrophoneList();

                this.lbSelf.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                logger.Error("StartRecord:" + ex.Message, ex);
            }

        }

        /// <summary>
        /// SDK回调：麦克风插拔状态改变
        /// </summary>
        /// <param name="isConnect"></param>
        /// <param name="mic"></param>
        private void EvnevexCatureApi_IsConnectionMic(bool isConnect, string mic)
        {
            // The reload touches UI elements, so it is queued on the Dispatcher rather than run on
            // the callback's thread.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                LoadMicrophoneList();
            }), null);
        }

        private void EvnevexCatureApi_IsConnectionSpk(bool isConnect, string mic)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Remembers whether a speaker existed before the reload, so that a speaker being
                // plugged back in can be detected.
                var lastCurrSpkId = this.currSpkId;
                this.LoadCurrentSpk();
                // Losing the speaker stops the test. Going from no speaker to a speaker while a
                // microphone is chosen restarts it, stopping any running test first.
                if(evnevexCatureApi.SpeakerListCount == 0 || string.IsNullOrEmpty(this.currSpkId))
                {
                    this.StopMicTest();
                    return;
                }
                if (string.IsNullOrEmpty(lastCurrSpkId) && !string.IsNullOrEmpty(this.currentMicrophone))
                {
                    if (!this.hasStop)
                    {
                        StopMicTest();
                    }
                    this.StartMicTest(this.currentMicrophone, this.currSpkId, this.currSpkName);
                }
            }), null);
        }

        /// <summary>
        /// 开始检测麦克风
        /// </summary>
        /// <param name="lpMic"></param>
        /// <param name="spkId"></param>
        /// <param name="spkName"></param>
        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        private void StartMicTest(string lpMic, string spkId, string spkName)
        {
            logger.Info($"StartMicTest...开始, mic={lpMic}, spkId={spkId}, spkName={spkName}");
            // Set before the task starts, so a StopMicTest called right away waits for the native
            // call instead of returning at once; the retry counter is reset as well.
            this.hasStop = false;
            this.testStopCount = 0;

            Task.Run(() =>
            {
                try
                {
                    long t = DateTimeUtils.GetTimestamp(DateTime.Now);
                    logger.Info($"StartTestMic Start t={t},mic={lpMic}");
                    // This call blocks until the test is stopped, so it runs on a pool thread, and
                    // hasStop goes back to true only after it returns.
                    int result = EvnevexCaptureApi.StartTestMicEx(lpMic, spkId, spkName);
                    hasStop = true;
                    logger.Info($"StartTestMic End: return={result}, t={t}");
                }
                catch (Exception ex)
                {
                    logger.Error("StartTestMic Error:" + ex.Message, ex);
                }
            });
            this.Focus();
        }

        /// <summary>
        /// Pass counter for the retry loop in StopMicTest.
        /// </summary>
        private int testStopCount = 0;

        /// <summary>
        /// 停止检测麦克风
        /// </summary>
        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        private void StopMicTest()
        {
            try
            {
                logger.Info("StopMicTest Start...");

                testStopCount = 0;
                // Calls StopTestMic repeatedly, sleeping 100 ms between checks, until the
                // background task reports that the test has ended. After 101 passes, roughly 10 s
                // plus call time, it gives up and logs. The calling thread is blocked throughout.
                do
                {
                    DateTime start = DateTime.Now;
                    EvnevexCaptureApi.StopTestMic();
                    string str = string.Format("EvnevexCaptureApi.StopTestMic耗时：{0}ms",
                        (DateTime.Now - start).TotalMilliseconds);
                    logger.Info(str);

                    // When no test is running, hasStop is already true, so the loop ends after a
                    // single StopTestMic call.
                    if (this.hasStop)
                    {
                        break;
                    }

                    System.Threading.Thread.Sleep(100);
                    if (this.hasStop)
                    {
                        break;
                    }

                    testStopCount++;
                } while (testStopCount <= 100);
                if(testStopCount > 100)
                {
                    logger.Info("StopMicTest: 长时间结束麦克风测试失败！");
                }
                logger.Info("StopMicTest End...");
            }
            catch (Exception ex)
            {
                logger.Error("StopMicTest Error:" + ex.Message);
            }
        }

        /// <summary>
        /// 停止录制
        /// </summary>
        public void StopRecord()
        {
            try
            {
                StopMicTest();

                // Detaches the handlers attached in StartRecord.
                evnevexCatureApi.MicValum -= EvnevexCatureApi_MicValum;
                evnevexCatureApi.IsConnectionMic -= EvnevexCatureApi_IsConnectionMic;
                evnevexCatureApi.IsConnectionSpk -= EvnevexCatureApi_IsConnectionSpk;
            }
            catch (Exception ex)
            {
                logger.Error("StopRecord:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 加载麦克风列表
        /// </summary>
        private void LoadMicrophoneList()
        {
            try
            {
                GetMicList();
                if (microphoneList.Count > 0)
                {
                    // Setting ItemsSource to null first makes the combo rebind to the new list.
                    this.cboMicList.ItemsSource = null;
                    this.cboMicList.ItemsSource = microphoneList;
                    // Reselects the previous microphone by key, falling back to the first entry
                    // when it is gone or none was chosen.
                    if (currentMicrophone != null)
                    {
                        this.cboMicList.SelectedItem = microphoneList.FirstOrDefault(q => q.Key == currentMicrophone);
                        if (this.cboMicList.SelectedItem == null)
                        {
                            this.cboMicList.SelectedIndex = 0;
                        }
                    }
                    else
                    {
                        this.cboMicList.SelectedIndex = 0;
                    }

                }
                else
                {
                    // With no microphones, the meter is zeroed, the selection is forgotten and any
                    // running test is stopped.
                    this.cboMicList.ItemsSource = null;
                    this.pLevel.Volume = 0;
                    currentMicrophone = null;
                    StopMicTest();
                }
            }
            catch (Exception ex)
            {
                logger.Error("LoadMicrophoneList:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 选择改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cboMicList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox cboValue = sender as ComboBox;
                // Ignores the empty selection that appears while ItemsSource is being reset.
                if (cboValue.SelectedIndex >= 0 && cboValue.SelectedValue != null)
                {
                    string selectMic = cboValue.SelectedValue.ToString();
                    currentMicrophone = selectMic;
                    // The new key is pushed to currentDevice, micSettings and the capture API
                    // before the slider volume is reapplied to it.
                    currentDevice.CurrentMicrophone = this.currentMicrophone;
                    this.micSettings.MicId = this.currentMicrophone;
                    evnevexCatureApi.SetMic(currentMicrophone);//设置麦克风
                    this.pLevel.Volume = 0;
                    SetMicVolume((float)sliderV.Value);
                    // A running test is stopped before a new one starts with the new microphone;
                    // without a default speaker the user is told and no test starts.
                    if (!hasStop)
                    {
                        this.StopMicTest();
                    }

                    logger.Info("选择Mic：" + selectMic + ",开始检测");

                    LoadCurrentSpk();
                    if(string.IsNullOrEmpty(currSpkId))
                    {
                        EvnevexMessageBox.ShowDialog("还未设置默认扬声器，无法检测麦克风", Window.GetWindow(this));
                    }
                    else
                    {
                        StartMicTest(currentMicrophone, currSpkId, currSpkName);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("cboMicList_SelectionChanged:" + ex.Message, ex);
            }
        }

        private void EvnevexCatureApi_MicValum(int v, int id)
        {
           // Consecutive duplicate levels are dropped on the callback thread before any Dispatcher
           // work is queued.
           if (id == 73)//只测麦克风音量
            {
                if(this.lastMicVolumn < 0)
                {
                    this.lastMicVolumn = v;//第一次
                }
                else if(this.lastMicVolumn == v)
                {
                    return;//重复的值，不处理
                }
                this.lastMicVolumn = v;

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        if(this.pLevel.Volume != v)
                        {
                            this.pLevel.Volume = v;
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Error("EvnevexCatureApi_MicValum:" + ex.Message, ex);
                    }
                }));
            }
        }
        /// <summary>
        /// 麦克风音量改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void sliderV_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                float vol = (float)e.NewValue;//麦克风音量值，范围 [0,1]
                int volInt = (int)(vol * 100);//麦克风音量值，范围 [0,100]
                currentDevice.MicrophoneVolume = volInt;//设置麦克风音量值，范围 [0,100]
                // The 0–100 value is always stored on currentDevice, truncated so that 0.756 gives
                // 75, but the device is touched only once a list is loaded and a microphone is
                // selected.
                if (microphoneList != null && !string.IsNullOrEmpty(currentMicrophone) && microphoneList.Count > 0)
                {
                    SetMicVolume(vol);
                }
            }
            catch (Exception ex)
            {
                logger.Error("sliderV_ValueChanged:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 设置当前麦克风音量及变音值
        /// </summary>
        /// <param name="vol"></param>
        private void SetMicVolume(float vol)
        {
            float extend = 0f;
            // Values up to 1 set plain volume with extend 0. Above 1, the excess is divided by 0.3
            // and snapped to 1 once it passes 0.9. Examples: 1.15 gives 0.5, 1.25 gives about
            // 0.83, and 1.28 gives about 0.93, which becomes 1.
            if (vol > 1f)
            {
                //vol的范围 [0,2]
                extend = (vol - 1f) / 0.3f;
                if (extend > 0.9f)
                {
                    extend = 1f;
                }
            }

            // Applies the volume and extend values to the current microphone through
            // currentDevice.DeviceMicFlow.
            bool b = this.evnevexCatureApi.SetDeviceV(currentDevice.DeviceMicFlow, vol,
                extend, currentMicrophone);
        }

        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        public void Close()
        {
            try
            {
                // Order matters: the test ends, the final microphone is written back, the handlers
                // are detached, fnSave runs, and only then are the devices that StartRecord
                // released handed back to live use.
                StopRecord();
                this.currentDevice.CurrentMicrophone = this.currentMicrophone;
                this.micSettings.MicId = this.currentMicrophone;

                evnevexCatureApi.MicValum -= EvnevexCatureApi_MicValum;
                evnevexCatureApi.IsConnectionMic -= EvnevexCatureApi_IsConnectionMic;
                evnevexCatureApi.IsConnectionSpk -= EvnevexCatureApi_IsConnectionSpk;

                this.fnSave?.Invoke();

                if (currentDevice.MicrophoneIsOpen)
                {
                    // Restarts with currentDevice.CurrentMicrophone, which now holds the
                    // microphone chosen in this panel.
                    this.evnevexCatureApi.StartMic(currentDevice.CurrentMicrophone);
                }
                
                if (isStartClass)
                {
                    this.evnevexCatureApi.StartSpk(currentDevice.CurrentSpeaker);
                }
            }
            catch(Exception ex)
            {
                logger.Error("Close:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 尝试修复麦克风
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnRepair_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //If the input audio format doesn't match or can't be used by us, we will
                //rewrite the settings to something we can use.
                //解决外置麦克风  采样率不匹配问题
                if (!String.IsNullOrEmpty(this.currentMicrophone))
                {
                    // Asks the API to set the microphone's format to 48000 Hz. A result of 0 is
                    // reported as a failure, but the meter is reset and the test restarted either
                    // way.
                    int b = EvnevexCaptureApi.SetAudioDeviceFormat(this.currentMicrophone, 48000);

                    this.pLevel.Volume = 0;
                    if (b == 0)
                    {
                        EvnevexMessageBox.ShowOk("修复失败", Window.GetWindow(this), true);
                    }

                    if (!hasStop)
                    {
                        this.StopMicTest();
                    }

                    // Re-resolves the speaker first, because a test needs a speaker ID.
                    LoadCurrentSpk();
                    if(string.IsNullOrEmpty(this.currSpkId))
                    {
                        EvnevexMessageBox.ShowDialog("还未设置默认扬声器，无法检测麦克风", Window.GetWindow(this));
                    }
                    else
                    {
                        logger.Info("mic修复后重新检测");
                        StartMicTest(currentMicrophone, currSpkId, currSpkName);
                    }
                    
                }
            }
            catch (Exception ex)
            {
                logger.Error("尝试修复麦克风异常:" + ex.Message, ex);
            }
        }
    }
}
