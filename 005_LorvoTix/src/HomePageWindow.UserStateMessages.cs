/*
 * Applies classroom status messages to the chat area: users going online or offline, chat bans and
 * chat unbans, either for the whole room or for listed user codes. Each handler does its UI work
 * in a delegate handed to the dispatcher at ApplicationIdle priority. Every read or change of the
 * online user list here is done under ChatAreaTabControl.OnlineUserListLocker, the same lock the
 * kick handler uses. Room-wide ban state is kept in InteractiveInfo.FlagAllowChat and the chat
 * control's all-banned check box, and single-user ban state in each OnlineUserEntity's isChatBannd
 * flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using LorvoTix.CommonInfo;
using LorvoTix.Help;
using jaltatro;
using jaltatro.Common;
using jaltatro.CommonControl.ChatArea;
using jaltatro.Entity.Room;

namespace LorvoTix
{
    /// <summary>
    /// HomePageWindow.xaml 的交互逻辑
    /// </summary>
    public partial class HomePageWindow : System.Windows.Window
    {
        #region 处理课堂消息
        /// <summary>
        /// 处理师生在线状态消息
        /// </summary>
        /// <param name="msgBody"></param>
        private void HandleMessage4UserLoginState(dynamic msgBody)
        {
            this.Dispatcher.BeginInvokeLogged(new Action(() =>
            {
                // userRole and deviceType are cast explicitly, while userCode and userName rely on
                // the dynamic conversion to string.
                OnlineUserEntity cUser = new OnlineUserEntity()
                {
                    userCode = msgBody.userCode,
                    userName = msgBody.userName,
                    userRole = (int)msgBody.userRole,
                    deviceType = (int)msgBody.deviceType
                };

                string avatar = msgBody.avatar;
                cUser.avatar = CommonHelper.GetAvatar(avatar, cUser.userCode);

                // Only a flagOnline of 1 means online; any other value takes the offline branch.
                if (msgBody.flagOnline == 1)
                {
                    logger.Info("用户上线MESSAGE_USER_LOGIN_STATE：" + cUser.userCode + "  姓名：" + cUser.userName);
                    string userType = msgBody.userType;
                    cUser.isOnline = true;
                    // A userType of "3" makes the user appear already banned from chatting.
                    if (userType == "3")
                    {
                        cUser.isChatBannd = true;
                    }
                    lock (ChatAreaTabControl.OnlineUserListLocker)
                    {
                        this.chatArea.AddOnlineUser(cUser, App.userCode);
                    }

                    // A user who comes back online is taken off the blacklist if an entry with the
                    // same user code exists.
                    var temp = this.chatArea.BlackUserList;
                    int index = temp.FindIndex(q => q.userCode == cUser.userCode);
                    if (index>-1)
                    {
                        this.chatArea.RemoveBlackUser(cUser.userCode);
                    }

                    // If thisApp is null the business callback is skipped; otherwise it gets the
                    // new state and the entity built above.
                    thisApp?.BusinessCallbacks.UserOnlineStatusChanged(this, true, cUser);
                }
                else
                {
                    // For an offline message only the user code matters for the list, because
                    // removal is by code; the other built fields only feed the log and the
                    // callback.
                    logger.Info("用户下线MESSAGE_USER_LOGIN_STATE：" + cUser.userCode + "  姓名：" + cUser.userName);
                    lock (ChatAreaTabControl.OnlineUserListLocker)
                    {
                        this.chatArea.RemoveOnlineUser(cUser.userCode);
                    }

                    thisApp?.BusinessCallbacks.UserOnlineStatusChanged(this, false, cUser);
                }
            }), DispatcherPriority.ApplicationIdle);
        }
        
        /// <summary>
        /// 聊天互动禁言处理
        /// </summary>
        /// <param name="msgBody"></param>
        private void HandleMessage4ChatBlocked(dynamic msgBody)
        {
            // flagAll is read on the calling thread before any dispatching; 1 means the whole
            // room, and any other value means the listed users.
            int flagAll = msgBody.flagAll;
            //1全员禁言
            if (flagAll==1)
            {
                this.Dispatcher.BeginInvokeLogged(new Action(() =>
                {
                    try {
                        InteractiveInfo.FlagAllowChat = true;
                        this.chatArea.ChatControl.SetAllBannedChecked(true);
                    }          catch(Exception e) {
                        logger.Error("被全体禁言:"+e.Message,e);
                    }
                  
                }), DispatcherPriority.ApplicationIdle);
            }
            else //单个禁言
            {
                // userList is converted with ToObject, so msgBody.userList is expected to be a
                // JSON token; a null or empty result queues no work.
                List<string> userList = msgBody.userList.ToObject<List<string>>();
                if (userList!=null && userList.Count>0)
                {
                    this.Dispatcher.BeginInvokeLogged(new Action(() =>
                    {
                        try {
                            List<OnlineUserEntity> users = null;
                            lock (ChatAreaTabControl.OnlineUserListLocker)
                            {
                                // The matching users are collected under the lock and flagged
                                // after it is released; FindAll returns the same entity objects
                                // the online list holds, so the flag change shows in the list.
                                users = this.chatArea.OnlineUserList.FindAll(u => userList.Contains(u.userCode));
                            }

                            if (users != null && users.Count > 0)
                            {
                                foreach (var u in users)
                                {
                                    u.isChatBannd = true;
                                }
                            }
                        }catch(Exception e) {
                            logger.Error("被单独禁言"+e.Message,e);
                        }
                      
                    }), DispatcherPriority.ApplicationIdle);
                }
            }

        }

        /// <summary>
        /// 允许聊天处理
        /// </summary>
        /// <param name="msgBody"></param>
        private void HandleMessage4ChatAllow(dynamic msgBody)
        {
            this.Dispatcher.BeginInvokeLogged(new Action(() =>
            {
                try
                {
                    // Here flagAll is read inside the dispatched delegate, so a bad message body
                    // is caught and logged by the surrounding try.
                    int flagAll = msgBody.flagAll;
                    //1全员解禁
                    if (flagAll == 1)
                    {
                        InteractiveInfo.FlagAllowChat = false;
                        this.chatArea.ChatControl.SetAllBannedChecked(false);

                        lock (ChatAreaTabControl.OnlineUserListLocker)
                        {
                            // Each online user's own ban flag is cleared too, so single bans set
                            // earlier do not outlive a room-wide unban.
                            this.chatArea.OnlineUserList.ForEach(u =>
                            {
                                if (u.isChatBannd)
                                {
                                    u.isChatBannd = false;
                                }
                            });
                        }
                    }
                    else //单个解禁
                    {
                        List<string> userList = msgBody.userList.ToObject<List<string>>();

                        List<OnlineUserEntity> users = null;
                        lock (ChatAreaTabControl.OnlineUserListLocker)
                        {
                            // Only users in the online list are unbanned; codes in the message
                            // that have no online entry are ignored.
                            users = this.chatArea.OnlineUserList.FindAll(u => userList.Contains(u.userCode));
                        }

                        if (users != null && users.Count > 0)
                        {
                            foreach (var u in users)
                            {
                                u.isChatBannd = false;
                            }
                        }
                    }
                }
                catch(Exception e) {
                    logger.Error("允许发言:"+e.Message,e);
                }
               
            }), DispatcherPriority.ApplicationIdle);
        }
        #endregion


    }
}
