using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace WidgetShared.Utilities
{
    /// <summary>
    /// Sends a contract and command from the widget add-in to the running widget host. The host
    /// listens on 127.0.0.1, on the port that the environment variable EVRITRA_WIDGET_HOST_RPC_PORT
    /// names (DefaultPort if unset). The client writes the JSON of a Request as one line; the host
    /// answers with the JSON of its Response as one line.
    /// </summary>
    public static class WidgetHostRpcClientHelper
    {
        public const int DefaultPort = 28452;

        private const int TimeoutMilliseconds = 10000;

        public static int Port =>
            int.TryParse(Environment.GetEnvironmentVariable("EVRITRA_WIDGET_HOST_RPC_PORT"), out int port) ? port : DefaultPort;

        /// <summary>
        /// The JSON of the host's Response, or null when the host can't be reached or gives no answer.
        /// </summary>
        public static string SendContractToHost(string contract, string command, string payload = null)
        {
            var request = new Request { Contract = contract, Command = command, Payload = payload };
            try
            {
                using(var tcp = new TcpClient("127.0.0.1", Port) { SendTimeout = TimeoutMilliseconds, ReceiveTimeout = TimeoutMilliseconds })
                using(var stream = tcp.GetStream())
                using(var reader = new StreamReader(stream, new UTF8Encoding(false)))
                using(var writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true })
                {
                    writer.WriteLine(request.ToJson());
                    return reader.ReadLine();
                }
            }
            catch(Exception e)
            {
                LogUtil.Logger.Error("Send " + contract + "-" + command + " to widget host failed: " + e.Message);
            }

            return null;
        }
    }
}
