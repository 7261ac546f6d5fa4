/*
 * Each public method wraps one classroom action in the same two-step exchange. It first calls the
 * message API service, which records the action on the server. Only when that reply is non-null
 * does it build a payload with the message factory, serialize it, wrap it with an event tag and
 * the reply's sequential number, and send it through App.ImClient to the reply's target. A null
 * reply ends the method with false, -1 or null, and nothing is broadcast. Room id, sender code and
 * the IM client are read from static members of App.
 */
using jaltatro.Entity.ImMessage;
using jaltatro.Entity.MessageApiResp;
using jaltatro.Entity.Question;
using log4net;
using LorvoTix.Service;
using SelveVia.BWebSocket;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using jaltatro.Common;
using HyPenAssis;

namespace LorvoTix.Help.MessageApi
{
    /// <summary>
    /// The methods share no state beyond the service, the factory and the logger, so they can be
    /// called in any order.
    /// </summary>
    public class MessageApiHelper
    {
        /// <summary>
        /// Used only when the data field of a detailed reply cannot be parsed, or when chat text is
        /// blocked by the server check.
        /// </summary>
        private ILog logger = log4net.LogManager.GetLogger("MessageApiHelper");

        /// <summary>
        /// Built here from serverUrl, so every server call this helper makes goes through this one
        /// instance.
        /// </summary>
        MessageApiServices msgApiService; //messageapi服务
        /// <summary>
        /// Supplied by the caller; it builds every payload object and the tagged envelope string
        /// that is sent over IM.
        /// </summary>
        MessageFactory messageFactory; //消息工厂

        public MessageApiHelper(string serverUrl, MessageFactory messageFactory)
        {
            this.msgApiService = new MessageApiServices(serverUrl);
            this.messageFactory = messageFactory;
        }

        /// <summary>
        /// 修改直播状态
        /// </summary>
        /// <param name="isStartClass">状态  等于true开课  等于false下课</param>
        /// <returns></returns>
        public async Task<bool> UpdateLiveClassState4Msg(bool isStartClass)
        {
            // Turns the flag into the 1/0 code used by the payload: starting class gives 1 and
            // ending it gives 0. The server call below still receives the bool.
            int operateType = (isStartClass ? 1 : 0);
            // The server is updated before anything is broadcast. A null reply means the change
            // was not recorded, so no IM message is sent.
            MessageApiRespData resData = await msgApiService.UpdateLiveClassState(isStartClass);
            if (resData == null)
            {
                return false;
            }
            // Uses the same payload builder as the camera and mic toggles, with the operate code
            // and the current App.roomId.
            string msgContent = JsonHelper.ToJson(messageFactory.OpenOrCloseClassMicCamera(operateType, App.roomId));
            // The envelope needs the sequential number from this reply, which is why the server
            // call has to finish before any message is built.
            string msgContentJson = messageFactory.GetMessageContentJson("EVNEVEX:MESSAGE_CLASS_STATE", resData.sequential, msgContent);
            // The message type and target come from the server reply rather than being chosen
            // here, and App.userCode is always the sender.
            App.ImClient.SendCustomMsg(resData.messageType, resData.sendTo, App.userCode, msgContentJson);
            return true;
        }

        /// <summary>
        /// 公告
        /// </summary>
        /// <param name="noticeTxt">要发送的公告内容</param>
        /// <returns></returns>
        public async Task<bool> UpdateClassNotice4Msg(string noticeTxt)
        {
            // A null or empty noticeTxt is still sent to the server. Only the IM tag chosen below
            // depends on it.
            MessageApiRespData resData = await msgApiService.UpdateClassNotice(noticeTxt);
            if (resData == null)
            {
                return false;
            }

            // Empty or null text means the notice is cleared. The payload is built from the text
            // in the same way, but the envelope gets the CLEAR tag instead of the NOTICE tag.
            if (!string.IsNullOrEmpty(noticeTxt))
            {
                //发送公告
                string msgContent = JsonHelper.ToJson(messageFactory.MessageNotice(noticeTxt));
                string msgContentJson = messageFactory.GetMessageContentJson("EVNEVEX:MESSAGE_CLASS_NOTICE", resData.sequential, msgContent);
                App.ImClient.SendCustomMsg(resData.messageType, resData.sendTo, App.userCode, msgContentJson);
            }
            else
            {
                //清除公告
                string msgContent = JsonHelper.ToJson(messageFactory.MessageNotice(noticeTxt));
                string msgContentJson = messageFactory.GetMessageContentJson("EVNEVEX:MESSAGE_CLASS_NOTICE_CLEAR", resData.sequential, msgContent);
                App.ImClient.SendCustomMsg(resData.messageType, resData.sendTo, App.userCode, msgContentJson);
            }


            return true;
        }

        /// <summary>
        /// 修改摄像头状态
        /// </summary>
        /// <param name="isOpen">等于true关闭  等于false打开摄像头</param>
        /// <returns></returns>
        public async Task<bool> UpdateCameraStatus4Msg(bool isOpen)
        {
            // True gives 1 and false gives 0 in the payload, the same mapping used by the mic,
            // lock and link-mic methods.
            int operateType = (isOpen ? 1 : 0);
            MessageApiRespData resData = await msgApiService.UpdateCameraStatus(isOpen);
            if (resData == null)
            {
                return false;
            }
            // Same builder as the class-state message; only the CAMERA tag in the envelope tells
            // the two apart.
            string msgContent = JsonHelper.ToJson(messageFactory.OpenOrCloseClassMicCamera(operateType, App.roomId));
            string msgContentJson = messageFactory.GetMessageContentJson("EVNEVEX:MESSAGE_CLASS_CAMERA", resData.sequential, msgContent);
            App.ImClient.SendCustomMsg(resData.messageType, resData.sendTo, App.userCode, msgContentJson);
            return true;
        }

        /// <summary>
        /// 修改麦克风状态
        /// </summary>
        /// <param name="isOpen">等于true关闭  等于false打开麦克风</param>
        /// <returns></returns>
        public async Task<bool> UpdateMicStatus4Msg(bool isOpen)
        {
            // True gives 1 and false gives 0; the server receives the bool unchanged.
            int operateType = (isOpen ? 1 : 0);
            MessageApiRespData resData = await msgApiService.UpdateMicStatus(isOpen);
            if (resData == null)
            {
                return false;
            }
            // The payload matches the camera message, so receivers tell the two apart only by the
            // MIC tag.
            string msgContent = JsonHelper.ToJson(messageFactory.OpenOrCloseClassMicCamera(operateType, App.roomId));
            string msgContentJson = messageFactory.GetMessageContentJson("EVNEVEX:MESSAGE_CLASS_MIC", resData.sequential, msgContent);
            App.ImClient.SendCustomMsg(resData.messageType, resData.sendTo, App.userCode, msgContentJson);
            return true;
        }

        /// <summary>
        /// 看课-看桌面
        /// </summary>
        /// <param name="screenshotBatch"></param>
        /// <returns></returns>
        public async Task<bool> ClassDesktopWatch4Msg(string screenshotBatch)
        {
            // screenshotBatch is not sent to the server call, which takes no arguments.
            MessageApiRespData resData = await msgApiService.ClassDesktopWatch();
            if (resData == null)
            {
                return false;
            }
            // The batch reaches clients only here, with a fixed first argument of 1 and null as
            // the third.
            string msgContent = JsonHelper.ToJson(messageFactory.MessageClassWatch(1, screenshotBatch, null));
            string msgContentJson = messageFactory.GetMessageContentJson("EVNEVEX:MESSAGE_CLASS_WATCH", resData.sequential, msgContent);
            App.ImClient.SendCustomMsg(resData.messageType, resData.sendTo, App.userCode, msgContentJson);
            return true;
        }

        /// <summary>
        /// 屏幕源类型 切换
        /// </summary>
        /// <param name="switchType">类型　1桌面　2摄像头　3ppt</param>
        /// <returns></returns>
        public async Task<bool> ScreenSwitch4Msg(string switchType)
        {
            // The server call takes no arguments, so switchType is forwarded only inside the IM
            // payload, together with App.roomId.
            MessageApiRespData resData = await msgApiService.ScreenSwitch();
            if (resData == null)
            {
                return false;
            }
            string msgContent = JsonHelper.ToJson(messageFactory.ScreenSwitch(switchType, App.roomId));
            string msgContentJson = messageFactory.GetMessageContentJson("EVNEVEX:MESSAGE_CLASS_SCREEN_SWITCH", resData.sequential, msgContent);
            App.ImClient.SendCustomMsg(resData.messageType, resData.sendTo, App.userCode, msgContentJson);
            return true;
        }

        /// <summary>
        /// 锁屏
        /// </summary>
        /// <param name="isLock">等于true锁屏  等于false解锁</param>
        /// <returns></returns>
        public async Task<bool> StudentScreenLock4Msg(bool isLock)
        {
            // Locking gives 1 and unlocking gives 0. The payload comes from the lock builder, not
            // the mic/camera one.
            int operateType = (isLock ? 1 : 0);
            MessageApiRespData resData = await msgApiService.StudentScreenLock(isLock);
            if (resData == null)
            {
                return false;
            }
            string msgContent = JsonHelper.ToJson(messageFactory.OpenOrCloseClassLock(operateType, App.roomId));
            string msgContentJson = messageFactory.GetMessageContentJson("EVNEVEX:MESSAGE_CLASS_LOCK", resData.sequential, msgContent);
            App.ImClient.SendCustomMsg(resData.messageType, resData.sendTo, App.userCode, msgContentJson);

            return true;
        }

        /// <summary>
        /// 禁言-个人
        /// </summary>
        /// <param name="userCode">目标学生的code</param>
        /// <param name="operatorName">操作人的名称</param>
        /// <returns></returns>
        public async Task<bool> ForbidChat4One(string userCode, string operatorName)
        {

            // The service takes a list, so the single user is wrapped in a one-element list. The
            // payload below gets the bare code instead.
            List<string> lstUserCode = new List<string>();
            lstUserCode.Add(userCode);

            // Always false here, so flagAll is 0. ForbidChat4All runs the same steps with true, a
            // null list and a null user code.
            bool isAll = false;
            int flagAll = (isAll ? 1 : 0);
            MessageApiRespData resData = await msgApiService.ForbidChat(isAll, operatorName, lstUserCode);
            if (resData == null)
            {
                return false;
            }

            // Forbid and allow share this builder. The BLOCKED or ALLOW tag in the envelope is the
            // only thing that tells receivers which action happened.
            string msgContent = JsonHelper.ToJson(messageFactory.UserLogoutChatBlocked(userCode, flagAll));
            string msgContentJson = messageFactory.GetMessageContentJson("EVNEVEX:MESSAGE_CHAT_BLOCKED", resData.sequential, msgContent);

            //发送给群组
            App.ImClient.SendCustomMsg(resData.messageType, resData.sendTo, App.userCode, msgContentJson);
            return true;
        }
        /// <summary>
        /// 解除禁言-个人
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="operatorName"></param>
        /// <returns></returns>
        public async Task<bool> AllowChat4One(string userCode, string operatorName)
        {
            List<string> lstUserCode = new List<string>();
            lstUserCode.Add(userCode);

            // Fixed to false for one user, giving flagAll 0 in the payload.
            bool isAll = false;
            int flagAll = (isAll ? 1 : 0);
            MessageApiRespData resData = await msgApiService.AllowChat(isAll, operatorName, lstUserCode);
            if (resData == null)
            {
                return false;
            }

            // Same payload shape as ForbidChat4One, sent with the ALLOW tag.
            string msgContent = JsonHelper.ToJson(messageFactory.UserLogoutChatBlocked(userCode, flagAll));
            string msgContentJson = messageFactory.GetMessageContentJson("EVNEVEX:MESSAGE_CHAT_ALLOW", resData.sequential, msgContent);

            //发送给群组
            App.ImClient.SendCustomMsg(resData.messageType, resData.sendTo, App.userCode, msgContentJson);
            return true;
        }


        /// <summary>
        /// 禁言-所有
        /// </summary>
        /// <param name="operatorName"></param>
        /// <returns></returns>
        public async Task<bool> ForbidChat4All(string operatorName)
        {
            // For the whole class no user list is sent to the server, and flagAll is 1.
            bool isAll = true;
            int flagAll = (isAll ? 1 : 0);
            MessageApiRespData resData = await msgApiService.ForbidChat(isAll, operatorName, null);
            if (resData == null)
            {
                return false;
            }

            // A null user code together with flagAll 1 marks the block as class-wide.
            string msgContent = JsonHelper.ToJson(messageFactory.UserLogoutChatBlocked(null, flagAll));
            string msgContentJson = messageFactory.GetMessageContentJson("EVNEVEX:MESSAGE_CHAT_BLOCKED", resData.sequential, msgContent);

            //发送给群组
            App.ImClient.SendCustomMsg(resData.messageType, resData.sendTo, App.userCode, msgContentJson);
            return true;
        }
        /// <summary>
        /// 解除禁言-所有
        /// </summary>
        /// <param name="operatorName"></param>
        /// <returns></returns>
        public async Task<bool> AllowChat4All(string operatorName)
        {


            bool isAll = true;
            int flagAll = (isAll ? 1 : 0);
            // Passes a null user list, as in ForbidChat4All, so the server call covers the whole
            // class.
            MessageApiRespData resData = await msgApiService.AllowChat(isAll, operatorName, null);
            if (resData == null)
            {
                return false;
            }

            // A null code with flagAll 1 marks the release as class-wide, under the ALLOW tag.
            string msgContent = JsonHelper.ToJson(messageFactory.UserLogoutChatBlocked(null, flagAll));
            string msgContentJson = messageFactory.GetMessageContentJson("EVNEVEX:MESSAGE_CHAT_ALLOW", resData.sequential, msgContent);

            //发送给群组
            App.ImClient.SendCustomMsg(resData.messageType, resData.sendTo, App.userCode, msgContentJson);
            return true;
        }

        /// <summary>
        /// 回复 "举手"
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="isAgree"></param>
        /// <returns></returns>
        public async Task<bool> HandUpCall(string userCode, bool isAgree)
        {
            // The answer is for one student, but both the server and the payload receive it as a
            // list.
            List<string> lstUserCode = new List<string>();
            lstUserCode.Add(userCode);

            // Agree gives 1 and refuse gives 0 in the payload; the service receives the original
            // bool.
            int flagAgree = (isAgree ? 1 : 0);
            MessageApiRespData resData = await msgApiService.HandUpCall(lstUserCode, isAgree);
            if (resData == null)
            {
                return false;
            }

            // The same one-element list goes into the payload, so receivers see the same user set
            // as the server.
            string msgContent = JsonHelper.ToJson(messageFactory.MessageClassHandUpCall(flagAgree, lstUserCode));
            string msgContentJson = messageFactory.GetMessageContentJson("EVNEVEX:MESSAGE_CLASS_HAND_UP_CALL", resData.sequential, msgContent);

            //发送给群组
            App.ImClient.SendCustomMsg(resData.messageType, resData.sendTo, App.userCode, msgContentJson);
            return true;
        }


        /// <summary>
        /// 邀请开启摄像头-通知
        /// </summary>
        /// <param name="isOpen"></param>
        /// <param name="userCode"></param>
        /// <returns></returns>
        public async Task<bool> InviteOpenCamera(bool isOpen, string userCode)
        {
            List<string> lstUserCode = new List<string>();
            lstUserCode.Add(userCode);

            // flagOpen is not passed to the server, which receives only the user list. It reaches
            // clients only inside the payload.
            int flagOpen = (isOpen ? 1 : 0);
            MessageApiRespData resData = await msgApiService.InviteOpenCamera(lstUserCode);
            if (resData == null)
            {
                return false;
            }


            // For example, isOpen true for one student gives a payload with 1 and that student's
            // code in a list.
            string msgContent = JsonHelper.ToJson(messageFactory.MessageClassInviteCamera(flagOpen, lstUserCode));
            string msgContentJson = messageFactory.GetMessageContentJson("EVNEVEX:MESSAGE_CLASS_INVITE_CAMERA", resData.sequential, msgContent);

            //发送给群组
            App.ImClient.SendCustomMsg(resData.messageType, resData.sendTo, App.userCode, msgContentJson);
            return true;
        }

        /// <summary>
        /// 踢出
        /// </summary>
        /// <param name="kickOutDuration">时长</param>
        /// <param name="operatorName"></param>
        /// <param name="userCode"></param>
        /// <returns></returns>
        public async Task<bool> KickOut(int kickOutDuration, string operatorName, string userCode)
        {
            List<string> lstUserCode = new List<string>();
            lstUserCode.Add(userCode);
            // The duration is passed unchanged to both the server and the payload. It is not
            // range-checked here, so zero or negative values go through as given.
            MessageApiRespData resData = await msgApiService.KickOut(kickOutDuration, operatorName, lstUserCode);

            if (resData == null)
            {
                return false;
            }

            // The payload carries the same list and duration that were sent to the server.
            string msgContent = JsonHelper.ToJson(messageFactory.MessageRollKickCall(lstUserCode, kickOutDuration));
            string msgContentJson = messageFactory.GetMessageContentJson("EVNEVEX:MESSAGE_USER_KICK", resData.sequential, msgContent);

            //发送给群组
            App.ImClient.SendCustomMsg(resData.messageType, resData.sendTo, App.userCode, msgContentJson);
            return true;
        }

        /// <summary>
        /// 解除踢出
        /// </summary>
        /// <param name="operatorName"></param>
        /// <param name="userCode"></param>
        /// <returns></returns>
        public async Task<bool> UserFree(string operatorName, string userCode)
        {

            List<string> lstUserCode = new List<string>();
            lstUserCode.Add(userCode);
            // Releasing a kick sends a duration of 0 in the payload. The server call itself takes
            // no duration.
            int kickOutDuration = 0;

            MessageApiRespData resData = await msgApiService.UserFree(operatorName, lstUserCode);
            if (resData == null)
            {
                return false;
            }

            // Same list as the server call, with the fixed 0 duration, under the FREE tag.
            string msgContent = JsonHelper.ToJson(messageFactory.MessageUserFree(kickOutDuration, lstUserCode));
            string msgContentJson = messageFactory.GetMessageContentJson("EVNEVEX:MESSAGE_USER_FREE", resData.sequential, msgContent);

            //发送给群组
            App.ImClient.SendCustomMsg(resData.messageType, resData.sendTo, App.userCode, msgContentJson);
            return true;
        }

        /// <summary>
        /// 设备推送摄像头麦克风状态通知
        /// </summary>
        /// <param name="cam">√</param>
        /// <param name="mic">√</param>
        /// <returns></returns>
        public async Task<bool> DeviceInfo(int cam, int mic)
        {
            // The server call carries no device data. cam and mic reach clients only through the
            // payload, as the caller's ints.
            MessageApiRespData resData = await msgApiService.DeviceInfo();
            if (resData == null)
            {
                return false;
            }

            // cam and mic are placed into the payload without any check of their range.
            string msgContent = JsonHelper.ToJson(messageFactory.MessageClassDEVICE(cam, mic));
            string msgContentJson = messageFactory.GetMessageContentJson("EVNEVEX:MESSAGE_CLASS_DEVICE", resData.sequential, msgContent);

            //发送给群组
            App.ImClient.SendCustomMsg(resData.messageType, resData.sendTo, App.userCode, msgContentJson);
            return true;
        }

        /// <summary>
        /// 发送教案切换-课堂中
        /// </summary>
        /// <param name="courseId">教案id</param>
        /// <returns></returns>
        public async Task<bool> CoursewareChange(int courseId)
        {
            // The server call takes no arguments, so courseId reaches clients only through the
            // payload.
            MessageApiRespData resData = await msgApiService.CoursewareChange();
            if (resData == null)
            {
                return false;
            }

            string msgContent = JsonHelper.ToJson(messageFactory.MessageCoursewareChange(courseId));
            string msgContentJson = messageFactory.GetMessageContentJson("EVNEVEX:MESSAGE_CLASS_COURSE_CHANGE", resData.sequential, msgContent);

            //发送给群组
            App.ImClient.SendCustomMsg(resData.messageType, resData.sendTo, App.userCode, msgContentJson);
            return true;

        }

        /// <summary>
        /// 设置麦克风连线消息
        /// </summary>
        /// <param name="isOpen"></param>
        /// <returns></returns>
        public async Task<bool> UpdateMicLinkStatus(bool isOpen)
        {
            // Open gives 1 and closed gives 0 in the payload; the server receives the bool.
            int operateType = (isOpen ? 1 : 0);
            MessageApiRespData resData = await msgApiService.UpdateMicLinkStatus(isOpen);
            if (resData == null)
            {
                return false;
            }
            // Uses the link-mic builder with App.roomId, under the LINK_MIC tag.
            string msgContent = JsonHelper.ToJson(messageFactory.OpenOrCloseClassLinkMic(operateType, App.roomId));
            string msgContentJson = messageFactory.GetMessageContentJson("EVNEVEX:MESSAGE_CLASS_LINK_MIC", resData.sequential, msgContent);

            App.ImClient.SendCustomMsg(resData.messageType, resData.sendTo, App.userCode, msgContentJson);
            return true;
        }

        /// <summary>
        /// 获取老师需要帮助信息
        /// </summary>
        /// <returns></returns>
        public async Task<bool> ForHelp()
        {
            // Neither the server call nor the payload takes arguments, so the request carries only
            // the reply's routing and sequential number.
            MessageApiRespData resData = await msgApiService.ForHelp();
            if (resData == null)
            {
                return false;
            }
            string msgContent = JsonHelper.ToJson(messageFactory.MessageForHelp());
            string msgContentJson = messageFactory.GetMessageContentJson("EVNEVEX:MESSAGE_CLASS_FOR_HELP", resData.sequential, msgContent);

            App.ImClient.SendCustomMsg(resData.messageType, resData.sendTo, App.userCode, msgContentJson);
            return true;
        }

        /// <summary>
        /// 处理取消抢答
        /// </summary>
        /// <param name="questionsetCode">答题器编号</param>
        /// <returns></returns>
        public async Task<bool> StopAnswerMachine(string questionsetCode)
        {
            // The questionset code goes to the server, but the stop payload built below takes no
            // arguments from this method.
            MessageApiRespData resData = await msgApiService.StopAnswerMachine(questionsetCode);
            if (resData == null)
            {
                return false;
            }
            string msgContent = JsonHelper.ToJson(messageFactory.MessageQuestionAnswerStop());
            string msgContentJson = messageFactory.GetMessageContentJson("EVNEVEX:MESSAGE_CLASS_ANSWERMACHINE_STOP", resData.sequential, msgContent);

            App.ImClient.SendCustomMsg(resData.messageType, resData.sendTo, App.userCode, msgContentJson);
            return true;
        }
        /// <summary>
        /// 处理区分学生是否在线
        /// </summary>
        /// <param name="isOnline"></param>
        /// <param name="userCode"></param>
        /// <returns></returns>
        public async Task<bool> MicLinkConnect(bool isOnline, string userCode)
        {
            // Online gives 1 and offline gives 0. The server receives the bool and userCode, while
            // the payload carries only the 1/0 code.
            int operateType = (isOnline ? 1 : 0);

            MessageApiRespData resData = await msgApiService.MicLinkConnect(isOnline, userCode);
            if (resData == null)
            {
                return false;
            }
            string msgContent = JsonHelper.ToJson(messageFactory.MessageClassMicLine(operateType));
            string msgContentJson = messageFactory.GetMessageContentJson("EVNEVEX:MESSAGE_CLASS_MIC_LINE", resData.sequential, msgContent);

            App.ImClient.SendCustomMsg(resData.messageType, resData.sendTo, App.userCode, msgContentJson);
            return true;
        }

        /// <summary>
        /// 开课连麦邀请学生
        /// </summary>
        /// <param name="userCode"></param>
        /// <returns></returns>
        public async Task<bool> MicInvite(string userCode)
        {
            List<string> lstUserCode = new List<string>();
            lstUserCode.Add(userCode);

            // One invited student, wrapped in a list for both the server and the payload.
            MessageApiRespData resData = await msgApiService.MicInvite(lstUserCode);
            if (resData == null)
            {
                return false;
            }

            string msgContent = JsonHelper.ToJson(messageFactory.MessageClassMicInvite(lstUserCode));
            string msgContentJson = messageFactory.GetMessageContentJson("EVNEVEX:MESSAGE_CLASS_MIC_INVITE", resData.sequential, msgContent);

            App.ImClient.SendCustomMsg(resData.messageType, resData.sendTo, App.userCode, msgContentJson);
            return true;
        }

        /// <summary>
        /// 学生回复连麦邀请
        /// </summary>
        /// <param name="isAgree"></param>
        /// <param name="toUserCode"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public async Task<bool> MicInviteCall(bool isAgree, string toUserCode, string content)
        {
            // Agree gives 1 and refuse gives 0 in the payload.
            int flagAgree = (isAgree ? 1 : 0);

            // Only the target user code goes to the server. The agree flag and the content text
            // travel only in the payload.
            MessageApiRespData resData = await msgApiService.MicInviteCall(toUserCode);
            if (resData == null)
            {
                return false;
            }

            string msgContent = JsonHelper.ToJson(messageFactory.MessageClassInviteCall(flagAgree, content, toUserCode));
            string msgContentJson = messageFactory.GetMessageContentJson("EVNEVEX:MESSAGE_CLASS_MIC_INVITE_CALL", resData.sequential, msgContent);

            //回复消息发向群组
            App.ImClient.SendCustomMsg(resData.messageType, resData.sendTo, App.userCode, msgContentJson);
            return true;
        }

        /// <summary>
        /// 回复邀请学生开启摄像头消息
        /// </summary>
        /// <param name="isAgree"></param>
        /// <param name="toUserCode"></param>
        /// <returns></returns>
        public async Task<bool> InviteOpenCameraResponse(bool isAgree, string toUserCode)
        {
            // Agree gives 1 and refuse gives 0 in the payload.
            int flagAgree = (isAgree ? 1 : 0);
            // As in MicInviteCall, only the target code goes to the server and the answer travels
            // in the payload.
            MessageApiRespData resData = await msgApiService.InviteOpenCameraResponse(toUserCode);
            if (resData == null)
            {
                return false;
            }

            string msgContent = JsonHelper.ToJson(messageFactory.CameraResponse(flagAgree, toUserCode));
            string msgContentJson = messageFactory.GetMessageContentJson("EVNEVEX:MESSAGE_CLASS_INVITE_CAMERA_RESPONSE", resData.sequential, msgContent);

            //回复消息发向群组
            App.ImClient.SendCustomMsg(resData.messageType, resData.sendTo, App.userCode, msgContentJson);
            return true;
        }

        /// <summary>
        /// 发送聊天消息-文字
        /// </summary>
        /// <param name="msg">发送的消息内容</param>
        /// <param name="toUser">要发送的对象 </param>
        /// <returns></returns>
        public async Task<SendChatMessageResult> MessageChat4Text(string msg, ToUser toUser)
        {
            // The first version of the payload has a null suggestion and is sent to the server for
            // checking. A new GUID as business code makes each send its own check request.
            string descJson = JsonHelper.ToJson(messageFactory.MessageUserSendChat(msg, toUser, null));
            string bussCode = Guid.NewGuid().ToString();

            // This detailed reply carries a data field with the check result, in addition to the
            // routing fields the other methods use.
            MessageApiRespData4Detail resData4Detail = await msgApiService.MessageChat(descJson, bussCode);
            if (resData4Detail == null)
            {
                return SendChatMessageResult.Failed;
            }

            // Stays null if parsing throws or returns no object; the exception from reading a null
            // result is caught below. A null suggestion is then treated like a pass and the
            // message is still sent.
            string suggestion = null;
            try
            {
                RespData4ChatCheckInfo checkInfo = JsonHelper.ToObject<RespData4ChatCheckInfo>(resData4Detail.data);
                suggestion = checkInfo.suggestion;
            }
            catch (Exception ex)
            {
                logger.Error("解析聊天校验信息时错误：" + ex.Message);
            }

            // Any non-null value other than "pass" stops the send and returns Block. The text is
            // logged and nothing is broadcast.
            if (suggestion != null && suggestion != "pass")
            {
                logger.Info("发送聊天信息： msg=" + msg + ", 存在敏感信息");
                return SendChatMessageResult.Block;
            }

            // The payload is built again, now with the server's suggestion in place of null, and
            // that version is what clients receive.
            string msgContent = JsonHelper.ToJson(messageFactory.MessageUserSendChat(msg, toUser, suggestion));
            string msgContentJson = messageFactory.GetMessageContentJson("EVNEVEX:MESSAGE_CHAT_CONTENT", resData4Detail.sequential, msgContent);
            App.ImClient.SendCustomMsg(resData4Detail.messageType, resData4Detail.sendTo, App.userCode, msgContentJson);
            return SendChatMessageResult.Success;
        }
        /// <summary>
        /// 发送聊天消息-图片
        /// </summary>
        /// <param name="imgcontent">发送的图片内容</param>
        /// <param name="toUser"></param>
        /// <returns></returns>
        public async Task<bool> MessageChat4Image(ImageContent imgcontent, ToUser toUser)
        {
            // Unlike the text path, this payload is built only once with a null suggestion, and no
            // check result is read from the reply.
            string descJson = JsonHelper.ToJson(messageFactory.MessageUserSendImgChat(imgcontent, toUser, null));
            string bussCode = Guid.NewGuid().ToString();

            MessageApiRespData4Detail resData4Detail = await msgApiService.MessageChat(descJson, bussCode);
            if (resData4Detail == null)
            {
                return false;
            }
            // The same JSON that went to the server goes into the envelope, with no second build.
            string msgContentJson = messageFactory.GetMessageContentJson("EVNEVEX:MESSAGE_CHAT_CONTENT", resData4Detail.sequential, descJson);
            App.ImClient.SendCustomMsg(resData4Detail.messageType, resData4Detail.sendTo, App.userCode, msgContentJson);
            return true;

        }

        /// <summary>
        ///开始/结束课堂点名
        /// </summary>
        /// <param name="isStart">开启点名(true) 关闭点名（false）</param>
        /// <returns>成功返回 点名的课堂id,  失败返回-1</returns>
        public async Task<int> RollCall(bool isStart, string userCode)
        {
            // Starting gives 1 and stopping gives 0 in the payload; the service receives the bool
            // and userCode.
            int operateType = (isStart ? 1 : 0);
            MessageApiRespData4Detail resData4Detail = await msgApiService.RollCall(isStart, userCode);
            if (resData4Detail == null)
            {
                return -1;
            }
            // Starts at -1, so every failure path returns the same value as a null reply.
            int checkInId = -1;
            try
            {
                RespData4RollCall rd = JsonHelper.ToObject<RespData4RollCall>(resData4Detail.data);
                checkInId = rd.checkInId;
            }
            catch (Exception ex)
            {
                logger.Error("解析点名id时错误：" + ex.Message);
                // Unlike the chat path, a parse failure here ends the method before any IM
                // message, because the payload needs the id.
                return -1;
            }

            // For example, starting roll call with a server id of 42 broadcasts code 1 with 42 and
            // then returns 42.
            string msgContent = JsonHelper.ToJson(messageFactory.MessageRollCall(operateType, checkInId));
            string msgContentJson = messageFactory.GetMessageContentJson("EVNEVEX:MESSAGE_CLASS_ROLL_CALL", resData4Detail.sequential, msgContent);
            App.ImClient.SendCustomMsg(resData4Detail.messageType, resData4Detail.sendTo, App.userCode, msgContentJson);
            return checkInId;
        }

        /// <summary>
        /// 创建答题器 题集
        /// </summary>
        /// <param name="answerTime">时长</param>
        /// <param name="desc">备注</param>
        /// <param name="flagShowAnswer">是否显示</param>
        /// <param name="questionInfo">题目信息</param>
        /// <param name="userCode">用户</param>
        /// <returns></returns>
        public async Task<QuestionData> CreateQuestionAnswer(int answerTime, string desc, int flagShowAnswer, QuestionDetails questionInfo, string userCode)
        {
            // All arguments are forwarded to the server unchanged. The IM step below depends only
            // on what the server sends back.
            MessageApiRespData4Detail resData4Detail = await msgApiService.CreateQuestionAnswer(answerTime, desc, flagShowAnswer, questionInfo, userCode);
            if (resData4Detail == null)
            {
                return null;
            }
            QuestionData qd = null;
            try
            {
                qd = JsonHelper.ToObject<QuestionData>(resData4Detail.data);
            }
            catch (Exception ex)
            {
                logger.Error("解析创建答题器回复信息时错误：" + ex.Message);
                // A parse failure returns null, the same value as a null reply, and nothing is
                // broadcast.
                return null;
            }

            // The server decides whether a start message goes out. Only a flagSendMessage of
            // exactly 1 triggers it; any other value returns the parsed data with no IM traffic.
            if (1 == qd.flagSendMessage)
            {
                // The questionset code, gid and push count in the payload all come from the
                // server's reply, not from the method's arguments.
                string msgContent = JsonHelper.ToJson(messageFactory.GetQuestionMachineStartMsgEntity(qd.questionsetCode, qd.gid, qd.pushCount));
                string msgContentJson = messageFactory.GetMessageContentJson("EVNEVEX:MESSAGE_CLASS_ANSWERMACHINE_START", resData4Detail.sequential, msgContent);
                App.ImClient.SendCustomMsg(resData4Detail.messageType, resData4Detail.sendTo, App.userCode, msgContentJson);
            }
            // The parsed data is returned whether or not a message was sent.
            return qd;
        }


        /// <summary>
        /// 更新课堂摄像头采集的图片
        /// </summary>
        /// <param name="imgUrl"></param>
        /// <returns></returns>
        public async Task<bool> UpdateCamerImage(string imgUrl)
        {
            // The same image URL is sent to the server and placed in the payload.
            MessageApiRespData resData = await msgApiService.UpdateCameraImage(imgUrl);
            if (resData == null)
            {
                return false;
            }

            string msgContent = JsonHelper.ToJson(messageFactory.GetCameraImageMsgEntity(imgUrl));
            string msgContentJson = messageFactory.GetMessageContentJson("EVNEVEX:MESSAGE_CLASS_CAMERA_IMG", resData.sequential, msgContent);
            App.ImClient.SendCustomMsg(resData.messageType, resData.sendTo, App.userCode, msgContentJson);

            return true;
        }
        /// <summary>
        /// 修改发送图片权限消息
        /// </summary>
        /// <param name="type">图片发送权限类型</param>
        /// <returns></returns>
        public async Task<bool> UpdateStuImgAuthority(int type)
        {
            // The permission type is passed through unchanged, and the same value goes into the
            // payload.
            MessageApiRespData resData = await msgApiService.UpdateStuImgAuthority(type);
            if (resData == null)
            {
                return false;
            }

            string msgContent = JsonHelper.ToJson(messageFactory.GetSettingsChangeMsgEntity(type));
            string msgContentJson = messageFactory.GetMessageContentJson("EVNEVEX:MESSAGE_CLASS_CHANGE_IMAGE_SEND_PERMISSIONS", resData.sequential, msgContent);
            App.ImClient.SendCustomMsg(resData.messageType, resData.sendTo, App.userCode, msgContentJson);

            return true;
        }

        /// <summary>
        /// 发送开启/关闭会议课件状态消息
        /// </summary>
        /// <param name="isOpen">开启（true）  关闭(false)</param>
        /// <returns></returns>
        public async Task<bool> UpdateMeetingOpenCoursewareState(bool isOpen)
        {
            int operateType = (isOpen ? 1 : 0);
            // Unlike most toggles here, the service receives the 1/0 code rather than the bool.
            MessageApiRespData resData = await msgApiService.SwitchMeetingMode(operateType);
            if (resData == null)
            {
                return false;
            }

            // The payload carries the same code the server received, under the OPEN_COURSEWARE
            // tag.
            string msgContent = JsonHelper.ToJson(messageFactory.OpenCoursewareEntity(operateType));
            string msgContentJson = messageFactory.GetMessageContentJson("EVNEVEX:MESSAGE_CLASS_OPEN_COURSEWARE", resData.sequential, msgContent);
            App.ImClient.SendCustomMsg(resData.messageType, resData.sendTo, App.userCode, msgContentJson);

            return true;
        }
        /// <summary>
        /// 发布一个新答题卡消息
        /// </summary>
        /// <param name="testId">平台答题卡id</param>
        /// <returns></returns>
        public async Task<bool> PublishAnswerCard(int testId)
        {
            // Ids below 1 are rejected before any server call; for example, 0 returns false at
            // once.
            if (testId < 1)
            {
                return false;
            }

            // Sends the id with a null code, the opposite of StopAnswerCard, which sends 0 with
            // the code.
            MessageApiRespData resData = await msgApiService.HandleAnswerCard(testId, null);
            if (resData == null)
            {
                return false;
            }

            // The payload mirrors the server arguments: the id with a null code, under the
            // SHEET_START tag.
            string msgContent = JsonHelper.ToJson(messageFactory.AnswerCard(testId, null));
            string msgContentJson = messageFactory.GetMessageContentJson("EVNEVEX:MESSAGE_CLASS_ANSWER_SHEET_START", resData.sequential, msgContent);
            App.ImClient.SendCustomMsg(resData.messageType, resData.sendTo, App.userCode, msgContentJson);


            return true;
        }

        /// <summary>
        /// 停止答题卡
        /// </summary>
        /// <param name="testId"></param>
        /// <param name="testCode"></param>
        /// <returns></returns>
        public async Task<bool> StopAnswerCard(int testId, string testCode)
        {
            // Both a positive id and a non-empty code are required, yet the id is replaced by 0 in
            // the calls below and only the code goes onward.
            if (testId < 1) { return false; }

            if (String.IsNullOrEmpty(testCode)) { return false; }

            MessageApiRespData resData = await msgApiService.HandleAnswerCard(0, testCode);
            if (resData == null)
            {
                return false;
            }

            // Same pairing as the server call, 0 and the code, under the SHEET_STOP tag.
            string msgContent = JsonHelper.ToJson(messageFactory.AnswerCard(0, testCode));
            string msgContentJson = messageFactory.GetMessageContentJson("EVNEVEX:MESSAGE_CLASS_ANSWER_SHEET_STOP", resData.sequential, msgContent);
            App.ImClient.SendCustomMsg(resData.messageType, resData.sendTo, App.userCode, msgContentJson);
            return true;
        }


        /// <summary>
        /// 公布答题卡答案
        /// </summary>
        /// <param name="testId"></param>
        /// <returns></returns>
        public async Task<bool> PublicAnswerCardAnswer(int testId)
        {
            // Makes the same server call and builds the same payload as PublishAnswerCard. Only
            // the SHOW_ANSWER tag in the envelope differs.
            if (testId < 1) { return false; }

            MessageApiRespData resData = await msgApiService.HandleAnswerCard(testId, null);
            if (resData == null)
            {
                return false;
            }

            string msgContent = JsonHelper.ToJson(messageFactory.AnswerCard(testId, null));
            string msgContentJson = messageFactory.GetMessageContentJson("EVNEVEX:MESSAGE_CLASS_SHOW_ANSWER", resData.sequential, msgContent);
            App.ImClient.SendCustomMsg(resData.messageType, resData.sendTo, App.userCode, msgContentJson);
            return true;
        }
    }
}
