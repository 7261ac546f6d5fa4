/*
 * Chat message payload: a tag, a content string, the sending JsUser and a list of user strings.
 * JsUser keeps role and device type as strings.
 */
using System.Collections.Generic;

namespace jaltatro.Entity.Room
{
    /// <summary>
    /// 发送消息
    /// </summary>
    public class JsChatMsgEntity
    {
        public string messageTag { get; set; }

        /// <summary>
        /// 改成json传递
        /// </summary>
        public string content { get; set; }

        public JsUser user { get; set; }


        /// <summary>
        /// A public field, not a property like its neighbours; it starts as an empty list, so
        /// callers can add to it without creating one.
        /// </summary>
        public List<string> userList = new List<string>();
    }

    public class JsUser
    {
        public string userCode { get; set; }
        public string userName { get; set; }
        public string avatar { get; set; }
        public string userRole { get; set; }
        public string deviceType { get; set; }

    }
}
