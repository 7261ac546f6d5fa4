/*
 * Builds the outgoing classroom message entities for one group. Most builders pass the group id
 * and sender User from the constructor into the entity's constructor, set only the fields their
 * message needs, and return the object unsent. Optional lists and sentinel arguments are copied
 * only when supplied; otherwise the entity keeps whatever default its constructor set.
 * GetMessageContentJson stands apart from the builders: it wraps a tag, a sequence and a payload
 * string into one JSON text.
 */
using SelveVia.Entity;
using SelveVia.WebSocketServer;
using jaltatro.Common;
using jaltatro.Entity.ImMessage;
using jaltatro.Entity.Question;
using log4net;
using System;
using System.Collections.Generic;

namespace SelveVia.BWebSocket
{
    public class MessageFactory
    {
        /// <summary>
        /// Named logger, used only to record the JSON produced by GetMessageContentJson.
        /// </summary>
        private ILog logger = LogManager.GetLogger("MessageFactory");
        /// <summary>
        /// Group id and sender are fixed at construction and never reassigned, so one factory
        /// serves one group and one sender.
        /// </summary>
        private string groupId;
        private User user;

        /// <summary>
        /// Stores both values without checks; a null groupId or user is passed on to every entity
        /// built afterwards.
        /// </summary>
        public MessageFactory(string groupId, User user)
        {
            this.groupId = groupId;
            this.user = user;
        }

        /// <summary>
        /// The sequence is stored as a string, so 42 becomes "42" in the JSON, and the result is
        /// logged at Info level before it is returned.
        /// </summary>
        public string GetMessageContentJson(string messageTag, long messageSequence, string messageContent)
        {
            MessageContentEntity messageContentEntity = new MessageContentEntity
            {
                messageTag = messageTag,
                messageSequence = Convert.ToString(messageSequence),
                messageContent = messageContent
            };
            string res = JsonHelper.ToJson(messageContentEntity);
            logger.Info($"GetMessageContentJson：{res}");
            return res;
        }

        /// <summary>
        /// 获取用户上线的消息结构体 101 ok
        /// </summary>
        /// <returns></returns>
        public BaseContent MessageUserOnLine(string userCode, string userName, string avatar, int userRole)
        {

            // A new User is filled from the arguments instead of the factory's stored user, so
            // this message can describe any member while groupId still comes from the factory.
            BaseContent baseContent = new BaseContent(groupId, new User());
            baseContent.user.userCode = userCode;
            baseContent.user.userName = userName;
            baseContent.user.avatar = avatar;
            baseContent.user.userRole = userRole;
            // The device type is always the Windows constant, whatever the caller passes.
            baseContent.user.deviceType = jaltatro.Common.Const.DEVICE_TYPE_WINDOWS;
            return baseContent;
        }

        /// <summary>
        /// 获取用户更新摄像头参数的消息结构体 111 ok
        /// </summary>
        /// <returns></returns>
        public Device MessageUserSendDevice(int cam, int mic, string userCode, string userName, string avatar, int userRole)
        {
            // Same pattern as MessageUserOnLine: a fresh User built from the arguments, the
            // Windows device type, and the cam and mic values passed straight through.
            Device device = new Device(groupId, new User());
            device.user.userCode = userCode;
            device.user.userName = userName;
            device.user.avatar = avatar;
            device.user.userRole = userRole;
            device.user.deviceType = jaltatro.Common.Const.DEVICE_TYPE_WINDOWS;
            device.cam = cam;
            device.mic = mic;

            return device;
        }

        /// <summary>
        /// 发送问题下线 消息结构体 1083 ate 无方法无传参
        /// </summary>
        /// <returns></returns>
        public BodyBaseEntity MessageQuestionAnswerStop()
        {
            // Carries only the group id and sender; no other fields are set.
            BodyBaseEntity body = new BodyBaseEntity(groupId, user);
            return body;
        }

        /// <summary>
        /// The text goes into a TextContent, which is serialized to JSON and stored in messageJSON.
        /// Type is 10 here and 20 in the image builder, and passing toUser turns on
        /// flagPrivateChat.
        /// </summary>
        public ChatText MessageUserSendChat(string content, ToUser toUser = null, string suggestion = null)
        {
            ChatText chatText = new ChatText(groupId, user);
            TextContent textContent = new TextContent();
            textContent.content = content;
            chatText.messageJSON = JsonHelper.ToJson(textContent);
            chatText.type = 10;
            // Without toUser, neither toUser nor flagPrivateChat is touched, so both keep the
            // entity's defaults.
            if (toUser != null)
            {
                chatText.toUser = toUser;
                chatText.flagPrivateChat = 1;
            }
            // suggestion is copied even when null, unlike toUser.
            chatText.suggestion = suggestion;
            return chatText;
        }
        
        /// <summary>
        /// 用户发送聊天图 858
        /// </summary>
        /// <param name="imgcontent"></param>
        /// <param name="toUser"></param>
        /// <param name="suggestion"></param>
        /// <returns></returns>
        public ChatImage MessageUserSendImgChat(ImageContent imgcontent, ToUser toUser = null, string suggestion = null)
        {
            ChatImage chatImage = new ChatImage(groupId, user);
            // The image content object is serialized as given; unlike chat text, it is not wrapped
            // in another object first.
            chatImage.messageJSON = JsonHelper.ToJson(imgcontent);
            chatImage.type = 20;
            // As with text, toUser switches on the private-chat flag, and leaving it out keeps
            // both defaults.
            if (toUser != null)
            {
                chatImage.toUser = toUser;
                chatImage.flagPrivateChat = 1;
            }
            chatImage.suggestion = suggestion;
            return chatImage;
        }


        /// <summary>
        /// 踢出用户 519
        /// </summary>
        /// <param name="userList"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        public UserKickCall MessageRollKickCall(List<string> userList = null, int time = -1)
        {
            // userList is copied only if supplied, and flagAll is always 0. The default time of -1
            // leaves kickOutDuration unset: time 30 sets kickOutDuration to 30, while time -1
            // keeps the default.
            UserKickCall userKickCall = new UserKickCall(groupId, user);

            if (userList != null)
            {
                userKickCall.userList = userList;
            }
            userKickCall.flagAll = 0;
            if (time != -1)
            {
                userKickCall.kickOutDuration = time;
            }

            return userKickCall;
        }

        /// <summary>
        /// 老师发送班级通知 520
        /// </summary>
        /// <param name="notice"></param>
        /// <returns></returns>
        public UpdateNotice MessageNotice(string notice)
        {
            UpdateNotice updateNotice = new UpdateNotice(groupId, user);
            // A null or empty notice leaves content at its default instead of setting an empty
            // string.
            if (!string.IsNullOrEmpty(notice))
            {
                updateNotice.content = notice;
            }
            return updateNotice;
        }


        /// <summary>
        /// 老师发起点名 336
        /// </summary>
        /// <param name="flagOn"></param>
        /// <param name="checkInId"></param>
        /// <returns></returns>
        public UserKickChatCall MessageRollCall(int flagOn, int checkInId)
        {
            // Uses the same entity type as MessageUserFree, but flagAll is fixed at 1, and flagOn
            // and checkInId come from the caller.
            UserKickChatCall userKickChat = new UserKickChatCall(groupId, user);
            userKickChat.flagAll = 1;
            userKickChat.flagOn = flagOn;
            userKickChat.checkInId = checkInId;
            return userKickChat;
        }

        /// <summary>
        /// 课件切换 533 ok
        /// </summary>
        /// <param name="courseId"></param>
        /// <returns></returns>
        public CoursewareChange MessageCoursewareChange(int courseId)
        {
            // courseId is the only field set beyond the group and the sender.
            CoursewareChange offer = new CoursewareChange(groupId, user);

            offer.courseId = courseId;

            return offer;
        }

        /// <summary>
        /// 求助 547 ok
        /// </summary>
        /// <returns></returns>
        public ForHelp MessageForHelp()
        {
            // ForHelp is returned with only the group and sender from its constructor.
            ForHelp offer = new ForHelp(groupId, user);
            return offer;
        }

        /// <summary>
        /// 成员禁言/解除禁言 580/604
        /// </summary>
        /// <param name="flagall"></param>
        /// <param name="userList"></param>
        /// <returns></returns>
        public UserKickChatCall MessageUserFree(int flagall, List<string> userList = null)
        {
            // Here flagAll comes from the caller, and userList is replaced only when a list is
            // given.
            UserKickChatCall userKickChat = new UserKickChatCall(groupId, user);

            if (userList != null)
            {
                userKickChat.userList = userList;
            }

            userKickChat.flagAll = flagall;

            return userKickChat;
        }

        /// <summary>
        /// 单个成员上线禁言 949
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="flagall"></param>
        /// <returns></returns>
        public UserKickChatCall UserLogoutChatBlocked(string userCode, int flagall)
        {
            UserKickChatCall userKickChat = new UserKickChatCall(groupId, user);

            // The code is appended to the list already on the entity, and only when it is
            // non-empty; a null or empty code leaves the list as constructed.
            if (!string.IsNullOrEmpty(userCode))
            {
                userKickChat.userList.Add(userCode);
            }

            userKickChat.flagAll = flagall;

            return userKickChat;
        }

        /// <summary>
        /// 开启/关闭摄像头或麦克风 10002（已经是废消息了不能使用！）
        /// </summary>
        /// <returns></returns>
        public OpenOrClose OpenOrCloseClassMicCamera(int flagOn, string roomId)
        {
            // OpenOrCloseClassMicCamera, OpenOrCloseClassLinkMic and OpenOrCloseClassLock all set
            // roomId and flagOn on an OpenOrClose entity, so for identical arguments they return
            // entities with identical contents.
            OpenOrClose openOrClose = new OpenOrClose(groupId, user);

            openOrClose.roomId = roomId;
            openOrClose.flagOn = flagOn;

            return openOrClose;
        }

        /// <summary>
        /// 切换视频类型
        /// </summary>
        /// <param name="currType"></param>
        /// <param name="roomId"></param>
        /// <returns></returns>
        public ScreenSwitch ScreenSwitch(string currType, string roomId)
        {
            // currType and roomId are copied unchanged onto a ScreenSwitch entity.
            ScreenSwitch openOrClose = new ScreenSwitch(groupId, user);
            openOrClose.roomId = roomId;
            openOrClose.currType = currType;

            return openOrClose;
        }

        /// <summary>
        /// 开启/关闭连麦 10018（已经是废消息了不能使用！）
        /// </summary>
        /// <returns></returns>
        public OpenOrClose OpenOrCloseClassLinkMic(int flagOn, string roomId)
        {
            OpenOrClose openOrClose = new OpenOrClose(groupId, user);

            openOrClose.roomId = roomId;
            openOrClose.flagOn = flagOn;

            return openOrClose;
        }

        /// <summary>
        /// 开启/关闭课堂锁定
        /// </summary>
        /// <returns></returns>
        public OpenOrClose OpenOrCloseClassLock(int flagOn, string roomId)
        {
            OpenOrClose openOrClose = new OpenOrClose(groupId, user);
            openOrClose.roomId = roomId;
            openOrClose.flagOn = flagOn;
            return openOrClose;
        }



        /// <summary>
        ///  左侧麦克风和摄像头按钮开启和关闭 10017 ok
        /// </summary>
        /// <param name="mic"></param>
        /// <param name="cam"></param>
        /// <returns></returns>
        public MicAndCam MicAndCamClass(int mic, int cam)
        {
            // MicAndCamClass and MessageClassDEVICE build the same MicAndCam entity, but their
            // argument order differs: mic then cam here, cam then mic there.
            MicAndCam micAndCam = new MicAndCam(groupId, user);

            micAndCam.mic = mic;
            micAndCam.cam = cam;

            return micAndCam;
        }

        /// <summary>
        /// 用户/老师连线请求/反馈 10023 ok 老师和学生id一样
        /// </summary>
        /// <param name="flagOn"></param>
        /// <returns></returns>
        public MicLine MessageClassHandUp(int flagOn)
        {
            // Only flagOn is set; MessageClassMicLine builds the same MicLine in the same way.
            MicLine userKickChat = new MicLine(groupId, user);
            userKickChat.flagOn = flagOn;
            return userKickChat;
        }

        /// <summary>
        /// 学生未操作上麦下麦时候，只观看时调用（学生上麦时不能调用！）10005 ok 无学生下麦但视频详情列表还是他的信息
        /// </summary>
        /// <param name="flagOn"></param>
        /// <param name="screenshotBatch"></param>
        /// <param name="userList"></param>
        /// <returns></returns>
        public ScreenshotBatch MessageClassWatch(int flagOn, string screenshotBatch, List<string> userList = null)
        {
            // userList is replaced only when given, while flagOn and screenshotBatch are always
            // set, screenshotBatch even when null.
            ScreenshotBatch screenshot = new ScreenshotBatch(groupId, user);

            if (userList != null)
            {
                screenshot.userList = userList;
            }
            screenshot.flagOn = flagOn;
            screenshot.screenshotBatch = screenshotBatch;
            return screenshot;
        }

        /// <summary>
        /// 点击举手按钮 10006 ok老师端收不到举手人id
        /// </summary>
        /// <param name="flagOn"></param>
        /// <param name="userList"></param>
        /// <returns></returns>
        public HandUpCall MessageClassHandUpCall(int flagOn, List<string> userList = null)
        {
            // Same optional-list pattern as MessageClassWatch, with flagOn always set.
            HandUpCall HandUpCall = new HandUpCall(groupId, user);

            if (userList != null)
            {
                HandUpCall.userList = userList;
            }
            HandUpCall.flagOn = flagOn;
            return HandUpCall;
        }

        /// <summary>
        /// 老师发送连麦邀请 10004 ok
        /// </summary>
        /// <param name="userList"></param>
        /// <returns></returns>
        public MicInvite MessageClassMicInvite(List<string> userList)
        {
            // userList is not optional here, but a null list still leaves the entity's default.
            MicInvite micInvite = new MicInvite(groupId, user);
            if (userList != null)
            {
                micInvite.userList = userList;
            }
            return micInvite;
        }

        /// <summary>
        /// 学生状态改变后发送 10007 ok
        /// </summary>
        /// <param name="flagOn"></param>
        /// <param name="userList"></param>
        /// <returns></returns>
        public MicInvite MessageClassInviteCamera(int flagOn, List<string> userList = null)
        {
            // Reuses MicInvite with the optional-list pattern and also sets flagOn.
            MicInvite micInvite = new MicInvite(groupId, user);
            if (userList != null)
            {
                micInvite.userList = userList;
            }
            micInvite.flagOn = flagOn;
            return micInvite;
        }

        /// <summary>
        /// 老师强制所有学生下麦
        /// </summary>
        /// <returns></returns>
        public MicInvite MessageClassOffMic(List<string> userList = null)
        {
            // Nothing here selects students: the outgoing list is the caller's userList, or the
            // entity's default when none is given.
            MicInvite micInvite = new MicInvite(groupId, user);

            if (userList != null)
            {
                micInvite.userList = userList;
            }

            return micInvite;
        }

        /// <summary>
        /// 课堂左侧栏目以上设备控制 10009 ok 课程左侧栏目以上设备控制
        /// </summary>
        /// <returns></returns>
        public MicAndCam MessageClassDEVICE(int cam, int mic)
        {
            MicAndCam device = new MicAndCam(groupId, user);

            device.cam = cam;
            device.mic = mic;

            return device;
        }

        /// <summary>
        /// 课堂所有学生麦状态（已经是废消息了不能使用！）
        /// </summary>
        /// <returns></returns>
        public MicLine MessageClassMicLine(int flagOn)
        {
            // Built exactly like MessageClassHandUp.
            MicLine micLine = new MicLine(groupId, user);

            micLine.flagOn = flagOn;

            return micLine;
        }

        /// <summary>
        /// 用户/老师上麦下麦得请求/反馈 10019 ok
        /// </summary>
        /// <returns></returns>
        public MicLineWay MessageClassInviteCall(int flagOn, string content, string toUserCode)
        {
            // toUserCode is set even when null, while content is set only when non-empty.
            MicLineWay micLine = new MicLineWay(groupId, user);
            micLine.toUserCode = toUserCode;
            if (!string.IsNullOrEmpty(content))
            {
                micLine.content = content;
            }

            micLine.flagOn = flagOn;

            return micLine;
        }

        /// <summary>
        /// 用户反馈申请摄像头请求 10020 ok
        /// </summary>
        /// <param name="flagAgree"></param>
        /// <param name="toUserCode"></param>
        /// <returns></returns>
        public InviteCamResp CameraResponse(int flagAgree, string toUserCode)
        {
            // flagAgree and toUserCode are copied straight onto an InviteCamResp.
            InviteCamResp userKickChat = new InviteCamResp(groupId, user);

            userKickChat.flagAgree = flagAgree;
            userKickChat.toUserCode = toUserCode;

            return userKickChat;
        }




        /// <summary>
        /// 课堂问答 发送回答信息 15
        /// </summary>
        /// <returns></returns>
        public QuestionMachineAnswer GetQuestionAnswer(PostQuestionEntity answerVo)
        {
            // The answer object is attached as given under answerVo.
            QuestionMachineAnswer questionAnswerMessageVo = new QuestionMachineAnswer(groupId, user);
            questionAnswerMessageVo.answerVo = answerVo;
            return questionAnswerMessageVo;
        }

        /// <summary>
        /// 获取问答器开始信息对象
        /// </summary>
        /// <returns></returns>
        public QuestionMachineStart GetQuestionMachineStartMsgEntity(string questionsetCode, string gid, int pushCount)
        {
            // gid is a field separate from the factory's groupId, which still goes to the
            // constructor.
            QuestionMachineStart questionMachineStart = new QuestionMachineStart(groupId, user);
            questionMachineStart.questionsetCode = questionsetCode;
            questionMachineStart.gid = gid;
            questionMachineStart.pushCount = pushCount;
            return questionMachineStart;
        }

        /// <summary>
        /// 获取更新摄像头快照消息的对象
        /// </summary>
        /// <returns></returns>
        public CameraImg GetCameraImageMsgEntity(string imgUrl)
        {
            // imgUrl is stored as cameraImgUrl without validation.
            CameraImg cameraImg = new CameraImg(groupId, user);
            cameraImg.cameraImgUrl = imgUrl;
            return cameraImg;
        }

        /// <summary>
        /// 更新课堂图片发送权限 消息对象
        /// </summary>
        /// <param name="imageSendPermissions"></param>
        /// <returns></returns>
        public SettingsImageChange GetSettingsChangeMsgEntity(int imageSendPermissions)
        {
            // The permission value is copied without any range check.
            SettingsImageChange settingsImageChange = new SettingsImageChange(groupId, user);
            settingsImageChange.imageSendPermissions = imageSendPermissions;
            return settingsImageChange;
        }

        /// <summary>
        /// 打开课件的消息对象
        /// </summary>
        /// <param name="meetingMode"></param>
        /// <returns></returns>
        public OpenCourseware OpenCoursewareEntity(int meetingMode)
        {
            // meetingMode is the only field set.
            OpenCourseware open = new OpenCourseware(groupId, user);
            open.meetingMode = meetingMode;
            return open;
        }

        /// <summary>
        /// 更新视频截图的消息体
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="snapshotUrl"></param>
        /// <returns></returns>
        public UpdateCameraSnapshot GetUpdateCameraSnapshotEntity(string userCode,string snapshotUrl)
        {
            // userCode names the member whose snapshot changes and can differ from the factory's
            // sender.
            UpdateCameraSnapshot snap = new UpdateCameraSnapshot(groupId, user);
            snap.snapshotUrl = snapshotUrl;
            snap.userCode = userCode;
            return snap;
        }
        /// <summary>
        /// Uses an object initializer; testCode is null when omitted.
        /// </summary>
        public AnswerCard AnswerCard(int testId,string testCode=null)
        {
            return new AnswerCard(groupId, user) {
                testId=testId,
                testCode=testCode
            };
        }

    }
}
