using System;
using System.Collections.Specialized;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace Classroom.Tests
{
    /// <summary>
    /// Loopback HTTP server for the 003/007 tests: records each request and answers through a handler.
    /// </summary>
    internal sealed class SelveViaTestServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        public string BaseUrl { get; }
        public BlockingCollection<(string Path, string Body, NameValueCollection Headers)> Received { get; } = new BlockingCollection<(string, string, NameValueCollection)>();

        public SelveViaTestServer(Func<string, string, HttpListenerResponse, string> respond)
        {
            BaseUrl = "http://127.0.0.1:" + FreePort();
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = await listener.GetContextAsync(); } catch { return; }
                    string body = new StreamReader(ctx.Request.InputStream, ctx.Request.ContentEncoding).ReadToEnd();
                    string path = ctx.Request.Url.AbsolutePath;
                    Received.Add((path, body, ctx.Request.Headers));
                    string answer = respond(path, body, ctx.Response);
                    using (StreamWriter w = new StreamWriter(ctx.Response.OutputStream)) w.Write(answer);
                }
            });
        }

        public (string Path, string Body, NameValueCollection Headers) Next()
        {
            Assert.True(Received.TryTake(out var r, 10000), "no request");
            return r;
        }

        public static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Dispose() => listener.Close();
    }
}
