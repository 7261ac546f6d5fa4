/*
 * The outcome of sending a chat message: Success 0, Failed 1, Block 2.
 */
namespace LorvoTix.Help.MessageApi
{
    public enum SendChatMessageResult
    {
        Success = 0,
        Failed,
        Block // 发送单条聊天消息,禁言时
    }
}
