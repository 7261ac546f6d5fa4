/*
 * Wraps HttpWebRequest and WebClient calls that download a file to disk, read a remote length,
 * post forms, log in and make GET requests, plus three near-identical chunked multipart uploaders.
 * Each uploader splits a file into 5 MiB segments and sends every segment as its own POST with a
 * Content-Range header. It parses the JSON reply after each segment and raises UploadProgress with
 * a running percentage. A segment that throws is retried up to twice, and every failure ends in a
 * JSON string with state false, so the caller can call again with an offset. Several methods
 * assign the static ServicePointManager certificate callback before sending, so that setting
 * applies to every HTTPS request in the process, not only to this instance.
 */
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using System.Security;
using Newtonsoft.Json;
using System.Threading.Tasks;
using IxvoRix.Entity;
using jaltatro.HelpWindows;
namespace IxvoRix
{
    //http辅助类
    public class HttpUtilize
    {
        /// <summary>
        /// One logger shared by all methods; errors and the per-segment debug lines of the
        /// uploaders go here.
        /// </summary>
        private log4net.ILog logger = log4net.LogManager.GetLogger("HttpUtilize");
        /// <summary>
        /// Raised on whatever thread called the upload method, once at the start and once per 4 KiB
        /// block written, with bytes sent * 100 / file length in integer division.
        /// </summary>
        public event WebTransProgress UploadProgress;
        public event WebTransProgress DownloadProgress;
        #region 下载
        /// <summary>
        /// Streams the body to filename in 4 KiB reads and returns true only when no exception
        /// occurred and the bytes written exactly match Content-Length. Example: a 10,000-byte
        /// length consumed as 4096 + 4096 + 1808 reaches zero and returns true. When the server
        /// sends no length, ContentLength is -1, the counter goes further negative and the method
        /// returns false even though the file was written. Any exception is logged and yields
        /// false, and FileMode.Create may have left a partial file on disk.
        /// </summary>
        public bool DownloadFile(string url, string filename)
        {
            long contentLength = 0;
            int readSize = 0;
            try
            {
                // The certificate callback is assigned after the request is created but before
                // GetResponse opens the connection; because ServicePointManager is static, this
                // replaces any callback installed elsewhere in the program.
                HttpWebRequest request = HttpWebRequest.Create(url) as HttpWebRequest;
                //设置https验证方式
                System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);
                //设置超时时间
                request.Timeout = 3600000; // millisec resp.GetResponseStream()).ReadTimeout超时间 设置大些，防止文件没有下载完成

                byte[] bArr = new byte[4096];
                using (HttpWebResponse resp = request.GetResponse() as HttpWebResponse)
                    using (Stream stream = resp.GetResponseStream())
                        using (FileStream fs = new FileStream(filename, FileMode.Create))//文件保存
                        {
                            // Counts down from the advertised length, so zero after the loop means
                            // exactly the advertised number of bytes arrived.
                            contentLength = resp.ContentLength;
                            fs.Seek(0, SeekOrigin.Begin);
                            while ((readSize = stream.Read(bArr, 0, bArr.Length)) > 0)
                            {
                                fs.Write(bArr, 0, readSize);
                                contentLength -= readSize;

                            }
                        }
            }
            catch (Exception ex)
            {
                logger.Error("下载文件异常" + url, ex);
                return false;
            }
            // A connection that closes early without an exception leaves a positive remainder,
            // which also returns false.
            if (contentLength != 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends an ordinary GET (the default method) only to read the Content-Length header, then
        /// disposes the response without reading the body. It returns 0 on any exception and -1
        /// when the server omits the length, so callers should treat any value at or below zero as
        /// unknown.
        /// </summary>
        public long GetDownFileLength(string url)
        {
            long contentLength = 0;
            try
            {
                HttpWebRequest request = HttpWebRequest.Create(url) as HttpWebRequest;
                //设置https验证方式
                System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);
                using (HttpWebResponse resp = request.GetResponse() as HttpWebResponse)
                {
                    contentLength = resp.ContentLength;
                }
            }
            catch (Exception)
            {

            }
            return contentLength;
        }
        #endregion
        #region 大文件上传
        /// <summary>
        /// Resumable upload: rounds uploadedsize down to a 5 MiB boundary and sends each segment
        /// from there as a separate multipart POST. It returns the decoded reply of the final
        /// segment on success. If a segment's JSON has upoadFlag false, it returns that reply as
        /// is. On failure, or when v.IsStop halts it, it returns a serialized {state, uploadedsize,
        /// message} object. Only v.IsStop is read from v, and encoding must not be null because it
        /// encodes the form parts.
        /// </summary>
        public string UploadFile(VideoInfoEntity v, string url, string file, long uploadedsize, NameValueCollection headers, NameValueCollection data, Encoding encoding)//大文件上传
        {
            //时间戳
            string fileFormDataBoundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
            //请求头部信息
            byte[] boundaryBytes = Encoding.ASCII.GetBytes("\r\n--" + fileFormDataBoundary + "\r\n");
            // The leading CRLF of the opening boundary ends the previous part's content, and the
            // closing form adds "--" to end the body. The boundary is computed once per call, so
            // every segment request reuses it.
            byte[] endBoundaryBytes = Encoding.ASCII.GetBytes("\r\n--" + fileFormDataBoundary + "--\r\n");
            // 5 MiB is 5,242,880 bytes, an exact multiple of the 4 KiB copy buffer, so a full
            // segment is sent in exactly 1280 reads and resumeSize lands exactly on zero.
            long bufferLen = 1024 * 1024 * 5; // 5M分割
            long _segmentStart = 0;
            long _segmentEnd = 0;
            long haveUploaded = 0; //已经上传的文件长度
            long tempUploaded = 0;
            // Returned as is only when the loop body never runs; otherwise a server reply or a
            // state-false object replaces it.
            string result = "{state = false}";
            // The length is read once here, so growth of the file during the upload is ignored.
            // FileInfo.Length throws FileNotFoundException for a missing file before any request
            // is sent.
            FileInfo fi = new FileInfo(file); //可支持单个文件最大4G
            // An offset at or past the end, such as one left over from a finished upload, restarts
            // from zero instead of sending nothing.
            if (uploadedsize >= fi.Length)
            {
                uploadedsize = 0;
            }
            int reuploadCount = 0;
            // Example: uploadedsize 12,000,000 gives 12,000,000 / 5,242,880 = 2 whole segments, so
            // the upload resumes at 10,485,760 and resends the partly sent third segment. For a
            // 12,582,912-byte file, the first progress report is 10,485,760 * 100 / 12,582,912 =
            // 83.
            haveUploaded = haveUploaded + (uploadedsize / bufferLen) * bufferLen;
            // tempUploaded is the checkpoint of bytes covered by segments whose reply was
            // accepted; a failed attempt rolls haveUploaded back to it so progress doesn't count
            // resent bytes twice.
            tempUploaded = haveUploaded;
            if (UploadProgress != null)
            {
                UploadProgress(haveUploaded * 100 / fi.Length);
            }
            // Declared outside the loop so the catch block can reach the watcher task of the
            // current segment.
            Task closeTask = null;
            for (long i = (uploadedsize / bufferLen) * bufferLen; i < fi.Length; i += bufferLen)
            {

                // A new request is needed for each segment because an HttpWebRequest can't be
                // reused after its response.
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                request.ContentType = "multipart/form-data;charset=utf-8;boundary=" + fileFormDataBoundary;
                request.Method = "POST";
                _segmentStart = i;
                // Example for the last segment: with a length of 12,582,912 and i = 10,485,760, i
                // + bufferLen is not below the length, so the end is 12,582,911, the header reads
                // "bytes 10485760-12582911/12582912" and 2,097,152 bytes are sent.
                if (i + bufferLen < fi.Length)
                {
                    _segmentEnd = _segmentStart + bufferLen - 1;
                }
                else
                {
                    _segmentEnd = fi.Length - 1;
                }

                //增加Range头信息
                string rangeHeader = string.Format("bytes {0}-{1}/{2}", _segmentStart, _segmentEnd, fi.Length);
                // Per the Content-Range convention, this tells the receiver where the bytes in
                // this body sit within the whole file; the multipart body itself carries only this
                // segment.
                request.Headers.Add("Content-Range", rangeHeader);
 
                request.KeepAlive = true;
                request.Credentials = CredentialCache.DefaultCredentials;
                // With write buffering off, the body goes straight to the connection, so the
                // declared ContentLength must equal the number of bytes actually written.
                request.AllowWriteStreamBuffering = false;
                request.Timeout = 600000; // millisec

                if (headers != null)
                {
                    // Caller headers are added after Content-Range; adding a restricted header
                    // such as Content-Type through this collection throws an ArgumentException
                    // from the framework.
                    request.Headers.Add(headers);
                }
                try
                {

                    // The form fields and the file part header are assembled in memory first so
                    // that their exact byte count is known before ContentLength is set.
                    using (MemoryStream memStream = new MemoryStream())
                    {
                        // The file is reopened for each segment with FileShare.ReadWrite, so the
                        // open doesn't fail while another handle still has the file open for
                        // writing; the using block closes it after the segment.
                        using (FileStream fs = System.IO.File.Open(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            byte[] buffer = new byte[4 * 1024];
                            int read = 0;
                            //写入表单project数据
                            string formdataTemplate = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}";
                            if (data != null)
                            {
                                // Each field is written as boundary, Content-Disposition line,
                                // blank line and value; the next boundary's leading CRLF ends the
                                // value.
                                foreach (string key in data.Keys)
                                {
                                    memStream.Write(boundaryBytes, 0, boundaryBytes.Length);
                                    string formitem = string.Format(formdataTemplate, key, data[key]);
                                    byte[] formitembytes = encoding.GetBytes(formitem);
                                    memStream.Write(formitembytes, 0, formitembytes.Length);
                                }
                            }

                            //写入文件信息
                            string headerTemplate = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: application/octet-stream\r\n\r\n";
                            
                            memStream.Write(boundaryBytes, 0, boundaryBytes.Length);
                            // The file part is always named "file" and carries only the file name,
                            // not the directory. The caller's encoding is used, so a non-ASCII
                            // name is sent in that encoding.
                            var fileHeader = string.Format(headerTemplate, "file", Path.GetFileName(file));
                            var fileHeaderBytes = encoding.GetBytes(fileHeader);
                            memStream.Write(fileHeaderBytes, 0, fileHeaderBytes.Length);

                            // Total = in-memory prologue + segment length + closing boundary.
                            // Example: a 300-byte prologue, a full 5,242,880-byte segment and a
                            // 50-byte closing boundary declare 5,243,230 bytes.
                            request.ContentLength = memStream.Length + (_segmentEnd - _segmentStart + 1) + endBoundaryBytes.Length;
                            logger.Debug(string.Format("UploadFile:上传中...file={0},{1}/{2}, reuploadCount={3},uploadStart={4},uploadEnd={5}", file, haveUploaded, fi.Length, reuploadCount, _segmentStart, _segmentEnd));
                            using (Stream requestStream = request.GetRequestStream())
                            {

                                // Writing left the position at the end, so the memory stream must
                                // be rewound before it is copied into the request.
                                memStream.Seek(0, SeekOrigin.Begin);
                                while ((read = memStream.Read(buffer, 0, buffer.Length)) != 0)
                                {
                                    requestStream.Write(buffer, 0, read);
                                }

                                // The file position is set to the segment start on every attempt,
                                // including retries, so a resent segment always begins at the
                                // right byte.
                                fs.Seek(_segmentStart, SeekOrigin.Begin);
                                long resumeSize = _segmentEnd - _segmentStart + 1;//最后上传剩余长度
                                while ((read = fs.Read(buffer, 0, buffer.Length)) != 0)
                                {
                                    requestStream.Write(buffer, 0, read);
                                    // Counts bytes handed to the request stream, not bytes
                                    // confirmed by the server; tempUploaded keeps the confirmed
                                    // figure.
                                    haveUploaded += read;
                                    if (UploadProgress != null)
                                    {
                                        UploadProgress(haveUploaded * 100 / fi.Length);
                                    }
                                    resumeSize = resumeSize - read;
                                    // Checking IsStop here stops the copy midway; the body then
                                    // falls short of ContentLength, and closing the unbuffered
                                    // request stream raises a WebException that lands in the outer
                                    // catch, where the IsStop branch returns the stop result.
                                    if (resumeSize <= 0 || v.IsStop)
                                    {
                                        break;
                                    }
                                }
                                requestStream.Write(endBoundaryBytes, 0, endBoundaryBytes.Length);
                            }
                        }
                    }

                    // Once the body is sent, a background task checks IsStop once. If the flag is
                    // set, it waits 100 ms and aborts the request, which makes the pending
                    // GetResponse throw so the stop path can return. A stop requested after the
                    // task has checked doesn't abort this segment.
                    closeTask = Task.Factory.StartNew(() => {

                        if (v.IsStop)
                        {
                            System.Threading.Thread.Sleep(100);
                            request.Abort();
                        }
                    });
                    // GetResponse throws a WebException for error status codes, so those segments
                    // take the retry path in the outer catch.
                    using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                    using (StreamReader sr = new System.IO.StreamReader(response.GetResponseStream()))
                    {
                        try
                        {
                            // The reply is URL-decoded before JSON parsing, so percent-encoded
                            // characters in the body become plain text first.
                            result = System.Web.HttpUtility.UrlDecode(sr.ReadToEnd());
                            logger.Debug("UploadFile: 上传回复...file=" + file + ",resp=" + result);
                            dynamic js = JsonConvert.DeserializeObject(result);
                            // A reply that flags failure ends the whole upload at once and returns
                            // that JSON without a retry.
                            if (js.upoadFlag == false)
                            {
                                logger.Error(string.Format("UploadFile: 某次上传服务器返回upoadFlag=false！json={0};file={1},{2}/{3};", result, file, haveUploaded, fi.Length));
                                return result;
                            }

                        }
                        catch(Exception ex1)
                        {
                            // A reply that can't be read or parsed isn't retried; the result
                            // reports i, the start of the segment whose reply failed, as
                            // uploadedsize.
                            if (v.IsStop)
                            {
                                logger.Error("暂停上传A:" + ex1.Message, ex1);
                            }
                            else
                            {
                                logger.Error("上传文件：读取返回信息错误，" + result, ex1);
                            }

                            var bufferInfo = new { state = false, uploadedsize = i, message = ex1.Message };
                            return JsonConvert.SerializeObject(bufferInfo);
                        }
                    }
                    // Success resets the retry counter, so each segment gets its own retries, and
                    // moves the confirmed checkpoint forward.
                    reuploadCount = 0;
                    tempUploaded = haveUploaded;
                    if (closeTask != null && closeTask.IsCompleted)
                    {
                        closeTask.Dispose();
                    }
                }
                catch (Exception ex2)
                {
                    if (closeTask != null && closeTask.IsCompleted)
                    {
                        closeTask.Dispose();
                    }
                    // Every exception from building, sending or reading the segment is logged
                    // through the shared helper before deciding between stop, retry and giving up.
                    jaltatro.HelpWindows.HttpUtilize.WebExceptionLogger(logger, ex2, "上传文件网络错误");
                    
                    // When stopped, the result reports i, the start of the interrupted segment, as
                    // the offset to resume from.
                    if (v.IsStop)
                    {
                        logger.Error("暂停上传B:" + ex2.Message, ex2);
                        var bufferInfo = new { state = false, uploadedsize = i, message = ex2.Message };
                        return JsonConvert.SerializeObject(bufferInfo);
                    }
                    else
                    {
                        // Counter values 1 and 2 retry, and the third consecutive failure of the
                        // same segment gives up, so a segment gets at most three attempts.
                        reuploadCount++;
                        if (reuploadCount <= 2)
                        {
                            haveUploaded = tempUploaded;
                            // If the failing segment is the last one (at most 5 MiB remaining), i
                            // becomes -bufferLen so the loop increment brings it to 0 and the
                            // whole file is sent again from the first segment. Otherwise, stepping
                            // back one segment makes the increment repeat the same segment.
                            if (fi.Length - haveUploaded <= bufferLen)
                            {
                                //最后一块的话，重传参数是实际值
                                i = 0;//从头开始传过
                                i -= bufferLen;
                                logger.Error("UploadFile上传文件异常: 最后一个片段上传异常，需要全部重传(file=" + file + ")");
                            }
                            else
                            {
                                i -= bufferLen;
                            }
                            logger.Error(string.Format("UploadFile上传文件异常(file={0},{1}/{2}, reuploadCount={3})", file, haveUploaded, fi.Length, reuploadCount), ex2);
                            // Example: a failure at i = 5,242,880 in a 20 MiB file sets i to 0,
                            // and the increment brings it back to 5,242,880, retrying that
                            // segment.
                            continue;
                        }
                        else
                        {
                            i -= bufferLen;
                            reuploadCount = 0;
                            logger.Error(string.Format("UploadFile上传文件异常(file={0},{1}/{2})", file, haveUploaded, fi.Length), ex2);
                            var bufferInfo = new { state = false, uploadedsize = i, message = ex2.Message };
                            // Gives up after the retries are spent and hands the caller a
                            // state-false object with a position and the exception message.
                            return JsonConvert.SerializeObject(bufferInfo);
                        }
                    }
                }
            }//end for
            // Reached only after every segment's reply was accepted; result holds the decoded
            // reply of the final segment.
            logger.Debug("UploadFile: 上传成功，file=" + file);
            return result;
        }
        #endregion
        #region 上传图片
        /// <summary>
        /// Same segmented upload as UploadFile, with the file part named "file", but it has no stop
        /// flag and no abort task. A failing last segment is retried on its own instead of
        /// restarting the whole file. The result takes the same three forms.
        /// </summary>
        public string UploadFileImg(string url, string file, long uploadedsize, NameValueCollection headers, NameValueCollection data, Encoding encoding)//大文件上传
        {
            //时间戳
            string fileFormDataBoundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
            //请求头部信息
            byte[] boundaryBytes = Encoding.ASCII.GetBytes("\r\n--" + fileFormDataBoundary + "\r\n");
            byte[] endBoundaryBytes = Encoding.ASCII.GetBytes("\r\n--" + fileFormDataBoundary + "--\r\n");
            long bufferLen = 1024 * 1024 * 5; //5M分割
            long _segmentStart = 0;
            long _segmentEnd = 0;
            long haveUploaded = 0; //已经上传的文件长度
            long tempUploaded = 0;
            string result = "{state = false}";
            FileInfo fi = new FileInfo(file); //可支持单个文件最大4G
            // As in UploadFile, an offset at or past the end restarts from zero, and the start is
            // rounded down to a 5 MiB boundary.
            if (uploadedsize >= fi.Length)
            {
                uploadedsize = 0;
            }
            int reuploadCount = 0;
            haveUploaded = haveUploaded + (uploadedsize / bufferLen) * bufferLen;
            tempUploaded = haveUploaded;
            if (UploadProgress != null)
            {
                UploadProgress(haveUploaded * 100 / fi.Length);
            }
            for (long i = (uploadedsize / bufferLen) * bufferLen; i < fi.Length; i += bufferLen)
            {

                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                request.ContentType = "multipart/form-data;charset=utf-8;boundary=" + fileFormDataBoundary;
                request.Method = "POST";
                _segmentStart = i;
                if (i + bufferLen < fi.Length)
                {
                    _segmentEnd = _segmentStart + bufferLen - 1;
                }
                else
                {
                    _segmentEnd = fi.Length - 1;
                }

                //增加Range头信息
                string rangeHeader = string.Format("bytes {0}-{1}/{2}", _segmentStart, _segmentEnd, fi.Length);
                request.Headers.Add("Content-Range", rangeHeader);
                request.KeepAlive = true;
                request.Credentials = CredentialCache.DefaultCredentials;
                request.AllowWriteStreamBuffering = false;
                request.Timeout = 600000; // millisec

                if (headers != null)
                {
                    request.Headers.Add(headers);
                }
                try
                {

                    using (MemoryStream memStream = new MemoryStream())
                    {
                        using (FileStream fs = System.IO.File.Open(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            byte[] buffer = new byte[4 * 1024];
                            int read = 0;
                            //写入表单project数据
                            string formdataTemplate = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}";
                            if (data != null)
                            {
                                foreach (string key in data.Keys)
                                {
                                    memStream.Write(boundaryBytes, 0, boundaryBytes.Length);
                                    string formitem = string.Format(formdataTemplate, key, data[key]);
                                    byte[] formitembytes = encoding.GetBytes(formitem);
                                    memStream.Write(formitembytes, 0, formitembytes.Length);
                                }
                            }

                            //写入文件信息
                            string headerTemplate = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: application/octet-stream\r\n\r\n";
                         
                            memStream.Write(boundaryBytes, 0, boundaryBytes.Length);
                            var fileHeader = string.Format(headerTemplate, "file", Path.GetFileName(file));
                            var fileHeaderBytes = encoding.GetBytes(fileHeader);
                            memStream.Write(fileHeaderBytes, 0, fileHeaderBytes.Length);

                            // The declared length must match the prologue, segment and closing
                            // boundary exactly, because write buffering is off.
                            request.ContentLength = memStream.Length + (_segmentEnd - _segmentStart + 1) + endBoundaryBytes.Length;
                            logger.Debug(string.Format("UploadFile:上传中...file={0},{1}/{2}, reuploadCount={3},uploadStart={4},uploadEnd={5}",file,haveUploaded,fi.Length,reuploadCount,_segmentStart,_segmentEnd));
                            using (Stream requestStream = request.GetRequestStream())
                            {
                                memStream.Seek(0, SeekOrigin.Begin);
                                while ((read = memStream.Read(buffer, 0, buffer.Length)) != 0)
                                {
                                    requestStream.Write(buffer, 0, read);
                                }
                                //写入文件
                                fs.Seek(_segmentStart, SeekOrigin.Begin);
                                long resumeSize = _segmentEnd - _segmentStart + 1;//最后上传剩余长度
                                while ((read = fs.Read(buffer, 0, buffer.Length)) != 0)
                                {
                                    requestStream.Write(buffer, 0, read);
                                    haveUploaded += read;
                                    if (UploadProgress != null)
                                    {
                                        UploadProgress(haveUploaded * 100 / fi.Length);
                                    }
                                    resumeSize = resumeSize - read;
                                    // With no stop flag, the copy ends only when the segment is
                                    // complete or the file runs out.
                                    if (resumeSize <= 0)
                                    {
                                        break;
                                    }
                                }
                                requestStream.Write(endBoundaryBytes, 0, endBoundaryBytes.Length);
                            }
                        }
                    }

                    using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                    using (StreamReader sr = new System.IO.StreamReader(response.GetResponseStream()))
                    {
                        try
                        {
                            result = System.Web.HttpUtility.UrlDecode(sr.ReadToEnd());
                            logger.Debug("UploadFile: 上传回复...file=" + file + ",resp=" + result);
                            dynamic js = JsonConvert.DeserializeObject(result);

                            // A reply flagging failure returns immediately and isn't retried.
                            if (js.upoadFlag == false)
                            {
                                logger.Error(string.Format("UploadFile: 某次上传服务器返回upoadFlag=false！json={0};file={1},{2}/{3};", result, file, haveUploaded, fi.Length));
                                return result;
                            }

                        }
                        catch (Exception ex1)
                        {
                            // An unreadable or non-JSON reply ends the upload with uploadedsize
                            // set to the start of the current segment.
                            logger.Error("上传文件：读取返回信息错误，" + result,ex1);
                            var bufferInfo = new { state = false, uploadedsize = i, message = ex1.Message };
                            return JsonConvert.SerializeObject(bufferInfo);
                        }
                    }
                    reuploadCount = 0;
                    tempUploaded = haveUploaded;

                }
                catch (Exception ex2)
                {
                    jaltatro.HelpWindows.HttpUtilize.WebExceptionLogger(logger, ex2, "上传文件网络异常");
                    reuploadCount++;
                    if (reuploadCount <= 2)
                    {
                        // Unlike UploadFile, every failing segment, including the last, steps back
                        // one segment so the increment retries it in place, and haveUploaded
                        // returns to the checkpoint.
                        i -= bufferLen;
                        haveUploaded = tempUploaded;
                        logger.Error(string.Format("UploadFile上传文件异常(file={0},{1}/{2}, reuploadCount={3})", file, haveUploaded, fi.Length, reuploadCount), ex2);
                        continue;
                    }
                    else
                    {
                        i -= bufferLen;
                        reuploadCount = 0;
                        logger.Error(string.Format("UploadFile上传文件异常(file={0},{1}/{2})", file, haveUploaded, fi.Length), ex2);
                        var bufferInfo = new { state = false, uploadedsize = i, message = ex2.Message };
                        return JsonConvert.SerializeObject(bufferInfo);
                    }
                }
            }//end for
            // Reached only when every segment's reply was accepted; result holds the final
            // segment's decoded reply.
            logger.Debug("UploadFile: 上传成功，file=" + file);
            return result;
        }
        #endregion
        #region 附件方式上传图片
        /// <summary>
        /// Identical to UploadFileImg except that the file part is named "attachment"; segmenting,
        /// headers, retries and return values are unchanged.
        /// </summary>
        public string EvnetecUploadFileImg(string url, string file, long uploadedsize, NameValueCollection headers, NameValueCollection data, Encoding encoding)//大文件上传
        {
            //时间戳
            string fileFormDataBoundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
            //请求头部信息
            byte[] boundaryBytes = Encoding.ASCII.GetBytes("\r\n--" + fileFormDataBoundary + "\r\n");
            byte[] endBoundaryBytes = Encoding.ASCII.GetBytes("\r\n--" + fileFormDataBoundary + "--\r\n");
            long bufferLen = 1024 * 1024 * 5; //5M分割
            long _segmentStart = 0;
            long _segmentEnd = 0;
            long haveUploaded = 0; //已经上传的文件长度
            long tempUploaded = 0;
            string result = "{state = false}";
            FileInfo fi = new FileInfo(file); //可支持单个文件最大4G
            if (uploadedsize >= fi.Length)
            {
                uploadedsize = 0;
            }
            int reuploadCount = 0;
            haveUploaded = haveUploaded + (uploadedsize / bufferLen) * bufferLen;
            tempUploaded = haveUploaded;
            if (UploadProgress != null)
            {
                UploadProgress(haveUploaded * 100 / fi.Length);
            }
            for (long i = (uploadedsize / bufferLen) * bufferLen; i < fi.Length; i += bufferLen)
            {

                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                request.ContentType = "multipart/form-data;charset=utf-8;boundary=" + fileFormDataBoundary;
                request.Method = "POST";
                _segmentStart = i;
                if (i + bufferLen < fi.Length)
                {
                    _segmentEnd = _segmentStart + bufferLen - 1;
                }
                else
                {
                    _segmentEnd = fi.Length - 1;
                }

                //增加Range头信息
                string rangeHeader = string.Format("bytes {0}-{1}/{2}", _segmentStart, _segmentEnd, fi.Length);
                request.Headers.Add("Content-Range", rangeHeader);
                request.KeepAlive = true;
                request.Credentials = CredentialCache.DefaultCredentials;
                request.AllowWriteStreamBuffering = false;
                request.Timeout = 600000; // millisec

                if (headers != null)
                {
                    request.Headers.Add(headers);
                }
                try
                {

                    using (MemoryStream memStream = new MemoryStream())
                    {
                        using (FileStream fs = System.IO.File.Open(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            byte[] buffer = new byte[4 * 1024];
                            int read = 0;
                            //写入表单project数据
                            string formdataTemplate = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}";
                            if (data != null)
                            {
                                foreach (string key in data.Keys)
                                {
                                    memStream.Write(boundaryBytes, 0, boundaryBytes.Length);
                                    string formitem = string.Format(formdataTemplate, key, data[key]);
                                    byte[] formitembytes = encoding.GetBytes(formitem);
                                    memStream.Write(formitembytes, 0, formitembytes.Length);
                                }
                            }

                            //写入文件信息
                            string headerTemplate = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: application/octet-stream\r\n\r\n";
                            
                            memStream.Write(boundaryBytes, 0, boundaryBytes.Length);
                            // The part name "attachment" is the only difference from
                            // UploadFileImg.
                            var fileHeader = string.Format(headerTemplate, "attachment", Path.GetFileName(file));
                            var fileHeaderBytes = encoding.GetBytes(fileHeader);
                            memStream.Write(fileHeaderBytes, 0, fileHeaderBytes.Length);
                            request.ContentLength = memStream.Length + (_segmentEnd - _segmentStart + 1) + endBoundaryBytes.Length;
                            logger.Debug(string.Format("UploadFile:上传中...file={0},{1}/{2}, reuploadCount={3},uploadStart={4},uploadEnd={5}", file, haveUploaded, fi.Length, reuploadCount, _segmentStart, _segmentEnd));
                            using (Stream requestStream = request.GetRequestStream())
                            {
                                memStream.Seek(0, SeekOrigin.Begin);
                                while ((read = memStream.Read(buffer, 0, buffer.Length)) != 0)
                                {
                                    requestStream.Write(buffer, 0, read);
                                }
                                //写入文件
                                fs.Seek(_segmentStart, SeekOrigin.Begin);
                                long resumeSize = _segmentEnd - _segmentStart + 1;//最后上传剩余长度
                                while ((read = fs.Read(buffer, 0, buffer.Length)) != 0)
                                {
                                    requestStream.Write(buffer, 0, read);
                                    haveUploaded += read;
                                    if (UploadProgress != null)
                                    {
                                        UploadProgress(haveUploaded * 100 / fi.Length);
                                    }
                                    resumeSize = resumeSize - read;
                                    if (resumeSize <= 0)
                                    {
                                        break;
                                    }
                                }
                                requestStream.Write(endBoundaryBytes, 0, endBoundaryBytes.Length);
                            }
                        }
                    }

                    using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                    using (StreamReader sr = new System.IO.StreamReader(response.GetResponseStream()))
                    {
                        try
                        {
                            result = System.Web.HttpUtility.UrlDecode(sr.ReadToEnd());
                            logger.Debug("UploadFile: 上传回复...file=" + file + ",resp=" + result);
                            dynamic js = JsonConvert.DeserializeObject(result);

                            // As in the other uploaders, a reply flagging failure returns at once
                            // without a retry.
                            if (js.upoadFlag == false)
                            {
                                logger.Error(string.Format("UploadFile: 某次上传服务器返回upoadFlag=false！json={0};file={1},{2}/{3};", result, file, haveUploaded, fi.Length));
                                return result;
                            }

                        }
                        catch (Exception ex1)
                        {
                            logger.Error("上传文件：读取返回信息错误，" + result, ex1);
                            var bufferInfo = new { state = false, uploadedsize = i, message = ex1.Message };
                            return JsonConvert.SerializeObject(bufferInfo);
                        }
                    }
                    reuploadCount = 0;
                    tempUploaded = haveUploaded;

                }
                catch (Exception ex2)
                {
                    jaltatro.HelpWindows.HttpUtilize.WebExceptionLogger(logger, ex2, "上传文件网络异常");
                    reuploadCount++;
                    if (reuploadCount <= 2)
                    {
                        // A failing segment, including the last one, is retried in place with
                        // progress rolled back to the checkpoint.
                        i -= bufferLen;
                        haveUploaded = tempUploaded;
                        logger.Error(string.Format("UploadFile上传文件异常(file={0},{1}/{2}, reuploadCount={3})", file, haveUploaded, fi.Length, reuploadCount), ex2);
                        continue;
                    }
                    else
                    {
                        i -= bufferLen;
                        reuploadCount = 0;
                        logger.Error(string.Format("UploadFile上传文件异常(file={0},{1}/{2})", file, haveUploaded, fi.Length), ex2);
                        var bufferInfo = new { state = false, uploadedsize = i, message = ex2.Message };
                        return JsonConvert.SerializeObject(bufferInfo);
                    }
                }
            }//end for
            logger.Debug("UploadFile: 上传成功，file=" + file);
            return result;
        }

        /// <summary>
        /// 上传文件
        /// </summary>
        /// <param name="address"></param>
        /// <param name="files"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public byte[] EvnetecUploadFiles(string address, IEnumerable<BjyFileEntity> files, NameValueCollection values)
        {
            // Sends all values and files in a single multipart POST without setting ContentLength,
            // so HttpWebRequest buffers the whole body in memory before sending. It returns the
            // raw response bytes. values must not be null. Each file's Stream is copied from its
            // current position and isn't closed here. No certificate callback is assigned, so
            // whatever callback is currently installed applies.
            var request = WebRequest.Create(address);
            request.Method = "POST";
            // Ticks are formatted as invariant hex. The header carries the bare boundary, while
            // body lines need the "--" prefix, which is added only after ContentType is set.
            var boundary = "---------------------------" + System.DateTime.Now.Ticks.ToString("x", System.Globalization.NumberFormatInfo.InvariantInfo);
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            boundary = "--" + boundary;

            using (var requestStream = request.GetRequestStream())
            {
                // 写入键值对参数
                /*
                 * 文件上传时发送的信息格式如下：
                 * 
                 * --AaB03x
                 * content-disposition: form-data; name="field1"
                 * Joe Blow
                 * --AaB03x
                 * content-disposition: form-data; name="pics"; filename="file1.txt"
                 * Content-Type: text/plain
                 * 
                 * ... contents of file1.txt ...
                 * --AaB03x--
                 */
                foreach (string key in values.Keys)
                {
                    // Each value part is written as the boundary line, a header line, a blank
                    // line, and then the value in UTF-8 followed by a newline; field names are
                    // encoded as ASCII.
                    var buffer = Encoding.ASCII.GetBytes(boundary + Environment.NewLine);
                    requestStream.Write(buffer, 0, buffer.Length);
                    buffer = Encoding.ASCII.GetBytes(string.Format("Content-Disposition: form-data; name=\"{0}\"{1}{1}", key, Environment.NewLine));
                    requestStream.Write(buffer, 0, buffer.Length);
                    buffer = Encoding.UTF8.GetBytes(values[key] + Environment.NewLine);
                    requestStream.Write(buffer, 0, buffer.Length);
                }

                // 写入文件
                foreach (var file in files)
                {
                    byte[] buffer = Encoding.ASCII.GetBytes(boundary + Environment.NewLine);
                    requestStream.Write(buffer, 0, buffer.Length);
                    // The file header is UTF-8 encoded, so a non-ASCII file name is sent as UTF-8
                    // bytes.
                    buffer = Encoding.UTF8.GetBytes(string.Format("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"{2}", file.Name, file.Filename, Environment.NewLine));
                    requestStream.Write(buffer, 0, buffer.Length);
                    buffer = Encoding.ASCII.GetBytes(string.Format("Content-Type: ss{0}{1}{1}", file.ContentType, Environment.NewLine));
                    requestStream.Write(buffer, 0, buffer.Length);
                    buffer = Encoding.ASCII.GetBytes(string.Format("Content-Type: sss{0}{1}", file.ContentType, Environment.NewLine));
                    requestStream.Write(buffer, 0, buffer.Length);
                    // CopyTo reads from the stream's current position to its end, so a stream
                    // already read to its end contributes no bytes.
                    file.Stream.CopyTo(requestStream);
                    buffer = Encoding.ASCII.GetBytes(Environment.NewLine);
                    requestStream.Write(buffer, 0, buffer.Length);
                }

                // The closing delimiter is "--boundary--" with no trailing newline.
                var boundaryBuffer = Encoding.ASCII.GetBytes(boundary + "--");
                requestStream.Write(boundaryBuffer, 0, boundaryBuffer.Length);
            }

            // Error status codes throw from GetResponse and reach the caller; a successful body is
            // collected in memory and returned as a byte array.
            using (var response = request.GetResponse())
            using (var responseStream = response.GetResponseStream())
            using (var stream = new MemoryStream())
            {
                responseStream.CopyTo(stream);
                return stream.ToArray();
            }
        }

        #endregion
        #region WebClient 方式Post

        /// <summary>
        /// Posts paramStr as a URL-encoded form body in the given encoding (UTF-8 by default) and
        /// decodes the reply with the same encoding. Exceptions, including those for error status
        /// codes, reach the caller. When both username and password are non-empty, Basic
        /// credentials are supplied both through a credential cache and as a preemptive
        /// Authorization header, so the first request already carries them.
        /// </summary>
        public string Post_WebClient(string uri, string paramStr, NameValueCollection headers = null, Encoding encoding = null, string username = null, string password = null)
        {
            if (encoding == null)
            {
                encoding = Encoding.UTF8;//设置默认编码方式
            }
            string result = string.Empty;
            System.Net.WebClient wc = new WebClient();
            //设置https验证方式
            System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);

            //添加请求头
            if (headers != null)
            {
                // Caller headers go in first; WebHeaderCollection.Add appends to an existing name,
                // so a caller-supplied Accept is combined with the fixed value added next.
                wc.Headers.Add(headers);
            }
            wc.Headers.Add("Accept", "*/*");
            wc.Headers.Add("Content-Type", "application/x-www-form-urlencoded");

            //post参数
            byte[] postData = encoding.GetBytes(paramStr);

            //http认证
            if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
            {
                wc.Credentials = GetCredentialCache(uri, username, password);
                wc.Headers.Add("Authorization", GetAuthorization(username, password));
            }
            //发送请求
            byte[] responseData = wc.UploadData(uri, "POST", postData);
            return encoding.GetString(responseData);
        }

        /// <summary>
        /// Makes the same post as Post_WebClient without the Accept header, then parses the reply
        /// as JSON. It returns the _sessionid4web_ response header when success is true and null
        /// otherwise. A missing header also yields null, so callers see null both for a rejected
        /// login and for a session id that wasn't sent.
        /// </summary>
        public string PostLogin_WebClient(string uri, string paramStr, NameValueCollection headers = null, Encoding encoding = null, string username = null, string password = null)
        {
            if (encoding == null)
            {
                encoding = Encoding.UTF8;//设置默认编码方式
            }
            string result = string.Empty;
            System.Net.WebClient wc = new WebClient();
            //设置https验证方式
            System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);

            //添加请求头
            if (headers != null)
            {
                wc.Headers.Add(headers);
            }
            wc.Headers.Add("Content-Type", "application/x-www-form-urlencoded");

            //post参数
            byte[] postData = encoding.GetBytes(paramStr);

            //http认证
            if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
            {
                wc.Credentials = GetCredentialCache(uri, username, password);
                wc.Headers.Add("Authorization", GetAuthorization(username, password));
            }
            //发送请求
            byte[] responseData = wc.UploadData(uri, "POST", postData);
            string varStr = encoding.GetString(responseData);
            // A reply that isn't JSON makes DeserializeObject throw, and the exception reaches the
            // caller.
            dynamic js = JsonConvert.DeserializeObject(varStr);
            if (js.success == true)
            {
                // ResponseHeaders is filled when UploadData returns, so the header is read from
                // this login response.
                return wc.ResponseHeaders["_sessionid4web_"];
            }
            else
            { 
                return null; 
            }
        }
        #endregion
        #region HttpWebRequest 方式Post
        /// <summary>
        /// Sends a POST with no body and reads the reply as UTF-8. It doesn't assign the
        /// certificate callback, so whichever callback another method last installed applies.
        /// Exceptions reach the caller.
        /// </summary>
        public string Post_HttpWeb(string url, NameValueCollection headers = null)
        {
            string result = "";//响应参数
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            //添加请求头
            if (headers != null)
            {
                request.Headers.Add(headers);
            }
            request.Method = "POST";
            System.Net.WebResponse response = request.GetResponse();
            using (StreamReader _read = new StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8))
            {
                result = _read.ReadToEnd();
            }
            return result;
        }

        /// <summary>
        /// Same as Post_HttpWeb, but it installs the certificate callback and declares an empty
        /// body explicitly with ContentLength 0.
        /// </summary>
        public string Post_HttpWeb_0(string url, NameValueCollection headers = null)
        {
            string result = "";//响应参数
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            //设置https验证方式
            System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);
            //添加请求头
            if (headers != null)
            {
                request.Headers.Add(headers);
            }
            request.Method = "POST";
            request.ContentLength = 0;
            System.Net.WebResponse response = request.GetResponse();
            using (StreamReader _read = new StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8))
            {
                result = _read.ReadToEnd();
            }
            return result;
        }
        #endregion

        //http-get 方式
        public string GetWebRequest(string uri, NameValueCollection headers = null, Encoding encoding = null)
        {
            // GETs through WebClient.DownloadString, decoding the body with the given encoding
            // (UTF-8 by default); unlike HttpGet, exceptions reach the caller.
            if (encoding == null)
            {
                encoding = Encoding.UTF8;//设置默认编码方式
            }
            System.Net.WebClient wc = new WebClient();
            //添加请求头
            if (headers != null)
            {
                wc.Headers.Add(headers);
            }
            wc.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
            // Setting Encoding makes DownloadString decode with it instead of WebClient's default.
            wc.Encoding = encoding;
            return wc.DownloadString(uri);
        }

        /// <summary>
        /// Any exception, including one for an error status code, is swallowed and an empty string
        /// returned, so an empty body and a failure look the same to the caller.
        /// </summary>
        public string HttpGet(string url, NameValueCollection headers = null)
        {
            string result = string.Empty;
            try
            {
                HttpWebRequest req = WebRequest.Create(url) as HttpWebRequest;
                req.Method = "GET";
                //添加请求头
                if (headers != null)
                {
                    req.Headers.Add(headers);
                }
                req.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
                // StreamReader's default decoding is UTF-8, with a byte order mark honoured if
                // present.
                Stream stream = ((HttpWebResponse)req.GetResponse()).GetResponseStream();
                using (StreamReader sr = new StreamReader(stream))
                {
                    result = sr.ReadToEnd();
                }
            }
            catch (Exception)
            {
            }
            return result;
        }              
        //HTTP认证
        private static CredentialCache GetCredentialCache(string uri, string username, string password)
        {
            string basic = string.Format("{0}:{1}", username, password);

            // Registers the credential for the Basic scheme under the URI as a prefix, so
            // WebClient answers a Basic challenge from that address; a malformed uri throws
            // UriFormatException here.
            CredentialCache _credentialCache = new CredentialCache();
            _credentialCache.Add(new Uri(uri), "Basic", new NetworkCredential(username, password));
            return _credentialCache;
        }
        //HTTP认证
        private static string GetAuthorization(string username, string password)
        {
            // Builds the preemptive header value. Example: username "ab" and password "cd" give
            // "ab:cd", whose ASCII bytes encode in Base64 to "YWI6Y2Q=", so the result is "Basic
            // YWI6Y2Q=".
            string basic = string.Format("{0}:{1}", username, password);
            // ASCIIEncoding turns each non-ASCII character into '?', so such credentials are sent
            // with those characters replaced.
            return "Basic " + System.Convert.ToBase64String(new ASCIIEncoding().GetBytes(basic));
        }
        /// <summary>
        /// Accepts a certificate only when the platform reported no SSL policy errors, matching the
        /// default check. The methods that assign it set the static ServicePointManager callback,
        /// so it covers every later HTTPS connection in the process.
        /// </summary>
        private static bool CheckValidationResult(object sender, X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        {
            return errors == System.Net.Security.SslPolicyErrors.None;
        }
    }
}
