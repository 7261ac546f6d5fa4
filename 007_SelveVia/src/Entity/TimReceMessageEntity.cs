using SelveVia.Const;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace SelveVia.Entity
{
    /// <summary>
    /// 消息类型
    /// </summary>
    public class TimReceMessageEntity
    {
        /// <summary>
        /// 消息的客户端时间（毫秒级 Unix 时间戳)
        /// </summary>
        public long? message_client_time { get; set; }

        /// <summary>
        /// 会话 ID，（如果是 C2C 单聊消息，则 conv_id 为发送方的 identifier ；如果是群聊消息，则 conv_id 为群 ID）
        /// </summary>
        public string message_conv_id { get; set; }

        /// <summary>
        /// 会话的类型
        /// </summary>
        public TIMConvType message_conv_type { get; set; }

        /// <summary>
        /// 消息扩展字段
        /// </summary>
        public int? message_custom_int { get; set; }

        /// <summary>
        /// 消息扩展字段
        /// </summary>
        public string message_custom_str { get; set; }

        /// <summary>
        /// 消息元素数组，一个消息由多个 elem 组成
        /// </summary>
        public List<MessageElem> message_elem_array { get; set; }

        /// <summary>
        /// 当前用户是（true）否（false）是消息发送者
        /// </summary>
        public bool? message_is_from_self { get; set; }

        /// <summary>
        /// 是否是 “在线消息”。（“在线消息”是指后台通过 REST API 下发的消息，特点是：不保证一定送达，而且对方如果不在线的话，也不会有推送）
        /// </summary>
        public bool? message_is_online_msg { get; set; }

        /// <summary>
        /// 消息是否已经被 C2C 对端用户读取（该字段仅当消息为 C2C 消息并且 from_self 为 true 时才有效）
        /// </summary>
        public bool? message_is_peer_read { get; set; }

        /// <summary>
        /// 消息是否已读，（该字段仅在拉取漫游消息或历史消息时有效
        /// </summary>
        public bool? message_is_read { get; set; }

        /// <summary>
        /// 上报平台
        /// </summary>
        public int? message_platform { get; set; }

        /// <summary>
        /// 消息优先级
        /// </summary>
        public int? message_priority { get; set; }

        /// <summary>
        /// 消息随机数
        /// </summary>
        public long? message_rand { get; set; }

        /// <summary>
        /// 消息发送者的 identifier 帐号
        /// </summary>
        public string message_sender { get; set; }

        /// <summary>
        /// 如果是群消息，表示发送者在群内的资料，包括群名片，入群时间等
        /// </summary>
        public MessageSenderGroupMemberInfo message_sender_group_member_info { get; set; }

        /// <summary>
        /// 消息发送者的资料
        /// </summary>
        public MessageSenderProfile message_sender_profile { get; set; }

        /// <summary>
        /// 消息的序列号（单聊消息为消息接收方生成，群消息为发送方所在群的单调递增序列号）
        /// </summary>
        public long? message_seq { get; set; }

        /// <summary>
        /// 消息的服务端时间（毫秒级 Unix 时间戳，从 1970 年算起
        /// </summary>
        public long? message_server_time { get; set; }

        /// <summary>
        /// 消息状态
        /// </summary>
        public int message_status { get; set; }

        /// <summary>
        /// 消息的唯一标识
        /// </summary>
        public long? message_unique_id { get; set; }
    }

    /// <summary>
    /// 如果是群消息，表示发送者在群内的资料，包括群名片，入群时间等
    /// </summary>
    public class MessageSenderGroupMemberInfo
    {
        /// <summary>
        /// 成员 ID
        /// </summary>
        public string group_member_info_identifier { get; set; }

        /// <summary>
        /// 入群时间（Unix 时间戳）
        /// </summary>
        public long? group_member_info_join_time { get; set; }

        /// <summary>
        /// 成员权限标识
        /// </summary>
        public int? group_member_info_member_role { get; set; }

        /// <summary>
        /// 用户可接收消息的标识字段
        /// </summary>
        public int? group_member_info_msg_flag { get; set; }

        /// <summary>
        /// 群消息已读的序列号（由系统生成，群内所有 群消息的序列号是连续的增长序列）
        /// </summary>
        public long? group_member_info_msg_seq { get; set; }

        /// <summary>
        /// 群名片
        /// </summary>
        public string group_member_info_name_card { get; set; }

        /// <summary>
        /// 禁言截止时间（Unix 时间戳）
        /// </summary>
        public long? group_member_info_shutup_time { get; set; }

    }

    /// <summary>
    ///  消息发送者的资料
    /// </summary>
    public class MessageSenderProfile
    {
        /// <summary>
        /// 加好友验证方式
        /// </summary>
        public int? user_profile_add_permission { get; set; }

        /// <summary>
        /// 生日
        /// </summary>
        public long? user_profile_birthday { get; set; }

        /// <summary>
        /// 用户头像的 url 地址
        /// </summary>
        public string user_profile_face_url { get; set; }

        /// <summary>
        /// 性别
        /// </summary>
        public int? user_profile_gender { get; set; }

        /// <summary>
        /// 用户的 identifier
        /// </summary>
        public string user_profile_identifier { get; set; }

        /// <summary>
        /// 语言
        /// </summary>
        public int? user_profile_language { get; set; }

        /// <summary>
        /// 等级
        /// </summary>
        public int? user_profile_level { get; set; }

        /// <summary>
        /// 地址
        /// </summary>
        public string user_profile_location { get; set; }

        /// <summary>
        /// 昵称
        /// </summary>
        public string user_profile_nick_name { get; set; }

        /// <summary>
        /// 角色
        /// </summary>
        public int? user_profile_role { get; set; }

        /// <summary>
        /// 签名
        /// </summary>
        public string user_profile_self_signature { get; set; }

    }

    /// <summary>
    /// 消息元素数组，一个消息由多个 elem 组成
    /// </summary>
    public class MessageElem
    {
        /// <summary>
        /// 文本消息内容
        /// </summary>
        public string text_elem_content { get; set; }

        /// <summary>
        /// 自定义字段
        /// </summary>
        public string custom_elem_data { get; set; }

        /// <summary>
        /// 自定义字段
        /// </summary>
        public string custom_elem_desc { get; set; }

        /// <summary>
        /// 自定义字段
        /// </summary>
        public string custom_elem_ext { get; set; }

        /// <summary>
        /// 自定义字段
        /// </summary>
        public TIMElemType elem_type { get; set; } = TIMElemType.kTIMElem_Invalid;

        /// <summary>
        /// 自定义字段
        /// </summary>
        public string custom_elem_sound { get; set; }

    }

    /// <summary>
    /// 推送消息体结构
    /// </summary>
    public class CustomElemDataEntity
    {
        /// <summary>
        /// 消息标签
        /// </summary>
        public string messageTag { get; set; }

        /// <summary>
        /// 消息内容
        /// </summary>
        public string messageContent { get; set; }
        /// <summary>
        /// 消息ID
        /// </summary>
        public string messageSequence { get; set; }
    }
}
