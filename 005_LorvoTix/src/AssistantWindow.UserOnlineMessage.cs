/*
 * Handles two IM pushes about people in the room, queuing both onto the window's Dispatcher at
 * imMessageDispatcherPriority. A user coming online is added to the chat area's online list and
 * dropped from its black list. A forced end of speaking that names the current user tears down the
 * local mic, speaker and camera, then reports the mic link as closed.
 */
#define TRACE

using System;
using System.Windows;
using System.Windows.Threading;
using System.Collections.Generic;
using log4net;
using jaltatro.Entity.Room;
using jaltatro.Common;
using LorvoTix.Help;
using LorvoTix.CommonInfo;

namespace LorvoTix
{
    public partial class AssistantWindow : Window
    {
        /// <summary>
        /// 处理服务器推送的用户上线通知
        /// </summary>
        /// <param name="msgBody">消息体</param>
        private void HandleMessage4UserOnline(dynamic msgBody)
        {
            // The user's name is read and logged before dispatch, while the entity itself is built
            // on the UI thread inside the try.
            logger.Info("用户上线" + msgBody.user.userName);
            this.Dispatcher.BeginInvoke(
              new Action(() =>
              {
                  try
                  {
                      OnlineUserEntity userInfo = new OnlineUserEntity();
                      userInfo.userCode = (string)msgBody.user.userCode;
                      userInfo.userName = (string)msgBody.user.userName;
                      userInfo.userRole = (int)msgBody.user.userRole;
                      userInfo.deviceType = (int)msgBody.user.deviceType;
                      userInfo.isOnline = true;
                      string avatar = (string)msgBody.user.avatar;
                      // The two extra GetAvatar arguments are passed as null here.
                      userInfo.avatar = CommonHelper.GetAvatar(avatar, userInfo.userCode, null, null);

                      logger.Info("用户上线MESSAGE_USER_ONLINE" + userInfo.userCode + "姓名：" + userInfo.userName);

                      // The user is added first and then the same code is removed from the black
                      // list, so a user who comes back online is no longer blacklisted.
                      chatArea.AddOnlineUser(userInfo, App.userCode);
                      chatArea.RemoveBlackUser(userInfo.userCode);
                  }
                  catch (Exception e)
                  {
                      logger.Error("MESSAGE_USER_ONLINE:" + e.Message, e);
                  }
              }), imMessageDispatcherPriority, null);
        }
        /// <summary>
        /// 处理服务器推送的 强制下麦
        /// </summary>
        /// <param name="msgBody">消息体</param>
        private void HandleMessage4ForceOffMic(dynamic msgBody)
        {
            logger.Info("老师结束发言");
            List<string> userList = msgBody.userList.ToObject<List<string>>();
            // The message lists every user to take off the mic. Clients not in the list do
            // nothing, and the check is an exact match on App.userCode.
            if (userList.Contains(App.userCode))
            {
                this.Dispatcher.BeginInvoke(
                            new Action(async () =>
                            {
                                try
                                {
                                    logger.Info("老师结束发言：开始下麦");
                                    gridHandUp.Visibility = Visibility.Visible;
                                    btnHandUp.Visibility = Visibility.Visible;
                                    btnEndHandUp.Visibility = Visibility.Collapsed;
                                    //更新界面状态
                                    InteractiveInfo.IsMicLinking = false;
                                    InteractiveInfo.IsHandUping = false;
                                    chatArea.SpeakingControl.RemoveIsStreamBreak();
                                    //更新自己的界面
                                    chatArea.OnSpeakingEnd();

                                    // Local capture is stopped and the camera closed before others
                                    // are told, so the mic link is reported closed only after this
                                    // client has stopped its own devices.
                                    InteractiveInfo.EvnevexCatureApi.StopMic();
                                    InteractiveInfo.EvnevexCatureApi.StopSpk();
                                    camera.CloseCameraAndPush(true, false);
                                    InteractiveInfo.CameraIsOpen = false;
                                    //调用消息接口，更新其它人的界面状态
                                    InteractiveInfo.IsMicCamLinking = false;
                                    // A false result is only logged, with no retry. The local
                                    // state above stays torn down either way.
                                    bool result = await messageApiHelper.MicLinkConnect(false, App.userCode);
                                    if (!result)
                                    {
                                        logger.Info("老师结束发言：调用消息接口失败");
                                    }
                                    logger.Info("老师结束发言：下麦结束");
                                }
                                catch (Exception e)
                                {
                                    logger.Error("MESSAGE_CLASS_FORCE_OFF_MIC:" + e.Message, e);
                                }
                            }), imMessageDispatcherPriority, null);
            }
        }
    }
}
