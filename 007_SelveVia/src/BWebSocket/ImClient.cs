using System;
using SelveVia.Entity;

namespace SelveVia.BWebSocket
{
    /// <summary>
    /// 连接状态
    /// </summary>
    public enum ImClientConnectionStatus
    {
        /// <summary>
        /// 默认状态
        /// </summary>
        None = -1,
        /// <summary>
        /// 链接中
        /// </summary>
        Connecting = 0,
        /// <summary>
        /// 链接成功
        /// </summary>
        Connected = 1,
        /// <summary>
        /// 关闭中
        /// </summary>
        Closing = 2,
        /// <summary>
        /// 已关闭
        /// </summary>
        Closed = 3,
    }

    /// <summary>
    /// 客户端类型
    /// </summary>
    public enum ImClientType
    {
        /// <summary>
        /// webSocket客户端
        /// </summary>
        IM_CLIENT_TYPE_WEB_SOCKET = 0,
        /// <summary>
        /// TIM即时通信客户端
        /// </summary>
        IM_CLIENT_TYPE_TIM = 1
    }

    public class ImClientOnConnectionChangedEventArgs : EventArgs
    {
        public ImClientConnectionStatus Status { get; set; }
        public string Reason { get; set; }
        public Exception InnerException { get; set; }
        public int Code { get; set; }

        public ImClientOnConnectionChangedEventArgs()
        {

        }
    }

    public class ImClientOnErrorEventArgs : EventArgs
    {
        public int Code { get; set; }
        /// <summary>
        /// 消息内容
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// 异常信息
        /// </summary>
        public Exception Exception { get; set; }

        public ImClientOnErrorEventArgs()
        {

        }
    }

    public delegate void ImClientOnOpenHandler();

    public delegate void TMessageDelegate(Message message);
    public delegate void TKickMessageDelegate(string statusCode);

    /// <summary>
    /// 消息接收事件
    /// </summary>
    /// <param name="messageTag"></param>
    /// <param name="msgBody"></param>
    /// <param name="gid"></param>
    public delegate void ImClientOnMessageHandler(string messageTag, object msgBody, string gid);
    public delegate void ImClientOnConnectionChangedHandelr(ImClientOnConnectionChangedEventArgs args);
    public delegate void ImClientOnErrorHandler(ImClientOnErrorEventArgs args);
    public delegate void ImClientOnKickedOutHandler();



}
