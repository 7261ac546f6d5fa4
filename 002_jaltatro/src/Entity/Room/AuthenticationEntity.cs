namespace jaltatro.Entity.Room
{
    /// <summary>
    /// 鉴权实体
    /// </summary>
    public class AuthenticationEntity : BaseEntity
    {
        public Authentication data { get; set; }
    }

    /// <summary>
    /// 鉴权实体
    /// </summary>
    public class Authentication
    {
        public string url { get; set; }

        /// <summary>
        /// 聊天tag
        /// </summary>
        public string groupId { get; set; }

        /// <summary>
        /// 身份表示 1：老师端 2：学生端
        /// </summary>
        public int userType { get; set; }

        /// <summary>
        /// 消息的维护时间，如果这个与当前时间超过15S，就会提示消息断开
        /// </summary>
        public long messageSequence { get; set; }

        /// <summary>
        /// 直播间鉴权状态 0：正常 非0 表示异常
        /// </summary>
        public int liveAuthStatus { get; set; }

    }
}
