/*
 * Drives the LorvoTix services against a loopback backend. The constructor points the static App
 * settings at a fresh LoopbackServer and installs RecordingImClient as App.ImClient. Services
 * built with no arguments therefore reach the loopback server, and IM sends are captured instead
 * of going out. The server's handler forwards to the mutable answer field, so each test picks
 * replies by request path after construction; by default every call gets code 1. Tests read each
 * request with server.Next in the order the awaited calls made them, then check path, parameters
 * and the MD5 signature through AssertSigned.
 */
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
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading.Tasks;
using Xunit;

namespace Classroom.Tests
{
    /// <summary>
    /// 005 LorvoTix: sign-in, room REST, class signals, answer card and meeting list against a loopback backend.
    /// </summary>
    public class LorvoTixTests : IDisposable
    {
        private readonly LoopbackServer server;
        /// <summary>
        /// Replaced per test; the handler reads this field on every request, so a later assignment
        /// takes effect for all following calls.
        /// </summary>
        private Func<string, string> answer = path => "{\"code\":1}";
        private readonly RecordingImClient im = new RecordingImClient();

        public LorvoTixTests()
        {
            server = new LoopbackServer((req, body, resp) => answer(req.Url.AbsolutePath));
            // App holds static state; xUnit builds a new class instance for each test, so every
            // test starts from these values and a fresh server.
            App.serverUrl = server.BaseUrl;
            App.appKey = "key-1";
            App.roomId = "100";
            App.partnerId = "7";
            App.userCode = "t1";
            App.userName = "teacher";
            // Set explicitly, since static App fields keep whatever an earlier test left in them.
            App.joinCode = null;
            App.AppParams = new AppParams { RoomId = "100", PartnerId = "7", UserCode = "t1" };
            App.ImClient = im;
        }

        public void Dispose() => server.Dispose();

        private static void AssertSigned(NameValueCollection p, string signName, string timeName)
        {
            // The signature is the MD5 of the app key followed by the request's own timestamp
            // field: for a timestamp T the expected value is MD5("key-1" + T). Endpoints name
            // these two fields differently, so callers pass the names.
            Assert.Equal(jaltatro.Common.Md5.MD5.GetMd5String("key-1" + p[timeName]), p[signName]);
            Assert.Equal("7", p["partnerId"]);
        }

        [Fact]
        public async Task SignIn_AuthenticatesWithItsKey_KicksTheOlderLogin_GetsTheImSignatureAndTheRoom()
        {
            answer = path => path switch
            {
                "/evnevex/live/api/message/chat/room/authentication" => "{\"code\":1,\"data\":{\"groupId\":\"g1\",\"userType\":1,\"messageSequence\":5,\"liveAuthStatus\":4}}",
                "/evnevex/live/api/room/force/offline" => "{\"code\":1}",
                "/evnevex/live/api/message/tencent/get/sig" => "{\"code\":1,\"data\":\"sig-1\"}",
                "/evnevex/live/api/room/get/id" => "{\"code\":1,\"data\":{\"roomName\":\"R\",\"status\":20}}",
                _ => "{\"code\":0}"
            };

            // The tenth argument is the session id, which the request must carry as sessionId.
            var auth = await new AuthenticationService().RoomAuthentication("100", "t1", 10, "teacher", null, 0, "7", "t1", null, "s-1", null);
            Assert.Equal(4, auth.data.liveAuthStatus); // another teacher is in the room
            Assert.Equal("g1", auth.data.groupId);
            // Each Next takes the oldest recorded request; because every call is awaited first,
            // the authentication request is the one taken here.
            var call = server.Next();
            AssertSigned(call.Params, "key", "timestamp");
            Assert.Equal("s-1", call.Params["sessionId"]);

            var room = new RoomService();
            Assert.Equal(1, (await room.ForceOffline(2)).code);
            var kick = server.Next();
            // ForceOffline sends its count as forceCount and signs with signature and timeStamp
            // rather than key and timestamp.
            Assert.Equal("2", kick.Params["forceCount"]);
            AssertSigned(kick.Params, "signature", "timeStamp");

            Assert.Equal("sig-1", (await room.GetTimUserSig("7", "t1")).data);
            // The IM signature request is checked only by its path.
            Assert.Equal("/evnevex/live/api/message/tencent/get/sig", server.Next().Path);
            Assert.Equal("R", (await room.GetRoomInfo()).data.roomName);
            AssertSigned(server.Next().Params, "signature", "timeStamp");
        }

        [Fact]
        public async Task RoomService_SignsItsCalls_AndCheckChatRoomReportsAnExpiredJoinCode()
        {
            // Only the chat-room check gets a failure code; every other path gets one course
            // resource with a nested drawing-board page.
            answer = path => path == "/evnevex/live/api/message/chat/room/check"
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

            // The jaltatro RoomService takes its server, room, partner and key explicitly; here it
            // is given the same App values.
            var check = await new jaltatro.Service.RoomService(App.serverUrl, App.roomId, App.partnerId, App.appKey).CheckChatRoom("J-9");
            // The reply's failure code is passed through, so the check result is not 1.
            Assert.NotEqual(1, check.code);
            var checkCall = server.Next();
            Assert.Equal("J-9", checkCall.Params["joinCode"]);
            AssertSigned(checkCall.Params, "signature", "timeStamp");
        }

        [Fact]
        public async Task MessageApi_SendsTheClassSignalAfterTheBackend_BlocksFlaggedChat_AndReturnsTheRollCallId()
        {
            answer = path => path switch
            {
                "/evnevex/live/api/message/V2/update/class/status" => "{\"code\":1,\"data\":{\"messageType\":\"GROUP\",\"sendTo\":[\"g1\"],\"sequential\":8}}",
                "/evnevex/live/api/message/V2/chat" => "{\"code\":1,\"data\":{\"messageType\":\"GROUP\",\"sendTo\":[\"g1\"],\"sequential\":9,\"data\":\"{\\\"suggestion\\\":\\\"block\\\"}\"}}",
                "/evnevex/live/api/message/V2/roll/call" => "{\"code\":1,\"data\":{\"messageType\":\"GROUP\",\"sendTo\":[\"g1\"],\"sequential\":10,\"data\":\"{\\\"checkInId\\\":42}\"}}",
                _ => "{\"code\":0}"
            };
            // The helper gets the base URL directly, and the factory supplies group g1 and the
            // sending teacher.
            var helper = new MessageApiHelper(server.BaseUrl, new MessageFactory("g1", new User { userCode = "t1", userName = "teacher", userRole = 10 }));

            // The backend reply decides the IM send: its messageType and sendTo become the type
            // and targets of the one recorded message.
            Assert.True(await helper.UpdateLiveClassState4Msg(true));
            var call = server.Next();
            // true is sent as status 1.
            Assert.Equal("1", call.Params["status"]);
            AssertSigned(call.Params, "sign", "timestamp");
            var sent = Assert.Single(im.Sent);
            Assert.Equal("GROUP", sent.Type);
            Assert.Equal("g1", Assert.Single(sent.Targets));
            Assert.Contains("EVNEVEX:MESSAGE_CLASS_STATE", sent.Msg);

            // The chat reply's data holds suggestion block, so the helper returns Block and sends
            // no IM message; im.Sent still holds only the class-state message.
            Assert.Equal(SendChatMessageResult.Block, await helper.MessageChat4Text("hi", new ToUser()));
            Assert.Single(im.Sent);

            // The roll-call id is read from the JSON string in the reply's data field, and a
            // second IM message follows.
            Assert.Equal(42, await helper.RollCall(true, "t1"));
            Assert.Contains("EVNEVEX:MESSAGE_CLASS_ROLL_CALL", im.Sent[1].Msg);
        }

        [Fact]
        public async Task MessageApi_FailedBackendCall_SendsNothing()
        {
            answer = path => "{\"code\":0,\"bizMsg\":\"no\"}";
            var helper = new MessageApiHelper(server.BaseUrl, new MessageFactory("g1", new User { userCode = "t1" }));

            // A code 0 reply yields false before any IM message is sent.
            Assert.False(await helper.UpdateCameraStatus4Msg(true));
            Assert.Empty(im.Sent);
        }

        [Fact]
        public async Task AnswerCard_ExerciseCheck_FollowsTheBackendAnswer()
        {
            bool ok = true;
            // The handler closes over ok, so flipping it below changes the reply to the second
            // call.
            answer = path => ok ? "{\"code\":1}" : "{\"code\":0,\"bizMsg\":\"no questions\"}";
            var service = new AnswerCardService();

            Assert.True(await service.ExerciseCheck("5"));
            var call = server.Next();
            Assert.Equal("/evnevex/live/api/exercise/exercise/check", call.Path);
            Assert.Equal("5", call.Params["testId"]);
            AssertSigned(call.Params, "sign", "timestamp");

            ok = false;
            // The second request stays unread in Received; only the result is checked.
            Assert.False(await service.ExerciseCheck("5"));
        }

        [Fact]
        public async Task AnswerCard_DeleteExercise_SendsTheCurrentUser()
        {
            // Uses the default code 1 reply.
            Assert.True(await new AnswerCardService().DeleteExercise(5));
            var call = server.Next();
            Assert.Equal("/evnevex/live/api/exercise/delete", call.Path);
            // userCode is not an argument; it comes from App.userCode.
            Assert.Equal(("5", "t1"), (call.Params["testId"], call.Params["userCode"]));
            AssertSigned(call.Params, "sign", "timestamp");
        }

        [Fact]
        public async Task Meeting_UserListComesFromTheV3List()
        {
            answer = path => "{\"code\":1,\"data\":{\"userList\":[{\"userCode\":\"s1\",\"userName\":\"A\"},{\"userCode\":\"s2\",\"userName\":\"B\"}]}}";

            var users = await new MeetingServices().GetMeetingUserList();
            // The user codes keep the order of the reply's userList.
            Assert.Equal(new[] { "s1", "s2" }, users.data.userList.ConvertAll(u => u.userCode));
            var call = server.Next();
            Assert.Equal("/evnevex/live/api/room/online/user/list/V3", call.Path);
            AssertSigned(call.Params, "sign", "timestamp");
        }

        [Fact]
        public async Task Meeting_UserListAsksTheServerTheServiceWasGiven()
        {
            answer = path => "{\"code\":1,\"data\":{\"userList\":[{\"userCode\":\"s1\",\"userName\":\"A\"}]}}";
            App.serverUrl = "http://127.0.0.1:" + LoopbackServer.FreePort(); // nothing listens there

            // Since App.serverUrl has no listener, a successful reply proves the URL passed to the
            // constructor takes precedence.
            var users = await new MeetingServices(server.BaseUrl).GetMeetingUserList();
            Assert.NotNull(users);
            Assert.Equal("s1", Assert.Single(users.data.userList).userCode);
            Assert.Equal("/evnevex/live/api/room/online/user/list/V3", server.Next().Path);
        }

        [Fact]
        public async Task AssistantRoomCalls_PullLinesForItsUser_OwnPushAddress_FusingOnlyWhenTheBackendAgrees()
        {
            // The fuse path answers according to fused; the two stream paths always succeed.
            bool fused = true;
            answer = path => path switch
            {
                "/evnevex/live/api/room/get/pull/stream" => "{\"code\":1,\"data\":[{\"streamType\":\"cdn2\",\"screen\":{\"rtmpUrl\":\"rtmp://s2\"}}]}",
                "/evnevex/live/api/room/get/mic/connect/push/stream" => "{\"code\":1,\"data\":{\"pushFlowAddress\":\"rtmp://push\"}}",
                _ => fused ? "{\"code\":1}" : "{\"code\":0,\"bizCode\":\"E1\"}"
            };
            var service = new RoomService();

            Assert.Equal("rtmp://s2", (await service.GetRoomPullStream()).data[0].screen.rtmpUrl);
            var pull = server.Next();
            // The pull request carries the current user from App.userCode.
            Assert.Equal("t1", pull.Params["userCode"]);
            AssertSigned(pull.Params, "signature", "timeStamp");
            // Called with null; the push address is still read from the reply.
            Assert.Equal("rtmp://push", (await service.GetMicPushStream(null)).data.pushFlowAddress);
            Assert.Equal("/evnevex/live/api/room/get/mic/connect/push/stream", server.Next().Path);
            Assert.True(await service.RoomFusing("7", "100"));
            var fuse = server.Next();
            // roomId is the argument given to RoomFusing.
            Assert.Equal(("/evnevex/live/api/room/fuse", "100"), (fuse.Path, fuse.Params["roomId"]));
            fused = false;
            // The code 0 reply with a bizCode makes RoomFusing return false.
            Assert.False(await service.RoomFusing("7", "100"));
        }

        /// <summary>
        /// Records what the code hands to the IM client.
        /// </summary>
        private sealed class RecordingImClient : ImClientInterface
        {
            /// <summary>
            /// InitParams and Connected record what InitConfig, Connect and Disconnect were given.
            /// </summary>
            public object InitParams;
            public bool Connected;
            /// <summary>
            /// Each SendCustomMsg call appends one entry in call order, so im.Sent[1] is the second
            /// message sent.
            /// </summary>
            public List<(string Type, List<string> Targets, string Sender, string Msg)> Sent = new List<(string, List<string>, string, string)>();

            /// <summary>
            /// The events exist to satisfy the interface and are never raised here, so no incoming
            /// IM traffic reaches the code under test.
            /// </summary>
            public event ImClientOnMessageHandler OnMessage;
            public event ImClientOnOpenHandler OnOpen;
            public event ImClientOnConnectionChangedHandelr OnConnectionChanged;
            public event ImClientOnErrorHandler OnError;
            public event ImClientOnKickedOutHandler OnKickedOut;

            public void InitConfig(object para) => InitParams = para;
            public LoginState Connect() { Connected = true; return LoginState.Success; }
            public void Disconnect(bool isLogout, bool isWaitLogout = false) => Connected = false;
            /// <summary>
            /// The raw send and the Resp* calls throw NotSupportedException, so a test fails if the
            /// code under test uses them.
            /// </summary>
            public void SendRawMsg(object data) => throw new NotSupportedException();
            public bool SendCustomMsg(string sendType, List<string> lstTargetId, string senderId, string msg)
            {
                Sent.Add((sendType, lstTargetId, senderId, msg));
                // Every send is reported as delivered.
                return true;
            }
            public Task<BaseEntity> RespMessage(string url, string body) => throw new NotSupportedException();
            public Task<BaseEntity> RespMessageWithUid(string url, string body) => throw new NotSupportedException();
            public Task<BaseEntity> RespMessageMicInvi(string url, string body) => throw new NotSupportedException();
            public Task<BaseEntity> RespMessageWithGid(string url, string body, string gid) => throw new NotSupportedException();
            public Task<BaseEntityCheck> RespMessageWithUidCheck(string url, string body) => throw new NotSupportedException();
            /// <summary>
            /// History is always empty.
            /// </summary>
            public List<HistoryMessageEntity> GetHistoryMessages() => new List<HistoryMessageEntity>();
        }
    }
}
