/*
 * Turns one incoming chat message into a chat-area entry on the window's UI thread. Each message
 * passes three checks in turn: a content screen, a self-echo check and a sender lookup. The sender
 * is taken from the chat area's online users, or built as a temporary user from the message when
 * not found. Type 10 becomes a text entry and every other type an image entry. Private-chat
 * details are added to both before the entry is handed to chatArea.AddChatMsg.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Markup;
using LorvoTix.Help;
using EvnevexPptAssist;
using jaltatro;
using jaltatro.Common;
using jaltatro.CommonControl.ChatArea;
using ZaltaVex;
using JalbeLio;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using log4net;
using System.Windows.Controls;
using System.Windows.Resources;
using jaltatro.Entity;
using jaltatro.Entity.Room;
using System.Windows.Threading;
using Application = System.Windows.Application;
using Point = System.Windows.Point;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;

using System.Windows.Input;
using System.Media;
using System.Security.Cryptography;
using SelveVia;
using System.Collections.Concurrent;
using Microsoft.Win32;
using System.Management;
using System.Web;
using MoonPdfLib;

namespace LorvoTix
{
	public partial class AssistantWindow : Window
    {
		/// <summary>
		/// msgBody is read dynamically, so a missing field only surfaces as a runtime error inside
		/// the queued delegate, not in the caller.
		/// </summary>
		private void HandleMessage4ChatContent(dynamic msgBody)
		{
			// All work, including field reads, runs later on the window's dispatcher at
			// imMessageDispatcherPriority, so chatArea is touched only from the UI thread.
			DispatcherExtension.BeginInvokeLogged(base.Dispatcher, new Action(delegate()
			{
				string text = (string)msgBody.suggestion;
				string text2 = (string)msgBody.user.userCode;
				// A message is dropped, with only a log line, when suggestion is present and is
				// anything other than "pass". A null suggestion lets it through.
				bool flag = text != null && text != "pass";
				if (flag)
				{
					logger.Info("聊天消息里有敏感词，不显示");
				}
				else
				{
					// Messages whose sender code equals App.userCode add nothing, so the user's
					// own messages are not shown again from this path.
					bool flag2 = text2 != App.userCode;
					bool flag4 = flag2;
					if (flag4)
					{
						OnlineUserEntity onlineUserEntity2 = this.chatArea.FindOnlineUserByCode(text2);
						OnlineUserEntity onlineUserEntity3 = onlineUserEntity2;
						// For an unknown sender, a user is built from msgBody.user with isTemp set
						// to true, and its avatar is resolved through CommonHelper.GetAvatar from
						// the avatar field and the user code.
						bool flag5 = onlineUserEntity3 == null;
						bool flag6 = flag5;
						if (flag6)
						{
							OnlineUserEntity onlineUserEntity4 = new OnlineUserEntity();
							OnlineUserEntity onlineUserEntity5 = onlineUserEntity4;
							onlineUserEntity5.userCode = (string)msgBody.user.userCode;
							OnlineUserEntity onlineUserEntity6 = onlineUserEntity4;
							onlineUserEntity6.userName = (string)msgBody.user.userName;
							OnlineUserEntity onlineUserEntity7 = onlineUserEntity4;
							onlineUserEntity7.userRole = new int?((int)msgBody.user.userRole);
							OnlineUserEntity onlineUserEntity8 = onlineUserEntity4;
							onlineUserEntity8.deviceType = new int?((int)msgBody.user.deviceType);
							onlineUserEntity4.isTemp = true;
							onlineUserEntity2 = onlineUserEntity4;
							onlineUserEntity2.avatar = CommonHelper.GetAvatar((string)msgBody.user.avatar, onlineUserEntity2.userCode, null, null);
						}
						else
						{
							// A sender already in the chat area is reused and marked isTemp false
							// on that shared entity.
							onlineUserEntity2.isTemp = false;
						}
						int num = (int)msgBody.type;
						// messageJSON is a nested JSON string parsed separately from msgBody. Text
						// entries read its content field and image entries read its path field.
						dynamic obj = JsonConvert.DeserializeObject((string)msgBody.messageJSON);
						int type = num;
						bool flag7 = type == 10;
						bool flag8 = flag7;
						if (flag8)
						{
							ChatMsgListItemEntity chatMsgListItemEntity = new ChatMsgListItemEntity(onlineUserEntity2);
							ChatMsgListItemEntity chatMsgListItemEntity2 = chatMsgListItemEntity;
							chatMsgListItemEntity2.IsMe = (App.userCode == (string)msgBody.user.userCode);
							chatMsgListItemEntity.IsFirst = false;
							ChatMsgListItemEntity chatMsgListItemEntity3 = chatMsgListItemEntity;
							chatMsgListItemEntity3.Content = (string)obj.content;
							try
							{
								// An error while reading the private-chat fields is caught and
								// logged, and the entry is still added with whatever was set
								// before the error.
								int num2 = (int)msgBody.flagPrivateChat;
								bool flag9 = num2 == 1;
								bool flag10 = flag9;
								if (flag10)
								{
									chatMsgListItemEntity.IsPrivate = true;
									ChatMsgListItemEntity chatMsgListItemEntity5 = chatMsgListItemEntity;
									chatMsgListItemEntity5.PrivateName = (string)msgBody.user.userName;
									ChatMsgListItemEntity chatMsgListItemEntity6 = chatMsgListItemEntity;
									chatMsgListItemEntity6.ChatToName = (string)msgBody.toUser.userName;
									ChatMsgListItemEntity chatMsgListItemEntity7 = chatMsgListItemEntity;
									chatMsgListItemEntity7.ChatToRole = (int)msgBody.toUser.userRole;
									bool flag11 = (string)msgBody.toUser.userCode == App.userCode;
									bool flag12 = flag11;
									// When the current user is the recipient, the target is shown
									// as the literal "我" with role 0 and an empty PrivateName. For
									// example, flagPrivateChat 1 with toUser.userCode equal to
									// App.userCode ends with ChatToName "我".
									if (flag12)
									{
										chatMsgListItemEntity.ChatToName = "我";
										chatMsgListItemEntity.ChatToRole = 0;
										chatMsgListItemEntity.PrivateName = "";
									}
								}
							}
							catch (Exception ex)
							{
								logger.Error("flagPrivateChat" + ex.Message, ex);
							}
							this.chatArea.AddChatMsg(chatMsgListItemEntity);
						}
						else
						{
							// Any type other than 10 goes down this branch, so an unrecognised
							// type is still shown as an image using obj.path.
							ChatMsgListItemEntity chatMsgListItemEntity8 = new ChatMsgListItemEntity(onlineUserEntity2);
							ChatMsgListItemEntity chatMsgListItemEntity9 = chatMsgListItemEntity8;
							chatMsgListItemEntity9.IsMe = (App.userCode == (string)msgBody.user.userCode);
							chatMsgListItemEntity8.IsFirst = false;
							ChatMsgListItemEntity chatMsgListItemEntity10 = chatMsgListItemEntity8;
							chatMsgListItemEntity10.RemoteImageHref = (string)obj.path;
							chatMsgListItemEntity8.MsgType = "image";
							try
							{
								int num3 = (int)msgBody.flagPrivateChat;
								bool flag13 = num3 == 1;
								bool flag14 = flag13;
								if (flag14)
								{
									chatMsgListItemEntity8.IsPrivate = true;
									ChatMsgListItemEntity chatMsgListItemEntity12 = chatMsgListItemEntity8;
									chatMsgListItemEntity12.PrivateName = (string)msgBody.user.userName;
									ChatMsgListItemEntity chatMsgListItemEntity13 = chatMsgListItemEntity8;
									chatMsgListItemEntity13.ChatToName = (string)msgBody.toUser.userName;
									ChatMsgListItemEntity chatMsgListItemEntity14 = chatMsgListItemEntity8;
									chatMsgListItemEntity14.ChatToRole = (int)msgBody.toUser.userRole;
									bool flag15 = (string)msgBody.toUser.userCode == App.userCode;
									bool flag16 = flag15;
									if (flag16)
									{
										chatMsgListItemEntity8.ChatToName = "我";
										chatMsgListItemEntity8.ChatToRole = 0;
										chatMsgListItemEntity8.PrivateName = "";
									}
								}
							}
							catch (Exception ex2)
							{
								logger.Error("flagPrivateChat" + ex2.Message, ex2);
							}
							// The image entry is added whether or not the private-chat block
							// completed.
							this.chatArea.AddChatMsg(chatMsgListItemEntity8);
						}
					}
				}
			}), this.imMessageDispatcherPriority, null);
		}
	}	
}
