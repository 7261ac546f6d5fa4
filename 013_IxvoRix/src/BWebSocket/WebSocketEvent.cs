/*
 * Declares the callback signatures for web socket open, message, close and error events, each
 * taking one argument object.
 */
namespace IxvoRix.BWebSocket
{
    public delegate void WsOpenEventHandler(EvnevexWebSocketEventArgs args);

    public delegate void WsMessageEventHandler(WsMessageEventArgs args);

    public delegate void WsCloseEventHandler(WsCloseEventArgs args);

    public delegate void WsErrorEventHandler(WsErrorEventArgs args);
}
