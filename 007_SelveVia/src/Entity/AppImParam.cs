/*
 * Room and user settings for one classroom session. WsMessageServices signs every request with
 * appKey, puts roomId, partnerId and userCode into payloads, and registers joinCode as a common
 * parameter. The init parameter classes each carry a whole instance.
 */
namespace SelveVia.Entity
{
    /// <summary>
    /// userRole and deviceType are plain ints whose meanings exist only in the doc comments, so
    /// nothing rejects values outside those lists. messageSequence is a long so it can hold large
    /// message ids.
    /// </summary>
    public class AppImParam
    {
        /// <summary>
        /// provider-inner网关地址
        /// </summary>
        public string serverUrl { get; set; }
        /// <summary>
        /// 服务商ID
        /// </summary>
        public string partnerId { get; set; }
        /// <summary>
        /// 用户名
        /// </summary>
        public string userName { get; set; }
        /// <summary>
        /// 用户ID
        /// </summary>
        public string userCode { get; set; }
        /// <summary>
        /// 头像
        /// </summary>
        public string avatar { get; set; }
        /// <summary>
        /// appkey
        /// </summary>
        public string appKey { get; set; }
        /// <summary>
        /// 房间ID
        /// </summary>
        public string roomId { get; set; }
        /// <summary>
        /// 会话ID
        /// </summary>
        public string authSessionId { get; set; }
        /// <summary>
        /// 用户群ID
        /// </summary>
        public string groupId { get; set; }
        /// <summary>
        /// 角色 0 老师 1 学生
        /// </summary>
        public int userRole { get; set; }
        /// <summary>
        /// 用户类型 1 手机 2 PC 3 PAD 4 服务端 5 网页
        /// </summary>
        public int deviceType { get; set; }
        /// <summary>
        /// 已处理的最大消息ID
        /// </summary>
        public long messageSequence { get; set; }
        /// <summary>
        /// 进入直播间码
        /// </summary>
        public string joinCode { get; set; }
    }
}
