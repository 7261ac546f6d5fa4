/*
 * Declares the payload classes for room messages: courseware and screen switching, user login,
 * device and microphone state, room settings, camera snapshots, resends, and quiz start and
 * answers. Every class passes the group id and sending user to BodyBaseEntity and adds only its
 * own fields. Switch fields mostly use 1 for on and 2 for off, while the settings flags use 1 and
 * 0; the comment beside each field says which.
 */
namespace jaltatro.Entity.ImMessage
{
    /// <summary>
    /// 课件切换消息
    /// </summary>
    public class CoursewareChange : BodyBaseEntity
    {
        /// <summary>
        /// Every constructor in this file takes the same group id and user and hands both to
        /// BodyBaseEntity unchanged.
        /// </summary>
        public CoursewareChange(string groupId, User user) : base(groupId, user) { }
        public int courseId { get; set; }
    }
    /// <summary>
    /// 功能暂时废弃-请求帮助
    /// </summary>
    public class ForHelp : BodyBaseEntity
    {
        /// <summary>
        /// This class adds no fields; the base payload alone makes up the message.
        /// </summary>
        public ForHelp(string groupId, User user) : base(groupId, user) { }
    }
    /// <summary>
    /// 功能暂时废弃-回复请求信息
    /// </summary>
    public class Respose : BodyBaseEntity
    {
        public Respose(string groupId, User user) : base(groupId, user) { }
        private long msgId { get; set; }
    }
    /// <summary>
    /// 用户登录消息
    /// </summary>
    public class UserLoginState : BodyBaseEntity
    {
        /// <summary>
        /// An unset int field here stays 0, which matches no documented role, device type or online
        /// state.
        /// </summary>
        public UserLoginState(string groupId, User user) : base(groupId, user) { }
        /// <summary> 房间用户数 </summary>
        public int userCount { get; set; }
        /// <summary> 用户ID </summary>
        public string userCode { get; set; }
        /// <summary> 用户昵称 </summary>
        public string userName { get; set; }
        /// <summary> 用户头像 </summary>
        public string avatar { get; set; }
        /// <summary> 用户角色,0=普通用户,1=讲师,2=助教 </summary>
        public int userRole { get; set; }
        /// <summary> 用户设备类型 10=platform 11=Android 12=iOS </summary>
        public int deviceType { get; set; }
        /// <summary> 上传下线状态,1=上线，2=暂时下线 </summary>
        public int flagOnline { get; set; }
    }
    /// <summary>
    /// 用户的设备变化
    /// </summary>
    public class Device : BodyBaseEntity
    {
        /// <summary>
        /// An unset mic or cam field stays 0, which is neither of the two documented states.
        /// </summary>
        public Device(string groupId, User user) : base(groupId, user) { }
        /// <summary> 用户麦克风状态,1 打开，2禁用 </summary>
        public int mic { get; set; }
        /// <summary> 用户摄像头状态，1打开，2禁用 </summary>
        public int cam { get; set; }
    }
    /// <summary>
    /// 更换屏幕的固定元素的时候，将暂停原音视频问题，重新更换,直接切换也行
    /// </summary>
    public class ScreenSwitch : BodyBaseEntity
    {
        public ScreenSwitch(string groupId, User user) : base(groupId, user) { }
        /// <summary>
        /// Both roomId and currType are strings, so the element type is told apart by comparing
        /// text against the values listed beside currType.
        /// </summary>
        public string roomId { get; set; }
        public string currType { get; set; } //固定元素的类型：console 会议、ppt PPT(或css屏幕共享)、blank 白板
    }
    /// <summary>
    /// 这里包括课件的开关操作
    /// </summary>
    public class OpenOrClose : BodyBaseEntity
    {
        public OpenOrClose(string groupId, User user) : base(groupId, user) { }
        /// <summary>
        /// The same 1/2 flagOn convention applies to every switch this message covers.
        /// </summary>
        public string roomId { get; set; }
        public int flagOn { get; set; } //开关标识，1开，2关”课件开关，麦克风开关，摄像头开关等
    }
    /// <summary>
    /// 更新消息
    /// </summary>
    public class UpdateNotice : BodyBaseEntity
    {
        public UpdateNotice(string groupId, User user) : base(groupId, user) { }
        public string content { get; set; } //更新内容
    }
    /// <summary>
    /// 麦位开关
    /// </summary>
    public class MicLine : BodyBaseEntity
    {
        public MicLine(string groupId, User user) : base(groupId, user) { }
        public int flagOn { get; set; }//开关标识，1开，2关
    }
    /// <summary>
    /// 全体静音开关
    /// </summary>
    public class MicLineWay : BodyBaseEntity
    {
        /// <summary>
        /// Besides flagOn, this carries display text and an optional target user code.
        /// </summary>
        public MicLineWay(string groupId, User user) : base(groupId, user) { }
        public string content { get; set; } //文字内容
        public int flagOn { get; set; }//开关，1开，2关闭
        public string toUserCode { get; set; }//预留字段，开关给个人麦克风模式的
    }
    /// <summary>
    /// /-邀请监控-回复信息
    /// </summary>
    public class InviteCamResp : BodyBaseEntity
    {
        public InviteCamResp(string groupId, User user) : base(groupId, user) { }
        /// <summary>
        /// flagAgree reuses the 1/2 convention; toUserCode names the user the reply is addressed
        /// to.
        /// </summary>
        public int flagAgree { get; set; }//开关，1开，2关闭
        public string toUserCode { get; set; }
    }
    /// <summary>
    /// 重发消息的
    /// </summary>
    public class ReSendMsgEntity : BodyBaseEntity
    {
        public ReSendMsgEntity(string groupId, User user) : base(groupId, user) { }
        /// <summary> 发送消息的正文内容</summary>
        public string msg { get; set; } //文字内容
        /// <summary>
        /// This holds a whole Room.OnlineUserEntity rather than only a user code.
        /// </summary>
        public Room.OnlineUserEntity chatToUser { get; set; } //指定的用户
        /// <summary> 消息类型，默认text |EMOJI|img|BQM </summary>
        public string type { get; set; }
        /// <summary> 图片消息 </summary>
        public ImageContent imgcontent { get; set; }
    }
    /// <summary>
    /// 教师端-提交随堂测验的参加
    /// </summary>
    public class QuestionMachineAnswer : BodyBaseEntity
    {
        /// <summary>
        /// The answers travel as one Question.PostQuestionEntity.
        /// </summary>
        public QuestionMachineAnswer(string groupId, User user) : base(groupId, user) { }
        /// <summary>
        /// 答题内容
        /// </summary>
        public Question.PostQuestionEntity answerVo { get; set; }
    }

    /// <summary>
    /// 点击开始答题之后
    /// </summary>
    public class QuestionMachineStart : BodyBaseEntity
    {
        public QuestionMachineStart(string groupId, User user) : base(groupId, user) { }
        /// <summary>
        /// The quiz is identified by two strings, questionsetCode and gid; pushCount is the number
        /// of times it has been pushed.
        /// </summary>
        public string questionsetCode { get; set; }
        public string gid { get; set; }//随堂测验的ID
        public int pushCount { get; set; }//下发的次数
    }
    /// <summary>
    /// 摄像头截屏保存
    /// </summary>
    public class CameraImg : BodyBaseEntity
    {
        public CameraImg(string groupId, User user) : base(groupId, user) { }
        public string cameraImgUrl { get; set; } //摄像头截屏Url
    }
    /// <summary>
    /// 更新房间设置
    /// </summary>
    public class SettingsChange : BodyBaseEntity
    {
        public SettingsChange(string groupId, User user) : base(groupId, user) { }
        /// <summary>
        /// Per their comments, the int flags here use 1 and 0, unlike the 1/2 switches in other
        /// message types.
        /// </summary>
        public int flagAllowHelp { get; set; }
        public string helpUrl { get; set; } //帮助的连接
        public int imageSendPermissions { get; set; } //是否开启图片聊天1开0关
        public int flagOpenMicConnect { get; set; }//麦位开关0，1开
        public int chatFrequency;
    }
    /// <summary>
    /// 设置信息,图片的设置
    /// </summary>
    public class SettingsImageChange : BodyBaseEntity
    {
        public SettingsImageChange(string groupId, User user) : base(groupId, user) { }
        /// <summary>
        /// Carries only the image permission, without the other fields of SettingsChange.
        /// </summary>
        public int imageSendPermissions { get; set; } //是否开启图片聊天1开0关
    }
    /// <summary>
    /// 开始上课设置
    /// </summary>
    public class OpenCourseware : BodyBaseEntity
    {
        public OpenCourseware(string groupId, User user) : base(groupId, user) { }
        public int meetingMode { get; set; }
    }
    /// <summary>
    /// 更新摄像头的截屏图片
    /// </summary>
    public class UpdateCameraSnapshot : BodyBaseEntity
    {
        public UpdateCameraSnapshot(string groupId, User user) : base(groupId, user) { }
        /// <summary> 摄像头截图URL </summary>
        public string snapshotUrl { get; set; }
        /// <summary> 摄像头截图用户code </summary>
        public string userCode { get; set; }
    }
    public class AnswerCard : BodyBaseEntity
    {
        /// <summary>
        /// Refers to a test by both a numeric testId and a string testCode.
        /// </summary>
        public AnswerCard(string groupId, User user) : base(groupId, user) { }
        public int testId { get; set; }
        public string testCode { get; set; }

    }
}
