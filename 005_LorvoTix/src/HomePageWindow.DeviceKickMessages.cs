/*
 * Handles two pushed room messages on the UI thread at ApplicationIdle priority: a user's device
 * status and a kick list. The device handler changes state only when the message is about the user
 * currently speaking, copying the camera flag into that user and App.MicCameraOpenStatus. The kick
 * handler moves each kicked user from the online list into the blacklist, or runs OnKickedOut when
 * the list names this client.
 */
using jaltatro.CommonControl;
using jaltatro.Entity.Room;
using System;
using LorvoTix.Help;
using Newtonsoft.Json;
using System.Windows;
using System.Net.WebSockets;
using Newtonsoft.Json.Linq;
using log4net;
using System.Windows.Media.Effects;
using jaltatro.CommonControl.ChatArea;
using Xceed.Wpf.Toolkit;
using System.Windows.Controls;
using SelveVia;
using jaltatro.Common;
using System.Collections.Generic;

namespace LorvoTix
{
    public partial class HomePageWindow
    {
        private void HandleMessage4UserDevice(dynamic msgBody)
        {                      
            this.Dispatcher.BeginInvokeLogged(new Action(() => {
                // The entity is built from the dynamic message, but only its userCode is used
                // below, to compare with the current speaker; the other fields are read but
                // unused.
                OnlineUserEntity online = new OnlineUserEntity()
                {
                    userCode = (string)msgBody.user.userCode,
                    userName = (string)msgBody.user.userName,
                    userRole = (int)msgBody.user.userRole,
                    deviceType = (int)msgBody.user.deviceType,
                    avatar = CommonHelper.GetAvatar((string)msgBody.user.avatar, (string)msgBody.user.userCode),
                   
                };
                if (this.chatArea.SpeakingControl.CurrentSpeakingUser != null)
                {
                    if (this.chatArea.SpeakingControl.CurrentSpeakingUser.userCode==online.userCode)
                    {
                        // cam 1 marks the speaker's camera open and 0 closed; any other value
                        // leaves both flags unchanged.
                        if (msgBody.cam == 1)
                        {
                            this.chatArea.SpeakingControl.CurrentSpeakingUser.isCameraOpen = true;
                            App.MicCameraOpenStatus = true;
                        }
                        else if (msgBody.cam == 0)
                        {
                            this.chatArea.SpeakingControl.CurrentSpeakingUser.isCameraOpen = false;//修改当前发言人状态
                            App.MicCameraOpenStatus = false ;
                        }
                    }
                }

            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle, null);
        }


        private void HandleMessage4UserKick(dynamic msgBody)
        {
            this.Dispatcher.BeginInvokeLogged(new Action(() =>
            {
                try
                {
                    logger.Info("处理踢人消息");
                    // userList arrives as a JSON array of user codes. Each code is handled on its
                    // own, so a list naming both other users and this client updates the blacklist
                    // and also kicks this client.
                    List<string> userCodes = msgBody.userList.ToObject<List<string>>();
                    foreach(string userCode in userCodes)
                    {
                        if (userCode != App.userCode)
                        {
                            // The lookup, removal from the online list and insertion into the
                            // blacklist run under the shared OnlineUserListLocker, as one step for
                            // any code that also takes that lock. A code not in the online list is
                            // skipped.
                            lock (ChatAreaTabControl.OnlineUserListLocker)
                            {
                                var user = chatArea.FindOnlineUserByCode(userCode);
                                if (user != null)
                                {
                                    logger.Info("移出在线列表，移入黑名单：" + user.userCode +", name="+user.userName);
                                    chatArea.RemoveOnlineUser(userCode);
                                    user.isOnline = false;
                                    user.isBlackUser = true;
                                    chatArea.AddBlackUser(user);
                                }
                            }
                        }
                        else
                        {
                            logger.Info("踢人消息：踢自己");

                            OnKickedOut();
                        }
                    }
                }catch(Exception ex)
                {
                    logger.Error("被踢出" + ex.Message, ex);
                }
            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle, null);
        }
    }
}
