/*
 * Tests BridaLix's start-up link parsing and TeacherBusinessServices' calls against a
 * LoopbackServer. server.Next() hands back a recorded request, so each test can check the path,
 * form body and Cookie header the service sent, as well as what the call returned.
 */
using BridaLix.Entity;
using BridaLix.Helper;
using BridaLix.Services;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Xunit;
using ZaltaVex.ParamEntity;

namespace Classroom.Tests
{
    /// <summary>
    /// 004 BridaLix: the teacher program's business calls against a loopback backend.
    /// </summary>
    public class BridaLixTests
    {
        [Fact]
        public void Start_LaunchLinkFillsTheTeacherApp()
        {
            string[] args = { "BridaLix.exe", "bztcloud://serverUrl=http%3A%2F%2F127.0.0.1%3A9&roomId=r1&userCode=t1&role=10&isFamous=40/" };
            LorvoTix.AppParams appParams = CommandLineArgsHelper.ReadAppParams(args, out BizParams bizParams);
            // GetInstance copies the parsed values into App's static fields, which the next assert
            // reads; this is state shared across the process.
            LorvoTix.App.GetInstance(appParams);

            Assert.Equal(("http://127.0.0.1:9", "r1", "t1", 10), (LorvoTix.App.serverUrl, LorvoTix.App.roomId, LorvoTix.App.userCode, LorvoTix.App.userRole));
            Assert.Equal("40", bizParams.famousCode);
        }

        [Fact]
        public void Start_LinkWithoutRoomIsRefused()
        {
            // The link has no roomId, so the parser returns null rather than partial parameters.
            Assert.Null(CommandLineArgsHelper.ReadAppParams(new[] { "BridaLix.exe", "bztcloud://serverUrl=x&userCode=t1&role=10/" }, out _));
        }

        [Fact]
        public async Task Login_SignsAccountWithAreaCode_ReturnsSessionCookie()
        {
            // The handler sets the session header, and Login turns it into the cookie string
            // "_sessionid4web_=S1".
            using var server = new LoopbackServer((p, b, resp) => { resp.Headers.Add("_sessionid4web_", "S1"); return "{\"success\":true}"; });
            string cookie = await new TeacherBusinessServices(server.BaseUrl, false, null).Login(new LoginParams { loginAccount = "t01", tokenKey = "key", areaCode = "a9" });

            var req = server.Next();
            var form = HttpUtility.ParseQueryString(req.Body);
            // The expected token is the lowercase hex MD5 of account, tokenKey and the timestamp
            // the client itself sent, "t01" + "key" + timestamp. Using that timestamp keeps the
            // test independent of the clock.
            string md5 = string.Concat(MD5.HashData(Encoding.UTF8.GetBytes("t01key" + form["timestamp"])).Select(x => x.ToString("x2")));
            Assert.Equal("/public/login", req.Path);
            Assert.Equal(md5, form["token"]);
            Assert.Equal("a9", form["areaCode"]);
            Assert.Equal("_sessionid4web_=S1", cookie);
        }

        [Fact]
        public async Task Login_RefusedAnswerGivesNull()
        {
            using var server = new LoopbackServer((p, b, resp) => "{\"success\":false}");
            // A reply with success false gives null even though the request went through.
            Assert.Null(await new TeacherBusinessServices(server.BaseUrl, false, null).Login(new LoginParams { loginAccount = "t01", tokenKey = "key" }));
        }

        [Fact]
        public async Task GetCityToken_SendsCookie_ReturnsDataToken()
        {
            using var server = new LoopbackServer((p, b, resp) => "{\"success\":true,\"data\":{\"token\":\"T1\",\"userCode\":\"u1\",\"userName\":\"n\"}}");
            string token = await new TeacherBusinessServices(server.BaseUrl, true, "/c1").GetCityToken("_sessionid4web_=S1");

            var req = server.Next();
            Assert.Equal("/authorization/token", req.Path);
            // The cookie string is passed straight through as the Cookie header.
            Assert.Equal("_sessionid4web_=S1", req.Headers["Cookie"]);
            Assert.Equal("T1", token);
        }

        [Fact]
        public async Task SaveLiveCoursePlayLog_PostsCourseAndUser_ReturnsRawAnswer()
        {
            using var server = new LoopbackServer((p, b, resp) => "{\"success\":true,\"data\":{\"liveCourseType\":\"10\"}}");
            string answer = await new TeacherBusinessServices(server.BaseUrl, false, null).SaveLiveCoursePlayLog(new SavePlayLogParams
            {
                cookieKey = "Cookie", cookieVal = "_sessionid4web_=S1", liveCourseCode = "c1", operateType = 0, userCode = "u1"
            });

            var req = server.Next();
            // playType=10 appears in the body though the parameters never set it, so the service
            // adds it itself.
            Assert.Equal(("/live/public/operate/saveLiveCoursePlayLog", "liveCourseCode=c1&playType=10&operateType=0&userCode=u1"), (req.Path, req.Body));
            Assert.Equal("_sessionid4web_=S1", req.Headers["Cookie"]);
            // The reply is returned as raw JSON, unparsed.
            Assert.Equal("{\"success\":true,\"data\":{\"liveCourseType\":\"10\"}}", answer);
        }

        [Fact]
        public void ChangeClassState_PostsRoomAndState()
        {
            using var server = new LoopbackServer((p, b, resp) => "{\"success\":true}");
            new TeacherBusinessServices(server.BaseUrl, false, null).ChangeClassState(new ChangeClassStateParams
            {
                cookieKey = "Cookie", cookieVal = "_sessionid4web_=S1", roomId = "r1", state = "start"
            });

            var req = server.Next();
            Assert.Equal("/live/public/callback/saveLiveCourseOperate", req.Path);
            // Only room_id and op come from the parameters. op_time, qid, timestamp and sign are
            // all sent as "1", and room_type as 10.
            Assert.Equal("room_id=r1&op=start&op_time=1&qid=1&timestamp=1&sign=1&room_type=10", req.Body);
            Assert.Equal("_sessionid4web_=S1", req.Headers["Cookie"]);
        }
    }
}
