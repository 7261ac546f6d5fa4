/*
 * Response whose data is a plain string rather than a nested object.
 */
namespace jaltatro.Entity.Room
{
    /// <summary>
    /// 获取消息维护时间
    /// </summary>
    public class GetMessageSequenceEntity: BaseEntity
    {
        public string data { get; set; }
    }
}
