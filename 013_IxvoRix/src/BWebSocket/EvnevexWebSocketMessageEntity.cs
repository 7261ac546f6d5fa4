/*
 * Defines the shape of JSON messages sent over the web socket, with property names matching the
 * keys shown, plus the user details a login message carries.
 */
namespace IxvoRix.BWebSocket
{
    /// <summary>
    /// websocket消息：{"type":..,"state":..,"data":..}
    /// </summary>
    public class EvnevexWebSocketMessageEntity
    {
        public string type { get; set; }
        public string state { get; set; }
        public object data { get; set; }
    }

    /// <summary>
    /// 登录消息中的用户信息
    /// </summary>
    public class SocketData
    {
        public string userCode { get; set; }
        public int userRole { get; set; }
        public string courseCode { get; set; }
    }
}
