/*
 * Typed form of a message's headers, used by MsgEntity where Message keeps a string dictionary;
 * sequential is an int, unlike Message's long time fields.
 */
namespace SelveVia.Entity
{
    public class HeadersEntity
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        public string uid { get; set; }
        /// <summary>
        /// 群ID
        /// </summary>
        public string bizGroupId { get; set; }
        /// <summary>
        /// 消息类型
        /// </summary>
        public string type { get; set; }
        /// <summary>
        /// 时间戳
        /// </summary>
        public int sequential { get; set; }
    }
}
