namespace jaltatro.Entity.Room
{
    /// <summary>
    /// 定义
    /// </summary>
    public class JsMsgEntity
    {
        /// <summary>
        /// 消息标签  ppt-show  video-show, activity-current讨论 笔迹等等。
        /// </summary>
        public string messageTag { get; set; }
    }
}
