using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GarneVel.IpcStructures
{
    /// <summary>
    /// IPC client of one target service, reached through the named pipe that the target's id (or,
    /// without an id, its name) names. A request is one JSON line {messageId, command, data}; the
    /// reply is one JSON line {messageId, errorCode, errorMessage, data}.
    /// </summary>
    public class UdcClient
    {
        private readonly string _pipeName;
        private readonly object _locker = new object();

        public UdcClient(string targetId, string targetName)
        {
            _pipeName = string.IsNullOrEmpty(targetId) ? targetName : targetId;
        }

        public UdcResponseIpcMessage MakeRequest(string command, JToken data, int timeout)
        {
            var messageId = Guid.NewGuid().ToString();
            lock (_locker)
            {
                try
                {
                    using (var pipe = new NamedPipeClientStream(".", _pipeName ?? string.Empty, PipeDirection.InOut))
                    {
                        pipe.Connect(timeout);
                        var writer = new StreamWriter(pipe, new UTF8Encoding(false)) { AutoFlush = true };
                        writer.WriteLine(new JObject { ["messageId"] = messageId, ["command"] = command, ["data"] = data }.ToString(Formatting.None));
                        var line = new StreamReader(pipe, Encoding.UTF8).ReadLine();
                        if (line == null)
                        {
                            return new UdcResponseIpcMessage { MessageId = messageId, ErrorCode = 500, ErrorMessage = "The target closed the connection without a reply" };
                        }
                        var reply = JObject.Parse(line);
                        return new UdcResponseIpcMessage
                        {
                            MessageId = (string)reply["messageId"] ?? messageId,
                            ErrorCode = (int?)reply["errorCode"] ?? 0,
                            ErrorMessage = (string)reply["errorMessage"],
                            Data = reply["data"]?.Type == JTokenType.String ? (string)reply["data"] : reply["data"]?.ToString(Formatting.None),
                        };
                    }
                }
                catch (TimeoutException)
                {
                    return new UdcResponseIpcMessage { MessageId = messageId, ErrorCode = 408, ErrorMessage = $"Target '{_pipeName}' did not answer within {timeout} ms" };
                }
            }
        }
    }
}
