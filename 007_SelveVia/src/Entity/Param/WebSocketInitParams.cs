/*
 * Pairs the room settings with a WebSocket URL string.
 */
namespace SelveVia.Entity.Param
{
    public class WebSocketInitParams
    {
        public AppImParam AppParam { get; set; }
        public string WsUrl { get; set; }
    }
}
