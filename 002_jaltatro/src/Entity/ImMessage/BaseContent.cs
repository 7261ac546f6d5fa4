/*
 * Generic message payload that adds nothing to BodyBaseEntity beyond its group-and-user
 * constructor.
 */
namespace jaltatro.Entity.ImMessage
{
    /// <summary>
    /// 发送消息
    /// </summary>
    public class BaseContent : BodyBaseEntity
    {
        public BaseContent(string groupId, User user) : base(groupId, user) { }
    }
}
