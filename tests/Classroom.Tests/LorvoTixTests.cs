using jaltatro.Entity;
using jaltatro.Entity.ImMessage;
using LorvoTix;
using LorvoTix.Help.MessageApi;
using LorvoTix.Service;
using SelveVia.BWebSocket;
using SelveVia.Const;
using SelveVia.Entity;
using SelveVia.Interface;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Web;
using Xunit;

namespace Classroom.Tests
{
    /// <summary>
    /// 005 LorvoTix: sign-in, room REST, class signals, answer card and meeting list against a loopback backend.
    /// </summary>
    public class LorvoTixTests : IDisposable
    {
        private readonly Backend server;
        private readonly RecordingImClient im = new RecordingImClient();

        public LorvoTixTests()
        {
            server = new Backend();
            App.serverUrl = server.BaseUrl;
            App.appKey = "key-1";
            App.roomId = "100";
            App.partnerId = "7";
            App.userCode = "t1";
            App.userName = "teacher";
            App.joinCode = null;
            App.AppParams = new AppParams { RoomId = "100", PartnerId = "7", UserCode = "t1" };
            App.ImClient = im;
        }

        public void Dispose() => server.Dispose();

        private static void AssertSigned(NameValueCollection p, string signName, string timeName)
        {
            Assert.Equal(jaltatro.Common.Md5.MD5.GetMd5String("key-1" + p[timeName]), p[signName]);
            Assert.Equal("7", p["partnerId"]);
        }

        [Fact]
        public async Task SignIn_AuthenticatesWithItsKey_KicksTheOlderLogin_GetsTheImSignatureAndTheRoom()
        {
            server.Answer = (path, p) => path switch
            {
                "/evnevex/live/api/message/chat/room/authentication" => "{\"code\":1,\"data\":{\"groupId\":\"g1\",\"userType\":1,\"messageSequence\":5,\"liveAuthStatus\":4}}",
                "/evnevex/live/api/room/force/offline" => "{\"code\":1}",
                "/evnevex/live/api/message/tencent/get/sig" => "{\"code\":1,\"data\":\"sig-1\"}",
                "/evnevex/live/api/room/get/id" => "{\"code\":1,\"data\":{\"roomName\":\"R\",\"status\":20}}",
                _ => "{\"code\":0}"
            };

            var auth = await new AuthenticationService().RoomAuthentication("100", "t1", 10, "teacher", null, 0, "7", "t1", null, "s-1", null);
            Assert.Equal(4, auth.data.liveAuthStatus); // another teacher is in the room
            Assert.Equal("g1", auth.data.groupId);
            var call = server.Next();
            AssertSigned(call.Params, "key", "timestamp");
            Assert.Equal("s-1", call.Params["sessionId"]);

            var room = new RoomService();
            Assert.Equal(1, (await room.ForceOffline(2)).code);
            var kick = server.Next();
            Assert.Equal("2", kick.Params["forceCount"]);
            AssertSigned(kick.Params, "signature", "timeStamp");

            Assert.Equal("sig-1", (await room.GetTimUserSig("7", "t1")).data);
            Assert.Equal("/evnevex/live/api/message/tencent/get/sig", server.Next().Path);
            Assert.Equal("R", (await room.GetRoomInfo()).data.roomName);
            AssertSigned(server.Next().Params, "signature", "timeStamp");
        }

        [Fact]
        public async Task RoomService_SignsItsCalls_AndCheckChatRoomReportsAnExpiredJoinCode()
        {
            server.Answer = (path, p) => path == "/evnevex/live/api/message/chat/room/check"
                ? "{\"code\":100100203,\"bizMsg\":\"expired\"}"
                : "{\"code\":1,\"data\":[{\"id\":3,\"resType\":\"PDF\",\"fileName\":\"a.pdf\",\"path\":\"/f/a.pdf\",\"liveRoomDrawingBoardVo\":[{\"page\":\"2\",\"path\":\"/c/2.xaml\"}]}]}";
            var service = new RoomService();

            var list = await service.GetCourseResList();
            Assert.Equal(1, list.code);
            Assert.Equal("a.pdf", list.data[0].fileName);
            Assert.Equal("2", list.data[0].liveRoomDrawingBoardVo[0].page);
            var call = server.Next();
            Assert.Equal("/evnevex/live/api/upload/list", call.Path);
            AssertSigned(call.Params, "signature", "timeStamp");

            var check = await service.CheckChatRoom("J-9");
            Assert.NotEqual(1, check.code);
            var checkCall = server.Next();
            Assert.Equal("J-9", checkCall.Params["joinCode"]);
            AssertSigned(checkCall.Params, "signature", "timeStamp");
        }

        [Fact]
        public async Task MessageApi_SendsTheClassSignalAfterTheBackend_BlocksFlaggedChat_AndReturnsTheRollCallId()
        {
            server.Answer = (path, p) => path switch
            {
                "/evnevex/live/api/message/V2/update/class/status" => "{\"code\":1,\"data\":{\"messageType\":\"GROUP\",\"sendTo\":[\"g1\"],\"sequential\":8}}",
                "/evnevex/live/api/message/V2/chat" => "{\"code\":1,\"data\":{\"messageType\":\"GROUP\",\"sendTo\":[\"g1\"],\"sequential\":9,\"data\":\"{\\\"suggestion\\\":\\\"block\\\"}\"}}",
                "/evnevex/live/api/message/V2/roll/call" => "{\"code\":1,\"data\":{\"messageType\":\"GROUP\",\"sendTo\":[\"g1\"],\"sequential\":10,\"data\":\"{\\\"checkInId\\\":42}\"}}",
                _ => "{\"code\":0}"
            };
            var helper = new MessageApiHelper(server.BaseUrl, new MessageFactory("g1", new User { userCode = "t1", userName = "teacher", userRole = 10 }));

            Assert.True(await helper.UpdateLiveClassState4Msg(true));
            var call = server.Next();
            Assert.Equal("1", call.Params["status"]);
            AssertSigned(call.Params, "sign", "timestamp");
            var sent = Assert.Single(im.Sent);
            Assert.Equal("GROUP", sent.Type);
            Assert.Equal("g1", Assert.Single(sent.Targets));
            Assert.Contains("EVNEVEX:MESSAGE_CLASS_STATE", sent.Msg);

            Assert.Equal(SendChatMessageResult.Block, await helper.MessageChat4Text("hi", new ToUser()));
            Assert.Single(im.Sent);

            Assert.Equal(42, await helper.RollCall(true, "t1"));
            Assert.Contains("EVNEVEX:MESSAGE_CLASS_ROLL_CALL", im.Sent[1].Msg);
        }

        [Fact]
        public async Task MessageApi_FailedBackendCall_SendsNothing()
        {
            server.Answer = (path, p) => "{\"code\":0,\"bizMsg\":\"no\"}";
            var helper = new MessageApiHelper(server.BaseUrl, new MessageFactory("g1", new User { userCode = "t1" }));

            Assert.False(await helper.UpdateCameraStatus4Msg(true));
            Assert.Empty(im.Sent);
        }

        [Fact]
        public async Task AnswerCard_ExerciseCheck_FollowsTheBackendAnswer()
        {
            bool ok = true;
            server.Answer = (path, p) => ok ? "{\"code\":1}" : "{\"code\":0,\"bizMsg\":\"no questions\"}";
            var service = new AnswerCardService();

            Assert.True(await service.ExerciseCheck("5"));
            var call = server.Next();
            Assert.Equal("/evnevex/live/api/exercise/exercise/check", call.Path);
            Assert.Equal("5", call.Params["testId"]);
            AssertSigned(call.Params, "sign", "timestamp");

            ok = false;
            Assert.False(await service.ExerciseCheck("5"));
        }

        [Fact]
        public async Task Meeting_UserListComesFromTheV3List()
        {
            server.Answer = (path, p) => "{\"code\":1,\"data\":{\"userList\":[{\"userCode\":\"s1\",\"userName\":\"A\"},{\"userCode\":\"s2\",\"userName\":\"B\"}]}}";

            var users = await new MeetingServices().GetMeetingUserList();
            Assert.Equal(new[] { "s1", "s2" }, users.data.userList.ConvertAll(u => u.userCode));
            var call = server.Next();
            Assert.Equal("/evnevex/live/api/room/online/user/list/V3", call.Path);
            AssertSigned(call.Params, "sign", "timestamp");
        }

        /// <summary>
        /// Records what the code hands to the IM client.
        /// </summary>
        private sealed class RecordingImClient : ImClientInterface
        {
            public object InitParams;
            public bool Connected;
            public List<(string Type, List<string> Targets, string Sender, string Msg)> Sent = new List<(string, List<string>, string, string)>();

            public event ImClientOnMessageHandler OnMessage;
            public event ImClientOnOpenHandler OnOpen;
            public event ImClientOnConnectionChangedHandelr OnConnectionChanged;
            public event ImClientOnErrorHandler OnError;
            public event ImClientOnKickedOutHandler OnKickedOut;

            public void InitConfig(object para) => InitParams = para;
            public LoginState Connect() { Connected = true; return LoginState.Success; }
            public void Disconnect(bool isLogout, bool isWaitLogout = false) => Connected = false;
            public void SendRawMsg(object data) => throw new NotSupportedException();
            public bool SendCustomMsg(string sendType, List<string> lstTargetId, string senderId, string msg)
            {
                Sent.Add((sendType, lstTargetId, senderId, msg));
                return true;
            }
            public Task<BaseEntity> RespMessage(string url, string body) => throw new NotSupportedException();
            public Task<BaseEntity> RespMessageWithUid(string url, string body) => throw new NotSupportedException();
            public Task<BaseEntity> RespMessageMicInvi(string url, string body) => throw new NotSupportedException();
            public Task<BaseEntity> RespMessageWithGid(string url, string body, string gid) => throw new NotSupportedException();
            public Task<BaseEntityCheck> RespMessageWithUidCheck(string url, string body) => throw new NotSupportedException();
            public List<HistoryMessageEntity> GetHistoryMessages() => new List<HistoryMessageEntity>();
        }

        /// <summary>
        /// Loopback backend: records each call's path and its query and form fields, answers with Answer.
        /// </summary>
        private sealed class Backend : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            private readonly BlockingCollection<(string Path, NameValueCollection Params)> received = new BlockingCollection<(string, NameValueCollection)>();
            public string BaseUrl { get; }
            public Func<string, NameValueCollection, string> Answer = (path, p) => "{\"code\":1}";

            public Backend()
            {
                TcpListener l = new TcpListener(IPAddress.Loopback, 0);
                l.Start();
                BaseUrl = "http://127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port;
                l.Stop();
                listener.Prefixes.Add(BaseUrl + "/");
                listener.Start();
                Task.Run(async () =>
                {
                    while (listener.IsListening)
                    {
                        HttpListenerContext ctx;
                        try { ctx = await listener.GetContextAsync(); } catch { return; }
                        NameValueCollection p = HttpUtility.ParseQueryString(ctx.Request.Url.Query);
                        p.Add(HttpUtility.ParseQueryString(new StreamReader(ctx.Request.InputStream).ReadToEnd()));
                        string path = ctx.Request.Url.AbsolutePath;
                        received.Add((path, p));
                        using (StreamWriter w = new StreamWriter(ctx.Response.OutputStream)) w.Write(Answer(path, p));
                    }
                });
            }

            public (string Path, NameValueCollection Params) Next()
            {
                Assert.True(received.TryTake(out var r, 10000), "no request");
                return r;
            }

            public void Dispose() => listener.Close();
        }
    }
}
