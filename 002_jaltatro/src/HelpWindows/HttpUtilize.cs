/*
 * Sends HTTP requests for the client: a resumable multipart upload that posts a file in 5 MB
 * ranges, form posts with optional Basic authentication, a login post that returns a session
 * header, and logging of web errors. UploadFileImg keeps a running byte count that feeds
 * UploadProgress. It rolls that count back to the last accepted chunk when a request fails, and it
 * takes a starting offset so a caller can resume.
 */
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace jaltatro.HelpWindows
{
    public class HttpUtilize
    {
        /// <summary>
        /// Used by the instance methods; the static WebExceptionLogger takes its logger as a
        /// parameter instead.
        /// </summary>
        ILog logger = LogManager.GetLogger("HttpUtilize");

        /// <summary>
        /// Raised during UploadFileImg with a whole percentage, bytes counted times 100 divided by
        /// the file length.
        /// </summary>
        public event WebTransProgress UploadProgress;
        public event WebTransProgress DownloadProgress;

        public HttpUtilize()
        {
        }
        /// <summary>
        /// 上传文件
        /// </summary>
        public string UploadFileImg(string url, string file, long uploadedsize, NameValueCollection headers, NameValueCollection data, Encoding encoding)
        {
            // The tick count in hex gives each call a new boundary. beginBoundary starts with
            // CRLF, so it also closes the previous part's body, which is why the field template
            // has no trailing line break.
            string boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
            byte[] beginBoundary = Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");
            byte[] endBoundary = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
            // Chunk size. Being a multiple of the 4 KB read buffer keeps every full read inside
            // one chunk's range.
            long PartSize = 5*1024 * 1024;//每次上传5m

            long uploadStart = 0;//开始
            long uploadEnd = 0;//结束

            long uploadedCount = 0;
            // Byte count confirmed by the last accepted chunk; a failed attempt restores
            // uploadedCount to it.
            long maybeUploadedCount_pre = 0;

            string strResp = "{state = false}";

            FileInfo fileInfo = new FileInfo(file);
            // An offset at or beyond the file length restarts the upload from byte zero.
            if (uploadedsize >= fileInfo.Length)
            {
                uploadedsize = 0;
            }
            int reuploadCount = 0;//重复上传次数

            // Rounds the resume offset down to a chunk boundary. With uploadedsize at 12 MB the
            // upload restarts at 10485760, and for a 13631488-byte file the first progress report
            // is 10485760*100/13631488 = 76.
            uploadedCount += uploadedsize / PartSize * PartSize;
            maybeUploadedCount_pre = uploadedCount;
            if (fileInfo.Length > 0)
                UploadProgress?.Invoke(uploadedCount * 100 / fileInfo.Length);

            //分块上传          
            for (long i = uploadedsize / PartSize * PartSize; i < fileInfo.Length; i += PartSize)
            {
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
                webRequest.ContentType = "multipart/form-data;charset=utf-8;boundary=" + boundary;
                webRequest.Method = "POST";

                uploadStart = i;
                // Every chunk but the last is exactly PartSize bytes; the last ends at the file's
                // final byte.
                if (i + PartSize < fileInfo.Length)
                {
                    uploadEnd = uploadStart + PartSize - 1;
                }
                else
                {
                    uploadEnd = fileInfo.Length-1;
                }

                // uploadEnd is inclusive: the last chunk of that 13631488-byte file sends bytes
                // 10485760-13631487/13631488.
                string ContentRange = string.Format("bytes {0}-{1}/{2}", uploadStart, uploadEnd, fileInfo.Length);
                webRequest.Headers.Add("Content-Range", ContentRange);
                webRequest.KeepAlive = true;
                webRequest.Credentials = System.Net.CredentialCache.DefaultCredentials;
                // With write buffering off, ContentLength must be known before GetRequestStream.
                // It is computed below from the buffered part headers, the chunk size and the
                // closing boundary, and must match the bytes written exactly.
                webRequest.AllowWriteStreamBuffering = false;
                webRequest.Timeout = 600000;
                if (null != headers)
                    webRequest.Headers.Add(headers);

                try
                {
                    // Form fields and the file part header are built in memory first, so their
                    // byte count is known for ContentLength.
                    using (MemoryStream postDataStream = new MemoryStream())
                    {
                        // FileShare.ReadWrite lets the file open even while another handle has it
                        // open for writing.
                        using (FileStream fileStream = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            //上传数据到Http
                            byte[] buffer = new byte[1024*4];
                            int bytesRead = 0;

                            string formdataTemplate = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}";
                            string header;
                            byte[] headerBytes;
                            if (data != null)
                            {
                                // Each key becomes its own form part; several values under one key
                                // are joined with commas by the NameValueCollection indexer.
                                foreach (string key in data.Keys)
                                {
                                    postDataStream.Write(beginBoundary, 0, beginBoundary.Length);

                                    header = string.Format(formdataTemplate, key, data[key]);
                                    headerBytes = encoding.GetBytes(header);
                                    postDataStream.Write(headerBytes, 0, headerBytes.Length);
                                }
                            }
                            string fileDataTemplate = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: application/octet-stream\r\n\r\n";

                            postDataStream.Write(beginBoundary, 0, beginBoundary.Length);
                            // The file part is always named file and carries only the file name,
                            // without its directory.
                            header = string.Format(fileDataTemplate, "file", Path.GetFileName(file));
                            headerBytes = encoding.GetBytes(header);
                            postDataStream.Write(headerBytes, 0, headerBytes.Length);

                           webRequest.ContentLength = postDataStream.Length + (uploadEnd - uploadStart + 1) + endBoundary.Length;

                            logger.Debug(string.Format("UploadFile:上传中...file={0},{1}/{2}, reuploadCount={3},uploadStart={4},uploadEnd={5}", file, uploadedCount, fileInfo.Length, reuploadCount, uploadStart, uploadEnd));
                            //上传文件
                            using (Stream s = webRequest.GetRequestStream())
                            {
                                //上传posted数据
                                postDataStream.Seek(0, SeekOrigin.Begin);
                                while ((bytesRead = postDataStream.Read(buffer, 0, buffer.Length)) != 0)
                                    s.Write(buffer, 0, bytesRead);

                                //上传文件数据
                                fileStream.Seek(uploadStart, SeekOrigin.Begin);
                                // Reading starts at the chunk offset and stops once this many
                                // bytes are sent or the file ends. Because chunks start at
                                // multiples of PartSize, each 4 KB read ends exactly on the chunk
                                // boundary.
                                Int64 tmpReadFileByte = uploadEnd - uploadStart + 1;

                                while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0)
                                {
                                    s.Write(buffer, 0, bytesRead);
                                    // The count grows per buffer, so progress is reported every 4
                                    // KB rather than once per chunk.
                                    uploadedCount += bytesRead;

                                    UploadProgress?.Invoke(uploadedCount*100/ fileInfo.Length);

                                    tmpReadFileByte -= bytesRead;
                                    if (tmpReadFileByte <= 0)
                                        break;
                                }
                                s.Write(endBoundary, 0, endBoundary.Length);
                            }
                        }
                    }

                    // An HTTP error status throws here and is handled by the outer catch as a
                    // retryable failure.
                    using (var response = (HttpWebResponse)webRequest.GetResponse())
                    {
                        using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                        {
                            try
                            {
                                // The body is URL-decoded before it is parsed as JSON.
                                strResp = HttpUtility.UrlDecode(sr.ReadToEnd());

                                logger.Debug(string.Format("UploadFile: 上传回复...file={0},resp={1}", file, strResp));

                                dynamic data1 = JsonConvert.DeserializeObject(strResp);
                                // A reply with upoadFlag false stops the whole upload and returns
                                // the server's text to the caller.
                                if (data1.upoadFlag == false)
                                {     
                                    logger.Error(string.Format("UploadFile: 某次上传服务器返回upoadFlag=false！json={0};file={1},{2}/{3};", strResp, file, uploadedCount, fileInfo.Length));
                                    return strResp;
                                }
                            }
                            catch (Exception e)
                            {
                                // Failures while reading or parsing the reply are not retried; the
                                // result holds state false, seek set to this chunk's offset, and
                                // the message.
                                logger.Error("上传文件：读取返回信息错误，" + strResp, e);
                                return JsonConvert.SerializeObject(new { state = false, seek = i, exMsg = e.Message });
                            }
                        }
                    }
                    // Success resets the retry counter and marks this chunk's bytes as confirmed.
                    reuploadCount = 0;
                    maybeUploadedCount_pre = uploadedCount;
                }
                catch (Exception ee)
                {
                    // Moving i back one part makes the loop increment land on the same chunk
                    // again, so each chunk gets three attempts in all. The third failure ends the
                    // upload with a state false result.
                    reuploadCount++;
                    if (reuploadCount <= 2)
                    {
                        i = i - PartSize;
                        uploadedCount = maybeUploadedCount_pre;
                        logger.Error(string.Format("UploadFile上传文件异常(file={0},{1}/{2}, reuploadCount={3})", file, uploadedCount, fileInfo.Length, reuploadCount), ee);
                        WebExceptionLogger(logger, ee, "上传文件异常网络回复:");
                        continue;
                    }
                    else
                    {
                        reuploadCount = 0;
                        logger.Error(string.Format("UploadFile上传文件异常(file={0},{1}/{2})", file, uploadedCount, fileInfo.Length), ee);
                        WebExceptionLogger(logger, ee, "上传文件异常网络回复:");
                        return JsonConvert.SerializeObject(new { state = false, seek = uploadStart, exMsg = ee.Message });
                    }
                }
            }

            // Reached only after every chunk has been accepted; strResp holds the last chunk's
            // decoded reply.
            logger.Debug("UploadFile: 上传成功，file=" + file);
            return strResp;
        }

        /// <summary>
        /// Posts paramStr as a form body and decodes the reply with the same encoding, UTF-8 by
        /// default. paramStr is sent unchanged, so any URL encoding is up to the caller.
        /// </summary>
        public string Post_WebClient(string uri, string paramStr, NameValueCollection headers = null, Encoding encoding = null, string username = null, string password = null)
        {
            if (encoding == null)
                encoding = Encoding.UTF8;

            WebClient wc = new WebClient();

            if (null != headers)
                wc.Headers.Add(headers);

            wc.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
            byte[] postData = encoding.GetBytes(paramStr);

            // Credentials are set two ways: the CredentialCache answers a server challenge, while
            // the Authorization header sends them with the first request. Both username and
            // password must be non-empty.
            if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
            {
                wc.Credentials = GetCredentialCache(uri, username, password);
                wc.Headers.Add("Authorization", GetAuthorization(username, password));
            }
            // UploadData throws WebException on an error status, so failures reach the caller as
            // exceptions, not return values.
            byte[] responseArray = wc.UploadData(uri, "POST", postData);

            return encoding.GetString(responseArray);
        }
        /// <summary>
        /// Sends a POST with no body and returns the reply read as UTF-8.
        /// </summary>
        public string Post_HttpWeb(string url, NameValueCollection headers = null)
        {

            string responseData = "";

            HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(url);

            if (null != headers)
                req.Headers.Add(headers);

            req.Method = "POST";

            using (StreamReader sr = new StreamReader(((HttpWebResponse)req.GetResponse()).GetResponseStream(), Encoding.UTF8))
            {

                responseData = sr.ReadToEnd();

            }


            return responseData;
        }
        public string Post_HttpWeb_0(string url, NameValueCollection headers = null)
        {

            string responseData = "";

            HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(url);
            // ServicePointManager applies this callback to the whole application domain, so it
            // stays in effect for later HTTPS requests too.
            ServicePointManager.ServerCertificateValidationCallback = 
                new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);

            if (null != headers)
                req.Headers.Add(headers);

            req.Method = "POST";
            // Declares the empty body explicitly.
            req.ContentLength = 0;

            using (StreamReader sr = new StreamReader(((HttpWebResponse)req.GetResponse()).GetResponseStream(), Encoding.UTF8))
            {

                responseData = sr.ReadToEnd();

            }


            return responseData;
        }

        private static bool CheckValidationResult(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        {
            // Accepts a server certificate only when there are no SSL policy errors.
            return errors == System.Net.Security.SslPolicyErrors.None;
        }


        /// <summary>
        /// Sends the same request as Post_WebClient, but the reply must be JSON. When its success
        /// field is true, the method returns the _sessionid4web_ response header; otherwise it
        /// returns null.
        /// </summary>
        public string PostLogin_WebClient(string uri, string paramStr, NameValueCollection headers = null, Encoding encoding = null, string username = null, string password = null)
        {
            if (encoding == null)
                encoding = Encoding.UTF8;

            WebClient wc = new WebClient();

            if (null != headers)
                wc.Headers.Add(headers);

            wc.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
            byte[] postData = encoding.GetBytes(paramStr);

            if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
            {
                wc.Credentials = GetCredentialCache(uri, username, password);
                wc.Headers.Add("Authorization", GetAuthorization(username, password));
            }
            byte[] responseArray = wc.UploadData(uri, "POST", postData);
              dynamic data1 = JsonConvert.DeserializeObject(encoding.GetString(responseArray));
            if (data1.success==true)             
                return wc.ResponseHeaders["_sessionid4web_"];

            return null;
        }

        /// <summary>
        /// Maps the Basic scheme for this URI to the given credentials; a relative uri makes the
        /// Uri constructor throw.
        /// </summary>
        private static CredentialCache GetCredentialCache(string uri, string username, string password)
        {
            return new CredentialCache{
                {new Uri(uri), "Basic", new NetworkCredential(username, password)}
            };
        }

        private static string GetAuthorization(string username, string password)
        {
            // For username user and password pass this yields Basic dXNlcjpwYXNz; ASCII encoding
            // turns any non-ASCII character into a question mark.
            string authorization = string.Format("{0}:{1}", username, password);

            return "Basic " + Convert.ToBase64String(new ASCIIEncoding().GetBytes(authorization));
        }

        /// <summary>
        /// Logs only WebException instances, adding the response URL and body to msg, and ignores
        /// other exceptions. A failure while reading the response, such as a missing response, is
        /// logged under its own message instead of thrown.
        /// </summary>
        public static void WebExceptionLogger(log4net.ILog logger, Exception ex, string msg = "")
        {
            try
            {
                if (ex is WebException) {
                    var wex = ex as WebException;
                    using (var resp = wex.Response)
                    using (var reader = new StreamReader(resp.GetResponseStream()))
                    {
                        var result = reader.ReadToEnd();
                        if(string.IsNullOrEmpty(msg))
                            msg =  "网络请求异常：url=" + resp.ResponseUri.AbsoluteUri + ", " + wex.Message + "\n" + result;
                        else
                            msg = msg + ": url=" + resp.ResponseUri.AbsoluteUri + ", " + wex.Message + "\n" + result;
                        logger.Error(msg, wex);
                    }
                }
            }
            catch (Exception er) {
                logger.Error("WebExceptionLogger Error", er);
            }
        }
    }
}
