/*
 * Response and payload types deserialized from room service calls. Each *Model or list class
 * extends BaseEntity and carries its payload in a data property: courseware lists and new ids,
 * sign-in status, mic push and pull streams, the mic list, chat history and the blacklist.
 * LiveEntity is separate: it holds the locally saved choice of camera, microphone and speaker.
 */
using jaltatro.Entity;
using jaltatro.Entity.ImMessage;
using System.Collections.Generic;

namespace LorvoTix.Entity.Room
{
    /// <summary>
    /// 课件列表
    /// </summary>
    public class CourseResListEntity : BaseEntity
    {
        public List<CourseRes> data { get; set; }
    }

    /// <summary>
    /// 新建课件，data为课件id
    /// </summary>
    public class CourseResEntity : BaseEntity
    {
        /// <summary>
        /// The new id arrives as a string rather than a number.
        /// </summary>
        public string data { get; set; }
    }

    /// <summary>
    /// 新建课件画板，data为画板id
    /// </summary>
    public class ResCanvasEntity : BaseEntity
    {
        public string data { get; set; }
    }

    /// <summary>
    /// 签到信息，data为是否有签到数据
    /// </summary>
    public class CheckCallEntity : BaseEntity
    {
        public bool data { get; set; }
    }

    /// <summary>
    /// 连麦推流
    /// </summary>
    public class MicPushStreamModel : BaseEntity
    {
        public MicPushStream data { get; set; }
    }

    public class MicPushStream
    {
        public int id { get; set; }
        public string pushFlowAddress { get; set; }
        /// <summary>
        /// Nullable, so a response without this field leaves it null instead of 0.
        /// </summary>
        public int? flagMicOff { get; set; }
    }

    /// <summary>
    /// 连麦拉流
    /// </summary>
    public class MicPullStreamModel : BaseEntity
    {
        public MicPullStream data { get; set; }
    }

    public class MicPullStream
    {
        public MicStream mic { get; set; }
    }

    /// <summary>
    /// Shared by MicPullStream and MicConnectItem; both carry only the RTMP address here.
    /// </summary>
    public class MicStream
    {
        public string rtmpUrl { get; set; }
    }

    /// <summary>
    /// 连麦列表
    /// </summary>
    public class MicConnectListModel : BaseEntity
    {
        public List<MicConnectItem> data { get; set; }
    }

    public class MicConnectItem
    {
        public string userCode { get; set; }
        public string userName { get; set; }
        public MicStream mic { get; set; }
    }

    /// <summary>
    /// 聊天历史
    /// </summary>
    public class RoomChatHis : BaseEntity
    {
        public List<Chathis> data { get; set; }
    }

    public class Chathis
    {
        public User user { get; set; }
        public ToUser toUser { get; set; }
        /// <summary>
        /// Held as raw JSON text; it is not parsed by this class.
        /// </summary>
        public string messageJSON { get; set; }
        public int flagPrivateChat { get; set; }
        public int type { get; set; }
        public string suggestion { get; set; }
    }

    /// <summary>
    /// 黑名单
    /// </summary>
    public class BlackRoomOnlineUser : BaseEntity
    {
        public List<BlackUserOnline> data { get; set; }
    }

    public class BlackUserOnline
    {
        public string userCode { get; set; }
        public string userName { get; set; }
        public string avatar { get; set; }
        public string role { get; set; }
        public string endType { get; set; }
    }

    /// <summary>
    /// 本地保存的设备选择
    /// </summary>
    public class LiveEntity
    {
        /// <summary>
        /// The camera is remembered by name, while the microphone and speaker are remembered by id.
        /// </summary>
        public string CameraName { get; set; }
        public string MicId { get; set; }
        public string SpkId { get; set; }
    }
}
