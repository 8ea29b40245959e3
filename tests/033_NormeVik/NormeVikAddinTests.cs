using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using GarneVel.Addin;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NormeVik.Core.Services;
using NormeVik.LdeApi.LdeApiManager;
using Xunit;

namespace Tests.NormeVik
{
    /// <summary>
    /// The hardware-scan add-in loaded through MEF as the host loads it, each request through its
    /// HandleRequest, the scan engine in process. The service's device filter (hypothesis features) and
    /// messaging add-in are played on the loopback address, on the port EVRITRA_RPC_PORT names.
    /// </summary>
    [Collection("EVRITRA_RPC_PORT")]
    public sealed class NormeVikAddinTests : IDisposable
    {
        private readonly TcpListener _service = new TcpListener(IPAddress.Loopback, 0);
        private readonly string _oldPort = Environment.GetEnvironmentVariable("EVRITRA_RPC_PORT");
        // The scan engine's manager is one for the process (026's tests use it too), and the add-in
        // switches its mode: put back as found.
        private readonly Evritra.LdeApi.Core.Enums.ServerInitMode _oldMode = LdeApiManager.ServerInitMode;
        private readonly List<Request> _requests = new List<Request>();
        private string _feature = "";

        public NormeVikAddinTests()
        {
            _service.Start();
            Environment.SetEnvironmentVariable("EVRITRA_RPC_PORT", ((IPEndPoint)_service.LocalEndpoint).Port.ToString());
            new Thread(() =>
            {
                try
                {
                    while (true)
                        using (var client = _service.AcceptTcpClient())
                        using (var reader = new StreamReader(client.GetStream(), new UTF8Encoding(false)))
                        using (var writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { AutoFlush = true })
                        {
                            reader.ReadLine();
                            var request = Request.FromJson(JsonConvert.DeserializeObject<string>(reader.ReadLine()));
                            lock (_requests) _requests.Add(request);
                            var answer = new Response { Payload = JsonConvert.SerializeObject(new { result = _feature }) };
                            writer.WriteLine(JsonConvert.SerializeObject(new { response = answer.ToJson() }));
                        }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _service.Stop();
            Environment.SetEnvironmentVariable("EVRITRA_RPC_PORT", _oldPort);
            LdeApiManager.GetInstance().ChangeServerMode(_oldMode).Wait();
        }

        private static readonly IAddin Addin =
            new CompositionContainer(new AssemblyCatalog(typeof(global::NormeVik.Entry.AddinEntry).Assembly))
                .GetExportedValues<IAddin>().Single(a => a.Name == "NormeVik");

        private static Response Send(string command, string payload = null) =>
            Addin.HandleRequest(new Request { Contract = "SystemManagement.HardwareScan.General", Command = command, Payload = payload }, null);

        private static JToken Payload(string command, string payload = null) => JToken.Parse(Send(command, payload).Payload);

        [Fact]
        public void AddinInfoConfigurationAndServerMode()
        {
            Assert.Equal("2.0.0.0", (string)Payload("GetContractVersion")["Data"]);
            Assert.Equal("success", (string)Payload("ConfigureAddin", "{\"theme\":\"dark\"}")["result"]);
            Assert.False((bool)Payload("GetAddinInfo@2")["isUserAdmin"]);

            Assert.True((bool)Payload("ChangeServerMode", "{\"nextServerInitMode\":\"InitTypeIsASP\"}")["success"]);
            Assert.Equal("InitTypeIsASP", (string)Payload("GetAddinInfo")["serverMode"]);
            // No mode and no client segment: back to the default mode.
            Payload("ChangeServerMode", "{}");
            Assert.Equal("InitTypeElevatedTrusted", (string)Payload("GetAddinInfo")["serverMode"]);
        }

        /// <summary>
        /// Creating needs the user's SID, which Mono does not give: only the rules around it run
        /// here. A schedule that was never made reads empty and deletes as not found.
        /// </summary>
        [Fact]
        public void ScheduleScanRequests()
        {
            var invalid = Send("Create-ScheduleScan", "{\"scheduleType\":\"soon\"}");
            // The exception's HResult becomes the error code.
            Assert.Equal(new Exception().HResult, invalid.ErrorCode);
            Assert.Contains("Invalid JSON payload", invalid.ErrorDesc);

            var info = Payload("Get-ScheduleScan", "{\"scheduleType\":2}");
            Assert.Equal(JTokenType.Null, info["information"].Type);
            Assert.False((bool)Payload("Delete-ScheduleScan", "{\"scheduleType\":2}")["success"]);
        }

        [Fact]
        public void ScheduledScanQueuesItsToastOnlyWhenTheFeatureIsOn()
        {
            var fired = new ScheduleEventArgs { TaskName = "GarneVel.HardwareScan.SScan" };
            Addin.OnSchedulerEvent(fired);
            Assert.DoesNotContain(_requests, r => r.Contract == "SystemManagement.Messaging");

            _feature = "true";
            Addin.OnSchedulerEvent(fired);
            Assert.Equal("{'var':'HypothesisGroups.VAN_HardwareScanAvailableFeaturesScheduleScan'}", _requests.First(r => r.Contract == "Utilities.DeviceFilter").Payload);
            Assert.Equal("Queue-Message", _requests.Single(r => r.Contract == "SystemManagement.Messaging").Command);

            // A client id of the segment set reaches its segment's feature key.
            _feature = "";
            Addin.HandleRequest(new Request { Contract = "SystemManagement.HardwareScan.General", Command = "GetContractVersion", ClientId = "SegmentC" }, null);
            Addin.OnSchedulerEvent(fired);
            Addin.HandleRequest(new Request { Contract = "SystemManagement.HardwareScan.General", Command = "GetContractVersion", ClientId = "CONSUMER" }, null);
            Assert.Equal("{'var':'HypothesisGroups.LE_HardwareScanAvailableFeaturesScheduleScan'}", _requests.Last(r => r.Contract == "Utilities.DeviceFilter").Payload);
        }

        /// <summary>The scan commands on the in-process engine (the stand-in plays this machine).</summary>
        [Fact]
        public void ScanCommandsOnTheInProcessEngine()
        {
            Payload("ChangeServerMode", "{\"nextServerInitMode\":\"InitTypeStandard\"}");
            var items = Payload("Get-ItemsToScan", "{\"modules\":[\"cpu\",\"memory\"]}");
            Assert.False((bool)items["isUacDenied"]);
            Assert.Equal(new[] { "cpu", "memory" }, items["categoryList"].Select(c => (string)c["id"]));
            Assert.Empty(Payload("GetDevicesRecoverBadSectors")["categoryList"]);

            const string Pattern = "{\"requests\":[{\"tests\":[{\"id\":\"TEST_QUICK_RANDOM_PATTERN_TEST:::0.1.1:::p:::1\",\"groupId\":\"0\",\"moduleName\":\"memory\"}]}]}";
            Assert.Equal(2000, (int)Payload("Get-EstimatedTime", Pattern)["totalMilliseconds"]);
            Assert.Equal(0, (int)Payload("Cancel-Scan")["ErrorCode"]);
            Assert.Equal("READY", (string)Payload("Get-Status")["Data"]);
            Assert.Equal(16, Payload("Get-PreScanInformation")["Response"].Count());

            // The disk that can recover bad sectors is kept by its UDI, for the scan log's support check.
            Payload("Get-ItemsToScan", "{\"modules\":[\"storage\"]}");
            var udi = (string)Payload("GetDevicesRecoverBadSectors")["categoryList"].Single()["groupList"].Single()["udi"];
            Assert.NotEmpty(udi);
            Assert.Equal(udi, new VantageServiceSettingsUtils().GetRBSDevicesSupported());
        }

        [Fact]
        public void ResultsAndLogsWithoutAScanAreEmpty()
        {
            Assert.Equal(JTokenType.Null, Payload("GetLastScanDate")["lastScanStartTime"].Type);
            Assert.False((bool)Payload("GetPreviousResults@2")["hasPreviousResults"]);
            Assert.False((bool)Payload("GetPreviousResults@3", "{\"numberOfLogs\":2}").Single()["hasPreviousResults"]);
            Assert.Empty(Payload("GetScanLog@4", "{}")["modulesResults"]);
        }

        [Fact]
        public void UnknownCommandAndBadPayloads()
        {
            var unknown = Send("Get-Nothing");
            Assert.Equal(404, unknown.ErrorCode);
            Assert.Equal(ResponseType.Success, unknown.Type);

            var invalid = Send("Get-ItemsToScan@3", "{\"modules\":[\"cpu\"]}");
            Assert.Equal(-1, invalid.ErrorCode);
            Assert.Contains("Invalid JSON payload", invalid.ErrorDesc);
            Assert.Equal(-1, Send("ConfigureAddin", "{").ErrorCode);
        }
    }
}
