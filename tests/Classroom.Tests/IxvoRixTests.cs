/*
 * Exercises the IxvoRix upload, local WebSocket and message-parsing code against loopback servers.
 * Serve turns a list of (status, body) pairs into a LoopbackServer that answers requests in order.
 * TempFile makes a zero-filled file of a given size, so the upload tests can check exactly which
 * byte ranges were sent and how each reply steers the upload. The WebSocket test hosts
 * AssistantWsBehavior in websocket-sharp and talks to it with a websocket-sharp client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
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
        /// <summary>Answers each request with the next reply (status, body).</summary>
        private static LoopbackServer Serve(params (int status, string body)[] replies)
        {
            // Replies are used one per request. A request after the queue is empty makes Dequeue
            // throw inside the listener loop, so that request is recorded but gets no body
            // written.
            var queue = new Queue<(int status, string body)>(replies);
            return new LoopbackServer((req, body, resp) =>
            {
                var (status, text) = queue.Dequeue();
                resp.StatusCode = status;
                return text;
            });
        }

        private static string TempFile(long length)
        {
            string file = Path.GetTempFileName();
            using (var fs = File.OpenWrite(file))
            {
                // Only the size matters to the upload; SetLength fills the new bytes with zeros.
                fs.SetLength(length);
            }
            return file;
        }

        [Fact]
        public void UploadFile_ResumesAtSegmentBoundary_AndRetriesFailedSegment()
        {
            const long MiB = 1024 * 1024;
            string file = TempFile(11 * MiB);
            using var server = Serve((500, "busy"), (200, "{\"upoadFlag\":true}"), (200, "{\"upoadFlag\":true,\"url\":\"v.mp4\"}"));

            string result = new HttpUtilize().UploadFile(new VideoInfoEntity(), server.BaseUrl + "/upload/", file, 5 * MiB + 1000, null, null, Encoding.UTF8);

            Assert.Contains("v.mp4", result);
            // The file is 11 MiB, 11534336 bytes, and the start offset is 5 MiB + 1000, 5243880.
            // The expected ranges begin at 5242880, so the upload starts at the 5 MiB boundary
            // below the offset. The 500 reply makes the same range go again, and the last range
            // holds the 1 MiB remainder.
            Assert.Equal(new[] { "bytes 5242880-10485759/11534336", "bytes 5242880-10485759/11534336", "bytes 10485760-11534335/11534336" }, server.Received.Select(r => r.Headers["Content-Range"]));
        }

        [Fact]
        public void UploadFile_StopsAtRejectedSegment()
        {
            string file = TempFile(6 * 1024 * 1024);
            using var server = Serve((200, "{\"upoadFlag\":false}"));

            // A 6 MiB file from offset 0 would need a second segment, yet the false upoadFlag in
            // the first reply ends the upload: one request arrives and its reply text is returned.
            string result = new HttpUtilize().UploadFile(new VideoInfoEntity(), server.BaseUrl + "/upload/", file, 0, null, null, Encoding.UTF8);

            Assert.Contains("false", result);
            Assert.Single(server.Received);
        }

        [Fact]
        public void LocalServer_RaisesMessageEvent_AndRepliesToSender()
        {
            int port = LoopbackServer.FreePort();
            var server = new WebSocketServer(IPAddress.Loopback, port);
            string received = null;
            var opened = new ManualResetEventSlim();
            server.AddWebSocketService<AssistantWsBehavior>("/teacher", behavior =>
            {
                behavior.OnWsOpen += args => opened.Set();
                // The initializer runs for the session's behavior. received is set before OnSend,
                // so once the client has the reply the server-side value is already in place.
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
                    // The client sends only after the server has raised OnWsOpen.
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

        [Fact]
        public void MessageHelp_TruncatedMessage_RaisesTheParseError()
        {
            byte[] data = IxvoRix.Helper.BWebSocket.MessageHelp.Serialize(new IxvoRix.Helper.BWebSocket.Entity.Message { id = 1, req = true, body = Encoding.UTF8.GetBytes("{\"messageType\":\"live_course_answered_student\"}") });

            // Dropping the last five bytes leaves a message the parser cannot finish; ThrowsAny
            // accepts any exception type.
            Assert.ThrowsAny<Exception>(() => IxvoRix.Helper.BWebSocket.MessageHelp.DeSerialize(data.Take(data.Length - 5).ToArray()));
        }
    }
}
