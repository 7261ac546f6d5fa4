/*
 * Shows a chat message pushed from outside in the chat area, on the UI thread. It drops messages
 * that moderation flagged or that the current user sent. It then finds the sender in the online
 * list, or builds a temporary sender with a downloaded avatar. Next it parses the inner message
 * JSON and builds a text or image list item, filling recipient details when the message is
 * private.
 */
using System;
using System.Web;
using System.Net.Sockets;
using Newtonsoft.Json;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Drawing.Drawing2D;

using log4net;
using LorvoTix.Common;
using LorvoTix.Help;
using LorvoTix.Service;

using jaltatro.Common;
using jaltatro.CommonControl.ChatArea;
using jaltatro.Entity;
using jaltatro.Entity.Room;


namespace LorvoTix
{
    public partial class HomePageWindow : Window
    {

        /// <summary>
        /// 处理聊天信息
        /// </summary>
        /// <param name="msgBody"></param>
        private void HandleMessage4ChatContent(dynamic msgBody) {
            
                // Queued at ApplicationIdle, so the work runs only after pending UI work, and the
                // caller returns at once. msgBody is captured and read later, inside the lambda.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {                    
                    // Only a missing suggestion or the value "pass" lets the message through. Any
                    // other value drops it.
                    var suggestion = (string)msgBody.suggestion;
                    if(suggestion != null && suggestion != "pass"){
                        logger.Info("聊天消息里有敏感词，不显示");
                        return;
                    }

                    // Echoes of the current user's own messages stop here.
                    var uid = (string)msgBody.user.userCode;
                    if (uid == App.userCode) return;

                    // An unknown sender gets a new entry marked isTemp. That entry is only
                    // attached to the message item; nothing here adds it to the online list.
                    var u = this.chatArea.FindOnlineUserByCode(uid);
                    if (u == null) {                        
                        //这个人不在列表里
                        u = new OnlineUserEntity()
                        {
                            userCode = (string)msgBody.user.userCode,
                            userName = (string)msgBody.user.userName,
                            userRole = (int)msgBody.user.userRole,
                            deviceType = (int)msgBody.user.deviceType,
                            isTemp = true
                        };                                                
                        //下载头像
                        var avatarUrl = (string)msgBody.user.avatar;
                        u.avatar = CommonHelper.GetAvatar(avatarUrl, u.userCode);
                    }
                    else {
                        // The shared list entry itself is changed here, so a listed user is marked
                        // non-temporary.
                        u.isTemp = false;
                    }

                    var msgType = (int)msgBody.type;
                    // messageJSON is a string holding a second JSON document. It gives content for
                    // text messages and path for image messages.
                    var msgJSON = (string)msgBody.messageJSON;
                    dynamic msgObj = JsonConvert.DeserializeObject(msgJSON);

                    // Type 10 is plain text. Every other type value falls into the image branch.
                    if (msgType == 10)
                    {
                        var msg = new ChatMsgListItemEntity(u);
                        msg.IsMe = App.userCode == (string)msgBody.user.userCode;
                        msg.IsFirst = false;
                        msg.Content = (string)msgObj.content;

                        // If reading any private-chat field fails, the error is logged and the
                        // message is still added. It keeps whatever private fields were set before
                        // the failure.
                        try
                        {
                            int flagPrivateChat = (int)msgBody.flagPrivateChat;
                            if(flagPrivateChat == 1)
                            {
                                //私聊
                                msg.IsPrivate = true;
                                msg.PrivateName = (string)msgBody.user.userName;
                                msg.ChatToName = (string)msgBody.toUser.userName;
                                msg.ChatToRole = (int)msgBody.toUser.userRole;
                                string uc = (string)msgBody.toUser.userCode;
                                // When the current user is the recipient, the target is shown as
                                // "我" with role 0, and the sender label is cleared.
                                if (uc == App.userCode)
                                {
                                    msg.ChatToName = "我";
                                    msg.ChatToRole = 0;
                                    msg.PrivateName = "";
                                }
                            }
                        }
                        catch(Exception ex) {
                            logger.Error("flagPrivateChat" + ex.Message, ex);
                        }

                        // Returning here ends the lambda, so the image branch below never runs for
                        // text.
                        this.chatArea.AddChatMsg(msg);
                        return;

                    }
                    else
                    {
                        var msg = new ChatMsgListItemEntity(u);
                        msg.IsMe = App.userCode == (string)msgBody.user.userCode;
                        msg.IsFirst = false;
                        msg.RemoteImageHref = (string)msgObj.path;
                        msg.MsgType = "image";

                        try
                        {
                            // Same private-chat handling as the text branch, except PrivateName is
                            // not filled from the sender. It is only cleared when the current user
                            // is the recipient.
                            int flagPrivateChat = (int)msgBody.flagPrivateChat;
                            if(flagPrivateChat == 1)
                            {
                                //私聊
                                msg.IsPrivate = true;
                                msg.ChatToName = (string)msgBody.toUser.userName;
                                msg.ChatToRole = (int)msgBody.toUser.userRole;
                                string uc = (string)msgBody.toUser.userCode;
                                //发个自己知道，其他人是看不见的                            
                                if (uc == App.userCode)
                                {
                                    msg.ChatToName = "我";
                                    msg.ChatToRole = 0;
                                    msg.PrivateName = "";
                                }
                            }
                        }
                        catch(Exception ex) {
                            logger.Error("flagPrivateChat" + ex.Message, ex);
                        }

                        this.chatArea.AddChatMsg(msg);
                    }


                }), DispatcherPriority.ApplicationIdle, null);

        }





    }

}
