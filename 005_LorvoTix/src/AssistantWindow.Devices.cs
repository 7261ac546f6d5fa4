/*
 * Reacts to hardware and stream events for the assistant window. Microphone and camera plug/unplug
 * callbacks keep MicrophoneList, CameraList and the InteractiveInfo current-device values in step,
 * pick a fallback device, and refresh the camera tips. Default-speaker and volume events are
 * passed on to the video players. Push-stream errors during a mic link either retry with software
 * encoding or end the link and explain why in a dialog. The click handlers cover re-pulling
 * streams, switching lines, raising a hand, ending a mic link, roll call and help.
 * LimitButtonClick guards them by disabling the buttons for three seconds. Pull addresses come
 * from GetPullS, and StartCheckPullNetStatus watches the chosen host.
 */
using System;
using System.Windows;
using log4net;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using jaltatro.Common;
using jaltatro.Help;
using jaltatro.CommonControl.ChatArea;
using jaltatro.CommonWindow;
using jaltatro.Entity.Room;
using System.Windows.Controls;
using LorvoTix.CommonInfo;
using LorvoTix.Service;
using LorvoTix.Views;
using LorvoTix.Entity.Room;
using jaltatro.Help.HttpHelper;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Text;
using jaltatro.Entity.Com;
using LorvoTix.Help.MessageApi;
using System.Threading.Tasks;
using jaltatro.CommonControl;
using jaltatro.ThemeDictionary;

namespace LorvoTix
{
    /// <summary>
    /// AssistantWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AssistantWindow
    {
        #region 摄像头相关Begin    
        /// <summary>
        /// Device callback for microphones. On plug-in, the list is refreshed and, if no microphone
        /// was current, the new one becomes current before capture is re-initialised; a toast
        /// follows unless the test tab is open. On removal, the device leaves MicrophoneList and,
        /// if it was current, the first remaining entry with a non-null key takes over, or null
        /// when the list is empty.
        /// </summary>
        private void BztCatureApi_IsConnectionMic(bool isConnect, string mic)
        {            
            if (isConnect) // 连线
            {
                // The refresh runs on the calling thread, before the queued selection reads the
                // list.
                RefreshDevices4Microphone();
                this.Dispatcher.BeginInvokeLogged((Action)(() =>
                {
                    if (string.IsNullOrEmpty(InteractiveInfo.CurrentMicrophone))
                    {
                        InteractiveInfo.CurrentMicrophone = mic;
                    }
                    InitializationMic();
                }));
                if (!InteractiveInfo.IsTestTab)
                {
                    this.Dispatcher.BeginInvokeLogged((Action)(() =>
                    {
                        toast.ShowToast("information", "当前麦克风切换到新插入的设备");
                    }));
                }
            }
            else//拔出 
            {
                // Matches on ComEntity.Key. FindIndex gives -1 for an unknown device, and nothing
                // is removed in that case.
                int index = this.MicrophoneList.FindIndex(m=>m.Key== mic);
                if (index >= 0)
                {
                    this.MicrophoneList.RemoveAt(index);
                }
                if (mic.Equals(InteractiveInfo.CurrentMicrophone))
                {
                    if (MicrophoneList == null || MicrophoneList.Count == 0)
                    {
                        InteractiveInfo.CurrentMicrophone = null;                        
                    }
                    else
                    {
                        InteractiveInfo.CurrentMicrophone = MicrophoneList.FirstOrDefault(m => m.Key!=null).Key;
                    }
                }
                this.Dispatcher.BeginInvokeLogged((Action)(() =>
                {
                    InitializationMic();                    
                }));

                if (!InteractiveInfo.IsTestTab)
                {
                    this.Dispatcher.BeginInvokeLogged((Action)(() =>
                    {
                        toast.ShowToast("information", "麦克风设备拔出，已切换到默认设备");
                    }));
                }
            }            
        }

        /// <summary>
        /// With no microphones it sets App.isHaMic to false and stops. Otherwise capture is
        /// restarted on the current microphone only while a mic link is active and a current
        /// microphone is set.
        /// </summary>
        private void InitializationMic()
        {
            if(MicrophoneList == null || MicrophoneList.Count == 0)
            {
                App.isHaMic = false;                
                return;
            }                       
            if (InteractiveInfo.IsMicLinking && !string.IsNullOrEmpty(InteractiveInfo.CurrentMicrophone))
            {
                App.isHaMic = false;                
                InteractiveInfo.EvnevexCatureApi.StartMic(InteractiveInfo.CurrentMicrophone);
            }
        }
        /// <summary>
        /// Syncs App.isHaCam and the camera view's tip text and icon with whether CameraList holds
        /// any device.
        /// </summary>
        private void InitializationCamera()
        {
            if (CameraList == null || CameraList.Count == 0)
            {
                App.isHaCam = false;
                camera.lblTips.Text = "未安装摄像头";
                camera.imgTip.Visibility = Visibility.Hidden;
                return;
            }            
            App.isHaCam = true;
            camera.lblTips.Text = "已关闭摄像头";
            camera.imgTip.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Device callback for cameras. Every list change is queued on the dispatcher. On plug-in
        /// the device is added once and becomes current only if none was set; it is also shown if a
        /// mic-and-camera link is running.
        /// </summary>
        private void BztCatureApi_IsConnectionCamera(bool isConnect, string cam)
        {
            try
            {
                if (isConnect) // 连线
                {
                    this.Dispatcher.BeginInvokeLogged((Action)(() =>
                    {
                        if (!CameraList.Contains(cam))
                        {
                            CameraList.Add(cam);                        
                        }
                        if (string.IsNullOrEmpty(InteractiveInfo.CurrentCamera))
                        {
                            InteractiveInfo.CurrentCamera = cam;
                            //自动连线不为空时
                            if (InteractiveInfo.IsMicCamLinking)
                            {
                                InitializationCamera();
                                ShowUcCamera();
                            }
                        }
                        // The plug-in toast is suppressed in the test tab and during class.
                        if (!InteractiveInfo.IsTestTab && !InteractiveInfo.IsStartClass)
                        {
                            this.Dispatcher.BeginInvokeLogged((Action)(() =>
                            {
                                toast.ShowToast("information", "当前摄像头切换到新插入的设备");
                            }));
                        }
                    }));
                }
                else//拔出 
                {
                    this.Dispatcher.BeginInvokeLogged((Action)(() =>
                    {
                        // On removal: if the removed camera was current, the first remaining
                        // camera takes over. With no camera left, the current value is cleared
                        // and, outside the test tab, the tips are reset. InitializationCamera runs
                        // at the end in every removal case.
                        CameraList.Remove(cam);
                        if (cam.Equals(InteractiveInfo.CurrentCamera))
                        {
                            if (CameraList == null || CameraList.Count == 0)
                            {
                                InteractiveInfo.CurrentCamera = null;
                                if (!InteractiveInfo.IsTestTab)
                                {
                                    this.Dispatcher.BeginInvokeLogged((Action)(() =>
                                    {
                                        toast.ShowToast("information", "摄像头设备拔出");
                                    }));
                                    InitializationCameraUI();
                                }
                            }
                            else
                            {
                                InteractiveInfo.CurrentCamera = CameraList[0];                            
                                if (InteractiveInfo.IsMicCamLinking)
                                {                                
                                    ShowUcCamera();                                
                                }

                                if (!InteractiveInfo.IsTestTab)
                                {
                                    this.Dispatcher.BeginInvokeLogged((Action)(() =>
                                    {
                                        toast.ShowToast("information", "摄像头设备拔出，已切换到默认设备");
                                    }));
                                }
                            }
                        }
                        InitializationCamera();
                    }));
                }
            }
            catch (System.Exception ex)
            {
                logger.Error("BztCatureApi_IsConnectionCamera:" + ex.Message, ex);
            }
        }
        /// <summary>
        /// Shows the camera tips panel with the "no camera installed" text and hides the icon.
        /// </summary>
        private void InitializationCameraUI()//重新检测设备
        {
            camera.gdCameraTips.Visibility = Visibility.Visible;
            camera.lblTips.Text = "未安装摄像头";
            camera.imgTip.Visibility = Visibility.Hidden;
        }
        private void BztCatureApi_MicValum(int v, int id)
        {
            //麦克风
        }
        /// <summary>
        /// deviceFlow 0 is the speaker direction. The new default id becomes
        /// InteractiveInfo.CurrentSpeaker. During class, every player is also switched to the
        /// matching SpeakerList entry's Value, which is the name ResetAllPlayerSpk expects.
        /// </summary>
        private void BztCatureApi_OnDefaultDeviceChanged(int deviceFlow, string devId)
        {
            //扬声器
            if (deviceFlow == 0)
            {
                try
                {
                    logger.Info("OnDefaultDeviceChanged: DefaultSpeaker -- " + devId);
                    this.Dispatcher.BeginInvokeLogged(new Action(() =>
                    {
                        // After this check CurrentSpeaker always equals devId, whether it was
                        // empty or different before.
                        if (string.IsNullOrEmpty(InteractiveInfo.CurrentSpeaker) || InteractiveInfo.CurrentSpeaker != devId)
                        {
                            InteractiveInfo.CurrentSpeaker = devId;
                        }
                        if (InteractiveInfo.IsStartClass)
                        {
                            string spk = SpeakerList.FirstOrDefault(s => s.Key == devId).Value;
                            // An empty or missing name leaves the players on their current
                            // speaker.
                            if (!string.IsNullOrEmpty(spk)) {
                                this.ResetAllPlayerSpk(spk);
                            }
                        }
                    }));
                }
                catch (System.Exception ex)
                {
                    logger.Error("OnDefaultDeviceChanged Error:" + ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Wrapper over the IsShowBtnPull dependency property, so it can be used in bindings;
        /// RePullScreenStream sets it to false.
        /// </summary>
        public bool IsShowBtnPull
        {
            get { return (bool)GetValue(IsShowBtnPullProperty); }
            set { SetValue(IsShowBtnPullProperty, value); }
        }
        private static void IsShowBtnPullChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        { }
        public bool IsCamShowBtnPull
        {
            get { return (bool)GetValue(IsCamShowBtnPullProperty); }
            set { SetValue(IsCamShowBtnPullProperty, value); }
        }
        private static void IsCamShowBtnPullChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        { }
        public bool IsOperateCamShowBtn
        {
            get { return (bool)GetValue(IsOperateCamShowBtnProperty); }
            set { SetValue(IsOperateCamShowBtnProperty, value); }
        }
        private static void IsOperateCamShowBtnChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        { }
        private void btnRePull_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("点击：摄像头重新加载拉流");
            RePullCameraStream();
        }
        /// <summary>
        /// 摄像头重新加载
        /// </summary>
        private void RePullCameraStream()
        {
            logger.Info("摄像头重新加载");
            if (InteractiveInfo.IsStartCam)
            {
                isCameraPulling = true;
                OpenCamLiveVideo();
            }
            LimitButtonClick(btnReCamPull);
        }
        #endregion
        #region 主视频流 Begin
        private void btnReScreenPull_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("点击：重新加载主屏幕流");
            RePullScreenStream();
        }
        /// <summary>
        /// 重新加载主屏幕流
        /// </summary>
        private void RePullScreenStream()
        {
            logger.Info("重新加载主屏幕流");                                  
            LimitButtonClick(btnReScreenPull);
            OpenScreenLiveVideo();
            IsShowBtnPull = false;
        }        
        /// <summary>
        /// 选择线路加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PullLineItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                popupLines.IsOpen = false;
                Button b = sender as Button;
                if (b!=null && b.Tag != null && b.Tag is RoomPullStream)
                {
                    RoomPullStream rps = b.Tag as RoomPullStream;
                    ckbChangeLines.Content = rps.streamName;
                    currstreamType = rps.streamType;
                    currScreenPath = rps.screen.rtmpUrl;
                    currAssisCamPath = rps.camera.rtmpUrl;
                    OpenScreenLiveVideo();//加载大屏幕的素材
                    //检测线路网络状态
                    StartCheckPullNetStatus(currScreenPath);
                    if (currAssisCamPath != null)
                    {
                        //加载摄像头
                        if (InteractiveInfo.IsStartCam)
                        {
                            OpenCamLiveVideo();
                        }
                    }
                    LimitButtonClick(ckbChangeLines);
                }
            }
            catch (System.Exception ex)
            {
                logger.Error("PullLineItem_Click Error: "+ex.Message,ex);
            }
        }
        #endregion
        
        #region 握手、音量监听、用户列表、点赞、新消息
        /// <summary>
        /// Applies a volume value on the dispatcher to the teacher-screen player and, when someone
        /// is speaking, to the speaker's video as well.
        /// </summary>
        private void SpeakerSet_SetSpkV(int v)
        {
            this.Dispatcher.BeginInvokeLogged((Action)(() =>
            {
                try
                {
                    // 设置扬声器音量                    
                    evnevexVideoTeacherScreen.VolumeEx(v);
                    if (chatArea.SpeakingControl.CurrentSpeakingUser != null)
                    {
                        chatArea.SpeakingControl.BztVideo.VolumeEx(v);
                    }
                }
                catch (Exception ex)
                {
                    logger.Error("SpeakerSet_SetSpkV Error:" + ex.Message, ex);
                }
            }));
        }
        //设备变换后更新音量
        private void SpeakerSet_OnSpeakerRepaired(string currSpkId,string currSpkName)
        {
            try
            {
                ResetAllPlayerSpk(currSpkName);
            }
            catch(Exception ex)
            {
                logger.Error("SpeakerSet_OnSpeakerRepaired Error:" + ex.Message, ex);
            }
        }
        #endregion        
        
        #region 举手
        /// <summary>
        /// pushType 1 is a mic-link stream break. During an ongoing connect it is only logged;
        /// otherwise needReconnectMic is set so that the link can be rebuilt, and StopMicLink
        /// clears that flag again.
        /// </summary>
        private void BztCatureApi_OnPushStreamBreak(int pushType)
        {
            try
            {
                logger.Info("BztCatureApi_OnPushStreamBreak pushType=" + pushType);

                if (pushType == 1)// 连线产生异常
                {
                    if (isMicConnecting)
                    {
                        logger.Info("BztCatureApi_OnPushStreamBreak 正在连麦");
                    }
                    else
                    {
                        logger.Info("需要重新连麦");
                        needReconnectMic = true;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("BztCatureApi_OnPushStreamBreak Error:" + ex.Message, ex);
            }
        }
        #endregion        
        #region 推流&拉流
        /// <summary>
        /// 摄像头采集失败处理
        /// </summary>
        /// <param name="camera"></param>
        /// <param name="resultCode"></param>
        private void BztCatureApi_OnCameraCaptureErrorReturn(string camera, int resultCode)
        {
            logger.Error(string.Format("OnCameraCaptureErrorReturn: camera={0}, resultCode={1}", camera, resultCode));
            // 打开摄像头失败处理时
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // 打开摄像头失败处理(防止逻辑冲突，不管连麦时还是非连麦时都进行处理)
                BztCatureApi_OpenFailCamera(true);                
            }));            
        }

        #endregion        
        /// <summary>
        /// 推流线程返回错误
        /// </summary>
        /// <param name="pushStreamType"></param>
        /// <param name="returnCode"></param>
        private void BztCatureApi_OnPushStreamThreadReturnError(PushStreamType pushStreamType, int returnCode)
        {
            logger.Info(string.Format("OnPushStreamThreadReturnError: pushStreamType={0}, returnCode={1}", pushStreamType, returnCode));
            // 直播摄像头流推流线程返回错误(连麦时发生的错误)
            if (pushStreamType == PushStreamType.CameraPushStream)
            {
                // 显示推流线程返回错误
                this.Dispatcher.BeginInvokeLogged(new Action(() =>
                {
                    // 未下课时才这样处理
                    if (InteractiveInfo.IsStartClass)
                    {
                        HandleCameraPushStreamError(returnCode);
                    }
                    else
                    {
                        logger.Info("BztCatureApi_OnPushStreamThreadReturnError: CameraPushStream已经下课");
                    }
                }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
            }
        }

        /// <summary>
        /// Sorts push errors by code. For -2 or -4 (encoding) with the GPU encoder on: switch to
        /// software encoding and re-push the same path; with software encoding already in use, end
        /// the link and show a dialog. -7 also ends the link with a dialog. Any other code is only
        /// logged as a network issue, and the link stays up. Example: a first -4 switches encoders,
        /// and a second -4 then ends the link.
        /// </summary>
        private void HandleCameraPushStreamError(int returnCode)
        {
            logger.Info(string.Format("HandleCameraPushStreamError: {0}", returnCode));
            // 编码问题
            if (returnCode == -2 || returnCode == -4)
            {
                logger.Info(string.Format("HandleCameraPushStreamError: {0}, 编码问题", returnCode));
                // 硬编码问题，使用软编码重试
                if (InteractiveInfo.EvnevexCatureApi.IsUseGpuEncoder)
                {
                    ShowToast("连麦时硬编码推流失败，正在尝试软编码推流...", "information");
                    InteractiveInfo.EvnevexCatureApi.SetGpuEncoder(false);                    
                    // The setting is saved in the background after 500 ms; a failure to save is
                    // only logged.
                    Task.Run(() =>
                    {
                        try
                        {
                            Thread.Sleep(500);
                            InteractiveInfo.Settings.OtherSettings.IsUseGpuEncoder = false;
                            jaltatro.Help.SettingsHelper.Save(InteractiveInfo.Settings, true);
                        }
                        catch (Exception ex)
                        {
                            logger.Error("保存设置Error：" + ex.Message, ex);
                        }
                    });
                    // The camera is re-pushed right away on the current mic-link path, without
                    // waiting for the save.
                    camera.RePushCameraStream(currMicConnectPath);                    
                    logger.Info("HandleCameraPushStreamError：当前使用硬编码，改为软编码后重新推流");
                }
                else
                {
                    logger.Info("HandleCameraPushStreamError：当前使用软编码，下麦");
                    // 已经是软编码了，释放麦
                    StopMicLink();
                    // 显示连麦异常消息弹框
                    ShowMessageBox4PushStreamThreadReturnError(returnCode);
                }
            }
            else if (returnCode == -7)
            {
                logger.Info(string.Format("HandleCameraPushStreamError: {0}，其他问题，非网络问题", returnCode));
                StopMicLink();
                // 显示连麦异常消息弹框
                ShowMessageBox4PushStreamThreadReturnError(returnCode);
            }
            else
            {
                logger.Info(string.Format("HandleCameraPushStreamError: {0}，网络问题", returnCode));
            }
        }
        /// <summary>
        /// Builds the message shown after a push failure. Codes -2/-4 give encoder advice, -6/-7
        /// give network advice, and other codes quote the error code. The closing support sentence
        /// is always appended, and the dialog is modal and owned by this window.
        /// </summary>
        private void ShowMessageBox4PushStreamThreadReturnError(int returnCode)
        {
            StringBuilder sbMsg = new StringBuilder();
            if (returnCode == -2 || returnCode == -4)
            {
                sbMsg.Append("连麦推流时发生错误，已下麦，");
                sbMsg.Append("请尝试以下操作后再试：\n");
                sbMsg.Append("1.升级本机显卡驱动\n");
                sbMsg.Append("2.尝试使用软编码方式，可在[设置]-[其他设置]中关闭硬件编码\n");
            }
            else if (returnCode == -6 || returnCode == -7)
            {
                sbMsg.Append("请确保网络正常后再次尝试连麦\n");
            }
            else
            {
                sbMsg.Append(string.Format("连麦推流时发生未知错误（ErrCode:{0}），已下麦，", returnCode));
                sbMsg.Append("请尝试更换设备后再试\n");
            }
            sbMsg.Append("若此情况反复出现，请联系客服协助解决。");
            EvnevexMessageBox messageBox = new EvnevexMessageBox(sbMsg.ToString(), true) { Owner = this, Width = 350, Height = 200 };
            messageBox.ShowDialog();
        }
        #region 抢答、系统检测、点名
        /// <summary>
        /// The system check is refused during class and during a mic-and-camera link, with a toast.
        /// Otherwise IsTestTab is set, which suppresses the device-change toasts, and the check
        /// window opens.
        /// </summary>
        private void BtnSystemCheck_Click(object sender, RoutedEventArgs e)
        {
            if (InteractiveInfo.IsStartClass)
            {
                Action action = () =>
                {
                    try { toast.ShowToast("information", "请在下课后再检测设备"); } catch (Exception ex) { logger.Error("BtnSystemCheck_Click:" + ex.Message, ex); }
                };
                this.Dispatcher.BeginInvokeLogged(action);
                return;
            }
            if (InteractiveInfo.IsMicCamLinking)
            {
                Action action = () =>
                 {
                     toast.ShowToast("information", "请在连麦结束后检测设备");
                 };
                this.Dispatcher.BeginInvokeLogged(action);
                return;
            }
            InteractiveInfo.IsTestTab = true;
            ClassroomWindowHelper.ShowSystemCheckWindow();
        }
        #endregion

        #region 关闭摄像头
        /// <summary>
        /// The button's Tag tells the state: "open" means the teacher camera is showing. Clicking
        /// then stops that player, records a manual close and swaps the buttons. Any other tag
        /// reverses this and starts the camera pull.
        /// </summary>
        private void btnCamera_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                EvnevexToolCommonButton btn = sender as EvnevexToolCommonButton;
                if (btn.Tag.ToString().Equals("open"))
                {
                    logger.Info("关闭老师摄像头");
                    
                    isCameraCloseManual = true; // 手动关闭摄像头
                    try
                    {
                        evnevexVideoTeacherCam.StopEx();                       
                        // The tip changes are queued so that they are applied after StopEx
                        // returns.
                        this.Dispatcher.BeginInvokeLogged((Action)(() =>
                        {
                            logger.Info("关闭摄像头流StopCamFile");
                            IsCamShowBtnPull = false;
                            gdVideolb.Visibility = System.Windows.Visibility.Visible;
                            lblTips.Text = "已关闭主讲摄像头";
                        }));
                    }
                    catch (Exception uie)
                    {
                        logger.Error("播放" + uie.Message+"ex:"+ uie); ;
                    }

                    btnCameraOpen.Visibility = System.Windows.Visibility.Hidden;
                    btnCameraClose.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    logger.Info("打开老师摄像头");
                    isCameraCloseManual = false; // 手动打开摄像头
                    btnCameraClose.Visibility = System.Windows.Visibility.Hidden;
                    btnCameraOpen.Visibility = System.Windows.Visibility.Visible;
                    SatrtCamPull();
                }
            }
            catch (Exception ex)
            {
                logger.Error("btnCamera_Click:" + ex.Message, ex);
            }
        }
        #endregion
        /// <summary>
        /// Going on the microphone by raising a hand requires four things: class has started, at
        /// least one microphone exists, no mic link is running, and the main teacher is in the
        /// online list. The accept call goes to the teacher, and the link is started only if the
        /// call succeeds.
        /// </summary>
        private async void BtnHandUp_Click(object sender, RoutedEventArgs e)
        {
            if (InteractiveInfo.IsStartClass)
            {
                if(MicrophoneList == null || MicrophoneList.Count == 0)
                {
                    ShowToast("暂无麦克风无法举手连麦", "information");
                    return;
                }
                if (!InteractiveInfo.IsMicLinking)//没有连线的时候确认是否同意
                {
                    OnlineUserEntity teacher = chatArea.FindMainTeacher();
                    if (teacher == null)
                    {
                        logger.Info("助教上麦：列表里没有主讲老师");
                        EvnevexMessageBox.ShowDialog("主讲老师不在线，无法上麦", this);
                        return;
                    }
                    //同意上麦调用POST接口                   
                    bool success = await messageApiHelper.MicInviteCall(true, teacher.userCode, null);
                    if (!success)
                    {
                        logger.Info("同意上麦调用消息接口失败");
                    }
                    else
                    {
                        logger.Info("同意上麦调用消息接口成功");                        
                        //开始连线
                        ConnectMicTrue();
                    }
                }
                else
                {
                    logger.Info("已经上麦");
                }
            }
            else
            {
                ShowToast("请等待老师先上课", "information");
            }
        }
		/// <summary>
		/// Restores the hand-up controls, locks the hand-up button for three seconds and ends the
		/// mic link.
		/// </summary>
		private void BtnEndHandUp_Click(object sender, RoutedEventArgs e)
        {
            gridHandUp.Visibility = System.Windows.Visibility.Visible;
            btnHandUp.Visibility = System.Windows.Visibility.Visible;
            btnEndHandUp.Visibility = System.Windows.Visibility.Hidden;
            LimitButtonClick(btnHandUp);
            StopMicLink();
        }                  
        
        /// <summary>
        /// Ends the mic link: the chat speaking state, microphone, speaker and camera push are
        /// stopped and the link flags are cleared before the server is told. needReconnectMic and
        /// isMicConnecting are reset only after that awaited call returns.
        /// </summary>
        private async void StopMicLink()
        {                        
            chatArea.SpeakingControl.RemoveIsStreamBreak();
            chatArea.OnSpeakingEnd();
            //关闭麦克风
            InteractiveInfo.EvnevexCatureApi.StopMic();            
            //关闭扬声器
            InteractiveInfo.EvnevexCatureApi.StopSpk();            
            //关闭摄像头            
            camera.CloseCameraAndPush(true, false);
            
            InteractiveInfo.CameraIsOpen = false;
            //是否进行连麦
            InteractiveInfo.IsMicCamLinking = false;
            //是否进行麦克风连麦
            InteractiveInfo.IsMicLinking = false;
            //是否正在进行举手
            InteractiveInfo.IsHandUping = false;

            //取消上麦POST接口
            bool success = await messageApiHelper.MicLinkConnect(false, App.userCode);
            if (!success)
            {
                logger.Info("下麦调用消息接口失败");
            }            
            needReconnectMic = false;                                    
            isMicConnecting = false;

        }
        
        /// <summary>
        /// 获取其他助教上麦
        /// </summary>
        private async Task<bool> GetAddOtherMicLink()
        {
            try
            {
                MicConnectListModel entity = await roomService.GetMicConnectList();
                if (entity != null && entity.code == 1)
                {
                    if (entity.data != null && entity.data.Count != 0 && entity.data[0].mic!=null)
                    {
                        string userCode = entity.data[0].userCode;
                        OnlineUserEntity user = chatArea.FindOnlineUserByCode(userCode);
                        if (user == null)
                        {
                            logger.Info("GetAddOtherMicLink: 用户列表里没有找到" + userCode);
                            user = new OnlineUserEntity()
                            {
                                userCode = userCode,
                                userName= entity.data[0].userName,
                            };
                        }
                        logger.Info("获取连麦列表: return1;" + userCode+ "entity.data[0].mic.rtmpUrl:"+entity.data[0].mic.rtmpUrl);
                        PlayOtherUserMicLink(user, entity.data[0].mic.rtmpUrl);
                        return true;
                    }
                    else
                    {
                        logger.Error("获取连麦列表: 返回数据错误");
                        return false;
                    }
                }
                else
                {
                    logger.Error("获取连麦列表:获取拉流地址失败!");
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                logger.Error("获取连麦列表:" + ex.Message, ex);
                return false;
            }
        }
        /// <summary>
        /// 获取拉流地址
        /// </summary>
        private async Task<bool> GetPullS()
        {
            try
            {
                RoomPullStreamEntity entity = await roomService.GetRoomPullStream();
                
                logger.Info("GetPullS:"+JsonHelper.ToJson(entity));
                if (entity.code == 1)
                {
                    List<RoomPullStream> entitieslist = entity.data;
                    // Clearing ItemsSource first makes the line list rebuild its items from the
                    // new data.
                    icPullLineList.ItemsSource = null;
                    icPullLineList.ItemsSource = entitieslist;
                    if (string.IsNullOrEmpty(currstreamType))
                    {
                        currScreenPath = entitieslist[0].screen.rtmpUrl;
                        currAssisCamPath = entitieslist[0].camera.rtmpUrl;
                        currstreamType = entitieslist[0].streamType;
                        TeacherName.Content = entitieslist[0].userName;
                        ckbChangeLines.Content = entitieslist[0].streamName;
                    }
                    else
                    {
                        RoomPullStream rps = entitieslist.Find(q=>q.streamType== currstreamType);
                        if (rps == null)
                        {
                            rps = entitieslist[0];
                        }
                        currScreenPath = rps.screen.rtmpUrl;
                        currAssisCamPath = rps.camera.rtmpUrl;
                        currstreamType = rps.streamType;
                        TeacherName.Content = rps.userName;
                        ckbChangeLines.Content = rps.streamName;
                    }
                    return true;
                }
                else
                {
                    logger.Error("GetPullS:获取拉流地址失败!"+entity.code);
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                logger.Error("GetPullS" + ex.Message, ex);
                return false;
            }

        }
        #region 操作帮助
        /// <summary>
        /// Keeps a single help window. Its Closed handler clears the field, so the next click
        /// creates a new one; while it exists, the click just shows it again.
        /// </summary>
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            if (this.infowin == null)
            {
                this.infowin = new InfoMessageWindow(App.roomName, App.roomId, App.dpiScale, InteractiveInfo.HelpUrl);
                this.infowin.Owner = this;
                this.infowin.Closed += (s, args) => { this.infowin = null; };
                this.infowin.Show();
            }
            else
            {
                this.infowin.Show();
            }
        }
        #endregion
        /// <summary>
        /// 检查网络
        /// </summary>
        /// <returns></returns>
        private bool CheckNet()
        {
            string url = "http://www.baidu.com";
            bool success = HttpHelper.CheckIpOrDomainName(url);
            return success;
        }

        /// <summary>
        /// Before class, the click is marked handled, so the line selector does not open.
        /// </summary>
        private void CkbChangeLines_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!InteractiveInfo.IsStartClass)
            {
                EvnevexMessageBox.ShowDialog("上课后才可以进行线路切换！", this);
                e.Handled = true;
            }
        }
        #region 流状态
        /// <summary>
        /// Disables every given element, then re-enables them on the UI thread after 3000 ms from a
        /// background task. Overlapping calls each re-enable their elements after their own delay.
        /// </summary>
        private void LimitButtonClick(params FrameworkElement[] elements)
        {
            foreach (var ele in elements)
            {
                ele.IsEnabled = false;
            }

            Task.Run(() =>
            {
                Thread.Sleep(3000);
                App.Current.Dispatcher.BeginInvokeLogged(new Action(() => {
                    foreach (var ele in elements)
                    {
                        ele.IsEnabled = true;
                    }
                }));
            });
        }

        private void StartCheckPullNetStatus(string pullUrl)
        {
            try
            {
                if (string.IsNullOrEmpty(pullUrl))
                {
                    return;
                }

                if (pullUrl.StartsWith("rtmp://"))
                {
                    pullUrl = pullUrl.Substring(7);
                }
                if (pullUrl.IndexOf("/") > 0)
                {
                    pullUrl = pullUrl.Substring(0, pullUrl.IndexOf("/"));
                }
                if (pullUrl.IndexOf(":") > 0)
                {
                    pullUrl = pullUrl.Substring(0, pullUrl.IndexOf(":"));
                }
                logger.Info("StartCheckPullNetStatus Url=" + pullUrl);
                netStatusCtr.DpiScale = App.dpiScale;
                netStatusCtr.StartNetCheck(pullUrl);
            }
            catch (System.Exception ex)
            {
                logger.Error("StartCheckPushNetStatus Error:" + ex.Message, ex);
            }
        }

        private void StopCheckPullNetStatus()
        {
            try
            {
                netStatusCtr.StopNetCheck();
            }
            catch (System.Exception ex)
            {
                logger.Error("StopCheckPullNetStatus Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Only the CPU value is used here. Above 90% a toast appears at most once per
        /// showCpuOverloadInterval; because the timestamp starts at window creation, the first
        /// toast can come no earlier than 120 s after that. Example: overload at 30 s is
        /// suppressed, while overload at 130 s shows the toast and restarts the gap.
        /// </summary>
        private void NetStatusCtr_OnNetStatusChanged(long pingTime, int level, double cpu, double memory)
        {
            try
            {                
                if (cpu > 90.0d)
                {
                    //超过1分钟再说
                    if ((DateTime.Now - lastShowCpuOverloadTime).TotalMilliseconds >= showCpuOverloadInterval)
                    {
                        this.Dispatcher.BeginInvokeLogged(new Action(() =>
                        {
                            toast.ShowToast("warning", "CPU负载过高，请关闭其他程序！");
                        }));
                        lastShowCpuOverloadTime = DateTime.Now;
                    }
                }
            }
            catch (System.Exception ex)
            {
                logger.Error("NetStatusCtr_OnNetStatusChanged Error:" + ex.Message, ex);
            }
        }
        #endregion
        #region 点名
        /// <summary>
        /// Roll call, allowed only during class. A new roll call is sent only when no tip is
        /// showing and isOne is still set. A non-negative result is the check-in id; it is stored,
        /// and a 10-second countdown starts. The check-time window is shown in every in-class case,
        /// even when the call failed.
        /// </summary>
        private async void btnCheckStudent_Click(object sender, RoutedEventArgs e)
        {
            popTool.IsOpen = false; // 点击后关闭popup
            if (InteractiveInfo.IsStartClass)
            {
                if (!checkTimeWindow.tipShow && checkTimeWindow.isOne)
                {
                    //调用接口
                    int success = await messageApiHelper.RollCall(true, App.userCode);
                    if (success >= 0)
                    {
                        App.checkInId = success;
                        checkTimeWindow.isOne = false;
                        checkTimeWindow.StartTime(10);
                    }
                    else
                    {
                        logger.Info("点名调用消息接口失败");
                    }
                }
                checkTimeWindow.Show();
            }
            else
            {
                ShowToast("请在上课后再进行点名", "information");
            }
        }
        #endregion

    }
}
