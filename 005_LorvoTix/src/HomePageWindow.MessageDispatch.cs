/*
 * Routes each incoming instant-messaging event to a handler by comparing its tag string with a
 * fixed set of tags in one if/else chain. The message body stays dynamic and is passed on
 * unchanged, and only the answer-machine start handler also gets the sender gid. The logout,
 * answer-sheet stop and show-answer tags, and any tag not listed, are dropped without action.
 */
using ZaltaVex;
using log4net;
using Microsoft.CSharp.RuntimeBinder;
using MoonPdfLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media.Effects;

namespace LorvoTix
{
	public partial class HomePageWindow : Window
	{
		/// <summary>
		/// Each comparison calls Equals on the literal, so a null messageTag matches nothing and
		/// the method returns without throwing. msgBody is dynamic, so member access inside the
		/// handlers is bound at run time.
		/// </summary>
		private void ImClient_OnMessage(string messageTag, dynamic msgBody, string gid)
		{
			// The logout tag is excluded up front, so that message reaches no handler at all.
			if (!"EVNEVEX:MESSAGE_USER_LOGOUT_DT".Equals(messageTag))
			{
				if ("EVNEVEX:MESSAGE_USER_ONLINE".Equals(messageTag))
				{
					HandleMessage4UserOnline(msgBody);
				}
				else if ("EVNEVEX:MESSAGE_CHAT_CONTENT".Equals(messageTag))
				{
					HandleMessage4ChatContent(msgBody);
				}
				else if ("EVNEVEX:MESSAGE_USER_LOGIN_STATE".Equals(messageTag))
				{
					HandleMessage4UserLoginState(msgBody);
				}
				else if ("EVNEVEX:MESSAGE_CHAT_BLOCKED".Equals(messageTag))
				{
					// Only the blocked-chat handler is wrapped here. An exception from it is
					// logged and swallowed, while exceptions from the other handlers propagate to
					// whoever raised this event.
					try
					{
						HandleMessage4ChatBlocked(msgBody);
					}
					catch (Exception ex)
					{
						logger.Error("被禁言" + ex.Message, ex);
					}
				}
				else if ("EVNEVEX:MESSAGE_CHAT_ALLOW".Equals(messageTag))
				{
					HandleMessage4ChatAllow(msgBody);
				}
				else if ("EVNEVEX:MESSAGE_CLASS_SCREEN_SWITCH".Equals(messageTag))
				{
					// Screen-switch messages are only logged. Concatenating a dynamic body is
					// resolved at run time and yields a dynamic value, so the cast back to string
					// is needed for the log call.
					logger.Info((string)("切换屏幕" + msgBody));
				}
				else if ("EVNEVEX:MESSAGE_CLASS_DEVICE".Equals(messageTag))
				{
					HandleMessage4UserDevice(msgBody);
				}
				else if ("EVNEVEX:MESSAGE_USER_KICK".Equals(messageTag))
				{
					HandleMessage4UserKick(msgBody);
				}
				else if ("EVNEVEX:MESSAGE_USER_FREE".Equals(messageTag))
				{
					HandleMessage4UserFree(msgBody);
				}
				else if ("EVNEVEX:MESSAGE_CLASS_COURSE_CHANGE".Equals(messageTag))
				{
					HandleMessage4CourseChange(msgBody);
				}
				else if ("EVNEVEX:MESSAGE_CLASS_HAND_UP_CALL".Equals(messageTag))
				{
					HandleMessage4HandUpCall(msgBody);
				}
				else if ("EVNEVEX:MESSAGE_CLASS_ROLL_CALL".Equals(messageTag))
				{
					HandleMessage4RollCall(msgBody);
				}
				else if ("EVNEVEX:MESSAGE_CLASS_NOTICE".Equals(messageTag))
				{
					HandleMessage4Notice(msgBody);
				}
				else if ("EVNEVEX:MESSAGE_CLASS_NOTICE_CLEAR".Equals(messageTag))
				{
					// The clear-notice tag reuses the notice handler and passes null in place of a
					// body.
					HandleMessage4Notice(null);
				}
				else if ("EVNEVEX:MESSAGE_CLASS_LOCK".Equals(messageTag))
				{
					HandleMessage4StudentLock(msgBody);
				}
				else if ("EVNEVEX:MESSAGE_CLASS_LINK_MIC".Equals(messageTag))
				{
					HandleMessage4LinkMic(msgBody);
				}
				else if ("EVNEVEX:MESSAGE_CLASS_INVITE_CAMERA_RESPONSE".Equals(messageTag))
				{
					HandleMessage4InviteCameraResponse(msgBody);
				}
				else if ("EVNEVEX:MESSAGE_CLASS_MIC_INVITE_CALL".Equals(messageTag))
				{
					HandleMessage4MicInviteCall(msgBody);
				}
				else if ("EVNEVEX:MESSAGE_CLASS_HAND_UP".Equals(messageTag))
				{
					HandleMessage4HandUp(msgBody);
				}
				else if ("EVNEVEX:MESSAGE_CLASS_MIC_LINE".Equals(messageTag))
				{
					HandleMessage4MicLine(msgBody);
				}
				else if ("EVNEVEX:MESSAGE_CLASS_ANSWERMACHINE_START".Equals(messageTag))
				{
					// The gid goes along so that handler can skip messages that this client pushed
					// itself.
					HandleMessage4AnswerMachineStart(msgBody, gid);
				}
				else if ("EVNEVEX:MESSAGE_CLASS_ANSWERMACHINE_STOP".Equals(messageTag))
				{
					HandleMessage4AnswerMachineStop();
				}
				else if ("EVNEVEX:MESSAGE_CLASS_ANSWERMACHINE_RESPONSE".Equals(messageTag))
				{
					HandleMessage4AnswerMachineResponse(msgBody);
				}
				else if ("EVNEVEX:MESSAGE_CLASS_ANSWER_SHEET_RESPONSE".Equals(messageTag))
				{
					HandleMessageClassAnswerSheetResponse(msgBody);
				}
				else if (!"EVNEVEX:MESSAGE_CLASS_ANSWER_SHEET_STOP".Equals(messageTag) && !"EVNEVEX:MESSAGE_CLASS_SHOW_ANSWER".Equals(messageTag))
				{
					// Reached only when the tag is neither answer-sheet stop nor show-answer.
					// Those two therefore skip every remaining check and get no handling.
					if ("EVNEVEX:MESSAGE_USER_ALREADY_LOGIN".Equals(messageTag))
					{
						HandleMessage4UserAlreadyLogin();
					}
					else if ("EVNEVEX:MESSAGE_CLASS_FUSE".Equals(messageTag))
					{
						HandleMessage4ClassFuse();
					}
					else if ("EVNEVEX:MESSAGE_CLUSTER_ROOM_SWITCH".Equals(messageTag))
					{
						HandleMessage4RoomSwitch(msgBody);
					}
					else if ("EVNEVEX:MESSAGE_SYS_TOKEN_CHANGE".Equals(messageTag))
					{
						HandleMessageSysTokenChange();
					}
					else if ("EVNEVEX:MESSAGE_CLASS_SETTINGS_CHANGE".Equals(messageTag))
					{
						HandleMessageClassSettingsChange(msgBody);
					}
					else if ("EVNEVEX:MESSAGE_CLASS_CHANGE_IMAGE_SEND_PERMISSIONS".Equals(messageTag))
					{
						HandleMessageClassSettingsImgChange(msgBody);
					}
				}
			}
		}
	}
}
