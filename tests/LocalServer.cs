/*
 * Test helpers: the local-server setting, and an HTTP listener on loopback that stands in for the
 * service. Runs map docker.example and public.docker.example to 127.0.0.1 (.ci/run), so Host's
 * local addresses (port 10000 for web and API, 10003 for the CDN) reach these listeners.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using Desktop.Properties;

namespace Desktop.Tests
{
    internal static class TestHost
    {
        /// <summary>Call before Host is first used: Host reads the setting once.</summary>
        internal static void UseLocalServer()
        {
            Settings.Default.UseLocalServer = true;
        }
    }

    internal sealed class LocalServer : IDisposable
    {
        internal sealed class Request
        {
            public string Method;
            public Uri Url;
            public WebHeaderCollection Headers;
            public byte[] Body;
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly Func<Request, byte[]> _answer;
        public readonly List<Request> Requests = new List<Request>();

        /// <summary>
        /// Serves every request on the port with the bytes answer returns, or 404 when it returns
        /// null.
        /// </summary>
        internal LocalServer(int port, Func<Request, byte[]> answer)
        {
            _answer = answer;
            _listener.Prefixes.Add(string.Format("http://*:{0}/", port));
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                var body = new MemoryStream();
                context.Request.InputStream.CopyTo(body);
                var request = new Request
                {
                    Method = context.Request.HttpMethod,
                    Url = context.Request.Url,
                    Headers = new WebHeaderCollection { context.Request.Headers },
                    Body = body.ToArray()
                };
                lock (Requests) Requests.Add(request);
                var bytes = _answer(request);
                context.Response.StatusCode = bytes == null ? 404 : 200;
                if (bytes != null) context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
