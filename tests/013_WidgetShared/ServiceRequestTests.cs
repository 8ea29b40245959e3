using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Evritra.VantageService.Utilities.Contract;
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
                                reader.ReadLine();
                                var request = Request.FromJson(JsonConvert.DeserializeObject<string>(reader.ReadLine()));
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
        public void WebUiUpdateAnswersAreReadFromTheService()
        {
            var answers = new Dictionary<string, Response>
            {
                ["TriggerUpdate"] = new Response { ErrorCode = 0 },
                ["NeedRefresh"] = new Response { ErrorCode = 0, Payload = "true" },
                ["GetLatestFolder"] = new Response { ErrorCode = 0, Payload = "/data/webui/2" }
            };
            using (var service = new FakeService(r => answers[r.Command]))
            {
                var helper = WebUIUpdateHelper.GetInstance();
                Assert.True(helper.TriggerUpdate());
                Assert.True(helper.NeedRefresh());
                Assert.Equal("/data/webui/2", helper.GetLatestFolder());

                answers["NeedRefresh"] = new Response { ErrorCode = 0, Payload = "false" };
                answers["GetLatestFolder"] = new Response { ErrorCode = 404, Payload = "/stale" };
                Assert.False(helper.NeedRefresh());
                Assert.Equal(string.Empty, helper.GetLatestFolder());
                Assert.All(service.Requests, r => Assert.Equal("Vantage.UpdateUI", r.Contract));
            }

            // No service at all: nothing to update, no folder.
            Assert.False(WebUIUpdateHelper.GetInstance().TriggerUpdate());
            Assert.Equal(string.Empty, WebUIUpdateHelper.GetInstance().GetLatestFolder());
        }
    }
}
