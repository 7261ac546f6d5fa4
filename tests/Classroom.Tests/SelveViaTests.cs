/*
 * Tests the SelveVia messaging layer: protobuf serialization of Message, the JSON envelope built
 * by MessageFactory, signed gateway calls from WsMessageServices, and the BWebSocketClient and
 * AssistantWsBehavior WebSocket paths. HTTP calls go to LoopbackServer, and the WebSocket tests
 * host a websocket-sharp server on a FreePort port. SelveViaEchoBehavior plays the IM server: it
 * decodes each binary frame, records it and sends the same bytes back. A client's own message
 * therefore returns to it as an incoming one. The socket tests wait for the server's open signal
 * before sending and stop the server in finally.
 */
using jaltatro.Entity.ImMessage;
using Newtonsoft.Json.Linq;
using SelveVia.BWebSocket;
using SelveVia.Const;
using SelveVia.Entity;
using SelveVia.Entity.Param;
using SelveVia.Services;
using SelveVia.WebSocketServer.Behavior;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using WebSocketSharp;
using WebSocketSharp.Server;
using Xunit;

namespace Classroom.Tests
{
    public class SelveViaTests
    {
        /// <summary>
        /// All fields hold distinct values, so each assertion shows which parameter ended up in
        /// which request field.
        /// </summary>
        private static AppImParam ImParam(string serverUrl) => new AppImParam
        {
            serverUrl = serverUrl, appKey = "ak", roomId = "r1", partnerId = "p1", userCode = "u1", groupId = "g1", joinCode = "j1"
        };

        [Fact]
        public void Message_ProtobufRoundTrip()
        {
            var msg = new Message { id = 7, gid = "g1", headers = new Dictionary<string, string> { { "uid", "u1" } }, body = Encoding.UTF8.GetBytes("{}"), messageTag = "T" };
            msg.type.Add(Message.MessageType.Chat);
            // type is a repeated field; the round trip must keep both entries in order.
            msg.type.Add(Message.MessageType.Ack);

            Message back = MessageHelp.DeSerialize(MessageHelp.Serialize(msg));

            Assert.Equal((7L, "g1", "u1", "{}", "T"), (back.id, back.gid, back.headers["uid"], Encoding.UTF8.GetString(back.body), back.messageTag));
            Assert.Equal(new[] { Message.MessageType.Chat, Message.MessageType.Ack }, back.type);
        }

        [Fact]
        public void MessageFactory_BodyKeepsTheSender()
        {
            var factory = new MessageFactory("g1", new User { userCode = "t1", userName = "teacher", deviceType = 2 });
            // These calls build other messages from the same factory; the notice built afterwards
            // must still carry the factory's own user, not s1 or s2.
            factory.MessageUserOnLine("s1", "student", "", 1);
            factory.MessageUserSendDevice(1, 1, "s2", "student2", "", 1);

            string json = factory.GetMessageContentJson("EVNEVEX:MESSAGE_CLASS_NOTICE", 5, jaltatro.Common.JsonHelper.ToJson(factory.MessageNotice("hi")));

            JObject outer = JObject.Parse(json);
            // messageContent is itself a JSON string, so it is parsed a second time;
            // messageSequence comes out as the string 5.
            JObject content = JObject.Parse((string)outer["messageContent"]);
            Assert.Equal(("EVNEVEX:MESSAGE_CLASS_NOTICE", "5"), ((string)outer["messageTag"], (string)outer["messageSequence"]));
            Assert.Equal(("g1", "hi", "t1", 2), ((string)content["groupId"], (string)content["content"], (string)content["user"]["userCode"], (int)content["user"]["deviceType"]));
        }

        [Fact]
        public async Task WsMessageServices_SignsGatewayCall()
        {
            using var server = new LoopbackServer((p, b, resp) => "{\"code\":1}");
            var result = await new WsMessageServices(server.BaseUrl, ImParam(server.BaseUrl)).RespMessageWithUid("/evnevex/live/api/message/force/off/mic", "b1");

            var req = server.Next();
            var form = HttpUtility.ParseQueryString(req.Body);
            // The expected value is the lower-case hex MD5 of "ak" + requestTime; signStr is
            // lower-cased before comparing, so the service's hex case does not matter.
            string md5 = string.Concat(MD5.HashData(Encoding.UTF8.GetBytes("ak" + form["requestTime"])).Select(x => x.ToString("x2")));
            Assert.Equal("/evnevex/live/api/message/force/off/mic", req.Path);
            Assert.Equal(md5, form["signStr"].ToLower());
            // uid comes from userCode, and roomId, partnerId and joinCode come from the AppImParam
            // values.
            Assert.Equal(("b1", "u1", "r1", "p1", "j1"), (form["body"], form["uid"], form["roomId"], form["partnerId"], form["joinCode"]));
            Assert.True(result.success);
        }

        [Fact]
        public async Task WsMessageServices_FailedRequest()
        {
            using var server = new LoopbackServer((p, b, resp) => { resp.StatusCode = 500; return "x"; });
            var services = new WsMessageServices(server.BaseUrl, ImParam(server.BaseUrl));

            var resp = await services.RespMessage("/x", "b1");
            // A 500 reply to RespMessage gives an entity with success false, while TimOnline gives
            // null.
            Assert.False(resp.success);
            Assert.Null(await services.TimOnline("p1", "r1", "u1"));
        }

        [Fact]
        public void BWebSocketClient_SendsAndReceivesOverWebSocket()
        {
            int port = LoopbackServer.FreePort();
            var server = new WebSocketServer(System.Net.IPAddress.Loopback, port);
            var received = new BlockingCollection<Message>();
            var opened = new ManualResetEventSlim();
            server.AddWebSocketService<SelveViaEchoBehavior>("/ws", b => { b.Received = received; b.Opened = opened; });
            server.Start();
            try
            {
                var client = new BWebSocketClient();
                // The AppParam server URL is port 1 on loopback; this test checks only WebSocket
                // traffic.
                client.InitConfig(new WebSocketInitParams { WsUrl = $"ws://127.0.0.1:{port}/ws", AppParam = ImParam("http://127.0.0.1:1") });
                var got = new BlockingCollection<(string Tag, dynamic Body, string Gid)>();
                // OnMessage receives the message tag, the decoded content as a dynamic object, and
                // the group id.
                client.OnMessage += (tag, body, gid) => got.Add((tag, body, gid));

                Assert.Equal(LoginState.Success, client.Connect());
                Assert.True(opened.Wait(5000));
                string msg = new MessageFactory("g1", new User()).GetMessageContentJson("EVNEVEX:MESSAGE_CLASS_NOTICE", 3, "{\"content\":\"hi\"}");
                // A Group message to g1 from u1; the echo server records what the client encoded
                // and returns it.
                Assert.True(client.SendCustomMsg("Group", new List<string> { "g1" }, "u1", msg));

                Assert.True(received.TryTake(out Message sent, 5000));
                // The sender goes into the uid header and the target group into gid.
                Assert.Equal(("u1", "g1"), (sent.headers["uid"], sent.gid));
                Assert.True(got.TryTake(out var echo, 5000));
                // The echoed frame arrives as an incoming message whose body content is the hi
                // from the JSON passed to GetMessageContentJson.
                Assert.Equal(("EVNEVEX:MESSAGE_CLASS_NOTICE", "hi", "g1"), (echo.Tag, (string)echo.Body.content, echo.Gid));
                client.Disconnect(true, true);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void BWebSocketClient_AnswersSignInWithConfirmOnline()
        {
            using var http = new LoopbackServer((p, b, resp) => "{\"code\":1}");
            int port = LoopbackServer.FreePort();
            var server = new WebSocketServer(System.Net.IPAddress.Loopback, port);
            var opened = new ManualResetEventSlim();
            server.AddWebSocketService<SelveViaEchoBehavior>("/ws", b => { b.Received = new BlockingCollection<Message>(); b.Opened = opened; });
            server.Start();
            try
            {
                var client = new BWebSocketClient();
                // Here AppParam points at the loopback HTTP server, which receives the
                // confirm-online call.
                client.InitConfig(new WebSocketInitParams { WsUrl = $"ws://127.0.0.1:{port}/ws", AppParam = ImParam(http.BaseUrl) });
                Assert.Equal(LoginState.Success, client.Connect());
                Assert.True(opened.Wait(5000));
                string msg = new MessageFactory("g1", new User()).GetMessageContentJson(MessageTagConst.MESSAGE_CLASS_CONFIRM_ONLINE, 4, "{}");
                // After the echo, the test expects a POST to confirm/online with uid u1 on the
                // HTTP server from AppParam.
                client.SendCustomMsg("Group", new List<string> { "g1" }, "u1", msg);

                var req = http.Next();
                Assert.Equal(("/evnevex/live/api/room/confirm/online", "u1"), (req.Path, HttpUtility.ParseQueryString(req.Body)["uid"]));
                client.Disconnect(true, true);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void BWebSocketClient_NoServerFailsLogin()
        {
            var client = new BWebSocketClient();
            client.InitConfig(new WebSocketInitParams { WsUrl = $"ws://127.0.0.1:{LoopbackServer.FreePort()}/ws", AppParam = ImParam("http://127.0.0.1:1") });
            // Nothing listens on the port, so Connect reports LoginFailed instead of throwing.
            Assert.Equal(LoginState.LoginFailed, client.Connect());
        }

        [Fact]
        public void AssistantWsBehavior_RaisesEventsAndReplies()
        {
            int port = LoopbackServer.FreePort();
            var server = new WebSocketServer(System.Net.IPAddress.Loopback, port);
            var events = new BlockingCollection<string>();
            server.AddWebSocketService<AssistantWsBehavior>("/", b =>
            {
                b.OnWsOpen += a => events.Add("open");
                // The handler replies through the event args' Behavior, so the echo goes to the
                // session that sent the message.
                b.OnWsMessage += a => a.Behavior.OnSend("echo:" + a.Args.Data);
                b.OnWsClose += a => events.Add("close");
            });
            server.Start();
            try
            {
                var replies = new BlockingCollection<string>();
                using var ws = new WebSocket($"ws://127.0.0.1:{port}/");
                ws.OnMessage += (s, e) => replies.Add(e.Data);
                ws.Connect();
                // Open must arrive before the first send; the close event is taken only after
                // ws.Close.
                Assert.True(events.TryTake(out string open, 5000));
                ws.Send("hi");

                Assert.True(replies.TryTake(out string reply, 5000));
                Assert.Equal("echo:hi", reply);
                ws.Close();
                Assert.True(events.TryTake(out string close, 5000));
                // The two events are checked as a pair to confirm that open came first and close
                // second.
                Assert.Equal(("open", "close"), (open, close));
            }
            finally
            {
                server.Stop();
            }
        }
    }

    /// <summary>
    /// Plays the IM server: records each protobuf message and sends it back.
    /// </summary>
    public class SelveViaEchoBehavior : WebSocketBehavior
    {
        /// <summary>
        /// Set through the initializer passed to AddWebSocketService.
        /// </summary>
        public BlockingCollection<Message> Received { get; set; }
        public ManualResetEventSlim Opened { get; set; }

        // websocket-sharp drops a message that arrives while the server is still opening (BeginInvoke on .NET 10),
        // so the tests send only after this.
        protected override void OnOpen() => Opened.Set();

        protected override void OnMessage(MessageEventArgs e)
        {
            Message msg = MessageHelp.DeSerialize(e.RawData);
            // Ping frames are neither recorded nor echoed, so Received holds only the test's own
            // messages.
            if (msg.type.Contains(Message.MessageType.Ping))
                return;
            Received.Add(msg);
            // RawData goes back unchanged as a binary frame, so the client decodes its own
            // serialized message.
            Send(e.RawData);
        }
    }
}
