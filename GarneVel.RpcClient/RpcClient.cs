using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using GarneVel.RpcCommon;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GarneVel
{
    /// <summary>
    /// Sends a request (the JSON of a Request) to the add-in service on this machine and returns the
    /// JSON of its Response. The service listens on 127.0.0.1, on the port that the environment
    /// variable EVRITRA_RPC_PORT names (DefaultPort if unset). Each message is one line holding a
    /// JSON string: the client writes its id and the request; the service answers with lines
    /// {"progress": ...} and a last line {"response": ...}.
    /// </summary>
    public class RpcClient
    {
        public const int DefaultPort = 28451;

        public delegate RpcCallbackResult ProgressCallBack(string progressData);

        public delegate RpcCallbackResult HeartBeatCallBack();

        private readonly string _clientId;

        public RpcClient(string clientId)
        {
            _clientId = clientId;
        }

        public static int Port =>
            int.TryParse(Environment.GetEnvironmentVariable("EVRITRA_RPC_PORT"), out int port) ? port : DefaultPort;

        public string MakeRequest(string request)
        {
            return MakeRequest(request, null, null);
        }

        /// <summary>
        /// Blocks until the final response. Each progress answer goes to progressCallback, and the
        /// heartbeat is asked between answers; either can cancel, and then null is returned.
        /// </summary>
        public string MakeRequest(string request, ProgressCallBack progressCallback, HeartBeatCallBack heartBeatCallback)
        {
            // The service reads a request's payload as JSON text; one given as an object is sent as its text.
            JObject parsed = JObject.Parse(request);
            if (parsed["Payload"] is JContainer payload)
            {
                parsed["Payload"] = payload.ToString(Formatting.None);
                request = parsed.ToString(Formatting.None);
            }
            using (var tcp = new TcpClient("127.0.0.1", Port))
            using (var stream = tcp.GetStream())
            using (var reader = new StreamReader(stream, new UTF8Encoding(false)))
            using (var writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true })
            {
                writer.WriteLine(JsonConvert.SerializeObject(_clientId));
                writer.WriteLine(JsonConvert.SerializeObject(request));
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    JObject message = JObject.Parse(line);
                    if (message.TryGetValue("response", out JToken response))
                    {
                        return response.ToString();
                    }
                    if (progressCallback?.Invoke(message["progress"]?.ToString()) == RpcCallbackResult.Cancel
                        || heartBeatCallback?.Invoke() == RpcCallbackResult.Cancel)
                    {
                        return null;
                    }
                }
                throw new IOException("the add-in service closed the connection before its response");
            }
        }
    }
}
