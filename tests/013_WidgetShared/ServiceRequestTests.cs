using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Evritra.VantageService.Utilities.Contract;
using GarneVel.CoreAddin.ContractHandlers.UpdateOffline;
using GarneVel.CoreAddin.Entry;
using Newtonsoft.Json;
using WidgetShared;
using WidgetShared.Utilities;
using Xunit;

namespace Tests.WidgetShared
{
    /// <summary>
    /// The widget library's requests to the add-in service, answered by a service played on the
    /// loopback address, on the port GarneVel.RpcClient reads from EVRITRA_RPC_PORT.
    /// </summary>
    [Collection("EVRITRA_RPC_PORT")]
    public class ServiceRequestTests
    {
        internal sealed class FakeService : IDisposable
        {
            private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
            private readonly string _oldPort = Environment.GetEnvironmentVariable("EVRITRA_RPC_PORT");
            public readonly List<Request> Requests = new List<Request>();

            public FakeService(Func<Request, Response> answer)
            {
                _listener.Start();
                Environment.SetEnvironmentVariable("EVRITRA_RPC_PORT", ((IPEndPoint)_listener.LocalEndpoint).Port.ToString());
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            using (var client = _listener.AcceptTcpClient())
                            using (var reader = new StreamReader(client.GetStream(), new UTF8Encoding(false)))
                            using (var writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { AutoFlush = true })
                            {
                                var clientId = JsonConvert.DeserializeObject<string>(reader.ReadLine());
                                var request = Request.FromJson(JsonConvert.DeserializeObject<string>(reader.ReadLine()));
                                request.ClientId = request.ClientId ?? clientId;
                                lock (Requests) Requests.Add(request);
                                writer.WriteLine(JsonConvert.SerializeObject(new { response = JsonConvert.SerializeObject(answer(request)) }));
                            }
                        }
                    }
                    catch (Exception) { }
                }) { IsBackground = true }.Start();
            }

            public void Dispose()
            {
                _listener.Stop();
                Environment.SetEnvironmentVariable("EVRITRA_RPC_PORT", _oldPort);
            }
        }

        [Fact]
        public void TriggerRegisterAsksTheWidgetAddinWithItsKey()
        {
            using (var service = new FakeService(r => new Response { ErrorCode = r.Command == "TriggerRegisterSpecificEvent" ? 0 : -1 }))
            {
                Assert.True(TriggerRegisterSpecificEventHelper.TriggerRegister());
                Assert.False(TriggerRegisterSpecificEventHelper.TriggerUnregister());

                Assert.Equal("BatteryWidget", service.Requests[0].Contract);
                Assert.Equal("TriggerUnRegisterSpecificEvent", service.Requests[1].Command);
                Assert.Equal(AddinConstant.TriggerRegisterSpecificEventkey,
                    JsonConvert.DeserializeObject<Dictionary<string, string>>(service.Requests[1].Payload)["Key"]);
            }
        }

        [Fact]
        public void WebUiUpdateAnswersOfTheCoreAddinAreRead()
        {
            string oldRoot = WebAppValidator.UiRoot, root = Path.Combine(Path.GetTempPath(), "webui-" + Guid.NewGuid().ToString("N"));
            WebAppValidator.UiRoot = root;
            try
            {
                using (new FakeService(r => RequestDispatcher.HandleRequest(r)))
                {
                    var helper = WebUIUpdateHelper.GetInstance();
                    Assert.Equal(string.Empty, helper.GetLatestFolder());
                    var latest = Path.Combine(root, "8EEFA2E8-D033-4A08-A484-139C0B09371D", "1.2.0");
                    Directory.CreateDirectory(latest);
                    File.WriteAllText(Path.Combine(latest, "ui-Versions.json"), "{}");
                    Assert.True(helper.NeedRefresh());
                    Assert.Equal(latest, helper.GetLatestFolder());
                    Assert.False(helper.NeedRefresh());
                }
            }
            finally
            {
                WebAppValidator.UiRoot = oldRoot;
                Directory.Delete(root, true);
            }

            // No service at all: nothing to update, no folder.
            Assert.False(WebUIUpdateHelper.GetInstance().TriggerUpdate());
            Assert.Equal(string.Empty, WebUIUpdateHelper.GetInstance().GetLatestFolder());
        }
    }
}
