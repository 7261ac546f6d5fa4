/*
 * Reacts to classroom settings and session messages pushed over IM. It updates the shared
 * LorvoTix.CommonInfo.InteractiveInfo state on the calling thread and then queues the matching UI
 * changes onto the window's Dispatcher. Image permission, help URL and chat frequency are compared
 * with their cached values and only trigger UI work when they differ. The mic-connect flag
 * reapplies its buttons on every message. The token-change handler re-checks the join code through
 * RoomService and closes the window if the server rejects it. The already-logged-in handler
 * disconnects IM first and then lets the user choose between reloading and ending the process.
 */
using jaltatro.CommonControl;
using jaltatro.CommonControl.ChatArea;
using jaltatro.CommonWindow;
using jaltatro.Common;
using jaltatro.CourseSub;
using jaltatro.Entity;
using jaltatro.Service;
using log4net;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents.Serialization;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace LorvoTix
{
    /// <summary>
    /// AssistantWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AssistantWindow : Window
    {
        /// <summary>
        /// Caches the image permission and updates upload ability only when the value changed. A
        /// value of 1 disables image upload and any other value enables it, so 0 and 2 both allow
        /// it. The cast throws if the field is absent or not numeric, and the catch below logs that
        /// without touching any state.
        /// </summary>
        private void HandleMessageClassSettingsImgChange(dynamic msgBody)
        {
            try
            {
                int imageSendPermissions = (int)msgBody.imageSendPermissions;
                if (imageSendPermissions != LorvoTix.CommonInfo.InteractiveInfo.ImageSendPermissions)
                {
                    LorvoTix.CommonInfo.InteractiveInfo.ImageSendPermissions = imageSendPermissions;
                    // The lambda captures the local value, not the shared field, so a later
                    // message that changes the field before this runs does not alter what this
                    // queued call applies. settingWindow is only updated while it is open.
                    Dispatcher.BeginInvokeLogged(new Action(() =>
                    {
                        chatArea.CanUploadImage = imageSendPermissions != 1;
                        if (settingWindow != null)
                        {
                            settingWindow.ChangeAuthorityStuImg(imageSendPermissions);
                        }
                    }), imMessageDispatcherPriority);
                }
            }
            catch (Exception ex)
            {
                logger.Error($"AssistantWindow HandleMessageClassSettingsImgChange Error:{ex.Message}", ex);
            }
        }
        /// <summary>
        /// Applies a full settings snapshot. Every field is cast before any state is written, so a
        /// body missing one of them throws here and leaves all cached settings unchanged.
        /// </summary>
        private void HandleMessageClassSettingsChange(dynamic msgBody)
        {
            try
            {
                int imageSendPermissions = (int)msgBody.imageSendPermissions;
                int flagAllowHelp = (int)msgBody.flagAllowHelp;
                string helpUrl = (string)msgBody.helpUrl;
                int flagOpenMicConnect = (int)msgBody.flagOpenMicConnect;
                int? chatFrequency = (int?)msgBody.chatFrequency;
                // The help URL is only kept when flagAllowHelp is exactly 1. Any other value
                // stores null, which differs from a non-null cached URL and so clears it in the
                // help window.
                if (flagAllowHelp != 1)
                {
                    helpUrl = null;
                }
                // This branch is not gated on a change: the flag and the hand-up button pair are
                // rewritten on every settings message. A value of 0 shows btnAllowHandUp, and
                // every non-zero value shows btnForbidHandUp.
                if (flagOpenMicConnect == 0)
                {
                    LorvoTix.CommonInfo.InteractiveInfo.IsBlodLink = true;
                    Dispatcher.BeginInvokeLogged(new Action(() =>
                    {
                        btnForbidHandUp.Visibility = Visibility.Collapsed;
                        btnAllowHandUp.Visibility = Visibility.Visible;
                    }), DispatcherPriority.ApplicationIdle);
                }
                else
                {
                    LorvoTix.CommonInfo.InteractiveInfo.IsBlodLink = false;
                    Dispatcher.BeginInvokeLogged(new Action(() =>
                    {
                        btnAllowHandUp.Visibility = Visibility.Collapsed;
                        btnForbidHandUp.Visibility = Visibility.Visible;
                    }), DispatcherPriority.ApplicationIdle);
                }
                if (helpUrl != LorvoTix.CommonInfo.InteractiveInfo.HelpUrl)
                {
                    LorvoTix.CommonInfo.InteractiveInfo.HelpUrl = helpUrl;
                    Dispatcher.BeginInvokeLogged(new Action(() =>
                    {
                        // The queued action reads the shared HelpUrl when it runs, so if several
                        // changes arrive before the idle callback, the help window receives the
                        // latest one.
                        if (infowin != null)
                        {
                            infowin.ChangeHelpUrl(LorvoTix.CommonInfo.InteractiveInfo.HelpUrl);
                        }
                    }), DispatcherPriority.ApplicationIdle);
                }

                // The comparison is between int? values, so a switch between null and a number
                // also counts as a change.
                if (chatFrequency != LorvoTix.CommonInfo.InteractiveInfo.LiveRoomInfo.chatFrequency)
                {
                    LorvoTix.CommonInfo.InteractiveInfo.LiveRoomInfo.chatFrequency = chatFrequency;
                    Dispatcher.BeginInvokeLogged(new Action(() =>
                    {
                        // chatFrequency is in seconds and SendChatMsgLimitTime in milliseconds, so
                        // 5 becomes 5000, while null clears the limit to 0. The value is read from
                        // the shared field at run time, not from the captured local.
                        if (LorvoTix.CommonInfo.InteractiveInfo.LiveRoomInfo.chatFrequency != null)
                        {
                            chatArea.ChatControl.SendChatMsgLimitTime = (int)LorvoTix.CommonInfo.InteractiveInfo.LiveRoomInfo.chatFrequency * 1000;
                        }
                        else
                        {
                            chatArea.ChatControl.SendChatMsgLimitTime = 0;
                        }
                    }), DispatcherPriority.ApplicationIdle);
                }

                // Same rule as HandleMessageClassSettingsImgChange: 1 disables image upload, and
                // other values enable it and are passed on to an open settingWindow.
                if (imageSendPermissions != LorvoTix.CommonInfo.InteractiveInfo.ImageSendPermissions)
                {
                    LorvoTix.CommonInfo.InteractiveInfo.ImageSendPermissions = imageSendPermissions;
                    Dispatcher.BeginInvokeLogged(new Action(() =>
                    {
                        chatArea.CanUploadImage = imageSendPermissions != 1;
                        if (settingWindow != null)
                        {
                            settingWindow.ChangeAuthorityStuImg(imageSendPermissions);
                        }
                    }), imMessageDispatcherPriority);
                }
            }
            catch (Exception ex)
            {
                logger.Error($"AssistantWindow HandleMessageClassSettingsChange Error:{ex.Message}", ex);
            }
        }
        /// <summary>
        /// 扫码登录主讲摄像头头像
        /// </summary>
        private void HandleMessage4CameraImg(dynamic msgBody)
        {
            // msgBody is read inside the queued action, on the UI thread. cameraImgUrl is appended
            // directly after ServerUrl plus the /assetsView segment with no separator added, so it
            // needs its own leading slash to form a valid path.
            Dispatcher.BeginInvokeLogged(new Action(() =>
            {
                logger.Info("更新主讲摄像头头像...");
                gdCameraImg.Visibility = Visibility.Visible;
                imgCamera.Source = new BitmapImage(new Uri((string)(App.AppParams.ServerUrl + "/assetsView" + msgBody.cameraImgUrl), UriKind.RelativeOrAbsolute));
            }), imMessageDispatcherPriority);
        }


        /// <summary>
        /// Public entry point that re-validates App.joinCode against the room service. Only a
        /// non-null response whose code differs from 1 ends the session; a null entity or a thrown
        /// error is only logged.
        /// </summary>
        public void HandleMessageSysTokenChange()
        {
            // The lambda is async, so the Dispatcher only runs it synchronously up to the first
            // await. The try block still catches failures from CheckChatRoom because they are
            // rethrown at the await inside it.
            Dispatcher.BeginInvokeLogged(new Action(async () =>
            {
                try
                {
                    RoomService roomService = new RoomService(App.serverUrl, App.roomId, App.partnerId,
                                        App.appKey);
                    BaseEntity entity;
                    entity = await roomService.CheckChatRoom(App.joinCode);
                    if (entity != null)
                    {
                        if (1 != entity.code)
                        {
                            // The dialog is modal, so the flags and closing steps below only run
                            // after the user dismisses it. isDirectClose is set before Close so it
                            // is already in place when the window's closing logic runs.
                            EvnevexMessageBox.ShowDialog("参加码已失效，请退出重试", this);
                            isJoinCodeChanged = true;
                            DoCloseAssistantWindow();
                            isDirectClose = true;
                            Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.Error("邀请码变更" + ex.Message, ex);
                }
            }), DispatcherPriority.ApplicationIdle);
        }

        private void HandleMessage4UseAlreadyLogin()
        {
            logger.Info("Const.MSG_USER_ALREADY_LOGIN被挤出");
            Dispatcher.BeginInvokeLogged(new Action(() =>
            {
                try
                {
                    // 先登出IM服务器
                    App.ImClient.Disconnect(needLogoutIm, false);
                    // The settings window, the system-check and settings buttons and the offline
                    // banner are all handled before the modal prompt, so they stay in that state
                    // whichever answer the user picks.
                    if (settingWindow != null)
                    {
                        settingWindow.Close();
                    }
                    btnSystemCheck.Visibility = Visibility.Collapsed;
                    btnSetting.Visibility = Visibility.Collapsed;
                    lblOffline.Content = "你的账号刚刚在其他地方登录 ，你已被迫下线";
                    gdOffline.Visibility = Visibility.Visible;
                    MessageBoxResult result = EvnevexMessageBox.ShowDialog("你的账号已在其他地方登录，是否强制登录", "提示", "强制登录", "取消", MessageBoxButton.OKCancel, this);
                    // OK closes the window with isReload set and leaves the process running.
                    // Cancel closes the window and then calls Environment.Exit(0), which ends the
                    // whole process right after Close returns.
                    if (result == MessageBoxResult.OK)
                    {
                        logger.Info("被挤：强制登录");
                        isDirectClose = true;
                        isReload = true;
                        Close();
                    }
                    else
                    {
                        isDirectClose = true;
                        Close();
                        System.Environment.Exit(0);
                    }
                }
                catch (Exception ex)
                {
                    logger.Error("HandleMessage4UseAlreadyLogin:" + ex.Message, ex);
                }
            }), imMessageDispatcherPriority);
        }
    }
}
