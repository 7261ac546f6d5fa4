/*
 * Message bodies for group messaging. Each body derives from BodyBaseEntity, which takes the group
 * id and the sending User in its constructor, and each subclass adds its own target list, flags or
 * content fields. Lists and the nested ToUser start as empty objects, so a new body can be filled
 * in without null checks. Under a serializer's default naming, the lower-case property names are
 * the wire keys, so renaming a property changes the message format.
 */
using System.Collections.Generic;

namespace jaltatro.Entity.ImMessage {
    /// <summary>
    /// Content, sequence and tag are all raw strings, and nothing here parses them.
    /// </summary>
    public class MessageContentEntity {
        public string messageContent { get; set; }
        public string messageSequence { get; set; }
        public string messageTag { get; set; }
    }
    public class BodyBaseEntity {
        /// <summary>
        /// No parameterless constructor is declared, so every derived body must chain to this one
        /// with a group id and user.
        /// </summary>
        public BodyBaseEntity(string groupId, User user) {
            this.groupId = groupId;
            this.user = user;
        }
        public string groupId { get; set; }
        public User user { get; set; }
    }

    /// <summary>
    /// Sender description; userRole and deviceType are plain ints with no range check.
    /// </summary>
    public class User {
        public string userCode { get; set; }
        public string userName { get; set; }
        public string avatar { get; set; }
        public int userRole { get; set; }
        public int deviceType { get; set; }
    }

    /// <summary>
    /// Has the same target list and flags as the other calls, plus checkInId, which defaults to
    /// zero.
    /// </summary>
    public class UserKickChatCall : BodyBaseEntity {
        public List<string> userList { get; set; } = new List<string>();
        public UserKickChatCall(string groupId, User user) : base(groupId, user) {
        }
        public int flagAll { get; set; }
        public int flagOn { get; set; }
        public int checkInId { get; set; }
    }
    //踢出房间
    public class UserKickCall : BodyBaseEntity {
        public List<string> userList { get; set; } = new List<string>();
        public int flagAll { get; set; }
        /// <summary>
        /// Stays -1 unless the caller sets a duration.
        /// </summary>
        public int kickOutDuration { get; set; } = -1;
        public UserKickCall(string groupId, User user) : base(groupId, user) {
        }
    }

    //举手
    public class HandUpCall : BodyBaseEntity {
        public List<string> userList { get; set; } = new List<string>();
        public HandUpCall(string groupId, User user) : base(groupId, user) {
        }
        public int flagOn { get; set; }
    }

    //截屏
    public class ScreenshotBatch : BodyBaseEntity {
        public List<string> userList { get; set; } = new List<string>();
        public ScreenshotBatch(string groupId, User user) : base(groupId, user) {
        }
        public int flagOn { get; set; }
        public string screenshotBatch { get; set; }
    }
    //回答
    public class AnsweInfo : BodyBaseEntity {
        public List<string> userList { get; set; } = new List<string>();
        public List<string> options { get; set; } = new List<string>();
        public AnsweInfo(string groupId, User user) : base(groupId, user) {
        }
        public int flagAll { get; set; }
        public string screenshotBatch { get; set; }
        public string remarks { get; set; }

        public int duration { get; set; }
        public string correctAnswer { get; set; }
    }
    //邀请上麦
    public class MicInvite : BodyBaseEntity {
        public List<string> userList { get; set; } = new List<string>();
        /// <summary>
        /// Defaults to 1 rather than 0, unlike the flagOn of the other calls.
        /// </summary>
        public int flagOn { get; set; } = 1;
        public MicInvite(string groupId, User user) : base(groupId, user) {
        }
    }
    //文本
    public class ChatText : BodyBaseEntity {
        public ChatText(string groupId, User user) : base(groupId, user) {
        }
        public string messageJSON { get; set; }
        public int flagPrivateChat { get; set; }
        public int type { get; set; }
        public string suggestion { get; set; }
        /// <summary>
        /// Starts as a ToUser whose fields are all null or zero, so it is never null on a newly
        /// built message.
        /// </summary>
        public ToUser toUser { get; set; } = new ToUser();
    }
    //图片
    public class ChatImage : BodyBaseEntity {
        public ChatImage(string groupId, User user) : base(groupId, user) {
        }
        public string messageJSON { get; set; }
        public int flagPrivateChat { get; set; }
        public int type { get; set; }
        public string suggestion { get; set; }
        public ToUser toUser { get; set; } = new ToUser();
    }

    public class TextContent {
        public string content { get; set; }
    }
    public class ImageContent {
        public string path { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }
    /// <summary>
    /// Has the same fields as User, except deviceType.
    /// </summary>
    public class ToUser {
        public string avatar { get; set; }
        public string userCode { get; set; }
        public string userName { get; set; }
        public int userRole { get; set; }
    }

    public class MicAndCam : BodyBaseEntity {
        public MicAndCam(string groupId, User user) : base(groupId, user) {
        }
        /// <summary>
        /// Defaults to 1, while mic and cam default to 0.
        /// </summary>
        public int flagClose { get; set; } = 1;
        public int mic { get; set; }
        public int cam { get; set; }
    }
}
