/*
 * Routes each IM message tag to its handler through one if/else chain of exact, case-sensitive
 * string comparisons, so at most one branch runs per message and unknown tags are dropped. It is
 * called both for live messages from the IM client and for stored ones replayed by
 * HandleHistoryMessage. Most branches pass the dynamic body through unchanged. A few branches take
 * no body, and one also passes the group id. The screen-switch tag is only logged and the watch
 * tag is matched but does nothing.
 */
using jaltatro.Common;
using System;
using System.Windows;

namespace LorvoTix
{
    /// <summary>
    /// AssistantWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AssistantWindow : Window
    {
        #region 手动生成代码
        /// <summary>
        /// Registered on App.ImClient.OnMessage and removed again in DoCloseAssistantWindow, so
        /// after closing only HandleHistoryMessage could still reach it. Every branch compares
        /// against a distinct literal, so reordering the branches does not change which handler
        /// runs.
        /// </summary>
        private void ImClient_OnMessage(string messageTag, dynamic msgBody, string gid)
        {
            if (messageTag.Equals("EVNEVEX:MESSAGE_USER_ALREADY_LOGIN"))
            {
                // Already-logged-in carries no body for its handler, unlike most branches.
                HandleMessage4UseAlreadyLogin();
            }
            else if ("EVNEVEX:MESSAGE_CLASS_SCREEN_SWITCH".Equals(messageTag))
            {
                // Screen switches change no state here; the body is only written to the log.
                logger.Info("切换屏幕" + msgBody);
            }
            else if (messageTag.Equals("EVNEVEX:MESSAGE_USER_ONLINE"))
            {
                HandleMessage4UserOnline(msgBody);
            }
            else if (messageTag.Equals("EVNEVEX:MESSAGE_CLASS_FORCE_OFF_MIC"))
            {
                HandleMessage4ForceOffMic(msgBody);
            }
            else if (messageTag.Equals("EVNEVEX:MESSAGE_CHAT_CONTENT"))
            {
                // Chat content goes to the chat handler with its body unchanged.
                HandleMessage4ChatContent(msgBody);
            }
            else if (messageTag.Equals("EVNEVEX:MESSAGE_USER_LOGIN_STATE"))
            {
                HandleMessage4LoginState(msgBody);
            }
            else if ("EVNEVEX:MESSAGE_CHAT_BLOCKED".Equals(messageTag))
            {
                HandleMessage4ChatBlocked(msgBody);
            }
            else if ("EVNEVEX:MESSAGE_CHAT_ALLOW".Equals(messageTag))
            {
                HandleMessage4ChatAllow(msgBody);
            }
            else if ("EVNEVEX:MESSAGE_CLASS_DEVICE".Equals(messageTag))
            {
                HandleMessage4Device(msgBody);
            }
            else if ("EVNEVEX:MESSAGE_USER_KICK".Equals(messageTag))
            {
                HandleMessage4UserKick(msgBody);
            }
            else if ("EVNEVEX:MESSAGE_USER_FREE".Equals(messageTag))
            {
                HandleMessage4UserFree(msgBody);
            }
            else if (messageTag.Equals("EVNEVEX:MESSAGE_CLASS_COURSE_CHANGE"))
            {
                HandleMessage4CourseChange(msgBody);
            }
            else if (messageTag.Equals("EVNEVEX:MESSAGE_CLASS_ROLL_CALL"))
            {
                HandleMessage4RollCall(msgBody);
            }
            else if (messageTag.Equals("EVNEVEX:MESSAGE_CLASS_FOR_HELP"))
            {
                // The help request has no handler method and only shows a toast; it is queued on
                // the UI thread because messages can arrive on another thread.
                Dispatcher.BeginInvokeLogged(new Action(() =>
                {
                    toast.ShowToast("information", "主讲需要帮助，在等待您联系");
                }), "showToast");
            }
            else if (messageTag.Equals("EVNEVEX:MESSAGE_CLASS_MIC_INVITE"))
            {
                HandleMessage4MicInvite(msgBody);
            }
            else if (messageTag.Equals("EVNEVEX:MESSAGE_CLASS_HAND_UP_CALL"))
            {
                HandleMessage4HandUpCall(msgBody);
            }
            else if (messageTag.Equals("EVNEVEX:MESSAGE_CLASS_MIC_INVITE_CALL"))
            {
                HandleMessage4MicInviteCall(msgBody);
            }
            else if (messageTag.Equals("EVNEVEX:MESSAGE_CLASS_HAND_UP"))
            {
                HandleMessage4HandUp(msgBody);
            }
            else if (messageTag.Equals("EVNEVEX:MESSAGE_CLASS_MIC_LINE"))
            {
                HandleMessage4ClassMicLine(msgBody);
            }
            else if (messageTag.Equals("EVNEVEX:MESSAGE_CLASS_NOTICE"))
            {
                HandleMessage4Notice(msgBody);
            }
            else if (messageTag.Equals("EVNEVEX:MESSAGE_CLASS_NOTICE_CLEAR"))
            {
                // Clearing a notice reuses the notice handler with null as the body instead of the
                // message body.
                HandleMessage4Notice(null);
            }
            else if (messageTag.Equals("EVNEVEX:MESSAGE_CLASS_LOCK"))
            {
                HandleMessage4StudentLock(msgBody);
            }
            else if (messageTag.Equals("EVNEVEX:MESSAGE_CLASS_WATCH"))
            {
            }
            else if (messageTag.Equals("EVNEVEX:MESSAGE_CLASS_LINK_MIC"))
            {
                HandleMessage4LinkMic(msgBody);
            }
            else if ("EVNEVEX:MESSAGE_CLASS_INVITE_CAMERA_RESPONSE".Equals(messageTag))
            {
                // The invited user's answer to a camera request sent by
                // ChatArea_OperateCameraMenuClick arrives here.
                HandleMessage4InviteCameraResponse(msgBody);
            }
            else if (messageTag.Equals("EVNEVEX:MESSAGE_CLASS_STATE"))
            {
                HandleMessage4ClassState(msgBody);
            }
            else if (messageTag.Equals("EVNEVEX:MESSAGE_CLASS_CAMERA"))
            {
                HandleMessage4TeacherCamera(msgBody);
            }
            else if (messageTag.Equals("EVNEVEX:MESSAGE_CLASS_INVITE_CAMERA"))
            {
                HandleMessage4InviteCamera(msgBody);
            }
            else if (messageTag.Equals("EVNEVEX:MESSAGE_CLASS_ANSWERMACHINE_START"))
            {
                // The only branch that also passes gid, the group id of the message.
                HandleMessage4AnswerMachineStart(msgBody, gid);
            }
            else if (messageTag.Equals("EVNEVEX:MESSAGE_CLASS_ANSWERMACHINE_STOP"))
            {
                // Stopping the answer machine takes no body, as do the fuse and token-change
                // branches below.
                HandleMessage4AnswerMachineStop();
            }
            else if (messageTag.Equals("EVNEVEX:MESSAGE_CLASS_ANSWERMACHINE_RESPONSE"))
            {
                HandleMessage4AnswerMachineResponse(msgBody);
            }
            else if (messageTag.Equals("EVNEVEX:MESSAGE_CLASS_FUSE"))
            {
                // Fuse carries no body for its handler.
                HandleMessage4ClassFuse();
            }
            else if (messageTag.Equals("EVNEVEX:MESSAGE_CLUSTER_ROOM_SWITCH"))
            {
                // A room switch passes its body to the switch handler.
                HandleMessage4RoomSwitch(msgBody);
            }
            else if (messageTag.Equals("EVNEVEX:MESSAGE_SYS_TOKEN_CHANGE"))
            {
                // A token change passes nothing to its handler.
                HandleMessageSysTokenChange();
            }
            else if (messageTag.Equals("EVNEVEX:MESSAGE_CLASS_CAMERA_IMG"))
            {
                HandleMessage4CameraImg(msgBody);
            }
            else if (messageTag.Equals("EVNEVEX:MESSAGE_CLASS_SETTINGS_CHANGE"))
            {
                // General class settings and image-send permission changes use two separate
                // handlers.
                HandleMessageClassSettingsChange(msgBody);
            }
            else if (messageTag.Equals("EVNEVEX:MESSAGE_CLASS_CHANGE_IMAGE_SEND_PERMISSIONS"))
            {
                HandleMessageClassSettingsImgChange(msgBody);
            }
        }
        #endregion
    }
}
