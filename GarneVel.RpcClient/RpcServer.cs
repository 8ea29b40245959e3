using System;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GarneVel
{
    /// <summary>
    /// The server side of RpcClient's transport, for a program that answers requests of its own.
    /// The endpoint is a port number (it listens on 127.0.0.1 at that port) or else a pipe name.
    /// Each connection carries one request, as RpcClient sends it: a line with the JSON string of
    /// the client's id, then a line with the request. A JSON string goes to the text handler; an
    /// object {"raw": "&lt;Base64&gt;"} goes to the raw handler. The answer is one line
    /// {"response": ...}, the text or the Base64 of the bytes that the handler gave (null if none).
    /// The caller's pid is the one the system tells (the owner of the TCP socket on Linux, the
    /// pipe's client on Windows), else 0.
    /// </summary>
    public class RpcServer
    {
        public delegate bool RequestHandler(string request, out string response, uint clientPid);

        public delegate bool RawRequestHandler(byte[] request, out byte[] response, uint clientPid);

        private readonly string _endpoint;
        private RequestHandler _handler;
        private RawRequestHandler _rawHandler;
        private TcpListener _listener;
        private volatile bool _stopped;
        private NamedPipeServerStream _waitingPipe;

        public RpcServer(string endpoint)
        {
            _endpoint = endpoint;
        }

        /// <summary>
        /// Starts listening and returns; requests are answered on worker threads.
        /// </summary>
        public void Start(RequestHandler handler, RawRequestHandler rawHandler)
        {
            _handler = handler;
            _rawHandler = rawHandler;
            _stopped = false;
            if (int.TryParse(_endpoint, NumberStyles.None, CultureInfo.InvariantCulture, out int port))
            {
                _listener = new TcpListener(IPAddress.Loopback, port);
                _listener.Start();
                new Thread(AcceptTcp) { IsBackground = true, Name = "RpcServer " + _endpoint }.Start();
            }
            else
            {
                new Thread(AcceptPipe) { IsBackground = true, Name = "RpcServer " + _endpoint }.Start();
            }
        }

        public void Stop()
        {
            _stopped = true;
            _listener?.Stop();
            _listener = null;
            try
            {
                _waitingPipe?.Dispose();
            }
            catch (Exception)
            {
                // the pipe is closing anyway
            }
        }

        private void AcceptTcp()
        {
            TcpListener listener = _listener;
            while (!_stopped)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    using (client)
                    {
                        Answer(client.GetStream(), TcpClientPid((IPEndPoint)client.Client.RemoteEndPoint));
                    }
                });
            }
        }

        private void AcceptPipe()
        {
            while (!_stopped)
            {
                var pipe = new NamedPipeServerStream(_endpoint, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                    PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                _waitingPipe = pipe;
                try
                {
                    pipe.WaitForConnection();
                }
                catch (Exception)
                {
                    pipe.Dispose();
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    using (pipe)
                    {
                        Answer(pipe, PipeClientPid(pipe));
                    }
                });
            }
        }

        private void Answer(Stream stream, uint clientPid)
        {
            try
            {
                var reader = new StreamReader(stream, new UTF8Encoding(false));
                var writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };
                if (reader.ReadLine() == null)
                {
                    return;
                }
                JToken request = JToken.Parse(reader.ReadLine() ?? "null");
                JToken answer;
                if (request.Type == JTokenType.Object && request["raw"] != null)
                {
                    _rawHandler(Convert.FromBase64String((string)request["raw"]), out byte[] response, clientPid);
                    answer = response == null ? JValue.CreateNull() : new JValue(Convert.ToBase64String(response));
                }
                else
                {
                    _handler(request.Type == JTokenType.String ? (string)request : request.ToString(Formatting.None), out string response, clientPid);
                    answer = response == null ? JValue.CreateNull() : new JValue(response);
                }
                writer.WriteLine(new JObject(new JProperty("response", answer)).ToString(Formatting.None));
            }
            catch (Exception)
            {
                // the client went away or sent what is no request: nothing to answer
            }
        }

        /// <summary>
        /// On Linux, the process that holds the client's end of the socket: its inode in
        /// /proc/net/tcp, then the process with a descriptor on that socket.
        /// </summary>
        private static uint TcpClientPid(IPEndPoint remote)
        {
            try
            {
                if (!File.Exists("/proc/net/tcp"))
                {
                    return 0;
                }
                string local = "0100007F:" + remote.Port.ToString("X4");
                string inode = File.ReadLines("/proc/net/tcp").Skip(1)
                    .Select(l => l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    .Where(f => f.Length > 9 && f[1] == local).Select(f => f[9]).FirstOrDefault();
                if (inode == null)
                {
                    return 0;
                }
                string target = "socket:[" + inode + "]";
                foreach (string dir in Directory.GetDirectories("/proc"))
                {
                    if (!uint.TryParse(Path.GetFileName(dir), out uint pid))
                    {
                        continue;
                    }
                    try
                    {
                        if (Directory.GetFiles(Path.Combine(dir, "fd")).Any(fd => ReadLink(fd) == target))
                        {
                            return pid;
                        }
                    }
                    catch (Exception)
                    {
                        // another user's process
                    }
                }
            }
            catch (Exception)
            {
                // no /proc to read
            }
            return 0;
        }

        private static string ReadLink(string path)
        {
            var buffer = new byte[256];
            int length = readlink(path, buffer, buffer.Length);
            return length <= 0 ? null : Encoding.UTF8.GetString(buffer, 0, length);
        }

        private static uint PipeClientPid(NamedPipeServerStream pipe)
        {
            try
            {
                return Environment.OSVersion.Platform == PlatformID.Win32NT
                    && GetNamedPipeClientProcessId(pipe.SafePipeHandle.DangerousGetHandle(), out uint pid) ? pid : 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int readlink(string path, byte[] buffer, int size);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetNamedPipeClientProcessId(IntPtr pipe, out uint clientProcessId);
    }
}
