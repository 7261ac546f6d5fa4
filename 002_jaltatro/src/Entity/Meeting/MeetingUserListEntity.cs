/*
 * Response shape for a meeting's user list: the data member hides BaseEntity's payload and narrows
 * it to MeetingUserData, which holds one row per user.
 */
using System.Collections.Generic;

namespace jaltatro.Entity.Meeting {
    public class MeetingUserListEntity : BaseEntity {
        /// <summary>
        /// The new modifier hides any inherited data, so code holding the object as BaseEntity does
        /// not see this member.
        /// </summary>
        new public MeetingUserData data { get; set; }
    }
    public class MeetingUserData {
        /// <summary>
        /// Not initialized, so it stays null when the response carries no list.
        /// </summary>
        public List<MeetingUserEntity> userList { get; set; }
    }
    public class MeetingUserEntity {
        public int index { get; set; }
        /// <summary>
        /// 终端类型
        /// </summary>
        public int deviceType { get; set; }
        public string msgTime { get; set; }
        public string avatar { get; set; }
        public string userName { get; set; }
        public int userRole { get; set; }
        public string userCode { get; set; }
        public string status { get; set; }
        public int flagAllowChat { get; set; }
        public string screenshotUrl { get; set; }
        public int userCount { get; set; }
        public int isLocal { get; set; }
    }

}
