/*
 * Relative gateway paths that WsMessageServices posts to under serverUrl, one each for its online,
 * confirm-online and group-send methods.
 */
using System;

namespace SelveVia.Const
{
    public class UrlConst
    {
        /// <summary>
        /// tim在线
        /// </summary>
        public const String URL_TIM_ONLINE = "/evnevex/live/api/message/onLine";
        public const String URL_CONFIRM_ONLINE = "/evnevex/live/api/room/confirm/online";
        public const string URL_SEND_GROUP_MESSAGE = "/evnevex/live/api/message/chat/room/send/group/message";
    }
}
