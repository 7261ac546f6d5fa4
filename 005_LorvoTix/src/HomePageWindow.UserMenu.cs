/*
 * Handles two chat-area user menu actions and replays stored history. Invite and kick both check
 * local state first (class started, current speaker, blacklist) and only call the message API
 * after that. A kick that the API accepts moves the user from the online list to the blacklist
 * under the shared online-list lock. History replay sends each stored message through the same
 * ImClient_OnMessage handler that live messages use.
 */
using jaltatro.CommonControl.ChatArea;
using jaltatro.CommonWindow;
using jaltatro.Entity.Room;
using SelveVia.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using LorvoTix.CommonInfo;

namespace LorvoTix
{
    /// <summary>
    /// Interaction logic for HomePageWindow.xaml
    /// </summary>
    public partial class HomePageWindow : Window
    {
        private async void ChatArea_InviteUserMenuClick(OnlineUserEntity userEntity)
        {
            // Inviting is refused until the class has been started, and the toast is the only
            // feedback.
            if (!InteractiveInfo.IsStartClass)
            {
                ShowToast("请先点击上课", "information");
                return;
            }
            // Only one user may be on the mic at a time, so an invite is sent only while nobody is
            // speaking; a failed API call is logged but not shown.
            if (chatArea.SpeakingControl.CurrentSpeakingUser == null)
            {
                if (!await messageApiHelper.MicInvite(userEntity.userCode))
                {
                    logger.Info(String.Format("邀请{0}上麦消息接口调用失败", App.AppParams.StudentName));
                }
            }
            else
            {
                ShowToast(String.Format("只能有一个{0}连麦", App.AppParams.StudentName), "information");
            }
        }

        private async void ChatArea_KickUserMenuClick(OnlineUserEntity userEntity, int time)
        {
            try
            {
                List<OnlineUserEntity> black = chatArea.BlackUserList;
                // A user already in the blacklist with isBlackUser set is not kicked a second
                // time.
                if (black.Any(q => q.userCode == userEntity.userCode && q.isBlackUser))
                {
                    EvnevexMessageBox.ShowOk(String.Format("该{0}已被踢出", App.AppParams.StudentName), this, true);
                    return;
                }
                logger.Info("踢人usc:" + userEntity.userCode);
                if (await messageApiHelper.KickOut(time, App.userCode, userEntity.userCode))
                {
                    userEntity.isBlackUser = true;
                    // The removal from the online list and the addition to the blacklist happen in
                    // one locked block, so handlers that take the same lock never see the user in
                    // both lists or in neither.
                    lock (ChatAreaTabControl.OnlineUserListLocker)
                    {
                        chatArea.RemoveOnlineUser(userEntity.userCode);
                        chatArea.AddBlackUser(userEntity);
                        logger.Info("加入黑名单:" + userEntity.userCode);
                    }
                }
                else
                {
                    logger.Info(String.Format("踢人消息接口调用失败：userCode={0}, time={1}", userEntity.userCode, time));
                    ShowToast("踢人失败", "information");
                }
            }catch(Exception ex)
            {
                logger.Error("ChatArea_KickUserMenuClick Error:" + ex.Message, ex);
            }
        }

        private void HandleHistoryMessage()
        {
            List<HistoryMessageEntity> historyMessages = App.ImClient.GetHistoryMessages();
            if (historyMessages != null && historyMessages.Count > 0)
            {
                foreach (HistoryMessageEntity historyMessage in historyMessages)
                {
                    // The body is cast to dynamic so the handler can read its fields by name, as
                    // it does for live messages. An IM client whose GetHistoryMessages returns an
                    // empty list, such as BWebSocketClient, makes this loop do nothing.
                    ImClient_OnMessage(historyMessage.messageTag, (dynamic)historyMessage.msgBody, historyMessage.gid);
                    logger.Info("处理历史消息：" + historyMessage.messageTag);
                }
            }
        }

    }

}
