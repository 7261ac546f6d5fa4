/*
 * Lets the assistant turn its own camera on or off while mic-linked, invite other users to open a
 * camera or take the mic, start and stop the screen and camera pull-stream players, and replay
 * history messages. InitVideoPlay runs only once class has started: it fetches pull addresses
 * through GetPullS, opens the screen player and a network check on the same path, then opens the
 * camera player when the camera is on. In every case it ends by requesting other users' mic-link
 * addresses. Player stops and their UI resets are queued on the dispatcher. History is fed through
 * ImClient_OnMessage, so old messages take the same path as live ones.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using SelveVia;
using LorvoTix.CommonInfo;
using LorvoTix.Help.MessageApi;
using log4net;
using jaltatro.CommonWindow;
using jaltatro.Entity.Room;
using System.Windows;
using jaltatro.Common;
using System.Collections.Concurrent;
using SelveVia.Entity;
using JalbeLio;
using jaltatro.CourseSub;
using Xceed.Wpf.Toolkit;
using System.Windows.Threading;
using ZaltaVex;

namespace LorvoTix
{
    /// <summary>
    /// AssistantWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AssistantWindow : Window
    {
        /// <summary>
        /// 摄像头 or 展示屏
        /// </summary>
        private async void ChatArea_OperateCameraMenuClick(OnlineUserEntity userEntity, bool isOpen)
        {
            // Only the local user's camera is driven directly; for any other user an invite is
            // sent to the server and nothing is captured here.
            if (userEntity.userCode == App.userCode)
            {
                // With no camera detected the request is refused before any state changes, so
                // isCameraOpen keeps its previous value.
                if (InteractiveInfo.EvnevexCatureApi.CameraListCount == 0)
                {
                    EvnevexMessageBox.ShowOk("暂无摄像头，无法开启", this, true);
                    return;
                }
                // Set at once to the requested state and forced back to false below if the camera
                // had already failed to open.
                userEntity.isCameraOpen = isOpen;
                if (isOpen)
                {
                    InteractiveInfo.IsMicCamLinking = true;
                    // isFailCamera is set by BztCatureApi_OpenFailCamera after a failed open;
                    // while it is true no capture call is made and the entity is shown as closed.
                    if (isFailCamera)
                    {
                        userEntity.isCameraOpen = false;
                        EvnevexMessageBox.ShowOk("摄像头被占用或损坏，无法开启", this, true);
                        return;
                    }else
                    {
                        // GetHbitmap builds a new bitmap handle from defbitmap on every call, and
                        // that handle is passed along with the push path and selected camera.
                        IntPtr de = defbitmap.GetHbitmap();
                        // Opening passes false as the last argument and closing passes true; on
                        // this branch the device-info message (1, 1) is sent only when
                        // ShowMicLinkCamera reports success.
                        if (camera.ShowMicLinkCamera(currMicConnectPath, InteractiveInfo.CurrentCamera, de, false))
                        {
                            bool resultDeviceInfo = await messageApiHelper.DeviceInfo(1, 1);
                            if (!resultDeviceInfo) 
                                logger.Info("硬件信息消息接口调用失败");
                        }
                    }
                }
                else
                {
                    InteractiveInfo.IsMicCamLinking = false;
                    if (isFailCamera)
                    {
                        userEntity.isCameraOpen = false;
                        EvnevexMessageBox.ShowOk("摄像头被占用或损坏，无法操作", this, true);
                        return;
                    }
                    else
                    {
                        IntPtr de = defbitmap.GetHbitmap();
                        camera.ShowMicLinkCamera(currMicConnectPath, InteractiveInfo.CurrentCamera, de, true);
                        // Unlike the opening branch, the closing notice (0, 1) is sent whatever
                        // ShowMicLinkCamera returned.
                        bool resultDeviceInfo = await messageApiHelper.DeviceInfo(0, 1);
                        if (!resultDeviceInfo) 
                            logger.Info("硬件信息消息接口调用失败2222");
                    }
                }
            }
            else
            {
                //邀请摄像头
                bool result = await messageApiHelper.InviteOpenCamera(isOpen, userEntity.userCode);
                if (!result)
                {
                    logger.Info("邀请操作摄像头接口调用失败：isOpen=" + isOpen);
                }
                else
                {
                    // Records the requested state only after the invite call succeeded; the user's
                    // answer arrives later as a separate MESSAGE_CLASS_INVITE_CAMERA_RESPONSE
                    // message.
                    App.MicCameraOpenStatus =   isOpen;
                }
            }
        }

        /// <summary>
        /// 连麦
        /// </summary>
        private async void ChatArea_InviteUserMenuClick(OnlineUserEntity userEntity)
        {
            // Mic-link invites are refused until class has started.
            if (!InteractiveInfo.IsStartClass)
            {
                ShowToast("请先点击上课", "information");
                return;
            }
            // Only one linked speaker is allowed, so an invite is sent only while SpeakingControl
            // has no current speaking user.
            if (chatArea.SpeakingControl.CurrentSpeakingUser == null)
            {
                bool result = await messageApiHelper.MicInvite(userEntity.userCode);
                if (!result)
                {
                    logger.Info(string.Format("邀请{0}上麦消息接口调用失败", App.AppParams.StudentName));
                }
            }
            else
            {
                ShowToast(string.Format("只能有一个{0}连麦", App.AppParams.StudentName), "information");
            }
        }
        /// <summary>
        /// 初始化拉流，且打开播放器
        /// </summary>
        private async void InitVideoPlay()
        {
            // Before class starts nothing is fetched or opened and the info panel stays visible.
            if (InteractiveInfo.IsStartClass)
            {
                logger.Info("开始获取拉流地址");
                // A failure here is only logged; the camera branch below still runs with whatever
                // path values are currently set.
                bool result = await GetPullS();//获取拉流地址
               
                if (result)
                {
                    if (currScreenPath != null)
                    {
                        OpenScreenLiveVideo();
                        // The network check watches the same path the screen player just opened.
                        StartCheckPullNetStatus(currScreenPath);
                    }
                    
                }
                else
                {
                    logger.Info("获取拉流地址失败");
                }
               
                // IsOperateCamShowBtn is set even when no camera path is known yet, in which case
                // no player is opened.
                if (InteractiveInfo.IsStartCam)//是否开启摄像头
                {
                    IsOperateCamShowBtn = true;
                    if (currAssisCamPath != null)
                    {
                        OpenCamLiveVideo();
                    }
                }
                info.Visibility = Visibility.Collapsed;
            }
            else
            {
                info.Visibility = Visibility.Visible;
            }
            // Runs whether or not class has started.
            AddOtherMicLink();

        }
        /// <summary>
        /// 获取添加连麦者的地址
        /// </summary>
        private async void AddOtherMicLink()
        {
            // async void, so callers cannot await it; a false result is only logged.
            bool result = await GetAddOtherMicLink();
            if (!result)
            {
                logger.Info("获取连麦地址列表：失败");
            }
        }
        private void OpenScreenLiveVideo()
        {
            try
            {
                // Exceptions are logged rather than thrown, so a bad address leaves the window
                // running with the player closed.
                evnevexVideoTeacherScreen.OpenRtmpFile(currScreenPath, InteractiveInfo.EvnevexCatureApi.EvnevexGetPushMusic());
                logger.Info("打开摄像头辅助播放器 filePath:" + currAssisCamPath);
            }
            catch (Exception ex)
            {
                logger.Error("播放老师摄像头" + ex.Message + "ex:" + ex);
            }
        }

        private void StopScreenLiveVideo()
        {
            try
            {
                evnevexVideoTeacherScreen.StopEx();
                // The flag reset is queued on the dispatcher, so it takes effect after this method
                // returns and can be requested from a non-UI thread.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    logger.Info("关闭屏幕流StopScreenLiveVideo");
                    IsShowBtnPull = false;
                }), null);
            }
            catch (Exception ex)
            {
                logger.Error("播放" + ex.Message + "ex:" + ex);
            }
        }

        /// <summary>
        /// The speaker of the linked user's player is switched only while someone is speaking;
        /// otherwise only the screen player changes.
        /// </summary>
        private void ResetAllPlayerSpk(string speakerName)
        {
            evnevexVideoTeacherScreen.SetSpeaker(speakerName);
            if(chatArea.SpeakingControl.CurrentSpeakingUser!=null)
            {
                chatArea.SpeakingControl.BztVideo.SetSpeaker(speakerName);
            }
        }

        private void OpenCamLiveVideo()
        {
            try
            {
                // When App.screenMode is 20, no player is opened and the UI is left unchanged.
                if (App.screenMode != 20)
                {
                    evnevexVideoTeacherCam.OpenRtmpFile(currAssisCamPath, InteractiveInfo.EvnevexCatureApi.EvnevexGetPushMusic());
                    // The camera player is muted right after opening.
                    evnevexVideoTeacherCam.MuteEx(1);
                    logger.Info("打开摄像头辅助播放器 filePath:" + currAssisCamPath);
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Hides the placeholder grid once the player is open; StopCamFile shows it
                        // again.
                        gdVideolb.Visibility = Visibility.Collapsed;
                        IsOperateCamShowBtn = true;
                    }), null);
                }
                
            }
            catch (Exception ex)
            {
                logger.Error("播放老师摄像头" + ex.Message + "ex:" + ex);
            }
        }

        private void StopCamFile()
        {
            try
            {
                evnevexVideoTeacherCam.StopEx();
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    logger.Info("关闭摄像头流StopCamFile" );
                    IsCamShowBtnPull = false;
                    // Stopping restores the placeholder and its tip text, the reverse of
                    // OpenCamLiveVideo.
                    gdVideolb.Visibility = Visibility.Visible;
                    lblTips.Text="主讲暂未开启摄像头";
                }), null);
            }
            catch (Exception ex)
            {
                logger.Error("播放" + ex.Message + "ex:" + ex);
            }
        }

        /// <summary>
        /// 历史消息
        /// </summary>
        private void HandleHistoryMessage()
        {
            // A null or empty list does nothing; otherwise each entry is replayed in list order
            // with its tag, body and group id.
            List<HistoryMessageEntity> historyMessageList = App.ImClient.GetHistoryMessages();
            if (historyMessageList != null && historyMessageList.Count > 0)
            {
                foreach (var item in historyMessageList)
                {
                    ImClient_OnMessage(item.messageTag, item.msgBody, item.gid);
                }
            }
        }
    }
}
