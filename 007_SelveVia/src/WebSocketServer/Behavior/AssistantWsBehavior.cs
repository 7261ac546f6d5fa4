/*
 * Turns websocket-sharp server callbacks into public events. Each override packs itself, its
 * Sessions manager and any library arguments into an event-args object, then raises the matching
 * event. Handlers subscribe per behavior instance, and with no subscriber the null-conditional
 * invoke drops the event. OnSend is the outbound path: it logs the content, then sends it.
 */
using log4net;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace SelveVia.WebSocketServer.Behavior
{
    public class AssistantWsBehavior : WebSocketBehavior
    {
        private ILog logger = LogManager.GetLogger("AssistantWsBehavior");

        public event WsOpenEventHandler OnWsOpen;
        public event WsCloseEventHandler OnWsClose;
        public event WsMessageEventHandler OnWsMessage;
        public event WsErrorEventHandler OnWsError;

        public AssistantWsBehavior()
        {

        }

        protected override void OnClose(CloseEventArgs e)
        {
            OnWsClose?.Invoke(new WsCloseEventArgs
            {
                Behavior = this,
                Sessions = Sessions,
                Args = e
            });
        }

        protected override void OnMessage(MessageEventArgs e)
        {
            OnWsMessage?.Invoke(new WsMessageEventArgs
            {
                Behavior = this,
                Sessions = Sessions,
                Args = e
            });
        }

        public void OnSend(string content)
        {
            logger.Debug("成功发送WS消息：" + content);
            // Send reaches only the one client behind this behavior instance; to reach every
            // client, go through Sessions instead.
            Send(content);
        }

        protected override void OnOpen()
        {
            OnWsOpen?.Invoke(new EvnevexWebSocketEventArgs
            {
                Behavior = this,
                Sessions = Sessions
            });
        }

        protected override void OnError(ErrorEventArgs e)
        {
            // The base handler runs before subscribers are notified.
            base.OnError(e);
            OnWsError?.Invoke(new WsErrorEventArgs
            {
                Behavior = this,
                Sessions = Sessions,
                Args = e
            });
        }
    }
}
