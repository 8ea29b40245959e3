using System.ComponentModel.Composition.Hosting;
using System.Linq;
using Evritra.VantageService.Utilities.Contract;
using GarneVel.Addin;
using Microsoft.Win32;
using Newtonsoft.Json;
using Xunit;

namespace Tests.DeviceSettingsHeartbeatAddin
{
    /// <summary>
    /// The heartbeat add-in loaded through MEF as the host loads it; the FileAssistant tag contract
    /// through its HandleRequest, checked in the add-in's own registry key.
    /// </summary>
    [Collection("EVRITRA_RPC_PORT")]
    public class DeviceSettingsHeartbeatAddinTests
    {
        private const string Contract = "DeviceSettingsHeartbeat.FileAssistantTag";
        private const string Key = @"SOFTWARE\Evritra\VantageService\AddinData\DeviceSettingsHeartbeatAddin";

        private static readonly IAddin Addin =
            new CompositionContainer(new AssemblyCatalog(typeof(global::DeviceSettingsHeartbeatAddin.AddinEntry).Assembly))
                .GetExportedValues<IAddin>().Single(a => a.Name == "DeviceSettingsHeartbeatAddin");

        private static Response Send(string contract, string command) =>
            Addin.HandleRequest(new Request { Contract = contract, Command = command, Payload = "{}" }, null);

        private static object Tag()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(Key))
            {
                return key?.GetValue("FileAssistantTag");
            }
        }

        [Fact]
        public void FileAssistantTagIsSetAndDeleted()
        {
            Assert.Equal(0, Send(Contract, "Enable-FileAssistantTag").ErrorCode);
            Assert.Equal("1", Tag());
            Assert.Equal(0, Send(Contract, "Delete-FileAssistantTag").ErrorCode);
            Assert.Null(Tag());
        }

        [Fact]
        public void UnknownCommandIs404AndMissingContractIsAnError()
        {
            var unknown = Send(Contract, "Nope");
            Assert.Equal(404, unknown.ErrorCode);
            Assert.Equal(Contract + "-Nope is not supported", unknown.ErrorDesc);

            // A null contract throws inside the lookup and comes back as the exception's answer.
            var missing = Send(null, "Enable-FileAssistantTag");
            Assert.NotEqual(0, missing.ErrorCode);
            Assert.NotEqual(404, missing.ErrorCode);
        }

        // A run after one whose device info the service could not answer, here with an empty device
        // info payload, still probes and writes every page.
        [Fact]
        public void MenuPagesAreWrittenAgainAfterARunTheServiceCouldNotAnswer()
        {
            const string Pages = @"Software\Evritra\VantageService\Routes\Capability\rainbow";
            var deviceInfo = new Response { ErrorCode = 1800 };
            var service = new global::Tests.WidgetShared.ServiceRequestTests.FakeService(r => r.Contract == "VantageService.DeviceInfo" ? deviceInfo : new Response { ErrorCode = 404 });
            var check = typeof(global::DeviceSettingsHeartbeatAddin.Entry.MenuUpdate).GetMethod("CheckMenuStatus", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            try
            {
                Registry.CurrentUser.DeleteSubKeyTree(Pages, false);
                check.Invoke(null, null);
                Assert.Null(Registry.CurrentUser.OpenSubKey(Pages));

                deviceInfo = new Response { ErrorCode = 0, Payload = "" };
                check.Invoke(null, null);
                using (var key = Registry.CurrentUser.OpenSubKey(Pages))
                {
                    Assert.Equal("1", key?.GetValue("DisplayCamera"));
                }
            }
            finally
            {
                service.Dispose();
                Registry.CurrentUser.DeleteSubKeyTree(Pages, false);
                using (var key = Registry.CurrentUser.OpenSubKey(Key, true))
                {
                    key?.DeleteValue("LastMenuUpdateTime", false);
                }
            }
        }

        // A folder beside the version folders that is no version is passed over, and every version folder counts.
        [Fact]
        public void ToolbarFoldersAreReadPastAFolderThatIsNoVersion()
        {
            string root = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Evritra", "Vantage", "Addins", "EvritraBatteryGaugeAddin");
            bool existed = System.IO.Directory.Exists(root);
            foreach (string name in new[] { "1.2.0.5", "1.0.0.1", "Logs" })
            {
                System.IO.Directory.CreateDirectory(System.IO.Path.Combine(root, name));
            }
            try
            {
                var args = new object[] { null, null, 0 };
                var read = typeof(global::DeviceSettingsHeartbeatAddin.HeartBeatMetrics).GetMethod("GetToolbarDirInfo", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
                Assert.True((bool)read.Invoke(null, args));
                Assert.Equal("1.2.0.5", args[1]);
                Assert.Equal(2, args[2]);
            }
            finally
            {
                if (!existed)
                {
                    System.IO.Directory.Delete(root, true);
                }
            }
        }

        [Fact]
        public void WifiSecurityStateIsReadFromTheSettingListThatRenveVelAnswers()
        {
            // The payload exactly as 048 writes its Get-State answer; read as the heartbeat reads it.
            string payload = new global::RenveVel.PayloadTypes.WiFiSecurityStateResponse { State = { UserPreference = true, IsEnabled = true, IsSupported = false } }.ToJson();
            var state = JsonConvert.DeserializeObject<Evritra.Modern.Contracts.WiFiSecurity.WiFiSecurityStateResponse>(payload).State;

            Assert.True(state.UserPreference);
            Assert.True(state.IsEnabled);
            Assert.False(state.IsSupported);
            Assert.Null(state.SystemPolicy);
        }
    }
}
