/*
 * Reacts to capture-library callbacks and to the home window's left-panel and courseware buttons.
 * Device callbacks (camera plug and unplug, mic volume, default speaker change, capture changes)
 * and push-stream breaks or errors from InteractiveInfo.EvnevexCatureApi are mostly queued onto
 * the window's Dispatcher before they touch CameraList or controls. Main push errors either retry
 * after a delay on a worker task, switch from GPU to software encoding, or end class through
 * DoClassOver and then explain why. State is shared through InteractiveInfo (IsStartClass,
 * CurrentCamera, CurrentSpeaker, CurrentCourse, IsShare) and window fields such as isRightCamera
 * and rePushMainStreamCount4NetError. The button handlers move the camera between the small corner
 * and the main body area, open courseware according to resType, and start a desktop share whose
 * capture bounds are narrowed once its window has loaded.
 */
using LorvoTix.CommonInfo;
using LorvoTix.CommonWindow;
using LorvoTix.Help;
using LorvoTix.Help.MessageApi;
using LorvoTix.CourseSub;
using jaltatro;
using jaltatro.Common;
using jaltatro.CommonWindow;
using jaltatro.Entity;
using jaltatro.Entity.Com;
using log4net;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;
using LorvoTix.CommonControl;
using System.Net.Http;
using jaltatro.Help;
using Newtonsoft.Json;
using System.Windows.Controls.Primitives;
using Point = System.Windows.Point;

namespace LorvoTix
{
    /// <summary>
    /// HomePageWindow.xaml 的交互逻辑
    /// </summary>
    public partial class HomePageWindow : Window
    {
        #region 窗体加载与关闭

        /// <summary>
        /// 视频设备添加或拔出事件处理
        /// </summary>
        /// <param name="isConnect"></param>
        /// <param name="cam"></param>
        void EvnevexCatureApi_IsConnectionCamera(bool isConnect, string cam)
        {
            try
            {
                // Unplug branch: the async lambda runs on the dispatcher, so the code after each
                // await in it also continues on the UI thread.
                if (!isConnect)
                {
                    ///摄像头设备拔出
                    this.Dispatcher.BeginInvokeLogged(new Action(async () =>
                    {
                        // The list is updated first, so the count check below already excludes the
                        // unplugged device.
                        CameraList.Remove(cam);
                        // Nothing beyond the toast happens unless the unplugged device was the
                        // active camera; a null CurrentCamera never matches.
                        if (cam.Equals(InteractiveInfo.CurrentCamera))
                        {
                            if (CameraList == null || CameraList.Count == 0)
                            {
                                InteractiveInfo.CurrentCamera = null;

                                // During class the server is told the camera is off, and local
                                // capture and push are closed. Outside class only the UI is reset.
                                if (InteractiveInfo.IsStartClass)
                                {
                                    ///修改店铺摄像头状态
                                    bool isSucceeded4UpdateCameraStatus = await messageApiHelper.UpdateCameraStatus4Msg(false);
                                    // A failed status update is only logged; local teardown still
                                    // runs.
                                    if (!isSucceeded4UpdateCameraStatus)
                                    {
                                        logger.Info("关闭摄像头：消息接口调用失败");
                                    }

                                    camera.CloseCameraAndPush(true, true);
                                    InteractiveInfo.CameraIsOpen = false;

                                    // Both flags are cleared before InitializationCameraUI is
                                    // called.
                                    isCameraCapturing = false;
                                    isCameraPushing = false;
                                    InitializationCameraUI();

                                    ///视频框隐藏时关闭摄像头界面
                                    if (InteractiveInfo.IsStartClass && isScreenModeSplitTwo)
                                    {
                                        cameraPanelWindow.HideWindow();
                                    }
                                }
                                else
                                {
                                    InitializationCameraUI();
                                }
                            }
                            else
                            {
                                // Falls back to the first remaining device. For example, with [A,
                                // B] and A active, unplugging A leaves [B] and B becomes current.
                                InteractiveInfo.CurrentCamera = CameraList[0];
                                // The camera view is only shown during class and off the test tab;
                                // otherwise just the camera UI is rebuilt.
                                if (InteractiveInfo.IsStartClass && !InteractiveInfo.IsTestTab)
                                {
                                    ShowUcCamera();
                                }
                                else
                                {
                                    InitializationCameraUI();
                                }
                            }
                        }
                        // This toast appears on any unplug outside class and the test tab, even
                        // when the unplugged device was not the current one.
                        if (!InteractiveInfo.IsTestTab && !InteractiveInfo.IsStartClass)
                        {
                            ShowToast("摄像头设备拔出，已切换到默认设备", "information");
                        }
                    }), null);

                }
                else
                {
                    ///摄像头设备插入
                    this.Dispatcher.BeginInvokeLogged(new Action(() =>
                    {
                        // Skips duplicates, so repeated plug events for the same id leave a single
                        // entry.
                        if (!CameraList.Contains(cam))
                        {
                            CameraList.Add(cam);

                        }
                        // A newly plugged device only becomes current when no camera is active;
                        // otherwise the current camera is kept.
                        if (string.IsNullOrEmpty(InteractiveInfo.CurrentCamera))
                        {
                            InteractiveInfo.CurrentCamera = cam;

                            if (InteractiveInfo.IsStartClass && !InteractiveInfo.IsTestTab)
                            {
                                ShowUcCamera();
                            }
                            else
                            {
                                InitializationCameraUI();
                            }

                            ///双竖屏模式下显示摄像头界面
                            if (InteractiveInfo.IsStartClass && isScreenModeSplitTwo)
                            {
                                cameraPanelWindow.ShowWindow();
                            }
                        }
                        if (!InteractiveInfo.IsTestTab && !InteractiveInfo.IsStartClass)
                        {
                            // The nested BeginInvoke queues the toast behind the work already
                            // running on the dispatcher.
                            this.Dispatcher.BeginInvokeLogged(new Action(() =>
                            {
                                toast.ShowToast("information", "当前摄像头切换到新插入的设备");
                            }), null);
                        }
                    }), null);
                }

            }
            catch (Exception ex)
            {
                logger.Error("EvnevexCatureApi_IsConnectionCamera:" + ex.Message, ex);
            }

        }

        void EvnevexCatureApi_MicValum(int v, int id)
        {
            // Only level reports with id 3 reach the mic button. Others are dropped.
            if (id == 3)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // The level is applied only while btnMic.IsE is true and the button is not
                    // closed.
                    if (btnMic.IsE && !btnMic.IsClose)
                    {
                        btnMic.Volume = v;
                    }                    
                }));
            }
        }

        void EvnevexCatureApi_OnDefaultDeviceChanged(int deviceFlow, string devId)
        {
            try
            {
                // Only deviceFlow 0, which is logged as the default speaker, is handled; any other
                // flow is ignored.
                if (deviceFlow == 0)
                {
                    logger.Info("OnDefaultDeviceChanged: DefaultSpeaker -- " + devId);

                    this.Dispatcher.BeginInvokeLogged(new Action(() =>
                    {
                        ///声音输出设备拔出
                        InteractiveInfo.CurrentSpeaker = devId;

                        if (!string.IsNullOrEmpty(InteractiveInfo.CurrentSpeaker))
                        {
                            // Players are switched by display name, so the id is resolved to a
                            // name through SpeakerList first.
                            var com = SpeakerList.FirstOrDefault(s => s.Key == devId);
                            if (com != null)
                            {
                                var spkName = com.Value;
                                ResetAllPlayerSpk(InteractiveInfo.CurrentSpeaker, spkName);
                            }
                        }
                    }), null);
                }
            }
            catch (Exception ex)
            {
                logger.Error("OnDefaultDeviceChanged Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// The capture side is restarted by speaker id, but only during class. The playback side is
        /// switched by name: the speaking user's video, every video player, and the audio window
        /// when it exists.
        /// </summary>
        void ResetAllPlayerSpk(string spkId, string spkName)
        {
            if (InteractiveInfo.IsStartClass)
            {
                InteractiveInfo.EvnevexCatureApi.StartSpk(spkId);
                logger.Info("ResetAllPlayerSpk: Change StartSpk");
            }
            if (!string.IsNullOrEmpty(spkName))
            {
                logger.Info("ResetAllPlayerSpk: Change Player Spk=" + spkName);
                // The speaking video is only retargeted while a user is actually speaking.
                if (chatArea.SpeakingControl.CurrentSpeakingUser != null)
                {
                    chatArea.SpeakingControl.BztVideo.SetSpeaker(spkName);
                }
                ucVideo.SetAllPlayerSpk(spkName);
                if (audioWin != null)
                {
                    audioWin.SetPlayerSpk(spkName);
                }
            }
        }

        void EvnevexCatureApi_OnPushStreamBreak(int pushType)
        {
            try
            {
                logger.Info("EvnevexCatureApi_OnPushStreamBreak pushType=" + pushType);
                // Per the inline comments, 0 is the left desktop stream and 1 is the camera
                // stream; any other pushType is only logged.
                if (pushType == 0)//桌面左屏幕
                {
                    RePushMainStream();                
                }
                else if(pushType == 1)//摄像头
                {
                    RePushCameraStream();
                }
            }
            catch (Exception ex)
            {
                logger.Error("EvnevexCatureApi_OnPushStreamBreak Error:" + ex.Message, ex);
            }
        }

        void EvnevexCatureApi_OnMicCaptureChanged(bool isStart, string micId)
        {
            try
            {
                // Forwarded to the local recorder so it follows the mic capture start or stop.
                MicCaptureChanged4Recorder(isStart, micId);
            }
            catch (Exception ex)
            {
                logger.Error("EvnevexCatureApi_OnMicCaptureChanged Error:" + ex.Message, ex);
            }
        }

        void EvnevexCatureApi_OnSpkCaptureChanged(bool isStart, string spkId)
        {
            try
            {
                SpkCaptureChanged4Recorder(isStart, spkId);
            }
            catch (Exception ex)
            {
                logger.Error("EvnevexCatureApi_OnSpkCaptureChanged Error:" + ex.Message, ex);
            }
        }

        void EvnevexCatureApi_OnCameraCaptureErrorReturn(string camera, int resultCode)
        {
            logger.Error($"OnCameraCaptureErrorReturn: camera={camera}, resultCode={resultCode}");
            // Capture has failed entirely here, so the camera UI is switched to its failed state
            // on the dispatcher.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                EvnevexCatureApi_OpenFailCamera(true); // 截取帧数据都失败了，那么肯定要更新UI显示的
            }));
        }

        void SpeakerSet_SetSpkV(int v)
        {
            this.Dispatcher.BeginInvokeLogged(new Action(() =>
            {
                try
                {
                    // Volume changes only go to the live speaking video, and only while someone is
                    // speaking.
                    if (chatArea.SpeakingControl.CurrentSpeakingUser != null)
                    {
                        //在视频连麦里，如连麦的同学同时操作桌前课堂界面的正在点击音量框的话，桌前课堂发生杂音
                        chatArea.SpeakingControl.BztVideo.VolumeEx(v);
                    }
                }
                catch (Exception ex)
                {
                    logger.Error("SpeakerSet_SetSpkV Error:" + ex.Message, ex);
                }
            }), null);
        }

        void SpeakerSet_OnSpeakerRepaired(string currSpkId, string currSpkName)
        {
            try
            {
                ResetAllPlayerSpk(currSpkId, currSpkName);
                // After the players are reset, an active local recording also restarts its speaker
                // capture on the repaired device id.
                if (InteractiveInfo.IsLocalRecording)
                {
                    SpkCaptureChanged4Recorder(true, currSpkId);
                }
            }
            catch (Exception ex)
            {
                logger.Error("SpeakerSet_OnSpeakerRepaired Error:" + ex.Message, ex);
            }
        }

        void EvnevexCatureApi_OnPushStreamThreadReturnError(jaltatro.Help.PushStreamType pushStreamType, int returnCode)
        {
            logger.Info($"OnPushStreamThreadReturnError: pushStreamType={pushStreamType}, returnCode={returnCode}");
            // Both kinds of error are queued at ApplicationIdle, so they run after pending UI
            // work. IsStartClass is checked when the handler runs, because class may have ended in
            // between.
            if (pushStreamType == jaltatro.Help.PushStreamType.MainPushStream)
            {
                this.Dispatcher.BeginInvokeLogged(new Action(() =>
                {
                    if (InteractiveInfo.IsStartClass)
                    {
                        HandleMainPushStreamError(returnCode);
                    }
                    else
                    {
                        logger.Info("EvnevexCatureApi_OnPushStreamThreadReturnError: MainPushStream已经下课");
                    }
                }), System.Windows.Threading.DispatcherPriority.ApplicationIdle, null);
            }
            else if (pushStreamType == jaltatro.Help.PushStreamType.CameraPushStream)
            {
                this.Dispatcher.BeginInvokeLogged(new Action(() =>
                {
                    if (InteractiveInfo.IsStartClass)
                    {
                        HandleCameraPushStreamError(returnCode);
                    }
                    else
                    {
                        logger.Info("EvnevexCatureApi_OnPushStreamThreadReturnError: CameraPushStream已经下课");
                    }
                }), System.Windows.Threading.DispatcherPriority.ApplicationIdle, null);
            }
        }

        /// <summary>
        /// 因为推流结束导致的处理
        /// 对于线程推流结束先显示错误信息，再让用户点击退出
        /// 因为这跟其他的线程是异步的，所以不能写在主线程，要使用委托
        /// </summary>
        /// <param name="returnCode"></param>
        void HandleMainPushStreamError(int returnCode)
        {
            try
            {
                // Codes -2 and -4 are logged as encoding problems. They get one automatic fallback
                // from GPU to software encoding.
                if (returnCode == -2 || returnCode == -4)
                {
                    logger.Info($"HandleMainPushStreamError: {returnCode}, 编码问题");

                    if (InteractiveInfo.EvnevexCatureApi.IsUseGpuEncoder)
                    {
                        // The encoder is switched at once and RePushMainStream runs right away.
                        // Saving the setting happens separately on a worker task after 500 ms and
                        // is not awaited.
                        ShowToast("硬编码推流失败，正在尝试软编码推流...", "information");
                        InteractiveInfo.EvnevexCatureApi.SetGpuEncoder(false);
                        Task.Run(() =>
                        {
                            try
                            {
                                Thread.Sleep(500);
                                // Persisting the setting keeps software encoding for later
                                // sessions, so the same codes with the GPU already off end the
                                // class instead of looping.
                                InteractiveInfo.Settings.OtherSettings.IsUseGpuEncoder = false;
                                jaltatro.Help.SettingsHelper.Save(InteractiveInfo.Settings, true);
                            }
                            catch (Exception ex)
                            {
                                logger.Error("保存设置Error：" + ex.Message, ex);
                            }
                        });
                        RePushMainStream();
                        logger.Info("主屏幕推流错误返回：当前使用硬编码，改为软编码后重新推流");
                    }
                    else
                    {
                        logger.Info("主屏幕推流错误返回：当前使用软编码，下课");
                        // DoClassOver runs before the dialog, so the class is already over while
                        // the explanation is shown.
                        DoClassOver(false);
                        ShowMessageBox4PushStreamThreadReturnError(returnCode);
                    }
                }
                else if (returnCode == -6 || returnCode == -7)
                {
                    logger.Info($"HandleMainPushStreamError: {returnCode}, 网络问题");
                    RePushMainStream4NetError();
                }
                else
                {
                    // Any other code ends class at once with a generic message that includes the
                    // code.
                    logger.Info("主屏幕推流错误返回：其他问题，下课");
                    DoClassOver(false);
                    ShowMessageBox4PushStreamThreadReturnError(returnCode);
                }
            }
            catch (Exception ex)
            {
                logger.Error("HandleMainPushStreamError Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 网络问题推流失败下的处理
        /// 重复推流N次，失败的话，下课，提示框说网络不给力，推流失败，这时要确认，若YES则重试推流，否则下课
        /// 异步线程保护，主线程才能处理UI
        /// </summary>
        void RePushMainStream4NetError()
        {
            // Each call waits 4 s on a worker task and counts the failure. Calls 1 and 2 push
            // again automatically. Call 3 makes the count 3, which is over 2, so the user is asked
            // instead.
            Task.Run(() =>
            {
                try
                { 
                    Thread.Sleep(4000);
                    // Class state is checked again after the delay, because it may have ended
                    // while this task slept.
                    if (InteractiveInfo.IsStartClass)
                    {
                        rePushMainStreamCount4NetError += 1;
                        if (rePushMainStreamCount4NetError > 2)
                        {
                            // The counter is reset before the dialog, so a manual retry starts a
                            // fresh cycle of three attempts.
                            rePushMainStreamCount4NetError = 0;

                            this.Dispatcher.BeginInvokeLogged(new Action(() =>
                            {
                                logger.Info("RePushMainStream4NetError: 多次推流失败");

                                string error = "多次尝试重新推流失败，网络环境不稳定，是否继续重试？";
                                // The modal dialog runs on the UI thread. OK means retry and any
                                // other result ends the class.
                                MessageBoxResult result = EvnevexMessageBox.ShowDialog(error, "提示", "重试", "下课", MessageBoxButton.OKCancel, this);

                                if (result == MessageBoxResult.OK)
                                {
                                    logger.Info("RePushMainStream4NetError: 手动重新推流");
                                    RePushMainStream();
                                }
                                else
                                {
                                    logger.Info("RePushMainStream4NetError: 手动开始下课");
                                    DoClassOver(false);
                                }
                            }), null);
                        }
                        else
                        {
                            logger.Info("RePushMainStream4NetError: 重新推流");
                            // The automatic retry is called directly from the worker task, not
                            // through the dispatcher.
                            RePushMainStream();
                        }
                    }
                    else
                    {
                        logger.Info("RePushMainStream4NetError: 已经下课");
                    }
                }
                catch (Exception ex)
                {
                    logger.Error("RePushMainStream4NetError Thread Error:" + ex.Message, ex);
                }
            });
        }

        /// <summary>
        /// 摄像头推流错误处理
        /// 延时后在后台重新推流
        /// </summary>
        void HandleCameraPushStreamError(int returnCode)
        {
            logger.Info($"HandleCameraPushStreamError: {returnCode}");
            // Camera errors have no retry limit and never end class: each one pushes the camera
            // again after 4 s if class is still on.
            Task.Run(() =>
            {
                try
                {
                    Thread.Sleep(4000);
                    if (InteractiveInfo.IsStartClass)
                    {
                        logger.Info("HandleCameraPushStreamError:重新推流");
                        RePushCameraStream();
                    }
                    else
                    {
                        logger.Info("HandleCameraPushStreamError:已经下课");
                    }
                }
                catch (Exception ex)
                {
                    logger.Error("HandleCameraPushStreamError Thread Error:" + ex.Message, ex);
                }
            });
        }

        /// <summary>
        /// 线程推流过程中发生错误，此时已经下课，弹出失败原因并退出
        /// </summary>
        /// <param name="returnCode"></param>
        void ShowMessageBox4PushStreamThreadReturnError(int returnCode)
        {
            StringBuilder msgBuilder = new StringBuilder();
            // Groups the codes the same way HandleMainPushStreamError does. Every variant ends
            // with the line asking the user to contact support.
            if (returnCode == -2 || returnCode == -4)
            {
                msgBuilder.Append("直播推流时发生错误，已下课，");
                msgBuilder.Append("请尝试以下操作后再试：\n");
                msgBuilder.Append("1.升级本机显卡驱动\n");
                msgBuilder.Append("2.尝试使用软编码方式，可在[设置]-[其他设置]中关闭硬件编码\n");
            }
            else if (returnCode == -6 || returnCode == -7)
            {
                msgBuilder.Append("请确保网络正常后再次尝试上课\n");
            }
            else
            {
                msgBuilder.Append($"直播推流时发生未知错误（ErrCode:{returnCode}），已下课，请尝试更换设备再上课\n");
            }
            msgBuilder.Append("若此情况反复出现，请联系客服协助解决。");

            // A fixed 350×200 modal owned by this window, so it blocks the window until it is
            // dismissed.
            EvnevexMessageBox msgBox = new EvnevexMessageBox(msgBuilder.ToString(), true);
            msgBox.Owner = this;
            msgBox.Width = 350;
            msgBox.Height = 200;
            msgBox.ShowDialog();
        }

        #endregion

        #region 操作事件

        /// <summary>
        /// 左侧，视频播放点击切换
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btnSwitch_Click(Object sender, RoutedEventArgs e)
        {

            try
            {
                // Refused before anything else when App.screenMode is 20, which the message
                // describes as the two-split-screen layout.
                if (App.screenMode == 20)
                {
                    EvnevexMessageBox.ShowOk("两分屏下不能切换", this, true);
                    return;
                }

                logger.Info($"开始切换: CamHighPush={InteractiveInfo.CamHighPush}");

                // Early returns here and above also skip the button throttling at the end.
                if (!InteractiveInfo.IsStartClass)
                {
                    ShowToast("未上课，无法切换", "information");
                    return;
                }
                // When isRightCamera is true, the camera sits in the small gdCamera corner, and
                // this branch enlarges it into gdBody.
                if (isRightCamera)
                {
                    logger.Info("从右边切换到左边");
                    isRightCamera = false;

                    //切换图片
                    CaptureSwitchFrame();
                    logger.Info("生成切换用的显示图片");

                    // The drawing layer and courseware are hidden while the camera fills the body.
                    // A playing video is paused and is resumed by the other branch.
                    drawWindow.Visibility = System.Windows.Visibility.Hidden;
                    gdPlay.Visibility = System.Windows.Visibility.Hidden;

                    if ("Video".Equals(InteractiveInfo.CurrentCourse.resType))
                    {
                        ucVideo.PauseCurrVideo();
                    }

                    // A WPF element can only have one parent, so the camera must be detached from
                    // gdCamera before it is added to gdBody.
                    this.gdCamera.Children.Remove(camera);
                    camera.Width = this.gdBody.ActualWidth;
                    camera.Height = this.gdBody.ActualHeight;

                    // The corner thumbnail goes from hRightBitmap to a Bitmap, then to a second
                    // HBITMAP, then to a BitmapSource. The second handle is deleted and zeroed so
                    // the finally block does not delete it twice.
                    IntPtr hsrcbmp = IntPtr.Zero;

                    System.Drawing.Bitmap bmp = null;

                    try
                    {
                        bmp = System.Drawing.Image.FromHbitmap(hRightBitmap);
                        hsrcbmp = bmp.GetHbitmap();

                        ImageSource imgSrc = Imaging.CreateBitmapSourceFromHBitmap(hsrcbmp, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                        System.Windows.Controls.Image image11 = new System.Windows.Controls.Image();
                        // 250×188 matches the size the camera gets in the other branch, so the
                        // corner keeps the same footprint.
                        image11.Width = 250;
                        image11.Height = 188;
                        image11.Stretch = System.Windows.Media.Stretch.Uniform;
                        image11.Source = imgSrc;
                        this.gdCamera.Children.Add(image11);

                        jaltatro.Help.EvnevexCaptureApi.DeleteObject(hsrcbmp);
                        hsrcbmp = IntPtr.Zero;
                    }
                    catch (Exception ex)
                    {
                        logger.Error($"生成主屏幕缩略图失败：{ex.Message}", ex);
                    }
                    finally
                    {
                        //释放资源
                        if (hsrcbmp != IntPtr.Zero)
                        {
                            jaltatro.Help.EvnevexCaptureApi.DeleteObject(hsrcbmp);
                        }
                        // Only the managed Bitmap is disposed here; hRightBitmap itself is passed
                        // on to SwitchCamera.
                        bmp?.Dispose();
                    }

                    logger.Info("从右边切换到左边SwitchCamera开始");
                    camera.SwitchCamera(InteractiveInfo.CameraUrl, InteractiveInfo.CurrentCamera, isRightCamera, hRightBitmap, true);
                    logger.Info("从右边切换到左边SwitchCamera结束");

                    this.gdBody.Children.Add(camera);
                    logger.Info("将右边的摄像头移到左边Children.Add");

                    // The server is told about the new main view only after the local swap. A
                    // failure is only logged.
                    bool isChanged = await messageApiHelper.ScreenSwitch4Msg("cam");
                    if (!isChanged)
                    {
                        logger.Info("切换主屏接口调用失败：cam");
                    }

                    // With CamHighPush 1, high-frame camera push starts at the render size the
                    // camera has in the body area. The other branch stops it first.
                    if (InteractiveInfo.CamHighPush == 1)
                    {
                        StartCameraFrameHighPush(camera.CurrRenderWidth, camera.CurrRenderHeight);
                    }
                }
                else
                {

                    logger.Info("从左边切换到右边");


                    //停止摄像头高帧率推流
                    StopCameraFramePush();

                    isRightCamera = true;


                    // Clear removes the thumbnail image that the first branch added to the corner.
                    this.gdCamera.Children.Clear();
                    this.gdBody.Children.Remove(camera);
                    camera.Width = 250;
                    camera.Height = 188;

                    logger.Info("清空右上角");

                    // The camera is only switched back and its flags set when the open button is
                    // visible and at least one device exists. Otherwise it is just moved and
                    // resized.
                    if (btnCameraOpen.Visibility == Visibility.Visible && this.CameraList != null && CameraList.Count > 0)
                    {
                        logger.Info("左边切换到右边SwitchCamera开始");
                        camera.SwitchCamera(InteractiveInfo.CameraUrl, InteractiveInfo.CurrentCamera, isRightCamera, hRightBitmap, true);
                        logger.Info("左边切换到右边SwitchCamera结束");

                        isCameraPushing = true;
                        isCameraCapturing = true;
                        InitializationCameraUI();
                        if (hRightBitmap != IntPtr.Zero)
                        {
                            jaltatro.Help.EvnevexCaptureApi.DeleteObject(hRightBitmap);
                        }
                    }


                    // The camera control goes back into the corner in either case.
                    this.gdCamera.Children.Add(camera);
                    logger.Info("左边切换到右边Children.Add");
                    this.drawWindow.Visibility = System.Windows.Visibility.Visible;
                    this.gdPlay.Visibility = System.Windows.Visibility.Visible;

                    if ("Video".Equals(InteractiveInfo.CurrentCourse.resType))
                    {
                        ucVideo.PlayCurrVideo();

                    }

                    bool isChanged = await messageApiHelper.ScreenSwitch4Msg("screen");
                    if (!isChanged)
                    {
                        logger.Info("切换主屏接口调用失败：cam");
                    }
                }
                logger.Info("结束切换");
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message, ex);
            }

            // Runs in its own try so both buttons are throttled even when the switch itself threw.
            try
            {
                LimitButtonClick(new FrameworkElement[] { btnSwitch });
                LimitButtonClick(new FrameworkElement[] { btnCameraOpen });
            }
            catch (Exception ex)
            {
                logger.Error("隐藏切换按钮2秒" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 屏幕分享操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnShareScreen_Click(Object sender, RoutedEventArgs e)
        {
            // The three tab buttons act as a group: the clicked one is checked and the others are
            // unchecked.
            btnShareScreen.IsChecked = true;
            btnCourse.IsChecked = false;
            btnTool.IsChecked = false;

            // When no share is active, the share options popup opens; during a share, the button
            // closes shareWin instead.
            if (!InteractiveInfo.IsShare)
            {
                popScreenShare.IsOpen = true;
            }
            else
            {
                if (shareWin != null)
                {
                    shareWin.Close();
                }
            }
        }

        /// <summary>
        /// 线上课件单击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCourse_Click(Object sender, RoutedEventArgs e)
        {
            btnCourse.IsChecked = true;
            btnShareScreen.IsChecked = false;
            btnTool.IsChecked = false;


            popCourse.IsOpen = true;
        }

        /// <summary>
        /// 课件开启
        /// </summary>
        /// <returns></returns>
        bool ShowCourse(int type, bool isNew = false)
        {
            // Returns false when the file cannot be shown. Type 0 gives a whiteboard a fresh
            // address taken from App.WhiteBoardCount.
            bool isShow = true;
            // Non-media courseware hides the video area first.
            if (!"Video".Equals(InteractiveInfo.CurrentCourse.resType) && !"Audio".Equals(InteractiveInfo.CurrentCourse.resType))
            {
                //在左侧视频连麦中将不是视频和音频的其他资源时，隐藏视频连麦
                ucVideo.Visibility = System.Windows.Visibility.Hidden;
            }

            // A missing address is only fatal for PPT, PDF and Image. Video, Audio and Whiteboard
            // carry on.
            if (string.IsNullOrEmpty(InteractiveInfo.CurrentCourse.address))
            {
                if (InteractiveInfo.CurrentCourse.resType == "PPT" || InteractiveInfo.CurrentCourse.resType == "PDF" || InteractiveInfo.CurrentCourse.resType == "Image")
                {
                    this.Dispatcher.BeginInvokeLogged(new Action(() =>
                    {
                        EvnevexMessageBox.ShowOk("课件下载失败，无法打开！", this, true);
                    }), null);
                    return false;
                }
            }
            // Audio plays in its own audioWin, so the current panels stay visible. Every other
            // type collapses all panels and removes any PPT view first.
            if (InteractiveInfo.CurrentCourse.resType != "Audio")
            {
                ucPDF.Visibility = System.Windows.Visibility.Collapsed;
                ucImg.Visibility = System.Windows.Visibility.Collapsed;
                ucVideo.Visibility = System.Windows.Visibility.Collapsed;
                ucWhiteBoardSl.Visibility = System.Windows.Visibility.Collapsed;
                removePPT();
            }
            switch (InteractiveInfo.CurrentCourse.resType)
            {
                case "PPT":
                    // The PPT view spans two grid columns, and the drawing canvas is sized to
                    // gdPlay so annotations line up.
                    pptView = ppt.OpenFile(InteractiveInfo.CurrentCourse, drawWindow);
                    pptView.SetValue(Grid.ColumnSpanProperty, 2);
                    gdPlay.Children.Add(pptView);
                    drawWindow.srcCav.Width = gdPlay.ActualWidth;
                    drawWindow.srcCav.Height = gdPlay.ActualHeight;
                    BindSrcOffset(null);
                    break;
                case "PDF":
                    ucPDF.Visibility = System.Windows.Visibility.Visible;
                    // A PDF failure returns false without a toast, while an Image failure below
                    // shows one.
                    isShow = ucPDF.OpenFile(InteractiveInfo.CurrentCourse, drawWindow, isNew);
                    if (!isShow)
                    {

                        return false;
                    }
                    BindSrcOffset(ucPDF.srcPdf);
                    break;
                case "Image":
                    ucImg.Visibility = System.Windows.Visibility.Visible;
                    isShow = ucImg.OpenFile(InteractiveInfo.CurrentCourse, drawWindow);

                    if (!isShow)
                    {
                        this.Dispatcher.BeginInvokeLogged(new Action(() =>
                        {
                            toast.ShowToast("information", "打开课件失败");
                        }), null);
                        return false;

                    }
                    BindSrcOffset(ucImg.srcImg);
                    break;
                case "Audio":
                    audioWin.Title = InteractiveInfo.CurrentCourse.fileName;
                    audioWin.OpenFile(InteractiveInfo.CurrentCourse.address);
                    audioWin.Show();
                    audioWin.IsHide = false;
                    audioWin.Activate();
                    break;
                case "Video":
                    removePPT();
                    ucVideo.Visibility = System.Windows.Visibility.Visible;
                    ucVideo.OpenFile(InteractiveInfo.CurrentCourse.address,drawWindow);
                    ucVideo.PlayCurrVideo();
                    BindSrcOffset(null);
                    break;

                case "Whiteboard":
                    // Only type 0 assigns a new address; other callers reopen the board they
                    // already have.
                    if (type == 0)
                    {
                        InteractiveInfo.CurrentCourse.address = App.WhiteBoardCount.ToString();
                    }
                    SetucWhiteBoardA4();
                    ucWhiteBoard.OpenWhiteBoard(InteractiveInfo.CurrentCourse, drawWindow);
                    ucWhiteBoardSl.Visibility = System.Windows.Visibility.Visible;
                    BindSrcOffset(ucWhiteBoardSl);
                    // The canvas command reset is queued so it runs after the current dispatcher
                    // work.
                    this.Dispatcher.BeginInvokeLogged(new Action(() =>
                    {
                        ResetCurrCanvasCommand();
                    }), null);
                    break;
            }
            // isShow is still true for PPT, Audio, Video and Whiteboard, so those report success.
            return isShow;
        }

        /// <summary>
        /// 按A4比例设置白板及画布大小
        /// </summary>
        void SetucWhiteBoardA4()
        {
            // Board and canvas take gdPlay's size. For example, a width of 840 gives a board
            // height of 840 × 297 / 210 = 1188, the A4 ratio.
            ucWhiteBoardSl.Width = gdPlay.ActualWidth;
            ucWhiteBoardSl.Height = gdPlay.ActualHeight;
            drawWindow.srcCav.Width = gdPlay.ActualWidth;
            drawWindow.srcCav.Height = gdPlay.ActualHeight;
            // The view-area fractions use the board height from before it is reassigned below. For
            // example, ActualHeight 600, ScrollableHeight 400 and Height 1188 give a bottom of
            // 1000 / 1188 ≈ 0.84 and a top of 400 / 1188 ≈ 0.34.
            HyPenAssis.HyPenAssis.ViewAreaBottom = (ucWhiteBoardSl.ActualHeight + ucWhiteBoardSl.ScrollableHeight)/ ucWhiteBoard.Height;
            HyPenAssis.HyPenAssis.ViewAreaTop = ucWhiteBoardSl.ScrollableHeight/ucWhiteBoard.Height;
            ucWhiteBoard.Width = gdPlay.ActualWidth;
            ucWhiteBoard.Height = gdPlay.ActualWidth * 1 * 297 / 210;
        }

        void removePPT()
        {
            UIElement pptViewUI = null;
            // Matches on the runtime type name "PPTview" rather than on the pptView reference, and
            // stops at the first match.
            foreach (UIElement ui in gdPlay.Children)
            {
                if (ui.GetType().Name.Equals("PPTview"))
                {
                    pptViewUI = ui; break;
                }
            }
            if (pptViewUI != null)
            {
                // The PPT is paused and the calling thread waits 500 ms before the view is
                // removed. pptView is only cleared when it is the same instance that was removed.
                ppt.PPTPause();
                System.Threading.Thread.Sleep(500);
                gdPlay.Children.Remove(pptViewUI);
                if (pptViewUI == pptView)
                {
                    pptView = null;
                }

            }
        }

        //隐藏掉原来的课件
        void CollapsedPlayContent(string newType, string oldType)
        {
            // When the new content is Audio, the old content keeps running. PPT, PDF and Image
            // need nothing here, Audio is paused, and Video is paused.
            if (!"Audio".Equals(newType))
            {
                if ("PPT".Equals(oldType) || "PDF".Equals(oldType) || "Image".Equals(oldType))
                {
                }
                else if ("Audio".Equals(oldType))
                {
                    audioWin.audioPlayer.PauseEx();
                }
                else if ("Video".Equals(oldType))
                {
                    ucVideo.PauseCurrVideo();
                }
            }
        }



        /// <summary>
        /// 开始桌面共享按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDesktopShare_Click(object sender, RoutedEventArgs e)
        {
            StartDesktopShare();
        }

        /// <summary>
        /// 开始桌面共享
        /// </summary>
        public void StartDesktopShare()
        {
            try
            {
                popScreenShare.IsOpen = false;

                // Sharing requires an active class.
                if (!InteractiveInfo.IsStartClass)
                {
                    this.Dispatcher.BeginInvokeLogged(new Action(() =>
                    {
                        toast.ShowToast("information", "请先点击上课");
                    }), null);
                    return;
                }
                InteractiveInfo.IsShare = true;
                this.isPush = false;
                this.btnShareScreen.Content = "结束";
                int x = 0;
                int y = 0;
                // The capture starts over the whole work area in physical pixels. For example,
                // 1920×1040 at a dpiScale of 1.25 gives 2400×1300.
                int w = Convert.ToInt32(SystemParameters.WorkArea.Width * App.dpiScale);
                int h = Convert.ToInt32(SystemParameters.WorkArea.Height * App.dpiScale);
                InteractiveInfo.EvnevexCatureApi.StartCapture(InteractiveInfo.DesktopHandle, x, y, w, h, 15);

                //享窗体
                this.shareWin = new ShareWindow(0);
                //将窗体设置始终显示在顶层
                this.shareWin.Topmost = true;
                // The share window is sized in device-independent units to the same work area and
                // stays above other windows.
                this.shareWin.Width = System.Windows.SystemParameters.WorkArea.Width;
                this.shareWin.Height = System.Windows.SystemParameters.WorkArea.Height;
                // Closing the share window raises closeShare, which SWin_closeShare handles.
                this.shareWin.closeShare += new ShareWindow.CloseShare(SWin_closeShare);
                // Once loaded, the capture bounds are narrowed to the window's real position and
                // size.
                this.shareWin.Loaded += new RoutedEventHandler(ShareDeaktopWin_Loaded);
                this.shareWin.Show();
            }
            catch (Exception ex)
            {
                this.logger.Error("btnDesktopShare_Click:" + ex.Message, ex);
            }
        }

        void ShareDeaktopWin_Loaded(object sender, RoutedEventArgs e)
        {
            // WPF positions are in device-independent units, so they are scaled by dpiScale to
            // match the pixel coordinates used by StartCapture.
            int x = Convert.ToInt32(this.shareWin.Left * App.dpiScale);
            int y = Convert.ToInt32(this.shareWin.Top * App.dpiScale);
            int w = Convert.ToInt32(this.shareWin.ActualWidth * App.dpiScale);
            int h = Convert.ToInt32(this.shareWin.ActualHeight * App.dpiScale);

            InteractiveInfo.EvnevexCatureApi.SetWnd(x, y, w, h);
            // The handler is unsubscribed, so the bounds are only set on the first load.
            this.shareWin.Loaded -= ShareDeaktopWin_Loaded;
        }

        #endregion

    }
}
