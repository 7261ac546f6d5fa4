/*
 * Bundles the room settings with IM SDK values: an int app id plus a user id and signature of the
 * kinds TimNativeMethods.Init and Login take, a group id, and a starting message sequence.
 */
using SelveVia.Const;

namespace SelveVia.Entity.Param
{
    public class EvnevexTimInitParams
    {
        public AppImParam AppParam { get; set; }
        /// <summary>
        /// 应用的唯一标识
        /// </summary>
        public int SdkAppId { get; set; }

        /// <summary>
        /// Im登录用户ID
        /// </summary>
        public string TimUserId { get; set; }

        /// <summary>
        /// Im登录用户签名
        /// </summary>
        public string TimUserSig { get; set; }

        /// <summary>
        /// 群ID
        /// </summary>
        public string GroupId { get; set; }

        /// <summary>
        /// 消息ID（目前此字段有些时候需要传，请和后端确定需要处理消息的最大的有序ID）
        /// </summary>
        public long MessageSequence { get; set; }
    }
}
