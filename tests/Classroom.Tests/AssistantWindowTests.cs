using LorvoTix;
using LorvoTix.Service;
using System;
using System.Collections.Concurrent;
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
    /// 005 AssistantWindow's room calls: the teacher's pull lines, the assistant's own link-mic, fusing the class.
    /// </summary>
    public class AssistantWindowTests : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly BlockingCollection<(string Path, NameValueCollection Params)> received = new BlockingCollection<(string, NameValueCollection)>();
        private string answer = "{\"code\":1}";
        private readonly RoomService service;

        public AssistantWindowTests()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            string baseUrl = "http://127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            listener.Prefixes.Add(baseUrl + "/");
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = await listener.GetContextAsync(); } catch { return; }
                    NameValueCollection p = HttpUtility.ParseQueryString(ctx.Request.Url.Query);
                    p.Add(HttpUtility.ParseQueryString(new StreamReader(ctx.Request.InputStream).ReadToEnd()));
                    received.Add((ctx.Request.Url.AbsolutePath, p));
                    using (StreamWriter w = new StreamWriter(ctx.Response.OutputStream)) w.Write(answer);
                }
            });
            App.appKey = "key-1";
            App.roomId = "100";
            App.partnerId = "7";
            App.userCode = "a1";
            App.AppParams = new AppParams { RoomId = "100", PartnerId = "7", UserCode = "a1" };
            service = new RoomService(baseUrl);
        }

        public void Dispose() => listener.Close();

        private (string Path, NameValueCollection Params) Next()
        {
            Assert.True(received.TryTake(out var r, 10000), "no request");
            return r;
        }

        [Fact]
        public async Task PullLines_ComeAsAListWithTheTeachersScreenAndCameraUrls()
        {
            answer = "{\"code\":1,\"data\":[{\"streamName\":\"线路1\",\"streamType\":\"cdn1\",\"userName\":\"T\",\"screen\":{\"rtmpUrl\":\"rtmp://s1\"},\"camera\":{\"rtmpUrl\":\"rtmp://c1\"}},"
                + "{\"streamName\":\"线路2\",\"streamType\":\"cdn2\",\"userName\":\"T\",\"screen\":{\"rtmpUrl\":\"rtmp://s2\"},\"camera\":{\"rtmpUrl\":\"rtmp://c2\"}}]}";
            var result = await service.GetRoomPullStream();
            Assert.Equal(1, result.code);
            var line = result.data.Find(q => q.streamType == "cdn2");
            Assert.Equal("线路2", line.streamName);
            Assert.Equal("rtmp://s2", line.screen.rtmpUrl);
            Assert.Equal("rtmp://c2", line.camera.rtmpUrl);
            var call = Next();
            Assert.Equal("/evnevex/live/api/room/get/pull/stream", call.Path);
            Assert.Equal("a1", call.Params["userCode"]);
        }

        [Fact]
        public async Task OwnLinkMic_GetsItsPushAddressAndMicFlag_AndTheOtherLinkersName()
        {
            answer = "{\"code\":1,\"data\":{\"id\":9,\"pushFlowAddress\":\"rtmp://push\",\"flagMicOff\":1}}";
            var push = await service.GetMicPushStream(null);
            Assert.Equal("rtmp://push", push.data.pushFlowAddress);
            Assert.Equal(1, push.data.flagMicOff);
            Assert.Equal("/evnevex/live/api/room/get/mic/connect/push/stream", Next().Path);

            answer = "{\"code\":1,\"data\":[{\"userCode\":\"a2\",\"userName\":\"助教2\",\"mic\":{\"rtmpUrl\":\"rtmp://m\"}}]}";
            var list = await service.GetMicConnectList();
            Assert.Equal("助教2", list.data[0].userName);
            Assert.Equal("rtmp://m", list.data[0].mic.rtmpUrl);
        }

        [Fact]
        public async Task Fusing_IsDoneOnlyWhenTheBackendAgrees()
        {
            Assert.True(await service.RoomFusing("7", "100"));
            var call = Next();
            Assert.Equal("/evnevex/live/api/room/fuse", call.Path);
            Assert.Equal("100", call.Params["roomId"]);

            answer = "{\"code\":0,\"bizCode\":\"E1\"}";
            Assert.False(await service.RoomFusing("7", "100"));
        }
    }
}
