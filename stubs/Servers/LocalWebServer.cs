// Stand-in for the web servers outside this machine (the telemetry upload server, the update
// catalog and package servers): an HTTP server on 127.0.0.1 that a setting points the code at.
// GET and HEAD serve the files under a folder (a folder's address, ending in /, its index.html);
// any other request's body is kept and answered with Status.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Stubs.Servers
{
    public sealed class LocalWebServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        // Port 0: a free port of its choosing.
        public LocalWebServer(string root = null, int port = 0)
        {
            Root = root;
            var probe = new TcpListener(IPAddress.Loopback, port);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string Root { get; }

        public int Port { get; }

        public string BaseUrl => $"http://127.0.0.1:{Port}/";

        public ConcurrentQueue<string> Posts { get; } = new ConcurrentQueue<string>();

        public int Status { get; set; } = 200;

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
                try
                {
                    Answer(context);
                }
                catch (Exception)
                {
                    context.Response.Abort();
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            HttpListenerResponse response = context.Response;
            if (request.HttpMethod == "GET" || request.HttpMethod == "HEAD")
            {
                string file = Root == null ? null : Path.Combine(Root, Uri.UnescapeDataString(request.Url.AbsolutePath).TrimStart('/'));
                // A folder's address (ending in /) serves the folder's index.html.
                file = file != null && file.EndsWith("/") ? file + "index.html" : file;
                if (file == null || !File.Exists(file))
                {
                    response.StatusCode = 404;
                    response.Close();
                    return;
                }
                byte[] content = File.ReadAllBytes(file);
                response.ContentType = "application/octet-stream";
                response.ContentLength64 = content.Length;
                if (request.HttpMethod == "GET")
                {
                    response.OutputStream.Write(content, 0, content.Length);
                }
                response.Close();
                return;
            }
            using (var reader = new StreamReader(request.InputStream))
            {
                Posts.Enqueue(reader.ReadToEnd());
            }
            response.StatusCode = Status;
            response.Close();
        }

        public void Dispose()
        {
            _listener.Stop();
        }
    }
}
