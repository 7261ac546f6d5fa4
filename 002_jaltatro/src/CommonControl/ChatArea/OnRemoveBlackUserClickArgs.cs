/*
 * Event arguments for a remove-black-user click, carrying the chat window member as an
 * OnlineUserEntity.
 */
using jaltatro.Entity.Room;
using System;

namespace jaltatro.CommonControl.ChatArea
{
    public class OnRemoveBlackUserClickArgs : EventArgs
    {
        /// <summary>
        /// 聊天窗口成员
        /// </summary>
        public OnlineUserEntity UserEntity { get; set; }
    }
}
