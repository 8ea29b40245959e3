using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Evritra.VantageService.Utilities.Contract;
using GarneVel.Addin;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.SEHeartBeatAddin
{
    /// <summary>
    /// The add-in loaded through MEF; the add-ins it asks over RPC are played by a listener on
    /// 127.0.0.1 that hands the contracts given to it to those add-ins, answers the performance contract,
    /// gives the panel agent an answer it fails on, and 404 to the others.
    /// </summary>
    public class SEHeartBeatAddinTests : IDisposable
    {
        // Serve points EVRITRA_RPC_PORT at its listener: put back as found after each test.
        private readonly string _oldPort = Environment.GetEnvironmentVariable("EVRITRA_RPC_PORT");

        public void Dispose() => Environment.SetEnvironmentVariable("EVRITRA_RPC_PORT", _oldPort);

        private const string Baiying = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{8465B8DC-186B-4A1E-BFE2-AECE1E9BB000}_is1";

        private static IAddin Load(Type type, string name) =>
            new CompositionContainer(new AssemblyCatalog(type.Assembly)).GetExportedValues<IAddin>().Single(a => a.Name == name);

        private static Response Call(string command) =>
            Load(typeof(global::SEHeartBeatAddin.Entry.AddinEntry), "SEHeartBeatAddin")
                .HandleRequest(new Request { Contract = "SystemManagement.SEMetrics", Command = command }, r => { });

        private static TcpListener Serve(params (string Contract, IAddin Addin)[] routes)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Environment.SetEnvironmentVariable("EVRITRA_RPC_PORT", ((IPEndPoint)listener.LocalEndpoint).Port.ToString());
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (TcpClient client = listener.AcceptTcpClient())
                        using (var reader = new StreamReader(client.GetStream()))
                        using (var writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { AutoFlush = true })
                        {
                            reader.ReadLine();
                            Request request = Request.FromJson(JsonConvert.DeserializeObject<string>(reader.ReadLine()));
                            string contract = request.Contract;
                            IAddin addin = routes.FirstOrDefault(r => r.Contract == contract).Addin;
                            Response served = addin?.HandleRequest(request, r => { });
                            string answer = served != null ? JsonConvert.SerializeObject(new { errorcode = served.ErrorCode, payload = served.Payload })
                                : contract == "Vantage.SmartEnginePerformance"
                                ? "{\"errorcode\":0,\"payload\":\"{\\\"F1003\\\":2,\\\"F2001\\\":0}\"}"
                                : contract == "Vantage.SmartEngineTconColor" ? "{}" : "{\"errorcode\":404}";
                            writer.WriteLine(JsonConvert.SerializeObject(new { response = answer }));
                        }
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            return listener;
        }

        [Fact]
        public void Metrics_ReportsEachSettingPerInstalledApp_AndSkipsFailingAgents()
        {
            TcpListener listener = Serve();
            Registry.LocalMachine.CreateSubKey(Baiying).Dispose();
            try
            {
                Response r = Call("Get-SEHeartBeatMetrics");
                Assert.Equal(0, r.ErrorCode);
                var item = JObject.Parse(r.Payload)["settingList"].Single();
                Assert.Equal("Features.HardwareSettings.Power.GPUOC", (string)item["Key"]);
                Assert.Equal("On", (string)item["Value"]);
                Assert.Equal("Baiying", (string)item["Source"]);
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(Baiying, false);
                listener.Stop();
            }
        }

        private sealed class Answers : Evritra.VantageService.Utilities.Addin.AddinBase
        {
            private readonly string _payload;
            public Answers(string payload) { _payload = payload; }
            public override string Name => "Answers";
            public override Response HandleRequest(Request req, Action<Response> progressCallback) => new Response { Payload = _payload };
        }

        [Fact]
        public void Metrics_WifiStatusWithoutStatusField_KeepsTheOtherDisplayStates()
        {
            TcpListener listener = Serve(("Vantage.SmartWireless", new Answers("{}")));
            Registry.LocalMachine.CreateSubKey(Baiying).Dispose();
            try
            {
                var item = JObject.Parse(Call("Get-SEHeartBeatMetrics").Payload)["settingList"].Single();
                Assert.Equal("Features.HardwareSettings.Power.GPUOC", (string)item["Key"]);
                Assert.Equal("On", (string)item["Value"]);
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(Baiying, false);
                listener.Stop();
            }
        }

        [Fact]
        public void Metrics_CarryTheCameraAndScenarioStates_AndYesterdaysWifiCounters()
        {
            IAddin display = Load(typeof(global::SmartDisplayAddin.SmartAntennaScanOvertime), "SmartDisplayAddin");
            IAddin scenario = Load(typeof(global::SmartScenarioAddin.Entry.AddinEntry), "SmartScenarioAddin");
            display.HandleRequest(new Request { Contract = "Vantage.SmartEngineCamera", Command = "SetGlareState", Payload = "{\"F2006\":{\"F20061\":2}}" }, r => { });
            scenario.HandleRequest(new Request { Contract = "Vantage.SmartScenarioAddin", Command = "SetSceneMode", Payload = "8" }, r => { });
            TcpListener listener = Serve(("Vantage.SmartEngineCamera", display), ("Vantage.SmartScenarioAddin", scenario));
            string wifi = global::SEHeartBeatAddin.DisplayAgent._wifiToastInfoPath + global::SEHeartBeatAddin.DisplayAgent.GetYesterdayDateString();
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(wifi)) { key.SetValue("toast_cnt", 3); key.SetValue("switch_cnt", 1); }
            Registry.LocalMachine.CreateSubKey(Baiying).Dispose();
            try
            {
                var map = JObject.Parse(Call("Get-SEHeartBeatMetrics").Payload)["settingList"].ToDictionary(i => (string)i["Key"], i => (string)i["Value"]);
                Assert.Equal("On", map["Features.HardwareSettings.Display.GlareReduction"]);
                Assert.Equal("3", map["Features.Utilities.Network.Wifi.WifiSmartSelectionPoptime"]);
                Assert.Equal("1", map["Features.Utilities.Network.Wifi.WifiSmartSelectionSwitchbutton"]);
                Assert.Equal("Off", map["Features.HardwareSettings.Modes.Automatic"]);
                Assert.Equal("ManualMeeting", map["Features.HardwareSettings.Modes.CurrentMode"]);
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(Baiying, false);
                Registry.LocalMachine.DeleteSubKeyTree(wifi, false);
                listener.Stop();
            }
        }

        [Fact]
        public void Metrics_WithNoCompanionApp_ListsNothing()
        {
            TcpListener listener = Serve();
            try
            {
                Response r = Call("Get-SEHeartBeatMetrics");
                Assert.Empty(JObject.Parse(r.Payload)["settingList"]);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void UnknownCommand_Is404()
        {
            Assert.Equal(404, Call("Nope").ErrorCode);
        }
    }
}
