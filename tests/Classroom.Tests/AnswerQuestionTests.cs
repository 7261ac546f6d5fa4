/*
 * Drives HttpUtilize against a LoopbackServer whose handler receives each request, its body as
 * text and the response, and returns the reply body. Handlers record what arrives so each test can
 * check the exact requests afterwards. The cases cover chunked upload with Content-Range headers,
 * resuming from an offset, retrying a chunk, reading the login session header, and a form post
 * with cookie and Basic auth.
 */
using jaltatro.HelpWindows;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using Xunit;

namespace Classroom.Tests
{
    /// <summary>
    /// 001 AnswerQuestion's HTTP jobs (HttpUtilize, now in 002): chunked resumable image upload,
    /// login, form post, against a loopback HttpListener.
    /// </summary>
    public class AnswerQuestionTests
    {
        /// <summary>
        /// One chunk is 5 MiB, or 5,242,880 bytes. The expected ranges below assume HttpUtilize
        /// uses this chunk size.
        /// </summary>
        private const long Part = 5 * 1024 * 1024;

        private static string TempFile(long length)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "_img.png");
            byte[] data = new byte[length];
            // A fixed seed makes every temp file's content the same on each run.
            new Random(1).NextBytes(data);
            File.WriteAllBytes(path, data);
            return path;
        }

        [Fact]
        public void UploadResumesFromTheChunkBoundaryAndSendsContentRanges()
        {
            // The file is 10,486,760 bytes, in three chunks. The start offset Part+10 falls inside
            // the second chunk, yet the first range sent is 5242880-10485759/10486760. This shows
            // the upload restarts at the start of the chunk holding the offset and skips chunk 0.
            string file = TempFile(2 * Part + 1000);
            List<string> ranges = new List<string>();
            using var server = new LoopbackServer((req, body, resp) =>
            {
                // Each entry is the Content-Range header followed by whether the multipart body
                // held a part named chunkFile. The lock guards against the handler running on
                // another thread.
                lock (ranges) ranges.Add(req.Headers["Content-Range"] + " " + body.Contains("name=\"chunkFile\""));
                return "{\"upoadFlag\":true,\"data\":[{\"id\":\"f1\"}]}";
            });
            NameValueCollection form = new NameValueCollection { { "chunkFile", file } };

            string result = new HttpUtilize().UploadFileImg(server.BaseUrl + "/dataDepot/chunkedDiskUpload.shtml", file, Part + 10, null, form, Encoding.UTF8);

            // The value returned is the reply to the last chunk.
            Assert.Equal("f1", (string)JObject.Parse(result)["data"][0]["id"]);
            long len = 2 * Part + 1000;
            Assert.Equal(new[] { $"bytes {Part}-{2 * Part - 1}/{len} True", $"bytes {2 * Part}-{len - 1}/{len} True" }, ranges);
            File.Delete(file);
        }

        [Fact]
        public void UploadRetriesAChunkThreeTimesThenReturnsItsOffset()
        {
            string file = TempFile(Part + 1000);
            int firstChunkTries = 0;
            List<string> ranges = new List<string>();
            using var server = new LoopbackServer((req, body, resp) =>
            {
                string range = req.Headers["Content-Range"];
                lock (ranges) ranges.Add(range);
                // chunk 0 fails once, then passes; chunk 1 always fails
                bool ok = range.StartsWith("bytes 0-") && ++firstChunkTries > 1;
                resp.StatusCode = ok ? 200 : 500;
                return ok ? "{\"upoadFlag\":true}" : "busy";
            });

            string result = new HttpUtilize().UploadFileImg(server.BaseUrl + "/", file, 0, null, null, Encoding.UTF8);

            JObject json = JObject.Parse(result);
            Assert.False((bool)json["state"]);
            Assert.Equal(Part, (long)json["seek"]);
            // There are five requests: chunk 0 twice (one failure, one success), then chunk 1
            // three times before giving up. The result is {"state":false,"seek":5242880}, the
            // offset where a later resume should start.
            Assert.Equal(5, ranges.Count);
            Assert.All(ranges.GetRange(2, 3), r => Assert.StartsWith($"bytes {Part}-", r));
            File.Delete(file);
        }

        [Fact]
        public void LoginReturnsTheSessionHeaderOnlyOnSuccess()
        {
            using var server = new LoopbackServer((req, body, resp) =>
            {
                bool ok = body.Contains("loginAccount=t1");
                // The session header is sent on failure too, so the null expected below shows
                // success is judged from the body's success flag.
                resp.Headers.Add("_sessionid4web_", ok ? "abc123" : "ignored");
                return ok ? "{\"success\":true}" : "{\"success\":false}";
            });
            HttpUtilize http = new HttpUtilize();

            // On success the method returns the header's raw value, not a name=value cookie.
            Assert.Equal("abc123", http.PostLogin_WebClient(server.BaseUrl + "/public/login", "loginAccount=t1&token=x&timestamp=1"));
            Assert.Null(http.PostLogin_WebClient(server.BaseUrl + "/public/login", "loginAccount=t2&token=x&timestamp=1"));
        }

        [Fact]
        public void FormPostSendsBodyCookieAndBasicAuthAndThrowsOnErrorStatus()
        {
            string seen = null;
            using var server = new LoopbackServer((req, body, resp) =>
            {
                seen = string.Join("|", req.ContentType, req.Headers["Cookie"], req.Headers["Authorization"], body);
                resp.StatusCode = body.Contains("doubtCode=bad") ? 500 : 200;
                return resp.StatusCode == 500 ? "err" : "{\"success\":true}";
            });
            NameValueCollection headers = new NameValueCollection { { "Cookie", "_sessionid4web_=s1" } };
            HttpUtilize http = new HttpUtilize();

            // The credentials become "Basic " plus the Base64 of "user:pass", which is
            // dXNlcjpwYXNz as asserted below.
            string reply = http.Post_WebClient(server.BaseUrl + "/live/course/doubt/delete", "liveCourseCode=c1&doubtCode=d1", headers, null, "user", "pass");

            Assert.Equal("{\"success\":true}", reply);
            Assert.Equal("application/x-www-form-urlencoded|_sessionid4web_=s1|Basic dXNlcjpwYXNz|liveCourseCode=c1&doubtCode=d1", seen);
            // A 500 status surfaces as a WebException instead of a returned body.
            Assert.Throws<WebException>(() => http.Post_WebClient(server.BaseUrl + "/live/course/doubt/delete", "doubtCode=bad", headers));
        }
    }
}
