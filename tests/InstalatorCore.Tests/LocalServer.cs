/*
 * Serves HTTP on a free loopback port for the tests. Each request is recorded with its path,
 * Authorization header and body, then answered with the status and body the handler returns for
 * that path. Requests are handled one at a time on a background loop, so a handler that blocks
 * holds back later requests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace InstalatorCore.Tests
{
    /// <summary>
    /// An HTTP server on 127.0.0.1 that answers each request with the handler's status and body and
    /// keeps what it was sent.
    /// </summary>
    internal sealed class LocalServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Func<string, (int Status, string Body)> _handler;

        public LocalServer(Func<string, (int Status, string Body)> handler)
        {
            // Port 0 lets the system pick a free port; the probe is stopped so the HttpListener
            // can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            _handler = handler;
            _listener.Prefixes.Add(Url);
            _listener.Start();
            Task.Run(Serve);
        }

        public string Url { get; }

        public List<(string Path, string Authorization, string Body)> Requests { get; } = new List<(string, string, string)>();

        public void Dispose() => _listener.Close();

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                var request = context.Request;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    // The list is filled on the serving thread and read by the tests, so additions
                    // are locked.
                    lock (Requests)
                    {
                        Requests.Add((request.Url.AbsolutePath, request.Headers["Authorization"], reader.ReadToEnd()));
                    }
                }

                var (status, body) = _handler(request.Url.AbsolutePath);
                // A null body is sent as empty, and the length is set before writing.
                var bytes = Encoding.UTF8.GetBytes(body ?? "");
                context.Response.StatusCode = status;
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }
    }
}
