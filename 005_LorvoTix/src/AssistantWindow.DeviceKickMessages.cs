/*
 * Handles two IM messages: a user's device state and a kick-out notice. The device handler builds
 * an OnlineUserEntity from the message body. It uses that entity only when the user is the one
 * currently speaking, and then mirrors the cam flag into the speaker's isCameraOpen and
 * App.MicCameraOpenStatus. The kick handler runs on the dispatcher and moves each kicked remote
 * user from the online list to the black list. If the local user is in the list, it calls
 * HandleKickMessage with "402" instead.
 */
#region

using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Web;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using ElreVio;
using EvnevexPptAssist;
using LorvoTix.CommonControl;
using LorvoTix.Entity;
using LorvoTix.Help;
using LorvoTix.Service;
using SelveVia;
using jaltatro;
using jaltatro.Common;
using jaltatro.Entity.Room;
using log4net;
using Microsoft.Win32;
using MoonPdfLib;
using Newtonsoft.Json;

#endregion

namespace LorvoTix
{
    /// <summary>
    ///     AssistantWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AssistantWindow
    {
        #region 处理各类消息

        /// <summary>
        ///     处理设备消息
        /// </summary>
        /// <param name="msgBody"></param>
        private void HandleMessage4Device(dynamic msgBody)
        {
            OnlineUserEntity deviceUser = new OnlineUserEntity();
            deviceUser.userCode = (string)msgBody.user.userCode;
            deviceUser.userName = (string)msgBody.user.userName;
            deviceUser.userRole = (int)msgBody.user.userRole;
            deviceUser.deviceType = (int)msgBody.user.deviceType;
            string avatar = (string)msgBody.user.avatar;
            // The raw avatar value is passed through CommonHelper.GetAvatar together with the user
            // code before it is stored.
            deviceUser.avatar = CommonHelper.GetAvatar(avatar, deviceUser.userCode);
            // Only the current speaker's camera state is tracked; messages about other users
            // change nothing. cam 1 marks the camera as open, cam 0 marks it as closed, and any
            // other value is ignored.
            if (chatArea.SpeakingControl.CurrentSpeakingUser != null &&
                chatArea.SpeakingControl.CurrentSpeakingUser.userCode == deviceUser.userCode)
            {
                //点击摄像头本地图标时响应摄像头显示
                if (msgBody.cam == 1)
                {
                    chatArea.SpeakingControl.CurrentSpeakingUser.isCameraOpen = true;
                    App.MicCameraOpenStatus = true;
                }
                else if (msgBody.cam == 0)
                {
                    chatArea.SpeakingControl.CurrentSpeakingUser.isCameraOpen = false;
                    App.MicCameraOpenStatus = false;
                }
            }
        }

        /// <summary>
        ///     处理踢人消息
        /// </summary>
        /// <param name="msgBody"></param>
        private void HandleMessage4UserKick(dynamic msgBody)
        {
            DispatcherExtension.BeginInvokeLogged(this.Dispatcher, new Action(() =>
            {
                try
                {
                    logger.Info("处理踢人消息");
                    var userCodeList = new List<string>();
                    // The body's userList must be a JSON array of strings. A missing field throws
                    // and is logged by the catch below.
                    userCodeList = msgBody.userList.ToObject<List<string>>();
                    foreach (var code in userCodeList)
                    {
                        if (code != App.userCode)
                        {
                            // Users that are not in the online list are skipped, so they are not
                            // added to the black list here.
                            var user = this.chatArea.FindOnlineUserByCode(code);
                            if (user != null)
                            {
                                logger.Info("移出在线列表，移入黑名单：" + user.userCode + ", name=" + user.userName);
                                // The user is removed from the online list first, then flagged
                                // offline and blacklisted, and the same entity object is added to
                                // the black list.
                                this.chatArea.RemoveOnlineUser(code);

                                user.isOnline = false;
                                user.isBlackUser = true;
                                this.chatArea.AddBlackUser(user);
                            }
                        }
                        else
                        {
                            // The local user being kicked is passed to HandleKickMessage with code
                            // "402", and the loop goes on with the remaining codes.
                            HandleKickMessage("402");
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.Error("被踢出" + ex.Message, ex);
                }
            }), imMessageDispatcherPriority, null);
        }

        #endregion
    }
}
