using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using IxvoRix;
using IxvoRix.BWebSocket;
using IxvoRix.BWebSocket.Behavior;
using WebSocketSharp.Server;
using Xunit;

namespace Classroom.Tests
{
    public class IxvoRixTests
    {
        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>Answers each POST with the next reply (status, body) and records its Content-Range.</summary>
        private static (string url, List<string> ranges, Thread thread) Serve(params (int status, string body)[] replies)
        {
            string url = "http://127.0.0.1:" + FreePort() + "/upload/";
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            var ranges = new List<string>();
            var thread = new Thread(() =>
            {
                foreach (var (status, body) in replies)
                {
                    var ctx = listener.GetContext();
                    ranges.Add(ctx.Request.Headers["Content-Range"]);
                    ctx.Request.InputStream.CopyTo(Stream.Null);
                    ctx.Response.StatusCode = status;
                    byte[] b = Encoding.UTF8.GetBytes(body);
                    ctx.Response.OutputStream.Write(b, 0, b.Length);
                    ctx.Response.Close();
                }
                listener.Stop();
            });
            thread.Start();
            return (url, ranges, thread);
        }

        private static string TempFile(long length)
        {
            string file = Path.GetTempFileName();
            using (var fs = File.OpenWrite(file))
            {
                fs.SetLength(length);
            }
            return file;
        }

        [Fact]
        public void UploadFile_ResumesAtSegmentBoundary_AndRetriesFailedSegment()
        {
            const long MiB = 1024 * 1024;
            string file = TempFile(11 * MiB);
            var (url, ranges, thread) = Serve((500, "busy"), (200, "{\"upoadFlag\":true}"), (200, "{\"upoadFlag\":true,\"url\":\"v.mp4\"}"));

            string result = new HttpUtilize().UploadFile(new VideoInfoEntity(), url, file, 5 * MiB + 1000, null, null, Encoding.UTF8);

            thread.Join();
            Assert.Contains("v.mp4", result);
            Assert.Equal(new[] { "bytes 5242880-10485759/11534336", "bytes 5242880-10485759/11534336", "bytes 10485760-11534335/11534336" }, ranges);
        }

        [Fact]
        public void UploadFile_StopsAtRejectedSegment()
        {
            string file = TempFile(6 * 1024 * 1024);
            var (url, ranges, thread) = Serve((200, "{\"upoadFlag\":false}"));

            string result = new HttpUtilize().UploadFile(new VideoInfoEntity(), url, file, 0, null, null, Encoding.UTF8);

            thread.Join();
            Assert.Contains("false", result);
            Assert.Single(ranges);
        }

        [Fact]
        public void LocalServer_RaisesMessageEvent_AndRepliesToSender()
        {
            int port = FreePort();
            var server = new WebSocketServer(IPAddress.Loopback, port);
            string received = null;
            var opened = new ManualResetEventSlim();
            server.AddWebSocketService<AssistantWsBehavior>("/teacher", behavior =>
            {
                behavior.OnWsOpen += args => opened.Set();
                behavior.OnWsMessage += args =>
                {
                    received = args.Args.Data;
                    args.Behavior.OnSend("{\"type\":\"start\",\"state\":\"message\"}");
                };
            });
            server.Start();
            try
            {
                string reply = null;
                using (var done = new ManualResetEventSlim())
                using (var client = new WebSocketSharp.WebSocket("ws://127.0.0.1:" + port + "/teacher"))
                {
                    client.OnMessage += (s, e) => { reply = e.Data; done.Set(); };
                    client.Connect();
                    Assert.True(opened.Wait(5000));
                    client.Send("{\"type\":\"board\",\"state\":\"scrollEnd\"}");
                    Assert.True(done.Wait(5000));
                }
                Assert.Equal("{\"type\":\"board\",\"state\":\"scrollEnd\"}", received);
                Assert.Equal("{\"type\":\"start\",\"state\":\"message\"}", reply);
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
