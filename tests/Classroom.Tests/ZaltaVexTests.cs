/*
 * Drives each platform's business services against a local loopback server and checks both the
 * requests they send and how they read the answers. Each test builds a server whose handler
 * returns a canned JSON answer and calls one service method with that server's base URL. It then
 * takes the captured request with Next() to compare path, form body and headers. Md5Hex recomputes
 * the expected login token and upload tag, and TempImage supplies a small file for the upload
 * tests.
 */
using jaltatro.Entity.Room;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using Xunit;
using ZaltaVex;
using ZaltaVex.Const;
using ZaltaVex.ParamEntity;
using ZaltaVex.Student;
using ZaltaVex.Teacher;

namespace Classroom.Tests
{
    /// <summary>
    /// One class, so its tests run one after another: UrlConst holds the platform's paths statically.
    /// </summary>
    public class ZaltaVexTests
    {
        /// <summary>
        /// Lowercase hex of the MD5 of the UTF-8 bytes, two digits per byte, so 32 characters;
        /// callers upper-case it where the service does.
        /// </summary>
        private static string Md5Hex(string s) => string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(s)).Select(b => b.ToString("x2")));

        /// <summary>
        /// Both cases answer with the same _sessionid4web_ header, so the differing expected cookie
        /// names show that the service picks the cookie name by platform and prefixes it to the
        /// header value.
        /// </summary>
        [Theory]
        [InlineData(BusinessPlatform.XTYK, "/public/login", "_sessionid4web_=S1")]
        [InlineData(BusinessPlatform.YJZS, "/manage/public/login", "longlifesessionid4managepad=S1")]
        public async Task Login_SignsAccountAndReturnsSessionCookie(BusinessPlatform platform, string path, string cookie)
        {
            // The handler adds the session header whatever the platform or path, so only the
            // service can account for the different cookie names.
            using var server = new LoopbackServer((p, b, resp) => { resp.Headers.Add("_sessionid4web_", "S1"); return "{\"success\":true}"; });
            string result = await new BaseBusinessService(platform, server.BaseUrl).Login(new LoginParams { loginAccount = "t01", tokenKey = "key" }, platform);

            var req = server.Next();
            var form = HttpUtility.ParseQueryString(req.Body);
            Assert.Equal(path, req.Path);
            // The token is recomputed from the timestamp the service actually posted: for account
            // t01, key "key" and timestamp T it is Md5Hex("t01keyT").
            Assert.Equal(Md5Hex("t01key" + form["timestamp"]), form["token"]);
            Assert.Equal(cookie, result);
        }

        /// <summary>
        /// No platform is passed to Login here, yet the managepad cookie name comes back, so the
        /// platform given to the constructor decides it.
        /// </summary>
        [Fact]
        public async Task Login_YjzsServiceWithoutPlatformArgumentGivesManagepadCookie()
        {
            using var server = new LoopbackServer((p, b, resp) => { resp.Headers.Add("_sessionid4web_", "S1"); return "{\"success\":true}"; });
            Assert.Equal("longlifesessionid4managepad=S1", await new BaseBusinessService(BusinessPlatform.YJZS, server.BaseUrl).Login(new LoginParams { loginAccount = "t01", tokenKey = "key" }));
        }

        [Fact]
        public async Task Login_RefusedAnswerGivesNull()
        {
            // An answer with success false makes Login return null rather than a cookie string.
            using var server = new LoopbackServer((p, b, resp) => "{\"success\":false}");
            Assert.Null(await new BaseBusinessService(BusinessPlatform.XTYK, server.BaseUrl).Login(new LoginParams { loginAccount = "t01", tokenKey = "key" }));
        }

        /// <summary>
        /// Expected bodies are compared as exact strings, so field order matters; XSJY differs from
        /// XTYK only by the trailing room_type=10, while YJZS goes to another path with the
        /// activity codes.
        /// </summary>
        [Theory]
        [InlineData(BusinessPlatform.XSJY, "start", "/live/public/callback/saveLiveCourseOperate", "room_id=r1&op=start&op_time=1&qid=1&timestamp=1&sign=1&room_type=10")]
        [InlineData(BusinessPlatform.XTYK, "end", "/live/public/callback/saveLiveCourseOperate", "room_id=r1&op=end&op_time=1&qid=1&timestamp=1&sign=1")]
        [InlineData(BusinessPlatform.YJZS, "end", "/manage/activityLive/break", "activityDetailCode=d1&activityCode=a1")]
        public void ChangeClassState_PostsPlatformForm(BusinessPlatform platform, string state, string path, string body)
        {
            using var server = new LoopbackServer((p, b, resp) => "{\"success\":true}");
            new TeacherBusinessService(platform, server.BaseUrl).ChangeClassState(new ChangeClassStateParams
            {
                cookieKey = "Cookie", cookieVal = "_sessionid4web_=S1", state = state, roomId = "r1", activityCode = "a1", activityDetailCode = "d1"
            });

            var req = server.Next();
            Assert.Equal(path, req.Path);
            Assert.Equal(body, req.Body);
            // The header named by cookieKey must carry cookieVal unchanged.
            Assert.Equal("_sessionid4web_=S1", req.Headers["Cookie"]);
        }

        /// <summary>
        /// The XSJY form carries liveCourseCode and userCode, while the YJZS form carries the
        /// activity codes and appends the cookie value s=1 as a field.
        /// </summary>
        [Theory]
        [InlineData(BusinessPlatform.XSJY, "/live/public/operate/saveLiveCoursePlayLog", "liveCourseCode=c1&playType=10&operateType=1&userCode=u1")]
        [InlineData(BusinessPlatform.YJZS, "/manage/activityLive/saveLiveCoursePlayLog", "activityCode=a1&activityDetailCode=d1&operateType=1&s=1")]
        public async Task SaveLiveCoursePlayLog_ReturnsRawAnswer(BusinessPlatform platform, string path, string body)
        {
            using var server = new LoopbackServer((p, b, resp) => "{\"code\":1}");
            string result = await new BaseBusinessService(platform, server.BaseUrl).SaveLiveCoursePlayLog(new SavePlayLogParams
            {
                cookieKey = "Cookie", cookieVal = "s=1", liveCourseCode = "c1", userCode = "u1", activityCode = "a1", activityDetailCode = "d1"
            });

            var req = server.Next();
            // Comparing a tuple checks path and body in one assertion.
            Assert.Equal((path, body), (req.Path, req.Body));
            // The answer comes back verbatim, not parsed.
            Assert.Equal("{\"code\":1}", result);
        }

        /// <summary>
        /// Either screenshotId or screenshotBatch in data yields the returned id; success false
        /// yields null.
        /// </summary>
        [Theory]
        [InlineData("{\"success\":true,\"data\":{\"screenshotId\":\"I1\"}}", "I1")]
        [InlineData("{\"success\":true,\"data\":{\"screenshotBatch\":\"B1\"}}", "B1")]
        [InlineData("{\"success\":false}", null)]
        public async Task CreateScreenShotRecord_ReadsIdOrBatch(string answer, string expected)
        {
            using var server = new LoopbackServer((p, b, resp) => answer);
            string result = await new TeacherBusinessService(BusinessPlatform.XSJY, server.BaseUrl).CreateScreenShotRecord(new CreateScreenShotRecordParams
            {
                cookieKey = "Cookie", cookieVal = "s=1", liveCourseCode = "c1"
            });

            var req = server.Next();
            Assert.Equal(("/live/screenshot/save", "liveCourseCode=c1"), (req.Path, req.Body));
            Assert.Equal(expected, result);
        }

        /// <summary>
        /// The string in data becomes the image's ObjectId.
        /// </summary>
        [Fact]
        public void UploadImg_SetsObjectIdFromAnswer()
        {
            string file = TempImage();
            using var server = new LoopbackServer((p, b, resp) => "{\"success\":true,\"data\":\"o2\"}");
            var img = new LocalImgEntity { LocalPath = file };

            Assert.True(new StudentBusinessService(BusinessPlatform.XTYK, server.BaseUrl).UploadImg(new UploadImgParams { cookieKey = "Cookie", cookieVal = "s=1", localImgEntity = img }));
            Assert.Equal("/mvc/upload/", server.Next().Path);
            Assert.Equal("o2", img.ObjectId);
        }

        /// <summary>
        /// The answer key upoadFlag is spelled as the service reads it; a checkRes suggestion of
        /// block comes with the flag false.
        /// </summary>
        [Theory]
        [InlineData("{\"upoadFlag\":true,\"data\":[{\"id\":\"o1\",\"filename\":\"a.png\",\"fileext\":\"png\",\"filelength\":\"4\"}]}", true)]
        [InlineData("{\"upoadFlag\":false,\"data\":[{\"id\":\"o1\",\"checkRes\":{\"suggestion\":\"block\",\"suggestionValue\":\"x\"}}]}", false)]
        public void UploadBJYImg_TagsWithCrcMd5AndChecksContent(string answer, bool ok)
        {
            string file = TempImage();
            using var server = new LoopbackServer((p, b, resp) => answer);
            var img = new LocalImgEntity { LocalPath = file };

            Assert.Equal(ok, new StudentBusinessService(BusinessPlatform.XSJY, server.BaseUrl).UploadBJYImg(new UploadImgParams { cookieKey = "Cookie", cookieVal = "s=1", localImgEntity = img }));
            var req = server.Next();
            // Reads a multipart field's value: the text after the field name's header block, up to
            // the next carriage return.
            string crc = Regex.Match(req.Body, "name=\"crcCode\"\r\n\r\n([^\r]*)").Groups[1].Value;
            Assert.Equal("/dataDepot/chunkedDiskUpload.shtml", req.Path);
            // uploadTag must be the upper-cased MD5 hex of the crcCode sent in the same request.
            Assert.Equal(Md5Hex(crc).ToUpper(), Regex.Match(req.Body, "name=\"uploadTag\"\r\n\r\n([^\r]*)").Groups[1].Value);
            // On a refused upload the ObjectId stays null, even though the answer lists the id o1.
            Assert.Equal(ok ? "o1" : null, img.ObjectId);
        }

        /// <summary>
        /// Writes four bytes to a .png file with a new GUID name, so each call gets its own path.
        /// </summary>
        private static string TempImage()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
            File.WriteAllBytes(file, new byte[] { 0x89, 0x50, 0x4E, 0x47 });
            return file;
        }
    }
}
