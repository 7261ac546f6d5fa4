/*
 * Handles two incoming IM messages for the assistant window: a reply to a mic-link invite and a
 * raised or lowered hand. Each handler reads fields from a dynamic message body. UI work is queued
 * onto the window's Dispatcher, mostly at imMessageDispatcherPriority, because the toast and the
 * chatArea hand-up list belong to the UI thread.
 */
using jaltatro.CommonControl.ChatArea;
using jaltatro.Entity.Room;
using System;
using System.Windows;
using System.Windows.Controls;
using LorvoTix.Help;
using jaltatro.Common;
using System.Timers;
using System.Windows.Threading;
using log4net;
using jaltatro.Help;
using System.Web;

namespace LorvoTix
{
    /// <summary>
    /// Assistant.xaml 的交互逻辑
    /// </summary>
    public partial class AssistantWindow : Window
    {
        /// <summary>
        /// Only a flagOn of 0 produces a toast, and only when toUserCode equals App.userCode. The
        /// text is the sender's name, then the refusal text, then any content. For example, name
        /// "A" and content "busy" give "A拒绝连麦！busy".
        /// </summary>
        private void HandleMessage4MicInviteCall(dynamic msgBody)
        {
            int result = msgBody.flagOn;
            string message_content = msgBody.content;
            string toUserCode = msgBody.toUserCode;

            string repString = "拒绝连麦！";
            logger.Info("拒绝连麦:" + repString);

            if (!String.IsNullOrEmpty(message_content))
            {
                repString = repString + message_content;
            }
            string userName = msgBody.user.userName;
            if (result == 0)
            {
                Action action = () =>
                                {
                                    try
                                    {
                                        if (toUserCode == App.userCode)
                                        {
                                            // The outer action is already dispatched, and the
                                            // toast is queued once more through BeginInvokeLogged
                                            // with no priority argument.
                                            this.Dispatcher.BeginInvokeLogged(new Action(() =>
                                            {
                                                toast.ShowToast("information", userName + repString);
                                            }), null);
                                        }

                                    }
                                    catch (Exception ex)
                                    {
                                        logger.Error("拒绝连麦:" + ex.Message, ex);
                                    }


                                };

                this.Dispatcher.BeginInvokeLogged(action, imMessageDispatcherPriority, "MicInviteCasll");

            }
        }

        /// <summary>
        /// A flagOn of 1 adds the sender to the hand-up list, and any other value removes them by
        /// user code.
        /// </summary>
        private void HandleMessage4HandUp(dynamic msgBody)
        {
            this.Dispatcher.BeginInvokeLogged(new Action(() =>
            {
                int result = msgBody.flagOn;
                string userCode = msgBody.user.userCode;
                OnlineUserEntity user;
                if (result == 1)
                {
                    user = chatArea.FindOnlineUserByCode(userCode);
                    // If the sender is missing from the online list, an entity is built from the
                    // message's own user fields so the hand-up entry can still be shown.
                    // Convert.ToInt32 turns the dynamic role and device values into int.
                    if (user == null)
                    {
                        logger.Info("举手消息人员不在用户列表里:" + userCode);
                        user = new OnlineUserEntity();
                        user.userCode = userCode;
                        user.userName = msgBody.user.userName;
                        user.userRole = Convert.ToInt32(msgBody.user.userRole);
                        user.deviceType = Convert.ToInt32(msgBody.user.deviceType);
                        string avatar = msgBody.user.avatar;

                        user.avatar = CommonHelper.GetAvatar(avatar, user.userCode);
                    }
                    chatArea.AddHandUpUser(user);
                }
                else
                {
                    chatArea.RemoveHandUpUser(userCode);
                }
            }), imMessageDispatcherPriority, null);
        }
    }
}
