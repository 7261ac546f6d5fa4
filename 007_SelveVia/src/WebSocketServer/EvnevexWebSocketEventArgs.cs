/*
 * Event argument types raised by AssistantWsBehavior. The base type carries the behavior instance
 * that saw the event and its session manager. Each subclass adds the matching websocket-sharp
 * close, message or error arguments unchanged.
 */
using SelveVia.WebSocketServer.Behavior;
using System;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace SelveVia.WebSocketServer
{
    public class EvnevexWebSocketEventArgs : EventArgs
    {
        public AssistantWsBehavior Behavior { get; set; }
        public WebSocketSessionManager Sessions { get; set; }
    }

    public class WsCloseEventArgs : EvnevexWebSocketEventArgs
    {
        public CloseEventArgs Args { get; set; }
    }

    public class WsMessageEventArgs : EvnevexWebSocketEventArgs
    {
        public MessageEventArgs Args { get; set; }
    }

    public class WsErrorEventArgs : EvnevexWebSocketEventArgs
    {
        public ErrorEventArgs Args { get; set; }
    }
}
