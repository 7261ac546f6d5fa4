/*
 * Asks the room authentication endpoint for IM websocket details by posting the course code with a
 * session cookie, and deserializes the reply into RoomAuthenticationEntity.
 */
using IxvoRix.Entity;
using Newtonsoft.Json;
using System.Collections.Specialized;

namespace IxvoRix
{
    /// <summary>
    /// 消息服务签权：返回IM websocket地址
    /// </summary>
    public class AuthService
    {
        private string baseUrl;
        private bool isCity;

        public AuthService(string baseUrl, bool isCity)
        {
            this.baseUrl = baseUrl;
            this.isCity = isCity;
        }

        public RoomAuthenticationEntity RoomAuthentication(string liveCourseCode, string sessionId)
        {
            NameValueCollection headers = new NameValueCollection();
            // The cookie prefix follows isCity; for a city course, session "abc" becomes
            // "_sessionid4city_=abc", and otherwise "_sessionid4web_=abc".
            headers.Add(App.cookieKey, (isCity ? "_sessionid4city_=" : "_sessionid4web_=") + sessionId);
            if (!string.IsNullOrEmpty(App.IS_GREEN))
            {
                headers.Add("env", "green");
            }
            // City requests insert App.cityPath before the city auth path; other requests append
            // URL_ROOM_AUTH directly to baseUrl.
            string url = baseUrl + (isCity ? App.cityPath + App.URL_ROOM_AUTH4CITY : App.URL_ROOM_AUTH);
            return JsonConvert.DeserializeObject<RoomAuthenticationEntity>(new HttpUtilize().Post_WebClient(url, "liveCourseCode=" + liveCourseCode, headers));
        }
    }
}
