/*
 * Implements the chat and user-list side of the assistant window: sending text and image messages
 * with a resend path, loading online users, the blacklist and chat history, reconciling later
 * online lists, and handling hand-up, stream-break and mic-menu actions. Messages are added to
 * chatArea before the send call. A failed send attaches ReSendData and sets NeedReSend, so the
 * resend click can remove the item and call SendChatMsgType again. Every online-list and blacklist
 * change in this file is made under ChatAreaTabControl's two locker objects.
 */
using LorvoTix.Entity;
using LorvoTix.Entity.Room;
using LorvoTix.Help;
using LorvoTix.Help.MessageApi;
using EvnevexPptAssist;
using jaltatro.Common;
using jaltatro.CommonControl;
using jaltatro.CommonControl.ChatArea;
using jaltatro.CommonWindow;
using jaltatro.Entity;
using jaltatro.Entity.ImMessage;
using jaltatro.Entity.Room;
using jaltatro.Help;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using log4net;
using System.Windows.Controls.Primitives;
using System.Media;

namespace LorvoTix
{
    /// <summary>
    /// Interaction logic for AssistantWindow.xaml
    /// </summary>
    public partial class AssistantWindow : Window
    {
        #region chat area
        /// <summary>
        /// NeedReSend is cleared before anything else, so the item stops offering a resend even
        /// when ReSendData is missing.
        /// </summary>
        private void ChatArea_OnMsgItemResendClick(object sender, ChatMsgListItemEntity chatMsgItem)
        {
            chatMsgItem.NeedReSend = false;
            if (chatMsgItem.ReSendData != null)
            {
                // Removal and resend run together on the dispatcher, so the failed item is gone
                // before SendChatMsgType adds its replacement.
                DispatcherExtension.BeginInvokeLogged(this.Dispatcher, new Action(() =>
                {
                    this.chatArea.RemoveChatMsg(chatMsgItem);
                    SendChatMsgType(chatMsgItem.ReSendData.msg, chatMsgItem.ReSendData.chatToUser,
                        chatMsgItem.ReSendData.type, chatMsgItem.ReSendData.imgcontent);
                }), null);
            }
            else
            {
                logger.Error("重发消息，重发数据为空");
            }
        }

        /// <summary>
        /// Blank or whitespace messages are dropped. Type "content" sends text, type "image" sends
        /// a picture, and any other type does nothing. Because the method is async void, callers do
        /// not wait for the send.
        /// </summary>
        private async void SendChatMsgType(string msg, OnlineUserEntity chatToUser, string type, ImageContent imgcontent = null)
        {
            if (!string.IsNullOrWhiteSpace(msg))
            {
                //文本聊天类型
                if (type == "content")
                {
                    // toUser stays null for a group message. For a private message it carries the
                    // recipient's avatar, code, name and role.
                    ToUser toUser = null;
                    if (chatToUser != null)
                    {
                        toUser = new ToUser()
                        {
                            avatar = chatToUser.avatar,
                            userCode = chatToUser.userCode,
                            userName = chatToUser.userName,
                            userRole = chatToUser.userRole.Value
                        };
                    }
                    //发送消息，清空消息框
                    chatArea.ClearChatInput();
                    try
                    {
                        // The sender entry comes from the online list when present, so the bubble
                        // shows the listed avatar and name. Otherwise an entry is built from the
                        // App statics.
                        OnlineUserEntity itemUser = chatArea.FindOnlineUserByCode(App.userCode);
                        if (itemUser == null)
                        {
                            itemUser = new OnlineUserEntity()
                            {
                                userCode = App.userCode,
                                avatar = App.avatar,
                                userName = App.userName,
                                userRole = App.userRole,
                                deviceType = App.deviceType
                            };
                        }
                        // The message is shown as the user's own before the server call. The user
                        // sees it at once, and a failure is marked on the same item instead of
                        // removing it.
                        IMessageListViewItemEntity entity = new ChatMsgListItemEntity(itemUser)
                        {
                            IsMe = true,
                            IsFirst = false,
                            Content = msg
                        };
                        // A private message to oneself is labeled "我" with role 0; other
                        // recipients show their own name and role. An error while setting these
                        // labels is only logged, and the message is still added.
                        try
                        {
                            if (chatToUser != null)
                            {
                                ((ChatMsgListItemEntity)entity).IsPrivate = true;
                                if (App.userCode == chatToUser.userCode)
                                {
                                    ((ChatMsgListItemEntity)entity).ChatToName = "我";
                                    ((ChatMsgListItemEntity)entity).ChatToRole = 0;
                                }
                                else
                                {
                                    ((ChatMsgListItemEntity)entity).ChatToName = chatToUser.userName;
                                    ((ChatMsgListItemEntity)entity).ChatToRole = chatToUser.userRole.Value;
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            logger.Error("flagPrivateChat" + exception.Message, exception);
                        }
                        chatArea.AddChatMsg((ChatMsgListItemEntity)entity);

                        // Failed keeps the item and attaches resend data. Block clears the resend
                        // state and warns about sensitive content. Any other result counts as sent
                        // and clears the resend state.
                        SendChatMessageResult rslt = await messageApiHelper.MessageChat4Text(msg, toUser);
                        if (rslt == SendChatMessageResult.Failed)
                        {
                            logger.Info("发送消息失败: 消息接口调用失败，msg=" + msg);
                            ((ChatMsgListItemEntity)entity).ReSendData = new ReSendMsgEntity(App.timGroupId, selfUserInfo4Im)
                            {
                                msg = msg,
                                chatToUser = chatToUser,
                                imgcontent = imgcontent,
                                type = type
                            };
                            ((ChatMsgListItemEntity)entity).NeedReSend = true;
                            // Returning here keeps the resend data just set; falling through would
                            // clear it in the lines that follow.
                            return;
                        }
                        else if (rslt == SendChatMessageResult.Block)
                        {
                            ((ChatMsgListItemEntity)entity).NeedReSend = false;
                            ((ChatMsgListItemEntity)entity).ReSendData = null;
                            DispatcherExtension.BeginInvokeLogged(this.Dispatcher, new Action(() =>
                            {
                                EvnevexMessageBox.ShowOk("你发送的内容含有敏感信息，未能发送成功", this, true);
                            }), null);
                            return;
                        }
                        ((ChatMsgListItemEntity)entity).NeedReSend = false;
                        ((ChatMsgListItemEntity)entity).ReSendData = null;
                    }
                    catch (Exception exception)
                    {
                        // Any exception while building or sending the text item is only logged.
                        // The input box stays cleared, and the item is not marked for resend.
                        logger.Error("加入聊天框内容" + exception.Message, exception);
                    }

                }
                else if (type == "image")
                {// 图片
                    logger.Info("发送聊天图片：" + msg);
                    // A message matching UrlImage.LocalFilePathReg is a local file path and is
                    // uploaded first. Anything else is treated as a remote image address and sent
                    // directly.
                    bool IsLocalFile = jaltatro.CommonControl.UrlImage.LocalFilePathReg.IsMatch(msg);
                    try
                    {
                        OnlineUserEntity itemUser = chatArea.FindOnlineUserByCode(App.userCode);
                        if (itemUser == null)
                        {
                            itemUser = new OnlineUserEntity()
                            {
                                userCode = App.userCode,
                                avatar = App.avatar,
                                userName = App.userName,
                                userRole = App.userRole,
                                deviceType = App.deviceType
                            };
                        }
                        // Image items carry MsgType "image" and no Content, unlike text items.
                        ChatMsgListItemEntity entity = new ChatMsgListItemEntity(itemUser)
                        {
                            IsMe = true,
                            IsFirst = false,
                            MsgType = "image",
                        };

                        // The same string fills LocalImagePath or RemoteImageHref depending on
                        // that test, so the bubble shows the picture as soon as it is added.
                        if (IsLocalFile)
                        {
                            entity.LocalImagePath = msg;
                        }
                        else { entity.RemoteImageHref = msg; }
                        try
                        {
                            if (chatToUser != null)
                            {
                                entity.IsPrivate = true;
                                if (App.userCode == chatToUser.userCode)
                                {
                                    entity.ChatToName = "我";
                                    entity.ChatToRole = 0;
                                }
                                else
                                {
                                    entity.ChatToName = chatToUser.userName;
                                    entity.ChatToRole = chatToUser.userRole.Value;
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            logger.Error("flagPrivateChat" + exception.Message, exception);
                        }
                        chatArea.AddChatMsg(entity);

                        // 开始上传
                        // 本地图片
                        if (IsLocalFile)
                        {
                            // Uploading and sending a local image is handed to
                            // chatArea.StartUploadChatImage. It receives the server URL, app key,
                            // partner id, join code and the entity already in the list.
                            chatArea.StartUploadChatImage(App.serverUrl, App.appKey, App.partnerId, entity, imgcontent, chatToUser, App.AppParams.JoinCode);
                        }
                        // 远程图片，
                        else
                        {
                            // Only the remote path builds a ToUser; the local upload is given the
                            // OnlineUserEntity recipient itself.
                            ToUser toUser = null;
                            if (chatToUser != null)
                            {
                                toUser = new ToUser()
                                {
                                    avatar = chatToUser.avatar,
                                    userCode = chatToUser.userCode,
                                    userName = chatToUser.userName,
                                    userRole = chatToUser.userRole.Value
                                };
                            }
                            // The item is passed along, so the send result is recorded on the
                            // bubble that is already shown.
                            SendImageChatMsg(msg, chatToUser, imgcontent, toUser, entity);
                        }
                    }
                    catch (Exception exception)
                    {
                        logger.Error("加入聊天框内容" + exception.Message, exception);
                    }
                }
            }
        }

        /// <summary>
        /// Sends the image message and records the outcome on the item. A failure stores resend
        /// data with type "image" and sets NeedReSend; success clears both.
        /// </summary>
        private async void SendImageChatMsg(string msg, OnlineUserEntity chatToUser, ImageContent imgcontent, ToUser toUser, ChatMsgListItemEntity entity)
        {
            bool rslt = await messageApiHelper.MessageChat4Image(imgcontent, toUser);
            if (!rslt)
            {
                logger.Info("发送图片消息失败：调用消息接口失败");
                entity.ReSendData = new ReSendMsgEntity(App.timGroupId, selfUserInfo4Im)
                {
                    msg = msg,
                    chatToUser = chatToUser,
                    imgcontent = imgcontent,
                    type = "image"
                };
                entity.NeedReSend = true;
            }
            else
            {
                entity.NeedReSend = false;
                entity.ReSendData = null;
            }

        }

        private async void InitUserList()
        {
            // 在线人员列表
            // 必须先调用init在线用户，再调用获取聊天历史记录。
            // 获取聊天记录的时候要依赖在线用户列表中人员信息来渲染聊天记录UI
            var resultOnlineUser = await GetOnlineUserListV2();
            // GetChatHistory is not awaited, so the blacklist request starts while history may
            // still be loading. A null online result skips the list and the count, but history is
            // still fetched.
            if (resultOnlineUser != null)
            {
                InitOnlineUserList(resultOnlineUser.OnlineUserList);
                // 设置姓名下方的人数显示
                chatArea.SetOnlineUserCount(resultOnlineUser.UserCount);
            }
            // 获取聊天记录
            GetChatHistory();

            // 黑名单人员列表
            var resultBlackUserList = await GetBlackUserList();
            InitBlackUserList(resultBlackUserList);
            // 定时拉取人员列表
            StartCheckUserListTimer();
        }

        /// <summary>
        /// Returns the room blacklist as offline OnlineUserEntity items flagged isBlackUser. It
        /// returns null when the call throws, the code is not 1, or data is null.
        /// </summary>
        private async Task<List<OnlineUserEntity>> GetBlackUserList()
        {
            try
            {
                BlackRoomOnlineUser blackUserlist = await roomService.GetBlackUserList();
                if (blackUserlist != null && blackUserlist.code == 1)
                {
                    if (blackUserlist.data != null)
                    {
                        List<OnlineUserEntity> resultUserList = new List<OnlineUserEntity>();

                        foreach (var item in blackUserlist.data)
                        {
                            // role and endType are converted with Convert.ToInt32, so a value that
                            // cannot be converted sends the whole call to the catch, which returns
                            // null.
                            OnlineUserEntity itemUser = new OnlineUserEntity()
                            {
                                userCode = item.userCode,
                                userName = item.userName,
                                userRole = Convert.ToInt32(item.role),
                                deviceType = Convert.ToInt32(item.endType),
                                isBlackUser = true,
                                isOnline = false
                            };
                            itemUser.avatar = CommonHelper.GetAvatar(item.avatar, itemUser.userCode, null, null);
                            resultUserList.Add(itemUser);
                        }

                        return resultUserList;
                    }
                    //接口更新后，用户列表没人时有时会返回null，而不是返回空列表
                    else
                    {
                        logger.Error("GetBlakUserList data is null");
                    }
                }
                else
                {
                    logger.Error("GetBlakUserList 失败");
                }
            }
            catch (Exception exception)
            {
                logger.Error("GetBlakUserList Error:" + exception.Message, exception);
            }
            return null;
        }

        /// <summary>
        /// Replaces the blacklist in chatArea while holding BlackUserListLocker.
        /// </summary>
        private void InitBlackUserList(List<OnlineUserEntity> lstBlackUser)
        {
            lock (ChatAreaTabControl.BlackUserListLocker)
            {
                chatArea.InitBlackUser(lstBlackUser);

            }
        }

        // 检查更新黑名单学生列表
        private void CheckGetBlakUserList(List<OnlineUserEntity> lstBlackUserNew)
        {
            // Same replacement as InitBlackUserList, but an exception is logged instead of
            // propagating to the caller.
            try
            {
                lock (ChatAreaTabControl.BlackUserListLocker)
                {
                    chatArea.InitBlackUser(lstBlackUserNew);
                }

            }
            catch (Exception exception)
            {
                logger.Error("GetBlakUserList" + exception.Message, exception);
            }
        }

        /// <summary>
        /// 从服务器获取在线人员列表
        /// </summary>
        private async Task<List<OnlineUserEntity>> GetOnlineUserList()
        {
            // Older list call. It logs the whole response as JSON and returns users marked
            // isOnline. It returns null when the response is missing, the code is not 1, or data
            // is null.
            try
            {

                RoomOnlineUser online = await roomService.GetOnlineUser();
                // A null response returns before anything is logged.
                if (online == null) { return null; }

                logger.Info("GetOnlineUser:" + JsonHelper.ToJson(online));
                if (online != null && online.code == 1)
                {
                    if (online.data != null)
                    {
                        List<OnlineUserEntity> resultUserList = new List<OnlineUserEntity>();

                        foreach (var item in online.data)
                        {
                            OnlineUserEntity itemUser = new OnlineUserEntity()
                            {
                                userCode = item.userCode,
                                userName = item.userName,
                                userRole = Convert.ToInt32(item.userRole),
                                deviceType = Convert.ToInt32(item.deviceType),
                                isOnline = true
                            };
                            itemUser.avatar = CommonHelper.GetAvatar(item.avatar, itemUser.userCode, null, null);
                            resultUserList.Add(itemUser);
                        }

                        return resultUserList;
                    }
                    //接口更新后，用户列表没人时有时会返回null，而不是返回空列表
                    else
                    {
                        logger.Error("GetOnlineUser data is null");

                    }
                }
                else
                {
                    logger.Error("GetOnlineUser失败!" + online.bizCode);
                }

            }
            catch (Exception exception)
            {
                logger.Error("GetOnlineUser Error: " + exception.Message, exception);
            }
            return null;
        }


        /// <summary>
        /// Replaces the whole online list under OnlineUserListLocker, passing App.userCode along
        /// with it.
        /// </summary>
        private void InitOnlineUserList(List<OnlineUserEntity> lstUser)
        {
            lock (ChatAreaTabControl.OnlineUserListLocker)
            {
                chatArea.InitOnlineUser(lstUser, App.userCode);
            }


        }

        /// <summary>
        /// 对比在线人员列表
        /// </summary>
        /// <param name="lstUserNew">新的在线人员列表</param>
        private void CheckGetOnlineUser(List<OnlineUserEntity> lstUserNew, int userCount = -1)
        {
            // Reconciles a freshly fetched list with the one already in chatArea. New users are
            // added. Known users get their name, role, device, avatar, ban and speaking flags
            // overwritten and are marked online. Listed users missing from the new list are
            // removed. An empty or null list clears the online list through InitOnlineUser(null,
            // "") and skips the blacklist check.
            try
            {
                if (lstUserNew == null || lstUserNew.Count == 0)
                {
                    lock (ChatAreaTabControl.OnlineUserListLocker)
                    {
                        chatArea.InitOnlineUser(null, "");
                    }
                }
                else
                {
                    lock (ChatAreaTabControl.OnlineUserListLocker)
                    {
                        //  添加user到OnlineUserList（上次没有，但这次有）
                        foreach (var user in lstUserNew)
                        {
                            // Example: with old list A, B and new list B, C, C is added, B is
                            // updated and A is removed.
                            var itemU = chatArea.FindOnlineUserByCode(user.userCode);
                            if (itemU == null)
                            {
                                chatArea.AddOnlineUser(user, App.userCode);
                            }
                            else
                            {
                                // 如果上次有，这次也有，则更新
                                itemU.userName = user.userName; itemU.userRole = user.userRole;
                                itemU.deviceType = user.deviceType; itemU.avatar = user.avatar;
                                itemU.isOnline = true;
                                itemU.isChatBannd = user.isChatBannd;
                                itemU.isSpeaking = user.isSpeaking;
                            }
                        }
                        // 学生列表里面有，但本次列表里面没有，就移除
                        List<string> itemsRemove = new List<string>();
                        // Codes are collected first and removed after the loop, because removing
                        // inside the loop would change the collection being enumerated.
                        foreach (var item in chatArea.OnlineUserList)
                        {
                            int IndexB = lstUserNew.FindIndex(u => u.userCode == item.userCode);
                            if (IndexB < 0)
                            {
                                // 从列表移除
                                itemsRemove.Add(item.userCode);
                            }
                        }
                        if (itemsRemove.Count > 0)
                        {
                            foreach (var itemRemove in itemsRemove)
                            {
                                chatArea.RemoveOnlineUser(itemRemove);
                            }
                        }
                        // The list UI is refreshed once, after all adds, updates and removals.
                        chatArea.RefreshOnlineUserListUI();
                    }
                    //检查拉黑用户是否有上线
                    List<OnlineUserEntity> lstBlackUser = chatArea.BlackUserList;
                    // A blacklisted user who appears in the new online list is taken off the
                    // blacklist; each removal holds BlackUserListLocker.
                    foreach (var blackuser in lstBlackUser)
                    {
                        int IndexB = lstUserNew.FindIndex(u => u.userCode == blackuser.userCode);
                        if (IndexB >= 0)
                        {
                            lock (ChatAreaTabControl.BlackUserListLocker)
                            {
                                chatArea.RemoveBlackUser(blackuser.userCode);
                            }
                        }
                    }
                }
                // The default of -1 means no count was given. Only a non-negative count updates
                // the displayed number, and it is applied even when the list was empty.
                if (userCount >= 0)
                {
                    //设置界面上显示的在线人数
                    chatArea.SetOnlineUserCount(userCount);
                }

            }
            catch (Exception exception)
            {
                logger.Error("CheckGetOnlineUser Error: " + exception.Message, exception);
            }
        }


        /// <summary>
        /// 获取聊天记录
        /// </summary>
        private async void GetChatHistory()
        {
            // Clears the chat list, then rebuilds it from the server history in one AddChatMsg
            // call. Items whose suggestion is set to anything other than "pass" are skipped.
            try
            {
                chatArea.ClearChatMsgList();
                RoomChatHis his = await roomService.GetChatHistory();

                List<ChatMsgListItemEntity> lstChatItem = new List<ChatMsgListItemEntity>();
                // Any code other than 1 leaves the list empty after the clear and only logs an
                // error.
                if (his.code == 1)
                {
                    foreach (Chathis item in his.data)
                    {
                        if (item.suggestion != null && item.suggestion != "pass")
                        {
                            continue;
                        }


                        // A sender not in the online list gets a temporary offline entry flagged
                        // isTemp; this is why InitUserList loads online users first.
                        OnlineUserEntity itemUser = chatArea.FindOnlineUserByCode(item.user.userCode);
                        if (itemUser == null)
                        {
                            itemUser = new OnlineUserEntity()
                            {
                                userCode = item.user.userCode,
                                avatar = item.user.avatar,
                                userName = item.user.userName,
                                userRole = item.user.userRole,
                                deviceType = item.user.deviceType,
                                isTemp = true,
                                isOnline = false
                            };
                            itemUser.avatar = CommonHelper.GetAvatar(item.user.avatar, itemUser.userCode, null, null);
                        }

                        // A message whose JSON text contains "content" anywhere is read as rich
                        // text from its content field, with MsgType "rtf". Every other message is
                        // read as an image from its path field.
                        dynamic s = JsonConvert.DeserializeObject(item.messageJSON);
                        if (item.messageJSON.Contains("content"))
                        {
                            ChatMsgListItemEntity entity = new ChatMsgListItemEntity(itemUser)
                            {
                                IsMe = App.userCode == item.user.userCode,
                                IsFirst = false,
                                Content = s.content,
                                MsgType = "rtf"
                            };

                            // flagPrivateChat 1 marks a private message. A message addressed to
                            // the current user is labeled "我" with role 0; otherwise it shows the
                            // recipient's name and role.
                            if (item.flagPrivateChat == 1)
                            {
                                entity.IsPrivate = true;
                                if (item.toUser.userCode == App.userCode)
                                {
                                    entity.ChatToName = "我";
                                    entity.ChatToRole = 0;
                                }
                                else
                                {
                                    entity.ChatToName = item.toUser.userName;
                                    entity.ChatToRole = item.toUser.userRole;
                                }
                            }
                            lstChatItem.Add(entity);
                        }
                        else
                        {
                            ChatMsgListItemEntity entity = new ChatMsgListItemEntity(itemUser)
                            {
                                IsMe = App.userCode == item.user.userCode,
                                IsFirst = false,
                                RemoteImageHref = s.path,
                                MsgType = "image",
                            };

                            if (item.flagPrivateChat == 1)
                            {
                                entity.IsPrivate = true;
                                if (item.toUser.userCode == App.userCode)
                                {
                                    entity.ChatToName = "我";
                                    entity.ChatToRole = 0;
                                }
                                else
                                {
                                    entity.ChatToName = item.toUser.userName;
                                    entity.ChatToRole = item.toUser.userRole;
                                }
                            }
                            lstChatItem.Add(entity);
                        }

                    }
                    chatArea.AddChatMsg(lstChatItem);

                }
                else
                {
                    logger.Error("GetChatHistory失败!");
                }
            }
            catch (Exception exception)
            {
                logger.Error("GetChatHistory" + exception.Message, exception);
            }
        }

        /// <summary>
        /// Fetches the online list filtered by the search box text. IsSeaching is set on the online
        /// user control for the request and cleared afterwards, including on exception. It returns
        /// the users with the server's userCount, or an empty list with that count when userList is
        /// null. It returns null when the response is missing, the code is not 1, or data is null.
        /// </summary>
        private async Task<OnlineUserDataV2> GetOnlineUserListV2()
        {
            try
            {
                // The search text is read before the request, so typing during the request does
                // not change this result.
                string searchName = chatArea.OnlineUserControl.SearchNameText;
                chatArea.OnlineUserControl.IsSeaching = true;
                RoomOnlineUserV2 online = await roomService.GetOnlineUserV2(App.partnerId, App.roomId, searchName);
                chatArea.OnlineUserControl.IsSeaching = false;
                if (online == null) { return null; }

                if (online != null && online.code == 1)
                {
                    if (online.data != null)
                    {
                        List<OnlineUserEntity> resultUserList = new List<OnlineUserEntity>();

                        if (online.data.userList != null)
                        {
                            foreach (var item in online.data.userList)
                            {
                                OnlineUserEntity itemUser = new OnlineUserEntity()
                                {
                                    userCode = item.userCode,
                                    userName = item.userName,
                                    userRole = Convert.ToInt32(item.userRole),
                                    deviceType = Convert.ToInt32(item.deviceType),
                                    isOnline = true,
                                };
                                itemUser.avatar = CommonHelper.GetAvatar(item.avatar, itemUser.userCode, null, null);

                                itemUser.isChatBannd = false;
                                // A user is shown as banned only when flagForbidSpeak is 1 and the
                                // role string is "20"; the flag is ignored for any other role.
                                if (item.flagForbidSpeak == 1)
                                {
                                    if (item.userRole == "20")
                                    {
                                        itemUser.isChatBannd = true;
                                    }
                                }
                                // 设置正在连麦的学生状态
                                if (chatArea.SpeakingControl.CurrentSpeakingUser != null && itemUser.userCode == chatArea.SpeakingControl.CurrentSpeakingUser.userCode)
                                {
                                    // isSpeaking comes from the local SpeakingControl, not from
                                    // the server: only the user currently in the mic link is
                                    // marked.
                                    itemUser.isSpeaking = true;
                                }
                                else
                                {
                                    itemUser.isSpeaking = false;
                                }

                                resultUserList.Add(itemUser);
                            }

                        }
                        else
                        {
                            // A null userList is logged and yields an empty list, so the count can
                            // still be shown.
                            logger.Info("GetOnlineUserListV2 data.userList is null");
                        }

                        // UserCount is taken from the server rather than counted from the returned
                        // list.
                        var rslt = new OnlineUserDataV2() { OnlineUserList = resultUserList, UserCount = online.data.userCount };
                        return rslt;
                    }
                    //接口更新后，用户列表没人时有时会返回null，而不是返回空列表
                    else
                    {
                        logger.Info("GetOnlineUserListV2 data is null");
                    }
                }
                else
                {
                    logger.Error("GetOnlineUserListV2失败: " + online.bizCode);
                }
            }
            catch (Exception exception)
            {
                logger.Error("GetOnlineUserListV2 Error:" + exception.Message, exception);
                chatArea.OnlineUserControl.IsSeaching = false;
            }
            return null;
        }

        /// <summary>
        /// 同意举手
        /// <para>只能有一个同时连麦</para>
        /// </summary>
        /// <param name="userEntity">举手用户数据</param>
        /// <param name="isAgree">是否同意</param>
        private async void ChatArea_OnHandUpAgreeClick(OnlineUserEntity userEntity, bool isAgree)
        {
            // 未上课时，不允许同意举手
            if (!CommonInfo.InteractiveInfo.IsStartClass)
            {
                // Before class starts, every hand-up decision is refused with a toast, and the
                // user stays in the hand-up list.
                this.ShowToast("请先上课再同意举手", "information");
            }
            else
            {
                if (isAgree)
                {
                    // 只能同时跟一个用户连麦
                    if (chatArea.SpeakingControl.CurrentSpeakingUser == null)
                    {
                        // Agreeing is allowed only when nobody is in the mic link. The user leaves
                        // the hand-up list before HandUpCall is sent, and a failed call is only
                        // logged.
                        chatArea.RemoveHandUpUser(userEntity.userCode);
                        bool rslt = await messageApiHelper.HandUpCall(userEntity.userCode, true);
                        if (!rslt)
                        {
                            logger.Info("同意举手调用接口失败");
                        }
                        //同意举手：成功后不弹toast提示
                    }
                    else
                    {
                        this.ShowToast("只能有一个学生连麦", "information");
                    }
                }
                else
                {
                    // Refusing always removes the user and sends HandUpCall with false, whatever
                    // the link state.
                    chatArea.RemoveHandUpUser(userEntity.userCode);
                    bool rslt = await messageApiHelper.HandUpCall(userEntity.userCode, false);
                    if (!rslt)
                    {
                        logger.Info("举手拒绝消息接口调用失败");
                    }
                }
            }
        }

        /// <summary>
        /// 直播流断開連接
        /// </summary>
        /// <param name="isStreamBreak"></param>
        private void ChatArea_IsStreamBreak(bool isStreamBreak)
        {
            // A stream break re-pulls the current mic-link user, but not when that user is the
            // current user.
            try
            {
                var item = chatArea.SpeakingControl.CurrentSpeakingUser;
                if (item != null && item.userCode != App.userCode)
                {
                    RePullLinkMic(chatArea.SpeakingControl.CurrentSpeakingUser);
                }
            }
            catch (Exception exception)
            {
                logger.Error("重新加载连麦视频" + exception.Message, exception);
            }
        }


        /// <summary>
        /// 重新拉取连麦学生数据，并开始连麦
        /// </summary>
        private async void RePullLinkMic(OnlineUserEntity micUser, bool needCheckLinkMicList = false)
        {
            // Tries to replay the given user's mic link first. If that fails, or no user was
            // given, the local speaking state is cleared and a toast is shown. When
            // needCheckLinkMicList is set, which is always the case for a null user, the first
            // entry of the server's mic-connect list is replayed if it has a mic.
            try
            {
                if (micUser == null) { needCheckLinkMicList = true; }

                if (micUser != null)
                {
                    bool rslt = await PlayOtherUserMicLink(micUser);
                    if (rslt)
                    {
                        logger.Info("RePullLinkMic: 直接重新上麦成功");
                        return;
                    }
                }
                // 先本地清空恢复
                chatArea.SpeakingControl.RemoveIsStreamBreak();
                // The speaking area is reset locally before any server lookup, so the "ended"
                // toast appears even if a new link is found next.
                chatArea.OnSpeakingEnd();
                ShowToast("当前连麦已结束", "information");
                if (needCheckLinkMicList)
                {
                    // 从连麦列表看一下
                    var itemLinkMic = await roomService.GetMicConnectList();
                    if (itemLinkMic != null && itemLinkMic.code == 1
                        && itemLinkMic.data != null && itemLinkMic.data.Count > 0
                        && itemLinkMic.data[0].mic != null)
                    {
                        var u = itemLinkMic.data[0];
                        string userCode = u.userCode;
                        var otherUser = chatArea.FindOnlineUserByCode(userCode);
                        // A user missing from the online list is replayed from a minimal entry
                        // holding only the code and name.
                        if (otherUser == null)
                        {
                            logger.Info("RePullLinkMic: 用户列表里没有找到" + userCode);
                            otherUser = new OnlineUserEntity() { userCode = userCode, userName = u.userName };
                        }
                        bool rslt = await PlayOtherUserMicLink(otherUser);
                        logger.Info(string.Format("重新上麦结果：{0}", rslt));
                    }
                }
            }
            catch (Exception exception)
            {
                logger.Error("RePullLinkMic Error:" + exception.Message, exception);
            }
        }

        /// <summary>
        /// 设置连麦用户是否仅播放声音
        /// </summary>
        /// <param name="userEntity">操作对象</param>
        /// <param name="isOnlySound">是否仅播放声音</param>
        private void ChatArea_OperateSpeakerSoundMenuClick(OnlineUserEntity userEntity, bool isOnlySound)
        {
            // Only the flag on the entity changes here; this method does not touch audio itself.
            userEntity.isOnlySound = isOnlySound;
        }

        /// <summary>
        /// 开关连麦的本地麦克风
        /// </summary>
        /// <param name="userEntity">操作对象</param>
        /// <param name="isOpen">是否打开</param>
        private void ChatArea_OperateMicMenuClick(OnlineUserEntity userEntity, bool isOpen)
        {
            try
            {
                // Only the current user's own microphone can be switched; for any other user the
                // call is logged and ignored.
                if (userEntity.userCode == App.userCode)
                {
                    // 麦克风开关的执行
                    if (isOpen)
                    {
                        // 有麦克风的话才打开
                        if (!string.IsNullOrEmpty(CommonInfo.InteractiveInfo.CurrentMicrophone))
                        {
                            CommonInfo.InteractiveInfo.EvnevexCatureApi.StartMic(CommonInfo.InteractiveInfo.CurrentMicrophone);
                            userEntity.isMicOpen = isOpen;
                        }
                        else
                        {
                            // Without a current microphone, isMicOpen is forced to false whatever
                            // was asked, and the toast is queued on the dispatcher.
                            DispatcherExtension.BeginInvokeLogged(this.Dispatcher, new Action(() =>
                            {
                                toast.ShowToast("information", "当前没有麦克风，无法打开");
                            }), null);
                            userEntity.isMicOpen = false;
                        }
                    }
                    else
                    {
                        // Turning the mic off stops the capture API's microphone and records
                        // isMicOpen as false.
                        CommonInfo.InteractiveInfo.EvnevexCatureApi.StopMic();
                        userEntity.isMicOpen = isOpen;
                    }
                }
                else
                {
                    logger.Info("ChatArea_OperateMicMenuClick：连麦非本人");
                }
            }
            catch (Exception exception)
            {
                logger.Error("ChatArea_OperateMicMenuClick Error:" + exception.Message, exception);
            }
        }


        #endregion
    }
}
