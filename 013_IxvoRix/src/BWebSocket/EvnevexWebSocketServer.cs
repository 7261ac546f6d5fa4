/*
 * Hosts a local websocket-sharp server on port 3000 at path "/" for the companion app. The server
 * is held in a static field, so all instances share one, and StartWebSocket always stops and
 * discards any running server before building a new one. Each new connection gets its own
 * AssistantWsBehavior, which is handed to the onConnected callback so the caller can subscribe to
 * its events. The event argument classes carry the behavior and session manager along with the
 * library's own event data.
 */
using IxvoRix.BWebSocket.Behavior;

namespace IxvoRix.BWebSocket
{
    using System;
    using WebSocketSharp.Server;

    /// <summary>
    /// 向APP传递用户信息(登录成功、退出成功操作)
    /// </summary>
    public class EvnevexWebSocketServer
    {
        private static WebSocketServer wsServer = null;
        private static readonly int WS_PORT = 3000;
        /// <summary>启动WebSocket</summary>
        /// <param name="onConnected">连接回调</param>
        public void StartWebSocket(Action<AssistantWsBehavior> onConnected)
        {
            // Stopping first leaves wsServer null, so the block below always builds a fresh
            // server.
            StopWebSocket();
            if (wsServer == null)
            {
                wsServer = new WebSocketServer(WS_PORT);
                // How long the server waits for a client's reply to a ping or close.
                wsServer.WaitTime = TimeSpan.FromSeconds(2);
                wsServer.AllowForwardedRequest = true;
                wsServer.Log.Level = WebSocketSharp.LogLevel.Warn;
                // The initializer runs for each new session's behavior before it opens, so
                // handlers attached in onConnected also receive the open event.
                wsServer.AddWebSocketService<AssistantWsBehavior>("/", (behavior) =>
                {
                    if (onConnected != null)
                    {
                        onConnected(behavior);
                    }
                });
                wsServer.Start();
            }
        }
        /// <summary>关闭WebSocket</summary>
        public void StopWebSocket()
        {
            if (wsServer != null)
            {
                if (wsServer.IsListening)
                {
                    wsServer.Stop();
                }
                // The reference is dropped even when the server was not listening.
                wsServer = null;
            }
        }
    }
    /// <summary>WebSocket相关事件参数</summary>
    public class EvnevexWebSocketEventArgs : EventArgs
    {
        public AssistantWsBehavior Behavior { get; set; }
        public WebSocketSharp.Server.WebSocketSessionManager Sessions { get; set; }
    }
    /// <summary>WebSocket关闭事件参数</summary>
    public class WsCloseEventArgs : EvnevexWebSocketEventArgs
    {
        public WebSocketSharp.CloseEventArgs Args { get; set; }
    }
    /// <summary>WebSocket消息事件参数</summary>
    public class WsMessageEventArgs : EvnevexWebSocketEventArgs
    {
        public WebSocketSharp.MessageEventArgs Args { get; set; }
    }
    /// <summary>WebSocket异常事件参数</summary>
    public class WsErrorEventArgs : EvnevexWebSocketEventArgs
    {
        public WebSocketSharp.ErrorEventArgs Args { get; set; }
    }
}
