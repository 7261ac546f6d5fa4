/*
 * Tag string that marks sign-in messages; compare it exactly, including its prefix.
 */
using System;

namespace SelveVia.Const
{
    public class MessageTagConst
    {
        /// <summary>
        /// 签到消息标识
        /// </summary>
        public const String MESSAGE_CLASS_CONFIRM_ONLINE = "EVNEVEX:MESSAGE_CLASS_CONFIRM_ONLINE";
    }
}
