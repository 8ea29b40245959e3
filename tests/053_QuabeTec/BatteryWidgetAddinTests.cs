using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using GarneVel.Addin;
using Newtonsoft.Json.Linq;
using QuabeTec.PayloadTypes;
using Xunit;

namespace Tests.QuabeTec
{
    /// <summary>
    /// The battery widget add-in loaded through MEF by its Name, as the host loads it. A listener on
    /// a free port plays the running widget host where a test needs one.
    /// </summary>
    public class BatteryWidgetAddinTests : IDisposable
    {
        private const string Key = "{\"Key\":\"WidgetHostTriggerRegisterSpecificEvent\"}";

        private readonly IAddin _addin;
        // The fake hosts point EVRITRA_WIDGET_HOST_RPC_PORT at their listeners: put back as found.
        private readonly string _oldHostPort = Environment.GetEnvironmentVariable("EVRITRA_WIDGET_HOST_RPC_PORT");

        public BatteryWidgetAddinTests()
        {
            string folder = Path.Combine(VantageConfigUtil.AddinConfigRoot, "BatteryWidgetAddin");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "cloudsettings.json"),
                "{\"CustomerEventList\":\"Tests053_A,Tests053_B\",\"NoDelayCustomerEventList\":\"\"}");
            AddinEnvironment.Setup("BatteryWidgetAddin");
            var container = new CompositionContainer(new AssemblyCatalog(typeof(ExceptionResponse).Assembly));
            _addin = container.GetExportedValues<IAddin>().Single(a => a.Name == "BatteryWidgetAddin");
        }

        /// <summary>Drops the test's settings, so the service puts the shipped ones back.</summary>
        public void Dispose()
        {
            File.Delete(Path.Combine(VantageConfigUtil.AddinConfigRoot, "BatteryWidgetAddin", "cloudsettings.json"));
            Environment.SetEnvironmentVariable("EVRITRA_WIDGET_HOST_RPC_PORT", _oldHostPort);
        }

        private Response Send(string command, string payload = null) =>
            _addin.HandleRequest(new Request { Contract = "BatteryWidget", Command = command, Payload = payload }, null);

        /// <summary>Plays the widget host for one request: answers errorCode and hands back the request line.</summary>
        private static Task<string> FakeHost(int errorCode)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Environment.SetEnvironmentVariable("EVRITRA_WIDGET_HOST_RPC_PORT", ((IPEndPoint)listener.LocalEndpoint).Port.ToString());
            return Task.Run(() =>
            {
                using (var client = listener.AcceptTcpClient())
                using (var stream = client.GetStream())
                using (var reader = new StreamReader(stream))
                using (var writer = new StreamWriter(stream) { AutoFlush = true })
                {
                    string line = reader.ReadLine();
                    writer.WriteLine(new Response { ErrorCode = errorCode }.ToJson());
                    listener.Stop();
                    return line;
                }
            });
        }

        private static void NoHost()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Environment.SetEnvironmentVariable("EVRITRA_WIDGET_HOST_RPC_PORT", ((IPEndPoint)listener.LocalEndpoint).Port.ToString());
            listener.Stop();
        }

        [Fact]
        public void WrittenHostStatusIsReadBack_UnsetKeyIsNull()
        {
            Assert.Equal(0, Send("Write-WidgetHostStatus", "{\"Settings\":[{\"Key\":\"Tests053\",\"Value\":\"on\"}]}").ErrorCode);
            var settings = JObject.Parse(Send("Read-WidgetHostStatus", "{\"Keys\":[\"Tests053\",\"Tests053_unset\"]}").Payload)["Settings"];
            Assert.Equal("on", (string)settings[0]["Value"]);
            Assert.Null((string)settings[1]["Value"]);
            AddinSetting.CurrentUser.Delete("Tests053");
        }

        [Fact]
        public void PowerStatusComesFromTheBattery()
        {
            var response = Send("Get-SystemPowerStatus");
            Assert.Equal(0, response.ErrorCode);
            int percent = (int)JObject.Parse(response.Payload)["Percentage"];
            Assert.InRange(percent, 0, 100);
        }

        [Fact]
        public void ProtocolWithoutVantageIsTheStorePage()
        {
            Assert.Equal("ms-windows-store://pdp/?ProductId=9WZDNCRFJ4MV", Send("Get-VantageProtocol", "BatteryDetail").Payload);
        }

        [Fact]
        public async Task ReloadUiAsksTheHost_FailsWhenTheHostRefusesOrIsAbsent()
        {
            var host = FakeHost(0);
            Assert.Equal(0, Send("ReloadUI").ErrorCode);
            Assert.Contains("\"Contract\":\"WidgetHost.Control\",\"Command\":\"ReloadUI\"", await host);
            FakeHost(1);
            Assert.Equal(-1, Send("ReloadUI").ErrorCode);
            NoHost();
            Assert.Equal("Failed, Widget host can not reload ui.", Send("ReloadUI").ErrorDesc);
        }

        [Fact]
        public async Task DisableSendsQuitToTheHost()
        {
            var host = FakeHost(0);
            var progress = new System.Collections.Generic.List<Response>();
            var response = _addin.HandleRequest(new Request { Contract = "BatteryWidget", Command = "Disable" }, progress.Add);
            Assert.Equal(0, response.ErrorCode);
            Assert.Equal("received", progress.Single().Payload);
            Assert.Contains("\"Command\":\"Quit\"", await host);
        }

        // The widget host program sits beside the add-in (the tests' output, as the host's).
        [Fact]
        public void EnableStartsTheHostProgram()
        {
            Assert.Equal("Succeed", Send("Enable", "{\"Para\":\"--entry containerwidget\"}").ErrorDesc);
        }

        [Fact]
        public void TriggerRegisterNeedsTheKey_RegistersAndUnregistersTheEvents()
        {
            Assert.Equal("Illegal call", Send("TriggerRegisterSpecificEvent", "{\"Key\":\"other\"}").Payload);
            Assert.Equal(0, Send("TriggerRegisterSpecificEvent", Key).ErrorCode);
            var names = EventHelper.GetEventSubscription().Select(s => s.Name).ToList();
            Assert.Contains("Tests053_A", names);
            Assert.Contains("Tests053_B", names);
            Assert.Equal(0, Send("TriggerUnRegisterSpecificEvent", Key).ErrorCode);
            Assert.DoesNotContain("Tests053_A", EventHelper.GetEventSubscription().Select(s => s.Name));
        }

        [Fact]
        public async Task CustomEventAndUnlockAreForwardedToTheHost()
        {
            var host = FakeHost(0);
            _addin.OnCustomEvents(new Event { Name = "Tests053_A", EventArgs = "{\"x\":1}" });
            Assert.Contains("\"Contract\":\"WidgetHost.CustomerEvent\",\"Command\":\"Tests053_A\",\"Payload\":\"{\\\"x\\\":1}\"", await host);
            host = FakeHost(0);
            _addin.OnSessionChange(new SessionChangeEventArgs { Trigger = SessionChangeTrigger.SessionUnlock });
            Assert.Contains("\"Command\":\"SessionUnlock\"", await host);
        }

        [Fact]
        public void UnknownCommandIs404()
        {
            Assert.Equal(404, Send("Nope").ErrorCode);
        }
    }
}
