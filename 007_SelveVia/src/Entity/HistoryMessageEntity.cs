/*
 * History record whose msgBody is typed object, so its runtime shape depends on how the record was
 * deserialised.
 */
namespace SelveVia.Entity
{
    public class HistoryMessageEntity
    {
        /// <summary>
        /// 消息类型
        /// </summary>
        public string messageTag { get; set; }
        /// <summary>
        /// 消息内容
        /// </summary>
        public object msgBody { get; set; }
        /// <summary>
        /// 群ID
        /// </summary>
        public string gid { get; set; }
    }
}
