/*
 * Applies IM pushes that change who is online and who may chat. Login-state messages add a user
 * to, or remove one from, the chat area's online list. Chat-block and chat-allow messages either
 * flip the room-wide ban (InteractiveInfo.FlagAllowChat plus the all-banned checkbox) or set
 * isChatBannd on the listed users who are currently online. The calls here that read or change
 * chatArea.OnlineUserList are made under ChatAreaTabControl.OnlineUserListLocker, and the UI work
 * runs through the window's Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LorvoTix.Help;
using LorvoTix.CommonInfo;
using jaltatro.Common;
using jaltatro.CommonControl.ChatArea;
using jaltatro.Entity.Room;
using System.Linq;

namespace LorvoTix
{
    /// <summary>
    /// AssistantWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AssistantWindow : Window
    {
        /// <summary>
        /// 登录状态
        /// </summary>
        /// <param name="msgBody"></param>
        private void HandleMessage4LoginState(dynamic msgBody)
        {
            // The whole body, including every cast of msgBody, runs on the UI thread, so a
            // malformed message is caught and logged there.
            this.Dispatcher.BeginInvokeLogged(new Action(() =>
            {
                try
                {
                    OnlineUserEntity user01 = new OnlineUserEntity();
                    user01.userCode = (string)msgBody.userCode;
                    user01.userName = (string)msgBody.userName;
                    user01.userRole = (int)msgBody.userRole;  //参加课堂人员的用户角色 判断进入课堂人员中的角色类型（老师、学生、旁听者） 2表示老师，1表示学生  3 表示旁听者
                    user01.deviceType = (int)msgBody.deviceType;
                    string avatar = (string)msgBody.avatar;
                    user01.avatar = CommonHelper.GetAvatar(avatar, user01.userCode);
                    // Only flagOnline equal to 1 counts as online. Any other value takes the
                    // offline branch and removes the user.
                    if (msgBody.flagOnline == 1)
                    {
                        logger.Info("用户上线 MESSAGE_USER_LOGIN_STATE:" + user01.userCode + "姓名：" + user01.userName);
                        user01.isOnline = true;
                        string userType = (string)msgBody.userType;
                        // userType arrives as a string, and only the exact value "3" marks the
                        // user as banned from chat on arrival. Other values leave isChatBannd at
                        // its default.
                        if (userType == "3")
                            user01.isChatBannd = true;
                        lock (ChatAreaTabControl.OnlineUserListLocker)
                        {
                           // 用户上线刷新房间列表
                            chatArea.AddOnlineUser(user01,App.userCode);
                        }
                        // The black-list check runs outside the online-list lock and removes the
                        // user only when their code is found. A user blacklisted earlier is
                        // therefore cleared from that list when they log back in.
                        List<OnlineUserEntity> blackUserList = chatArea.BlackUserList;
                        //判断黑名单中是否存在次用户，存在：则删除
                        int findIndex = blackUserList.FindIndex(q => q.userCode == user01.userCode);
                        if (findIndex > -1)
                        {
                            this.chatArea.RemoveBlackUser(user01.userCode);
                        }
                    }
                    else
                    {
                        // The offline path still builds the full entity, but only its userCode is
                        // used to remove the user.
                        logger.Info("用户下线 MESSAGE_USER_LOGIN_STATE:" + user01.userCode + "姓名：" + user01.userName);
                        lock (ChatAreaTabControl.OnlineUserListLocker)
                        {
                            //下线。去除参数一的的元素.
                            this.chatArea.RemoveOnlineUser(user01.userCode);
                        }
                    }

                }
                catch (Exception er)
                {
                    logger.Error("下线 MESSAGE_USER_LOGIN_STATE" + er.Message, er);
                }
            }), imMessageDispatcherPriority);
        }


        /// <summary>
        /// 被禁言
        /// </summary>
        /// <param name="msgBody"></param>
        private void HandleMessage4ChatBlocked(dynamic msgBody)
        {
            try
            {
                int flagAll = (int)msgBody.flagAll;
                // flagAll 1 bans everyone by setting FlagAllowChat to true and ticking the
                // all-banned checkbox. Per-user flags are left untouched.
                if (flagAll == 1)//全体禁言
                {
                    this.Dispatcher.BeginInvokeLogged(new Action(delegate ()
                    {
                        try
                        {
                            InteractiveInfo.FlagAllowChat = true;
                            chatArea.ChatControl.SetAllBannedChecked(true);
                        }
                        catch (Exception er)
                        {
                            logger.Error("被全体禁言:" + er.Message, er);
                        }
                    }), imMessageDispatcherPriority);
                }
                else//单独禁言
                {
                    // The list is parsed on the calling thread, and a null or empty list queues
                    // nothing.
                    List<string> userList = msgBody.userList.ToObject<List<string>>();
                    if (userList != null && userList.Count > 0)
                    {
                        this.Dispatcher.BeginInvokeLogged(new Action(delegate ()
                        {
                            try
                            {
                                List<OnlineUserEntity> find = null;
                                lock (ChatAreaTabControl.OnlineUserListLocker)
                                {
                                    // Only users already in the online list are marked. A listed
                                    // user who is not online when this runs gets no flag here.
                                    find = chatArea.OnlineUserList.FindAll(u => userList.Contains(u.userCode));
                                }
                                if (find != null && find.Count > 0)
                                {
                                    // The flag is set on the found entities after the lock has
                                    // been released.
                                    foreach (var item in find)
                                    {
                                        item.isChatBannd = true;
                                    }
                                }
                            }
                            catch (Exception er)
                            {
                                logger.Error("被单独禁言" + er.Message, er);
                            }
                        }), DispatcherPriority.ApplicationIdle);
                    }
                }
            }
            catch (Exception er)
            {
                logger.Error("被禁言" + er.Message, er);
            }
        }

        /// <summary>
        /// 允许发言
        /// </summary>
        /// <param name="msgBody"></param>
        private void HandleMessage4ChatAllow(dynamic msgBody)
        {
            // Unlike the block handler, even the flagAll cast happens inside the queued action, so
            // errors surface on the UI thread.
            this.Dispatcher.BeginInvokeLogged(new Action(delegate ()
            {
                try
                {

                    int flagAll = (int)msgBody.flagAll;
                    // Lifting the room-wide ban also clears isChatBannd on every online user,
                    // including those banned one by one, so individual bans do not survive a
                    // global unban.
                    if (flagAll == 1)//全体解除禁言
                    {
                        InteractiveInfo.FlagAllowChat = false;
                        chatArea.ChatControl.SetAllBannedChecked(false);
                        lock (ChatAreaTabControl.OnlineUserListLocker)
                        {
                            chatArea.OnlineUserList.ForEach(u => {
                                if (u.isChatBannd)
                                {
                                    u.isChatBannd = false;
                                }
                            });
                        }
                    }
                    else//单独解除禁言
                    {
                        // Individual unbans only reach users who are currently in the online list.
                        List<string> userList = msgBody.userList.ToObject<List<string>>();
                        List<OnlineUserEntity> find = null;
                        lock (ChatAreaTabControl.OnlineUserListLocker)
                        {
                            find = chatArea.OnlineUserList.FindAll(u => userList.Contains(u.userCode));
                        }
                        if (find != null && find.Count > 0)
                        {
                            foreach (var item in find)
                            {
                                item.isChatBannd = false;
                            }
                        }
                    }
                }
                catch (Exception er)
                {
                    logger.Error("允许发言" + er.Message, er);
                }
            }), imMessageDispatcherPriority);
        }
    }
}
