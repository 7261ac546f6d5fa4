/*
 * Implements the IM client over a plain WebSocket whose frames are serialized protobuf Message
 * objects with UTF-8 JSON of a CustomElemDataEntity as body. InitConfig must run first, because it
 * stores the parameters and creates the WsMessageServices used by the Resp* methods and the online
 * confirmation. Connect opens the socket and starts a ping every 5 seconds, and Disconnect stops
 * the timer and closes the socket. Incoming frames are decoded on the socket's event thread and
 * passed to OnMessage as tag, parsed content and group id; pongs and confirm-online requests are
 * handled here instead.
 */
using jaltatro.Entity;
using log4net;
using Newtonsoft.Json;
using SelveVia.Const;
using SelveVia.Entity;
using SelveVia.Entity.Param;
using SelveVia.Interface;
using SelveVia.Services;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using WebSocketSharp;

namespace SelveVia.BWebSocket
{
    /// <summary>
    /// webSocket客户端，消息为 protobuf 的 Message，body 为 CustomElemDataEntity 的 json
    /// </summary>
    public class BWebSocketClient : ImClientInterface
    {
        private ILog logger = LogManager.GetLogger("BWebSocketClient");

        /// <summary>
        /// 心跳间隔毫秒数
        /// </summary>
        private const int HEART_INTERVAL = 5 * 1000;

        private WebSocketInitParams initParams;
        private WsMessageServices wsMessageServices;
        private WebSocket wsClient;
        private Timer heartTimer;

        public event ImClientOnMessageHandler OnMessage;
        public event ImClientOnOpenHandler OnOpen;
        public event ImClientOnConnectionChangedHandelr OnConnectionChanged;
        public event ImClientOnErrorHandler OnError;
        public event ImClientOnKickedOutHandler OnKickedOut;

        /// <summary>
        /// 初始化，参数为 WebSocketInitParams
        /// </summary>
        public void InitConfig(object para)
        {
            // The direct cast throws if para is not a WebSocketInitParams; Connect, the heartbeat
            // and the Resp* methods all read the fields set here.
            initParams = (WebSocketInitParams)para;
            wsMessageServices = new WsMessageServices(initParams.AppParam.serverUrl, initParams.AppParam);
        }

        public LoginState Connect()
        {
            try
            {
                // An already open socket is reused, so a second Connect creates neither a new
                // connection nor a new timer.
                if (wsClient != null && wsClient.ReadyState == WebSocketState.Open)
                {
                    return LoginState.Success;
                }
                logger.Info(initParams.WsUrl);
                // A new WebSocket is built for each attempt, and the handlers are attached before
                // Connect so the open or error event of this attempt is received.
                wsClient = new WebSocket(initParams.WsUrl);
                wsClient.OnMessage += WsClient_OnMessage;
                wsClient.OnOpen += WsClient_OnOpen;
                wsClient.OnClose += WsClient_OnClose;
                wsClient.OnError += WsClient_OnError;
                wsClient.Log.Level = LogLevel.Warn;
                // websocket-sharp's Connect blocks until the handshake succeeds or fails, which is
                // why ReadyState can be checked right after it.
                wsClient.Connect();
                if (wsClient.ReadyState != WebSocketState.Open)
                {
                    return LoginState.LoginFailed;
                }
                // Any earlier timer is disposed first, so reconnecting does not leave two
                // heartbeats running. Connecting at t=0 sends the first ping at 5000 ms and then
                // one every 5000 ms.
                heartTimer?.Dispose();
                heartTimer = new Timer(SendHeartBeat, null, HEART_INTERVAL, HEART_INTERVAL);
                return LoginState.Success;
            }
            catch (Exception ex)
            {
                logger.Error("连接消息服务异常", ex);
                return LoginState.Failed;
            }
        }

        public void Disconnect(bool isLogout, bool isWaitLogout = false)
        {
            heartTimer?.Dispose();
            heartTimer = null;
            // The field is cleared before closing, so the heartbeat and the send methods, which
            // read wsClient, stop using the old socket at once.
            WebSocket ws = wsClient;
            wsClient = null;
            // When not waiting, the blocking Close runs on a thread-pool task and Disconnect
            // returns immediately.
            if (ws != null && ws.IsAlive)
            {
                // websocket-sharp 的 CloseAsync 用 BeginInvoke，.NET 10 不支持
                if (isWaitLogout)
                    ws.Close();
                else
                    Task.Run(() => ws.Close());
            }
        }

        /// <summary>
        /// 发送原始消息：Message、byte[] 或字符串
        /// </summary>
        public void SendRawMsg(object data)
        {
            try
            {
                // A Message is serialized to bytes and then takes the binary branch; any other
                // object is sent as text through Convert.ToString. With no socket, nothing is sent
                // and no error is raised.
                if (data is Message message)
                    data = MessageHelp.Serialize(message);
                if (data is byte[] bytes)
                    wsClient?.Send(bytes);
                else
                    wsClient?.Send(Convert.ToString(data));
            }
            catch (Exception ex)
            {
                logger.Error("SendRawMsg:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 发送自定义消息，每个接收方一条
        /// </summary>
        public bool SendCustomMsg(string sendType, List<string> lstTargetId, string senderId, string msg)
        {
            try
            {
                // Returns false without sending when the socket is not open or the target list is
                // null; an empty list sends nothing and returns true.
                if (wsClient == null || wsClient.ReadyState != WebSocketState.Open || lstTargetId == null)
                {
                    return false;
                }
                foreach (string targetId in lstTargetId)
                {
                    // Each target gets its own Dedicated message, with the target as group id and
                    // sendType as its type header.
                    Message message = NewMessage(senderId, targetId, sendType, Message.MessageType.Dedicated);
                    message.body = Encoding.UTF8.GetBytes(msg);
                    wsClient.Send(MessageHelp.Serialize(message));
                }
                return true;
            }
            catch (Exception ex)
            {
                logger.Error("SendCustomMsg:" + ex.Message, ex);
                return false;
            }
        }

        public Task<BaseEntity> RespMessage(string url, string body)
        {
            // The Resp* methods only forward to WsMessageServices and do not touch the socket.
            return wsMessageServices.RespMessage(url, body);
        }

        public Task<BaseEntity> RespMessageWithUid(string url, string body)
        {
            return wsMessageServices.RespMessageWithUid(url, body);
        }

        public Task<BaseEntity> RespMessageMicInvi(string url, string body)
        {
            return wsMessageServices.RespMessageMicInvi(url, body);
        }

        public Task<BaseEntity> RespMessageWithGid(string url, string body, string gid)
        {
            return wsMessageServices.RespMessageWithGid(url, body, gid);
        }

        public Task<BaseEntityCheck> RespMessageWithUidCheck(string url, string body)
        {
            return wsMessageServices.RespMessageWithUidCheck(url, body);
        }

        /// <summary>
        /// webSocket 无历史消息
        /// </summary>
        public List<HistoryMessageEntity> GetHistoryMessages()
        {
            return new List<HistoryMessageEntity>();
        }

        private Message NewMessage(string uid, string groupId, string type, Message.MessageType messageType)
        {
            // The group id is set both as gid and as the bizGroupId header and the sender as the
            // uid header; the type header is left out when type is null, as for heartbeats.
            Message message = new Message
            {
                gid = groupId,
                headers = new Dictionary<string, string> { { "uid", uid }, { "bizGroupId", groupId } }
            };
            if (type != null)
                message.headers.Add("type", type);
            // type and reqType are collections, so the values are appended rather than assigned.
            message.type.Add(messageType);
            message.reqType.Add(Message.RequestType.R);
            return message;
        }

        private void WsClient_OnMessage(object sender, MessageEventArgs e)
        {
            try
            {
                Message message = MessageHelp.DeSerialize(e.RawData);
                // Frames that do not decode, carry no body, or are pong replies to the heartbeat
                // are dropped silently.
                if (message == null || message.body == null || message.type.Contains(Message.MessageType.Pong))
                {
                    return;
                }
                CustomElemDataEntity data = JsonConvert.DeserializeObject<CustomElemDataEntity>(Encoding.UTF8.GetString(message.body));
                // A confirm-online request is answered with a call that is not awaited and is not
                // passed on to OnMessage.
                if (MessageTagConst.MESSAGE_CLASS_CONFIRM_ONLINE.Equals(data.messageTag))
                {
                    // 签到：回复在线
                    AppImParam p = initParams.AppParam;
                    _ = wsMessageServices.ConfirmUserOnline(p.partnerId, p.roomId, p.userCode);
                    return;
                }
                // messageContent is parsed without a target type, which gives a Json.NET object
                // that subscribers read dynamically.
                OnMessage?.Invoke(data.messageTag, JsonConvert.DeserializeObject(data.messageContent), message.gid);
            }
            catch (Exception ex)
            {
                logger.Error("WsClient_OnMessage:" + ex.Message, ex);
            }
        }

        private void WsClient_OnOpen(object sender, EventArgs e)
        {
            logger.Info("WsClient_OnOpen:连接已打开");
            OnOpen?.Invoke();
            OnConnectionChanged?.Invoke(new ImClientOnConnectionChangedEventArgs { Status = ImClientConnectionStatus.Connected });
        }

        private void WsClient_OnClose(object sender, CloseEventArgs e)
        {
            logger.Info("WsClient_OnClose:连接已断开" + e.Reason);
            OnConnectionChanged?.Invoke(new ImClientOnConnectionChangedEventArgs { Status = ImClientConnectionStatus.Closed, Code = e.Code, Reason = e.Reason });
        }

        private void WsClient_OnError(object sender, WebSocketSharp.ErrorEventArgs e)
        {
            logger.Info("WsClient_OnError:连接出错了" + e.Message);
            OnError?.Invoke(new ImClientOnErrorEventArgs { Message = e.Message, Exception = e.Exception });
        }

        /// <summary>
        /// 发送心跳
        /// </summary>
        private void SendHeartBeat(object state)
        {
            try
            {
                // A local copy is used because Disconnect may set wsClient to null on another
                // thread while this timer callback runs.
                WebSocket ws = wsClient;
                if (ws != null && ws.ReadyState == WebSocketState.Open)
                {
                    AppImParam p = initParams.AppParam;
                    ws.Send(MessageHelp.Serialize(NewMessage(p.userCode, p.groupId, null, Message.MessageType.Ping)));
                }
            }
            catch (Exception ex)
            {
                logger.Error("SendHeartBeat:" + ex.Message, ex);
            }
        }
    }
}
