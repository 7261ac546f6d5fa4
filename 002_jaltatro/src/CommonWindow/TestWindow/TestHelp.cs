/*
 * Drives the device test as a chain of modal dialogs: camera, speaker, microphone, then a result
 * summary. The static currentType holds the next step. Each Show method opens its dialog, turns
 * DialogResult and the window's isResult into a new step, and calls ShowTest, which opens the next
 * dialog inside the same call, so calls nest until step 0 or 10 ends the chain. Reaching an end
 * step, or an exception in any step, sets IsTestTab to false and raises CloseTestWin. The static
 * SpkIsUse, CamIsUse and MicIsUse flags are set by the device windows and read by
 * TestResultWindow.
 */
using jaltatro.Entity;
using jaltatro.Entity.CommonParams;
using jaltatro.Help;
using log4net;
using System;

namespace jaltatro.CommonWindow.TestWindow
{
    public class TestHelp
    {
        private EvnevexCaptureApi evnevexCatureApi;
        private CurrentDevices currentDevice;
        private Action fnSave;
        private SettingParametersEntity settings;
        private StartCameraParams cameraParam;
        private string camDefUri;

        /// <summary>
        /// 拦截测试窗口关闭的任务
        /// </summary>
        public event CloseTestWinHandler CloseTestWin;

        /// <summary>
        /// Step numbers stored in currentType. 0 and 10 are not members, but ShowTest also handles
        /// them as end states.
        /// </summary>
        private enum Type
        {
            Camera =1,
            Speaker=2,
            Microphone=3,
            TestResult=4
        }
        private static ILog logger = LogManager.GetLogger("TestWindow");

        /// <summary>
        /// Static, so every TestHelp instance shares the current step.
        /// </summary>
        private static int currentType = 0;

        public static bool SpkIsUse = false;
        public static bool CamIsUse = false;
        public static bool MicIsUse = false;

        public delegate void CloseTestWinHandler();

        public TestHelp(EvnevexCaptureApi evnevexCatureApi, CurrentDevices currentDevice, StartCameraParams cameraParam, string camDefUri, SettingParametersEntity settings, Action fnSave)
        {
            this.evnevexCatureApi = evnevexCatureApi;
            this.currentDevice = currentDevice;
            this.settings = settings;
            this.cameraParam = cameraParam;
            this.camDefUri = camDefUri;
            this.fnSave = fnSave;
        }

        private void ShowTest()
        {
            // 1 opens the camera, 2 the speaker, 3 the microphone and 4 the result window. 0 comes
            // from a closed dialog and 10 from finishing the result window, and both end the test.
            // Any other value just returns without raising CloseTestWin.
            switch (currentType)
            {
                case (int)Type.Camera:
                    this.ShowCamera();
                    break;
                case (int)Type.Speaker:
                    this.ShowSpeaker();
                    break;
                case (int)Type.Microphone:
                    this.ShowMicrophone();
                    break;
                case (int)Type.TestResult:
                    this.ShowResult();
                    break;
                case 0:
                case 10:
                    currentDevice.IsTestTab = false;//返回设备测试选项卡
                    CloseTestWin?.Invoke();
                    break;
                default:
                    break;
            }
        }

        private void ShowCamera()
        {
            try
            {
                var win = new CameraWindow(evnevexCatureApi, currentDevice, cameraParam, camDefUri, settings.CameraSettings, fnSave);
                // Making the main window the owner keeps the dialog above it.
                win.Owner = System.Windows.Application.Current.MainWindow;
                if (win.ShowDialog() == true)
                {
                    currentType = (int)Type.Speaker;
                }
                else
                {
                    // Camera - 1 is 0, so any result other than true from the camera step ends the
                    // test.
                    currentType = (int)Type.Camera - 1;
                }
                this.ShowTest();
            }
            catch (Exception ex)
            {
                logger.Error("ShowCamera:" + ex.Message);
                currentDevice.IsTestTab = false;//返回设备测试选项卡
                CloseTestWin?.Invoke();
            }
        }

        private void ShowSpeaker()
        {
            try
            {
                var win = new SpeakerWindow(evnevexCatureApi, currentDevice, settings.SpeakerSettings, fnSave);
                win.Owner = System.Windows.Application.Current.MainWindow;
                // True with isResult goes on to the microphone, and true without it goes back to
                // the camera; false or null ends the test.
                if (win.ShowDialog() == true)
                {
                    if (win.isResult)
                        currentType = (int)Type.Microphone;
                    else
                        currentType = (int)Type.Camera;
                }
                else
                {
                    currentType = 0;
                }
                this.ShowTest();
            }
            catch (Exception ex)
            {
                logger.Error("ShowSpeaker:" + ex.Message);
                currentDevice.IsTestTab = false;//返回设备测试选项卡
                CloseTestWin?.Invoke();
            }
        }

        private void ShowMicrophone()
        {
            try
            {
                var win = new MicrophoneWindow(evnevexCatureApi, currentDevice, settings.MicrophoneSettings, fnSave);
                win.Owner = System.Windows.Application.Current.MainWindow;
                if (win.ShowDialog() == true)
                {
                    // Forward leads to the result window, back returns to the speaker step, and
                    // close ends the test.
                    if (win.isResult)
                        currentType = (int)Type.TestResult;
                    else
                        currentType = (int)Type.Speaker;
                }
                else
                {
                    currentType = 0;
                }
                this.ShowTest();
            }
            catch (Exception ex)
            {
                logger.Error("ShowMicrophone:" + ex.Message);
                currentDevice.IsTestTab = false;//返回设备测试选项卡
                CloseTestWin?.Invoke();
            }
        }

        private void ShowResult()
        {
            try
            {
                var win = new TestResultWindow();
                win.Owner = System.Windows.Application.Current.MainWindow;
                if (win.ShowDialog() == true)
                {
                    // isResult true sets 10, the finish state, and false returns to the microphone
                    // step.
                    if (win.isResult)
                        currentType = 10;
                    else
                        currentType = (int)Type.Microphone;
                }
                else
                {
                    currentType = 0;
                }
                this.ShowTest();
            }
            catch (Exception ex)
            {
                logger.Error("ShowResult:" + ex.Message);
                currentDevice.IsTestTab = false;//返回设备测试选项卡
                CloseTestWin?.Invoke();
            }
        }

        /// <summary>
        /// 开始进行测试
        /// </summary>
        public void StartTest()
        {
            currentDevice.IsTestTab = true;//隐藏设备测试选项卡
            // Every step calls the next synchronously, so ShowCamera returns only after the whole
            // chain has ended, and GC.Collect runs once the last dialog is gone.
            this.ShowCamera();
            GC.Collect();
        }
    }
}
