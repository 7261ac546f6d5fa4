/*
 * Response shapes for message API calls; the 4Detail pair extends the basic data with a string
 * body, and two small types carry a suggestion and a check-in id.
 */
using System.Collections.Generic;

namespace jaltatro.Entity.MessageApiResp
{
    public class MessageApiRespEntity : BaseEntity
    {
        new public MessageApiRespData data { get; set; }
    }
    public class MessageApiRespData
    {
        public string messageType { get; set; }
        public List<string> sendTo { get; set; }
        /// <summary>
        /// Starts at -1 rather than 0, so a response without it reads as -1.
        /// </summary>
        public long sequential { get; set; } = -1;
    }
    public class MessageApiRespEntity4Detail : BaseEntity
    {
        new public MessageApiRespData4Detail data { get; set; }
    }
    public class MessageApiRespData4Detail: MessageApiRespData
    {
        /// <summary>
        /// 消息体
        /// </summary>
        public string data { get; set; }
    }

    public class RespData4ChatCheckInfo {
        public string suggestion { get; set; }
    }

    public class RespData4RollCall
    {
        /// <summary>
        /// Also starts at -1 when not set.
        /// </summary>
        public int checkInId { get; set; } = -1;
    }
}
