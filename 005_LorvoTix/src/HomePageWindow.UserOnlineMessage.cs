/*
 * Turns a user-online message into an OnlineUserEntity. On the dispatcher at ApplicationIdle
 * priority, it adds the user to the chat area's online list and then drops the same user code from
 * the blacklist, so a returning user is no longer shown as kicked.
 */
using jaltatro.CommonControl;
using jaltatro.CommonControl.ChatArea;
using jaltatro.Entity;
using jaltatro.Entity.Room;
using System.Windows.Threading;
using log4net;
using jaltatro.Common;
using System;
using LorvoTix.Help;
using JalbeLio;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;

namespace LorvoTix
{
    /// <summary>
    /// 课程主页面
    /// </summary>
    public partial class HomePageWindow
    {
       #region 处理 "用户上线" 消息
        private void HandleMessage4UserOnline(dynamic msgBody)
        {
            base.Dispatcher.BeginInvokeLogged(new Action(() =>
            {
                logger.Info("用户上线" + msgBody.user.userName);

                string avatar;
                OnlineUserEntity user = new OnlineUserEntity
                {
                    userCode = (string)msgBody.user.userCode,
                    userName = (string)msgBody.user.userName,
                    userRole = (int)msgBody.user.userRole,
                    deviceType = (int)msgBody.user.deviceType,
                    isOnline = true
                };
                // The avatar from the message is resolved through CommonHelper.GetAvatar together
                // with the user code before the user is shown.
                avatar = (string)msgBody.user.avatar;
                user.avatar = CommonHelper.GetAvatar(avatar, user.userCode);

                logger.Info("用户上线MESSAGE_USER_ONLINE" + user.userCode + "姓名：" + user.userName);
                chatArea.AddOnlineUser(user, App.userCode);
                chatArea.RemoveBlackUser(user.userCode);
            }), DispatcherPriority.ApplicationIdle);
        }

        
        #endregion 
    }
}
