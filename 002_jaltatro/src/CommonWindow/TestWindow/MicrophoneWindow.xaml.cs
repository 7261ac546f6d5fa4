/*
 * Lets the user choose a microphone and its volume while a level test runs, and then saves the
 * choice. On load it requires a current speaker; it then binds the microphone list, and each
 * selection sets the device on the API, applies the slider volume and starts StartMicTest on a
 * background task against the current speaker. Microphone plug events rebind the list; speaker
 * plug events stop the test or restart it once the speaker is back. Level callbacks drive the
 * VLeve meter. hasStop is shared between the background task and StopMicTest, which polls it.
 * CloseBefore detaches from the API, saves through fnSave and stops the test, while isClosing
 * keeps the buttons from closing twice.
 */
using jaltatro.Common;
using jaltatro.CourseSub.DeviceTest.DeviceUserControl.UC;
using jaltatro.Entity;
using jaltatro.Entity.Com;
using jaltatro.Help;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace jaltatro.CommonWindow.TestWindow
{
    /// <summary>
    /// 麦克风设置窗口逻辑
    /// </summary>
    public partial class MicrophoneWindow : Window
    {
        /// <summary>
        /// 日志模块
        /// </summary>
        private ILog logger = LogManager.GetLogger(nameof(MicrophoneWindow));
        /// <summary>
        /// Set by CloseBefore. Checked by the Closed handler, the buttons, the slider and lblMic so
        /// that none of them act during or after closing.
        /// </summary>
        private bool isClosing;
        /// <summary>
        /// True after Next and false after Previous. Both leave DialogResult true, so the caller
        /// reads this to know which way to go.
        /// </summary>
        public bool isResult = true;
        /// <summary>
        /// Replaced on every GetMicList. Each entry's Key is compared with
        /// currentDevice.CurrentMicrophone.
        /// </summary>
        private List<ComEntity> microphoneList = new List<ComEntity>();
        /// <summary>
        /// The speaker name and id below are resolved by LoadCurrentSpk from
        /// currentDevice.CurrentSpeaker. Both are null when that speaker is not listed.
        /// </summary>
        private string currSpkName;
        private string currSpkId;
        /// <summary>
        /// The last selected microphone, used to restart the test when the speaker comes back.
        /// </summary>
        private string currentMicrophone;
        /// <summary>
        /// bzt接口调用
        /// </summary>
        private EvnevexCaptureApi evnevexCatureApi;
        /// <summary>
        /// 当前设备信息
        /// </summary>
        private CurrentDevices currentDevice;
        /// <summary>
        /// 麦克风参数
        /// </summary>
        private MicrophoneSettings micSettings;
        /// <summary>
        /// 保存设置配置
        /// </summary>
        private Action fnSave;

        /// <summary>
        /// 麦克风窗口构造
        /// </summary>
        /// <param name="evnevexCatureApi">bzt接口调用</param>
        /// <param name="currentDevice">当前设备信息</param>
        /// <param name="micSettings">麦克风参数</param>
        /// <param name="fnSave">保存配置信息</param>
        public MicrophoneWindow(EvnevexCaptureApi evnevexCatureApi, CurrentDevices currentDevice, MicrophoneSettings micSettings, Action fnSave)
        {
            InitializeComponent();
            this.evnevexCatureApi = evnevexCatureApi;
            this.currentDevice = currentDevice;
            this.fnSave = fnSave;
            this.micSettings = micSettings;
            // The stored volume is the slider value times 100. For example, 50 becomes 0.5 on the
            // slider, and sliderV_ValueChanged turns 0.5 back into 50.
            this.sliderV.Value = this.currentDevice.MicrophoneVolume / 100.00;
            // The level meter stays hidden and the tips stay visible until a microphone is
            // selected.
            gdLeve.Visibility = Visibility.Hidden;
            gdTips.Visibility = Visibility.Visible;
            this.evnevexCatureApi.MicValum += EvnevexCatureApi_MicValum;
            this.evnevexCatureApi.IsConnectionMic += EvnevexCatureApi_IsConnectionMic;
            this.evnevexCatureApi.IsConnectionSpk += EvnevexCatureApi_IsConnectionSpk;
            Loaded += MicrophoneWindow_Loaded;
            this.Closed += (s, e) =>
            {
                try
                {
                    // Closing without a button still detaches from the API, saves and stops the
                    // test.
                    if (!isClosing)
                        this.CloseBefore();
                }
                catch (Exception ex)
                {
                    logger.Error("MicrophoneWindow_Closed:" + ex.Message);
                }
            };
        }

        /// <summary>
        /// 获取麦克风列表
        /// </summary>
        private void GetMicList()
        {
            microphoneList.Clear();
            // The list object is replaced, so LoadMicrophoneList binds whatever instance the API
            // returned.
            microphoneList = evnevexCatureApi.GetMicrophoneList();
        }

        /// <summary>
        /// 加载窗口
        /// </summary>
        private void MicrophoneWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The test needs a speaker, so with none set the list is not loaded and the user is
            // told.
            if (string.IsNullOrEmpty(currentDevice.CurrentSpeaker))
            {
                gdYes.Visibility = Visibility.Hidden;
                gdNo.Visibility = Visibility.Visible;
                TestHelp.MicIsUse = false;
                currentDevice.CurrentMicrophone = null;
                EvnevexMessageBox.ShowDialog("还未设置默认扬声器，无法检测麦克风", this);
            }
            else
            {
                //绑定麦克风下拉框值
                LoadCurrentSpk();
                LoadMicrophoneList();
            }
        }

        /// <summary>
        /// 当前扬声器
        /// </summary>
        private void LoadCurrentSpk()
        {
            List<ComEntity> spkList = evnevexCatureApi.GetSpeakerList();
            // Both values are reset whenever no match is found, so callers only need to test
            // currSpkId for an available speaker.
            if (spkList == null || spkList.Count == 0)
            {
                currSpkId = null;
                currSpkName = null;
                return;
            }

            ComEntity spk = spkList.FirstOrDefault(s => s.Key == this.currentDevice.CurrentSpeaker);
            if (spk != null)
            {
                currSpkId = spk.Key;
                currSpkName = spk.Value;
                return;
            }

            currSpkId = null;
            currSpkName = null;
        }

        /// <summary>
        /// 插拔麦克风回调
        /// </summary>
        private void EvnevexCatureApi_IsConnectionMic(bool isConnect, string mic)
        {
            // Queued on this window's dispatcher because the reload rebinds the ComboBox. A new
            // selection there restarts the test.
            DispatcherExtension.BeginInvokeLogged(Dispatcher, new Action(() =>
            {
                GetMicList();
                LoadMicrophoneList();
            }), null);
        }

        /// <summary>
        /// 插拔扬声器回调
        /// </summary>
        private void EvnevexCatureApi_IsConnectionSpk(bool isConnect, string mic)
        {
            DispatcherExtension.BeginInvokeLogged(Dispatcher, new Action(() =>
            {
                // Records whether the speaker was missing before the reload, so the test restarts
                // only on a change from missing to present. For example: unplugging clears
                // currSpkId and stops the test, and plugging back in finds isEmpty true and
                // currSpkId set, so the test starts again on currentMicrophone.
                var isEmpty = string.IsNullOrEmpty(currSpkId);
                LoadCurrentSpk();
                //如果拔掉扬声器，则停止检测麦克风
                if (evnevexCatureApi.SpeakerListCount == 0 || string.IsNullOrEmpty(currSpkId))
                {
                    StopMicTest();
                }
                else if (isEmpty && !string.IsNullOrEmpty(currentMicrophone))
                {
                    if (!hasStop)
                    {
                        //如果上次的没有停止，则重新开启
                        StopMicTest();
                    }
                    StartMicTest(currentMicrophone, currSpkId, currSpkName);
                }
            }), null);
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
                    gdNo.Visibility = Visibility.Hidden;
                    gdYes.Visibility = Visibility.Visible;
                    // Shared flag saying a microphone is available; it is set false in the empty
                    // case below.
                    TestHelp.MicIsUse = true;

                    //绑定下拉数据源
                    this.cboMicrophone.ItemsSource = null;
                    cboMicrophone.ItemsSource = microphoneList;

                    //判断上次选中麦克风值是否存在并展示
                    if (currentDevice.CurrentMicrophone != null)
                    {
                        // When the saved microphone is no longer listed, the first entry is used
                        // instead.
                        cboMicrophone.SelectedItem = microphoneList.FirstOrDefault(q => q.Key == currentDevice.CurrentMicrophone);
                        if (cboMicrophone.SelectedItem == null)
                        {
                            cboMicrophone.SelectedIndex = 0;
                        }
                    }
                    else
                    {
                        cboMicrophone.SelectedIndex = 0;
                    }
                }
                else
                {
                    gdYes.Visibility = Visibility.Hidden;
                    gdNo.Visibility = Visibility.Visible;
                    TestHelp.MicIsUse = false;
                    currentDevice.CurrentMicrophone = null;
                }
            }
            catch (Exception ex)
            {
                logger.Error("LoadMicrophone:" + ex.Message);
            }
        }

        /// <summary>
        /// 麦克风选择好刷新画面
        /// </summary>
        private void cboMicrophone_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                var cb = sender as ComboBox;
                // Rebinding clears ItemsSource first, which leaves no selection, so that pass is
                // skipped here.
                if (cb.SelectedIndex >= 0 && cb.SelectedValue != null)
                {
                    //开启麦克风测试
                    var value = cb.SelectedValue.ToString();
                    currentMicrophone = value;
                    currentDevice.CurrentMicrophone = value;
                    // micSettings is what fnSave persists in CloseBefore.
                    micSettings.MicId = currentDevice.CurrentMicrophone;

                    this.evnevexCatureApi.SetMic(currentDevice.CurrentMicrophone);
                    // The slider volume is applied to the newly chosen device before the test
                    // starts.
                    SetMicVolume((float)sliderV.Value);
                    gdTips.Visibility = Visibility.Hidden;
                    gdLeve.Visibility = Visibility.Visible;
                    // The previous test must end first; StopMicTest waits until its task reports
                    // hasStop.
                    if (!hasStop)
                    {
                        //如果上次的没有停止，则重新开启
                        StopMicTest();
                    }

                    //获取当前扬声器
                    LoadCurrentSpk();
                    if (string.IsNullOrEmpty(currSpkId))
                    {
                        EvnevexMessageBox.ShowDialog("还未设置默认扬声器，无法检测麦克风", Window.GetWindow(this));
                    }
                    else
                    {
                        //启动测试
                        StartMicTest(currentDevice.CurrentMicrophone, currSpkId, currSpkName);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("cboMicrophone_SelectionChanged:" + ex.Message);
            }
        }

        /// <summary>
        /// 停止测试状态
        /// </summary>
        private bool hasStop = true;

        /// <summary>
        /// 启动麦克风测试
        /// </summary>
        private void StartMicTest(string lpMic, string spkId, string spkName)
        {
            logger.Info($"StartTestMic 开始，mic={lpMic}");
            // hasStop is cleared on the caller's thread before the task is queued, so a
            // StopMicTest issued right away already sees a running test. The task sets it back
            // only after StartTestMicEx returns.
            hasStop = false;
            testStopCount = 0;
            Task.Run(() =>
            {
                try
                {
                    //获取当前的时间戳
                    var ms = DateTimeUtils.GetTimestamp(DateTime.Now);
                    logger.Info($"StartTestMic Start: {ms}, mic={lpMic}");
                    var ret = EvnevexCaptureApi.StartTestMicEx(lpMic, spkId, spkName);
                    hasStop = true;
                    logger.Info($"StartTestMic End: return={ret}, t={ms}");
                }
                catch (Exception ex)
                {
                    logger.Info("StartTestMic Error:" + ex.Message, ex);
                }
            });
        }


        /// <summary>
        /// Counts the 100 ms waits in StopMicTest.
        /// </summary>
        private int testStopCount = 0;
        /// <summary>
        /// 结束麦克风测试
        /// </summary>
        private void StopMicTest()
        {
            try
            {
                testStopCount = 0;
                logger.Info("StopMicTest Start...");
                // The loop sends StopTestMic, leaves as soon as hasStop is true, and otherwise
                // sleeps 100 ms and tries again. Counting from 0 while the count is at most 100
                // gives at most 101 passes, about 10.1 s of sleep, spent on the calling thread.
                do
                {
                    DateTime dt1 = DateTime.Now;
                    EvnevexCaptureApi.StopTestMic();
                    var msg = $"EvnevexCaptureApi.StopTestMic耗时：{(DateTime.Now - dt1).TotalMilliseconds}ms";
                    logger.Info(msg);

                    if (hasStop)
                        break;

                    Thread.Sleep(100);

                    if (hasStop)
                        break;

                    testStopCount++;
                } while (testStopCount <= 100);

                // The count reaches 101 only if every pass ended without the task reporting a
                // stop.
                if (testStopCount > 100)
                {
                    logger.Info("StopMicTest: 长时间结束麦克风测试失败！");
                }

                logger.Info("StopMicTest End...");
            }
            catch (Exception ex)
            {
                logger.Error("StopMicTest Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Starts at -1 so the first reading always gets through.
        /// </summary>
        private int lastMicVol = -1;
        /// <summary>
        /// 麦克风音量回调
        /// </summary>
        /// <param name="v">麦克风音量</param>
        private void EvnevexCatureApi_MicValum(int v, int id)
        {
            // Callbacks with any other id are ignored.
            if (id != 73)
            {
                return;
            }

            // Repeated readings are dropped before they reach the dispatcher, so unchanged values
            // are not queued.
            if (lastMicVol == v)
            {
                return;
            }
            lastMicVol = v;
           
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Any changed reading, including 0, updates the tip label.
                this.lblTips.Content = "成功检测到声音输入";
                try
                {
                    if (this.VLeve.Volume != v)
                        this.VLeve.Volume = v;
                }
                catch (Exception ex)
                {
                    logger.Error("EvnevexCatureApi_MicValum:" + ex.Message);
                }
            }));
        }

        public void CloseBefore()
        {
            //正在关闭中
            isClosing = true;

            // Detaching first stops level and plug callbacks from arriving while the test is being
            // stopped.
            evnevexCatureApi.MicValum -= EvnevexCatureApi_MicValum;
            evnevexCatureApi.IsConnectionMic -= EvnevexCatureApi_IsConnectionMic;
            evnevexCatureApi.IsConnectionSpk -= EvnevexCatureApi_IsConnectionSpk;

            //保存当前的音量、麦克风设置
            fnSave?.Invoke();

            tblTitle.Text = tblTitle.Text + " 关闭中...";

            StopMicTest();
        }

        /// <summary>
        /// 滑动音量条修改音量
        /// </summary>
        private void sliderV_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                //关闭中跳过
                if (isClosing)
                    return;

                // For example, a slider value of 0.5 is stored as 50.
                float vol = (float)e.NewValue;

                int newValue = (int)(vol * 100);
                currentDevice.MicrophoneVolume = newValue;
                // The volume is sent to a device only when a microphone is selected and listed;
                // otherwise only the stored value changes.
                if (microphoneList != null && !string.IsNullOrEmpty(currentDevice.CurrentMicrophone) && microphoneList.Count > 0)
                {
                    SetMicVolume(vol);
                }
            }
            catch (Exception ex)
            {
                logger.Error("sliderV_ValueChanged:" + ex.Message);
            }
        }

        private void SetMicVolume(float vol)
        {
            // The second value is 0 for volumes up to 1. Above 1 it is (vol − 1) / 0.3, and
            // anything over 0.9 becomes 1. For example, 1.15 gives 0.5 and 1.29 gives about 0.97,
            // which becomes 1.
            var d = 0f;
            if (vol > 1)
            {
                d = (vol - 1) / 0.3f;
                if (d > 0.9f)
                    d = 1;
            }
            var resultVol = this.evnevexCatureApi.SetDeviceV(currentDevice.DeviceMicFlow, vol, d, currentDevice.CurrentMicrophone);
        }

        /// <summary>
        /// 设置默认麦克风
        /// </summary>
        /// <returns></returns>
        [DllImport("EvnevexCapture.dll", CharSet = CharSet.Unicode)]
        public static extern int SetDefaultMicSource();

        private void lblMic_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                //关闭中跳过
                if (isClosing)
                    return;

                // Calls SetDefaultMicSource, declared above from EvnevexCapture.dll.
                SetDefaultMicSource();
            }
            catch (Exception ex)
            {
                logger.Error("lblMic_PreviewMouseLeftButtonUp:" + ex.Message);
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //关闭中跳过
                if (isClosing)
                    return;

                CloseBefore();
                // False marks a cancel, unlike Previous and Next, which both set DialogResult
                // true.
                this.DialogResult = false;
                this.Close();
            }
            catch (Exception ex)
            {
                logger.Error("btnClose_Click:" + ex.Message);
            }
        }

        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //关闭中跳过
                if (isClosing)
                    return;

                CloseBefore();
                this.isResult = false;
                this.DialogResult = true;
                this.Close();
            }
            catch (Exception ex)
            {
                logger.Error("btnPrevious_Click:" + ex.Message);
            }
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //关闭中跳过
                if (isClosing)
                    return;

                CloseBefore();
                this.isResult = true;
                this.DialogResult = true;
                this.Close();
            }
            catch (Exception ex)
            {
                logger.Error("btnNext_Click:" + ex.Message);
            }
        }

        private void Title_MouseDown(object sender, MouseButtonEventArgs e)
        {
            //拖动窗口
            if (e.LeftButton == MouseButtonState.Pressed && e.OriginalSource != btnClose)
                DragMove();
        }
    }
}
