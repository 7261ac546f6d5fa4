using jaltatro.Entity;
using SelveVia.BWebSocket;
using SelveVia.Const;
using SelveVia.Entity;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SelveVia.Interface
{
    public interface ImClientInterface
    {
        /// <summary>
        /// 初始化客户端
        /// </summary>
        /// <param name="para">各种类型客户端初始化参数，例如WSClient的WebSocket服务对象</param>
        void InitConfig(Object para);
        /// <summary>
        /// 连接服务器
        /// </summary>
        /// <returns></returns>
        LoginState Connect();

        /// <summary>
        /// 断开聊天服务器
        /// </summary>
        /// <param name="isLogout">是否注销</param>
        /// <param name="isWaitLogout">是否等待退出</param>
        /// <returns></returns>
        void Disconnect(bool isLogout, bool isWaitLogout = false);


        /// <summary>
        /// 发送原始消息到IM服务器
        /// 点回课堂后的发送
        /// </summary>
        /// <param name="data">消息数据，格式视具体实现</param>
        void SendRawMsg(object data);
        /// <summary>
        /// 发送自定义消息
        /// </summary>
        /// <param name="sendType"></param>
        /// <param name="lstTargetId"></param>
        /// <param name="senderId"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        bool SendCustomMsg(string sendType, List<string> lstTargetId, string senderId, string msg);


        /// <summary>
        /// 消息通知事件
        /// </summary>
        event ImClientOnMessageHandler OnMessage;
        /// <summary>
        /// 连接通知事件
        /// </summary>
        event ImClientOnOpenHandler OnOpen;
        /// <summary>
        /// 连接状态改变事件
        /// </summary>
        event ImClientOnConnectionChangedHandelr OnConnectionChanged;
        /// <summary>
        /// 错误事件
        /// </summary>
        event ImClientOnErrorHandler OnError;
        /// <summary>
        /// 被强行踢出事件
        /// </summary>
        event ImClientOnKickedOutHandler OnKickedOut;

        Task<BaseEntity> RespMessage(string url, string body);
        Task<BaseEntity> RespMessageWithUid(string url, string body);
        Task<BaseEntity> RespMessageMicInvi(string url, string body);
        Task<BaseEntity> RespMessageWithGid(string url, string body, string gid);

        Task<BaseEntityCheck> RespMessageWithUidCheck(string url, string body);

        List<HistoryMessageEntity> GetHistoryMessages();
    }
}
