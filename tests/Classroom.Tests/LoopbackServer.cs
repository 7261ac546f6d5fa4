/*
 * Runs a minimal HTTP server for the tests on a free loopback port. A background loop takes each
 * request and records it in Received before calling the handler. It then writes the handler's
 * string as the response body, and tests read the records in arrival order through Next. Dispose
 * closes the listener, which ends the loop.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Web;
using Xunit;

namespace Classroom.Tests
{
    /// <summary>
    /// The tests' one loopback HTTP server on 127.0.0.1: records each request (path, body, headers, and its
    /// query and form fields) and answers through a handler, which may set the response's status and headers.
    /// </summary>
    internal sealed class LoopbackServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        public string BaseUrl { get; }
        public BlockingCollection<(string Path, string Body, NameValueCollection Headers, NameValueCollection Params)> Received { get; } = new BlockingCollection<(string, string, NameValueCollection, NameValueCollection)>();

        public LoopbackServer(Func<HttpListenerRequest, string, HttpListenerResponse, string> respond)
        {
            BaseUrl = "http://127.0.0.1:" + FreePort();
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    // Closing the listener makes GetContextAsync throw, which ends the loop
                    // quietly.
                    try { ctx = await listener.GetContextAsync(); } catch { return; }
                    string body = new StreamReader(ctx.Request.InputStream, ctx.Request.ContentEncoding).ReadToEnd();
                    NameValueCollection fields = HttpUtility.ParseQueryString(ctx.Request.Url.Query);
                    // Body fields are merged after query fields; a non-form body such as multipart
                    // text still parses but yields meaningless entries.
                    fields.Add(HttpUtility.ParseQueryString(body));
                    // Recording comes before the handler, so Next sees the request even if the
                    // handler throws.
                    Received.Add((ctx.Request.Url.AbsolutePath, body, ctx.Request.Headers, fields));
                    string answer = respond(ctx.Request, body, ctx.Response);
                    // The handler has already set the status; disposing the writer closes the
                    // output stream, which ends the response.
                    using (StreamWriter w = new StreamWriter(ctx.Response.OutputStream)) w.Write(answer);
                }
            });
        }

        public (string Path, string Body, NameValueCollection Headers, NameValueCollection Params) Next()
        {
            // Waits up to 10 s for a request and fails the test if none arrives.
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
