/*
 * Per-connection handler for the local server; websocket-sharp creates one instance per client
 * session. It turns the library's open, message, close and error callbacks into its own events.
 * Each event carries this behavior and the session manager, so subscribers can reply to this
 * client or reach the others. Events fire only when something is subscribed, usually from the
 * onConnected callback given to the server, and OnSend writes back to this client.
 */
using log4net;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace IxvoRix.BWebSocket.Behavior
{
    /// <summary>WebSocket请求处理类</summary>
    public class AssistantWsBehavior : WebSocketBehavior
    {
        private ILog logger = LogManager.GetLogger("WebSocketServer");
        /// <summary>WebSocket连接关闭事件</summary>
        public event WsCloseEventHandler OnWsClose;
        /// <summary>WebSocket打开事件</summary>
        public event WsOpenEventHandler OnWsOpen;
        /// <summary>WebSocket收到消息事件</summary>
        public event WsMessageEventHandler OnWsMessage;
        /// <summary>WebSocket错误发生事件</summary>
        public event WsErrorEventHandler OnWsError;

        public AssistantWsBehavior() : base()
        {
        }

        /// <summary>连接关闭</summary>
        /// <param name="e">事件参数</param>
        protected override void OnClose(CloseEventArgs e)
        {
            // With no subscriber the close passes without any action.
            if (OnWsClose != null)
            {
                OnWsClose(new WsCloseEventArgs
                {
                    Behavior = this,
                    Sessions = this.Sessions,
                    Args = e
                });
            }
        }

        /// <summary>收到消息</summary>
        /// <param name="e">事件参数</param>
        protected override void OnMessage(MessageEventArgs e)
        {
            if (OnWsMessage != null)
            {
                OnWsMessage(new WsMessageEventArgs()
                {
                    Behavior = this,
                    Sessions = this.Sessions,
                    Args = e
                });
            }
        }
        public void OnSend(string content)
        {
            logger.Debug($"成功发送WS消息：{content}");
            // Logs first, then sends the text to this session's client only.
            base.Send(content);

        }

        /// <summary>连接打开</summary>
        protected override void OnOpen()
        {
            if (OnWsOpen != null)
            {
                OnWsOpen(new EvnevexWebSocketEventArgs()
                {
                    Behavior = this,
                    Sessions = this.Sessions
                });
            }
        }

        /// <summary>异常处理</summary>
        /// <param name="e">异常事件参数</param>
        protected override void OnError(ErrorEventArgs e)
        {
            // Base handling runs first, then subscribers receive the same error data.
            base.OnError(e);
            if (OnWsError != null)
            {
                OnWsError(new WsErrorEventArgs()
                {
                    Behavior = this,
                    Sessions = this.Sessions,
                    Args = e
                });
            }
        }
    }
}
