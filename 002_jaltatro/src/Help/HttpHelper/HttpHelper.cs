/*
 * Sends API requests with WebClient and turns the JSON reply into the requested type. Both POST
 * and GET encode parameters through BuildQuery, which merges this instance's CommonParams with the
 * public properties of a parameter object, so common parameters must be filled in before calls.
 * POST sends the result as a form body and GET appends it to the address. Two static helpers check
 * whether an address answers and log web exception details with the response body.
 */
using jaltatro.Common;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace jaltatro.Help.HttpHelper
{
    /// <summary>
    /// 接口请求助手：参数以表单提交（GET 为查询串），公共参数附在每个请求上，返回的 JSON 转为实体
    /// </summary>
    public class HttpHelper
    {
        private static ILog logger = LogManager.GetLogger("HttpHelper");

        /// <summary>
        /// 公共参数，所有请求均会带上
        /// </summary>
        public Dictionary<string, string> CommonParams { get; } = new Dictionary<string, string>();

        /// <param name="headers">附加的请求头，可为null</param>
        public async Task<T> PostInvoker<T>(string serverUrl, string url, object param, Dictionary<string, string> headers = null)
        {
            using (CustomWebClient wc = new CustomWebClient())
            {
                // Matches the name=value&... body that BuildQuery produces.
                wc.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
                if (headers != null)
                {
                    foreach (var header in headers)
                    {
                        wc.Headers.Add(header.Key, header.Value);
                    }
                }
                wc.Encoding = Encoding.UTF8;
                // UploadString with no method given sends a POST.
                string result = await wc.UploadStringTaskAsync(serverUrl + url, BuildQuery(param));
                return JsonHelper.ToObject<T>(result);
            }
        }

        public async Task<T> GetInvoker<T>(string serverUrl, string url, object param)
        {
            using (CustomWebClient wc = new CustomWebClient())
            {
                wc.Encoding = Encoding.UTF8;
                string query = BuildQuery(param);
                // Uses & when the relative url already has a query, so url a?x=1 gives a?x=1&k=v;
                // with no parameters at all a GET ends in a bare ?.
                string result = await wc.DownloadStringTaskAsync(serverUrl + url + (url.Contains("?") ? "&" : "?") + query);
                return JsonHelper.ToObject<T>(result);
            }
        }

        /// <summary>
        /// 公共参数加上 param 的各个属性，拼成 a=1&amp;b=2
        /// </summary>
        private string BuildQuery(object param)
        {
            // Copies CommonParams so the shared set is not changed; a property with the same name
            // then overrides the common value.
            Dictionary<string, string> values = new Dictionary<string, string>(CommonParams);
            if (param != null)
            {
                foreach (var p in param.GetType().GetProperties())
                {
                    object v = p.GetValue(param);
                    if (v != null)
                    {
                        // Null properties are left out; primitives use the invariant culture so
                        // 1.5 stays 1.5, and other types, such as decimal or nested objects, are
                        // sent as JSON.
                        values[p.Name] = v is string ? (string)v : (v.GetType().IsPrimitive ? Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture) : JsonHelper.ToJson(v));
                    }
                }
            }
            StringBuilder sb = new StringBuilder();
            foreach (var kv in values)
            {
                if (sb.Length > 0) sb.Append('&');
                // Both key and value are escaped, so &, = and spaces in values do not split
                // fields.
                sb.Append(Uri.EscapeDataString(kv.Key)).Append('=').Append(Uri.EscapeDataString(kv.Value));
            }
            return sb.ToString();
        }

        /// <summary>
        /// 地址能否访问
        /// </summary>
        public static bool CheckIpOrDomainName(string url)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "HEAD";
                // Timeout is in milliseconds, so the probe waits three seconds.
                request.Timeout = 3000;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    // Only 200 counts as reachable; error statuses raise WebException and end in
                    // the catch as false.
                    return response.StatusCode == HttpStatusCode.OK;
                }
            }
            catch (Exception ex)
            {
                logger.Error("CheckIpOrDomainName Error:" + url + ", " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 记录网络请求异常，带上url和返回内容
        /// </summary>
        public static void LogWebException(ILog logger, Exception ex, string msg)
        {
            // Other exception types are not logged at all.
            if (ex is WebException)
            {
                WebException webEx = ex as WebException;
                var response = webEx.Response;
                string data = "【无response内容】";
                if (response != null)
                {
                    var stream = response.GetResponseStream();
                    if (stream != null)
                    {
                        using (StreamReader sr = new StreamReader(stream))
                        {
                            data = sr.ReadToEnd();
                        }
                    }
                }
                // Empty when there was no response, for example on a timeout or a failed name
                // lookup.
                string url = response != null && response.ResponseUri != null ? response.ResponseUri.AbsoluteUri : "";
                if (response != null)
                {
                    // Closed only after the body has been read and the address taken.
                    response.Close();
                }
                if (string.IsNullOrEmpty(msg))
                {
                    msg = "网络请求异常：url=" + url + ", " + webEx.Message + "\n" + data;
                }
                else
                {
                    msg = msg + ": url=" + url + ", " + webEx.Message + "\n" + data;
                }

                logger.Error(msg, webEx);
            }
        }
    }
}
