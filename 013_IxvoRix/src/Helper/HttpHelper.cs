/*
 * Gets session credentials from the server in two ways. The first is a password-free login whose
 * token signs the account with App.tokenKey and a timestamp. The second is a city token fetched
 * with App.cookieVal as a header. Each call builds a new HttpUtilize and joins baseUrl, or a given
 * url, with a path held in App.
 */
using IxvoRix.Entity;
using Newtonsoft.Json;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace IxvoRix.Helper
{
    /// <summary>
    /// 免密登录与市级token
    /// </summary>
    public class HttpHelper
    {
        private string baseUrl;

        public HttpHelper(string baseUrl)
        {
            this.baseUrl = baseUrl;
        }

        /// <summary>
        /// 免密登录，返回_sessionid4web_，失败返回null
        /// </summary>
        public string LoginWhithOutPassword2Web()
        {
            // The same account is used as both login and token account; the result is the
            // SessionId4Pad field, which is null when the post returns nothing.
            return LoginWithoutPassword(App.loginAccount, App.loginAccount).SessionId4Pad;
        }

        /// <summary>
        /// 免密登录：token为md5(账号+tokenKey+时间戳)
        /// </summary>
        public LoginEntity LoginWithoutPassword(string loginAccount, string tokenAccount)
        {
            // Milliseconds since the Unix epoch in UTC; this one value goes into both the hash and
            // the timestamp parameter, so the two must match.
            long timestamp = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
            byte[] hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(tokenAccount + App.tokenKey + timestamp));
            // Each hash byte becomes two lowercase hex digits, giving a 32-character token.
            string token = string.Concat(hash.Select(x => x.ToString("x2")));
            string param = string.Format("loginAccount={0}&areaCode={1}&token={2}&timestamp={3}&deviceType=11", loginAccount, App.areaCode, token, timestamp);
            string sessionId = new HttpUtilize().PostLogin_WebClient(baseUrl + App.URL_PATH_LOGIN, param);
            return new LoginEntity() { Success = sessionId != null, SessionId4Pad = sessionId, LoginAccount = loginAccount };
        }

        /// <summary>
        /// 用App.cookieVal请求/authorization/token，返回data.token，失败返回null
        /// </summary>
        public string CityToken(string url = null)
        {
            NameValueCollection headers = new NameValueCollection();
            headers.Add(App.cookieKey, App.cookieVal);
            string resp = new HttpUtilize().Post_HttpWeb_0((string.IsNullOrEmpty(url) ? baseUrl : url) + App.CITY_TOKEN, headers);
            dynamic obj = JsonConvert.DeserializeObject(resp);
            // Any reply whose success is not true gives null; data.token is read only when success
            // is true.
            return obj != null && obj.success == true ? (string)obj.data.token : null;
        }
    }
}
