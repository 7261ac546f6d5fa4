/*
 * Moves files to and from the server with one shared HttpClient that skips proxies and waits up to
 * ten minutes. Uploads post a multipart form signed with an MD5 of the app key and a timestamp.
 * Downloads write the reply into a folder under the temp directory chosen by room and subfolder.
 * Every call blocks its thread until the request ends and reports failure by logging and returning
 * null.
 */
using jaltatro.Common;
using jaltatro.Common.Md5;
using jaltatro.Entity.Com;
using jaltatro.HelpWindows;
using log4net;
using System;
using System.IO;
using System.Net.Http;

namespace jaltatro.Help.Upload
{
    /// <summary>
    /// 文件上传到 Const.UPLOAD_FILE（返回文件路径），按 Const.DOWNLOAD_FILE + 路径下载到临时目录
    /// </summary>
    public class HttpUploadDown
    {
        private static ILog logger = LogManager.GetLogger("HttpUploadDown");
        private static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = TimeSpan.FromMinutes(10) };

        /// <summary>
        /// 上传图片，请求失败返回 null
        /// </summary>
        public static UploadFileEntity UploadImageFile(string serverUrl, string appKey, string partnerId, string filePath, string joinCode, WebTransProgress progress = null)
        {
            return UploadFile(serverUrl, appKey, partnerId, filePath, null, joinCode, progress);
        }

        /// <summary>
        /// 上传文件，请求失败返回 null
        /// </summary>
        public static UploadFileEntity UploadFile(string serverUrl, string appKey, string partnerId, string filePath, string roomId, string joinCode, WebTransProgress progress = null)
        {
            try
            {
                long t = DateTimeUtils.GetTimestamp(DateTime.Now);
                using (var content = new MultipartFormDataContent())
                using (var fs = File.OpenRead(filePath))
                {
                    content.Add(new StringContent(partnerId ?? ""), "partnerId");
                    content.Add(new StringContent(t.ToString()), "timeStamp");
                    // The signature is the MD5 of appKey followed by the timestamp text, so key k
                    // at time 123 signs k123.
                    content.Add(new StringContent(MD5.GetMd5String(appKey + t)), "signature");
                    // Empty room or join code fields are left out of the form.
                    if (!string.IsNullOrEmpty(roomId)) content.Add(new StringContent(roomId), "roomId");
                    if (!string.IsNullOrEmpty(joinCode)) content.Add(new StringContent(joinCode), "joinCode");
                    content.Add(new StreamContent(fs), "file", Path.GetFileName(filePath));
                    // GetResult blocks the calling thread, a UI thread included, until the reply
                    // arrives.
                    using (var response = client.PostAsync(serverUrl + Const.UPLOAD_FILE, content).GetAwaiter().GetResult())
                    {
                        string body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                        if (!response.IsSuccessStatusCode)
                        {
                            logger.Error("UploadFile Error: " + serverUrl + Const.UPLOAD_FILE + ", " + (int)response.StatusCode + "\n" + body);
                            return null;
                        }
                        // Progress is reported only once, at 100, after a successful reply.
                        progress?.Invoke(100);
                        return JsonHelper.ToObject<UploadFileEntity>(body);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("UploadFile Error: " + filePath + ", " + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// 下载服务器文件（path 为上传返回的路径）到临时目录，失败返回 null
        /// </summary>
        public static string DownLoadFile(string serverUrl, string roomId, string path, string subDir = "/")
        {
            // path also serves as fileName, so the local file takes its last segment.
            return DownLoadFileByFullUrl(serverUrl + Const.DOWNLOAD_FILE + path, roomId, path, subDir);
        }

        /// <summary>
        /// 下载完整地址的文件到临时目录 roomId 下，文件名取自 fileName，失败返回 null
        /// </summary>
        public static string DownLoadFileByFullUrl(string url, string roomId, string fileName, string subDir = "/")
        {
            try
            {
                // subDir /a/b/ becomes a/b, and the default / becomes empty so files land directly
                // in the room folder; a null roomId uses the temp directory itself.
                string dir = Path.Combine(Const.TEMP_DIR, roomId ?? "", subDir.Trim('/', '\\'));
                Directory.CreateDirectory(dir);
                // Without fileName the name comes from the url.
                string localPath = Path.Combine(dir, Path.GetFileName(fileName ?? url));
                using (var response = client.GetAsync(url).GetAwaiter().GetResult())
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        logger.Error("DownLoadFile Error: " + url + ", " + (int)response.StatusCode);
                        return null;
                    }
                    // Created only after a success status, and an existing file of that name is
                    // overwritten.
                    using (var fs = File.Create(localPath))
                    {
                        response.Content.CopyToAsync(fs).GetAwaiter().GetResult();
                    }
                }
                return localPath;
            }
            catch (Exception ex)
            {
                logger.Error("DownLoadFile Error: " + url + ", " + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// 复制文件，目标目录不存在时创建
        /// </summary>
        public static void CopyFile(string srcFile, string targetFile)
        {
            try
            {
                string dir = Path.GetDirectoryName(targetFile);
                // A bare file name has no directory, so the copy goes to the current directory.
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                // true overwrites an existing target.
                File.Copy(srcFile, targetFile, true);
            }
            catch (Exception ex)
            {
                // Failures are logged only; the caller cannot tell the copy failed.
                logger.Error("CopyFile Error: " + srcFile + " -> " + targetFile + ", " + ex.Message, ex);
            }
        }
    }
}
