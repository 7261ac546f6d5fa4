/*
 * Two response shapes for a room's online users. RoomOnlineUser's data is the UserOnline list
 * itself; RoomOnlineUserV2 wraps the list together with a userCount.
 */
using System.Collections.Generic;

namespace jaltatro.Entity.Room
{
    /// <summary>
    /// 直播间在线
    /// </summary>
    public class RoomOnlineUser:BaseEntity
    {
        public List<UserOnline> data { get; set; }
    }

    /// <summary>
    /// Unlike User, status and userRole are strings here, while flagForbidSpeak is an int.
    /// </summary>
    public class UserOnline
    {
        public string id { get; set; }
        public string deviceType { get; set; }
        public string msgTime { get; set; }
        public string userName { get; set; }
        public string avatar { get; set; }
        public string userCode { get; set; }
        public string status { get; set; }
        public string userRole { get; set; }
        public int flagForbidSpeak { get; set; }
    }

    public class RoomOnlineUserV2 : BaseEntity
    {
        public RoomOnlineUserDataV2 data { get; set; }
    }

    /// <summary>
    /// userCount is stored, not computed from userList, so the two can differ.
    /// </summary>
    public class RoomOnlineUserDataV2
    {
        public List<UserOnline> userList { get; set; }
        public int userCount { get; set; }
    }
}
