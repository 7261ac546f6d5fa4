/*
 * Builds a file address from a CDN domain when one is given, or else from the server address.
 */
namespace jaltatro.Help
{
    public class CdnUrlHelper
    {
        /// <summary>
        /// 有加速域名时从加速域名取文件，否则从服务地址取
        /// </summary>
        public static string GetAuthorizedCdnUrl(string serverUrl, string cdnDomain, string filePath)
        {
            if (string.IsNullOrEmpty(cdnDomain))
            {
                return serverUrl + filePath;
            }
            string domain = cdnDomain.TrimEnd('/');
            if (!domain.StartsWith("http://") && !domain.StartsWith("https://"))
            {
                domain = (serverUrl != null && serverUrl.StartsWith("https://") ? "https://" : "http://") + domain;
            }
            return domain + filePath;
        }
    }
}
