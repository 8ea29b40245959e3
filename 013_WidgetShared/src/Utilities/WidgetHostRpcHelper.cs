using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace WidgetShared.Utilities
{
    /// <summary>
    /// The widget host's side of WidgetHostRpcClientHelper: listens on 127.0.0.1 at
    /// WidgetHostRpcClientHelper.Port, reads the JSON of one Request per connection as one line,
    /// lets WidgetHostContracthandler answer it and writes the JSON of the Response as one line.
    /// </summary>
    public class WidgetHostRpcHelper
    {
        public static WidgetHostRpcHelper Instance { get; } = new WidgetHostRpcHelper();

        private TcpListener _listener;

        private WidgetHostRpcHelper()
        {
        }

        /// <summary>
        /// Starts listening once; false when the port can't be opened.
        /// </summary>
        public bool StartRpcServer()
        {
            lock(this)
            {
                if(_listener != null)
                {
                    return true;
                }

                try
                {
                    var listener = new TcpListener(IPAddress.Loopback, WidgetHostRpcClientHelper.Port);
                    listener.Start();
                    _listener = listener;
                }
                catch(Exception e)
                {
                    LogUtil.Logger.Error("Start widget host rpc server failed: " + e.Message);
                    return false;
                }
            }

            LogUtil.Logger.Info("Widget host rpc server listens on port " + WidgetHostRpcClientHelper.Port);
            Task.Run(AcceptLoop);
            return true;
        }

        private async Task AcceptLoop()
        {
            while(true)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync();
                }
                catch(Exception e)
                {
                    LogUtil.Logger.Error("Widget host rpc server stopped: " + e.Message);
                    return;
                }

                _ = Task.Run(() => Serve(client));
            }
        }

        private static void Serve(TcpClient client)
        {
            try
            {
                using(client)
                using(var stream = client.GetStream())
                using(var reader = new StreamReader(stream, new UTF8Encoding(false)))
                using(var writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true })
                {
                    var line = reader.ReadLine();
                    var request = string.IsNullOrEmpty(line) ? null : Request.FromJson(line);
                    var response = WidgetHostContracthandler.Instance.Handle(request);
                    LogUtil.Logger.Info("Widget host rpc " + request?.Contract + "-" + request?.Command + ": " + response.ErrorCode);
                    writer.WriteLine(response.ToJson());
                }
            }
            catch(Exception e)
            {
                LogUtil.Logger.Error("Widget host rpc request failed: " + e.Message);
            }
        }
    }
}
