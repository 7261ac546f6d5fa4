/*
 * Downloads a URL into a byte array with a WebClient, adding any request headers the caller
 * passes, such as a login cookie.
 */
using System.Collections.Specialized;
using System.Net;

namespace LorvoTix.Help
{
    /// <summary>
    /// 文件下载
    /// </summary>
    public class HttpFileHelp
    {
        /// <summary>
        /// 下载文件至字节数组，headers 随请求带上（如登录cookie）
        /// </summary>
        public void DownData(string fileUrl, out byte[] arrByte, NameValueCollection headers = null)
        {
            using (WebClient client = new WebClient())
            {
                // A null proxy sends the request straight to the server.
                client.Proxy = null;
                if (headers != null)
                {
                    foreach (string key in headers.AllKeys)
                    {
                        // Null or empty header keys are skipped.
                        if (!string.IsNullOrEmpty(key))
                            client.Headers.Add(key, headers[key]);
                    }
                }
                arrByte = client.DownloadData(fileUrl);
            }
        }
    }
}
