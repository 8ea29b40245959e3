using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Common.Utils;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using GarneVel.Addin;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Tests.UsageReminder
{
    /// <summary>
    /// One test's machine: the add-in service on a loopback port (it records each request, sends
    /// MetricPreferences to the real telemetry add-in and answers the messaging add-in's Queue-Message
    /// with Answer's payload, as the service does with lower-case names), the add-in's cloud settings, a LocalAppData and
    /// ProgramData of its own (their Windows paths are single names here: LocalState + @"\AppState.xml"), and the AddinData registry key that the service creates. Dispose
    /// removes the registry keys the reminders write and puts the environment and cloud settings back as found.
    /// </summary>
    internal sealed class UsageReminderFixture : IDisposable
    {
        public const string AddinData = @"SOFTWARE\Evritra\VantageService\AddinData";
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        public ConcurrentQueue<JObject> Requests { get; } = new ConcurrentQueue<JObject>();
        public Func<JObject, string> Answer { get; set; } = request => "{\"result\":\"Success\"}";
        private static readonly Lazy<IAddin> Telemetry = new Lazy<IAddin>(() =>
        {
            var addin = new CompositionContainer(new AssemblyCatalog(typeof(GenericTelemetryAddin.AddinEntry).Assembly))
                .GetExportedValues<IAddin>().Single(a => a.Name == "GenericTelemetryAddin");
            // Its upload address is kept from the first settings loaded; tests/002 loads its own.
            Ioc.AddinContext.LudpGeoMap.Clear();
            return addin;
        });
        public string Root { get; } = Path.Combine(Path.GetTempPath(), "056-" + Guid.NewGuid().ToString("N"));
        private readonly string _oldDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        private readonly string _oldProgramData = Environment.GetEnvironmentVariable("PROGRAMDATA");
        private readonly string _oldPort = Environment.GetEnvironmentVariable("EVRITRA_RPC_PORT");
        private readonly Dictionary<string, string> _oldCloudSettings = AddinEnvironment.CloudSettings;
        public string LocalState => Path.Combine(Root, @"Packages\E046963F.EvritraCompanion_k1h2ywk1493x8\LocalState");

        public UsageReminderFixture(Dictionary<string, string> cloudSettings, bool companionInstalled = true)
        {
            // Loaded first: its set-up reads its own cloud settings.
            _ = Telemetry.Value;
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Evritra\Metrics", false);
            Directory.CreateDirectory(Path.Combine(Root, "Evritra", "ImController", "shared"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Root);
            Environment.SetEnvironmentVariable("PROGRAMDATA", Root);
            if (companionInstalled)
            {
                Directory.CreateDirectory(LocalState);
            }
            typeof(AddinEnvironment).GetProperty("CloudSettings").SetValue(null, cloudSettings);
            Registry.CurrentUser.CreateSubKey(AddinData).Dispose();
            _listener.Start();
            Environment.SetEnvironmentVariable("EVRITRA_RPC_PORT", ((IPEndPoint)_listener.LocalEndpoint).Port.ToString());
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    using (var client = _listener.AcceptTcpClient())
                    using (var reader = new StreamReader(client.GetStream()))
                    using (var writer = new StreamWriter(client.GetStream()) { AutoFlush = true })
                    {
                        reader.ReadLine();
                        var request = JObject.Parse(JsonConvert.DeserializeObject<string>(reader.ReadLine()));
                        Requests.Enqueue(request);
                        var response = (string)request["Contract"] == "MetricPreferences"
                            ? Telemetry.Value.HandleRequest(Request.FromJson(request.ToString()), null)
                            : new Response { Payload = Answer(request) };
                        var wire = new JObject(JObject.FromObject(response).Properties().Select(p => new JProperty(p.Name.ToLowerInvariant(), p.Value)));
                        writer.WriteLine(new JObject { ["response"] = wire.ToString(Formatting.None) }.ToString(Formatting.None));
                    }
                }
            }
            catch (SocketException)
            {
            }
        }

        public static string Read(string subKey, string name)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(subKey))
            {
                return key?.GetValue(name)?.ToString();
            }
        }

        public void Dispose()
        {
            _listener.Stop();
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _oldDataHome);
            Environment.SetEnvironmentVariable("PROGRAMDATA", _oldProgramData);
            Environment.SetEnvironmentVariable("EVRITRA_RPC_PORT", _oldPort);
            typeof(AddinEnvironment).GetProperty("CloudSettings").SetValue(null, _oldCloudSettings);
            Registry.CurrentUser.DeleteSubKeyTree(AddinData + @"\TalviRio", false);
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Evritra\ImController\PluginData\EvritraCompanionAppPlugin", false);
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Evritra\BatteryGaugeToast", false);
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Evritra\Metrics", false);
            Directory.Delete(Root, true);
        }
    }
}
